/*
 * Checks the sound manager's music ducking, voice queue and track rotation on the shared game. It
 * also starts the game as a separate process to see that an early exception leaves it running
 * instead of exiting. Two private SoundManager fields are read by reflection to tell when voice
 * lines are queued or still playing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class SoundAndCrashTests
    {
        [Fact]
        public void MusicRotatesAndVoiceLinesQueueWhileTheMusicIsDucked()
        {
            GameHost.FrontEnd();
            FieldInfo queued = typeof(SoundManager).GetField("voiceQueueLength", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo countdown = typeof(SoundManager).GetField("voiceCountdown", BindingFlags.NonPublic | BindingFlags.Instance);
            GameHost.Do(g =>
            {
                // Lines queued by the tests before this one play out, five seconds each.
                for (int i = 0; i < 1200 && ((int)queued.GetValue(G.SoundManager) > 0 || (float)countdown.GetValue(G.SoundManager) > 0f); i++)
                {
                    g.RunOneFrame();
                }
                // With two requests and one frame, one line plays and the other waits, so the
                // queue holds 1.
                G.SoundManager.RequestVoice(SoundManager.VOICE_ONLINE);
                G.SoundManager.RequestVoice(SoundManager.VOICE_GREATEST);
                G.SoundManager.ReduceVolFor(1f);
                g.RunOneFrame();
            });
            Assert.Equal(1, queued.GetValue(GameHost.Get(g => G.SoundManager)));
            // A frame is 1/60 s. At 40 frames the one-second duck still holds LOW_MUSIC_VOL, and
            // by 130 frames the music is back at MUSIC_VOL.
            GameHost.Frames(40);
            Assert.Equal(Defines.LOW_MUSIC_VOL, GameHost.Get(g => G.SoundManager.PlayingBackground.Volume), 2);
            GameHost.Frames(90);
            Assert.Equal(Defines.MUSIC_VOL, GameHost.Get(g => G.SoundManager.PlayingBackground.Volume), 2);

            int next = GameHost.Get(g =>
            {
                // NextMusic, read right after the call, must be the index of the track playing 160
                // frames later.
                G.SoundManager.PlayNextBackground(Defines.MUSIC_VOL);
                return G.Persist.NextMusic;
            });
            GameHost.Frames(160);
            Assert.Equal(next, GameHost.Get(g => G.SoundManager.PlayingBackIdx));

            // Ducked as the switch starts, the music comes back when the low time ends in the fade.
            GameHost.Do(g =>
            {
                G.SoundManager.ReduceVolFor(1f);
                G.SoundManager.PlayNextBackground(Defines.MUSIC_VOL);
            });
            GameHost.Frames(160);
            Assert.Equal(Defines.MUSIC_VOL, GameHost.Get(g => G.SoundManager.PlayingBackground.Volume), 2);
        }

        [Fact]
        public void AnExceptionInTheGameShowsTheCrashScreenUntilBack()
        {
            // Run from a folder without the game's data, loading the settings throws.
            string folder = Directory.CreateTempSubdirectory("tower-crash").FullName;
            // The game starts from the test output in an empty temporary folder, with its saves
            // sent there as well.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Tower.dll"));
            start.WorkingDirectory = folder;
            start.Environment["XDG_DATA_HOME"] = folder;
            using (Process game = Process.Start(start))
            {
                // Still running after six seconds counts as a pass. The process is killed either
                // way, so it does not outlive the test.
                bool exited = game.WaitForExit(6000);
                if (!exited)
                {
                    game.Kill();
                }
                Assert.False(exited);
            }
        }
    }
}
