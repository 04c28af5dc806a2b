/*
 * Walks through the game's start: logo, press-start prompt, storage selection and the front-end
 * menu, including exit and the way back to the prompt. Each test begins from FrontEnd and changes
 * only what it needs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class StartAndMenuTests
    {
        [Fact]
        public void LogoThenStartOpensTheFrontEndAndLoadsFromStorage()
        {
            GameHost.FrontEnd();
            GameHost.Do(g =>
            {
                // With the logo on and no device, 170 frames end on the press-start screen, still
                // without storage.
                g.bRunLogo = true;
                G.StorageDevice = null;
                g.GotoFrontEnd(FrontEndScreen.BACK_FADE_TITLE);
            });
            GameHost.Frames(170);
            Assert.IsType<PressStartScreen>(GameHost.Get(g => G.CurrentScreen));
            Assert.Null(GameHost.Get(g => G.StorageDevice));

            // Enter selects the device and loads the saves, after which tile 51's target height is
            // 8.
            GameHost.Press(Keys.Enter);
            GameHost.Frames(70);
            Assert.IsType<FrontEndScreen>(GameHost.Get(g => G.CurrentScreen));
            Assert.NotNull(GameHost.Get(g => G.StorageDevice));
            Assert.Equal(8f, GameHost.Get(g => g.GetCurrentTargetHeight(51)));

            // Without its logo the start screen goes straight to the prompt.
            GameHost.Do(g =>
            {
                // Nothing is asserted here, but Do rethrows, so the update must not throw.
                PressStartScreen start = new PressStartScreen(g);
                start.Init();
                start.RunLogo(true);
                start.Update(new GameTime(), g);
            });
        }

        [Fact]
        public void FrontEndSkipsBuyInTrialExitsResetsHintsAndGoesBackToTheLogo()
        {
            // The front end starts with five hints done, and X resets them to 0.
            GameHost.FrontEnd(5);
            GameHost.Press(Keys.X);
            Assert.Equal(0, GameHost.Get(g => G.Persist.HintsCompleted));

            // Campaign, Online World, Greatest Empires, then Exit: Buy is hidden in trial without Live.
            for (int i = 0; i < 3; i++)
            {
                // Sixteen frames after each Down come before the next move.
                GameHost.Press(Keys.Down);
                GameHost.Frames(16);
            }
            GameHost.Press(Keys.A);
            bool exitRequested = GameHost.Get(g =>
            {
                // Up to 60 frames run until an exit is requested. The flag is then cleared so the
                // shared game goes on for later tests.
                for (int i = 0; i < 60 && !G.RequestExit; i++)
                {
                    g.RunOneFrame();
                }
                bool requested = G.RequestExit;
                G.RequestExit = false;
                return requested;
            });
            Assert.True(exitRequested);

            GameHost.FrontEnd();
            // B on the front end goes back to the press-start screen and drops the storage device.
            GameHost.Press(Keys.B);
            Assert.IsType<PressStartScreen>(GameHost.Get(g => G.CurrentScreen));
            Assert.Null(GameHost.Get(g => G.StorageDevice));
        }
    }
}
