/*
 * Holds a fixed number of text lines with per-line flags and draws them inside the popup
 * rectangle, word-wrapping new text to its width. Callers size the arrays with SetNumberOfLines
 * and set the rectangle before adding text, because wrapping measures against rectangle.Width.
 * AddTextFrom fills lines from a text file and turns button tokens into image buttons at the pixel
 * spot where each token falls. To place them, it tracks the same vertical spacing Render uses. The
 * title flag switches a line to the larger font, and SelectionSpacing adds extra gap after each
 * line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Tower
{
    public class TextPopup : Popup
    {
        /// <summary>
        /// Bit in a lineFlags entry. Lines with it set are measured and drawn with the title font.
        /// </summary>
        public static int TextLineFlag_Title = 0x1;

        public static int TextPopupFlags_NoBackGround = 0x1;
        public static int TextPopupFlags_NoBorder = 0x2;
        public static int TextPopupFlags_SelectionSpacing = 0x4;

        protected string[] lines;
        public string[] Lines
        {
            get { return lines; }
        }

        protected int[] lineFlags;
        public int[] LineFlags
        {
            get { return lineFlags; }
        }
        protected int numLines;
        public int NumLines
        {
            get { return numLines; }
        }

        protected int textPopupFlags;
        public int TextPopupFlags
        {
            get { return textPopupFlags; }
            set { textPopupFlags = value; }
        }

        /// <summary>
        /// Extra pixels taken off the wrap width, leaving room at the right end of each line.
        /// </summary>
        protected int gapAtEnd;
        public int GapAtEnd
        {
            get { return gapAtEnd; }
            set { gapAtEnd = value; }
        }

        Color textColor;
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public TextPopup()
        {
            numLines = 0;
            gapAtEnd = 0;
            textColor = Color.Cyan;
        }

        /// <summary>
        /// Replaces both arrays, discarding earlier text and flags. New flags start at zero.
        /// </summary>
        public void SetNumberOfLines(int no)
        {
            lines = new string[no];
            lineFlags = new int[no];
            numLines = no;
        }

        public void SetLineText(string l, int line)
        {
            lines[line] = l;
        }

        /// <summary>
        /// Splits on single spaces and packs words greedily. A word that would push the measured
        /// width past Width - 40 - gapAtEnd starts the next line, so a width of 400 with no gap
        /// wraps at 360 pixels. Each word keeps a trailing space, and text past the last line is
        /// dropped silently.
        /// </summary>
        public void AddText(string l, int startLine)
        {
            int maxLength = rectangle.Width - 40;
            int line = startLine;
            lines[line] = string.Empty;
            SpriteFont regularFont = Images.FontMenu;
            // The start line's font is used for the whole text, even if later lines carry other
            // flags.
            if((lineFlags[line] & TextLineFlag_Title) != 0)
            {
                regularFont = Images.FontMenuTitle;
            }
            string[] sections = l.Split(new char[] {' '});
           
            foreach (string s in sections)
            {
                if (regularFont.MeasureString(lines[line] + s).X > maxLength - gapAtEnd)
                {
                    line++;
                    if(line >= numLines)
                        return;
                    lines[line] = string.Empty;
                }

                lines[line] += s + ' ';
            }
        }
        

        /// <summary>
        /// Skips skipLines lines of the file, then puts each following file line on a fresh popup
        /// line, wrapping it when bWrap is set. Stops at end of file or when the popup lines run
        /// out.
        /// </summary>
        public void AddTextFrom(string fileName, int startLine, int skipLines, bool bWrap)
        {
            int maxLength = rectangle.Width - 40;
            int line = startLine;
            string nextLine;
            using (StreamReader reader = new StreamReader(fileName))
            {
                for (int n = 0; n < skipLines; n++) 
                {
                    nextLine = reader.ReadLine();
                }

                // height tracks the top of the current line for icon placement. It starts 18
                // pixels down, two above Render's 20, and advances over lines before startLine as
                // Render does: title lines by LineSpacing + 5 (+15 with SelectionSpacing), others
                // by LineSpacing (+5).
                int height = rectangle.Y + 18;
                for (int i = 0; i < startLine; i++)
                {
                    if ((lineFlags[i] & TextLineFlag_Title) != 0)
                    {
                        height += Images.FontMenuTitle.LineSpacing + 5;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 15;
                        }
                    }
                    else
                    {
                        height += Images.FontMenu.LineSpacing;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 5;
                        }
                    }
                }

                while (!reader.EndOfStream && line < numLines)
                {
                    nextLine = reader.ReadLine();
                    lines[line] = string.Empty;
                    SpriteFont regularFont = Images.FontMenu;
                    if ((lineFlags[line] & TextLineFlag_Title) != 0)
                    {
                        regularFont = Images.FontMenuTitle;
                    }
                    string[] sections = nextLine.Split(new char[] { ' ' });
                    if (bWrap)
                    {
                        foreach (string s in sections)
                        {
                            Vector2 dim = regularFont.MeasureString(lines[line] + s);
                            // On overflow, height advances for the line being left, so an icon on
                            // the wrapped line gets the new line's vertical position.
                            if (dim.X > maxLength - gapAtEnd)
                            {
                                if ((lineFlags[line] & TextLineFlag_Title) != 0)
                                {
                                    height += Images.FontMenuTitle.LineSpacing + 5;
                                    if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                                    {
                                        height += 15;
                                    }
                                }
                                else
                                {
                                    height += Images.FontMenu.LineSpacing;
                                    if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                                    {
                                        height += 5;
                                    }
                                }
                                line++;
                                if (line >= numLines)
                                    return;
                                lines[line] = string.Empty;
                            }

                            // A button token becomes an image button at the current end of the
                            // text, 13 pixels from the rectangle's left edge against the text's
                            // 20. Four spaces hold its room in the string. Tokens become icons
                            // only in wrap mode.
                            if (s == "(A)" || s == "(B)" || s == "(X)" || s == "(Y)" || s == "(START)")
                            {
                                float x = rectangle.X + 13 + regularFont.MeasureString(lines[line]).X;
                                Button but = new Button(this);
                                but.Type = Button.ButtonType_Image;
                                AddButton(but);
                                but.Position = new Vector2(x, height);
                                lines[line] += "    ";
                            }
                            else
                            {
                                lines[line] += s + ' ';
                            }
                        }
                    }
                    else
                    {
                        // Without wrapping, a word that does not fit is dropped, but a later
                        // shorter word may still fit and be added.
                        foreach (string s in sections)
                        {
                            if (regularFont.MeasureString(lines[line] + s).X < maxLength - gapAtEnd)
                            {
                                lines[line] += s + ' ';
                            }
                        }
                    }


                    // After each file line, height advances for the last popup line it used, as in
                    // the wrap branch.
                    if ((lineFlags[line] & TextLineFlag_Title) != 0)
                    {
                        height += Images.FontMenuTitle.LineSpacing + 5;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 15;
                        }
                    }
                    else
                    {
                        height += Images.FontMenu.LineSpacing;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 5;
                        }
                    }
                    line++;
                }
            }
        }



        /// <summary>
        /// With no lines, nothing is drawn, including the buttons and any child popup.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (numLines == 0)
                return;

            Vector2 zeroVec = new Vector2(0.0f, 0.0f);
            // Text is drawn in opaque black, written into textColor on every call, so a value set
            // through TextColor is replaced before drawing.
            textColor = new Color(0, 0, 0, 255);
            int height = rectangle.Y + 20;
            for (int n = 0; n < numLines; n++)
            {
                // A null line draws nothing but advances exactly as a drawn line of the same kind
                // would, keeping later lines in place.
                if (lines[n] == null)
                {
                    if ((lineFlags[n] & TextLineFlag_Title) != 0)
                    {
                        height += Images.FontMenuTitle.LineSpacing + 5;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 15;
                        }
                    }
                    else
                    {
                        height += Images.FontMenu.LineSpacing;
                        if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                        {
                            height += 5;
                        }
                    }
                    continue;
                }
                Vector2 position = new Vector2(rectangle.X + 20, height);
                if ((lineFlags[n] & TextLineFlag_Title) != 0)
                {
                    spriteBatch.DrawString(Images.FontMenuTitle, lines[n], position, textColor,
                        0.0f, zeroVec, 1.0f, SpriteEffects.None, 0.5f);
                    height += Images.FontMenuTitle.LineSpacing + 5;
                    if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                    {
                        height += 15;
                    }
                }
                else
                {
                    spriteBatch.DrawString(Images.FontMenu, lines[n], position, textColor,
                        0.0f, zeroVec, 1.0f, SpriteEffects.None, 0.5f);
                    height += Images.FontMenu.LineSpacing;
                    if ((textPopupFlags & TextPopupFlags_SelectionSpacing) != 0)
                    {
                        height += 5;
                    }
                }
            }

            RenderButtons(spriteBatch, gameTime);
            base.Render(spriteBatch, gameTime);
        }


    }
}
