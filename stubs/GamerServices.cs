// Stand-in for XNA's GamerServices (the sign-in and marketplace services of the console), which
// MonoGame does not have. One local profile is signed in on PlayerIndex.One, the keyboard's pad;
// it is not on Live and has no online or purchase privileges. The game stays in trial: nothing
// here buys it, and only a test's own call may set SimulateTrialMode to false or put the profile
// on Live.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// There is no marketplace: nothing is bought and the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions;
        public bool AllowPurchaseContent;
    }

    public class Gamer
    {
        public string Gamertag;

        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public bool IsGuest;
        public bool IsSignedInToLive;
        public GamerPrivileges Privileges = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        public SignedInGamerCollection()
        {
            SignedInGamer local = new SignedInGamer();
            local.Gamertag = Environment.UserName;
            gamers[PlayerIndex.One] = local;
        }

        /// <summary>
        /// Null on a pad where nobody is signed in.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                SignedInGamer gamer;
                gamers.TryGetValue(index, out gamer);
                return gamer;
            }
        }
    }
}
