/*
 * Represents an on-screen button that forwards clicks to a Messenger as a type code plus its
 * owner. A positive Timer disables it: Render counts the timer down each frame and draws nothing
 * until it runs out, and Clicked ignores presses in the meantime. Next holds another Button.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
    public class Button
    {
        public const int ButtonType_A                  = 0;
        public const int ButtonType_LeftStick          = 1;
        public const int ButtonType_RightStick         = 2;

        public const int ButtonType_B                  = 3;
        public const int ButtonType_Start              = 4;
        public const int ButtonType_Y                  = 5;
        public const int ButtonType_ImageTimer         = 5;
        public const int ButtonType_Image              = 6;
        public const int ButtonType_X                  = 7;
        public const int ButtonType_Voice              = 8;

        public const int ButtonType_Triggers           = 9;

        public const int ButtonType_Delete             = 10;

        public const int ButtonType_Restore            = 11;

        /// <summary>
        /// Chosen from the ButtonType_ constants; only ButtonType_Image changes what Render draws.
        /// </summary>
        int       type;

        float     timer;

        Vector2   position;

        Button next;

        Messenger messageTo;
        Messenger owner;

        Texture2D image;

        public int Type { get { return type; } set { type = value; } }
        public Vector2 Position { get { return position; } set { position = value; } }
        public Texture2D Image { get { return image; } set { image = value; } }
        public Button Next { get { return next; } set { next = value; } }
        public Messenger MessageTo { get { return messageTo; } set { messageTo = value; } }
        public Messenger Owner { get { return owner; } set { owner = value; } }
        public float Timer { get { return timer; } set { timer = value; } }

        public Button(Messenger own)
        {
            type = ButtonType_A;
            timer = 0f;
            position = new Vector2(100, 100);
            next = null;

            owner = own;
        }

        public void Clicked()
        {
            // Clicks are dropped while the timer is still running, and also when no MessageTo
            // receiver is set.
            if (timer > 0f)
            {
                return;
            }
            if (MessageTo != null)
            {
                // The receiver gets the button's type and owner, not the button itself, so it
                // tells buttons apart by those two values.
                MessageTo.ButtonClicked(type, owner);
            }
        }

        public void Render(SpriteBatch spriteBatch, Messenger ClickFrom, GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timer > 0f)
            {
                timer -= elapsed;

                // In DEV_SETUP the timer drains eleven times as fast: at 1/60 s per frame it drops
                // by 11/60 each frame.
                if (Defines.DEV_SETUP)
                {
                    timer -= 10f * elapsed;
                }

                return;
            }
            switch (type)
            {
                case ButtonType_A:
                    break;
                case ButtonType_Image:
                    {
                        // Image buttons are drawn with a light grey, partly transparent tint;
                        // other types draw nothing here.
                        spriteBatch.Draw(image, position, new Color(180, 180, 180, 200));
                    }
                    break;
            }
        }
    }
}
