/*
 * Checks score sharing between OnlineDataSyncManager instances, which find each other through the
 * in-process network sessions, and the Greatest Empires ranking. The sync tests pair a second
 * manager with the game's own, or run two standalone managers. They call Update a few rounds so
 * sessions meet and packets arrive, then stop the managers and read the lists. Each sync test runs
 * in one Do, so its steps happen in order on the game's thread.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class OnlineTests
    {
        [Fact]
        public void OnlineWorldAnnouncesASyncedNewOwner()
        {
            GameHost.FrontEnd();
            GameHost.Do(g =>
            {
                // Sharing starts outside trial, for a gamer on Live: the test's own calls.
                Guide.SimulateTrialMode = false;
                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                gamer.IsSignedInToLive = true;
                gamer.Privileges.AllowOnlineSessions = true;
                // Scores are loaded before going online, with trial off and the gamer on Live with
                // online sessions allowed.
                g.InitHighScores();
                g.StartOnline();

                // The rival shares one entry on tile 65 with height 900, and three rounds of game
                // frames and rival updates let the game receive it.
                TopScoreListContainer rival = new TopScoreListContainer(Defines.TOTAL_TILES, 1);
                rival.addEntry(65, new TopScoreEntry("Rival", 1, 900, true, null), null);
                OnlineDataSyncManager other = new OnlineDataSyncManager(0, g);
                other.start(null, rival);
                for (int i = 0; i < 3; i++)
                {
                    g.RunOneFrame();
                    other.Update(new GameTime());
                }
                // After the rival stops, two more frames let the online screen post its message.
                other.stop(null, false);
                g.RunOneFrame();
                g.RunOneFrame();
            });
            Assert.True(GameHost.Get(g => g.IsOnline()));
            OnlineWorldScreen online = GameHost.Get(g => G.OnlineScreen);
            // Entry 65 appears as online tile 5. The message starts with the rival's name and ends
            // with that tile's name, and the tile's status is owned by others.
            Assert.StartsWith("Rival ", online.message);
            Assert.EndsWith(" " + online.Tiles[5].Info.Name, online.message);
            Assert.Equal(OverworldTile.STATUS_OTHERS, GameHost.Get(g => online.Tiles[5].CurrentStatus()));
            Assert.True(online.otherPlayers);
        }

        [Fact]
        public void TwoSyncManagersExchangeSharedLegalEntries()
        {
            GameHost.FrontEnd();
            GameHost.Do(g =>
            {
                g.StartSinglePlayer();
                // With the timer at -100, a positive value at the end can only come from the
                // exchange. It is set back to -100 after the check.
                g.HighscoreSaveTimer = -100;
                TopScoreListContainer mine = new TopScoreListContainer(Defines.TOTAL_TILES, 1);
                TopScoreListContainer theirs = new TopScoreListContainer(Defines.TOTAL_TILES, 1);
                // Only shared entries with a legal tag cross over. Alpha and Beta go across, while
                // Kept Local (not shared) and Bad/Tag (with a slash) do not.
                mine.addEntry(61, new TopScoreEntry("Alpha", 1, 500, true, null), null);
                mine.addEntry(62, new TopScoreEntry("Kept Local", 1, 500, false, null), null);
                theirs.addEntry(63, new TopScoreEntry("Bad/Tag", 1, 700, true, null), null);
                theirs.addEntry(64, new TopScoreEntry("Beta", 1, 900, true, null), null);
                OnlineDataSyncManager a = new OnlineDataSyncManager(0, g);
                OnlineDataSyncManager b = new OnlineDataSyncManager(0, g);
                a.start(null, mine);
                b.start(null, theirs);
                // Interleaving the updates gives each manager a turn to find, join and send in
                // each round.
                for (int i = 0; i < 3; i++)
                {
                    a.Update(new GameTime());
                    b.Update(new GameTime());
                }
                a.stop(null, false);
                b.stop(null, false);
                Assert.False(a.Enabled);

                Assert.Equal("Alpha", theirs.GetTopEntry(61).Gamertag);
                Assert.Null(theirs.GetTopEntry(62));
                Assert.Equal("Beta", mine.GetTopEntry(64).Gamertag);
                Assert.Null(mine.GetTopEntry(63));
                Assert.True(g.HighscoreSaveTimer > 0);
                g.HighscoreSaveTimer = -100;
            });
        }

        [Fact]
        public void GreatestEmpiresRanksPlayersByOnlineTilesFiveAPage()
        {
            GameHost.FrontEnd();
            GameHost.Do(g =>
            {
                // Player p gets p + 1 tiles starting at 60 + 10p, so the players hold 1 to 7 tiles
                // and must rank from Player6 down.
                for (int player = 0; player < 7; player++)
                {
                    for (int tile = 0; tile <= player; tile++)
                    {
                        g.AddLifeHighscore(60 + 10 * player + tile, "Player" + player, false, 100, false, null);
                    }
                }
                g.GotoHiscores();
            });
            List<string> ranked = GameHost.Get(g => G.GreatestEmpires.ConvertAll(e => e.GamerTag + " " + e.NumAreas));
            Assert.Equal(new[] { "Player6 7", "Player5 6", "Player4 5", "Player3 4", "Player2 3", "Player1 2", "Player0 1" }, ranked);

            // currentPage is private and is read by reflection. Seven players at five a page make
            // pages 0 and 1, so K moves to page 1, and a second K after 16 frames stays there.
            FieldInfo page = typeof(GreatestEmpiresScreen).GetField("currentPage", BindingFlags.NonPublic | BindingFlags.Instance);
            GreatestEmpiresScreen screen = (GreatestEmpiresScreen)GameHost.Get(g => G.CurrentScreen);
            GameHost.Press(Keys.K);
            Assert.Equal(1, page.GetValue(screen));
            GameHost.Frames(16);
            GameHost.Press(Keys.K);
            Assert.Equal(1, page.GetValue(screen));

            // B with 40 frames for the transition returns to the front end.
            GameHost.Press(Keys.B);
            GameHost.Frames(40);
            Assert.IsType<FrontEndScreen>(GameHost.Get(g => G.CurrentScreen));
        }
    }
}
