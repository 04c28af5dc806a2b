/*
 * Hintinfo holds one hint's text, voice time, required input and press delay. HintPopup is a
 * TextPopup that shows a hint over a full-screen picture and calls G.MainScreen.HintDone when the
 * player gives the input named by its type. The type is a Button code, so a button hint finishes
 * when PassButtonPress receives that same code, and a stick hint finishes on a strong sideways
 * push of the matching stick. After construction, pressTimer blocks all input and hides the button
 * icon until Update has counted it down from 0.1 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Tower
{
    public class Hintinfo 
    {
        /// <summary>
        /// A hint's type is the button code that finishes it; TYPE_INFO finishes by itself once
        /// its voice ducking ends.
        /// </summary>
        public const int TYPE_PRESS_A = Button.ButtonType_A;
        public const int TYPE_LMOVE = Button.ButtonType_LeftStick;
        public const int TYPE_RMOVE = Button.ButtonType_RightStick;
        public const int TYPE_PRESS_B = Button.ButtonType_B;
        public const int TYPE_PRESS_START = Button.ButtonType_Start;
        public const int TYPE_PRESS_Y = Button.ButtonType_Y;
        public const int TYPE_PRESS_X = Button.ButtonType_X;
        public const int TYPE_INFO = Button.ButtonType_Voice;
        public const int TYPE_PRESS_TRIG = Button.ButtonType_Triggers;

        public string Text;

        public float VoiceTime;

        public int Type;



        /// <summary>
        /// Seconds of input delay for the hint; 0.1 by default, the same value HintPopup starts
        /// with.
        /// </summary>
        public float PressTimer;


            public Hintinfo()
            {
                Text = "";
                VoiceTime = 7;
                Type = 0;

                PressTimer = 0.1f;
            }
        
    }

   

    public class HintPopup: TextPopup
    {
        
        private int topheight = 230;

        private Texture2D backPic;

        private float pressTimer;

        private int type;

        public float PressTimer
        {
            get { return pressTimer; }
            set { pressTimer = value; }
        }


        public HintPopup( Texture2D pic,int tp)
        {
            backPic = pic;
            SetCentreAndMargin(260, 190);

            // The text area spans x 220 to 1010 and y 520 to 700; the icon slot at (980, 550)
            // overlaps its right edge.
            rectangle = new Rectangle(220, 520, 790, 180);

            pressTimer = 0.1f;

            type = tp;

            SetNumberOfLines(20);
         
        }

        


      

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // While the delay runs, stick input is swallowed: it neither finishes the hint nor
            // reaches the base popup.
            if (pressTimer > 0)
            {
                return false;
            }

            // Only horizontal deflection past 0.8 either way counts, and Y is ignored. The
            // left-stick hint needs the left stick, and the right-stick hint the right one.
            if (type == Hintinfo.TYPE_LMOVE && bRight == false)
            {
                if (X > 0.8f || X < -0.8f)
                {
                    G.MainScreen.HintDone();
                    
                }
            }
            if (type == Hintinfo.TYPE_RMOVE)
            {
                if (bRight == true)
                {
                    if (X > 0.8f || X < -0.8f)
                    {
                        G.MainScreen.HintDone();

                    }
                }
            }

            // After HintDone the stick input is still passed on to the base popup.
            return base.PassThumbStick(X, Y, bRight, gameTime);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {

            if (pressTimer > 0)
            {
                return false;
            }

            // While a follow-on popup is attached, presses are forwarded unmatched, so a button
            // hint cannot be finished by its button then.
            if (nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }
            
            // A matching press finishes the hint and is consumed, so the base popup never sees it.
            if (type == button)
            {
                G.MainScreen.HintDone();
                return false;
            }
                

            return base.PassButtonPress(button, gameTime);
        }


        public override void Update(GameTime gameTime)
        {


            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Once this reaches zero or below, input is accepted and Render shows the icon.
            if (pressTimer > 0)
            {
                pressTimer -= deltaTime;
            }

            base.Update(gameTime);
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
                                               
                Rectangle dest = new Rectangle(0, 0, 1280, 720);

                // The backdrop is drawn before the base text so the text sits on top of it.
                spriteBatch.Draw(backPic, dest, new Color(255, 255, 255, 255));

                base.Render(spriteBatch, gameTime);


            // Icons share one slot at 980,550. B and Delete both show B.
            if (pressTimer <= 0)
            {

                if (type == Hintinfo.TYPE_PRESS_A)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.ButtonA, image, new Color(255, 255, 255, 255));
                }

                if (type == Hintinfo.TYPE_PRESS_B || type == Button.ButtonType_Delete)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.ButtonB, image, new Color(255, 255, 255, 255));

                }

                if (type == Hintinfo.TYPE_PRESS_X)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.ButtonX, image, new Color(255, 255, 255, 255));

                }

                if (type == Hintinfo.TYPE_PRESS_Y)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.ButtonY, image, new Color(255, 255, 255, 255));

                }

                if (type == Hintinfo.TYPE_PRESS_TRIG)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.Triggers, image, new Color(255, 255, 255, 255));

                }

                if (type == Hintinfo.TYPE_LMOVE)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.LeftStick, image, new Color(255, 255, 255, 255));
                }

                if (type == Hintinfo.TYPE_RMOVE)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.RightStick, image, new Color(255, 255, 255, 255));
                }

                if (type == Hintinfo.TYPE_PRESS_START)
                {
                    Rectangle image = new Rectangle(980, 550, 80, 80);
                    spriteBatch.Draw(Images.Start, image, new Color(255, 255, 255, 255));
                }
            }
        }

    }



    
}
