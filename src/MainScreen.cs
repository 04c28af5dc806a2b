/*
 * Runs one level of a tower-stacking game on a Farseer physics world: the player steers a cursor
 * with a gamepad, places a limited number of each piece type at the cursor's rotated position,
 * deletes pieces with a short-lived probe body, and asks for the tower's height to be measured
 * once it settles. Pieces live in an intrusive doubly linked list of DynamicObject that is
 * updated, drawn, measured and pruned each frame. LoadContent creates or clears the World that
 * Update steps, and NewGame sets up the landscape, tile and per-slot arrays that Update and Draw
 * read, so both must run first. Each Update handles an open pause popup exclusively; otherwise it
 * runs hints, physics, controls, objects, measurement and out-of-bounds removal in that order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;

namespace Tower
{
    public class MainScreen : Screen
    {
        /// <summary>
        /// Scales the shaped stick value into the desired cursor velocity, in physics units per
        /// Update call.
        /// </summary>
        public static float CURSOR_SPEED = 1.2f;
        public static float CURSOR_ROTATION_SPEED = 0.1f;
        /// <summary>
        /// DIFF_MULT is the share of the gap between desired and current cursor velocity closed
        /// each frame; DIFF_CUT is the gap length below which the velocity snaps straight to the
        /// desired one.
        /// </summary>
        public static float DIFF_MULT = 0.2f;
        public static float DIFF_CUT = 0.05f;
        /// <summary>
        /// Stick dead-zone thresholds for rotation and movement; see the shaping in UpdateControls.
        /// </summary>
        public static float ROT_REDUCE = 0.2f;
        public static float MOVE_REDUCE = 0.3f;
        /// <summary>
        /// Per-frame change allowed in rotation speed, in radians per frame per frame.
        /// </summary>
        public static float ROT_ACCEL = 0.003f;
        /// <summary>
        /// Seconds a measurement may run before an unsettled tower is reported as too wobbly.
        /// </summary>
        public static float MEASURE_TIME = 18f;
        public static int MODE_STARTUP = 0;
        public static int MODE_GAME = 1;
        public static int MODE_MEASURE = 2;
        /// <summary>
        /// World.Step calls per Update, which share the frame's time. After loading, the count
        /// starts at LOAD_SUBSTEPS and falls by at most SUBSTEP_CHANGE per frame: 30, 25, 20, 15,
        /// 10, 5, then 1.
        /// </summary>
        public static int NORMAL_SUBSTEPS = 1;
        public static int MEASURE_SUBSTEPS = 3;
        public static int LOAD_SUBSTEPS = 30;
        public static int SUBSTEP_CHANGE = 5;
        /// <summary>
        /// Clouds spawn between y = 0 and y = -HIGHEST_CLOUD; negative y is up on screen.
        /// </summary>
        public static int NUM_CLOUDS = 50;
        public static float HIGHEST_CLOUD = 200f;
        public static float CLOUD_MIN_SPEED = 2f;
        public static float CLOUD_MAX_SPEED = 4f;

        /// <summary>
        /// Public because DeletePressed and Update reach it through G.MainScreen.
        /// </summary>
        public World World;
        private HintPopup hintPop;
        /// <summary>
        /// GameTime captured when B is pressed, so MyOnCollision, which Farseer calls from inside
        /// World.Step without a GameTime, can still forward the delete press to the hint popup.
        /// </summary>
        private GameTime time; 
        private OverworldScreen overWorld;
        private OverworldTile tile;
        public DynamicObject DynamicObjectListHead { get { return dynamicObjectListHead; } }
        /// <summary>
        /// Head of the list of live objects; the newest object is at the head.
        /// </summary>
        private DynamicObject dynamicObjectListHead;
        /// <summary>
        /// Snapshot of every physics piece taken after a measurement settles, which LoadObjects
        /// rebuilds the tower from.
        /// </summary>
        private SavedObjectInfo[] savedObjects;
        private int numSavedObjects;
        /// <summary>
        /// Probe body created on a B press; Update removes it right after the next physics step, so
        /// it exists for one step only.
        /// </summary>
        protected Body deleteBody;
        private Texture2D hudImage;
        private Landscape land;
        private int currentColorSwitch;
        private Animation[] explosionTypes;

        public Animation[] ExplosionTypes { get { return explosionTypes; } }

        /// <summary>
        /// Entries stay null until StartClouds fills them; Update and Draw skip null entries.
        /// </summary>
        private Cloud[] clouds = new Cloud[NUM_CLOUDS];

        /// <summary>
        /// Cursor position in physics units; Draw centres the camera on it.
        /// </summary>
        private Vector2 cursorPosition;
        /// <summary>
        /// Cursor rotation in radians, kept within [-π, π] by UpdateControls.
        /// </summary>
        private float cursorRotation;
        /// <summary>
        /// Smoothed cursor velocity, applied once per UpdateControls call.
        /// </summary>
        private Vector2 moveSpeed;
        public float rotSpeed;

        /// <summary>
        /// Index of the selected placement slot, used for physicsTypeIdxs and numAvailiable; the
        /// triggers cycle it with wraparound.
        /// </summary>
        private int currentPlacement;

        /// <summary>
        /// While false, the world and clouds are not stepped. X toggles it, and measuring forces it
        /// true.
        /// </summary>
        private bool bPlay;

        /// <summary>
        /// Added to the highest piece centre to give the reported height.
        /// </summary>
        private float heightOffSet;

        private int mode;

        private int numPhysicsTypes;
        /// <summary>
        /// physicsTypeIdxs maps each slot to an index into G.GameSettings.Placements; numAvailiable
        /// holds how many pieces of that slot remain.
        /// </summary>
        private int[] physicsTypeIdxs;
        private int[] numAvailiable;

        public int[] PhysicsTypeIdxs { get { return physicsTypeIdxs; } }

        /// <summary>
        /// Seconds left to measure, or -1 when no measurement is running.
        /// </summary>
        private float measureTimer;
        private float bestHeight;
        private float thisHeight;
        private float targetHeight;
        /// <summary>
        /// Seconds the text in messageDisplay replaces the height readout; DrawHeight counts it
        /// down.
        /// </summary>
        private float messageDisplayTimer;
        private string messageDisplay;

        private int currentSubsteps;
        private bool bSaveValid;
        /// <summary>
        /// While non-null, Update handles only this popup and freezes physics, controls and
        /// objects.
        /// </summary>
        private PausePopup pausePop;

        /// <summary>
        /// Number of completed levels captured at NewGame; more hints unlock as it rises.
        /// </summary>
        private int startNumCompleted;

        /// <summary>
        /// Fade-from-black progress from 0 to 1, advanced by Draw.
        /// </summary>
        private float fadeIn;

        /// <summary>
        /// Set by the first victory of this level, so later record heights show HIGHEST! instead of
        /// reopening the victory popup.
        /// </summary>
        private bool bContinued;

        // constructor
        public MainScreen(Game game) : base(game)
        {
            // Reset does not touch World, so LoadContent later decides whether to create a world
            // or clear the existing one.
            Reset();
        }

        // reset variables, remove object lists
        public void Reset()
        {
            // Only the head reference is dropped and the objects are not passed to Removed, which
            // is why ReturnToMap calls RemoveAllObjects before calling Reset.
            dynamicObjectListHead = null;
            cursorPosition = new Vector2(0f, 0f);
            moveSpeed = new Vector2(0f, 0f);
            rotSpeed = 0f;

            cursorRotation = 0f;

            currentPlacement = 0;

            bPlay = true;

            mode = MODE_STARTUP;

            heightOffSet = 36f;

            numPhysicsTypes = 0;

            // -1 marks the measure timer and the message timer as inactive.
            measureTimer = -1f;
            bestHeight = 0f;
            thisHeight = 0f;
            messageDisplayTimer = -1f;
            targetHeight = 0f;

            bSaveValid = false;

            currentSubsteps = NORMAL_SUBSTEPS;

            pausePop = null;

            numSavedObjects = 0;

            for (int i = 0; i < NUM_CLOUDS; i++)
            {
                clouds[i] = null;
            }

            hintPop = null;
            startNumCompleted = 0;

            fadeIn = 0f;

            bContinued = false;
        }

        // load explosions
        public void LoadExplosions()
        {
            // Builds one Animation per explosion type. Each loads its settings from a folder path
            // built from its index, for example "Explosions/Type0/" for index 0.
            explosionTypes = new Animation[G.GameSettings.NUM_EXPLOSION_TYPES];

            for (int i = 0; i < G.GameSettings.NUM_EXPLOSION_TYPES; i++)
            {
                string location = "Explosions/Type" + i + "/";

                explosionTypes[i] = new Animation();
                explosionTypes[i].LoadAnimationSettings(location);
            }
        }

        public void UpdateHints()
        {
            // Counts the hints unlocked so far: 7 to start, 2 more after one completed level, 1
            // more after two, and 2 more after three. For example, startNumCompleted = 2 gives 7 +
            // 2 + 1 = 10. The count is capped at G.TOTAL_HINTS.
            int numHints = 7;
            if (startNumCompleted > 0)
            {
                numHints += 2;
            }
            if (startNumCompleted > 1)
            {
                numHints += 1;
            }
            if (startNumCompleted > 2)
            {
                numHints += 2;
            }
            if (numHints > G.TOTAL_HINTS)
            {
                numHints = G.TOTAL_HINTS;
            }

            // Shows nothing once every unlocked hint has been completed, so past this point
            // HintsCompleted is below numHints.
            if (G.Persist.HintsCompleted >= numHints)
            {
                return;
            }

            Hintinfo info = G.Hints[G.Persist.HintsCompleted];
            // A new hint opens only when no voice ducking is active. Update calls this every frame
            // while no hint is showing, so the next hint appears once the ducking ends. The voice
            // id is 10 plus the hint index.
            if (G.SoundManager.LowVolumeTime < 0f)
            {
                // request voice
                G.SoundManager.RequestVoice(10 + G.Persist.HintsCompleted);
                G.SoundManager.ReduceVolFor(info.VoiceTime);
                hintPop = new HintPopup(Images.HintBackground, info.Type);
                hintPop.AddText(info.Text, 0);
                hintPop.PressTimer = info.PressTimer;
            }
        }

        /// <summary>
        /// Scatters NUM_CLOUDS clouds: x spans the landscape widened by CLOUD_OFFSET on each side,
        /// y runs from 0 to -HIGHEST_CLOUD, speed runs from 2 to 4 and alpha from 0.7 to 1.0. For
        /// example, MinX = 0, MaxX = 100 and an offset of 10 give x in [-10, 110].
        /// </summary>
        public void StartClouds()
        {
            for (int i = 0; i < NUM_CLOUDS; i++)
            {
                // offscreen spawn
                float startX = land.MinX - Defines.CLOUD_OFFSET + (float)G.TheGame.GeneralRandom.NextDouble() * (Defines.CLOUD_OFFSET * 2f + (land.MaxX - land.MinX));
                float startY = (float)G.TheGame.GeneralRandom.NextDouble() * -HIGHEST_CLOUD;
                float speed = CLOUD_MIN_SPEED + (float)G.TheGame.GeneralRandom.NextDouble() * (CLOUD_MAX_SPEED - CLOUD_MIN_SPEED);
                float alpha = 0.7f + (float)G.TheGame.GeneralRandom.NextDouble() * 0.3f;

                clouds[i] = new Cloud(Images.Clouds[0], new Vector2(startX, startY), speed, alpha, land.MinX, land.MaxX, HIGHEST_CLOUD);
            }
        }

        public void LoadContent()
        {
            // Create a new world
            if (World == null)
            {
                World = new World(new Vector2(0, G.GameSettings.PHYSICS_GRAVITY));
            }
            else
            {
                World.Clear();
            }

            hudImage = G.TheGame.Content.Load<Texture2D>("HUD/MainHud");

            LoadExplosions();
        }

        /// <summary>
        /// Pushes obj onto the front of the list in constant time. obj must not already be linked,
        /// because its Next and Previous are overwritten.
        /// </summary>
        public void AddDynamicObject(DynamicObject obj)
        {
            obj.Next = dynamicObjectListHead;
            obj.Previous = null;
            dynamicObjectListHead = obj;
            if (obj.Next != null)
            {
                obj.Next.Previous = obj;
            }
        }

        /// <summary>
        /// Collision handler on the delete probe's fixture. A fixture whose UserData holds a
        /// BodyType value is skipped; any other non-null UserData is cast to DynamicObject, with f1
        /// checked before f2. Only one object is removed per contact. Returning false makes Farseer
        /// disable the contact, so the probe never pushes anything.
        /// </summary>
        public bool MyOnCollision(Fixture f1, Fixture f2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            DynamicObject dyn = null;

            if (f1.UserData != null && f1.UserData.GetType() != typeof(BodyType))
            {
                dyn = (DynamicObject)f1.UserData;
            } 
            else if (f2.UserData != null && f2.UserData.GetType() != typeof(BodyType))
            {
                dyn = (DynamicObject)f2.UserData;
            }
            if (dyn != null)
            {
                RemoveDynamicObject(dyn);
                if (hintPop != null)
                {
                    hintPop.PassButtonPress(Button.ButtonType_Delete, time);
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Builds a circle of radius 0.5 and density 1 at the cursor, wired to MyOnCollision.
        /// Update removes it after the next step.
        /// </summary>
        public void DeletePressed()
        {
            deleteBody = BodyFactory.CreateBody(G.MainScreen.World);
            Fixture newFixture = FixtureFactory.AttachCircle(0.5f, 1f, deleteBody);
            newFixture.OnCollision += MyOnCollision;
            deleteBody.CollisionCategories = Category.Cat1;
            deleteBody.CollidesWith = Category.All;
            deleteBody.Friction = 1f;
            deleteBody.Position = cursorPosition;
            // When physics is paused, Update does not step the world, so a near-zero step here
            // lets the probe's contacts, and the deletions they cause, happen before the probe is
            // removed.
            if (!bPlay)
            {
                World.Step(0.000001f);
            }
        }

        public void LoadObjects()
        {
            // RemoveAllObjects restores every slot's count from the tile, and each rebuilt piece
            // then takes one back, keeping the counts consistent.
            RemoveAllObjects();
            measureTimer = -1f;
            messageDisplayTimer = -1f;
            for (int i = 0; i < numSavedObjects; i++)
            {
                int placement = savedObjects[i].PLACEMENT;
                // If a slot runs out, loading stops early and keeps the pieces rebuilt so far.
                if (numAvailiable[placement] < 1)
                {
                    // something broke in our save code?
                    return;
                }
                numAvailiable[placement]--;
                PhysicsInfo info = (PhysicsInfo)G.GameSettings.Placements[physicsTypeIdxs[placement]];
                Vector2 loc = savedObjects[i].POSITION;
                Physics phys = new Physics();
                phys.Setup(info, loc);
                phys.PhysicsBody.Rotation = savedObjects[i].ROTATION;
                phys.PlaceIdx = placement;
                this.AddDynamicObject(phys);
            }
            // Saved pieces can start overlapping or slightly apart, so the first frames after
            // loading step with finer substeps that fall back to NORMAL_SUBSTEPS.
            currentSubsteps = LOAD_SUBSTEPS;
        }

        /// <summary>
        /// Makes two passes, first counting the physics pieces and then copying their position,
        /// rotation and slot in list order, newest first. With no pieces, the earlier snapshot is
        /// kept unchanged.
        /// </summary>
        public void SaveObjects()
        {
            int num = 0;
            DynamicObject obj = dynamicObjectListHead;
            while (obj != null)
            {
                if (obj.Type == DynamicObject.TYPE_PHYSICS)
                {
                    num++;
                }
                obj = obj.Next;
            }
            if (num == 0)
            {
                return;
            }
            numSavedObjects = num;
            savedObjects = new SavedObjectInfo[numSavedObjects];
            int i = 0;
            obj = dynamicObjectListHead;
            while (obj != null)
            {
                if (obj.Type == DynamicObject.TYPE_PHYSICS)
                {
                    Physics phys = (Physics)obj;
                    savedObjects[i] = new SavedObjectInfo();
                    savedObjects[i].POSITION = phys.PhysicsBody.Position;
                    savedObjects[i].ROTATION = phys.PhysicsBody.Rotation;
                    savedObjects[i].PLACEMENT = phys.PlaceIdx;
                    i++;
                }
                obj = obj.Next;
            }
            bSaveValid = true;
        }

        public void PlaceObject()
        {
            // Does nothing when the selected slot has no pieces left; DrawCursor tints the ghost
            // red in that case.
            if (numAvailiable[currentPlacement] < 1)
            {
                return;
            }
            numAvailiable[currentPlacement]--;
            PhysicsInfo info = (PhysicsInfo)G.GameSettings.Placements[physicsTypeIdxs[currentPlacement]];
            // Uses the same rotated offset as the ghost drawn by DrawCursor, so the piece appears
            // where the ghost was shown.
            Vector2 loc = GetPhysicsPosition(info.TEXTURE);
            Physics phys = new Physics();
            phys.Setup(info, loc);
            phys.PhysicsBody.Rotation = cursorRotation;
            phys.PlaceIdx = currentPlacement;
            this.AddDynamicObject(phys);
        }

        /// <summary>
        /// Returns one piece of slot idx to the pool, the opposite of the decrement in PlaceObject.
        /// </summary>
        public void PlacementRemoved(int idx)
        {
            numAvailiable[idx]++;
        }

        /// <summary>
        /// Unlinks obj from the head, middle or tail of the list, then clears its links before
        /// calling Removed. Because Next is nulled, any loop that may remove the current object
        /// reads Next first.
        /// </summary>
        public void RemoveDynamicObject(DynamicObject obj)
        {
            if (dynamicObjectListHead == obj)
            {
                dynamicObjectListHead = obj.Next;
            }
            if (obj.Next != null)
            {
                obj.Next.Previous = obj.Previous;
            }
            if (obj.Previous != null)
            {
                obj.Previous.Next = obj.Next;
            }
            obj.Previous = null;
            obj.Next = null;

            obj.Removed();
        }

        public void NewGame(OverworldScreen over, OverworldTile ti)
        {
            // The completed-level count is captured once here and decides how many hints
            // UpdateHints unlocks during this level.
            startNumCompleted = G.Persist.SinglePlayerLevelsCompleted;
            tile = ti;
            LevelSetupInfo linfo = tile.Info;
            overWorld = over;
            // get landscape
            land = new Landscape();
            land.LoadLandscape(linfo.GroundIdx);
            land.AddAllScreensToWorld();
            // The cursor starts at the landscape's horizontal centre with y = 0.
            cursorPosition = new Vector2(land.CentreX, 0f);
            mode = MODE_GAME;
            numPhysicsTypes = linfo.NumObjectTypes;
            physicsTypeIdxs = new int[numPhysicsTypes];
            // Counts are copied from the level info, which RemoveAllObjects reads again later to
            // restore them.
            numAvailiable = new int[numPhysicsTypes];
            for (int i = 0; i < numPhysicsTypes; i++)
            {
                physicsTypeIdxs[i] = linfo.ObjectTypes[i];
                numAvailiable[i] = linfo.ObjectAmounts[i];
            }
            StartClouds();
            G.SoundManager.PlayNextBackground(Defines.MUSIC_VOL);
        }

        public void Pause()
        {
        }

        public void UnPause()
        {
        }

        public void UpdateDynamicObjects(GameTime time)
        {
            DynamicObject obj = dynamicObjectListHead;
            DynamicObject next;
            // update objects
            while (obj != null)
            {
                // Next is read before Update because an object may remove itself during its
                // update.
                next = obj.Next;
                obj.Update(time);
                obj = next;
            }
        }

        /// <summary>
        /// A physics piece whose centre passes MaxX or MinX, or falls below MaxYBoom (larger y is
        /// lower), explodes and is removed. Objects of any other type are never removed here.
        /// </summary>
        public void CheckOutOfBoundsObjects()
        {
            DynamicObject obj = dynamicObjectListHead;
            DynamicObject next;
            while (obj != null)
            {
                next = obj.Next;
                bool removed = false;
                if (obj.Type == DynamicObject.TYPE_PHYSICS)
                {
                    Physics phys = (Physics)obj;
                    Vector2 midPoint = phys.GetCentrePosition();
                    if (midPoint.X > land.MaxX)
                    {
                        removed = true;
                    }
                    if (midPoint.X < land.MinX)
                    {
                        removed = true;
                    }
                    if (midPoint.Y > land.MaxYBoom)
                    {
                        removed = true;
                    }
                    if (removed)
                    {
                        phys.AddExplosion();
                    }
                }
                if (removed)
                {
                    RemoveDynamicObject(obj);
                }
                obj = next;
            }
        }

        public void RemoveAllObjects()
        {
            DynamicObject obj = dynamicObjectListHead;
            DynamicObject next;
            while (obj != null)
            {
                next = obj.Next;
                this.RemoveDynamicObject(obj);
                obj = next;
            }
            // Restores every slot's count from tile.Info, so NewGame must have set tile and the
            // slot arrays first.
            for (int i = 0; i < numPhysicsTypes; i++)
            {
                numAvailiable[i] = tile.Info.ObjectAmounts[i];
            }
        }

        public void UpdateMeasure(float elapsed)
        {
            // Measuring keeps physics running even if the player had paused it, because pieces can
            // only settle while the world steps.
            bPlay = true;

            DynamicObject obj = dynamicObjectListHead;
            bool allSleeping = true;
            // Height grows upward, so each piece's height is -centre.Y and the largest one is
            // kept. For example, a top centre at y = -4 gives 4 + 36 = 40. With no pieces, -10000
            // + 36 is clamped to 0.
            float highestY = -10000f;
            while (obj != null)
            {
                if (obj.Type == DynamicObject.TYPE_PHYSICS)
                {
                    Physics phys = (Physics)obj;
                    if (phys.PhysicsBody.Awake == true)
                    {
                        allSleeping = false;
                    }
                    Vector2 midPoint = phys.GetCentrePosition();
                    if (highestY < -midPoint.Y)
                    {
                        highestY = -midPoint.Y;
                    }
                }
                obj = obj.Next;
            }
            highestY += heightOffSet;
            if (highestY < 0f)
            {
                highestY = 0f;
            };
            // The tower counts as settled when no physics piece is awake; with no pieces at all,
            // that holds at once.
            if (allSleeping)
            {
                mode = MODE_GAME;
                measureTimer = -1f;
                thisHeight = highestY;
                this.SaveObjects();
                if (highestY > bestHeight)
                {
                    bestHeight = highestY;
                    // Only a new best height is passed to the overworld. If ScoreSet reports
                    // success, the first time opens the victory popup and stops here, and later
                    // successes just flash HIGHEST!.
                    if (overWorld.ScoreSet(bestHeight, dynamicObjectListHead))
                    {
                        // winner!
                        if (!bContinued)
                        {
                            pausePop = new PausePopup(Images.VictoryBackground, true, bContinued);
                            messageDisplay = "VICTORY!";
                            messageDisplayTimer = 10f;
                            bContinued = true;
                            G.SoundManager.PlayVictoryBackground(Defines.MUSIC_VOL);
                            return;
                        }
                        else
                        {
                            messageDisplay = "HIGHEST!";
                            messageDisplayTimer = 5f;
                        }
                    }
                }
            }
            else
            {
                // While pieces are still moving, the timer runs down and substeps stay at
                // MEASURE_SUBSTEPS. When it runs out, measuring ends with TOO WOBBLY! and no
                // height is recorded.
                measureTimer -= elapsed;
                if (measureTimer < 0f)
                {
                    mode = MODE_GAME;
                    messageDisplay = "TOO WOBBLY!";
                    messageDisplayTimer = 4f;
                }
                else
                {
                    currentSubsteps = MEASURE_SUBSTEPS;
                }
            }
        }

        public void UpdatePausePopup(GameTime gameTime)
        {
            // With the pad disconnected, the popup is neither updated nor fed input, so it stays
            // open.
            if (!XInputHelper.GamePads[G.ControllerIdx].IsConnected())
            {
                return;
            }

            if (pausePop == null)
            {
                return;
            }

            bool done = false;
            pausePop.Update(gameTime);
            // The left stick is passed with false and the right stick with true.
            pausePop.PassThumbStick(XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftX,
                   XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY, false, gameTime);
            pausePop.PassThumbStick(XInputHelper.GamePads[G.ControllerIdx].ThumbStickRightX,
                   XInputHelper.GamePads[G.ControllerIdx].ThumbStickRightY, true, gameTime);

            // A, Start and B may close the popup by returning true; the result of X is not used.
            if (XInputHelper.GamePads[G.ControllerIdx].APressed)
            {
                done |= pausePop.PassButtonPress(Button.ButtonType_A, gameTime);
            }
            if (XInputHelper.GamePads[G.ControllerIdx].XPressed)
            {
                pausePop.PassButtonPress(Button.ButtonType_X, gameTime);
                currentColorSwitch = 2;
            }
            if (XInputHelper.GamePads[G.ControllerIdx].StartPressed)
            {
                done |= pausePop.PassButtonPress(Button.ButtonType_Start, gameTime);
            }
            if (XInputHelper.GamePads[G.ControllerIdx].BPressed)
            {
                done |= pausePop.PassButtonPress(Button.ButtonType_B, gameTime);
            }
            
            if (done)
            {
                pausePop = null;
            }
        }

        public void HintDone()
        {
            G.Persist.HintsCompleted++;
            G.Persist.Save();
            hintPop = null;
        }

        /// <summary>
        /// Does nothing while the pad is disconnected. The buttons act according to mode, while
        /// triggers, movement and rotation work in both game and measure mode.
        /// </summary>
        public void UpdateControls(GameTime gameTime)
        {
            if (XInputHelper.GamePads[G.ControllerIdx].IsConnected())
            {
                if (mode == MODE_GAME)
                {
                    // update buttons
                    if (XInputHelper.GamePads[G.ControllerIdx].APressed)
                    {
                        if (hintPop != null)
                        {
                            hintPop.PassButtonPress(Button.ButtonType_A, gameTime);
                        }
                        PlaceObject();
                    }
                    if (XInputHelper.GamePads[G.ControllerIdx].XPressed)
                    {
                        bPlay = !bPlay;
                        if (hintPop != null)
                        {
                            hintPop.PassButtonPress(Button.ButtonType_X, gameTime);
                        }
                    }
                    if (XInputHelper.GamePads[G.ControllerIdx].YPressed)
                    {
                        // Starts measuring with MEASURE_TIME seconds; Update then calls
                        // UpdateMeasure every frame.
                        mode = MODE_MEASURE;
                        measureTimer = MEASURE_TIME;
                        if (hintPop != null)
                        {
                            hintPop.PassButtonPress(Button.ButtonType_Y, gameTime);
                        }
                    }
                    if (XInputHelper.GamePads[G.ControllerIdx].BPressed)
                    {
                        // Stores the frame's GameTime for MyOnCollision before the probe is
                        // created.
                        time = gameTime;
                        DeletePressed();
                        if (hintPop != null)
                        {
                            hintPop.PassButtonPress(Button.ButtonType_B, gameTime);
                        }
                    }
                    if (XInputHelper.GamePads[G.ControllerIdx].StartPressed)
                    {
                        pausePop = new PausePopup(Images.PauseBackground, false, bContinued);
                        if (hintPop != null)
                        {
                            hintPop.PassButtonPress(Button.ButtonType_Start, gameTime);
                        }
                    }
                }
                else if (mode == MODE_MEASURE)
                {
                    // B or Start cancels a measurement without recording a height; Start also
                    // opens the pause popup.
                    if (XInputHelper.GamePads[G.ControllerIdx].BPressed)
                    {
                        mode = MODE_GAME;
                        messageDisplay = "CANCELLED";
                        messageDisplayTimer = 4f;
                    }
                    if (XInputHelper.GamePads[G.ControllerIdx].StartPressed)
                    {
                        pausePop = new PausePopup(Images.PauseBackground, false, bContinued);
                        mode = MODE_GAME;
                        messageDisplay = "CANCELLED";
                        messageDisplayTimer = 4f;
                    }
                }
                if (XInputHelper.GamePads[G.ControllerIdx].RightTriggerPressed)
                {
                    if (hintPop != null)
                    {
                        hintPop.PassButtonPress(Button.ButtonType_Triggers, gameTime);
                    }
                    // Cycles through the slots with wraparound: with 3 slots, right from 2 gives 0
                    // and left from 0 gives 2.
                    currentPlacement++;
                    if (currentPlacement >= numPhysicsTypes)
                    {
                        currentPlacement = 0;
                    }
                }
                if (XInputHelper.GamePads[G.ControllerIdx].LeftTriggerPressed)
                {
                    if (hintPop != null)
                    {
                        hintPop.PassButtonPress(Button.ButtonType_Triggers, gameTime);
                    }
                    currentPlacement--;
                    if (currentPlacement < 0)
                    {
                        currentPlacement = numPhysicsTypes - 1;
                    }
                }
                
                // movement    
                
                float xmove = XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftX;
                // Shapes the stick: inside ±MOVE_REDUCE the value is scaled by 0.2, and beyond it
                // the value is pulled toward zero by 0.8 × MOVE_REDUCE. Both give 0.06 at the
                // threshold 0.3, so the curve has no jump; a full deflection of 1.0 gives 0.76.
                if (xmove > MOVE_REDUCE)
                {
                    xmove -= MOVE_REDUCE * 0.8f;
                }
                else if (xmove < -MOVE_REDUCE)
                {
                    xmove += MOVE_REDUCE * 0.8f;
                }
                else
                {
                    xmove *= 0.2f;
                }

                float ymove = XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY;
                if (ymove > MOVE_REDUCE)
                {
                    ymove -= MOVE_REDUCE * 0.8f;
                }
                else if (ymove < -MOVE_REDUCE)
                {
                    ymove += MOVE_REDUCE * 0.8f;
                }
                else
                {
                    ymove *= 0.2f;
                }

                float moveXSpeed = CURSOR_SPEED * xmove;
                float moveYSpeed = -CURSOR_SPEED * ymove; // -y as + will be down

                Vector2 desiredSpeed = new Vector2(moveXSpeed, moveYSpeed);
                Vector2 diffSpeed = desiredSpeed - moveSpeed;
                // Closes 20% of the velocity gap per frame and snaps once the gap is within
                // DIFF_CUT. For example, a desired 0.912 from rest gives about 0.18, then 0.33,
                // and so on.
                if (diffSpeed.Length() > DIFF_CUT)
                {
                    diffSpeed *= DIFF_MULT;
                    moveSpeed += diffSpeed;
                }
                else
                {
                    moveSpeed = desiredSpeed;
                }

                cursorPosition += moveSpeed;

                // x stays 0.5 inside both landscape edges, and y is limited only from below; there
                // is no upper limit.
                if (cursorPosition.X > land.MaxX - 0.5f)
                {
                    cursorPosition.X = land.MaxX - 0.5f;
                }
                if (cursorPosition.X < land.MinX + 0.5f)
                {
                    cursorPosition.X = land.MinX + 0.5f;
                }
                if (cursorPosition.Y > land.MaxY - 0.5f)
                {
                    cursorPosition.Y = land.MaxY - 0.5f;
                }

                // rotation
                float rotmove = XInputHelper.GamePads[G.ControllerIdx].ThumbStickRightX;
                // Uses the same shaping as movement with threshold ROT_REDUCE, which is continuous
                // at 0.04.
                if (rotmove > ROT_REDUCE)
                {
                    rotmove -= ROT_REDUCE * 0.8f;
                }
                else if (rotmove < -ROT_REDUCE)
                {
                    rotmove += ROT_REDUCE * 0.8f;
                }
                else
                {
                    rotmove *= 0.2f;
                }

                float rotSpeedDesired = CURSOR_ROTATION_SPEED * rotmove;
                float speedDiff = rotSpeedDesired - rotSpeed;
                float useAccel = ROT_ACCEL;
                // When the stick is near centre, the acceleration triples to 0.009 so the spin
                // stops sooner. Within one acceleration step of the target, the speed snaps to it.
                if (Math.Abs(rotSpeedDesired) < 0.01)
                {
                    useAccel += 2f * ROT_ACCEL;
                }
                if (speedDiff > useAccel)
                {
                    rotSpeed += useAccel;
                }
                else if (speedDiff < -useAccel)
                {
                    rotSpeed -= useAccel;
                }
                else
                {
                    rotSpeed = rotSpeedDesired;
                }
                cursorRotation += rotSpeed;
                // Wraps the angle back into [-π, π] by one full turn.
                if (cursorRotation < -MathHelper.Pi)
                {
                    cursorRotation += MathHelper.TwoPi;
                }
                if (cursorRotation > MathHelper.Pi)
                {
                    cursorRotation -= MathHelper.TwoPi;
                }
            }
        }

        public void UpdateHintPopup(GameTime gameTime)
        {
            if (!XInputHelper.GamePads[G.ControllerIdx].IsConnected())
            {
                return;
            }

            if (hintPop == null)
            {
                return;
            }
            hintPop.Update(gameTime);
            hintPop.PassThumbStick(XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftX,
                   XInputHelper.GamePads[G.ControllerIdx].ThumbStickLeftY, false, gameTime);
            // hintPop is checked again after each popup call, in case that call finished the hint
            // through HintDone, which sets it to null.
            if (hintPop == null)
            {
                return;
            }
            hintPop.PassThumbStick(XInputHelper.GamePads[G.ControllerIdx].ThumbStickRightX,
                   XInputHelper.GamePads[G.ControllerIdx].ThumbStickRightY, true, gameTime);
            if (hintPop == null)
            {
                return;
            }

            // An info hint finishes by itself once its voice ducking ends; other types wait
            // for their popup to finish them.
            if (G.SoundManager.LowVolumeTime < 0f)
            {
                // did we finish this one?
                Hintinfo info = G.Hints[G.Persist.HintsCompleted];
                if (info.Type == Hintinfo.TYPE_INFO)
                {
                    // we have a new one 
                    HintDone();
                }
            }
        }

        public override bool Update(GameTime gameTime, Game game)
        {
            // Skips the frame when G.CheckOkToRun fails. Every path returns false.
            if (!G.CheckOkToRun())
            {
                return false;
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // An open pause popup freezes everything else this frame, including physics and the
            // fade state set in Update.
            if (pausePop != null)
            {
                UpdatePausePopup(gameTime);
                return false;
            }

            if (hintPop != null)
            {
                UpdateHintPopup(gameTime);
            }
            else
            {
                UpdateHints();
            }

            // update physics

            if (bPlay)
            {
                // The frame time is capped at 1/30 s and then split across the substeps. For
                // example, a 1/60 s frame with 3 substeps gives three steps of 1/180 s each.
                float elapsedTime = Math.Min(elapsed, (1.0f / 30.0f));
                int numSteps = currentSubsteps;
                float newTime = elapsedTime / numSteps;
                for (int i = 0; i < numSteps; i++)
                {
                    World.Step(newTime);
                }

                // Moves the substep count back toward NORMAL_SUBSTEPS by at most SUBSTEP_CHANGE
                // per frame; UpdateMeasure raises it again while measuring.
                if (currentSubsteps != NORMAL_SUBSTEPS)
                {
                    int change = currentSubsteps - NORMAL_SUBSTEPS;
                    if (change > SUBSTEP_CHANGE)
                    {
                        change = SUBSTEP_CHANGE;
                    }
                    currentSubsteps -= change;
                }

                // update clouds
                for(int i = 0; i < NUM_CLOUDS; i++)
                {
                    if (clouds[i] != null)
                    {
                        clouds[i].Update(elapsed);
                    }
                }
            }

            // The probe is removed only after this frame's step, so a probe created in the
            // previous frame's UpdateControls takes part in exactly one step.
            if (deleteBody != null)
            {
                G.MainScreen.World.RemoveBody(deleteBody);
                deleteBody = null;
            }
            UpdateControls(gameTime);

            this.UpdateDynamicObjects(gameTime);

            if (mode == MODE_MEASURE)
            {
                // These solver iteration counts apply from the next step on. Higher counts while
                // measuring give a more accurate solution for stacked contacts while the tower
                // settles.
                Settings.VelocityIterations = 20;
                Settings.PositionIterations = 13;
                UpdateMeasure(elapsed);
            }
            else
            {
                Settings.VelocityIterations = 10;
                Settings.PositionIterations = 5;
            }

            CheckOutOfBoundsObjects();
            return false;
        }

        /// <summary>
        /// Shades the parts of the 1280×720 screen that lie beyond the landscape edges. The camera
        /// is centred on the cursor, so an edge sits 640 px plus its scaled distance from the
        /// cursor.
        /// </summary>
        public void DrawGreyedOut(SpriteBatch batch, Vector2 drawOffset)
        {
            // draw sides white out
            float drawRightSide = cursorPosition.X - land.MaxX;
            drawRightSide *= G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS;
            // For example, with the cursor 100 px left of MaxX, drawRightSide is -100, giving a
            // shaded rectangle from x = 740 with width 540. A value over 640 is clamped so the
            // whole screen is shaded.
            if (drawRightSide > -1280f/2)
            {
                if (drawRightSide > 1280f/2)
                {
                    drawRightSide = 1280f/2;
                }
                Rectangle rect = new Rectangle((int)(-drawRightSide + 640f), 0, (int)(640f + drawRightSide), 720);
                batch.Draw(Images.BlankWhite, rect, new Color(0, 0, 40, 130));
            }

            float drawLeftSide = cursorPosition.X - land.MinX;
            drawLeftSide *= G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS;
            if (drawLeftSide < 1280f/2)
            {
                if (drawLeftSide < -1280f/2)
                {
                    drawLeftSide = 1280f/2;
                }
                // For example, with the cursor 100 px right of MinX, the shaded strip runs from x
                // = 0 with width 540.
                Rectangle rect = new Rectangle(0, 0, (int)(640f - drawLeftSide), 720);
                batch.Draw(Images.BlankWhite, rect, new Color(0, 0, 40, 130));
            }
        }

        public void DrawDynamicObjects(SpriteBatch batch, Vector2 drawOffset)
        {
            DynamicObject obj = dynamicObjectListHead;
            DynamicObject next;
            // draw objects
            while (obj != null)
            {
                // Next is read first so the loop does not depend on the object's links after Draw.
                next = obj.Next;
                obj.Draw(batch, drawOffset);
                obj = next;
            }
        }

        /// <summary>
        /// Moves from the cursor by half the texture's size, converted to physics units and rotated
        /// by the cursor angle. For example, at rotation 0 a 64×32 texture gives an offset of (32,
        /// 16) times SCALE_GRAPHICS_TO_PHYSICS.
        /// </summary>
        public Vector2 GetPhysicsPosition(Texture2D texture)
        {
            // remember is half the size as it is centre, and convert to metres
            Vector2 adjust = new Vector2((texture.Width * 0.5f) * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS, (texture.Height * 0.5f) * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);
            Matrix rotMat;
            Matrix.CreateRotationZ(cursorRotation, out rotMat);
            adjust = Vector2.Transform(adjust, rotMat);

            return cursorPosition - adjust;
        }

        public Vector2 GetPhysicsScreenPosition(Texture2D texture)
        {
            // remember is half the size as it is centre, and convert to metres
            Vector2 adjust = new Vector2((texture.Width * 0.5f) * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS, (texture.Height * 0.5f) * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);
            Matrix rotMat;
            Matrix.CreateRotationZ(cursorRotation, out rotMat);
            adjust = Vector2.Transform(adjust, rotMat);

            // Uses the same rotated offset but from the fixed point (64, 36) instead of the
            // cursor. DrawCursor scales the result to pixels, so the ghost is drawn at a fixed
            // screen spot while the camera follows the cursor.
            return new Vector2(64f, 36f) - adjust;
        }

        public void ReturnToMap()
        {
            // Runs in this order because RemoveAllObjects needs tile and numPhysicsTypes, which
            // Reset then clears.
            land.RemoveAllScreensFromWorld();
            this.RemoveAllObjects();
            Reset();
            G.TheGame.ReturntoMap(overWorld);
        }

        public void DrawCursor(SpriteBatch batch, Vector2 drawOffset)
        {
            // draw ghost
            PhysicsInfo info = (PhysicsInfo)G.GameSettings.Placements[physicsTypeIdxs[currentPlacement]];
            // world position

            Vector2 drawScreenPos = GetPhysicsScreenPosition(info.TEXTURE);
            drawScreenPos *= G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS;

            Color ghostTintIn = new Color(255, 255, 255, 100);
            if (numAvailiable[currentPlacement] < 1)
            {
                ghostTintIn = new Color(255, 150, 150, 100);
            }

            // Draws the ghost at alpha 100 with a (0, 0) origin, so it rotates about the same
            // corner GetPhysicsScreenPosition offsets to.
            batch.Draw(info.TEXTURE, drawScreenPos, null, ghostTintIn, cursorRotation, new Vector2(0f, 0f), 1f, SpriteEffects.None, 0f);
            Vector2 TEXTORIGIN = new Vector2(0f, 0f);
            int textY = info.TEXTURE.Height;
            if (info.TEXTURE.Width > textY)
            {
                textY = info.TEXTURE.Width;
            }
            // Places the remaining count below the ghost by half the texture's larger side, so it
            // clears the piece at any rotation. Two-digit counts move 10 px left, and zero is
            // drawn red.
            Vector2 textorigin = new Vector2(625f, 370f + (0.5f * textY));
            string countText = "" + numAvailiable[currentPlacement];
            Color tintIn = new Color(210, 210, 210, 255);
            if (numAvailiable[currentPlacement] < 1)
            {
                tintIn = new Color(255, 0, 0, 170);
            }
            if (numAvailiable[currentPlacement] > 9)
            {
                textorigin.X -= 10f;
            }
            batch.DrawString(Images.FontMenu, countText, textorigin, tintIn, 0f, TEXTORIGIN, 1f, SpriteEffects.None, 0.5f);
        }

        public void DrawHeight(float elapsed)
        {
            Vector2 ORIGIN = new Vector2(0f, 0f);
            Vector2 textorigin = new Vector2(165f, 120f);

            // Shows the last measured height. MEASURING! replaces it while measuring, and any
            // timed message replaces both.
            string showString = "      " + G.MakeTargetString(thisHeight);

            if (mode == MODE_MEASURE)
            {
                 showString = "MEASURING!";
            }
            if (messageDisplayTimer > 0f)
            {
                // The message timer counts down here in Draw, so messages last only while frames
                // are drawn.
                messageDisplayTimer -= elapsed;
                showString = messageDisplay;
            }
            batch.DrawString(Images.FontMenu, showString, textorigin, Color.Black, 0f, ORIGIN, 1f, SpriteEffects.None, 0.5f);
        }

        public void DrawHud(float elapsed)
        {
            // Draws the HUD image over the full 1280×720 screen, then the current height, then the
            // tile's target height.
            Rectangle hudRect = new Rectangle(0, 0, 1280, 720);
            batch.Draw(hudImage, hudRect, Color.White);

            DrawHeight(elapsed);

            // target string
            float targetScore = G.TheGame.GetCurrentTargetHeight(tile.TileIDscore);

            Vector2 ORIGIN = new Vector2(0f, 0f);
            Vector2 textorigin = new Vector2(1045f, 100f);

            string showString = G.MakeTargetString(targetScore);
            batch.DrawString(Images.FontMenu, showString, textorigin, Color.Black, 0f, ORIGIN, 1f, SpriteEffects.None, 0.5f);
        }

        public override void Draw(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Deferred sorting draws in call order, so the sequence below runs from back to front.
            // NonPremultiplied blends colors such as (0, 0, 40, 130) with straight alpha.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // draw background, world, objects

            // drawOffset is the middle of the screen (would be 0,0 for a dead center camera)
            Rectangle wholeScreen = new Rectangle(0, 0, 1280, 720);

            // (640,360) = from origin

            Vector2 cameraWorldCoord = cursorPosition * G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS;
            // Subtracting half the screen size places the cursor's world point at the screen
            // centre (640, 360).
            Vector2 drawOffset = new Vector2((cameraWorldCoord.X - 640), (cameraWorldCoord.Y - 360));

            for (int i = 0; i < NUM_CLOUDS; i++)
            {
                if (clouds[i] != null)
                {
                    clouds[i].Render(batch, drawOffset);
                }
            }

            land.Draw(batch, drawOffset);

            DrawDynamicObjects(batch, drawOffset);

            DrawCursor(batch, drawOffset);

            DrawGreyedOut(batch, drawOffset);

            DrawHud(elapsed);

            if (hintPop != null)
            {
                hintPop.Render(batch, gameTime);
            }

            if (pausePop != null)
            {
                pausePop.Render(batch, gameTime);
            }

            if (fadeIn < 1f)
            {
                // The black overlay's alpha falls from 255 as fadeIn rises by 0.03 per frame. It
                // is drawn for 34 frames, the last at fadeIn 0.99 with alpha 2.
                byte Alpha = (byte)(255f * (1f - fadeIn));
                batch.Draw(Images.BlankBlack, wholeScreen, new Color(255, 255, 255, (int)Alpha));
                fadeIn += 0.03f;
            }

            batch.End();
        }
    }
}
