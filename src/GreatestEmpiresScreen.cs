/*
 * Shows a paged ranking of G.GreatestEmpires, five entries per page, as three parallel TextPopup
 * columns (rank, gamertag, region count) above a minimap that colours the tiles tied to the five
 * names shown. UpdateScores asks the game to refresh the list, opens on the page holding the
 * signed-in gamer's tag, and calls SetupPage. SetupPage fills the popup rows and then calls
 * UpdateGreatestMap, which reads its names back out of the text popup, so the rows must be filled
 * first and LoadContent must already have created the popups. Two map textures alternate: each
 * rebuild writes the one not in use and then switches to it. Update handles the fade-in,
 * page-change throttling and the B-triggered fade-out that returns to the front end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Tower
{
    /// <summary>
    /// Screen For Viewing Leaderboard
    /// </summary>
    public class GreatestEmpiresScreen : Screen
    {


        /// <summary>
        /// Row i of the three popups is one entry; SetupPage writes only rows 0 to PAGE_SIZE-1 of
        /// the 20 allocated.
        /// </summary>
        TextPopup text;
        TextPopup scoreText;
        TextPopup numText;

        
        /// <summary>
        /// Rises from 0 toward 1 at 2 per second in Update, so the fade-in takes half a second;
        /// Draw turns it into the overlay alpha.
        /// </summary>
        public float fadeLevel = 0;
        /// <summary>
        /// Values of 10 or more mean no fade-out is running and input is read. B sets it to 1,
        /// Update counts it down at 2 per second, and at 0 or below the screen leaves, so the
        /// fade-out lasts half a second.
        /// </summary>
        public float fadeOutLevel = 1000;
        public float backgroundfadeLevel = 0;

        public const int PAGE_SIZE = 5;
        protected bool bAroundUser = true;
        protected bool bShowWarning = false;
        protected int currentPage = 0;
        /// <summary>
        /// Seconds left before another page change is accepted; each change sets it to 0.25.
        /// </summary>
        protected float swapTimer = 0;

        /// <summary>
        /// Index, 0 or 1, of the Images.GreatestMap texture that RenderMap draws.
        /// </summary>
        private int greatestMapInUse = 0;

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public GreatestEmpiresScreen(Game game)
            : base(game)
        {

            
            
            
           

        }

        public void LoadContent()
        {
            text = new TextPopup();
            text.SetNumberOfLines(20);
            scoreText = new TextPopup();
            scoreText.SetNumberOfLines(20);
            numText = new TextPopup();
            numText.SetNumberOfLines(20);

            text.SetWidth(1000);
            text.SetHeight(600);

            scoreText.SetWidth(1000);
            scoreText.SetHeight(600);

            numText.SetWidth(1000);
            numText.SetHeight(600);
        }


        public void RenderMap(SpriteBatch batch)
        {

            // The whole map texture is scaled into this 600 by 123 box at (350, 497).
            Rectangle dest = new Rectangle(350, 464 +33, 600, 123);


            batch.Draw(Images.GreatestMap[greatestMapInUse], dest, new Color(255, 255, 255, 255));

        }

        /// <summary>
        /// Handles user input.
        /// </summary>
        void UpdateUserInput(GameTime gameTime, Game game)
        {
            // Only the left stick's vertical axis or the d-pad changes pages, and a stick push
            // counts only past half deflection.
            float moveY = XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY;


            if (swapTimer <= 0)
            {

                if (moveY < -0.5f || (XInputHelper.GamePads[G.ControllerIdx].DownPressed))
                {
                    // There is no upper bound here. SetupPage steps currentPage back while the
                    // page would start at or past the end of the list.
                    currentPage++;
                    SetupPage();
                    swapTimer = 0.25f;


                }

                // Upward moves stop at page 0 here, so SetupPage needs no lower clamp for them.
                if (moveY > 0.5f || (XInputHelper.GamePads[G.ControllerIdx].UpPressed))
                {
                    if (currentPage > 0)
                    {
                        currentPage--;
                        SetupPage();
                        swapTimer = 0.25f;
                    }
                }
            }
            // B is checked outside the swapTimer guard, so it works even right after a page
            // change.
            if (XInputHelper.GamePads[G.ControllerIdx].BPressed)
            {
                fadeOutLevel = 1;
                backgroundfadeLevel = 1;
            }
        }

        public override void Init()
        {
            base.Init();

        }


        public void SetupPage()
        {
            
            int numOnPage = PAGE_SIZE;
           
                     
            // Entries remaining from the first index of the current page. Example: 12 entries on
            // page 3 gives 12 - 15 = -3, so the loop steps back to page 2, where 12 - 10 = 2.
            int DiffToEnd = G.GreatestEmpires.Count - (PAGE_SIZE*currentPage);

            while (DiffToEnd <= 0 && currentPage > 0)
            {
                currentPage--; 
                if (currentPage < 0)
                {
                    currentPage = 0;
                    return;
                }
                 DiffToEnd = G.GreatestEmpires.Count - (PAGE_SIZE * currentPage);
            }


            // On a short last page only the first DiffToEnd rows get data. With 2 left, rows 0 and
            // 1 show ranks 11 and 12 and rows 2 to 4 take the else branch. An empty list on page 0
            // gives DiffToEnd 0, so no row gets entry data.
            if (DiffToEnd < numOnPage)
            {
                   numOnPage = DiffToEnd;
            }

                

                for (int i = 0; i < PAGE_SIZE; i++)
                {
                    if (i < numOnPage) 
                    {
                        int idx = i + (PAGE_SIZE * currentPage);

                        // Ranks are one-based: list index 10 is shown as "11 : ".
                        string mytext = (idx+1).ToString() + " : ";

                        numText.SetLineText(mytext, i);

                        mytext = G.GreatestEmpires[idx].GamerTag;
                        
                        text.SetLineText(mytext, i);


                        mytext = "Regions Controlled: "+G.GreatestEmpires[idx].NumAreas;


                        scoreText.SetLineText(mytext, i);


                    }
                    else
                    {
                        numText.AddText("", i);
                        text.AddText("", i);
                        scoreText.AddText("", i);
                    }
                    
                    
                }

            // The map is rebuilt on every page change because the highlighted empires are exactly
            // the names now in the text column.
            UpdateGreatestMap();

        
        }

        /// <summary>
        /// Maps a row index 0 to 4 to one of five colours. DrawScores colours rank numbers with the
        /// same call, so a row's number matches its empire's tiles on the map. Any other index
        /// returns red.
        /// </summary>
        public Color GetMapColour(int idx)
        {

            Color tempcol = Color.Red;

          

            switch (idx)
            {
                case 0:
                    tempcol = new Color(255, 0, 0, 255); // red
                break;

                case 1:
                    tempcol = new Color(255, 125, 0, 255); // orange
                    break;

                case 2:
                    tempcol = new Color(0, 193, 0, 255); // green
                    break;

                case 3:
                    tempcol = new Color(0, 0, 255, 255); // blue
                    break;

                case 4:
                    tempcol = new Color(125, 0, 255, 255); // purple
                    break;
            }

            return tempcol;

        }


        public void UpdateGreatestMap()
        {

            // Picks the texture not in use: 0 becomes 1, and 1 becomes 2, which wraps to 0.
            int mapToUse = greatestMapInUse + 1;

            if (mapToUse > 1)
                mapToUse = 0;

            // Pixels that no tile covers keep the array's default colour, since SetData below
            // replaces the whole texture.
            Color[] cols = new Color[Images.GreatestMap[mapToUse].Width * Images.GreatestMap[mapToUse].Height];

            string[] userNames = new string[PAGE_SIZE];

            for (int i = 0; i < PAGE_SIZE; i++)
            {
                // Names come from the gamertag column just filled by SetupPage, so table row i and
                // colour index i refer to the same empire.
                userNames[i] = text.Lines[i];
            }

            for (int y = 0; y < Defines.WORLD_HEIGHT; y++)
            {
                bool ModYline = false;

                for (int x = 0; x < Defines.WORLD_WIDTH; x++)
                {
                    int t_num = G.OnlineScreen.T_ID(x, y);

                    int Ttype = G.OnlineScreen.GetTileType(x, y);

                    // A result of 0 or more is taken as the row of the owning empire and overrides
                    // the tile-type colour below; a negative result keeps the type colour.
                    int EmpireSetIdx = G.OnlineScreen.Tiles[t_num].MapCheckStatus(userNames, PAGE_SIZE);

                    // Tiles of any type not listed in the switch stay blue.
                    Color tile_col = Color.Blue;
                    switch (Ttype)
                    {
                        case (int)TowerTypes.EMPTY_SEA:
                            tile_col = Color.Green;
                        break;
                        case (int)TowerTypes.START:
                            tile_col = Color.Yellow;
                            break;
                        case (int)TowerTypes.UNBUILDABLE:
                            tile_col = Color.Gray;
                        break;
                    }

                    if (EmpireSetIdx >= 0)
                    {
                        tile_col = GetMapColour(EmpireSetIdx);
                    }

                    

                    // Each tile becomes a 6 by 6 pixel block, so the texture must be at least
                    // WORLD_WIDTH*6 wide and WORLD_HEIGHT*6 + 3 tall to hold the shifted columns.
                    int MapPixelWidth = 6;
                    int MapPixelHeight = 6;

                    for (int px = 0; px < MapPixelWidth; px++)
                    {
                        for (int py = 0; py < MapPixelHeight; py++)
                        {
                            int realY = y * MapPixelHeight + py;
                            int realX = x * MapPixelWidth + px;

                            if (ModYline)
                            {
                                // Every second column is moved down half a tile, giving a
                                // staggered layout. Example: tile (1, 0) fills x 6 to 11 and y 3
                                // to 8, while tile (0, 0) fills y 0 to 5.
                                realY += MapPixelHeight /2;
                            }
                            cols[realY * Images.GreatestMap[mapToUse].Width + realX] = tile_col;
                        }
                    }

                    // The flag flips once per column and is reset at the start of each row, so
                    // even columns are never shifted and odd columns always are.
                    ModYline = !ModYline;
                }

            }

            // This writes the texture RenderMap did not draw last, and greatestMapInUse is
            // switched only after the data is in place.
            Images.GreatestMap[mapToUse].SetData<Color>(cols);

            //critically, don't show this again dude-the 'new' map will soon be old.
            greatestMapInUse = mapToUse;
        }

        /// <summary>
        /// When screen gets active
        /// </summary>
        public void UpdateScores()
        {

            G.TheGame.UpdateGreatestEmpires();

            currentPage = 0;

            // With no gamer signed in on the active controller the lookup name is "Guest". The
            // first matching entry wins, and no match leaves page 0. Example: a match at index 7
            // gives page 7 / 5 = 1, ranks 6 to 10.
            SignedInGamer gamer = Gamer.SignedInGamers[G.ControllerIdx];

            string myTag = (gamer != null) ? gamer.Gamertag : "Guest";

            for (int i = 0; i < G.GreatestEmpires.Count; i++)
            {
                if (G.GreatestEmpires[i].GamerTag == myTag)
                {
                    currentPage = i / PAGE_SIZE;
                    break;
                }
            }
            SetupPage();


            // In trial mode a voice line is requested and the volume is reduced for 13 seconds.
            if (Guide.IsTrialMode)
            {
                G.SoundManager.RequestVoice(SoundManager.VOICE_GREATEST);
                G.SoundManager.ReduceVolFor(13.0f);
            } 
        }

        #endregion



        #region Update and Draw


        /// <summary>
        /// Updates the screen: fades in and out and handles user input.
        /// </summary>
        public override bool Update(GameTime gameTime, Game game)
        {
            // When G.CheckOkToRun fails, nothing advances this frame: no fade, no timer and no
            // input.
            if (G.CheckOkToRun() == false)
                return false;

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;


            if (fadeLevel < 1.0f)
            {
                fadeLevel += 2.0f * deltaTime;

            }

            if (swapTimer >= 0)
            {
                swapTimer -= deltaTime;
            }


            // Reaching zero hands control to the front end; every path of Update returns false.
            if (fadeOutLevel <= 0)
            {
                G.TheGame.GotoFrontEnd(FrontEndScreen.BACK_FADE_BLUE);
                return false;
            }
            else
            {
                // While fading out, input is not polled at all, so B cannot restart the fade and
                // paging stops.
                if (fadeOutLevel < 10.0f && fadeOutLevel > 0)
                {
                    fadeOutLevel -= 2.0f * deltaTime;
                }
                else
                {


                    XInputHelper.Update(game);
                    UpdateUserInput(gameTime, game);
                }
            }


            return false;
        }

        public void DrawScores(SpriteBatch batch)
        {

            Vector2 zeroOrigin = new Vector2(0, 0);

            int row;
        
        int	yPos = 190;


            Color[] theCol = new Color[2];

            theCol[0] = new Color(0, 0, 0);
            theCol[1] = new Color(0, 0, 0);


        

            int toggle = 1;

            // Rows whose gamertag line is null are skipped without moving yPos; each drawn row
            // starts at y 190 plus one font line spacing and 5 pixels for every earlier drawn row.
            for (row = 0; row < text.NumLines; row++)
            {
                if (text.Lines[row] != null)
                {
                    Vector2 position = new Vector2(150, yPos);


                    // The rank number takes its row's map colour, while the name and score use
                    // theCol.
                    Color txtColour = GetMapColour(row);

                    if (numText.Lines[row] != null)
                    {
                        batch.DrawString(Images.FontMenu, numText.Lines[row], position, txtColour, 0.0f, zeroOrigin, 1.0f,
                        SpriteEffects.None, 0.5f);
                    }



                  

                    position = new Vector2(250, yPos);




                    batch.DrawString(Images.FontMenu, text.Lines[row], position, theCol[toggle], 0.0f, zeroOrigin, 1.0f,
                        SpriteEffects.None, 0.5f);

                    position = new Vector2(720, yPos);

                    if (scoreText.Lines[row] != null)
                    {
                        batch.DrawString(Images.FontMenu, scoreText.Lines[row], position, theCol[toggle], 0.0f, zeroOrigin, 1.0f,
                        SpriteEffects.None, 0.5f);
                    }



                    yPos += Images.FontMenu.LineSpacing + 5;

                    toggle++;

                    if (toggle > 1)
                        toggle = 0;

                }


            }



        }
        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            byte wallAlpha = 255;

            

            // wallAlpha first holds how visible the screen is, then is inverted into the opacity
            // of the fade overlay. Example: fadeLevel 0.25 gives 63, so the overlay is drawn at
            // 192.
            if (fadeLevel < 1.0f)
            {
                wallAlpha = (byte)((fadeLevel / 1.0f) * 255);
                
            }

            // Checked after the fade-in, so a running fade-out decides the level; the Max clamp
            // keeps a negative fadeOutLevel from going below 0 before the byte cast.
            if (fadeOutLevel < 10.0f)
            {
                wallAlpha = (byte)((MathHelper.Max(fadeOutLevel, 0f) / 1.0f) * 255);


            }

            // When fully faded in and not fading out the value becomes 0 and the overlay is
            // skipped.
            wallAlpha = (byte)(255 - wallAlpha);
            

            G.Device.Clear(Color.White);

            // Start drawing the sot
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
           
            SignedInGamer currGamer = Gamer.SignedInGamers[G.ControllerIdx];

            bool bHostingOnline = false;

            if (currGamer != null)
            {
                 bHostingOnline = currGamer.Privileges.AllowOnlineSessions;
            }
            

            
            Rectangle dest = new Rectangle(0, 0, 1280, 720);
            batch.Draw(Images.HiscoresLocalScreen, dest, new Color(255, 255, 255, 255));



            // Draw order matters: background, table, map, then the overlay last so it covers all
            // of them.
            DrawScores(batch);

            RenderMap(batch);

           if (wallAlpha > 0)
            {
                Rectangle ent = new Rectangle(0, 0, 1280, 720);
                batch.Draw(Images.BlankWhite, ent, new Color(Defines.BAC_FADE_COL_R, Defines.BAC_FADE_COL_G, Defines.BAC_FADE_COL_B, wallAlpha));

            }
            batch.End();

            
        }


      

        #endregion
    }
}
