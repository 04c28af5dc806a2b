/*
 * Shows a world map of tiles that the player scrolls over with the left thumbstick. The tile
 * nearest the camera's look-at point is selected, and the player can start its level or fade back
 * to the front end. World data either comes from a saved stream or is generated from seeds in this
 * order: SetupTiles sizes the tile array and reads one type-texture pixel per tile,
 * SetupRandomGridVerts builds vertex heights from those types, and SetupRandomTiles fills each
 * tile's level setup and layout. typeTexture must be assigned, and LoadContent must run, before
 * any of this and before Draw. Update handles input, selection and the outgoing fade, and Draw
 * renders a ground plane, the nearby tiles, the HUD and the fades. Subclasses customise locking,
 * speech, map drawing and best-time handling through the virtual methods.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Tower
{
    public class OverworldScreen:Screen
    {
        /// <summary>
        /// Upper and lower bounds on the total object count SetupRandomTiles gives a tile's level;
        /// Next(MIN_OBJECTS, MAX_OBJECTS + 1) makes both bounds reachable, so 8 to 28 inclusive.
        /// </summary>
        public const int MAX_OBJECTS = 28;
        public const int MIN_OBJECTS = 8;
        BasicEffect effect;

        /// <summary>
        /// Each generator re-creates this from its own seed, so grid heights and tile contents are
        /// reproducible independently of each other.
        /// </summary>
        Random setupRandom;

        /// <summary>
        /// Row-major by T_ID; null until SetupTiles or LoadWorldData has run.
        /// </summary>
        protected OverworldTile[] tiles;
        public OverworldTile[] Tiles
        {
            get { return tiles; }
        }
        protected LevelSetupInfo[] levelSetups;
        protected int widthTiles;
        protected int heightTiles;
        protected int numTiles;

        /// <summary>
        /// XYZ holds the vertex normal and W holds the height, indexed by G_ID.
        /// </summary>
        Vector4[] gridVerts;
        public Vector4[] GridVerts
        {
            get { return gridVerts; }
        }

        /// <summary>
        /// Added to the selected tile index whenever a score, top score or target height is read or
        /// stored.
        /// </summary>
        protected int highscoreOffset;
        public int HighscoreOffset
        {
            get { return highscoreOffset; }
            set { highscoreOffset = value; }
        }

        int widthGrid;
        public int WidthGrid { get { return widthGrid; } set { widthGrid = value; } }

        int heightGrid;
        public int HeightGrid { get { return heightGrid; } set { heightGrid = value; } }

        int numGridVerts;

        /// <summary>
        /// Seconds the stick has been held past the movement threshold; drives the speed ramp in
        /// UpdateCamera and is capped at 12.
        /// </summary>
        float cameraPressTime;
        
        /// <summary>
        /// Probability that an edge tile is forced to ground texture 1; at 1, every edge tile is,
        /// since NextDouble is always below 1.
        /// </summary>
        protected float seaChance;

        /// <summary>
        /// Recomputed from the camera in every Update; Draw and the HUD read it.
        /// </summary>
        protected int selectedTile;
        
        /// <summary>
        /// A negative value means no fade is running; otherwise it counts down to zero, then the
        /// screen leaves.
        /// </summary>
        protected float fadeOut;
        /// <summary>
        /// Starts at 1 and drops a fixed step per Draw until it is marked finished with -1.
        /// </summary>
        protected float fadeIn;
        /// <summary>
        /// Chooses both the destination when fadeOut ends and the colour of the fade overlay.
        /// </summary>
        bool bToFront;

        /// <summary>
        /// Cleared after the first PlaySpeech so the speech plays once per screen instance.
        /// </summary>
        protected bool needSpeech;

        protected string worldSaveName;

        public OverworldScreen(Game game) : base(game)
        {
            tiles = null;
            levelSetups = null;

            G.Camera.CameraLookAt = new Vector3(21.5f, 0, 9.5f);

            cameraPressTime = 0;
            highscoreOffset = 0;
            seaChance = 1;

            // The A button is only accepted while this is negative, so a running fade can't be
            // restarted by A.
            fadeOut = -1;
            fadeIn = 1;
            worldSaveName = "OnlineWorldSave.abc";

            needSpeech = true;

            bToFront = false;
        }

        public virtual void OnReturn()
        {
        }

        VertexPositionNormalTexture[] squareVertices;
        protected Texture2D typeTexture;
        Color[] colors1D;
        public virtual void LoadContent()
        {
            effect = new BasicEffect(G.Device);
            effect.TextureEnabled = true;

            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            // MonoGame's light starts black where XNA's was white.
            effect.DirectionalLight0.DiffuseColor = Vector3.One;
            effect.VertexColorEnabled = false;

            // Draw overwrites DiffuseColor with its own ground tint before drawing the ground
            // squares.
            effect.SpecularColor = new Vector3(0, 1, 0);
            effect.DiffuseColor = new Vector3(0, 1, 0);

            Vector3 dir = new Vector3(-1, -1, 0);
            dir.Normalize();
            effect.DirectionalLight0.Direction = dir;
            // Draw replaces View and Projection with camera-based matrices before its ground draw
            // calls.
            effect.View = Matrix.CreateLookAt(new Vector3(0, 5, 5),
                new Vector3(0, 0, 0),
                Vector3.Up);
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                 MathHelper.PiOver4, (float)G.Device.Viewport.Width
                 / (float)G.Device.Viewport.Height, 1, 100);

            SetupSquareVerts();
        }


        /// <summary>
        /// Builds a unit quad centred on the origin in the XY plane, ordered for a two-triangle
        /// strip; U is mirrored, so x = -0.5 gets u = 1. Draw scales and rotates it into the ground
        /// plane.
        /// </summary>
        public void SetupSquareVerts()
        {
            Vector3 normal = new Vector3(0, 1, 0);

            squareVertices = new VertexPositionNormalTexture[4];
            squareVertices[0] = new VertexPositionNormalTexture(
                new Vector3(-0.5f, -0.5f, 0), normal, new Vector2(1, 0));
            squareVertices[1] = new VertexPositionNormalTexture (
                new Vector3(-0.5f, 0.5f, 0), normal, new Vector2(1, 1));
            squareVertices[2] =new VertexPositionNormalTexture(
                new Vector3(0.5f, -0.5f, 0), normal, new Vector2(0, 0));
            squareVertices[3] = new VertexPositionNormalTexture(
                new Vector3(0.5f, 0.5f, 0), normal, new Vector2(0, 1));
        }

        /// <summary>
        /// Classifies a tile by the red channel of its type-texture pixel: below 64 is water, 64 to
        /// 199 forest, 200 and up mountain, so R = 120 gives forest. w and h must lie inside the
        /// tile grid, because no bounds are checked.
        /// </summary>
        public int GetTileType(int w, int h)
        {
            Color c = colors1D[w + h * widthTiles];
            if (c.R < 64)
                return Data.LandType.WATER;
            if (c.R < 200)
                return Data.LandType.FOREST;
            return Data.LandType.MOUNTAIN;
        }

        /// <summary>
        /// Row-major vertex index; with widthGrid 40, vertex (3, 2) is 83.
        /// </summary>
        public int G_ID(int w, int h)
        {
            return widthGrid * h + w;
        }

        /// <summary>
        /// Row-major tile index; a column outside 0..widthTiles-1 lands on a tile of the
        /// neighbouring row rather than failing.
        /// </summary>
        public int T_ID(int w, int h)
        {
            return widthTiles * h + w;
        }

        /// <summary>
        /// Blocks until the asynchronous open completes, then finishes it. The caller owns the
        /// returned container and must dispose it.
        /// </summary>
        static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Open a storage container.
            IAsyncResult async =
                storageDevice.BeginOpenContainer(saveGameName, null, null);

            // Wait for the WaitHandle to become signaled.
            async.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(async);

            // Close the wait handle.
            async.AsyncWaitHandle.Close();

            return container;
        }

        /// <summary>
        /// Reads fields in exactly the order SaveWorldData writes them: grid sizes and vertices,
        /// tile sizes and count, every level setup, then every tile. Normals are read with the
        /// vertices, not recomputed. typeTexture must already be set, since its pixels are copied
        /// here.
        /// </summary>
        public void LoadWorldData(StreamReader sr)
        {
            widthGrid = G.ReadInt(sr);
            heightGrid = G.ReadInt(sr);
            numGridVerts = G.ReadInt(sr);

            gridVerts = new Vector4[numGridVerts];
            for (int i = 0; i < numGridVerts; i++)
                gridVerts[i] = G.ReadVector4(sr);

            widthTiles = G.ReadInt(sr);
            heightTiles = G.ReadInt(sr);
            // numTiles comes from the stream on its own, not from widthTiles * heightTiles.
            numTiles = G.ReadInt(sr);

            levelSetups = new LevelSetupInfo[numTiles];
            for(int i=0;i<numTiles;i++)
            {
                levelSetups[i] = new LevelSetupInfo();
                levelSetups[i].LoadWorldData(sr);
            }

            colors1D = new Color[widthTiles * heightTiles];
            typeTexture.GetData<Color>(colors1D);

            tiles = new OverworldTile[numTiles];
            for (int i = 0; i < numTiles; i++)
            {
                tiles[i] = new OverworldTile(this, i);
                tiles[i].LoadWorldData(sr);
                // Tile i is paired with setup i purely by index; the setup replaces whatever Info
                // the tile had.
                tiles[i].Info = levelSetups[i];
                tiles[i].LoadContent();
            }
        }

        /// <summary>
        /// Writing all setups before all tiles mirrors the two separate read loops in
        /// LoadWorldData.
        /// </summary>
        public void SaveWorldData(StreamWriter sw)
        {
            G.Write(sw, widthGrid);
            G.Write(sw, heightGrid);
            G.Write(sw, numGridVerts);

            for (int i = 0; i < numGridVerts; i++)
                G.Write(sw, gridVerts[i]);

            G.Write(sw, widthTiles);
            G.Write(sw, heightTiles);
            G.Write(sw, numTiles);

            for (int i = 0; i < numTiles; i++)
                levelSetups[i].SaveWorldData(sw);
            for (int i = 0; i < numTiles; i++)
                tiles[i].SaveWorldData(sw);

        }
        /// <summary>
        /// Returns without writing when saving or loading is not currently possible; the container
        /// is disposed at the end of the method by the using declaration.
        /// </summary>
        public void SaveWorldData()
        {
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
                return;

            // Open a storage container.
            using StorageContainer container = OpenContainer(G.StorageDevice, Defines.CONTAINER_NAME);
            // Add the container path to our file name.
            string filename = worldSaveName;
            using (System.IO.Stream stream = container.CreateFile(filename))
            {
                StreamWriter sw = new StreamWriter(stream);
                SaveWorldData(sw);
                // Closing the writer flushes its buffered text into the stream before the using
                // block disposes it.
                sw.Close();
            }
        }

        /// <summary>
        /// Reads the file of the same name from the GameSetup folder under the content root, not
        /// from the storage container SaveWorldData writes to.
        /// </summary>
        public void LoadWorldDataFromSave()
        {
            string filename = G.ContentManager.RootDirectory + "/GameSetup/";
            filename = filename + worldSaveName;

            using (StreamReader sr = new StreamReader(filename))
            {
                LoadWorldData(sr);
            }
        }

        /// <summary>
        /// Vertices form a triangular lattice: each row shifts half a unit left and rows are
        /// sqrt(0.75), about 0.866, apart, so neighbouring vertices are one unit apart. Vertex (4,
        /// 2) maps to x = 3, z ≈ 1.732, with its stored height as y.
        /// </summary>
        public Vector3 GetWorldGridPos(int w, int h)
        {
            float height = gridVerts[G_ID(w, h)].W;
            float tx = w-0.5f*h;
            Vector3 pos = new Vector3(tx, height, (float)(Math.Sqrt(0.75f))*h);
            return pos;
        }

        public float GetGridHeight(int w, int h)
        {
            float height = gridVerts[G_ID(w, h)].W;
            
            return height;
        }

        public Vector3 GetGridNormal(int w, int h)
        {
            int id = G_ID(w, h);
            Vector3 normal = new Vector3(gridVerts[id].X, gridVerts[id].Y, gridVerts[id].Z);
            return normal;
        }

        //Note that we assume w0,h0 is the center point - this goes clockwise
        public Vector3 CalcTriNormal(int w0, int h0, int w1, int h1, int w2, int h2)
        {
            // Cross product of the two edges from the centre; the clockwise order keeps the result
            // pointing up on flat ground.
            Vector3 centre = GetWorldGridPos(w0, h0);
            Vector3 upNorm = GetWorldGridPos(w1, h1)-centre;
            Vector3 sideNorm = GetWorldGridPos(w2, h2)-centre;
            Vector3 normal = Vector3.Cross(upNorm, sideNorm);
            normal.Normalize();

            return normal;
        }

        /// <summary>
        /// Averages the normals of the two triangles each vertex shares with the previous row and
        /// column. Vertices in row 0 or column 0 keep whatever XYZ they already hold. On flat
        /// ground, both cross products have y ≈ 0.866, so the result is (0, 1, 0).
        /// </summary>
        public void CalculateGridNormals()
        {
            Vector3 norm;
            for (int i = 0; i < heightGrid; i++)
            {
                for (int j = 0; j < widthGrid; j++)
                {
                    Vector3 normal = new Vector3(0);
                    int num = 0;
                    int id = G_ID(j, i);

                    if (i > 0 && j > 0)
                    {
                        norm = CalcTriNormal(j, i, j-1, i-1, j-1, i);
                        normal += norm; num++;

                        norm = CalcTriNormal(j, i, j, i-1, j-1, i-1);
                        normal += norm; num++;
                    }


                        // num is either 0 or 2 here, so the division is only skipped for the first
                        // row and column.
                        if (num > 0)
                        {
                            normal /= num;
                            normal.Normalize();
                            gridVerts[id].X = normal.X;
                            gridVerts[id].Y = normal.Y;
                            gridVerts[id].Z = normal.Z;
                        }
                    
                }
            }
        }

        /// <summary>
        /// Generates heights row by row: each vertex starts from the mean of its already-built
        /// neighbours above, upper-left and left, or the min/max midpoint for the first vertex. A
        /// random offset scaled by the land type under the vertex is then added. SetupTiles must
        /// run first, because tile sizes and type pixels are read here. Normals are recomputed at
        /// the end.
        /// </summary>
        public void SetupRandomGridVerts(int seed, int wid, int height, float minHeight, float maxHeight, float change)
        {
            setupRandom = new Random(seed);
            
            widthGrid = wid;
            heightGrid = height;

            numGridVerts = widthGrid * heightGrid;
            gridVerts = new Vector4[numGridVerts];

            float avHeight = 0.5f * (maxHeight + minHeight);

            for (int i = 0; i < heightGrid; i++)
            {
                for (int j = 0; j < widthGrid; j++)
                {
                    float totHeight = 0;
                    float num = 0;

                    if (i > 0)
                    {
                        totHeight += gridVerts[G_ID(j, i - 1)].W;
                        num++;

                        if (j > 0)
                        {
                            totHeight += gridVerts[G_ID(j - 1, i - 1)].W;
                            num++;
                        }
                    }
                    if (j > 0)
                    {
                        totHeight += gridVerts[G_ID(j - 1, i)].W;
                        num++;
                    }

                    if (num > 0)
                        totHeight = totHeight / (float)num;
                    else
                        totHeight = avHeight;


                    // Maps the vertex's world position back to a tile and truncates it, so each
                    // vertex takes the land type of the tile it falls in.
                    Vector3 pos = GetWorldGridPos(j, i);
                    Vector2 pos2 = new Vector2(pos.X, pos.Z);
                    Vector2 vpos = ApproxTilePosFromWorldPos(pos2);
                    int type = GetTileType((int)vpos.X, (int)vpos.Y);

                    float variation = 1;
                    float typeSens = 0.5f;
                    float maxHeightChange = 1;
                    if (type == Data.LandType.MOUNTAIN)
                    {
                        variation = 0.8f;
                        typeSens = 0.3f;
                        maxHeightChange = 0.5f;
                    }
                    else if (type == Data.LandType.FOREST)
                    {
                        typeSens = 1;
                        maxHeightChange = 1.2f;
                    }


                    // Offset lies in [-change, change * (2 * variation - 1)), so mountains skew
                    // downward. With change 0.4, a mountain and a random value of 0.5: 0.32 - 0.4
                    // = -0.08, then times 0.3 gives -0.024.
                    float addHeight = 2.0f * change * variation * (float)setupRandom.NextDouble() - change;
                    addHeight = addHeight * typeSens;
                    totHeight = totHeight + addHeight;

                    // Vertices near the map border are flattened to 0, but the minHeight clamp
                    // that follows runs later and can raise them again.
                    if (vpos.X<1 || vpos.Y<1 || vpos.X > widthTiles-1.8f || vpos.Y > heightTiles -1)
                        totHeight = 0;

                    // Caps differ by type: mountain 0.5, forest 1.2, water 1 times maxHeight.
                    if (totHeight > maxHeight*maxHeightChange)
                        totHeight = maxHeight * maxHeightChange;
                    if (totHeight < minHeight)
                        totHeight = minHeight;

                    // Every normal starts straight up; CalculateGridNormals then replaces it for
                    // all but the first row and column.
                    gridVerts[G_ID(j, i)] = new Vector4(0, 1, 0, totHeight);
                }
            }

            CalculateGridNormals();
        }

        /// <summary>
        /// Needs SetupTiles to have sized tiles and numTiles. The first loop gives each tile a name
        /// and object list. The second loop lays tiles out and picks ground textures, consuming the
        /// same random sequence, so any change to the first loop also changes the textures for a
        /// given seed.
        /// </summary>
        public void SetupRandomTiles(int seed)
        {
            setupRandom = new Random(seed);

            levelSetups = new LevelSetupInfo[numTiles];
            for (int i = 0; i < numTiles; i++)
            {
                LevelSetupInfo info = new LevelSetupInfo();
                levelSetups[i] = info;

                
                
                info.Name = G.NameCreator.CreateLandName(setupRandom);

                    // Target total for this tile; the sum can end below it if every type slot is
                    // used or MAXNUM caps amounts.
                    int objectNumTotal = setupRandom.Next(MIN_OBJECTS, MAX_OBJECTS+1);
                    int amountSoFar = 0;
                    
                    for (int j = 0; j < LevelSetupInfo.MAX_OBJECT_TYPES; j++)
                    {
                        int amount = 0;
                        // About 30% of types get 7 to 14 objects, the rest 1 to 6. With a target
                        // of 10, draws of 6 and then 9 trim the second to 4 and stop with two
                        // types.
                        if (setupRandom.NextDouble() > 0.7)
                            amount = setupRandom.Next(7, 15);
                        else
                            amount = setupRandom.Next(1, 7);
                        if (amountSoFar + amount > objectNumTotal)
                            amount = objectNumTotal - amountSoFar;

                        info.NumObjectTypes = j + 1;

                        bool done = false;
                        // Redraws until the type differs from all earlier slots, so NumPlacements
                        // must be at least the number of types used, or this loop cannot finish.
                        while (!done)
                        {
                            info.ObjectTypes[j] = setupRandom.Next(0, G.GameSettings.NumPlacements);

                            done = true;
                            for (int k = 0; k < j; k++)
                            {
                                if (info.ObjectTypes[j] == info.ObjectTypes[k])
                                    done = false;
                            }
                        }

                        if (amount > G.GameSettings.Placements[info.ObjectTypes[j]].MAXNUM)
                            amount = G.GameSettings.Placements[info.ObjectTypes[j]].MAXNUM;
                        info.ObjectAmounts[j] = amount;

                        amountSoFar += amount;
                        if (amountSoFar >= objectNumTotal)
                            break;
                    }
                
                tiles[i] = new OverworldTile(this, i);
                tiles[i].Info = info;
            }

            // Centres stagger by column: add alternates 0, 1 from the start of each row. Row 0
            // gives CentreW/CentreH of (1,1), (3,2), (4,1), (6,2), so odd columns sit half a row
            // lower than even ones.
            for (int i = 0; i < heightTiles; i++)
            {
                int add = 0;

                int wid = i;

                for (int j = 0; j < widthTiles; j++)
                {
                    int idx = T_ID(j, i);
                    
                    wid = wid + 1 + add;

                    tiles[idx].CentreH = 2 * i + 1 + add;
                    tiles[idx].CentreW = wid;

                    tiles[idx].TileW = j;
                    tiles[idx].TileH = i;

                    if (add > 0)
                        add = 0;
                    else
                        add = 1;

                    int type = GetTileType(j, i);

                    bool edge = false;
                    if (j == 0 || i == 0 || j == widthTiles-1 || i == heightTiles-1)
                        edge = true;

                    int tex = 1;

                    // Random.Next excludes its upper bound: water gets texture 2 or 3, mountain 5
                    // or 6, forest 7, 8 or 4, with a 9 remapped to 4.
                    switch (type)
                    {
                        case Data.LandType.WATER:
                            tex = setupRandom.Next(2, 4);
                            break;
                        case Data.LandType.MOUNTAIN:
                            tex = setupRandom.Next(5, 7);
                            break;
                        case Data.LandType.FOREST:
                            tex = setupRandom.Next(7, 10);
                            if (tex == 9)
                                tex = 4;
                            break;
                    }
                    // The texture draw above still happens for edge tiles, keeping the random
                    // sequence the same whatever seaChance is.
                    if (edge && (float)setupRandom.NextDouble()<seaChance)
                        tex = 1;


                    tiles[idx].Info.GroundIdx = tex;

                    // GroundIdx is set before LoadContent so the tile loads with its chosen
                    // texture.
                    tiles[idx].LoadContent();
                }

            }
        }


        /// <summary>
        /// Stores the score as truncated hundredths, so 12.345 becomes 1234. A new record is only
        /// written when it is strictly higher than the current score for this tile's slot. In that
        /// case the signed-in gamer on the active controller is recorded and BestTimeSet is called.
        /// Returns whether a record was written.
        /// </summary>
        public virtual bool ScoreSet(float score, DynamicObject objects)
        {
            int hundredths = (int)(score * 100);
            int currentScore = G.TheGame.GetCurrentIntScore(selectedTile + highscoreOffset);
            if (currentScore >= hundredths)
                return false;

            SignedInGamer gamer = SignedInGamer.SignedInGamers[G.ControllerIdx];
            G.TheGame.AddLifeGameHighscore(
                selectedTile + highscoreOffset, gamer,
                hundredths, objects
                );

            BestTimeSet(score);

            return true;
        }

        public virtual void BestTimeSet(float score)
        {
        }

        /// <summary>
        /// A locked tile never starts; in trial mode, a purchase offer is shown instead.
        /// </summary>
        public virtual void StartGame()
        {
            if (!IsTileLocked(selectedTile))
                G.TheGame.StartGame(this, tiles[selectedTile]);
            else
            {
                if (Guide.IsTrialMode)
                    G.TheGame.Purchase(false);
            }
        }

        /// <summary>
        /// thumbMove is |x| + |y|; below 0.5 the hold timer resets. Speed ramps from 2.0 to 2.5
        /// over the first 0.2 s, holds at 2.5 until 4 s, then rises linearly to 10 at the 12 s cap.
        /// At 8 s it is 2.5 + 7.5 * 0.5 = 6.25. Stick up moves the look-at towards -Z.
        /// </summary>
        void UpdateCamera(float elapsed, float inX, float inY)
        {
            float thumbMove = 0;
            if (inX < 0)
                thumbMove -= inX;
            else
                thumbMove += inX;
            if (inY < 0)
                thumbMove -= inY;
            else
                thumbMove += inY;

            if (thumbMove < 0.5f)
                cameraPressTime = 0;
            else
                cameraPressTime += elapsed;

            if (cameraPressTime > 12)
                cameraPressTime = 12;

            float CamSpeed = 2.5f;

            //ramp up camera speed

            if (cameraPressTime < 0.2f)
                CamSpeed = 2.0f + 0.5f * (cameraPressTime / 0.2f);
            else if (cameraPressTime > 4.0f)
                CamSpeed = 2.5f + 7.5f * ((cameraPressTime - 4.0f) / 8.0f);
            

            float camMove = elapsed * CamSpeed * inX;
            float camMove2 = -elapsed * CamSpeed * inY;
            G.Camera.CameraLookAt = G.Camera.CameraLookAt + new Vector3(camMove, 0, camMove2);
        }

        /// <summary>
        /// Input is only read while the pad is connected. B or Start is accepted even during a
        /// fade, so it can redirect an A fade to the front end and restart the countdown at 0.8.
        /// </summary>
        void UpdateUserInput(GameTime gameTime, Game game)
        {
            
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (XInputHelper.GamePads[G.ControllerIdx].IsConnected())
            {
                if (XInputHelper.GamePads[G.ControllerIdx].APressed && fadeOut < 0)
                {
                    fadeOut = 1.1f;
                    bToFront = false;
                }
                else if (XInputHelper.GamePads[G.ControllerIdx].BPressed || XInputHelper.GamePads[G.ControllerIdx].StartPressed)
                {
                    fadeOut = 0.8f;
                    bToFront = true;

                }
                UpdateCamera(elapsed, XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftX,
                    XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY);
            }
        }


        /// <summary>
        /// Approximate inverse of the tile layout: row = z / (2 * 0.866), column = x / 1.5, clamped
        /// to the map. World (6, 3.464) gives column 4, row 2. The result is fractional, and
        /// callers truncate it.
        /// </summary>
        public Vector2 ApproxTilePosFromWorldPos(Vector2 pos)
        {
            float h = pos.Y / (float)(Math.Sqrt(0.75f));

            float height = h / 2.0f;
            float width=pos.X/1.5f;
            if (height > heightTiles - 0.6f)
                height = heightTiles - 0.6f; //Need the -s for if we are on far side - not strictly 0.5 decrease
            if (width > widthTiles -1 )
                width = widthTiles-1;
            if (height < 0)
                height = 0;
            if (width < 0)
                width = 0;

            return new Vector2(width, height);
        }

        /// <summary>
        /// GetTileType expects one texture pixel per tile, in row-major order, for a map of w by h
        /// tiles.
        /// </summary>
        public void SetupTiles(int w, int h)
        {
            this.widthTiles = w;
            heightTiles = h;
            numTiles = widthTiles * heightTiles;

            colors1D = new Color[widthTiles * heightTiles];
            typeTexture.GetData<Color>(colors1D);

            tiles = new OverworldTile[numTiles];
        }

        public virtual void PlaySpeech()
        {
        }


        public override void Init()
        {
            base.Init();
        }

        public virtual bool IsTileLocked(int id)
        {
            return false;            
        }

        public void CheckForSpeech()
        {
            if (needSpeech)
            {
                PlaySpeech();
                needSpeech = false;
            }
        }

        /// <summary>
        /// Always returns false; when CheckOkToRun fails it returns before reading input or moving
        /// the camera.
        /// </summary>
        public override bool Update(GameTime gameTime, Game game)
        {
            if(!G.CheckOkToRun())
                return false;
            
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateUserInput(gameTime, game);

            CheckForSpeech();

            selectedTile = GetSelectedTile();

            

            // The camera sits 4 units above and 4 units towards +Z from the look-at point every
            // frame, so only the look-at needs moving.
            G.Camera.CameraPosition = G.Camera.CameraLookAt + new Vector3(0, 4, 4);

            G.Camera.CameraViewMatrix = Matrix.CreateLookAt(G.Camera.CameraPosition,
                    G.Camera.CameraLookAt, Vector3.Up);

            G.Camera.CameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f), G.Device.Viewport.AspectRatio,
                    1.0f, 10000.0f);
            
            // Counts down at 2.5 per second: the 1.1 start for a game lasts about 0.44 s, and the
            // 0.8 start for the front end about 0.32 s. -1 marks it finished before acting.
            if (fadeOut > 0)
            {
                fadeOut -= elapsed * 2.5f;
                if (fadeOut <= 0)
                {
                    fadeOut = -1;
                    if (bToFront)
                    {
                        G.TheGame.GotoFrontEnd(FrontEndScreen.BACK_FADE_BLUE);
                    }
                    else
                        StartGame();
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the tile under the camera approximately, then checks the 3x3 block around it and
        /// keeps the tile whose CentrePos is nearest to the look-at in 3D. Returns 0 if no
        /// candidate exists.
        /// </summary>
        public int GetSelectedTile()
        {
            int selectedTile = 0;
            float closestDist = 1000000000;
            Vector2 pos = new Vector2(G.Camera.CameraLookAt.X, G.Camera.CameraLookAt.Z);
            Vector2 pos2 = ApproxTilePosFromWorldPos(pos);

            int w = (int)pos2.X;
            int h = (int)pos2.Y;
            int boxSize = 1;

            for (int i = w - boxSize; i < w + boxSize + 1; i++)
            {
                for (int j = h - boxSize; j < h + boxSize + 1; j++)
                {
                    int id = T_ID(i, j);
                    if (id < numTiles && id >= 0  && tiles[id]!=null)
                    {
                        Vector3 centre = tiles[id].CentrePos();
                        float dist = (centre - G.Camera.CameraLookAt).Length();
                        if (dist < closestDist)
                        {
                            selectedTile = id;
                            closestDist = dist;
                        }
                    }

                }

            }



            return selectedTile;
        }



        /// <summary>
        /// Shows the selected tile's name, in red when locked, then its object icons and counts,
        /// then the current top scorer and target or an unclaimed label.
        /// </summary>
        public void RenderTileHUD(SpriteBatch batch)
        {
            LevelSetupInfo info = tiles[selectedTile].Info;
            int numOb = info.NumObjectTypes;

            Vector2 origin = new Vector2(0, 0);

            bool isLocked = IsTileLocked(selectedTile);

            Color color = new Color(255, 255, 255, 255);
            if (isLocked)
                color = new Color(255, 0, 0, 255);

            Vector2 pos = new Vector2(120, 80);
            batch.DrawString(Images.FontMenuTitle, info.Name, pos, color, 0, origin, 1, SpriteEffects.None, 0.5f);

            for (int i = 0; i < numOb; i++)
            {
                // Icons run right to left from x = 1100 in steps of 100, drawn in reverse type
                // order, so type 0 ends up leftmost and the last type at 1100. Each is centred on
                // pos2 at half size.
                PhysicsInfo ob = (PhysicsInfo)G.GameSettings.Placements[info.ObjectTypes[numOb - i - 1]];
                Vector2 pos2 = new Vector2(1100 - 100 * i, 120);
                Vector2 boxPos = pos2;
                boxPos.X -= 0.25f * ob.TEXTURE.Width;
                boxPos.Y -= 0.25f * ob.TEXTURE.Height;
                Rectangle r = new Rectangle((int)boxPos.X, (int)boxPos.Y, (int)(0.5f * ob.TEXTURE.Width), (int)(0.5f * ob.TEXTURE.Height));

                batch.Draw(ob.TEXTURE, r, new Color(255, 255, 255, 150));

                Vector2 pos3 = pos2 + new Vector2(-15, 0.25f * ob.TEXTURE.Height + 2);

                int num = info.ObjectAmounts[numOb-i-1];
                string s = "" + num;
                // Two-digit counts shift 10 pixels left to stay roughly centred under the icon.
                if(num>9)
                    pos3.X -= 10;

                Color amountColor = new Color(255, 255, 255, 125);         
                batch.DrawString(Images.FontMenu, s, pos3, amountColor, 0, origin, 1, SpriteEffects.None, 0.5f);
            }

            Vector2 topNamePos = new Vector2(120, 550);
            TopScoreEntry topscore = G.TheGame.GetCurrentTopscore(selectedTile + highscoreOffset);
            if (topscore != null)
            {
                string name = "The Empire of " + topscore.Gamertag;
                batch.DrawString(Images.FontMenu, name, topNamePos, color, 0, origin, 1, SpriteEffects.None, 0.5f);

                Vector2 topHeightPos = new Vector2(120, 600);
                float h = G.TheGame.GetCurrentTargetHeight(selectedTile+highscoreOffset);
                string heightString = "Target: "+G.MakeTargetString(h);
                batch.DrawString(Images.FontMenu, heightString, topHeightPos, color, 0, origin, 1, SpriteEffects.None, 0.5f);

            }
            else
            {
                string name = "Unclaimed land";
                batch.DrawString(Images.FontMenu, name, topNamePos, color, 0, origin, 1, SpriteEffects.None, 0.5f);
            }

            
        }


        public virtual void RenderMap(SpriteBatch batch)
        {
        }

        /// <summary>
        /// Draws a 4x4 patch of 10-unit ground squares near the camera with lighting off. Then it
        /// draws the tiles within the render window around the selection, and finally the sprite
        /// layer with the map, HUD and fades in one batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            effect.Texture = Images.Grounds[3];
            Matrix world = Matrix.Identity;
            effect.LightingEnabled = false;
            world.Up = 10 * world.Up;
            world.Left = 10 * world.Left;
            Matrix rot = Matrix.CreateRotationX(-(float)Math.PI/2.0f);
            world = world * rot;
            // Snaps to a multiple of 10 by truncating toward zero; with look-at x = 21.5, (21.5 -
            // 15) / 10 = 0.65 gives startX 0.
            float startX = (int)((G.Camera.CameraLookAt.X - 15) / 10.0f) * 10.0f;
            float startZ = (int)((G.Camera.CameraLookAt.Z - 15) / 10.0f) * 10.0f;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Vector3 pos = new Vector3(startX + 10.0f * i, 0, startZ + 10.0f * j);
                    world.Translation = pos;
                    // The square's scale, rotation and position are folded into View rather than
                    // set as World.
                    effect.View = world * G.Camera.CameraViewMatrix;
                    effect.Projection = G.Camera.CameraProjectionMatrix;
                    effect.DiffuseColor = new Vector3(0.8f, 0.8f, 0.9f);
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        G.Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, squareVertices, 0, 2);

                    }
                }
            }
            effect.LightingEnabled = true;

            int sel = selectedTile;
            int cx = tiles[selectedTile].TileW;
            int cy = tiles[selectedTile].TileH;
            // The window extends RENDER_SIDE columns either side, RENDER_UP rows above and
            // RENDER_DOWN below the selected tile, clamped to the map.
            int startBoxX = cx - Defines.RENDER_SIDE;
            if (startBoxX < 0)
                startBoxX = 0;

            int endBoxX = cx + Defines.RENDER_SIDE;
            if (endBoxX > widthTiles)
                endBoxX = widthTiles;

            int startBoxH = cy - Defines.RENDER_UP;
            if (startBoxH < 0)
                startBoxH = 0;

            int endBoxH = cy + Defines.RENDER_DOWN;
            if (endBoxH > heightTiles)
                endBoxH = heightTiles;


            for (int i = startBoxH; i < endBoxH; i++)
            {
                for (int j = startBoxX; j < endBoxX; j++)
                {
                    int id = T_ID(j, i);

                    if (tiles[id] != null)
                    {

                        //If the tile before this one on the list is on the row above this one, render it before this one
                        if (id < numTiles - 1 && tiles[id + 1] != null && tiles[id + 1].CentreH < tiles[id].CentreH)
                        {
                            if (id + 1 == sel)
                                tiles[id + 1].RenderTile(true, effect, squareVertices);
                            else
                                tiles[id + 1].RenderTile(false, effect, squareVertices);
                            if (id == sel)
                                tiles[id].RenderTile(true, effect, squareVertices);
                            else
                                tiles[id].RenderTile(false, effect, squareVertices);
                            // Odd columns sit lower than the even column after them, so from an
                            // even start, column 1 draws 2 then 1, skips 2, and column 3 draws 4
                            // then 3.
                            j++;
                        }
                        else
                        {
                            if (id == sel)
                                tiles[id].RenderTile(true, effect, squareVertices);
                            else
                                tiles[id].RenderTile(false, effect, squareVertices);
                        }
                    }
                }
            }


            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            RenderMap(batch);
            RenderTileHUD(batch);



            if (fadeOut > 0)
            {
                Rectangle r = new Rectangle(0, 0, 1280, 720);
                // Alpha grows as fadeOut falls: an A fade starts fully transparent, a B fade
                // starts at about 76, and below 0.1 it is forced opaque.
                byte col = (byte)(255.0f * (1.1f - fadeOut));
                if (fadeOut < 0.1f)
                    col = 255;
                if(!bToFront)
                    batch.Draw(Images.BlankBlack, r, new Color(255, 255, 255, (int)col));
                else
                    batch.Draw(Images.BlankWhite, r, new Color(Defines.BAC_FADE_COL_R,Defines.BAC_FADE_COL_G,
                        Defines.BAC_FADE_COL_B, col));
            }
            if (fadeIn > 0)
            {
                // Steps per Draw call rather than per second, so the fade-in lasts about 34
                // frames.
                fadeIn -= 0.03f;
                if (fadeIn <= 0)
                    fadeIn = -1;
            }
            if (fadeIn > 0)
            {
                Rectangle r = new Rectangle(0, 0, 1280, 720);
                byte col = (byte)(255.0f * fadeIn);
                batch.Draw(Images.BlankWhite, r, new Color(Defines.BAC_FADE_COL_R,Defines.BAC_FADE_COL_G,
                    Defines.BAC_FADE_COL_B, col));

            }



            batch.End();



        }
    }
}
