/*
 * Represents one hexagonal tile of the 3D overworld map. LoadContent builds six ground vertices
 * around the tile's grid centre, taking heights and normals from the owning OverworldScreen and a
 * ground texture chosen from the tile coordinates. RenderTile then draws them, plus a tinted
 * overlay when the tile is selected, a target marker, and a faded preview of the top-score objects
 * when the camera's look-at point is near. Tile status and scores are keyed by the tile ID plus
 * the screen's high-score offset. SaveWorldData and LoadWorldData persist the grid position in a
 * fixed order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Tower
{
    public class OverworldTile
    {

        /// <summary>
        /// These are the values G.TileStatus returns; RenderTile tints a selected tile by them.
        /// </summary>
        public const int STATUS_UNCLAIMED = 0;
        public const int STATUS_OURS = 1;
        public const int STATUS_OTHERS = 2;

        Texture2D texture;

        /// <summary>
        /// This is sqrt(3)/2, the row spacing of a hexagonal grid. Together with the half-unit
        /// shift per row, it keeps neighbouring centres one unit apart.
        /// </summary>
        public const float GRID_HEIGHT = 0.866025403784438646764f;

        /// <summary>
        /// The six hexagon corners in tile-local space stay null until LoadContent fills them, so
        /// RenderTile must not run before it.
        /// </summary>
        VertexPositionNormalTexture[] groundVertices = null;


        LevelSetupInfo info = null;

        int tileID;
        public LevelSetupInfo Info { get { return info; } set { info = value; } }
        public float CentreHeight { get { return centreHeight; } set { centreHeight = value; } }

        /// <summary>
        /// Status and top-score lookups use this offset ID, not the raw tileID.
        /// </summary>
        public int TileIDscore { get { return tileID + screen.HighscoreOffset; } }

        /// <summary>
        /// 0 means no marker. The values 1, 2 and 11–14 pick the marker textures in RenderTile.
        /// </summary>
        public int TargetTile { get { return targetTile; } set { targetTile = value; } }

        public int TileID { get { return tileID; } set { tileID = value; } }

        int centreW;
        public int CentreW { get { return centreW; } set { centreW = value; } }

        int centreH;
        public int CentreH { get { return centreH; } set { centreH = value; } }

        int tileW;
        public int TileW { get { return tileW; } set { tileW = value; } }

        int tileH;
        public int TileH { get { return tileH; } set { tileH = value; } }

        /// <summary>
        /// These running totals are added to by AddTileVert and averaged by AverageHeight.
        /// </summary>
        float totalHeight;
        int numHeights;

        float centreHeight;

        int targetTile;

        OverworldScreen screen;

        public OverworldTile(OverworldScreen own, int id)
        {
            tileID = id;
            info = null;
            centreW = centreH = 0;
            screen = own;
            totalHeight = 0.0f;
            numHeights = 0;
            targetTile = 0;
        }
        
        /// <summary>
        /// Pos2D is the corner's offset in local XZ, and (w,h) is the grid point that supplies its
        /// height (placed in Y) and normal. Texture coordinates map the range -1..1 onto 0..1; for
        /// example, the corner (-0.5,-0.866) maps to (0.25,0.067).
        /// </summary>
        public void AddTileVert(int idx, Vector2 Pos2D, int w, int h)
        {
            Vector3 normal = screen.GetGridNormal(w, h);
            float height = screen.GetGridHeight(w, h);

            totalHeight += height;
            numHeights++;

            Vector3 pos3D = new Vector3(Pos2D.X,
                                          height,
                                          Pos2D.Y);

            Vector2 TexturePos = new Vector2((Pos2D.X + 1.0f) * 0.5f, (Pos2D.Y + 1.0f) * 0.5f);

            groundVertices[idx] =
            new VertexPositionNormalTexture(pos3D, normal, TexturePos);
            idx++;
        }

        /// <summary>
        /// Returns the mean height of the sampled corners, or 0 if none have been added.
        /// </summary>
        public float AverageHeight()
        {
            float tot = 0.0f;

            if (numHeights > 0)
                tot = totalHeight / numHeights;

            return tot;
        }

        public int CurrentStatus()
        {
            return G.TileStatus(TileIDscore);
        }

        public int MapCheckStatus(string[] checks, int numChecks)
        {
            return G.TileMapCheckStatus(TileIDscore, checks, numChecks);
        }


        public void LoadContent()
        {



            // The screen maps the tile coordinates to an index into Images.Grounds.
            int img = screen.GetTileType(tileW, tileH);

            texture = Images.Grounds[img];

            groundVertices = new VertexPositionNormalTexture[6];

            int idx = 0;
            // Each corner samples a neighbouring grid point. In this order the strip forms the
            // triangles (0,1,2), (1,2,3), (2,3,4) and (3,4,5), which together cover the hexagon.
            AddTileVert(idx++, new Vector2(-0.5f,             -GRID_HEIGHT), centreW - 1, centreH - 1);
            AddTileVert(idx++, new Vector2( 0.5f,             -GRID_HEIGHT), centreW,     centreH - 1);
            AddTileVert(idx++, new Vector2(-1.0f,             0.0f), centreW - 1, centreH);
            AddTileVert(idx++, new Vector2( 1.0f,             0.0f), centreW + 1, centreH);
            AddTileVert(idx++, new Vector2(-0.5f,             GRID_HEIGHT), centreW,     centreH + 1);
            AddTileVert(idx++, new Vector2( 0.5f,             GRID_HEIGHT), centreW + 1, centreH + 1);

            // This samples the centre grid point only, so it can differ from the corner average.
            CentreHeight = screen.GetGridHeight(centreW, centreH);
        }

        /// <summary>
        /// Each row shifts half a unit left. For example, grid (3,2) gives the world position (2,
        /// 0, 1.732). Y stays 0 because heights live in the vertices.
        /// </summary>
        public Vector3 CentrePos()
        {
            Vector3 centre = new Vector3(centreW - centreH * 0.5f, 
                                          0.0f, 
                                          (centreH * GRID_HEIGHT));


            return centre;
        }


        /// <summary>
        /// The write order must match the read order in LoadWorldData.
        /// </summary>
        public void SaveWorldData(StreamWriter sw)
        {
            G.Write(sw, centreW);
            G.Write(sw, centreH);
            G.Write(sw, tileW);
            G.Write(sw, tileH);
        }


        public void LoadWorldData(StreamReader sr)
        {
            centreW = G.ReadInt(sr);
            centreH = G.ReadInt(sr);
            tileW = G.ReadInt(sr);
            tileH = G.ReadInt(sr);
        }
        

        /// <summary>
        /// This changes the caller's effect. Only Alpha and LightingEnabled are put back, to 1 and
        /// true; texture, colours and view keep their last values.
        /// </summary>
        public void RenderTile(bool bSelected, BasicEffect effect, VertexPositionNormalTexture[] squareVerts)
        {
            // This scale factor shrinks the preview objects and their spacing down to tile size.
            float DOUBLE_SIZE = 0.02f;

            Matrix modelMatrix = new Matrix();
            modelMatrix = Matrix.Identity;

            float hcentre = this.AverageHeight();
         
            effect.Texture = texture;

            Vector3 Pos = CentrePos();
            modelMatrix.Translation = Pos;

            // The model transform is folded into View, so the effect's World matrix is left
            // untouched.
            effect.View = modelMatrix * G.Camera.CameraViewMatrix;
            effect.Projection = G.Camera.CameraProjectionMatrix;
            effect.SpecularColor = new Vector3(1.0f, 1.0f, 1.0f);
            effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();



                G.Device.DrawUserPrimitives(
                    PrimitiveType.TriangleStrip, groundVertices, 0, 4);
            }

            if (bSelected)
            {

                // A locked tile gets the locked overlay; any other tile gets plain white, tinted
                // by its status below.
                bool Locked = screen.IsTileLocked(tileID);

                if (Locked)
                    effect.Texture = Images.Locked;
                else
                    effect.Texture = Images.BlankWhite;

                // The first tint applies to unclaimed tiles and is replaced for STATUS_OTHERS and
                // STATUS_OURS.
                effect.SpecularColor = new Vector3(5.0f, 1.0f, 0.0f);
                effect.DiffuseColor = new Vector3(5.0f, 1.0f, 0.0f);

                int st = G.TileStatus(TileIDscore);

                if (st == OverworldTile.STATUS_OTHERS)
                {
                    effect.SpecularColor = new Vector3(5.0f, 0.0f, 0.0f);
                    effect.DiffuseColor = new Vector3(5.0f, 0.0f, 0.0f);
                }
                else if (st == OverworldTile.STATUS_OURS)
                {
                    effect.SpecularColor = new Vector3(0.0f, 2.0f, 0.0f);
                    effect.DiffuseColor = new Vector3(0.0f, 2.0f, 0.0f);
                }

                // Half alpha lets the ground show through the overlay.
                effect.Alpha = 0.5f;

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    G.Device.DrawUserPrimitives(
                          PrimitiveType.TriangleStrip, groundVertices, 0, 4);
                }

                effect.Alpha = 1.0f;
            }
            // The marker is redrawn over the same hexagon with neutral colours.
            if (targetTile > 0)
            {
                if (targetTile == 1)
                    effect.Texture = Images.SingleTargetSouth;
                else if (targetTile == 2)
                    effect.Texture = Images.SingleTargetSouthEast;
                else if (targetTile == 11)
                    effect.Texture = Images.SingleOver1;
                else if (targetTile == 12)
                    effect.Texture = Images.SingleOver2;
                else if (targetTile == 13)
                    effect.Texture = Images.SingleOver3;
                else if (targetTile == 14)
                    effect.Texture = Images.SingleOver4;

                effect.SpecularColor = new Vector3(1.0f, 1.0f, 1.0f);
                effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();


                    G.Device.DrawUserPrimitives(
                        PrimitiveType.TriangleStrip, groundVertices, 0, 4);

                }
            }



            float REWARD_RADIUS = 1.8f;
            float NEXT_RADIUS = 3.0f;
            // This is the horizontal distance from the tile to the camera's look-at point.
            // Stretching a negative Z by 1.7 makes the preview fade sooner when the look-at point
            // lies at a smaller Z than the tile.
            Vector3 vecCameraToLook = (G.Camera.CameraLookAt - Pos);
            vecCameraToLook.Y = 0.0f;

            if (vecCameraToLook.Z < 0.0f)
                vecCameraToLook.Z = vecCameraToLook.Z * 1.7f;



            float lengthCameraToLook = vecCameraToLook.Length();

            // The preview is drawn only if the tile has a current top score.
            TopScoreEntry next = G.TheGame.GetCurrentTopscore(TileIDscore);


            if (next != null)
            { 
                if (lengthCameraToLook < NEXT_RADIUS)
                {
                    float alph = 1.0f;

                    // The preview is fully opaque within 1.8 units and fades linearly to 0 at 3.0.
                    // For example, a distance of 2.4 gives (3-2.4)/1.2 = 0.5.
                    if (lengthCameraToLook > REWARD_RADIUS)
                    {
                        alph = (NEXT_RADIUS - lengthCameraToLook) / (NEXT_RADIUS - REWARD_RADIUS);
                    }

                    effect.Alpha = alph;
                    effect.LightingEnabled = false;
                    effect.DiffuseColor = new Vector3(0.7f, 0.7f, 0.7f);

                    for (int c = 0; c < next.NumObjects; c++)
                    {
                        // Each object is packed as type, rotation, x and y bytes, from high to
                        // low. For example, 0x01408050 gives type 1, rotation 64, x 128 and y 80.
                        int val = next.Objects[c];

                        int type = (val >> 24);
                        val -= (type << 24);

                        int rotationByte = (val >> 16);
                        val -= (rotationByte << 16);

                        int xByte = (val >> 8);
                        val -= (xByte << 8);

                        int yByte = val;

                        // Types beyond the loaded placements are skipped. The cast relies on
                        // LoadPlacementInfo creating only PhysicsInfo entries.
                        if (type < G.GameSettings.NumPlacements)
                        {

                            modelMatrix = Matrix.Identity;

                            // The rotation byte maps onto a full turn and is negated, so 64 gives
                            // about -π/2.
                            float rot = -MathHelper.TwoPi * rotationByte / 255.0f;

                            PhysicsInfo pinfo = (PhysicsInfo)G.GameSettings.Placements[type];

                            effect.Texture = pinfo.TEXTURE;
                            float fac = DOUBLE_SIZE / next.ObjectSpacing;
                            // x is centred on 128 and y starts at 0, both scaled by
                            // DOUBLE_SIZE/ObjectSpacing. With a spacing of 1, x = 138 gives an
                            // offset of 0.2.
                            Vector3 vtrans = new Vector3((xByte - 128) * fac, yByte * fac, 0.0f);

                            // The preview stands in the vertical XY plane, lifted 0.1 above the
                            // tile's average ground height.
                            Pos.Y = hcentre + 0.1f;
                            vtrans += Pos;

                            // The unit quad's axes are stretched to the sprite's pixel size in
                            // physics units times DOUBLE_SIZE, and only then rotated about Z.
                            modelMatrix.Up = pinfo.TEXTURE.Height * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS * DOUBLE_SIZE * modelMatrix.Up;
                            modelMatrix.Left = pinfo.TEXTURE.Width * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS * DOUBLE_SIZE * modelMatrix.Left;

                            Matrix flipMatrix = Matrix.CreateRotationZ(rot);
                            modelMatrix = modelMatrix * flipMatrix;

                            modelMatrix.Translation = vtrans;

                            effect.View = modelMatrix * G.Camera.CameraViewMatrix;
                            effect.Projection = G.Camera.CameraProjectionMatrix;


                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();


                                // squareVerts is the caller's quad, made of two triangles.
                                G.Device.DrawUserPrimitives(
                                      PrimitiveType.TriangleStrip, squareVerts, 0, 2);
                            }
                        }
                    }

                    // Alpha and lighting are restored for the next tile drawn with this effect.
                    effect.Alpha = 1.0f;
                    effect.LightingEnabled = true;

                }
            }
        }
    }
}
