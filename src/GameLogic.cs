/*
 * Reads the global game configuration from two line-based text files, where every value sits on
 * the line after a label line that is read and discarded. LoadGameSettings reads the scale,
 * gravity, clear colour and type counts. It derives the inverse scale and the physics-space screen
 * size from a fixed 1280x720 graphics screen. LoadPlacementInfo builds one PhysicsInfo per
 * placeable object, loads its sprite and traces it into convex polygons in physics units. Because
 * it reads G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS, settings must be loaded into that instance
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using System.Globalization;


namespace Tower
{
    /// <summary>
    /// TYPE tells code which subclass it holds before downcasting. COLLISION holds convex polygons
    /// already converted to physics units.
    /// </summary>
    public class PlacementInfo
    {
        public const int TYPE_PHYSICS = 0;
        public const int TYPE_ENEMY = 1;
        public int TYPE;

        public Texture2D TEXTURE;
        public List<Vertices> COLLISION;
        public int MAXNUM;
    }

    /// <summary>
    /// MAXNUM starts at 1000 until the placement file overrides it. Density, friction and
    /// restitution are the Farseer body parameters for the object.
    /// </summary>
    public class PhysicsInfo : PlacementInfo
    {

        public string IMAGE_NAME;
        public float DENSITY = 0.0f;
        public float FRICTION = 0.0f;
        public float RESTITUTION = 0.0f;

        public PhysicsInfo()
        {
            TYPE = PlacementInfo.TYPE_PHYSICS;
            MAXNUM = 1000;
        }
    }


    /// <summary>
    /// LoadPlacementInfo never creates this type, and MAXNUM keeps its default of 0 here.
    /// </summary>
    public class EnemyInfo : PlacementInfo
    {
        public string DIRECTORY_NAME;
        public Vector2 VECTOR_PARAMETER;


        public EnemyInfo()
        {
            TYPE = PlacementInfo.TYPE_ENEMY;
        }
    }

    public class GameSettings
    {
        /// <summary>
        /// The physics-to-graphics value is pixels per physics unit; the graphics-to-physics value
        /// beside it is always its inverse.
        /// </summary>
        public float SCALE_PHYSICS_TO_GRAPHICS;
        public float SCALE_GRAPHICS_TO_PHYSICS;

        public float PHYSICS_SCREEN_WIDTH;
        public float GRAPHICS_SCREEN_WIDTH;

        public float PHYSICS_SCREEN_HEIGHT;
        public float GRAPHICS_SCREEN_HEIGHT;

        public float PHYSICS_GRAVITY;

        public int NUM_EXPLOSION_TYPES;

        public int NUM_BULLET_TYPES;

        public Color BACKGROUND_CLEAR_COLOUR;

        /// <summary>
        /// Placements stays null until LoadPlacementInfo runs, and NumPlacements then equals its
        /// length.
        /// </summary>
        public PlacementInfo[] Placements = null;

        public int NumPlacements = 0;


        public void LoadGameSettings(string fileName)
        {

            // The graphics screen size is fixed rather than read from the file; the physics screen
            // size is derived from it below.
            GRAPHICS_SCREEN_WIDTH = 1280.0f;
            GRAPHICS_SCREEN_HEIGHT = 720.0f;


            using (StreamReader readFile = new StreamReader(fileName))
            {
                string line;


                line = readFile.ReadLine();

                line = readFile.ReadLine();
                SCALE_PHYSICS_TO_GRAPHICS = 
                    (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                // Example: a scale of 50 gives 0.02, so the physics screen is 25.6 by 14.4. A
                // scale of 0 would make this infinite.
                SCALE_GRAPHICS_TO_PHYSICS = 1.0f / SCALE_PHYSICS_TO_GRAPHICS;

                PHYSICS_SCREEN_WIDTH = GRAPHICS_SCREEN_WIDTH * SCALE_GRAPHICS_TO_PHYSICS;
                PHYSICS_SCREEN_HEIGHT = GRAPHICS_SCREEN_HEIGHT * SCALE_GRAPHICS_TO_PHYSICS;

                line = readFile.ReadLine();

                line = readFile.ReadLine();
                // The file gives gravity in pixels, so a value of 500 with a scale of 50 becomes
                // 10 physics units.
                PHYSICS_GRAVITY = SCALE_GRAPHICS_TO_PHYSICS * 
                                     (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                line = readFile.ReadLine();

                line = readFile.ReadLine();
                // Each colour channel is on its own line as 0–255; Convert.ToByte throws an
                // OverflowException outside that range.
                BACKGROUND_CLEAR_COLOUR.R = Convert.ToByte(line);

                line = readFile.ReadLine();
                BACKGROUND_CLEAR_COLOUR.G = Convert.ToByte(line);

                line = readFile.ReadLine();
                BACKGROUND_CLEAR_COLOUR.B = Convert.ToByte(line);

                line = readFile.ReadLine();
                BACKGROUND_CLEAR_COLOUR.A = Convert.ToByte(line);

                line = readFile.ReadLine();

                line = readFile.ReadLine();
                NUM_EXPLOSION_TYPES = Convert.ToInt32(line);

                line = readFile.ReadLine();

                line = readFile.ReadLine();
                NUM_BULLET_TYPES = Convert.ToInt32(line);

            }
        }

        /// <summary>
        /// After a label and the count, each placement has five label/value pairs: image name,
        /// density, friction, restitution and maximum count.
        /// </summary>
        public void LoadPlacementInfo(string fileName)
        {
            using (StreamReader readFile = new StreamReader(fileName))
            {
                string line;

                line = readFile.ReadLine();

                line = readFile.ReadLine();

                NumPlacements = Convert.ToInt32(line);

                Placements = new PlacementInfo[NumPlacements];

                for (int i = 0; i < NumPlacements; i++)
                { 
                    // Every entry built here is a PhysicsInfo, so every TYPE is TYPE_PHYSICS,
                    // which later casts rely on.
                    PhysicsInfo info = new PhysicsInfo();

                    line = readFile.ReadLine();

                    line = readFile.ReadLine();
                    info.IMAGE_NAME = line;

                    line = readFile.ReadLine();

                    line = readFile.ReadLine();
                    info.DENSITY = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                    line = readFile.ReadLine();

                    line = readFile.ReadLine();
                    info.FRICTION = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                    line = readFile.ReadLine();

                    line = readFile.ReadLine();
                    info.RESTITUTION = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                    line = readFile.ReadLine();

                    line = readFile.ReadLine();
                    info.MAXNUM = Convert.ToInt32(line, System.Globalization.CultureInfo.InvariantCulture);


                    //Load sprites
                    string spriteName = "Physics/" + info.IMAGE_NAME;
                    // The sprite is found under the "Physics/" content folder. It must load before
                    // tracing, since the outline comes from its pixels.
                    info.TEXTURE = G.TheGame.Content.Load<Texture2D>(spriteName);

                    Placements[i] = info;




                    //Next collision boundaries (needs spriteName loaded first)

                    if (Placements[i] != null)
                    {

                        //Create an array to hold the data from the texture
                        uint[] data = new uint[Placements[i].TEXTURE.Width * Placements[i].TEXTURE.Height];

                        //Transfer the texture data to the array
                        Placements[i].TEXTURE.GetData(data);

                        //Find the vertices that makes up the outline of the shape in the texture
                        Vertices textureVertices = PolygonTools.CreatePolygon(data, Placements[i].TEXTURE.Width);

                        // The traced outline can be concave, so it is split into convex pieces,
                        // because Farseer polygon shapes must be convex. The vertices are still in
                        // texture pixels at this point.
                        Placements[i].COLLISION =
                        FarseerPhysics.Common.Decomposition.BayazitDecomposer.ConvexPartition(textureVertices);


                        //Set the scale
                        Vector2 scale = new Vector2(G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS,
                                                    G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);
                        // Each piece is scaled in place from pixels to physics units. Example: a
                        // 100-pixel-wide sprite at a scale of 50 becomes 2 units wide.
                        foreach (Vertices item in Placements[i].COLLISION)
                        {
                            item.Scale(ref scale);
                        }
                    }





                
                }
            }
        }
    }
}
