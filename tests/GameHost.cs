using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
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
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
            BlockingCollection<Action> queue = work;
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
                G.TheGame.RunOneFrame();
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
