/*
 * Entry point: creates the G game, stores it in G.TheGame before Run, and disposes it on exit.
 * Unless Defines.EXCEPTION_HANDLER_OFF is set, an exception escaping construction or Run is caught
 * and passed to a CrashDebugGame, which is then run.
 */
#region Using Statements
using System;
#endregion

namespace Tower
{
    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {

            // With the handler off, exceptions escape Main uncaught.
            if (Defines.EXCEPTION_HANDLER_OFF)
            {
                using (G game = new G())
                {
                    G.TheGame = game;
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (G game = new G())
                    {
                        G.TheGame = game;
                        game.Run();
                    }
                }

                catch (Exception ex)
                {
                    using (CrashDebugGame test = new CrashDebugGame(ex))
                    {
                        test.Run();
                    }
                }

            }
        }
    }

}
