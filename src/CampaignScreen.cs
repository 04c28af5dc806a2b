/*
 * Runs the single-player campaign map. This is an overworld whose tile grid is either generated
 * from a fixed seed or loaded from a save, with eight fixed tiles forming the campaign path. The
 * persisted count of owned tiles steers the screen: Init and OnReturn recount it, and from it the
 * screen picks which path tiles are unlocked, where the camera starts, which target marker each
 * path tile shows and which voice line plays. SetupCampaignTiles must run after the tiles exist,
 * because it indexes them by grid position. UpdateSingleMap repaints the minimap texture, which
 * RenderMap then draws with a radar box that tracks the camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.SamplesFramework;
using System.IO;
using Microsoft.Xna.Framework.Net;

namespace Tower
{
    public class CampaignScreen : OverworldScreen
    {

        public float fadeLevel;
        public float fadeOutLevel;
        public float backgroundfadeLevel;

        /// <summary>
        /// Grid ids of the eight campaign tiles in path order. Index n is the tile that opens after
        /// n claims, so every index taken from the claimed count must stay below eight.
        /// </summary>
        public int[] campaignTiles;
        /// <summary>
        /// Set by UpdateSingleCompleted when the claimed count changes on a call made with voice
        /// requested.
        /// </summary>
        public bool bPlayNextSpeech;

        public CampaignScreen(Game game) : base(game)
        {
            seaChance = 0.5f;
            bPlayNextSpeech = false;
            campaignTiles = new int[8];
            G.Camera.CameraLookAt = new Vector3(2, 0, 10);
            worldSaveName = "SingleWorldSave.abc";
        }

        /// <summary>
        /// Fixes the eight path tiles by grid coordinate and overwrites their name, ground index
        /// and object lists, replacing whatever the generator or save left there. ObjectTypes and
        /// ObjectAmounts are paired by index, and only the first NumObjectTypes entries are set (at
        /// most five here). The tiles must already be filled by SetupTiles or a loaded save.
        /// </summary>
        public void SetupCampaignTiles()
        {
            // The path climbs from (1,5) to (7,1). Every coordinate goes through T_ID, so each
            // must lie inside the single-player grid.
            campaignTiles[0] = T_ID(1,5);
            campaignTiles[1] = T_ID(2,5);
            campaignTiles[2] = T_ID(3, 4);
            campaignTiles[3] = T_ID(4,4);
            campaignTiles[4] = T_ID(5,3);
            campaignTiles[5] = T_ID(6,3);
            campaignTiles[6] = T_ID(7,2);
            campaignTiles[7] = T_ID(7, 1);

            int id = campaignTiles[0];
            tiles[id].Info.Name = "Eaasetatakia";
            tiles[id].Info.GroundIdx = 1;
            tiles[id].Info.NumObjectTypes = 2;
            tiles[id].Info.ObjectTypes[0] = 1;
            tiles[id].Info.ObjectTypes[1] = 4;
            tiles[id].Info.ObjectAmounts[0] = 4;
            tiles[id].Info.ObjectAmounts[1] = 1;

            id = campaignTiles[1];
            tiles[id].Info.Name = "Moorblokica";
            tiles[id].Info.GroundIdx = 2;
            tiles[id].Info.NumObjectTypes = 4;
            tiles[id].Info.ObjectTypes[0] = 4;
            tiles[id].Info.ObjectTypes[1] = 11;
            tiles[id].Info.ObjectTypes[2] = 12;
            tiles[id].Info.ObjectTypes[3] = 5;
            tiles[id].Info.ObjectAmounts[0] = 8;
            tiles[id].Info.ObjectAmounts[1] = 2;
            tiles[id].Info.ObjectAmounts[2] = 1;
            tiles[id].Info.ObjectAmounts[3] = 1;

            id = campaignTiles[2];
            tiles[id].Info.Name = "Abitlikashire";
            tiles[id].Info.GroundIdx = 3;
            tiles[id].Info.NumObjectTypes = 5;
            tiles[id].Info.ObjectTypes[0] = 19;
            tiles[id].Info.ObjectTypes[1] = 17;
            tiles[id].Info.ObjectTypes[2] = 10;
            tiles[id].Info.ObjectTypes[3] = 20;
            tiles[id].Info.ObjectTypes[4] = 0;
            tiles[id].Info.ObjectAmounts[0] = 4;
            tiles[id].Info.ObjectAmounts[1] = 4;
            tiles[id].Info.ObjectAmounts[2] = 4;
            tiles[id].Info.ObjectAmounts[3] = 1;
            tiles[id].Info.ObjectAmounts[4] = 1;

            id = campaignTiles[3];
            tiles[id].Info.Name = "The Deserted Desert";
            tiles[id].Info.GroundIdx = 5;
            tiles[id].Info.NumObjectTypes = 2;
            tiles[id].Info.ObjectTypes[0] = 9;
            tiles[id].Info.ObjectTypes[1] = 7;
            tiles[id].Info.ObjectAmounts[0] = 10;
            tiles[id].Info.ObjectAmounts[1] = 8;

            id = campaignTiles[4];
            tiles[id].Info.Name = "Pyrimidopia";
            tiles[id].Info.GroundIdx = 6;
            tiles[id].Info.NumObjectTypes = 5;
            tiles[id].Info.ObjectTypes[0] = 18;
            tiles[id].Info.ObjectTypes[1] = 14;
            tiles[id].Info.ObjectTypes[2] = 8;
            tiles[id].Info.ObjectTypes[3] = 11;
            tiles[id].Info.ObjectTypes[4] = 5;
            tiles[id].Info.ObjectAmounts[0] = 4;
            tiles[id].Info.ObjectAmounts[1] = 3;
            tiles[id].Info.ObjectAmounts[2] = 2;
            tiles[id].Info.ObjectAmounts[3] = 1;
            tiles[id].Info.ObjectAmounts[4] = 2;

            id = campaignTiles[5];
            tiles[id].Info.Name = "The Broken Land";
            tiles[id].Info.GroundIdx = 4;
            tiles[id].Info.NumObjectTypes = 4;
            tiles[id].Info.ObjectTypes[0] = 15;
            tiles[id].Info.ObjectTypes[1] = 14;
            tiles[id].Info.ObjectTypes[2] = 13;
            tiles[id].Info.ObjectTypes[3] = 0;
            tiles[id].Info.ObjectAmounts[0] = 3;
            tiles[id].Info.ObjectAmounts[1] = 2;
            tiles[id].Info.ObjectAmounts[2] = 5;
            tiles[id].Info.ObjectAmounts[3] = 2;

            id = campaignTiles[6];
            tiles[id].Info.Name = "The Black Mountains";
            tiles[id].Info.GroundIdx = 7;
            tiles[id].Info.NumObjectTypes = 4;
            tiles[id].Info.ObjectTypes[0] = 17;
            tiles[id].Info.ObjectTypes[1] = 19;
            tiles[id].Info.ObjectTypes[2] = 3;
            tiles[id].Info.ObjectTypes[3] = 5;
            tiles[id].Info.ObjectAmounts[0] = 4;
            tiles[id].Info.ObjectAmounts[1] = 2;
            tiles[id].Info.ObjectAmounts[2] = 3;
            tiles[id].Info.ObjectAmounts[3] = 5;

            id = campaignTiles[7];
            tiles[id].Info.Name = "The High Ground";
            tiles[id].Info.GroundIdx = 8;
            tiles[id].Info.NumObjectTypes = 4;
            tiles[id].Info.ObjectTypes[0] = 4;
            tiles[id].Info.ObjectTypes[1] = 12;
            tiles[id].Info.ObjectTypes[2] = 1;
            tiles[id].Info.ObjectTypes[3] = 10;
            tiles[id].Info.ObjectAmounts[0] = 15;
            tiles[id].Info.ObjectAmounts[1] = 1;
            tiles[id].Info.ObjectAmounts[2] = 4;
            tiles[id].Info.ObjectAmounts[3] = 1;

            // Optionally dumps each single-player tile's description and top score to a text file.
            if (Defines.SAVE_EMPIRE)
            {
                WriteOutSinglePlayerScores();
            }
            
        }
        

        /// <summary>
        /// Repaints the minimap from the grid. Each cell becomes a block coloured by terrain type:
        /// 0 green, 1 yellow, 2 grey, anything else blue. Tiles owned by the player are painted
        /// magenta instead.
        /// </summary>
        public void UpdateSingleMap()
        {
            Color[] colours = new Color[Images.SingleMap.Width * Images.SingleMap.Height];
            for (int y=0;y<Defines.SINGLE_HEIGHT;y++)
            {
                // Reset for each row so every row starts unshifted. It then flips per column, so
                // odd columns sit lower and form a staggered layout.
                bool bOffset = false;

                for (int x=0;x<Defines.SINGLE_WIDTH;x++)
                {
                    int tileId = T_ID(x,y);
                    int status = tiles[tileId].CurrentStatus();
                    int type = GetTileType(x, y);

                    Color destCol = Color.Blue;
                    switch (type)
                    {
                        case 0: destCol = Color.Green; break;
                        case 1: destCol = Color.Yellow; break;
                        case 2: destCol = Color.Gray; break;
                    }

                    if (status == OverworldTile.STATUS_OURS)
                    {
                        // Our tiles are drawn magenta, over the terrain colour.
                        destCol = new Color(255,0,255,255);
                    }

                    // subW is the block size in both directions; subH is only the downward shift
                    // of odd columns. Example: cell (1,0) is an odd column, so it fills pixels x
                    // 10..19 and y 4..13.
                    int subW = 10;
                    int subH = 4;

                    for (int j=0;j<subW;j++)
                    {
                        for (int i = 0; i < subW; i++)
                        {
                            // Odd-column blocks reach 4 pixels into the next row's area, which is
                            // painted later and overwrites the overlap. When odd columns exist,
                            // the texture must be at least SINGLE_WIDTH*10 wide and
                            // SINGLE_HEIGHT*10+4 tall, or the index runs past the array.
                            int destY = y * subW + i;
                            if (bOffset)
                            {
                                destY += subH;
                            }
                            int destX = x * subW + j;
                            colours[destY * Images.SingleMap.Width + destX] =  destCol;
                        }
                    }
                    
                    bOffset =!bOffset;
                }
            }
            // The whole array is uploaded, so any pixel not covered by a block keeps the default
            // Color value of transparent black.
            Images.SingleMap.SetData(colours);
        }

        /// <summary>
        /// Maps the camera's ground position (X, Z) to a pixel offset on the 150x96 minimap. X is
        /// multiplied by 10 and clamped to 0..150; Z is multiplied by 9 and clamped to 10..85.
        /// Example: look-at (2,0,10) gives (20,90), which clamps to (20,85).
        /// </summary>
        public Vector2 RadarMapPos()
        {
            Vector2 pos = new Vector2(G.Camera.CameraLookAt.X, G.Camera.CameraLookAt.Z);
            float fy = 9 * pos.Y;
            float fx = 10 * pos.X;

            if (fx > 150) fx = 150;
            if (fy > 85) fy = 85;
            if (fx < 0) fx = 0;
            if (fy < 10) fy = 10;

            return new Vector2(fx, fy);
        }

        /// <summary>
        /// Counts owned tiles across the whole grid, not only path tiles, and stores the count in
        /// the persistent info. It saves only when the count changed, and only then sets
        /// bPlayNextSpeech if bVoice is true.
        /// </summary>
        public void UpdateSingleCompleted(bool bVoice)
        {
            int numCompleted = 0;
            for (int y = 0; y < numTiles; y++)
            {
                int status = tiles[y].CurrentStatus();
                if (status == OverworldTile.STATUS_OURS)
                {
                    numCompleted++;
                }
            }


            if (numCompleted != G.Persist.SinglePlayerLevelsCompleted)
            {
                G.Persist.SinglePlayerLevelsCompleted = numCompleted;
                G.Persist.Save();
                if (bVoice)
                {
                    bPlayNextSpeech = true;
                }
            }
        }

        /// <summary>
        /// After the base records a best time, the tile may now be owned, so the claimed count is
        /// refreshed with voice enabled.
        /// </summary>
        public override void BestTimeSet(float score)
        {
            base.BestTimeSet(score);
            UpdateSingleCompleted(true);
        }

        /// <summary>
        /// Path tiles 0 through the claimed count are open, so the next unclaimed one is playable.
        /// Every other tile stays locked until more than seven are claimed, at which point all
        /// tiles open. Example: 2 claimed opens campaignTiles[0], [1] and [2].
        /// </summary>
        public override bool IsTileLocked(int id)
        {
            if (Defines.NO_LOCK)
            {
                return false;
            }

            int numCompleted =G.Persist.SinglePlayerLevelsCompleted;
            // Trial mode caps progress at 4, which leaves only the first five path tiles open.
            if (Guide.IsTrialMode && numCompleted > 4)
            {
                numCompleted = 4;
            }
            // After this check numCompleted is at most 7, so the loop below stays inside the
            // eight-entry array.
            if (numCompleted > 7)
            {
                return false;
            }
            for (int count=0;count <= numCompleted;count++)
            {
                if (id == campaignTiles[count])
                {
                    return false;
                }
            }
            return true;
        }


        public override void LoadContent()
        {
            typeTexture =G.TheGame.Content.Load<Texture2D>("Landscapes/SinglePlayerMap");
            base.LoadContent();
        }

        /// <summary>
        /// Writes SingleScores.txt as plain text. For each of the first SINGLE_TILES tiles it
        /// writes a line with id, width, height and name, then either 0 (no top score) or 1
        /// followed by whatever the entry writes. It does nothing when saving is unavailable or
        /// there is no score table.
        /// </summary>
        public void WriteOutSinglePlayerScores()
        {
            bool CanSave = PlayerIndexExtensions.CanSaveOrLoadGame();
            if (!CanSave || G.Scores == null)
            {
                return;
            }


            using StorageContainer container = G.OpenContainer(G.StorageDevice, Defines.CONTAINER_NAME);


            string filename = "SingleScores.txt";

            using (Stream stream = container.CreateFile(filename))
            {
                StreamWriter output = new StreamWriter(stream);

                for (int i = 0; i < Defines.SINGLE_TILES; i++)
                {
                    TopScoreEntry entry = G.Scores.GetTopEntry(i);

                    OverworldTile tile = tiles[i];
                    String desc = "ID: " + tile.TileID + " W: " + tile.TileW + " H: " + tile.TileH + " " + tile.Info.Name;
                    output.WriteLine(desc);

                    if (entry == null)
                    {
                        output.WriteLine(0);
                    }
                    else
                    {
                        output.WriteLine(1);
                        entry.write(output);
                    }

                }
                // Closing the writer flushes its buffered text before the using block disposes the
                // stream.
                output.Close();
            }
        }


        /// <summary>
        /// Builds a fresh grid in order: tiles, a random vertex mesh sized to cover them, random
        /// terrain, then the fixed path tiles. The vertex grid is (1.5w + h + 4) by (2h + 4); for
        /// example, w=10 and h=6 give 25 by 16. Tiles use seed+1 so their random sequence differs
        /// from the vertices'.
        /// </summary>
        public void SetupRandom(int w, int h, int seed)
        {
            SetupTiles(w, h);
            int wAcross = (int)(1.5f * w + h + 4);
            int wUp = 2 * h + 4;
            SetupRandomGridVerts(seed, wAcross, wUp, 0.0f, 1.0f, 1.0f);
            SetupRandomTiles(seed + 1);
            SetupCampaignTiles();
        }

        void UpdateUserInput(GameTime gameTime, Game game)
        {
        }


        /// <summary>
        /// Returns the centre of the path tile at the claimed count, which is the next one to play.
        /// The count is capped at 7, so a finished campaign starts on the last tile. Example: 3
        /// claimed starts on campaignTiles[3].
        /// </summary>
        public Vector3 GetStartPos()
        {
            int gameProgress = G.Persist.SinglePlayerLevelsCompleted;
            if (gameProgress > 7)
            {
                gameProgress = 7;
            }

            Vector3 start = tiles[campaignTiles[gameProgress]].CentrePos();

            return start;
        }

        /// <summary>
        /// Either generates the grid from seed 16 and saves it, or loads it from the save. Both
        /// routes apply the fixed path tiles, since SetupRandom calls SetupCampaignTiles itself.
        /// The claimed count is then recomputed before the camera start and minimap are set,
        /// because both depend on it.
        /// </summary>
        public override void Init()
        {
            

            if (Defines.CREATE_AND_SAVE_GRID)
            {
                SetupRandom(Defines.SINGLE_WIDTH, Defines.SINGLE_HEIGHT, 16);
                SaveWorldData();
            }
            else
            {
                LoadWorldDataFromSave();
                SetupCampaignTiles();
            }

            UpdateSingleCompleted(false);

            G.Camera.CameraLookAt = GetStartPos();

            UpdateSingleMap();

            base.Init();
        }


        /// <summary>
        /// On returning from a level: request speech, refresh the claimed count without voice,
        /// repaint the minimap and recentre the camera on the next path tile.
        /// </summary>
        public override void OnReturn()
        {            
            needSpeech = true;
            UpdateSingleCompleted(false);
            UpdateSingleMap();
            G.Camera.CameraLookAt = GetStartPos();
        }

        /// <summary>
        /// Sets the TargetTile marker on each path tile from the claimed count. Claimed tiles get
        /// 11 (first), 13 (seventh), 14 (eighth) or 12 (all others). The next unclaimed tile gets 1
        /// if it is first or last on the path, otherwise 2. Example: 3 claimed gives 11, 12, 12,
        /// then 2 on campaignTiles[3].
        /// </summary>
        public void UpdateSingleTargets()
        {
            int numCompleted = G.Persist.SinglePlayerLevelsCompleted;

            // Capped at 8 so the loop never reads past campaignTiles.
            if (numCompleted > 8)
            {
                numCompleted = 8;
            }

            for (int count = 0; count < numCompleted; count++)
            {
                if (count == 0)
                {
                    tiles[campaignTiles[count]].TargetTile = 11;
                }
                else if (count == 6)
                {
                    tiles[campaignTiles[count]].TargetTile = 13;
                }
                else if (count == 7)
                {
                    tiles[campaignTiles[count]].TargetTile = 14;
                }
                else
                {
                    tiles[campaignTiles[count]].TargetTile = 12;
                }
            }

            // All eight are claimed, so there is no next tile to mark.
            if (numCompleted > 7)
            {
                return;
            }

            if (numCompleted == 0 || numCompleted == 7)
            {
                tiles[campaignTiles[numCompleted]].TargetTile = 1;
            }
            else
            {
                tiles[campaignTiles[numCompleted]].TargetTile = 2;
            }

        }

        /// <summary>
        /// Plays each progress voice once per new claimed count. VoicePlayed starts at -1, so with
        /// 0 claimed, voice 0 plays once and VoicePlayed becomes 0. In trial mode past 4 claims,
        /// the trial-end voice plays instead and VoicePlayed is left unchanged, so it plays again
        /// on each call. ReduceVolFor gets a different number for each voice.
        /// </summary>
        public override void PlaySpeech()
        {
            if (G.Persist.SinglePlayerLevelsCompleted < 9 && G.Persist.VoicePlayed < G.Persist.SinglePlayerLevelsCompleted)
            {
                if (Guide.IsTrialMode && G.Persist.SinglePlayerLevelsCompleted > 4)
                {
                    G.SoundManager.RequestVoice(SoundManager.VOICE_TRIALEND);
                    G.SoundManager.ReduceVolFor(13);
                }
                else
                {
                    G.SoundManager.RequestVoice(G.Persist.SinglePlayerLevelsCompleted);
                    G.SoundManager.RequestVoice(G.Persist.SinglePlayerLevelsCompleted);
                    G.SoundManager.ReduceVolFor(21);
                    G.Persist.VoicePlayed = G.Persist.SinglePlayerLevelsCompleted;
                    G.Persist.Save();
                }
            }
            else if (G.Persist.SinglePlayerLevelsCompleted >= 60)
            {
                // Reached when the count is 60 or more. Nothing is recorded here, so this voice
                // repeats on each call.
                G.SoundManager.RequestVoice(9);
                G.SoundManager.ReduceVolFor(20);
            }
        }

        /// <summary>
        /// Draws, in turn, the background, the minimap at (980,540), a 50x50 radar box at the
        /// camera's minimap offset, the outline frame and the claimed count out of 60.
        /// </summary>
        public override void RenderMap(SpriteBatch batch)
        {
            Rectangle destRect = new Rectangle(0, 0, 1280, 720);
            batch.Draw(Images.SingleMapBackground, destRect, new Color(255, 255, 255, 255));

            Rectangle miniMapRect = new Rectangle(980, 540, 150, 96);
            batch.Draw(Images.SingleMap, miniMapRect,new Color(255,255,255,255));


            Vector2 radarpos = RadarMapPos();

            // Subtracting 25 centres the 50-pixel box on the offset. With offset (20,85), its
            // top-left is (975,600).
            Rectangle radarRect = new Rectangle((int)radarpos.X+980-25, (int)radarpos.Y+540-25, 50, 50);
            batch.Draw(Images.MapRadar, radarRect, new Color(255, 255, 255, 255));

            batch.Draw(Images.SingleMapOutline, destRect, new Color(255,255,255,255));

            Vector2 strpos = new Vector2(940, 475);
            int completed = G.Persist.SinglePlayerLevelsCompleted;
            Vector2 fontorigin = new Vector2(0, 0);
            string claimed = "Claimed: " + completed + "/60";
            batch.DrawString(Images.FontMenu, claimed, strpos,Color.White, 0,fontorigin, 1.0f, SpriteEffects.None, 0.5f);

        }

       /// <summary>
       /// Targets are recomputed every frame before the base update, so the markers follow the
       /// latest claimed count.
       /// </summary>
       public override bool Update(GameTime gameTime, Game game)
        {
            UpdateSingleTargets();

            return base.Update(gameTime, game);
        }

        
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

    }
}
