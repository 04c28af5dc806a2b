/*
 * Gates store and save features on the gamer signed in at G.ControllerIdx, with each method
 * returning false at the first check that fails.
 */
namespace Tower
{
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework;

    public static class PlayerIndexExtensions
    {
        /// <summary>
        /// Returns true only when the Guide is closed and a non-guest gamer at that index is signed
        /// in to Live.
        /// </summary>
        public static bool ShowBuy()
        {
            PlayerIndex index = G.ControllerIdx;

            if (Guide.IsVisible)
                return false;

            var controllingGamer = Gamer.SignedInGamers[index];

            if (controllingGamer == null)
            {
                return false;
            }

            if (controllingGamer.IsGuest)
            {
                return false;
            }

            if (!controllingGamer.IsSignedInToLive)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a connected storage device and a non-guest gamer, but not a Live sign-in. The
        /// null test on StorageDevice runs first, so IsConnected is never read on null.
        /// </summary>
        public static bool CanSaveOrLoadGame()
        {
            PlayerIndex index = G.ControllerIdx;

            if(G.StorageDevice == null || (G.StorageDevice.IsConnected == false))
            {
                return false;
            }

            var controllingGamer = Gamer.SignedInGamers[index];

            if (controllingGamer == null)
            {
                return false;
            }

            if (controllingGamer.IsGuest)
            {
                return false;
            }

            return true;
        }

    }
}
