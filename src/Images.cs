/*
 * Loads fonts, textures and bullet animations into public static fields when the game's content is
 * loaded, so any code can draw them afterwards without holding a reference. Fonts come from this
 * instance's Content manager and textures from G.TheGame.Content. The static arrays are sized by
 * their initialisers, and LoadContent then fills each slot by index. The fields stay null until
 * LoadContent has run, so drawing code depends on the framework having called it first.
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
    /// Because the fields are static, there is one set of assets shared by all instances, and a
    /// second LoadContent call overwrites them.
    /// </summary>
    public class Images : Game
    {
        public static SpriteFont FontMenu;
        public static SpriteFont FontMenuTitle;
        public static SpriteFont FontFront;
        public static Texture2D NoTitleBackground;
        public static Texture2D TitleBackground;
        public static Texture2D PressStartScreen;
        public static Texture2D PressStartFailed1;
        public static Texture2D PressStartFailed2;
        public static Texture2D HiscoresLocalScreen;
        public static Texture2D PauseBackground;
        public static Texture2D VictoryBackground;
        public static Texture2D ConnectedOverlay;
        public static Texture2D ExitUnSel;
        public static Texture2D ExitSel;
        public static Texture2D BuyUnSel;
        public static Texture2D BuySel;
        public static Texture2D RestartUnSel;
        public static Texture2D RestartSel;
        public static Texture2D ContinueUnSel;
        public static Texture2D ContinueSel;
        public static Texture2D BlankBlack;
        public static Texture2D BlankWhite;

        public static Texture2D Locked;
        public static Texture2D SingleTargetSouth;
        public static Texture2D SingleTargetSouthEast;
        public static Texture2D SingleOver1;
        public static Texture2D SingleOver2;
        public static Texture2D SingleOver3;
        public static Texture2D SingleOver4;

        public static Texture2D ControlsImage;
        public static Texture2D ButtonA;
        public static Texture2D ButtonB;
        public static Texture2D ButtonX;
        public static Texture2D ButtonY;
        public static Texture2D LeftStick;
        public static Texture2D RightStick;
        public static Texture2D Triggers;
        public static Texture2D Start;

        public static Texture2D HintBackground;
        public static Texture2D SelectedImage;

        public static Texture2D OnlineMap;
        public static Texture2D SingleMap;
        /// <summary>
        /// Fixed at two entries, which are filled from GreatestMap and GreatestMap2.
        /// </summary>
        public static Texture2D[] GreatestMap = new Texture2D[2];
        public static Texture2D OnlineMapBackground;
        public static Texture2D SingleMapBackground;
        public static Texture2D OnlineMapOutline;
        public static Texture2D SingleMapOutline;
        public static Texture2D MapRadar;

        /// <summary>
        /// Must stay declared above Clouds. Static initialisers run in textual order, so moving it
        /// below would size Clouds with 0 and make Clouds[0] throw. Changing it at run time does
        /// not resize the array.
        /// </summary>
        public static int NUM_CLOUDS = 1;
        public static Texture2D[] Clouds = new Texture2D[NUM_CLOUDS];

        /// <summary>
        /// The same ordering rule as NUM_CLOUDS applies. Each Grounds index needs its own explicit
        /// load, and LoadContent fills indices 0 to 3.
        /// </summary>
        public static int NUM_GROUND_TEXTURES = 4;
        public static Texture2D[] Grounds = new Texture2D[NUM_GROUND_TEXTURES];
        /// <summary>
        /// Allocated in LoadContent rather than here, because its length comes from
        /// G.GameSettings.NUM_BULLET_TYPES.
        /// </summary>
        public static Animation[] BulletAnims;

        /// <summary>
        /// Overrides the framework hook that Game calls when content should be loaded. All assigned
        /// fields are ready once it returns.
        /// </summary>
        protected override void LoadContent()
        {
            // Fonts use this instance's own Content manager; the textures below go through
            // G.TheGame.Content instead.
            FontMenu = Content.Load<SpriteFont>("Fonts/mainFont");
            FontMenuTitle = Content.Load<SpriteFont>("Fonts/titleFont");
            FontFront = Content.Load<SpriteFont>("Fonts/frontFont");

            // NoTitleBackground and TitleBackground load the same asset name, so both hold the
            // texture for that one asset.
            NoTitleBackground = G.TheGame.Content.Load<Texture2D>("Frontmenu/TowerBackground");
            TitleBackground = G.TheGame.Content.Load<Texture2D>("Frontmenu/TowerBackground");
            PressStartScreen = G.TheGame.Content.Load<Texture2D>("Frontmenu/TowerPressStart");
            ExitUnSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/ExitUnSel");
            ExitSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/ExitSel");
            RestartUnSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/RestartUnSel");
            RestartSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/RestartSel");
            ContinueUnSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/ContinueUnSel");
            ContinueSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/ContinueSel");
            BuyUnSel = G.TheGame.Content.Load<Texture2D>("Frontmenu/BuyUnSel");
            BuySel = G.TheGame.Content.Load<Texture2D>("Frontmenu/BuySel");
            HiscoresLocalScreen = G.TheGame.Content.Load<Texture2D>("Frontmenu/HiscoresLocalScreen");
            ConnectedOverlay = G.TheGame.Content.Load<Texture2D>("Frontmenu/ConnectedOverlay");
            BlankBlack = G.TheGame.Content.Load<Texture2D>("Frontmenu/BlankBlack");
            BlankWhite = G.TheGame.Content.Load<Texture2D>("Frontmenu/BlankWhite");

            ControlsImage = G.TheGame.Content.Load<Texture2D>("HUD/ControlsImage");

            PressStartFailed1 = G.TheGame.Content.Load<Texture2D>("Frontmenu/TowerPressStartFailed1");
            PressStartFailed2 = G.TheGame.Content.Load<Texture2D>("Frontmenu/TowerPressStartFailed2");

            PauseBackground = G.TheGame.Content.Load<Texture2D>("HUD/PauseBackground");

            // Must be allocated before the loop below indexes it. NUM_BULLET_TYPES is read at this
            // point, so a count of zero leaves an empty array and the loop does not run.
            BulletAnims = new Animation[G.GameSettings.NUM_BULLET_TYPES];

            // Only slot 0 exists, because NUM_CLOUDS is 1.
            Clouds[0] = G.TheGame.Content.Load<Texture2D>("Landscapes/Cloud0");
            
            Locked = G.TheGame.Content.Load<Texture2D>("Grounds/Locked");
            SingleTargetSouth = G.TheGame.Content.Load<Texture2D>("Grounds/SingleTargetSouth");
            SingleTargetSouthEast = G.TheGame.Content.Load<Texture2D>("Grounds/SingleTargetSouthEast");
            SingleOver1 = G.TheGame.Content.Load<Texture2D>("Grounds/SingleOver1");
            SingleOver2 = G.TheGame.Content.Load<Texture2D>("Grounds/SingleOver2");
            SingleOver3 = G.TheGame.Content.Load<Texture2D>("Grounds/SingleOver3");
            SingleOver4 = G.TheGame.Content.Load<Texture2D>("Grounds/SingleOver4");
            
            // Indices 0 to 3 match NUM_GROUND_TEXTURES = 4; an extra index here would throw
            // IndexOutOfRangeException.
            Grounds[0] = G.TheGame.Content.Load<Texture2D>("Grounds/GroundG");
            Grounds[1] = G.TheGame.Content.Load<Texture2D>("Grounds/GroundS");
            Grounds[2] = G.TheGame.Content.Load<Texture2D>("Grounds/GroundM");
            Grounds[3] = G.TheGame.Content.Load<Texture2D>("Grounds/GroundSea");

            for (int i = 0; i < G.GameSettings.NUM_BULLET_TYPES; ++i)
            {
                // Each bullet type gets its own Animation instance, but all of them are given this
                // same folder path.
                const string bulletPath = "Projectiles/Rocket01/";
                BulletAnims[i] = new Animation();
                BulletAnims[i].LoadAnimationSettings(bulletPath);
            }

            ButtonA = G.TheGame.Content.Load<Texture2D>("HUD/ButtonA");
            ButtonB = G.TheGame.Content.Load<Texture2D>("HUD/ButtonB");
            ButtonX = G.TheGame.Content.Load<Texture2D>("HUD/ButtonX");
            ButtonY = G.TheGame.Content.Load<Texture2D>("HUD/ButtonY");
            LeftStick = G.TheGame.Content.Load<Texture2D>("HUD/LeftStick");
            RightStick = G.TheGame.Content.Load<Texture2D>("HUD/RightStick");
            Triggers = G.TheGame.Content.Load<Texture2D>("HUD/Triggers");
            Start = G.TheGame.Content.Load<Texture2D>("HUD/Start");

            HintBackground = G.TheGame.Content.Load<Texture2D>("HUD/HintBackground");
            VictoryBackground = G.TheGame.Content.Load<Texture2D>("HUD/VictoryBackground");

            OnlineMap = G.TheGame.Content.Load<Texture2D>("HUD/OnlineMap");
            SingleMap = G.TheGame.Content.Load<Texture2D>("HUD/SingleMap");

            // Two variants of the greatest map; the array length of 2 leaves no room for a third
            // without changing its initialiser.
            GreatestMap[0] = G.TheGame.Content.Load<Texture2D>("HUD/GreatestMap");
            GreatestMap[1] = G.TheGame.Content.Load<Texture2D>("HUD/GreatestMap2");

            OnlineMapBackground = G.TheGame.Content.Load<Texture2D>("HUD/OnlineMapBackground");
            SingleMapBackground = G.TheGame.Content.Load<Texture2D>("HUD/SingleMapBackground");

            OnlineMapOutline = G.TheGame.Content.Load<Texture2D>("HUD/OnlineMapOutline");
            SingleMapOutline = G.TheGame.Content.Load<Texture2D>("HUD/SingleMapOutline");
            MapRadar = G.TheGame.Content.Load<Texture2D>("HUD/MapRadar");

            // Called last, after all the static fields above have been assigned.
            base.LoadContent();
        }
    }
}
