/*
 * Keeps campaign progress and the voice, hint and music state across sessions as five 32-bit
 * integers in one binary file. Load and Save handle the values in the same fixed order, which
 * differs from the field declaration order. Both return early when storage is unavailable, leaving
 * the in-memory values unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.SamplesFramework;
using System.IO;

namespace Tower
{
    public class PersistentInfo
    {
        public int SinglePlayerLevelsCompleted;
        public int VoicePlayed;
        public int HintsCompleted;
        public int NextMusic;
        public int OnlineVoicePlayed;

        /// <summary>
        /// A value of -1 in the voice fields means that voice line has not played yet; the screens
        /// compare against these values to play each line once.
        /// </summary>
        public PersistentInfo()
        {
            SinglePlayerLevelsCompleted = 0;
            VoicePlayed = -1;
            HintsCompleted = 0;
            NextMusic = 1;
            OnlineVoicePlayed = -1;
        }

        public void Load()
        {
            bool CanSave =PlayerIndexExtensions.CanSaveOrLoadGame();
            if (!CanSave)
            {
                return;
            }

            using StorageContainer container = G.OpenContainer(G.StorageDevice, Defines.CONTAINER_NAME);

            // If the file is missing, the constructor defaults remain. A file holding fewer than
            // five integers makes ReadInt32 throw.
            if (container.FileExists(Defines.PERSIST_NAME))
            {
                using (Stream stream = container.OpenFile(Defines.PERSIST_NAME, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader input = new BinaryReader(stream);
                    SinglePlayerLevelsCompleted = input.ReadInt32();
                    HintsCompleted = input.ReadInt32();
                    NextMusic = input.ReadInt32();
                    VoicePlayed = input.ReadInt32();
                    OnlineVoicePlayed = input.ReadInt32();
                    input.Close();
                }
            }
        }

        public void Save()
        {
            bool CanSave =PlayerIndexExtensions.CanSaveOrLoadGame();
            if (!CanSave)
            {
                return;
            }

            using StorageContainer container = G.OpenContainer(G.StorageDevice, Defines.CONTAINER_NAME);

            // The write order here must match the order in which Load reads the values.
            using (Stream stream = container.CreateFile(Defines.PERSIST_NAME))
            {
                BinaryWriter output = new BinaryWriter(stream);
                output.Write(SinglePlayerLevelsCompleted);
                output.Write(HintsCompleted);
                output.Write(NextMusic);
                output.Write(VoicePlayed);
                output.Write(OnlineVoicePlayed);

                output.Close();
            }
        }
    }
}
