/*
 * Plays a full-screen slideshow described by picinfo.txt under the content root. Its first line
 * gives the image count, and each image then has a name line and a line with its display time in
 * seconds. Render both draws and advances the show: timer counts down each frame, and when it
 * passes zero NextStage moves on, telling the messenger EMPIRE_SCREEN_CONTINUE_BUTTON after the
 * last image. Each image fades in at the start of its time and out at the end, unless the next
 * image is marked to fade over it; then it stays opaque and is drawn beneath the newcomer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;

namespace Tower
{
    public class ImagePlayer : Popup
    {
        protected Messenger messageTo;

        protected string imageDirectory;
        
        protected Texture2D[] images;
        
        protected bool[] fadeOverTop;

        protected float[] imagesTimes;

        private int stage;

        public float timer;

        public float MaxFadeTime;

        private int numImages;

        private float fadeTime;

        public ImagePlayer(string directory,Messenger to,int imageIdx)
        {
           
            messageTo = to;

            imageDirectory = directory;

            stage = 0;

            numImages = 0;
            
            timer = -1;

            fadeTime = 1;

            MaxFadeTime = 2;

            LoadData(directory,imageIdx);

        }

        public void NextStage()
        {
            stage++;
            if (stage >= numImages)
            {
                messageTo.ButtonClicked(OurMenu.EMPIRE_SCREEN_CONTINUE_BUTTON, this);
                return;
            }
            else
            {
                timer = imagesTimes[stage];
                // Later images fade over a quarter of their time, capped at MaxFadeTime. Example:
                // 8 seconds gives 2, and 12 seconds gives 3, which is capped to 2.
                fadeTime = timer / 4.0f;
                if (fadeTime > MaxFadeTime)
                {
                    fadeTime = MaxFadeTime;
                }
            }
            
        }

        public override void Render( SpriteBatch spriteBatch, GameTime gameTime )
        {
                                    
                base.Render(spriteBatch, gameTime);

                if (stage >= numImages)
                    return;


                Rectangle dest = new Rectangle(0, 0, 1280, 720);

                bool showLower = false;

                float amount = 1;

                bool nextFadeOnTop = (stage < (numImages - 1) && fadeOverTop[stage + 1]);


                float fadetime = fadeTime;
                if (nextFadeOnTop == true)
                {
                    fadetime *= 2;
                }

                // Fade-out near the end: amount = timer / fadeTime, so with fadeTime 2 the image
                // is half visible at timer 1. This branch is skipped when the next image fades
                // over this one.
                if (timer < fadeTime  && nextFadeOnTop == false)
                {

                    amount = timer / fadeTime;

                    if (amount < 0)
                    {
                        amount = 0;
                    }

                }
                else
                {
                    // Fade-in at the start: amount grows from 0 as time passes. The window is
                    // doubled when the next image fades on top, but dividing by fadeTime still
                    // reaches full opacity halfway through it.
                    if (timer > (imagesTimes[stage] - fadetime))
                    {
                        amount = (imagesTimes[stage] - timer) / fadeTime;

                        if (amount < 0)
                        {
                            amount = 0;
                        }



                        if (amount > 1)
                        {
                            amount = 1;
                        }



                        // An image marked to fade over the top is blended onto the previous image,
                        // which is drawn fully opaque beneath it during the fade-in.
                        if (stage > 0 && fadeOverTop[stage] == true)
                        {
                            showLower = true;
                        }

                    }
                }
                if (showLower)
                {
                    Color col = new Color(255, 255, 255, 255);
                    spriteBatch.Draw(images[stage - 1], dest, col);
                }

                byte alpha = (byte)(amount * 255.0f);

                Color col2 = new Color(255, 255, 255, (int)alpha);

                spriteBatch.Draw(images[stage], dest, col2);

                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                timer -= elapsed;

                if (timer < 0)
                {
                    NextStage();

                }

                RenderButtons(spriteBatch, gameTime);
            
        }


        public void LoadData( string directory, int imageIdx )
        {
            string filename = G.ContentManager.RootDirectory + "/" + directory + "/picinfo.txt";
            using (StreamReader sr = new StreamReader(filename))
            {
                string txt = sr.ReadLine();

                numImages = Convert.ToInt32(txt);

                images = new Texture2D[numImages];

                imagesTimes = new float[numImages];

                fadeOverTop = new bool[numImages];

                for (int i = 0; i < numImages; i++)
                {
                    txt = sr.ReadLine();// image name
                    string imgName = directory + "/" + txt;
                    // A leading '^' or '_' marks an image that fades over the previous one. '^'
                    // also appends imageIdx to the content name, which keeps the prefix character,
                    // so "^pic" with imageIdx 2 loads directory/^pic2. Name lines must not be
                    // empty.
                    if (txt[0] == '^')
                    {

                        fadeOverTop[i] = true;

                        imgName += imageIdx;
                        
                    }
                    else
                    {
                        if (txt[0] == '_')
                        {
                            fadeOverTop[i] = true;
                        }
                        else
                        {
                            fadeOverTop[i] = false; 
                        }
                    }
                    images[i] = G.ContentManager.Load<Texture2D>(imgName);

                    txt = sr.ReadLine(); // image time.

                    // InvariantCulture makes "2.5" parse the same under every locale.
                    imagesTimes[i] = (float)Convert.ToDouble(txt, CultureInfo.InvariantCulture);
                }

            }

            stage = 0;
            // The first image's fade is a third of its time, capped at 2 seconds, unlike the
            // quarter NextStage uses. The file must list at least one image, since the timer is
            // read from index 0.
            timer = imagesTimes[0];

            fadeTime = timer / 3.0f;
            if (fadeTime > 2.0f)
            {
                fadeTime = 2.0f;
            }
        }

       
    }
}
