/*
 * One high-score record: a gamertag, a height used as the score, a share flag, a version, and up
 * to Defines.NUM_STORED_OBJECTS integers describing stored objects plus their spacing. A record is
 * built from the live game or read back from a text or binary stream. The stream field order
 * matches the two write methods. compareTo orders records by height alone, and isLegal checks the
 * gamertag's length and characters and that height is not negative.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace Tower
{
    public class TopScoreEntry
    {
        private string mGamertag;
        public string Gamertag
        {
            get { return mGamertag; }
            set { mGamertag = value; }
        }

        private int mHeight;
        public int Height
        {
            get { return mHeight; }
        }

        private bool mIsLocalEntry;
        public bool IsLocalEntry
        {
            get { return mIsLocalEntry; }
            set { mIsLocalEntry = value; }
        }

        private float mObjectSpacing;
        public float ObjectSpacing
        {
            get { return mObjectSpacing; }
            set { mObjectSpacing = value; }
        }

        private int mRankAtLastPageFill;
        public int RankAtLastPageFill
        {
            get { return mRankAtLastPageFill; }
            set { mRankAtLastPageFill = value; }
        }

        private int version;
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        private bool mShouldShare;
        public bool ShouldShare
        {
            get { return mShouldShare; }
            set { mShouldShare = value; }
        }

        private byte mNumObjects;
        public byte NumObjects
        {
            get { return mNumObjects; }
            set { mNumObjects = value; }
        }

        private int[] mObjects = new int[Defines.NUM_STORED_OBJECTS];
        public int[] Objects
        {
            get { return mObjects; }
            set { mObjects = value; }
        }

        /// <summary>
        /// The game packs the objects into mObjects and mObjectSpacing and returns how many slots
        /// it filled.
        /// </summary>
        public TopScoreEntry(string gamertag, int ver, int score, bool bShare, DynamicObject objects)
        {
            mGamertag = gamertag;
            mHeight = score;
            mIsLocalEntry = true;
            mShouldShare = bShare;
            version = ver;
            mNumObjects = G.TheGame.StoreObjectData(mObjects, ref mObjectSpacing, objects);
        }

        /// <summary>
        /// Reads one value per line, in the order write(StreamWriter) emits them.
        /// </summary>
        public TopScoreEntry(StreamReader reader, bool isLocalEntry)
        {
            Gamertag = reader.ReadLine();
            version = G.ReadInt(reader);
            mHeight = G.ReadInt(reader);
            mShouldShare = G.ReadBool(reader);
            mNumObjects = G.ReadByte(reader);
            mObjectSpacing = G.ReadFloat(reader);

            // Every stored value is read, even past the array's capacity, so the stream stays
            // aligned for what follows. The count is then clamped: 12 stored values with a
            // capacity of 10 keep the first 10.
            for (int n = 0; n < mNumObjects; n++)
            {
                int value = G.ReadInt(reader);
                if (n < mObjects.Length)
                {
                    mObjects[n] = value;
                }
            }
            if (mNumObjects > mObjects.Length)
            {
                mNumObjects = (byte)mObjects.Length;
            }

            mIsLocalEntry = isLocalEntry;
        }

        public TopScoreEntry(BinaryReader reader, bool isLocalEntry)
        {
            Gamertag = reader.ReadString();
            version = reader.ReadInt32();
            mHeight = reader.ReadInt32();
            mShouldShare = reader.ReadBoolean();
            mNumObjects = reader.ReadByte();
            // Spacing is stored as a double and narrowed back to float, matching
            // write(BinaryWriter).
            mObjectSpacing = (float)reader.ReadDouble();

            for (int n = 0; n < mNumObjects; n++)
            {
                int value = reader.ReadInt32();
                if (n < mObjects.Length)
                {
                    mObjects[n] = value;
                }
            }
            if (mNumObjects > mObjects.Length)
            {
                mNumObjects = (byte)mObjects.Length;
            }

            mIsLocalEntry = isLocalEntry;
        }

        /// <summary>
        /// Returns -1, 0 or 1 by height alone. The gamertag plays no part, so records with equal
        /// heights compare equal.
        /// </summary>
        public int compareTo(TopScoreEntry other)
        {
            if(mHeight < other.mHeight)
            {
                return -1;
            }
            if (mHeight > other.mHeight)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Writes mNumObjects values after the header fields. The local flag and rank are not
        /// written, so readers take the local flag as a parameter.
        /// </summary>
        public void write(StreamWriter writer)
        {
            writer.WriteLine(mGamertag);
            writer.WriteLine(version);
            writer.WriteLine(mHeight);
            writer.WriteLine(mShouldShare);
            writer.WriteLine((int)mNumObjects);
            writer.WriteLine((double)mObjectSpacing);

            for (int n = 0; n < mNumObjects; n++)
            {
                writer.WriteLine(mObjects[n]);
            }
        }

        public void write(BinaryWriter writer)
        {
            writer.Write(mGamertag);
            writer.Write(version);
            writer.Write(mHeight);
            writer.Write(mShouldShare);
            writer.Write(mNumObjects);
            writer.Write((double)mObjectSpacing);

            for (int n = 0; n < mNumObjects; n++)
            {
                writer.Write(mObjects[n]);
            }
        }

        /// <summary>
        /// Legal means 1 to 15 characters of ASCII letters, digits or spaces, and a height of at
        /// least 0. "Ab 12" passes, while "a_b" or an empty name fails.
        /// </summary>
        public bool isLegal()
        {
            if (mGamertag == null || mGamertag.Length < 1 || mGamertag.Length > 15 || mHeight < 0)
            {
                return false;
            }
            for (int n = 0; n < mGamertag.Length; n++)
            {
                char c = mGamertag[n];
                if ((c != ' ') && (c < 'A' || c > 'Z') && (c < 'a' || c > 'z') && (c < '0' || c > '9'))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
