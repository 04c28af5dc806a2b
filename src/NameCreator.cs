/*
 * Builds random place names from a table of syllables, using the capitalised form of a syllable to
 * start each name and then adding an optional ending.
 */
using System;

namespace Tower
{
	public class NameCreator
	{
		/// <summary>
		/// Both tables share this length and order, so index i is the same syllable in either case.
		/// </summary>
		private const int numA = 22;
		private string[] PartsA = new string[numA];
		private string[] PartsACap = new string[numA];
		// could have lots of arrays of parts for different styles.

		public NameCreator()
		{
			PartsA[0] = "baa";
			PartsA[1] = "la";
			PartsA[2] = "too";
			PartsA[3] = "ca";
			PartsA[4] = "de";
			PartsA[5] = "el";
			PartsA[6] = "fa";
			PartsA[7] = "ge";
			PartsA[8] = "ha";
			PartsA[9] = "jo";
			PartsA[10] = "ke";
			PartsA[11] = "le";
			PartsA[12] = "mo";
			PartsA[13] = "ma";
			PartsA[14] = "ni";
			PartsA[15] = "oo";
			PartsA[16] = "pes";
			PartsA[17] = "re";
			PartsA[18] = "soo";
			PartsA[19] = "ta";
			PartsA[20] = "vo";
			PartsA[21] = "zaa";

			PartsACap[0] = "Baa";
			PartsACap[1] = "La";
			PartsACap[2] = "Too";
			PartsACap[3] = "Ca";
			PartsACap[4] = "De";
			PartsACap[5] = "El";
			PartsACap[6] = "Fa";
			PartsACap[7] = "Ge";
			PartsACap[8] = "Ha";
			PartsACap[9] = "Jo";
			PartsACap[10] = "Ke";
			PartsACap[11] = "Le";
			PartsACap[12] = "Mo";
			PartsACap[13] = "Ma";
			PartsACap[14] = "Ni";
			PartsACap[15] = "Oo";
			PartsACap[16] = "Pes";
			PartsACap[17] = "Re";
			PartsACap[18] = "Soo";
			PartsACap[19] = "Ta";
			PartsACap[20] = "Vo";
			PartsACap[21] = "Zaa";

		}

		public string CreateLandName(Random randGen)
		{
			int ii;
			string ret = "";
			// Next(1, 4) excludes 4, so one to three lowercase syllables follow the capitalised
			// one; for example, Ca, jo and le with the land ending give Cajoleland.
			int numParts = randGen.Next(1, 4);

			int idx = randGen.Next(0, numA);
			ret = ret + PartsACap[idx];
			for (ii = 0; ii < numParts; ii++)
			{
				idx = randGen.Next(0, numA);
				ret = ret + PartsA[idx];
			}

			// Decide if there is an ending tacked on (instead of random ones)
			// could use different styles for nations here
			float endingChance = (float)randGen.NextDouble();
			if (endingChance < 0.1f)
			{
				ret = ret + "via";
			}
			else if (endingChance < 0.6f)
			{
				ret = ret + "land";
			}
			else if (endingChance < 0.7f)
			{
				ret = ret + "a";
			}
			else if (endingChance < 0.8f)
			{
				ret = ret + "ey";
			}
			return ret;
		}
	}
}
