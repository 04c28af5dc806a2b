/*
 * Runs the online overworld map, a grid generated from a fixed seed or loaded from a save, where
 * tiles may be owned by the player or by others. UpdateOnlineMap repaints the minimap and records
 * whether any tile belongs to others. PlaySpeech uses that flag, with the account and trial state,
 * to pick one prompt per call. Each frame, Update takes queued messages one at a time, shows each
 * for 2.5 seconds and repaints the minimap when one arrives. Draw overlays the current message
 * after the base screen.
 */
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
using Microsoft.Xna.Framework.Net;

namespace Tower
{
    public class OnlineWorldScreen : OverworldScreen
    {

        public float fadeLevel;
        public float fadeOutLevel;
        public float backgroundfadeLevel;
        /// <summary>
        /// Seconds left for the current message. Zero or below means nothing is showing and the
        /// next message may be popped.
        /// </summary>
        public float messageTimer;
        public string message;
        /// <summary>
        /// True when any tile is owned by others. It starts true and is recomputed by
        /// UpdateOnlineMap.
        /// </summary>
        public bool otherPlayers;

        //speech request variables
        bool bSpeechNoOnePlayed;
        /// <summary>
        /// This flag and its neighbours live only on this instance and are never saved, so each
        /// prompt plays at most once per screen instance.
        /// </summary>
        bool bSpeechBuyPlayed;
        bool bSpeechNoAcctPlayed;

        public OnlineWorldScreen(Game game) : base(game)
        {
            // Set to SINGLE_TILES, the number of score entries the campaign writes out for its own
            // tiles.
            highscoreOffset = Defines.SINGLE_TILES;
            messageTimer = -1;
            message = "";
            otherPlayers = true;
            bSpeechNoOnePlayed = false;
            bSpeechBuyPlayed = false;
            bSpeechNoAcctPlayed = false;
        }
      
        public override void LoadContent()
        {
            typeTexture =G.TheGame.Content.Load<Texture2D>("Landscapes/OnlineMap");
            base.LoadContent();
        }

        /// <summary>
        /// Uses the same grid sizing as the campaign's SetupRandom but adds no fixed path tiles.
        /// </summary>
        public void SetupRandom(int w, int h, int seed)
        {
            SetupTiles(w, h);
            int wAcross = (int)(1.5f * w + h + 4);
            int wUp = 2 * h + 4;
            SetupRandomGridVerts(seed, wAcross, wUp, 0.0f, 1.0f, 1.0f);
            SetupRandomTiles(seed + 1);
        }

        void UpdateUserInput(GameTime gameTime, Game game)
        {
        }


        /// <summary>
        /// Repainting also refreshes otherPlayers, which the speech choice reads.
        /// </summary>
        public override void OnReturn()
        {
            needSpeech = true;
            UpdateOnlineMap();
        }


        /// <summary>
        /// Returns the centre of the last owned tile in index order, or a fixed point when the
        /// player owns none.
        /// </summary>
        public Vector3 GetStartPos()
        {
            Vector3 start = new Vector3(21.5f, 0, 9.5f);

            for (int i = 0; i < numTiles; i++)
            {
                int status = tiles[i].CurrentStatus();
                if (status == OverworldTile.STATUS_OURS)
                {
                    start = tiles[i].CentrePos();
                }
            }

            return start;
        }

        /// <summary>
        /// Generating uses seed 45. The camera start is chosen before the minimap is repainted.
        /// </summary>
        public override void Init()
        {

            if (Defines.CREATE_AND_SAVE_GRID)
            {
                SetupRandom(Defines.WORLD_WIDTH, Defines.WORLD_HEIGHT, 45);

                SaveWorldData();
            }
            else
            {

                 LoadWorldDataFromSave();

            }

         

            G.Camera.CameraLookAt = GetStartPos();
            UpdateOnlineMap();
            base.Init();
        }

        /// <summary>
        /// Converts camera X and Z to minimap pixels at 2 and 1.5 per unit, clamped to 0..300 and
        /// 7..53 to fit the 300x61 minimap. Example: look-at (21.5,0,9.5) gives (43,14.25).
        /// </summary>
        public Vector2 RadarMapPos()
        {
            Vector2 pos = new Vector2(G.Camera.CameraLookAt.X, G.Camera.CameraLookAt.Z);
            float fy = 1.5f * pos.Y;
            float fx = 2 * pos.X;

            if (fx > 300) fx = 300;
            if (fy > 53) fy = 53;
            if (fx < 0) fx = 0;
            if (fy < 7) fy = 7;

            return new Vector2(fx, fy);
        }

