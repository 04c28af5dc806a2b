/*
 * Runs the title flow: an optional logo sequence, a fade-in of the press-start image, polling of
 * up to four gamepads, and a fade-out into the front end. A fadeLevel above 100 means the logo
 * player is running. The logo's continue button drops it to 0, and it then climbs by elapsed
 * seconds to 1. fadeOutLevel starts at 1000, which keeps input polling on. A press sets it to 1,
 * after which it counts down to 0 and the game moves to the front end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
	public class PressStartScreen : Screen
	{ 
        private ImagePlayer      imagePlayer;
		public float fadeLevel;

		public float            fadeOutLevel;
		public float backgroundfadeLevel;
		
        public int FailedCheck;

		public PressStartScreen(Game game) : base(game)
		{
			fadeLevel = 0;
			fadeOutLevel = 1000;
			backgroundfadeLevel = 0f;

            FailedCheck = 0;
		}
		
		public void LoadContent()
		{
		}
		
		
		
		private void UpdateUserInput(GameTime gameTime, Game game)
		{    
            // Every connected pad is checked, so if several press on the same frame, the highest
            // index ends up in G.ControllerIdx.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (XInputHelper.GamePads[index].IsConnected())
                {
                    if (XInputHelper.GamePads[index].StartPressed || XInputHelper.GamePads[index].APressed)
                    { 
                        G.ControllerIdx = index;
                        fadeOutLevel = 1f;
                        backgroundfadeLevel = 1f;
                    }
                }
            }
		}

		private void CheckSoundKill(GameTime gameTime, Game game)
		{
			for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
			{
				if (XInputHelper.GamePads[index].IsConnected())
				{
					// Holding both triggers on any connected pad sets the volume to zero. Update
					// calls this first, so it works during the logo too.
					if (XInputHelper.GamePads[index].LeftTriggerPressed && XInputHelper.GamePads[index].RightTriggerPressed)
					{
						G.SoundManager.ChangeVolume(0);						
					}
				}
			}
		}

		public override void ButtonClicked(int button, Messenger clicker)
		{
		    switch (button)
            {
                // The logo's end drops fadeLevel to 0, which starts the prompt's fade-in.
                case OurMenu.EMPIRE_SCREEN_CONTINUE_BUTTON:
                    fadeLevel = 0f;
                   break;
            }
		}        

		public void RunLogo(bool showCom)
		{
		    if (Defines.DEV_SETUP)
		    {
		        fadeLevel = 0f;
		        return;
		    }
            if (!showCom)
            {
                imagePlayer = new ImagePlayer("Frontmenu/LogoImages", this, 0);
                // Any value above 100 makes Update and Draw hand over to the image player.
                fadeLevel = 10000f;
            }
		}
		
		public override void Init()
		{
			base.Init();
		}

		public override bool Update(GameTime gameTime, Game game)
		{
			CheckSoundKill(gameTime, game);
			
            if (fadeLevel > 100)
            {
                imagePlayer.Update(gameTime);
                return false;
            }

			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (fadeLevel < 1)
			{
				fadeLevel += elapsed;
			}

            if (fadeOutLevel <= 0f)
            {
                G.TheGame.GotoFrontEnd(FrontEndScreen.BACK_FADE_TITLE);
                G.TheGame.SelectDevice();
                    
                return false;
            }
            else
            {
                // Only a value between 0 and 10 counts down. At 10 or more, input is polled
                // instead, so polling stops once a press sets the level to 1.
                if (fadeOutLevel < 10f && fadeOutLevel > 0f)
                {
                    fadeOutLevel -= elapsed;
                }
                else
                {
                    XInputHelper.Update(game);
                    UpdateUserInput(gameTime, game);
                }
            }
			
			return false;
		}

		public override void Draw(GameTime gameTime)
		{
			byte br = 255;
			byte bg = 255;
			byte bb = 255;
			
			byte alpha = 255;
			if (fadeLevel < 1f)
			{
				// Fade-in alpha follows fadeLevel: at 0.5 it is 127.
				alpha = (byte)(((fadeLevel / 1f))  * 255);
			}
			
			if (fadeOutLevel < 10f)
			{
				// The fade-out overrides the fade-in: at 0.25 alpha is 63, and a negative level
				// clamps to 0.
				alpha = (byte)(((MathHelper.Max(fadeOutLevel, 0f) / 1f))  * 255);
			}
			
			Color useColor = new Color(br, bg, bb, alpha);

			batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

		    if (backgroundfadeLevel > 0f)
		    {
		        // The title background appears only after a press has set backgroundfadeLevel.
		        Rectangle image = new Rectangle(0, 0, 1280, 720);

		        batch.Draw(Images.TitleBackground, image, new Color(255, 255, 255, 255));
		    }
            if (fadeLevel > 100)
            {
                imagePlayer.Render(batch, gameTime);
                batch.End();
                return;
            }

            Rectangle position = new Rectangle(0, 0, 1280, 720);

            // 1 and 2 select the two failure images; any other value shows the normal prompt.
            if (FailedCheck == 1)
            {
                batch.Draw(Images.PressStartFailed1, position, new Color(useColor, alpha));
            }
            else if (FailedCheck == 2)
            {
                batch.Draw(Images.PressStartFailed2, position, new Color(useColor, alpha));
            }
            else
            {
                batch.Draw(Images.PressStartScreen, position, new Color(useColor, alpha));
            }


			batch.End();
		}
	}
}
