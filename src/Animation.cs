/*
 * Loads a frame-by-frame animation from a text file under the content root: a frame count, then
 * one texture name per frame, then one duration per frame. Frame i's texture and its length sit at
 * the same index of two parallel arrays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Globalization;

namespace Tower
{
    public class Animation
    {

        // The sequence of textures and the time remaining with each one can be remembered by an animation
        protected Texture2D[] frameTextures;
        protected float[] frameLengths;
        protected int numFrames = 0;


        public Texture2D[] FrameTextures { get { return frameTextures; } }
        public float[] FrameLengths { get { return frameLengths; } }
        public int NumFrames { get { return numFrames; } }


        string directory;
 
        public Animation()
        {
            numFrames = 0;
        }

        /// <summary>
        /// dir is joined straight onto both the setup file name and each frame name with no
        /// separator added, so it needs its own trailing slash. The file layout is: label, count,
        /// label, the frame names, label, then the timings.
        /// </summary>
        public void LoadAnimationSettings(string dir)
        {
            directory = dir;
            
            string filename = G.ContentManager.RootDirectory + "/" + dir + "AnimationSetup.txt";

            using (StreamReader readFile = new StreamReader(filename))
            {
                string line;

                line = readFile.ReadLine();
                line = readFile.ReadLine();

                // A missing count line reads as null, which Convert.ToInt32 turns into 0, giving
                // empty arrays.
                numFrames = Convert.ToInt32(line);

                frameLengths = new float[numFrames];
                frameTextures = new Texture2D[numFrames];

                line = readFile.ReadLine();

                for (int i = 0; i < numFrames; i++)
                {
                    line = readFile.ReadLine();

                    string frameName = dir + line;

                    frameTextures[i] = G.TheGame.Content.Load<Texture2D>(frameName);
                }



                // Now the timings
                line = readFile.ReadLine();

                for (int i = 0; i < numFrames; i++)
                {
                    line = readFile.ReadLine();
                    // The invariant culture makes "0.1" parse the same on every system locale.
                    frameLengths[i] = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);
                }
             }



        }

    }

}
