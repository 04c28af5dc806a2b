/*
 * Adds a highlighted-row menu to the text popup. The left stick or D-pad moves currentSelected up
 * and down with wrap-around. Render draws a title and then each line, marking the highlighted one
 * with a trailing " <". Subclasses compare currentSelected against their own row indexes to decide
 * what a confirm press does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
    public class SelectionPopup : TextPopup
    {
        protected string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        protected int currentSelected;
        public int CurrentSelected
        {
            get { return currentSelected; }
            set { currentSelected = value; }
        }

        /// <summary>
        /// Seconds left before the highlight may move again. It counts down only inside
        /// PassThumbStick, so the delay runs down only while that method keeps being called.
        /// </summary>
        protected float moveTimer;

        protected int numSelections;
        public int NumSelections
        {
            get { return numSelections; }
            set { numSelections = value; }
        }

        public SelectionPopup()
        {
            currentSelected = 0;
            moveTimer = 0.0f;
            numSelections = 0;
        }

         public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Right stick input skips navigation and goes straight to the child popup.
            if (!bRight)
            {

                if (moveTimer > 0)
                {
                    float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= elapsedSeconds;
                }
                else
                {
                    // D-pad moves are checked first. Up at row 0 wraps to numSelections - 1, Down
                    // at the last row wraps to 0, and each move starts a 0.2 s delay.
                    if(XInputHelper.GamePads[G.ControllerIdx].UpPressed)
                    {
                        currentSelected--;
                        moveTimer = 0.2f;
                        if (currentSelected < 0)
                        {
                            currentSelected = numSelections - 1;
                        }
                    }
                    else if (XInputHelper.GamePads[G.ControllerIdx].DownPressed)
                    {
                        currentSelected++;
                        moveTimer = 0.2f;
                        if (currentSelected >= numSelections)
                        {
                            currentSelected = 0;
                        }
                    }

                    // Stick Y beyond 0.5 either way also moves one row, with positive Y meaning
                    // up. For example, Y of 0.7 at row 0 with 5 rows selects row 4.
                    float mag = Math.Abs(Y);
                    if (mag > 0.5f)
                    {
                        if (Y > 0.0f)
                        {
                            currentSelected--;
                            moveTimer = 0.2f;
                            if (currentSelected < 0)
                            {
                                currentSelected = numSelections - 1;
                            }

                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;
                            if (currentSelected >= numSelections)
                            {
                                currentSelected = 0;
                            }
                        }
                    }
                }
            }

            if (nextPopup != null && !nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }
            return true;
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {

            Vector2 zeroVec = new Vector2(0.0f, 0.0f);
            // Layout starts 20 pixels inside the rectangle. The title row's height is reserved
            // even when title is null, so the rows keep their positions.
            int height = Rectangle.Y + 20;
            Vector2 position = new Vector2(Rectangle.X + 20, height);
            if (title != null)
            {
                spriteBatch.DrawString(Images.FontMenuTitle, title, position, Color.Black,
                  0.0f, zeroVec, 1.0f, SpriteEffects.None, 0.5f);
            }
            height += Images.FontMenuTitle.LineSpacing + 20;
            for (int n = 0; n < NumLines; n++)
            {
                // A null line keeps its slot as blank space and shows no marker, even when
                // currentSelected points at it.
                if (lines[n] == null)
                {
                    height += Images.FontMenu.LineSpacing;
                    continue;
                }
                // Title-flagged lines get 10 extra pixels above and use the title font. Every line
                // then advances by the regular font's spacing plus 5.
                if((lineFlags[n] & TextPopup.TextLineFlag_Title) != 0)
                {
                    height += 10;
                }
                position = new Vector2(Rectangle.X + 20, height);
                string theLine = lines[n];
                if (currentSelected == n)
                {
                    theLine += " <";
                }
                if ((lineFlags[n] & TextPopup.TextLineFlag_Title) != 0)
                {
                    spriteBatch.DrawString(Images.FontMenuTitle, theLine, position, Color.Black,
                        0.0f, zeroVec, 1.0f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    spriteBatch.DrawString(Images.FontMenu, theLine, position, Color.Black,
                        0.0f, zeroVec, 1.0f, SpriteEffects.None, 0.5f);
                }
                height += Images.FontMenu.LineSpacing + 5;
            }

            // This Render replaces TextPopup's drawing rather than calling it, so it draws the
            // buttons and the child popup itself.
            RenderButtons(spriteBatch, gameTime);

            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }
        }
    }
}
