using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Net;

namespace Tower
{
    /// <summary>
    /// One list of best entries per tile, highest first. It is also what the sync manager shares:
    /// the entries marked to share go out, and legal entries that come in join the lists as
    /// non-local entries.
    /// </summary>
    public class TopScoreListContainer : IOnlineSyncTarget
    {
        /// <summary>
        /// Frames G counts, off the main screen, before it saves lists that a synchronization
        /// changed.
        /// </summary>
        public const int SAVE_DELAY_FRAMES = 60;

        private List<TopScoreEntry>[] mLists;
        private int mEntriesPerList;

        private List<int> mSendLists = new List<int>();
        private List<TopScoreEntry> mSendEntries = new List<TopScoreEntry>();
        private int mSendIdx;
        private bool mChanged;

        public TopScoreListContainer(int lists, int entriesPerList)
        {
            mEntriesPerList = entriesPerList;
            mLists = new List<TopScoreEntry>[lists];
            for (int i = 0; i < lists; i++)
            {
                mLists[i] = new List<TopScoreEntry>();
            }
        }

        /// <summary>
        /// Reads what save writes, in the same order.
        /// </summary>
        public TopScoreListContainer(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32())
        {
            for (int i = 0; i < mLists.Length; i++)
            {
                int count = reader.ReadInt32();
                for (int n = 0; n < count; n++)
                {
                    bool isLocalEntry = reader.ReadBoolean();
                    mLists[i].Add(new TopScoreEntry(reader, isLocalEntry));
                }
            }
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(mLists.Length);
            writer.Write(mEntriesPerList);
            foreach (List<TopScoreEntry> list in mLists)
            {
                writer.Write(list.Count);
                foreach (TopScoreEntry entry in list)
                {
                    writer.Write(entry.IsLocalEntry);
                    entry.write(writer);
                }
            }
        }

        public TopScoreEntry GetTopEntry(int list)
        {
            return mLists[list].Count > 0 ? mLists[list][0] : null;
        }

        /// <summary>
        /// With a manager, an entry to share goes to the other players; a null manager keeps it
        /// local.
        /// </summary>
        public void addEntry(int list, TopScoreEntry entry, OnlineDataSyncManager manager)
        {
            insertEntry(list, entry);
            if (manager != null && entry.ShouldShare)
            {
                manager.shareNewEntry();
            }
        }

        /// <summary>
        /// An entry goes after those it does not beat, and the list keeps only its first
        /// mEntriesPerList. Returns whether the entry was kept.
        /// </summary>
        private bool insertEntry(int list, TopScoreEntry entry)
        {
            List<TopScoreEntry> entries = mLists[list];
            int at = 0;
            while (at < entries.Count && entries[at].compareTo(entry) >= 0)
            {
                at++;
            }
            if (at >= mEntriesPerList)
            {
                return false;
            }
            entries.Insert(at, entry);
            if (entries.Count > mEntriesPerList)
            {
                entries.RemoveAt(mEntriesPerList);
            }
            return true;
        }

        public void startSynchronization()
        {
            mChanged = false;
        }

        public void endSynchronization()
        {
            if (mChanged)
            {
                G.TheGame.HighscoreSaveTimer = SAVE_DELAY_FRAMES;
            }
        }

        public void prepareForSending()
        {
            mSendLists.Clear();
            mSendEntries.Clear();
            mSendIdx = 0;
            for (int i = 0; i < mLists.Length; i++)
            {
                foreach (TopScoreEntry entry in mLists[i])
                {
                    if (entry.ShouldShare)
                    {
                        mSendLists.Add(i);
                        mSendEntries.Add(entry);
                    }
                }
            }
        }

        public bool writeTransferRecord(PacketWriter writer)
        {
            if (mSendIdx >= mSendEntries.Count)
            {
                return false;
            }
            writer.Write(mSendLists[mSendIdx]);
            mSendEntries[mSendIdx].write(writer);
            mSendIdx++;
            return true;
        }

        /// <summary>
        /// A new top of an online list is announced through G.NewScore.
        /// </summary>
        public bool readTransferRecord(PacketReader reader)
        {
            int list = reader.ReadInt32();
            TopScoreEntry entry = new TopScoreEntry(reader, false);
            if (!entry.isLegal() || !insertEntry(list, entry))
            {
                return false;
            }
            mChanged = true;
            if (GetTopEntry(list) == entry)
            {
                G.NewScore(list, entry);
            }
            return true;
        }
    }
}
