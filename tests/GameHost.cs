using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Tower;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tower.Tests
{
    /// <summary>
    /// The one game of the test run, made as Program makes it, on a thread of its own (its GL
    /// context belongs to that thread): each test hands its calls to that thread. Saves go to a
    /// folder of the run, through XDG_DATA_HOME.
    /// </summary>
    public static class GameHost
    {
        public static readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "tower-tests-" + Environment.ProcessId);
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly List<Keys> keys = new List<Keys>();

        static GameHost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveRoot);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The game's thread must not touch this class's statics while they are being set.
            BlockingCollection<Action> queue = work;
            List<Keys> down = keys;
            Thread thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            Do(g =>
            {
                G.TheGame = new G();
                // One RunOneFrame is one update of 1/60 s of game time, however slow the machine.
                G.TheGame.MaxElapsedTime = G.TheGame.TargetElapsedTime;
                // The keyboard's state is this list from now on (the platform sets its own first).
                typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { down });
                G.TheGame.RunOneFrame();
            });
        }

        /// <summary>
        /// The front end with storage selected and the saves, progress and sign-in of a first
        /// start: trial, not on Live, no region claimed, the first voice prompts heard, the music
        /// not ducked and the hints done unless asked for.
        /// </summary>
        public static void FrontEnd(int hintsCompleted = 12)
        {
            Do(g =>
            {
                if (Directory.Exists(ContainerPath("")))
                {
                    Directory.Delete(ContainerPath(""), true);
                }
                g.StopHighscores(false);
                Guide.SimulateTrialMode = true;
                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                gamer.IsSignedInToLive = false;
                gamer.Privileges.AllowOnlineSessions = false;
                G.Persist.SinglePlayerLevelsCompleted = 0;
                G.Persist.HintsCompleted = hintsCompleted;
                G.Persist.VoicePlayed = 0;
                G.Persist.OnlineVoicePlayed = 0;
                G.SoundManager.ReduceVolFor(0.01f);
                G.ControllerIdx = PlayerIndex.One;
                g.bRunLogo = false;
                g.GotoFrontEnd(FrontEndScreen.BACK_FADE_TITLE);
                g.SelectDevice();
                g.RunOneFrame();
            });
        }

        /// <summary>
        /// The campaign map with the camera on one of its eight regions.
        /// </summary>
        public static CampaignScreen Campaign(int region)
        {
            return Get(g =>
            {
                g.StartSinglePlayer();
                CampaignScreen campaign = (CampaignScreen)G.OverworldScreen;
                G.Camera.CameraLookAt = campaign.Tiles[campaign.campaignTiles[region]].CentrePos();
                g.RunOneFrame();
                return campaign;
            });
        }

        /// <summary>
        /// A level of the campaign, opened with A from the map.
        /// </summary>
        public static void Level(int region, int hintsCompleted = 12)
        {
            FrontEnd(hintsCompleted);
            Campaign(region);
            Press(Keys.A);
            Frames(40);
            Assert.Same(G.MainScreen, Get(g => G.CurrentScreen));
        }

        public static List<Physics> Pieces()
        {
            return Get(g =>
            {
                List<Physics> pieces = new List<Physics>();
                for (DynamicObject obj = G.MainScreen.DynamicObjectListHead; obj != null; obj = obj.Next)
                {
                    if (obj is Physics)
                    {
                        pieces.Add((Physics)obj);
                    }
                }
                return pieces;
            });
        }

        public static string ContainerPath(string file)
        {
            return Path.Combine(SaveRoot, "Tower", Defines.CONTAINER_NAME, file);
        }

        public static void Do(Action<G> action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        action(G.TheGame);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static T Get<T>(Func<G, T> read)
        {
            T value = default(T);
            Do(g => value = read(g));
            return value;
        }

        public static void Frames(int count)
        {
            Do(g =>
            {
                for (int i = 0; i < count; i++)
                {
                    g.RunOneFrame();
                }
            });
        }

        /// <summary>
        /// Holds the keys down for one frame, then lets them go for one frame.
        /// </summary>
        public static void Press(params Keys[] pressed)
        {
            Do(g =>
            {
                keys.AddRange(pressed);
                g.RunOneFrame();
                keys.Clear();
                g.RunOneFrame();
            });
        }

        public static void Hold(Keys key, int frames)
        {
            Do(g =>
            {
                keys.Add(key);
                for (int i = 0; i < frames; i++)
                {
                    g.RunOneFrame();
                }
                keys.Clear();
            });
        }
    }
}
