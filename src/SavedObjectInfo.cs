/*
 * Holds one saved object's 2D position, rotation and placement value. A new instance has all three
 * at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Tower
{
	public class SavedObjectInfo
	{
		public Vector2 POSITION;
		public float ROTATION;
		public int PLACEMENT;
		
		public SavedObjectInfo()
		{
			// Vector2(0) sets both X and Y to zero.
			POSITION = new Vector2(0);
			ROTATION = 0.0f;
			PLACEMENT = 0;
		}
	}
}
