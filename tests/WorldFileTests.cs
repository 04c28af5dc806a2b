/*
 * Drives the game through single-player and online start with grid creation switched on, then
 * checks that each saved world file matches the shipped copy under Content/GameSetup.
 */
using System.IO;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class WorldFileTests
    {
        [Fact]
        public void GeneratorWritesTheShippedWorlds()
        {
            GameHost.Do(g =>
            {
                Defines.CREATE_AND_SAVE_GRID = true;
                try
                {
                    G.ControllerIdx = Microsoft.Xna.Framework.PlayerIndex.One;
                    g.SelectDevice();
                    g.RunOneFrame();
                    g.StartSinglePlayer();
                    g.StartOnline();
                }
                finally
                {
                    // The flag is static, so it is switched off here even when a start step
                    // throws, and it does not stay on for later code.
                    Defines.CREATE_AND_SAVE_GRID = false;
                }
            });
            foreach (string name in new[] { "SingleWorldSave.abc", "OnlineWorldSave.abc" })
            {
                Assert.Equal(File.ReadAllText("Content/GameSetup/" + name), File.ReadAllText(GameHost.ContainerPath(name)));
            }
        }
    }
}
