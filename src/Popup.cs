/*
 * Base for layered popups. Each popup has a screen rectangle, a singly linked list of Buttons
 * joined through Button.Next, and an optional child in nextPopup. Input, Update and Render pass
 * through this popup and then down to the child, so the deepest popup is drawn last. A button
 * whose Type equals the incoming button or stick code gets Clicked, and the input stops
 * travelling.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Tower
{
    public class Popup : Messenger
    {
        protected Rectangle rectangle;
        public Rectangle Rectangle
        {
            get { return rectangle; }
            set { rectangle = value; }
        }

        protected Popup nextPopup;
        public Popup NextPopup
        {
            get { return nextPopup; }
            set { nextPopup = value; }
        }

        protected Popup previousPopup;
        public Popup PreviousPopup
        {
            get { return previousPopup; }
            set { previousPopup = value; }
        }

        protected Button buttonList;
        public Button ButtonList
        {
            get { return buttonList; }
            set { buttonList = value; }
        }

        public Popup()
        {
            nextPopup = null;
            previousPopup = null;
            buttonList = null;
        }

        public void SetHeight(int h)
        {
            rectangle.Height = h;
        }

        public void SetX(int h)
        {
            rectangle.X = h;
        }

        public void SetY(int h)
        {
            rectangle.Y = h;
        }

        public void SetWidth(int w)
        {
            rectangle.Width = w;
        }

        /// <summary>
        /// Unlinks the button and clears its Next, so it no longer carries the rest of the list. If
        /// the button is absent from a non-empty list, nothing changes.
        /// </summary>
        public void RemoveButton(Button but)
        {
            if (buttonList == but)
            {
                buttonList = but.Next;
                but.Next = null;
                return;
            }
            for (Button prev = buttonList; prev.Next != null; prev = prev.Next)
            {
                if (prev.Next == but)
                {
                    prev.Next = but.Next;
                    but.Next = null;
                    return;
                }
            }
        }

        public void RemoveNonImageButtons()
        {
            // Next is saved before each removal because RemoveButton clears the removed button's
            // Next.
            for (Button but = buttonList, butNext; but != null; but = butNext)
            {
                butNext = but.Next;

                if (but.Type == Button.ButtonType_Image)
                    continue;

                RemoveButton(but);
            }
        }

        public void RemoveAllButtons()
        {
            for (Button but = buttonList, butNext; but != null; but = butNext)
            {
                butNext = but.Next;

                RemoveButton(but);
            }
        }

        /// <summary>
        /// Walks to the tail and appends there, so buttons are rendered and matched in the order
        /// they were added.
        /// </summary>
        public void AddButton(Button but)
        {
            if (buttonList == null)
            {
                buttonList = but;
                return;
            }
            Button temp;
            for (temp = buttonList; temp.Next != null; temp = temp.Next)
            {
            }
            temp.Next = but;
        }

        /// <summary>
        /// Centres the rectangle on a 1280 by 720 screen with equal margins on opposite sides.
        /// Margins of 440 and 170 give X 440, Y 170, width 400 and height 380.
        /// </summary>
        public virtual void SetCentreAndMargin(int xmargin, int ymargin)
        {
            rectangle = new Rectangle(xmargin, ymargin, 1280 - 2 * xmargin, 720 - 2 * ymargin);
        }

        public void RenderButtons(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (Button but = buttonList; but != null; but = but.Next)
            {
                but.Render(spriteBatch, this, gameTime);
            }
        }

        public void DrawBorder(SpriteBatch spriteBatch, int width, Rectangle rectangle)
        {
            Rectangle top = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, width);
        }


        /// <summary>
        /// The first button with a matching type consumes the press and false is returned.
        /// Otherwise the child receives the press, its result is ignored, and true is returned.
        /// </summary>
        public virtual bool PassButtonPress(int button, GameTime gameTime)
        {
            for (Button but = buttonList; but != null; but = but.Next)
            {
                if (but.Type == button)
                {
                    but.Clicked();
                    return false;
                }
            }

            if (nextPopup != null)
            {
                nextPopup.PassButtonPress(button, gameTime);
            }
            return true;
        }

        public virtual bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Only deflection longer than 0.4 counts. (0.3, 0.3) has length about 0.42 and clicks
            // a matching stick button, while (0.2, 0.2) does not.
            float diff = (float)Math.Sqrt(X * X + Y * Y);
            if (diff > 0.4f)
            {
                int button = Button.ButtonType_LeftStick;
                if (bRight)
                {
                    button = Button.ButtonType_RightStick;
                }
                for (Button but = buttonList; but != null; but = but.Next)
                {
                    if (but.Type == button)
                    {
                        but.Clicked();
                        return false;
                    }
                }
            }

            // A false from the child is passed up, so the caller sees the input as consumed if
            // anything in the chain took it.
            if (nextPopup != null && !nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }
            return true;
        }
        public virtual void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            if (nextPopup != null)
            {
                nextPopup.Update(gameTime);
            }
        }
    }
}
