/*
 * Holds game-wide tuning values: world and tile dimensions, render ranges, audio volumes, save
 * file and container names, background colour channels and debug switches. Values marked const are
 * fixed at compile time, while the plain static fields can be reassigned while the game runs.
 */
namespace Tower
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Media;

    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Factories;

    /// <summary>
    /// Derives from Images, and through it from Game, so every subclass inherits both these values
    /// and the loaded assets.
    /// </summary>
    public class Defines : Images
    {
        public const int WORLD_WIDTH = 100;
        public const int WORLD_HEIGHT = 20;

        public const int NUM_STORED_OBJECTS = 20;
        public static bool DEV_SETUP = false;

        public static int RENDER_UP = 4;
        public static int RENDER_DOWN = 4;
        public static int RENDER_SIDE = 6;
        public const int NUM_LANDSCAPES = 8;

        public static bool MUSIC_OFF = false;
        public static bool VOICE_OFF = false;

        public static bool FORCE_TRIAL = false;
        public static bool TEST_HIGHSCORETABLE = false;
        public static bool EXCEPTION_HANDLER_OFF = false;
        public static bool CREATE_AND_SAVE_GRID = false;
        public static bool SAVE_EMPIRE = false;
        public static bool NO_LOCK = false;
        
        /// <summary>
        /// Cloud reads this in its constructor, so changing it later leaves the bounds of existing
        /// clouds unchanged.
        /// </summary>
        public static int CLOUD_OFFSET = 150;

        public static float MUSIC_VOL = 0.30f;
        public static float LOW_MUSIC_VOL = 0.08f;

        public const int SINGLE_WIDTH = 10;
        public const int SINGLE_HEIGHT = 6;
        public const int SINGLE_TILES = SINGLE_WIDTH * SINGLE_HEIGHT;
        public const int ONLINE_TILES = 2000;
        /// <summary>
        /// Evaluated once at type initialisation: 10 * 6 = 60 single tiles plus 2000 online tiles
        /// gives 2060. Changing either part afterwards does not update it.
        /// </summary>
        public static int TOTAL_TILES = SINGLE_TILES + ONLINE_TILES;
        public static string HIGHSCORES_FILE = "TowerWorldScores3_2.sav";
        public static string PERSIST_NAME = "persistent3_2.sav";
        public static string CONTAINER_NAME = "EmpireOfTowers - SavedData";

        public static int BAC_FADE_COL_R = 24;
        public static int BAC_FADE_COL_G = 182;
        public static int BAC_FADE_COL_B = 255;
    }
}