        /// <summary>
        /// Resets otherPlayers to false first, so it stays false unless some tile belongs to
        /// others. Each cell is painted as a 3x3 block, with odd columns shifted down 1 pixel.
        /// </summary>
        public void UpdateOnlineMap()
        {
            otherPlayers = false;
            Color[] colours = new Color[Images.OnlineMap.Width * Images.OnlineMap.Height];
            for (int y = 0; y < Defines.WORLD_HEIGHT; y++)
            {
                bool bOffset = false;

                for (int x = 0; x < Defines.WORLD_WIDTH; x++)
                {
                    int tileId = T_ID(x, y);
                    int type = GetTileType(x, y);

                    int status = tiles[tileId].CurrentStatus();
                    if (status == OverworldTile.STATUS_OTHERS)
                    {
                        otherPlayers = true;
                    }

                    Color destCol = Color.Blue;
                    switch (type)
                    {
                        case 0: destCol = new Color(0, 180, 0, 255); break;
                        case 1: destCol = Color.Yellow; break;
                        case 2: destCol = new Color(160, 160, 160, 255); break;
                    }

                    if (status == OverworldTile.STATUS_OURS)
                    {
                        destCol = new Color(255, 0, 255);
                    }
                    else if (status == OverworldTile.STATUS_OTHERS)
                    {
                        // Tiles owned by others are dimmed to about two thirds. The integer byte
                        // division runs first, so 255 becomes 85 and then 170, and yellow
                        // (255,255,0) becomes (170,170,0).
                        destCol.R /= 3;
                        destCol.G /= 3;
                        destCol.B /= 3;

                        destCol.R *= 2;
                        destCol.G *= 2;
                        destCol.B *= 2;
                    }

                    int subW = 3;
                    int subH = 1;

                    for (int j = 0; j < subW; j++)
                    {
                        for (int i = 0; i < subW; i++)
                        {

                            // When shifts apply, the texture must be at least WORLD_WIDTH*3 wide
                            // and WORLD_HEIGHT*3+1 tall, or the index leaves the array.
                            int destY = y * subW + i;                            
                            int destX = x * subW + j;
                            if (bOffset)
                            {
                                destY += subH;
                            }
                            
                            colours[destY * Images.OnlineMap.Width + destX] = destCol;
                        }
                    }

                    bOffset = !bOffset;
                }
            }
            Images.OnlineMap.SetData(colours);

            

        }

        /// <summary>
        /// Plays at most one voice per call, in priority order, so a later prompt waits until the
        /// earlier ones have played.
        /// </summary>
        public override void PlaySpeech()
        {

            bool bNoAcct = false;

            // A null entry (no gamer signed in) leaves bNoAcct false.
            SignedInGamer gamer = SignedInGamer.SignedInGamers[G.ControllerIdx];

            if (gamer != null && gamer.Privileges.AllowOnlineSessions == false)
            {
                bNoAcct = true;
            }

            // In the full game without online privileges, the no-account prompt takes priority
            // even over the welcome.
            if ((Guide.IsTrialMode == false) && bNoAcct == true && bSpeechNoAcctPlayed == false)
            {
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINENOACCOUNT); //online with no user account?
                G.SoundManager.ReduceVolFor(13);  //reduce music volume during playback
                bSpeechNoAcctPlayed = true;
            }
            else if (G.Persist.OnlineVoicePlayed < 0)
            {
                // On the first online visit, OnlineVoicePlayed moves from -1 to 0 and is saved, so
                // the welcome plays once across sessions.
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINE);// welcome to the online zone, where hostile perfection awaits
                G.SoundManager.ReduceVolFor(21);
                G.Persist.OnlineVoicePlayed = 0;
                G.Persist.Save();
            }
            else if (Guide.IsTrialMode && bSpeechBuyPlayed == false)
            {
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINENOBUY);
                G.SoundManager.ReduceVolFor(13);
                bSpeechBuyPlayed = true;						//buy the full game to play on XBox Live.		
            }
            else if (bNoAcct == true && bSpeechNoAcctPlayed == false)
            {
                // Reached only in trial mode after the buy prompt has played, since the first
                // branch handles the full game.
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINENOACCOUNT); //online with no user account?
                G.SoundManager.ReduceVolFor(13);  //reduce music volume during playback
                bSpeechNoAcctPlayed = true;
            }
            else if (bNoAcct == false && otherPlayers == false && bSpeechNoOnePlayed == false)
            {
                // Reached only with an account, and only after UpdateOnlineMap has found no tile
                // owned by others.
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINENOONE);  //there is no one on the live map	right now but it is still fighting,until you find someone to play against.
                G.SoundManager.ReduceVolFor(13);  //reduce music volume during playback
                bSpeechNoOnePlayed = true;
            }
        }

        /// <summary>
        /// Uses the same layout as the campaign map, but with a 300x61 minimap at (800,580) and no
        /// claimed counter.
        /// </summary>
        public override void RenderMap(SpriteBatch batch)
        {
            Rectangle destRect = new Rectangle(0, 0, 1280, 720);
            batch.Draw(Images.OnlineMapBackground, destRect, new Color(255, 255, 255, 255));

            Rectangle miniMapRect = new Rectangle(800, 580, 300, 61);
            batch.Draw(Images.OnlineMap, miniMapRect, new Color(255, 255, 255, 255));


            Vector2 radarpos = RadarMapPos();

            Rectangle radarRect = new Rectangle((int)radarpos.X + 800 - 25, (int)radarpos.Y + 580 - 25, 50, 50);
            batch.Draw(Images.MapRadar, radarRect, new Color(255, 255, 255, 255));

            batch.Draw(Images.OnlineMapOutline, destRect, new Color(255, 255, 255, 255));
        }

        /// <summary>
        /// A new message is popped only after the previous one's 2.5 seconds have run out. Each
        /// successful pop repaints the minimap.
        /// </summary>
        override public bool Update(GameTime gameTime, Game game)
        {
            float elapsed = (float)(gameTime.ElapsedGameTime.TotalSeconds);

            if (messageTimer > 0)
            {
                messageTimer -= elapsed;
            }
            else
            {
                // PopMessage fills message by reference and returns whether one was waiting. If
                // none was, the timer stays at or below zero and the pop is retried next frame.
                if (G.PopMessage(ref message))
                {
                    UpdateOnlineMap();
                    messageTimer = 2.5f;
                }
            }


            return base.Update(gameTime, game);
        }


        
        /// <summary>
        /// The message is drawn in its own batch after the base draw, so it appears on top of the
        /// screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            if (messageTimer > 0)
            {
                Vector2 strpos = new Vector2(130, 340);
                Vector2 fontorigin = new Vector2(0, 0);                
                batch.DrawString(Images.FontMenuTitle, message, strpos, Color.Red, 0, fontorigin, 1.0f, SpriteEffects.None, 0.5f);
            }
            batch.End();
        }

    }
}
