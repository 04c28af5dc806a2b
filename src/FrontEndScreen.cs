/*
 * Runs the title menu: an optional logo sequence, a fade-in, pad or stick navigation over five
 * entries, and a fade-out before the chosen action runs. Update and Draw share the fade fields. A
 * fadeLevel above 100 hands both to the logo player, and a fadeLevel below 1 is a fade-in. After a
 * choice, fadeOutLevel counts from 1 to 0, and then DoSelection fires. ShouldUseOpt decides
 * whether Buy appears, and both navigation and drawing consult it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Tower
{
	public class FrontEndScreen : Screen
	{
		/// <summary>
		/// These are the overlay kinds used by Draw's fade switch: 0 draws the title background, 1
		/// draws black, and 2 draws white tinted by the Defines fade colour.
		/// </summary>
		public static int BACK_FADE_TITLE = 0;
		public static int BACK_FADE_BLACK = 1;
		public static int BACK_FADE_BLUE = 2;
		
		public const int NUM_SELECTIONS = 5;
		public const bool USETEXT = true;
		
		private Texture2D[] unselectedTextures = new Texture2D[NUM_SELECTIONS];
		private Texture2D[] selectedTextures = new Texture2D[NUM_SELECTIONS];
		
		private ImagePlayer imagePlayer;
		private float swapTimer;
		
		public float fadeLevel;
		/// <summary>
		/// A value of 1000 means idle. Pressing A sets it to 1, and Update then lowers it by three
		/// per second, so the fade-out lasts about a third of a second.
		/// </summary>
		public float fadeOutLevel;
		public int backFadeType;
		
		private string[] MenuText = new string[NUM_SELECTIONS];
		
		private int currentSelected;
		
		int menuWidth;
		int menuHeight;
		int textStartX;
		int textStartY;
		int textStartXtrial;
		int textStartYtrial;
		int gapBetweenEntries;
		int gapBetweenTrial;
		
		public bool bLoaded;
		
		
		/// <summary>
		/// Multiplies the fade-in rate. At 1.0 the fade-in from 0 to 1 takes one second; at 0.5 it
		/// takes two.
		/// </summary>
		float fadeMod;

		public FrontEndScreen(Game game)
			: base(game)
		{			
			currentSelected = 0;
			swapTimer = 0;
			bLoaded = false;
			fadeLevel = 0;
			fadeOutLevel = 1000;
			
			backFadeType = BACK_FADE_BLACK;
			
			this.fadeMod = 1.0f;
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		public void LoadContent()
		{
			MenuText[0] = "Campaign";
			MenuText[1] = "Online World";
			MenuText[2] = "Greatest Empires";
			MenuText[3] = "Buy";
			MenuText[4] = "Exit";
			string fileName = G.ContentManager.RootDirectory + "/GameSetup/MenuSetup.txt";
			LoadSettings(fileName);
			
			bLoaded = true;
		}
		
		/// <summary>
		/// Reads 13 lines in a fixed order: a comment line before each group, then menu width and
		/// height, text start X and Y, trial start X and Y, the gap, and the trial gap. A
		/// non-numeric line makes Convert.ToInt32 throw, while a missing line reads as null and
		/// converts to 0.
		/// </summary>
		void LoadSettings(string fileName)
		{
			using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
			{
				//Skip comment
				
				string lineString = sr.ReadLine();			
				lineString = sr.ReadLine();
				menuWidth = Convert.ToInt32(lineString);
				lineString = sr.ReadLine();
				menuHeight = Convert.ToInt32(lineString);
				
				lineString = sr.ReadLine(); //commment
				lineString = sr.ReadLine();
				textStartX = Convert.ToInt32(lineString);
				lineString = sr.ReadLine();
				textStartY = Convert.ToInt32(lineString);
				
				lineString = sr.ReadLine(); //commment
				lineString = sr.ReadLine();
				textStartXtrial = Convert.ToInt32(lineString);
				lineString = sr.ReadLine();
				textStartYtrial = Convert.ToInt32(lineString);
				
				lineString = sr.ReadLine(); //commment
				lineString = sr.ReadLine();
				gapBetweenEntries = Convert.ToInt32(lineString);
				
				lineString = sr.ReadLine(); //commment
				lineString = sr.ReadLine();
				gapBetweenTrial = Convert.ToInt32(lineString);
			}
		}

		/// <summary>
		/// The desired selection has been selected... make it so.
		/// </summary>
		void DoSelection()
		{
			switch (currentSelected)
			{
				case 0:
					G.TheGame.StartSinglePlayer();
					break;
				case 1:
					G.TheGame.StartOnline();
					break;
				case 2:
					G.TheGame.GotoHiscores();
					break;
				case 3:
					G.TheGame.Purchase(true);
					break;
				case 4:
					G.RequestExit = true;
					break;
			}
		}
		
		/// <summary>
		/// Only index 3, the Buy entry, is ever hidden: outside trial mode, or when ShowBuy reports
		/// false. Any other index counts as shown, even out-of-range ones such as -1 or 5, so the
		/// navigation loops stop there and then wrap.
		/// </summary>
		public bool ShouldUseOpt(int i)
		{
			if ( i == 3  && !Guide.IsTrialMode)
			{
				return false;
			}
			
			if (PlayerIndexExtensions.ShowBuy() == false && i == 3)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// This function will get us user input.
		/// </summary>
		/// <param name="gameTime">For the timing of event input.</param>
		private void UpdateUserInput(GameTime gameTime, Game game)
		{
			if (XInputHelper.GamePads[G.ControllerIdx].IsConnected())
			{
				if (XInputHelper.GamePads[G.ControllerIdx].XPressed)
				{
					//Reset all special challenges
					if (G.Persist.HintsCompleted > 0)
					{
						G.Persist.HintsCompleted = 0;
						G.Persist.Save();
					}
				}
				if (XInputHelper.GamePads[G.ControllerIdx].APressed)
				{
					// Buy starts the purchase at once, with no fade-out, and leaves the menu as it
					// is.
					if (currentSelected == 3)
					{
						G.TheGame.Purchase(true);
					}
					else
					{
						// Starts the fade-out. Update counts it down, ignores input meanwhile, and
						// runs DoSelection at zero.
						fadeOutLevel = 1.0f;
						switch (currentSelected)
						{
							case 0:
								backFadeType = BACK_FADE_BLUE;
								break;
							case 1:
								backFadeType = BACK_FADE_BLUE;
								break;
							case 2:
								backFadeType = BACK_FADE_BLUE; //The 2 seconds to the actualy change will fade
								break;
							case 3:
								backFadeType = BACK_FADE_TITLE;
								break;
							case 4:
								G.TheGame.StopHighscores(false);
								this.fadeMod = 0.5f;							
								backFadeType = BACK_FADE_BLACK; //The 2 seconds to the actualy change will fade
								break;
						}
					}
				}
				if (XInputHelper.GamePads[G.ControllerIdx].BPressed)
				{
					//Run the logo again.
					G.TheGame.bRunLogo = true;
					// B returns to the logo. It clears the storage device and restarts the front
					// end with the title-background fade.
					G.TheGame.StopHighscores(false);
					G.StorageDevice = null;
					G.TheGame.GotoFrontEnd(BACK_FADE_TITLE);
				}
				float ySpeed = XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY;

				// swapTimer is a repeat delay. A move sets it to 0.25 seconds, and while it is
				// positive it only counts down, so holding the stick steps about four entries a
				// second.
				if (swapTimer <= 0)
				{
					// Example with Buy hidden: from 2, the first loop skips 3 and stops on 4. From
					// 4, index 5 counts as shown, so the wrap sends the selection to 0, and the
					// second loop skips any hidden entry there.
					if (ySpeed < -0.5f || XInputHelper.GamePads[G.ControllerIdx].DownPressed)
					{
						currentSelected = currentSelected+1;
						while (!ShouldUseOpt(currentSelected))
						{
							currentSelected = currentSelected+1;	
						}
					
						if (!(currentSelected < NUM_SELECTIONS)) 
						{
							currentSelected = 0;
						}
					
						while (!ShouldUseOpt(currentSelected))
						{
							currentSelected = currentSelected+1;	
						}
					
						swapTimer = 0.25f; //25 of a second
					}
					else if (ySpeed > 0.5f || XInputHelper.GamePads[G.ControllerIdx].UpPressed)
					{
						// Mirrors the down case. From 4 with Buy hidden, it skips 3 and stops on
						// 2. From 0 it reaches -1, which counts as shown, and then wraps to 4.
						currentSelected--;
						while (!ShouldUseOpt(currentSelected))
						{
							currentSelected--;	
						}
						if (!(currentSelected >= 0))
						{
							currentSelected = NUM_SELECTIONS-1;
						}
						while (!ShouldUseOpt(currentSelected))
						{
							currentSelected--;	
						}
						
						swapTimer = 0.25f; //25 of a second
					}
				}
				else 
				{
					float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
					swapTimer -= elapsedTime;
				}
				

			}

		}
		
		public override void ButtonClicked(int button, Messenger clicker)
		{
			// Setting fadeLevel to 0 ends logo mode and replays the fade-in.
			switch (button)
			{
				case OurMenu.EMPIRE_SCREEN_CONTINUE_BUTTON:
					fadeLevel = 0;
					break;
			}
		}
		
		public void RunLogo()
		{
			if (Defines.DEV_SETUP)
			{
				fadeLevel = 0;
				return;
			}
			
			imagePlayer = new ImagePlayer("Frontmenu/LogoImages",this,0);
			// Any value above 100 hands Update and Draw to the logo player. The player's end code
			// resets this to 0 to reveal the menu.
			fadeLevel = 10000; //Black through the awards
		}
		
		public override void Init()
		{
			base.Init();
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override bool Update(GameTime gameTime, Game game)
		{
			if (fadeLevel > 100)
			{
				imagePlayer.Update(gameTime);
				
				return false;
			}
			
			
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			
			if (fadeLevel < 1.0f)
			{
				fadeLevel += ( elapsedTime * this.fadeMod);
			}
			
			// Once the fade-out has finished, the selected action runs and this frame does nothing
			// else.
			if (fadeOutLevel <= 0)
			{
				DoSelection();
				return false;
			}
			
			//Wait for guide to go away
			if (!G.CheckOkToRun())
			{
				return false;
			}
						
			// The range test excludes the idle value 1000, so input is read only when no fade-out
			// is running.
			if (fadeOutLevel < 10.0f && fadeOutLevel > 0)
			{
				fadeOutLevel -= elapsedTime*3;
				return false;
			}
			
			XInputHelper.Update(game);
			
			UpdateUserInput(gameTime, game);
			

			return false;
		}

		/// <summary>
		/// This is called when the screen should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Draw(GameTime gameTime)
		{
			if (!bLoaded)
			{
				return;
			}
			
			
			byte fadeAmount = 0;

			if (fadeLevel < 1.0f)
			{
				// Alpha of the overlay: a fadeLevel of 0.25 gives (1 - 0.25) * 255 = 191, mostly
				// covered. At 1 the alpha is 0 and no overlay is drawn.
				fadeAmount = (byte)((1.0f - fadeLevel) / 1.0f * 255);
			}
			
			if (fadeOutLevel < 1.0f)
			{
				// The fade-out overrides the fade-in. Negative levels are clamped, so the alpha
				// stops at 255, fully covered.
				fadeAmount = (byte)((1.0f - MathHelper.Max(fadeOutLevel, 0f)) / 1.0f * 255);
			}
			
			
			batch.Begin(SpriteSortMode.Deferred,BlendState.NonPremultiplied);
			

			
			// In logo mode the image player draws alone, and the batch is closed before returning.
			if (fadeLevel > 100)
			{
				imagePlayer.Render(batch, gameTime);
				batch.End();
				return;
			}

			// Draw background image.
			Rectangle rectangle = new Rectangle(0, 0, 1280, 720);			
			batch.Draw(Images.TitleBackground, rectangle, 
				new Color(255,255,255,255));
			
			if (G.TheGame.IsOnline())
			{
				batch.Draw(Images.ConnectedOverlay, rectangle, 
					new Color(255,255,255,255));				
			}
			

			// Draw options text
			int h = menuHeight;
			int w = menuWidth;
			int textStartXTemp = textStartX;
			int textStartYTemp = textStartY;
			int gapTemp = gapBetweenEntries;
			
			if (Guide.IsTrialMode)
			{
				textStartXTemp = textStartXtrial;
				textStartYTemp = textStartYtrial;
				gapTemp = gapBetweenTrial;
			}
			
			Rectangle menuRect = new Rectangle(textStartXTemp, textStartYTemp, w, h);
			for (int i = 0; i < NUM_SELECTIONS; i++)
			{
				bool bInclude = ShouldUseOpt(i);
				if (!bInclude)
				{
					// A hidden first entry still pushes the list down by one entry height, without
					// the gap.
					if (i == 0)
					{
						menuRect.Y += h;
					}
					
					// A hidden entry cannot stay selected, so the marker moves to the next index.
					if (currentSelected == i)
					{
						currentSelected++;
					}
					
					continue;
				}
				
				Vector2 FontOrigin = new Vector2(0,0);
				
				string str = MenuText[i];
				if (currentSelected == i)
				{
					str = str + " <";
				}
				
				batch.DrawString(Images.FontFront, str, 
					new Vector2(menuRect.Left, menuRect.Top), Color.Black,
					0, FontOrigin, 1.0f, SpriteEffects.None, 0.5f);
				
				// Each entry steps down by height plus gap: a start of 300, height of 40 and gap
				// of 10 put entries at 300, 350 and 400.
				menuRect.Y += (h + gapTemp);
			}

			if (fadeAmount > 0)
			{
				switch (backFadeType)
				{
					case 0:
						batch.Draw(Images.TitleBackground, rectangle, 
							new Color(255,255,255,(int)fadeAmount));
						break;
					case 1:
						batch.Draw(Images.BlankBlack, rectangle, 
							new Color(255,255,255,(int)fadeAmount));
						break;
					case 2:
						batch.Draw(Images.BlankWhite, rectangle, new Color(Defines.BAC_FADE_COL_R,Defines.BAC_FADE_COL_G,Defines.BAC_FADE_COL_B,(int)fadeAmount));
						break;
				}
				
			}
			

			batch.End();
			
		}
	}
}
