/*
 * Plays the level of region 0 with keys: placing, deleting and measuring pieces, the pause menu, a
 * piece leaving the field, and a hint that waits for its own button. Each test opens the level
 * with GameHost.Level. Between key presses it reads the pieces, the top score kept for tile 51 and
 * the current screen on the game's thread.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class LevelTests
    {
        [Fact]
        public void PlacingDeletingAndMeasuringPastTheTargetClaimsTheRegion()
        {
            // The first region gives four of its first piece and one of its second.
            GameHost.Level(0);
            // Five presses of A leave only four pieces, because the first piece runs out after
            // four.
            for (int i = 0; i < 5; i++)
            {
                GameHost.Press(Keys.A);
            }
            Assert.Equal(4, GameHost.Pieces().Count);

            // One press of B removes all four pieces.
            GameHost.Press(Keys.B);
            Assert.Empty(GameHost.Pieces());

            // E switches to the second piece. Its supply is one, so the second A adds nothing, and
            // the one piece placed has PlaceIdx 1.
            GameHost.Press(Keys.E);
            GameHost.Press(Keys.A);
            GameHost.Press(Keys.A);
            Assert.Equal(1, Assert.Single(GameHost.Pieces()).PlaceIdx);

            // The cursor starts 36 metres above the ground line; the second piece goes higher.
            GameHost.Press(Keys.Q);
            GameHost.Hold(Keys.Up, 5);
            GameHost.Press(Keys.A);
            // Y measures. After 40 frames tile 51's top score carries this machine's user name, a
            // height over 3600 and the two pieces, and the highscores file exists in the
            // container.
            GameHost.Press(Keys.Y);
            GameHost.Frames(40);
            TopScoreEntry top = GameHost.Get(g => g.GetCurrentTopscore(51));
            Assert.Equal(Environment.UserName, top.Gamertag);
            Assert.True(top.Height > 3600);
            Assert.Equal(2, top.NumObjects);
            Assert.True(File.Exists(GameHost.ContainerPath(Defines.HIGHSCORES_FILE)));

            // The victory popup's first entry, New Area, goes back to the map.
            GameHost.Press(Keys.A);
            Assert.IsType<CampaignScreen>(GameHost.Get(g => G.CurrentScreen));
        }

        [Fact]
        public void MeasureWaitsForThePiecesToSleepAndFrozenTimeKeepsThemAwake()
        {
            GameHost.Level(0);
            // X, then a placement: 40 frames later the piece is still awake.
            GameHost.Press(Keys.X);
            GameHost.Press(Keys.A);
            GameHost.Frames(40);
            Assert.True(GameHost.Pieces()[0].PhysicsBody.Awake);

            // Ten frames after Y, tile 51 still shows the default Evil Computer entry. The
            // player's name replaces it only after 30 more frames, once measuring has waited for
            // the pieces.
            GameHost.Press(Keys.Y);
            GameHost.Frames(10);
            Assert.Equal("Evil Computer", GameHost.Get(g => g.GetCurrentTopscore(51).Gamertag));
            GameHost.Frames(30);
            Assert.Equal(Environment.UserName, GameHost.Get(g => g.GetCurrentTopscore(51).Gamertag));
        }

        [Fact]
        public void PauseMenuRestoresTheMeasuredTowerAndRestartClearsIt()
        {
            GameHost.Level(0);
            // One piece is placed and measured, which is the tower that Restore Tower brings back
            // later. K and two presses of A then leave two pieces.
            GameHost.Press(Keys.A);
            GameHost.Press(Keys.Y);
            GameHost.Frames(40);
            GameHost.Press(Keys.K);
            GameHost.Press(Keys.A);
            GameHost.Press(Keys.A);
            Assert.Equal(2, GameHost.Pieces().Count);

            // After a victory: Return To Map, Restore Tower, Restart, Controls, Continue Playing.
            GameHost.Press(Keys.Enter);
            // Enter opens the pause menu. One K reaches Restore Tower, which puts back the single
            // measured piece.
            GameHost.Press(Keys.K);
            GameHost.Press(Keys.A);
            Assert.Single(GameHost.Pieces());

            // K, 15 frames, then K reach Restart, which empties the field.
            GameHost.Press(Keys.Enter);
            GameHost.Press(Keys.K);
            GameHost.Frames(15);
            GameHost.Press(Keys.K);
            GameHost.Press(Keys.A);
            Assert.Empty(GameHost.Pieces());

            // Measuring an empty field keeps the saved tower.
            GameHost.Press(Keys.Y);
            GameHost.Frames(5);
            // Restore Tower still returns the single piece measured before the empty measurement.
            GameHost.Press(Keys.Enter);
            GameHost.Press(Keys.K);
            GameHost.Press(Keys.A);
            Assert.Single(GameHost.Pieces());

            // A on the first entry, Return To Map, leaves the level.
            GameHost.Press(Keys.Enter);
            GameHost.Press(Keys.A);
            Assert.IsType<CampaignScreen>(GameHost.Get(g => G.CurrentScreen));
        }

        [Fact]
        public void PieceOutOfBoundsExplodes()
        {
            GameHost.Level(0);
            GameHost.Press(Keys.A);
            Physics piece = GameHost.Pieces()[0];
            // At x = 1000 the piece is out of bounds. One frame later it is gone, and the list
            // head is an AnimatableObject left in its place.
            GameHost.Do(g => piece.PhysicsBody.Position = new Vector2(1000f, 0f));
            GameHost.Frames(1);
            Assert.Empty(GameHost.Pieces());
            Assert.IsType<AnimatableObject>(GameHost.Get(g => G.MainScreen.DynamicObjectListHead));
        }

        [Fact]
        public void HintFinishesOnItsOwnButtonOnly()
        {
            // The second hint asks for A.
            GameHost.Level(0, 1);
            // Hints completed starts at 1. Forty frames let the hint appear, B leaves the count
            // unchanged, and only A raises it to 2.
            GameHost.Frames(40);
            GameHost.Press(Keys.B);
            Assert.Equal(1, GameHost.Get(g => G.Persist.HintsCompleted));
            GameHost.Press(Keys.A);
            Assert.Equal(2, GameHost.Get(g => G.Persist.HintsCompleted));
        }
    }
}
