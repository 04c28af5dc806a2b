/*
 * Describes a level's setup: a name, a ground index, and up to five object types with amounts. It
 * writes or reads the setup as text, one value at a time in a fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace Tower
{
	public class LevelSetupInfo
	{		
		public const int MAX_OBJECT_TYPES = 5;
		public string Name;
		public int GroundIdx;
		public int NumObjectTypes;
		public int[] ObjectTypes = new int[MAX_OBJECT_TYPES];
		public int[] ObjectAmounts = new int[MAX_OBJECT_TYPES];
		
		public LevelSetupInfo()
		{
			NumObjectTypes = 0;
			// A new setup has no object types and ground index 1.
			GroundIdx = 1;
		}
		
		public void SaveWorldData(System.IO.StreamWriter sw)
		{
			G.Write(sw,this.Name);			
			G.Write(sw,this.GroundIdx);
			G.Write(sw,this.NumObjectTypes);
			// Only the first NumObjectTypes pairs are written, type then amount. LoadWorldData
			// reads them in the same order, so the two must change together, and the count must
			// stay within MAX_OBJECT_TYPES.
			for (int i = 0; i < this.NumObjectTypes; i++)
			{
				G.Write(sw,this.ObjectTypes[i]);
				G.Write(sw,this.ObjectAmounts[i]);
			}
		}
		
		public void LoadWorldData(System.IO.StreamReader sr)
		{
			this.Name = sr.ReadLine();
			this.GroundIdx = G.ReadInt(sr);
			this.NumObjectTypes = G.ReadInt(sr);
			for (int i = 0; i < this.NumObjectTypes; i++)
			{
				this.ObjectTypes[i] = G.ReadInt(sr);
				this.ObjectAmounts[i] = G.ReadInt(sr);
			}
		}
		
	}
}
