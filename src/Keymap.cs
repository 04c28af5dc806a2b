using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Tower
{
	// This class exists for binding keys to the game, it is NOT fully incorporated, it's sort of a semi -Handling class.

	class Keymap
	{
		private Dictionary<GamePadKeys, List<Keys>> bindings;

		public Keymap()
		{
			bindings = new Dictionary<GamePadKeys, List<Keys>>();
		}

		/// <summary>
		/// Replaces any earlier binding, so each pad key holds a list with exactly one key.
		/// </summary>
		public void Add(GamePadKeys gk, Keys k)
		{
			List<Keys> lk = new List<Keys>();
			lk.Add(k);
			if (bindings.ContainsKey(gk))
			{
				bindings.Remove(gk);
				bindings.Add(gk, lk);
			}
			else
			{
				bindings.Add(gk, lk);
			}

		}

		public Keys Get(GamePadKeys gk)
		{
			// Throws if the pad key was never added.
			return bindings[gk][0];
		}

	}
}
