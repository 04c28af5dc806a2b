/*
 * Drives the campaign map on the shared test game: each test resets to the front end through
 * GameHost, opens the map on one region, then checks locking, saved progress, camera movement, the
 * way back and the land types read from the map. Keys take effect only during the frames that
 * Press, Hold and Frames run.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Tower;
using Xunit;

namespace Tower.Tests
{
    public class CampaignTests
    {
        [Fact]
        public void MapRefusesLockedRegionsOpensTheFirstAndGoesBack()
        {
            GameHost.FrontEnd();
            CampaignScreen campaign = GameHost.Campaign(1);
            Assert.Equal(60, campaign.Tiles.Length);
            // Nothing is claimed after FrontEnd, so region 1 is locked and pressing A on it must
            // leave the map in place.
            Assert.True(campaign.IsTileLocked(campaign.campaignTiles[1]));

            GameHost.Press(Keys.A);
            GameHost.Frames(40);
            Assert.Same(campaign, GameHost.Get(g => G.CurrentScreen));

            // The look-at X is read before and after ten held frames of Left, so the second
            // reading must be smaller.
            float x = GameHost.Get(g => G.Camera.CameraLookAt.X);
            GameHost.Hold(Keys.Left, 10);
            Assert.True(GameHost.Get(g => G.Camera.CameraLookAt.X) < x);

            GameHost.Press(Keys.B);
            GameHost.Frames(30);
            Assert.IsType<FrontEndScreen>(GameHost.Get(g => G.CurrentScreen));
        }

        [Fact]
        public void ClaimedRegionUnlocksTheNextAndTrialCapsProgressAtFive()
        {
            GameHost.FrontEnd();
            CampaignScreen campaign = GameHost.Campaign(0);
            // A score of 9 on region 0 returns true and unlocks region 1 but not region 2.
            Assert.True(GameHost.Get(g => campaign.ScoreSet(9f, null)));
            Assert.False(campaign.IsTileLocked(campaign.campaignTiles[1]));
            Assert.True(campaign.IsTileLocked(campaign.campaignTiles[2]));
            // A fresh PersistentInfo loaded from storage shows that the progress was saved, not
            // only held in memory.
            PersistentInfo saved = GameHost.Get(g =>
            {
                PersistentInfo info = new PersistentInfo();
                info.Load();
                return info;
            });
            Assert.Equal(1, saved.SinglePlayerLevelsCompleted);

            // Seven levels completed still leave region 5 locked in trial. Turning trial off lifts
            // that cap, and the last line restores trial as FrontEnd sets it.
            GameHost.Do(g => G.Persist.SinglePlayerLevelsCompleted = 7);
            Assert.False(campaign.IsTileLocked(campaign.campaignTiles[4]));
            Assert.True(campaign.IsTileLocked(campaign.campaignTiles[5]));
            GameHost.Do(g => Guide.SimulateTrialMode = false);
            Assert.False(campaign.IsTileLocked(campaign.campaignTiles[5]));
            GameHost.Do(g => Guide.SimulateTrialMode = true);
        }

        [Fact]
        public void MapColoursGiveLandTypes()
        {
            GameHost.FrontEnd();
            CampaignScreen campaign = GameHost.Campaign(0);
            int forest = 0, mountain = 0;
            for (int h = 0; h < 6; h++)
            {
                for (int w = 0; w < 10; w++)
                {
                    int type = campaign.GetTileType(w, h);
                    // The border rows and columns must be water. That leaves 8 by 4 = 32 inner
                    // tiles, so the total of 32 means every inner tile is forest or mountain.
                    if (w == 0 || h == 0 || w == 9 || h == 5)
                    {
                        Assert.Equal(Data.LandType.WATER, type);
                    }
                    forest += type == Data.LandType.FOREST ? 1 : 0;
                    mountain += type == Data.LandType.MOUNTAIN ? 1 : 0;
                }
            }
            Assert.Equal(32, forest + mountain);
            Assert.True(forest > 0 && mountain > 0);
        }
    }
}
