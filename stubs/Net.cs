// Stand-in for XNA's Net namespace (network sessions over Xbox LIVE, a game's server), which
// MonoGame does not have: only what the score sync manager calls. Sessions live in this
// process, so a session that one manager creates is found and joined by another manager in the
// same process, and each packet goes to its recipient's queue.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum SendDataOptions
    {
        ReliableInOrder
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class NetworkGamer
    {
        internal Queue<KeyValuePair<NetworkGamer, byte[]>> Inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        public bool IsDataAvailable { get { return Inbox.Count > 0; } }

        /// <summary>
        /// Sends what the writer holds and empties it.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            MemoryStream stream = (MemoryStream)data.BaseStream;
            data.Flush();
            recipient.Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, stream.ToArray()));
            stream.SetLength(0);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = Inbox.Dequeue();
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal List<NetworkGamer> Gamers = new List<NetworkGamer>();
    }

    public class NetworkSession : IDisposable
    {
        static List<AvailableNetworkSession> open = new List<AvailableNetworkSession>();

        AvailableNetworkSession joined;
        LocalNetworkGamer local = new LocalNetworkGamer();

        NetworkSession(AvailableNetworkSession session)
        {
            joined = session;
            session.Gamers.Add(local);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            AvailableNetworkSession session = new AvailableNetworkSession();
            open.Add(session);
            return new NetworkSession(session);
        }

        public static List<AvailableNetworkSession> Find(NetworkSessionType sessionType, int maxLocalGamers)
        {
            return new List<AvailableNetworkSession>(open);
        }

        public static NetworkSession Join(AvailableNetworkSession session)
        {
            return new NetworkSession(session);
        }

        public IList<LocalNetworkGamer> LocalGamers { get { return new LocalNetworkGamer[] { local }; } }

        public IList<NetworkGamer> RemoteGamers { get { return joined.Gamers.FindAll(g => g != local); } }

        /// <summary>
        /// Leaves the session; the last one out closes it.
        /// </summary>
        public void Dispose()
        {
            joined.Gamers.Remove(local);
            if (joined.Gamers.Count == 0)
            {
                open.Remove(joined);
            }
        }
    }
}
