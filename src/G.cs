/*
 * The game's central hub: an XNA Game subclass that holds, in static fields, the screens, score
 * table, online sync manager, storage device, sound and settings. The constructor sets up graphics
 * and content, Initialize builds the screens and picks the first one, and LoadContent loads
 * settings and screen assets. Each Update polls a pending storage-device selection, counts down a
 * deferred score save, then hands the frame to the current screen; Draw clears and draws that
 * screen. The remaining static and instance helpers look up tile owners in the score table, queue
 * short news messages, pack a tower's top pieces into integers, and read or write values one per
 * text line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Controllers;

using System.IO;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Threading;
using Microsoft.Xna.Framework.Input.Touch;

namespace Tower
{
    public class G : Defines
    {
        public static PersistentInfo Persist { get { return persist; } }

        public const int MESSAGE_QUEUE_LENGTH = 5;
        /// <summary>
        /// Count of messages waiting in the fixed-size queue, from 0 to MESSAGE_QUEUE_LENGTH;
        /// PushMessage raises it and PopMessage lowers it.
        /// </summary>
        public static int MessageQueueLength { get { return messageQueueLength; } }

        public static GraphicsDevice Device { get { return graphics.GraphicsDevice; } }
        public static SoundManager SoundManager { get { return soundManager; } }

        public static NameCreator NameCreator { get { return nameCreator; } }

        public static GameSettings GameSettings { get { return gameSettings; } }

        public static ContentManager ContentManager { get { return contentManager; } }
        public static TopScoreListContainer Scores { get { return scores; } }
        public static OnlineDataSyncManager SyncManager { get { return syncManager; } }
        public static Camera Camera { get { return camera; } }

        /// <summary>
        /// Stays null until the selector started by SelectDevice completes in Update, and is reset
        /// to null by CheckOkToRun when saving becomes impossible.
        /// </summary>
        public static StorageDevice StorageDevice { get { return storageDevice; } set { storageDevice = value; } }
        private static StorageDevice storageDevice = null;

        public static PlayerIndex ControllerIdx
        {
            get { return controllerIdx; }
            // Setting the index also marks it as chosen, and InitHighScores only starts online
            // sync after that has happened.
            set { controllerIdx = value; contIdxSet = true; }
        }

        public static Screen CurrentScreen
        {
            get { return currentScreen; }
        }

        public static FrontEndScreen FrontScreen
        {
            get { return frontScreen; }
        }

        public static MainScreen MainScreen
        {
            get { return mainScreen; }
        }

        public static OverworldScreen OverworldScreen
        {
            get { return overworldScreen; }
        }

        public static OnlineWorldScreen OnlineScreen
        {
            get { return onlineScreen; }
        }

        public static G TheGame
        {
            get { return theGame; }
            set { theGame = value; }
        }

        public G()
        {
            // The gamer services component must be in place before Gamer.SignedInGamers, Guide or
            // the storage selector are used elsewhere in this class.
            Components.Add(new GamerServicesComponent(this));
            if (FORCE_TRIAL)
            {
                Guide.SimulateTrialMode = true;
            }
            // Records this instance so static helpers such as CheckOkToRun and NewScore can reach
            // it through TheGame.
            theGame = this;
            // The first pass through Initialize shows the logo; later passes, triggered through
            // GotoFrontEnd, skip it.
            bRunLogo = true;
            FailedCheck = 0;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            contentManager = new ContentManager(Services);
            // A fixed seed gives the same random sequence on every run, so the verbs chosen in
            // NewScore repeat in the same order.
            GeneralRandom = new Random(1988);

            // Both the private content manager and the game's built-in one use the same root, so
            // file paths built from ContentManager.RootDirectory find the GameSetup text files.
            contentManager.RootDirectory = "Content";
            Content.RootDirectory = "Content";

            waitingForSelect = false;
            storageDevice = null;

            bHighscoresRunning = false;
            // A negative timer means no deferred save is pending; Update only counts down values
            // above zero.
            HighscoreSaveTimer = -100;
            bFirstRun = true;
            messageQueueLength = 0;

        }

        protected override void Initialize()
        {
            // Initialize runs again each time GotoFrontEnd is called, so previously loaded content
            // is dropped before the screens are rebuilt from scratch.
            TheGame.Content.Unload();

            mainScreen = new MainScreen(this);
            mainScreen.Init();

            frontScreen = new FrontEndScreen(this);
            frontScreen.Init();

            startScreen = new PressStartScreen(this);
            startScreen.Init();

            // the empires screen
            hiscoresScreen = new GreatestEmpiresScreen(this);
            // Every screen object is replaced here, so references held from an earlier pass no
            // longer refer to the active screens.
            hiscoresScreen.Init();

            // match making and stats collection for shared scores

            if (syncManager == null)
            {
                // The sync manager is created and registered as a component only once; later
                // passes keep the existing one and its running state.
                syncManager = new OnlineDataSyncManager(0, this);
                Components.Add(syncManager);
            }

            // Fills the shared Hints array again; the values are the same on every pass.
            SetupHints();

            // The start screen is chosen in three cases: the first run with the logo, a failed
            // storage check (FailedCheck 1 or 2 from CheckOkToRun), or neither, which goes
            // straight to the front end.
            if (bRunLogo)
            {
                startScreen.RunLogo(false);
                bRunLogo = false;
                currentScreen = startScreen;
                startScreen.FailedCheck = 0;
            }
            else if (FailedCheck > 0)
            {
                currentScreen = startScreen;
                // The failure code is handed to the start screen and then cleared, so it is
                // reported only once.
                startScreen.FailedCheck = FailedCheck;
                FailedCheck = 0;
            }
            else
            {
                currentScreen = frontScreen;
            }
            base.Initialize();
        }

        /// <summary>
        /// Returns the gamertag holding the top score on a tile, or "-" when scores are not loaded
        /// or the tile has no entry.
        /// </summary>
        public static string GetTileOwner(int tileId)
        {
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileId);
                if (t != null)
                {
                    return t.Gamertag;
                }
            }
            return "-";
        }

        /// <summary>
        /// Compares the tile's top gamertag with the first numChecks names and returns the index of
        /// the first match. It returns -1 when there is no match, no entry or no score table. For
        /// example, with checks {"A","B"} and owner "B", the result is 1.
        /// </summary>
        public static int TileMapCheckStatus(int tileId, string[] checks, int numChecks)
        {
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileId);
                if (t != null)
                {
                    for (int i = 0; i < numChecks; i++)
                    {
                        if (t.Gamertag == checks[i])
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        public static int TileStatus(int tileId)
        {
            // When no gamer is signed in on the chosen controller, the name "Guest" is used, which
            // matches the name AddLifeGameHighscore stores for guests.
            SignedInGamer g = Gamer.SignedInGamers[ControllerIdx];
            string name = g == null ? "Guest" : g.Gamertag;
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileId);
                if (t != null)
                {
                    if (t.Gamertag == name)
                    {
                        return OverworldTile.STATUS_OURS;
                    }
                    else
                    {
                        return OverworldTile.STATUS_OTHERS;
                    }
                }
            }
            return OverworldTile.STATUS_UNCLAIMED;
        }

        /// <summary>
        /// Fixed-size first-in, first-out buffer; slot 0 is always the oldest message.
        /// </summary>
        static string[] messageQueue = new string[MESSAGE_QUEUE_LENGTH];

        public static void PushMessage(string message)
        {
            // When the queue already holds five messages, new ones are dropped instead of
            // overwriting older ones.
            if (messageQueueLength < MESSAGE_QUEUE_LENGTH)
            {
                messageQueue[messageQueueLength] = message;
                messageQueueLength++;
            }
        }

        public static bool PopMessage(ref string message)
        {
            // The out value is set to an empty string even when nothing is queued, so callers can
            // rely on it being assigned.
            message = "";
            if (messageQueueLength > 0)
            {
                message = messageQueue[0];
                // Shifts the remaining messages down one slot, keeping the oldest at index 0. For
                // example, with [a,b,c], the call returns a and leaves [b,c].
                for (int i = 1; i < messageQueueLength; i++)
                {
                    messageQueue[i - 1] = messageQueue[i];
                }
                messageQueueLength--;
                return true;
            }
            return false;
        }

        public static void NewScore(int listId, TopScoreEntry entry)
        {
            // Only online tiles get a news message; list ids below SINGLE_TILES belong to the
            // single-player set.
            if (listId < SINGLE_TILES)
            {
                return;
            }
            if (onlineScreen == null)
            {
                return;
            }

            string verb = "";
            // Next(0, 4) returns 0 to 3, so one of the four verbs is chosen.
            int r = TheGame.GeneralRandom.Next(0, 4);
            switch (r)
            {
                case 0: verb = " conquered "; break;
                case 1: verb = " rules "; break;
                case 2: verb = " took "; break;
                case 3: verb = " controls "; break;
                default: verb = " went to "; break;
            }
            // The online tile index is the list id minus SINGLE_TILES, so list SINGLE_TILES refers
            // to Tiles[0].
            string message = entry.Gamertag + verb + onlineScreen.Tiles[listId - SINGLE_TILES].Info.Name;
            PushMessage(message);
        }

        /// <summary>
        /// Formats a height to two decimal places by truncating rather than rounding. For example,
        /// with 3.47: whole is 3, digit is 34 - 30 = 4, and hundredth is 347 - 300 - 40 = 7, giving
        /// "3.47".
        /// </summary>
        public static string MakeTargetString(float tg)
        {
            int whole = (int)tg;
            int digit = (int)(tg * 10) - (whole * 10);
            int hundredth = (int)(tg * 100) - (whole * 100) - (digit * 10);
            return whole + "." + digit + hundredth;
        }

        /// <summary>
        /// Returns the raw stored height, which is in hundredths (see GetCurrentTargetHeight), or 0
        /// when there is no entry.
        /// </summary>
        public int GetCurrentIntScore(int tileId)
        {
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileId);
                if (t != null)
                {
                    return t.Height;
                }
            }
            return 0;
        }

        // the hint system
        public static int TOTAL_HINTS = 12;
        /// <summary>
        /// Shared by all instances; SetupHints fills every slot, so entries are null until the
        /// first Initialize.
        /// </summary>
        public static Hintinfo[] Hints = new Hintinfo[TOTAL_HINTS];
        /// <summary>
        /// Each hint pairs its text with a Type that names the input or info it concerns.
        /// PressTimer and VoiceTime are set per hint, and hints that do not set one leave it at its
        /// default value.
        /// </summary>
        public void SetupHints()
        {
            Hints[0] = new Hintinfo();
            Hints[0].Text = "Use the left stick to move around the screen. Try it now.";
            Hints[0].PressTimer = 2f;
            Hints[0].Type = Hintinfo.TYPE_LMOVE;

            Hints[1] = new Hintinfo();
            Hints[1].Text = "Press A to place a castle piece.";
            Hints[1].PressTimer = 0.5f;
            Hints[1].Type = Hintinfo.TYPE_PRESS_A;

            Hints[2] = new Hintinfo();
            Hints[2].Text = "The number displayed under the piece tells you how many of that type are available.";
            Hints[2].VoiceTime = 7f;
            Hints[2].Type = Hintinfo.TYPE_INFO;

            Hints[3] = new Hintinfo();
            Hints[3].Text = "To delete a piece get it under the cursor in the centre of the screen and press B. Try it now. ";
            Hints[3].PressTimer = 0.1f;
            Hints[3].Type = Hintinfo.TYPE_PRESS_B;

            Hints[4] = new Hintinfo();
            Hints[4].Text = "Change between available pieces with the trigger buttons.";
            Hints[4].PressTimer = 0.5f;
            Hints[4].Type = Hintinfo.TYPE_PRESS_TRIG;

            Hints[5] = new Hintinfo();
            Hints[5].Text = "The aim is to claim the land by building a tower higher than the target set by your enemies";
            Hints[5].VoiceTime = 7f;
            Hints[5].Type = Hintinfo.TYPE_INFO;

            Hints[6] = new Hintinfo();
            Hints[6].Text = "When you are happy with your tower press Y to measure it.";
            Hints[6].PressTimer = 0.5f;
            Hints[6].Type = Hintinfo.TYPE_PRESS_Y;

            Hints[7] = new Hintinfo();
            Hints[7].Text = "Use the right stick to rotate your castle piece.";
            Hints[7].PressTimer = 2f;
            Hints[7].Type = Hintinfo.TYPE_RMOVE;

            Hints[8] = new Hintinfo();
            Hints[8].Text = "Try using the triangular pieces to form a strong base.";
            Hints[8].PressTimer = 15f;
            Hints[8].Type = Hintinfo.TYPE_INFO;

            Hints[9] = new Hintinfo();
            Hints[9].Text = "To place several pieces without them falling, use X to freeze and un-freeze time.";
            Hints[9].PressTimer = 2f;
            Hints[9].Type = Hintinfo.TYPE_PRESS_X;
            Hints[9].VoiceTime = 9f;

            Hints[10] = new Hintinfo();
            Hints[10].Text = "When you press Y to measure your tower it is saved.";
            Hints[10].PressTimer = 1f;
            Hints[10].Type = Hintinfo.TYPE_PRESS_Y;

            Hints[11] = new Hintinfo();
            Hints[11].Text = "If it falls you can restore it to it's former glory from the pause menu.";
            Hints[11].PressTimer = 0.5f;
            Hints[11].Type = Hintinfo.TYPE_PRESS_START;

        }

        // place maximum 20 highest pieces into the Phsyics[]
        public int FindHighest(Physics[] highest, DynamicObject objectList, float maxDist)
        {
            // The first pass finds the piece with the smallest Y, which this code treats as the
            // top of the tower, and stores it in slot 0.
            int num = 0;
            DynamicObject currentActive = objectList;
            while (currentActive != null)
            {
                if (currentActive.Type == DynamicObject.TYPE_PHYSICS)
                {
                    Physics tempPhys = (Physics)currentActive;
                    if (num == 0)
                    {
                        highest[0] = tempPhys;
                        num = 1;
                    }
                    else
                    {
                        if (highest[0].Position.Y > tempPhys.Position.Y)
                        {
                            highest[0] = tempPhys;
                        }
                    }
                }
                currentActive = currentActive.Next;
            }

            // When the list holds no physics pieces, 0 is returned and the array is left
            // untouched.
            if (num < 1)
            {
                return num;
            }

            // Only pieces within maxDist horizontally of the top piece are kept, so loose pieces
            // far to either side are ignored.
            float rightX = highest[0].Position.X + maxDist;
            float leftX = highest[0].Position.X - maxDist;

            currentActive = objectList;
            while (currentActive != null)
            {
                if (currentActive.Type == DynamicObject.TYPE_PHYSICS)
                {
                    Physics tempPhys = (Physics)currentActive;
                    // The top piece was already placed in slot 0 by the first pass, so it is
                    // skipped here to avoid storing it twice.
                    if (tempPhys == highest[0])
                    {
                        currentActive = currentActive.Next;
                        continue;
                    }
                    if ((tempPhys.Position.X > rightX) || (tempPhys.Position.X < leftX))
                    {
                        currentActive = currentActive.Next;
                        continue;
                    }
                    // The first NUM_STORED_OBJECTS - 1 candidates fill the array in list order;
                    // after that, each new candidate competes for a slot.
                    if (num < NUM_STORED_OBJECTS)
                    {
                        highest[num] = tempPhys;
                        num++;
                    }
                    else
                    {
                        // Once the array is full, the search finds the slot from 1 upward whose
                        // piece has the largest Y, meaning the lowest piece. That piece is
                        // replaced only if the candidate sits higher. Slot 0 is never replaced in
                        // this pass.
                        int lowestSlot = 1;
                        float lowestY = highest[1].Position.Y;

                        for (int i = 2; i < NUM_STORED_OBJECTS; i++)
                        {
                            float y = highest[i].Position.Y;
                            if (y > lowestY)
                            {
                                lowestY = y;
                                lowestSlot = i;
                            }
                            
                        }
                        if (tempPhys.Position.Y < lowestY)
                        {
                            highest[lowestSlot] = tempPhys;
                        }

                    }

                }
                currentActive = currentActive.Next;
            }

            // The count is at most NUM_STORED_OBJECTS; slots past it keep whatever they held
            // before the call.
            return num;
        }

        // returns number of kit pieces stored
        public byte StoreObjectData(int[] objects, ref float objectspacing, DynamicObject objectList)
        {
            // Each packed int holds four bytes: piece type in bits 24-31, rotation in bits 16-23,
            // X in bits 8-15 and Y in bits 0-7. The return value is how many ints were written to
            // objects.
            Physics[] highestObjs = new Physics[NUM_STORED_OBJECTS];
            // pick the highest 20 piece up to 40 metres away from the heighest of them

            int numHighest = FindHighest(highestObjs, objectList, 40);

            if (numHighest < 1)
            {
                return 0;
            }

            // All positions are taken relative to the top piece's centre X (topX), and the
            // vertical values are taken from the lowest piece's Y (maxY).
            Vector2 topCentre = highestObjs[0].GetCentrePosition();

            // The min and max values start at the top piece and widen over the remaining pieces to
            // give the bounding extents.
            float minY = topCentre.Y;
            float maxY = minY;
            float maxX = topCentre.X;
            float minX = topCentre.X;

            float topX = topCentre.X;

            for (int i = 1; i < numHighest; i++)
            {
                Vector2 pos = highestObjs[i].GetCentrePosition();
                float y = pos.Y;
                if (y < minY)
                {
                    minY = y;
                }
                if (y > maxY)
                {
                    maxY = y;
                }
                float x = pos.X;
                if (x > maxX)
                {
                    maxX = x;
                }
                if (x < minX)
                {
                    minX = x;
                }
            }
            float yRange = maxY - minY;
            // Horizontal extents are measured from the top piece and doubled, because X is centred
            // on 128 and each side only has half of the 0-255 byte range.
            float rightWidth = 2f * (maxX - topX);
            float leftWidth = 2f * (topX - minX);

            float range = yRange;

            if (rightWidth > range) range = rightWidth;
            if (leftWidth > range) range = leftWidth;
            // A single piece has no extent; any scale keeps it at 128, 0.
            if (range <= 0f) range = 1f;

            // The scale maps the largest of the three extents onto 255. For example, with a height
            // range of 10, a right width of 6 and a left width of 4, the range is 10 and the
            // spacing is 25.5. A piece 5 units right of the top then gets X 127.5 + 128 = 255.5,
            // which truncates to 255.
            objectspacing = 255f / range;

            int numObjects = 0;

            for (int i = 0; i < numHighest; i++)
            {
                // The piece's placement index is mapped through MainScreen.PhysicsTypeIdxs to the
                // type code stored in the top byte.
                byte type = (byte)MainScreen.PhysicsTypeIdxs[highestObjs[i].PlaceIdx];
                Vector2 pos = highestObjs[i].GetCentrePosition();

                // X is centred so that the top piece lands at 128. Pieces whose result falls
                // outside 0 to 256 are left out, so the count can be lower than numHighest.
                float scaledX = ((pos.X - topX) * objectspacing) + 128f;

                if ((scaledX >= 0) && (scaledX <= 256))
                {
                    byte xByte = (byte)scaledX;
                    // Y is measured up from the lowest piece, so the lowest piece gets 0 and the
                    // top piece gets (maxY - minY) * spacing, at most 255.
                    byte yByte = (byte)((maxY - pos.Y) * objectspacing);

                    float angle = highestObjs[i].PhysicsBody.Rotation;
                    while (angle < -MathHelper.Pi) angle += MathHelper.Pi * 2f;
                    while (angle > MathHelper.Pi) angle -= MathHelper.Pi * 2f;
                    // After wrapping to -pi..pi, adding pi gives 0..2pi. The factor 40.58451 is
                    // 255 / (2 * pi), so a full turn maps to 0..255 in one byte. For example, a
                    // rotation of 0 becomes pi * 40.58 ≈ 127.
                    angle += MathHelper.Pi;
                    angle *= 40.58451f;
                    byte rotationByte = (byte)angle;

                    int packed = type << 24;
                    packed += (rotationByte << 16);
                    packed += (xByte << 8);
                    packed += yByte;

                    objects[numObjects] = packed;
                    numObjects++;
                }

            }




            // The count fits in a byte only while NUM_STORED_OBJECTS stays below 256.
            return (byte)numObjects;
        }

        /// <summary>
        /// Seeds each single-player tile from Content/GameSetup/SingleScores.txt. For each tile,
        /// the reader skips one line, reads an entry count and, when it is positive, reads one
        /// entry and files it under the fixed name "Evil Computer". Passing null as the sync
        /// manager keeps these seeded scores local.
        /// </summary>
        public void LoadEvilEmpire()
        {
            // Scores are null when InitHighScores failed; in that case nothing is seeded.
            if (scores == null)
            {
                return;
            }
            string gameFile = ContentManager.RootDirectory + "/" + "GameSetup/";
            string scoreFile = gameFile + "SingleScores.txt";

            using (StreamReader sr = new StreamReader(scoreFile))
            {
                for (int listId = 0; listId < SINGLE_TILES; listId++)
                {
                    sr.ReadLine();
                    int ne = ReadInt(sr);
                    if (ne > 0)
                    {
                        TopScoreEntry n = new TopScoreEntry(sr, true);
                        n.Gamertag = "Evil Computer";
                        scores.addEntry(listId, n, null);
                    }
                }
            }

        }

        public float GetCurrentTargetHeight(int tileIdscore)
        {
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileIdscore);
                if (t != null)
                {
                    // Heights are stored as integer hundredths, so a stored value of 347 gives a
                    // target of 3.47.
                    return t.Height * 0.01f;
                }
            }
            return 0;
        }

        public TopScoreEntry GetCurrentTopscore(int tileIdscore)
        {
            if (scores != null)
            {
                TopScoreEntry t = scores.GetTopEntry(tileIdscore);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Holds the handle of the storage selector that SelectDevice started; Update polls it
        /// while waitingForSelect is true.
        /// </summary>
        System.IAsyncResult result = null;
        bool waitingForSelect = false;
        public void SelectDevice()
        {
            try
            {
                // If the selector cannot be shown, the waiting flag stays false and Update carries
                // on with the normal screen loop.
                result = StorageDevice.BeginShowSelector(ControllerIdx, null, null);
            }
            catch
            {
                return;
            }
            waitingForSelect = true;
        }

        /// <summary>
        /// True only while the sync manager was started by InitHighScores; StopHighscores checks
        /// this flag so that stop is not called twice.
        /// </summary>
        public bool bHighscoresRunning = false;
        /// <summary>
        /// A positive value counts down by one per Update frame, skipping frames spent on the main
        /// screen; the save happens when it reaches zero. -100 means idle.
        /// </summary>
        public int HighscoreSaveTimer = -100;
        public void StopHighscores(bool bExitgame)
        {
            if (!bHighscoresRunning)
            {
                return;
            }

            if (bExitgame)
            {
                // When exiting, the game quits only from the callback that runs after the sync
                // manager has stopped, not straight away.
                syncManager.stop(new AfterStopDelegate(() => { TheGame.Exit(); }), true);
            }
            else
            {
                syncManager.stop(null, false);
            }
            bHighscoresRunning = false;
        }

        public void SaveHighscores()
        {
            // Saving is skipped when storage is unavailable or the score table was never built.
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                return;
            }
            if (scores == null)
            {
                return;
            }

            // Open a storage container.
            using StorageContainer container = OpenContainer(StorageDevice, CONTAINER_NAME);

            // Get the path of the save game.
            string filename = HIGHSCORES_FILE;

            // Open the file.
            using (Stream stream = container.CreateFile(filename))
            {
                // The whole score table is written out in TopScoreListContainer's binary format,
                // which replaces any earlier save under the same name.
                BinaryWriter writer = new BinaryWriter(stream);
                scores.save(writer);
                writer.Close();
            }


        }

        // Opens a StorageContainer given a StorageDevice and a save game name
        public static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Open a storage container.
            IAsyncResult result =
                storageDevice.BeginOpenContainer(saveGameName, null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(result);
            
            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            return container;
        }



        /// <summary>
        /// Formats a score held in hundredths as seconds, padding with leading spaces by the size
        /// of the whole part so columns line up. For example, 1234 gives "    12.34 seconds " (four
        /// spaces) and 5 gives "     0.05 seconds ".
        /// </summary>
        public static String ScoreToString(int score)
        {
            string text = "";

            int whole = (int)(score * 0.01f);
            // Hundredths are taken before whole is clamped, so they are always computed from the
            // original whole part.
            string hundredths = (score - 100 * whole).ToString("00");

            if (whole < 0) whole = 0;

            if (whole > 999)
            {
                text += whole + "." + hundredths + " seconds ";
            }
            else if (whole > 99)
            {
                text += "  " + whole + "." + hundredths + " seconds ";
            }
            else if (whole > 9)
            {
                text += "    " + whole + "." + hundredths + " seconds ";
            }
            else
            {
                text += "     " + whole + "." + hundredths + " seconds ";
            }
            return text;
        }

        /// <summary>
        /// Rebuilt by UpdateGreatestEmpires as one entry per gamertag, ordered by the number of
        /// online tiles held.
        /// </summary>
        public static List<GreatEmpireInfo> GreatestEmpires = new List<GreatEmpireInfo>();

        protected static PersistentInfo persist = new PersistentInfo();

        /// <summary>
        /// Loads the score table from the storage container if a save exists, and otherwise starts
        /// an empty table sized TOTAL_TILES with one entry per list. Online sync then starts only
        /// for a signed-in, non-trial Live gamer with online privileges on a chosen controller.
        /// Computer scores are seeded afterwards, and the persistent info is loaded last.
        /// </summary>
        public void InitHighScores()
        {
            try
            {
                bool setDefault = true;
                // Find the signed in gamer
                if (PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    // Open a storage container.
                    using StorageContainer container = OpenContainer(StorageDevice, CONTAINER_NAME);

                    // Get the path of the save game.
                    string filename = HIGHSCORES_FILE;

                    // Check to see whether the save exists.
                    if (container.FileExists(filename))
                    {
                        // Open the file.
                        using (Stream stream = container.OpenFile(filename, FileMode.Open, FileAccess.Read))
                        {
                            BinaryReader reader = new BinaryReader(stream);

                            scores = new TopScoreListContainer(reader);
                            reader.Close();
                            setDefault = false;

                        }
                    }
                }
                if (setDefault)
                {
                    // A missing save, or storage being unavailable, leads to a fresh empty table
                    // instead of an error.
                    scores = new TopScoreListContainer(TOTAL_TILES, 1);
                }

                if (contIdxSet)
                {
                    SignedInGamer g = Gamer.SignedInGamers[ControllerIdx];
                    if (!Guide.IsTrialMode && PlayerIndexExtensions.CanSaveOrLoadGame() && g != null && g.IsSignedInToLive && g.Privileges.AllowOnlineSessions)
                    {
                        syncManager.start(g, scores);
                        bHighscoresRunning = true;
                    }
                }

            }
            catch
            {
                // Any failure while loading or starting sync leaves scores null; later score
                // helpers then return their empty defaults.
                scores = null;
            }

            LoadEvilEmpire();

            persist.Load();
        }

        /// <summary>
        /// Reads four lines, parsed as bytes, in R, G, B, A order.
        /// </summary>
        public static Color ReadColor(StreamReader sr)
        {
            Color color = new Color();
            string line = sr.ReadLine();
            color.R = Convert.ToByte(line);
            line = sr.ReadLine();
            color.G = Convert.ToByte(line);
            line = sr.ReadLine();
            color.B = Convert.ToByte(line);
            line = sr.ReadLine();
            color.A = Convert.ToByte(line);
            return color;
        }


        /// <summary>
        /// bRunLogo and FailedCheck are read by Initialize to choose the start screen. bFirstRun
        /// makes LoadContent start the background music only once.
        /// </summary>
        public bool bRunLogo = true;
        public bool bFirstRun = true;
        public int FailedCheck = 0;
        protected static ContentManager contentManager = null;
        protected static GraphicsDeviceManager graphics = null;
        /// <summary>
        /// This SpriteBatch field is declared on the class; none of the methods in this class
        /// assign or read it.
        /// </summary>
        SpriteBatch spriteBatch;
        protected static SoundManager soundManager = new SoundManager();
        protected static Camera camera = new Camera();
        protected static OnlineDataSyncManager syncManager = null;
        protected static TopScoreListContainer scores = null;
        private static NameCreator nameCreator = new NameCreator();
        public Random GeneralRandom;
        private static PlayerIndex controllerIdx;
        private static bool contIdxSet = false;
        public static bool RequestExit = false;
        private static G theGame;
        private static GameSettings gameSettings = new GameSettings();

        private static int messageQueueLength = 0;

        private static Screen currentScreen;
        private static MainScreen mainScreen;
        private static OverworldScreen overworldScreen;
        private static OnlineWorldScreen onlineScreen;
        private static FrontEndScreen frontScreen;
        private static PressStartScreen startScreen;
        private static GreatestEmpiresScreen hiscoresScreen;

        protected override void LoadContent()
        {
            // Settings and piece placements are read from fixed text files under the content root
            // before any screen loads its own content.
            string setupName = ContentManager.RootDirectory + "/" + "GameSetup/GameSettings.txt";
            gameSettings.LoadGameSettings(setupName);
            string placementName = ContentManager.RootDirectory + "/" + "GameSetup/Placements.txt";
            gameSettings.LoadPlacementInfo(placementName);
            soundManager.LoadContent();
            if (bFirstRun)
            {
                soundManager.PlayFirstBackground(0.2f);
                bFirstRun = false;
            }

            // These calls use screen objects created in Initialize, so the screens must exist
            // before LoadContent runs.
            startScreen.LoadContent();
            frontScreen.LoadContent();
            hiscoresScreen.LoadContent();
            mainScreen.LoadContent();
            
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
        }

        public void GotoFrontEnd(int backFade)
        {
            // Initialize rebuilds every screen, so backFadeType must be set afterwards, on the new
            // front-end screen, or it would be lost.
            TheGame.Initialize();
            frontScreen.backFadeType = backFade;
        }

        /// <summary>
        /// May first return to the front end, and then opens the Marketplace only for a signed-in,
        /// non-guest gamer who is allowed to buy content, when the Guide is not already showing.
        /// Any exception from the Guide is ignored.
        /// </summary>
        public void Purchase(bool bFromFront)
        {
            PlayerIndex controllerIndex = ControllerIdx;
            SignedInGamer g = Gamer.SignedInGamers[controllerIndex];
            if (bFromFront)
            {
                G.TheGame.GotoFrontEnd(FrontEndScreen.BACK_FADE_TITLE);
            }
            if (g == null)
            {
                return;
            }
            if (g.IsGuest)
            {
                return;
            }
            if (!g.Privileges.AllowPurchaseContent)
            {
                return;
            }
            if (Guide.IsVisible)
            {
                return;
            }
            try
            {
                Guide.ShowMarketplace(controllerIndex);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Reports online only when storage is usable, scores are loaded and the sync manager
        /// component is enabled.
        /// </summary>
        public bool IsOnline()
        {
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                return false;
            }
            if (Scores == null)
            {
                return false;
            }
            if (syncManager == null)
            {
                return false;
            }
            return syncManager.Enabled;
        }

        public void AddLifeHighscore(int list, string name, bool network, int score, bool bShare, DynamicObject objects)
        {
            if (scores == null)
            {
                return;
            }
            // Every entry created here gets 1 as its second argument, and it is saved to storage
            // right after being added to the score table.
            TopScoreEntry ts = new TopScoreEntry(name, 1, score, bShare, objects);
            scores.addEntry(list, ts, syncManager);
            SaveHighscores();
        }

        public void AddLifeGameHighscore(int list, SignedInGamer g, int score, DynamicObject objects)
        {
            bool bShare = false;
            // Scores are shared only when the gamer has online privileges and the list is an
            // online tile; single-player lists never share.
            if ((g != null) && g.Privileges.AllowOnlineSessions)
            {
                bShare = true;
            }
            if (list < SINGLE_TILES)
            {
                bShare = false;
            }
            AddLifeHighscore(list, g == null ? "Guest" : g.Gamertag, false, score, bShare, objects);
        }


        public void GotoHiscores()
        {
            // Building a new online world screen here also makes it the overworld, so tile names
            // used by NewScore and ReturntoMap come from it.
            onlineScreen = new OnlineWorldScreen(this);
            overworldScreen = onlineScreen;
            overworldScreen.LoadContent();
            overworldScreen.Init();
            currentScreen = hiscoresScreen;
            hiscoresScreen.UpdateScores();
        }

        public void ReturntoMap(OverworldScreen overw)
        {
            currentScreen = overw;
            overw.OnReturn();
        }

        /// <summary>
        /// Rebuilds the empire ranking from the top entry of each online tile. Tiles with no entry
        /// are skipped, and each gamertag gets one entry counting its tiles.
        /// </summary>
        public void UpdateGreatestEmpires()
        {
            GreatestEmpires.Clear();
            // In test mode, the table is filled with 100 made-up names with falling counts, and
            // the local player is placed at position 23.
            if (TEST_HIGHSCORETABLE)
            {
                SignedInGamer g = Gamer.SignedInGamers[ControllerIdx];
                string name = g == null ? "Guest" : g.Gamertag;

                for (int i = 0; i < 100; i++)
                {
                    GreatEmpireInfo empire = new GreatEmpireInfo();
                    empire.GamerTag = "TEST PERSONAGE" + i;
                    if (i == 23)
                    {
                        empire.GamerTag = name;
                    }
                    empire.NumAreas = 1000 - i;
                    GreatestEmpires.Add(empire);
                }
                return;
            }

            for (int i = 0; i < ONLINE_TILES; i++)
            {
                TopScoreEntry ts = Scores.GetTopEntry(i + SINGLE_TILES);
                if (ts == null)
                {
                    continue;
                }
                bool bFound = false;
                int num = GreatestEmpires.Count;
                for (int g = 0; g < num; g++)
                {
                    if (GreatestEmpires[g].GamerTag == ts.Gamertag)
                    {
                        // The entry is copied out, incremented and stored back into the list at
                        // the same index.
                        GreatEmpireInfo empire = GreatestEmpires[g];
                        empire.NumAreas++;
                        GreatestEmpires[g] = empire;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    GreatEmpireInfo empire = new GreatEmpireInfo();
                    empire.GamerTag = ts.Gamertag;
                    empire.NumAreas = 1;
                    GreatestEmpires.Add(empire);
                }
            }

            // Sorts by tile count with the largest first, by comparing emp2 with emp1.
            GreatestEmpires.Sort(delegate(GreatEmpireInfo emp1, GreatEmpireInfo emp2) { return emp2.NumAreas.CompareTo(emp1.NumAreas); });
        }

        public void StartGame(OverworldScreen overw, OverworldTile tile)
        {
            currentScreen = mainScreen;
            mainScreen.NewGame(overw, tile);
        }

        public void StartSinglePlayer()
        {
            // Clearing onlineScreen makes NewScore ignore new scores while the single-player
            // campaign is active.
            onlineScreen = null;
            overworldScreen = new CampaignScreen(this);
            overworldScreen.LoadContent();
            overworldScreen.Init();
            currentScreen = overworldScreen;
            frontScreen.backFadeType = FrontEndScreen.BACK_FADE_BLACK;
        }

        /// <summary>
        /// Mirrors StartSinglePlayer but with the online world, so onlineScreen and overworldScreen
        /// refer to the same object.
        /// </summary>
        public void StartOnline()
        {
            onlineScreen = new OnlineWorldScreen(this);
            overworldScreen = onlineScreen;
            overworldScreen.LoadContent();
            overworldScreen.Init();
            currentScreen = overworldScreen;
            frontScreen.backFadeType = FrontEndScreen.BACK_FADE_BLACK;
        }


        /// <summary>
        /// Writes X and then Y on separate lines, the order ReadVector2 expects.
        /// </summary>
        public static void Write(StreamWriter sw, Vector2 Vec)
        {
            Write(sw, Vec.X); Write(sw, Vec.Y);
        }
        
        public static Vector2 ReadVector2(StreamReader sr)
        {
            Vector2 vec = new Vector2(0);
            string read = sr.ReadLine();
            // Floats are parsed with the invariant culture to match Write(float), so files read
            // back the same under any system locale.
            vec.X = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            read = sr.ReadLine();
            vec.Y = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            return vec;
        }

        public static float ReadFloat(StreamReader sr)
        {
            string read = sr.ReadLine();
            return (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike the float readers, int, bool and byte are parsed with the current culture
        /// settings.
        /// </summary>
        public static int ReadInt(StreamReader sr)
        {
            string read = sr.ReadLine();
            return Convert.ToInt32(read);
        }

        public static bool ReadBool(StreamReader sr)
        {
            string read = sr.ReadLine();
            return Convert.ToBoolean(read);
        }

        public static byte ReadByte(StreamReader sr)
        {
            string read = sr.ReadLine();
            return Convert.ToByte(read);
        }

        public static void Write(StreamWriter sw, float write)
        {
            // The invariant culture keeps the decimal point as '.', so ReadFloat and the vector
            // readers can parse the value back.
            string writef = write.ToString(CultureInfo.InvariantCulture);
            sw.WriteLine(writef);
        }

        public static void Write(StreamWriter sw, int write)
        {
            sw.WriteLine(write);
        }

        public static void Write(StreamWriter sw, bool write)
        {
            sw.WriteLine(write);
        }

        public static void Write(StreamWriter sw, string write)
        {
            sw.WriteLine(write);
        }

        public static void Write(StreamWriter sw, Vector3 Vec)
        {
            Write(sw, Vec.X); Write(sw, Vec.Y); Write(sw, Vec.Z);
        }

        public static void Write(StreamWriter sw, Vector4 Vec)
        {
            Write(sw, Vec.X); Write(sw, Vec.Y); Write(sw, Vec.Z); Write(sw, Vec.W);
        }

        public static Vector3 ReadVector3(StreamReader sr)
        {
            Vector3 vec = new Vector3(0);
            string read = sr.ReadLine();
            vec.X = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            read = sr.ReadLine();
            vec.Y = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            read = sr.ReadLine();
            vec.Z = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            return vec;
        }

        public static Vector4 ReadVector4(StreamReader sr)
        {
            Vector4 vec = new Vector4(0);
            string read = sr.ReadLine();
            vec.X = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            read = sr.ReadLine();
            vec.Y = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            read = sr.ReadLine();
            vec.Z = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture); 
            read = sr.ReadLine();
            vec.W = (float)Convert.ToDouble(read, CultureInfo.InvariantCulture);
            return vec;
        }

        /// <summary>
        /// When storage is unusable, records the reason as 1 for a missing or disconnected device
        /// and 2 otherwise. It then stops sync, drops the device and rebuilds the screens onto the
        /// start screen without the logo, returning false.
        /// </summary>
        public static bool CheckOkToRun()
        {
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                if (StorageDevice == null || !StorageDevice.IsConnected)
                {
                    TheGame.FailedCheck = 1;
                }
                else
                {
                    TheGame.FailedCheck = 2;
                }

                TheGame.bRunLogo = false;
                TheGame.StopHighscores(false);

                StorageDevice = null;
                TheGame.GotoFrontEnd(FrontEndScreen.BACK_FADE_TITLE);
                return false;
            }
            return true;
        }


        protected override void Update(GameTime gameTime)
        {
            if (RequestExit)
            {
                // Exit is requested here, but the rest of this frame still runs.
                Exit();
            }

            XInputHelper.Update(this);

            if (bHighscoresRunning)
            {
                // Sync is stopped as soon as storage is lost, before any pending save could try to
                // write.
                if (!PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    StopHighscores(false);
                }
                else if (currentScreen != mainScreen)
                {
                    // The countdown is paused while on the main game screen and resumes on any
                    // other screen.
                    if (HighscoreSaveTimer > 0)
                    {
                        HighscoreSaveTimer--;
                        if (HighscoreSaveTimer <= 0)
                        {
                            SaveHighscores();
                            HighscoreSaveTimer = -100;
                        }
                    }
                }
            }

            // While the storage selector is open, screens and sound are not updated, so the game
            // waits in place until the player picks a device.
            if (waitingForSelect)
            {
                if (result.IsCompleted)
                {
                    waitingForSelect = false;
                    try
                    {
                        // If ending the selector throws, this frame ends early and the game
                        // returns to normal screen updates on the next frame.
                        storageDevice = StorageDevice.EndShowSelector(result);
                    }
                    catch
                    {
                        waitingForSelect = false;
                        return;
                    }
                    if (storageDevice != null)
                    {
                        // Scores are loaded from the newly chosen device; when no device was
                        // picked, scores are not loaded.
                        InitHighScores();
                    }
                }
            }
            else
            {
                currentScreen.Update(gameTime, this);
                soundManager.Update(gameTime);
            }

            base.Update(gameTime);
        }


        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(gameSettings.BACKGROUND_CLEAR_COLOUR);
            // Components draw first, so the current screen is drawn over anything they render.
            base.Draw(gameTime);
            currentScreen.Draw(gameTime);
        }
    }
}
