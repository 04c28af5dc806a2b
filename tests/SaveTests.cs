/*
 * Checks that scores and progress reach storage and come back. One test saves, zeroes the values
 * in memory and reloads them. The other writes a small score list to a stream, then reads its
 * first ints and its entries back.
 */
using System.IO;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class SaveTests
    {
        [Fact]
        public void ScoresAndProgressReadBackFromStorageAfterARestart()
        {
            GameHost.FrontEnd();
            GameHost.Do(g =>
            {
                // Progress is saved and then zeroed in memory, so the later readings of 3 and 4
                // can only come from storage. InitHighScores reloads the scores, including the
                // shared Keeper entry on tile 70.
                g.AddLifeHighscore(70, "Keeper", false, 1234, true, null);
                G.Persist.SinglePlayerLevelsCompleted = 3;
                G.Persist.HintsCompleted = 4;
                G.Persist.Save();
                G.Persist.SinglePlayerLevelsCompleted = 0;
                G.Persist.HintsCompleted = 0;
                g.InitHighScores();
            });
            TopScoreEntry entry = GameHost.Get(g => G.Scores.GetTopEntry(70));
            Assert.Equal("Keeper", entry.Gamertag);
            Assert.Equal(1234, entry.Height);
            Assert.True(entry.ShouldShare);
            // Tile 51, untouched here, reads back its height of 800.
            Assert.Equal(800, GameHost.Get(g => G.Scores.GetTopEntry(51).Height));
            Assert.Equal(3, GameHost.Get(g => G.Persist.SinglePlayerLevelsCompleted));
            Assert.Equal(4, GameHost.Get(g => G.Persist.HintsCompleted));
        }

        [Fact]
        public void ScoreListKeepsItsHighestEntriesAndReadsBackAsSaved()
        {
            GameHost.FrontEnd();
            MemoryStream stream = new MemoryStream();
            GameHost.Do(g =>
            {
                // The list has one tile holding two entries, so of the heights 100, 300 and 200
                // only 300 and 200 are kept. The saved stream must start with the ints 1, 2 and 2.
                TopScoreListContainer lists = new TopScoreListContainer(1, 2);
                foreach (int height in new[] { 100, 300, 200 })
                {
                    lists.addEntry(0, new TopScoreEntry("P" + height, 1, height, false, null), null);
                }
                lists.save(new BinaryWriter(stream));
            });
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            Assert.Equal(new[] { 1, 2, 2 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
            stream.Position = 0;
            TopScoreListContainer read = new TopScoreListContainer(new BinaryReader(stream));
            Assert.Equal("P300", read.GetTopEntry(0).Gamertag);
            Assert.Equal(300, read.GetTopEntry(0).Height);
            // 1205 is shown as 12.05 seconds, padded with spaces on both sides.
            Assert.Equal("    12.05 seconds ", G.ScoreToString(1205));
        }
    }
}
