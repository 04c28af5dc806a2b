using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Tower
{
    /// <summary>
    /// Shares scores with other players. While enabled it joins a session, or hosts one when none
    /// is found, and each update runs the target through one synchronization: the shared records
    /// go to every member not yet sent them, and the records received are read in.
    /// </summary>
    public class OnlineDataSyncManager : GameComponent
    {
        public const int MAX_GAMERS = 31;

        private NetworkSession session;
        private IOnlineSyncTarget target;
        private List<NetworkGamer> synchronized = new List<NetworkGamer>();
        private PacketWriter writer = new PacketWriter();
        private PacketReader reader = new PacketReader();

        public OnlineDataSyncManager(int gameMode, Game game)
            : base(game)
        {
            Enabled = false;
        }

        public void start(SignedInGamer gamer, IOnlineSyncTarget syncTarget)
        {
            target = syncTarget;
            synchronized.Clear();
            Enabled = true;
        }

        /// <summary>
        /// Leaves the session, then calls afterStop when one is given.
        /// </summary>
        public void stop(AfterStopDelegate afterStop, bool bExitGame)
        {
            if (session != null)
            {
                session.Dispose();
                session = null;
            }
            Enabled = false;
            if (afterStop != null)
            {
                afterStop();
            }
        }

        /// <summary>
        /// Every member is sent the shared records again, new entry among them.
        /// </summary>
        public void shareNewEntry()
        {
            synchronized.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            if (session == null)
            {
                List<AvailableNetworkSession> found = NetworkSession.Find(NetworkSessionType.PlayerMatch, 1);
                session = found.Count > 0 ? NetworkSession.Join(found[0]) : NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, MAX_GAMERS);
                synchronized.Clear();
            }

            LocalNetworkGamer local = session.LocalGamers[0];
            List<NetworkGamer> members = new List<NetworkGamer>(session.RemoteGamers);
            members.RemoveAll(m => synchronized.Contains(m));
            if (members.Count > 0 || local.IsDataAvailable)
            {
                target.startSynchronization();
                foreach (NetworkGamer member in members)
                {
                    synchronized.Add(member);
                    target.prepareForSending();
                    while (target.writeTransferRecord(writer))
                    {
                        local.SendData(writer, SendDataOptions.ReliableInOrder, member);
                    }
                }
                while (local.IsDataAvailable)
                {
                    NetworkGamer sender;
                    local.ReceiveData(reader, out sender);
                    target.readTransferRecord(reader);
                }
                target.endSynchronization();
            }
            base.Update(gameTime);
        }
    }
}
