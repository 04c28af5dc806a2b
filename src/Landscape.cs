/*
 * Loads a landscape made of numbered floor screens, 1280 pixels each, and turns each into physics
 * geometry. It counts the screen textures in a landscape directory and loads each texture. It
 * traces that texture, or a matching collision texture, into convex polygons scaled to physics
 * units. It then adds one compound body per screen to the physics world and draws whichever
 * screens the draw offset shows. LoadLandscape must run first, since it sizes the per-screen
 * arrays that the other methods index.
 */
using System.Collections.Generic;
using System.IO;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
	public class Landscape
	{
		/// <summary>
		/// Per-screen arrays, sized to the screen count by LoadLandscape and indexed by screen
		/// number.
		/// </summary>
		Texture2D[] levelScreens;
		List<Vertices>[] collisionList;
		Body[] anchorBody;

		int screensAcross;
		float minX;
		float maxX;
		float maxY;
		float maxYBoom;
		float centreX;

		public float MinX { get { return minX; } }
		public float MaxX { get { return maxX; } }
		public float MaxY { get { return maxY; } }
		public float MaxYBoom { get { return maxYBoom; } }
		public float CentreX { get { return centreX; } }

		public Landscape()
		{
			screensAcross = 0;
			maxY = 36f;
			minX = 64f;
			maxX = 64f;
			centreX = 64f;
			maxYBoom = 36f;
		}

		public void FindNumScreens(string dir)
		{
			// Counts Floor0, Floor1 and so on upward, stopping at the first missing file, so a gap
			// in the numbering ends the count.
			screensAcross = 0;
			string path = G.ContentManager.RootDirectory + "/" + dir + "/" + "Floor" + screensAcross;
			while (File.Exists(path + ".xnb"))
			{
				screensAcross++;
				path = G.ContentManager.RootDirectory + "/" + dir + "/" + "Floor" + screensAcross;
			}
			if (screensAcross < 2)
			{
				maxX = 64f;
			}
			else
			{
				// With three screens, maxX = 128 * 3 - 64 = 320, and centreX becomes (320 + 64) /
				// 2 = 192.
				maxX = (128f * screensAcross) - 64f;
			}
			centreX = 0.5f * (maxX + minX);
		}

		public void LoadFloorScreen(string dir, int idx)
		{
			string path = dir + "/" + "Floor" + idx;
			levelScreens[idx] = G.TheGame.Content.Load<Texture2D>(path);
			Texture2D collisionTexture = levelScreens[idx];

			// The existence check needs the path on disk under the content root, while Load takes
			// the path relative to that root.
			string colpath = G.ContentManager.RootDirectory + "/" + dir + "/" + "Floor" + idx + "Collision";
			if (File.Exists(colpath + ".xnb"))
			{
				collisionTexture = G.TheGame.Content.Load<Texture2D>(path + "Collision");
			}

			uint[] data = new uint[collisionTexture.Width * collisionTexture.Height];
			collisionTexture.GetData(data);

			// The outlines are split into convex pieces: the first outline's pieces start the list
			// and the other outlines' pieces are appended to it.
			List<Vertices> source = PolygonTools.CreatePolygon(data, collisionTexture.Width, 2f,
				246, true, false);
			collisionList[idx] = BayazitDecomposer.ConvexPartition(source[0]);
			for (int ii = 1; ii < source.Count; ii++)
			{
				List<Vertices> listToDecompose = BayazitDecomposer.ConvexPartition(source[ii]);
				for (int jj = 0; jj < listToDecompose.Count; jj++)
					collisionList[idx].Add(listToDecompose[jj]);
			}

			// Scale the geometry
			//	Find the right amount to scale the screen by
			Vector2 scale = new Vector2(G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS, G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);

			foreach (Vertices vertices in collisionList[idx])
				vertices.Scale(ref scale);
		}

		// If we need more memory management, then we should load/unload the physics geometry when it is added/removed
		// However, doing so might cause problems fro rovers and bombs in motion
		public void AddScreenToWorld(int i)
		{
			// Needs collisionList[i] from LoadFloorScreen; screen i is placed 1280 * i pixels
			// across, converted to physics units.
			anchorBody[i] = BodyFactory.CreateCompoundPolygon(G.MainScreen.World, collisionList[i], 10f);
			anchorBody[i].CollisionCategories = Category.Cat1;
			anchorBody[i].CollidesWith = Category.All;
			anchorBody[i].Friction = 1f;
			anchorBody[i].Position = new Vector2((1280f * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS) * i, 0f);
		}

		public void RemoveScreenFromWorld(int i)
		{
			// Only the body is removed; collisionList keeps the polygons, so the screen can be
			// added again.
			G.MainScreen.World.RemoveBody(anchorBody[i]);
		}

		public void AddAllScreensToWorld()
		{
			for (int ii = 0; ii < screensAcross; ii++)
			{
				AddScreenToWorld(ii);
			}
		}
		public void RemoveAllScreensFromWorld()
		{
			for (int ii = 0; ii < screensAcross; ii++)
			{
				RemoveScreenFromWorld(ii);
			}
		}

		public void LoadLandscape(int idx)
		{
			string dir = "Landscapes/Landscape";
			// Zero-pads the number: idx 3 gives Landscape03, and idx 12 gives Landscape12.
			if (idx < 10)
				dir = dir + "0";
			dir = dir + idx;

			FindNumScreens(dir);
			// With no screens found, this returns before the arrays are replaced, so any earlier
			// ones stay.
			if (screensAcross < 1)
				return;
			levelScreens    = new Texture2D[screensAcross];
			collisionList   = new List<Vertices>[screensAcross];
			anchorBody      = new Body[screensAcross];

			for (int ii = 0; ii < screensAcross; ii++)
			{
				LoadFloorScreen(dir, ii);
			}

			if (idx == 7 || idx == 8)
			{
				maxYBoom = 60f;
			}
			else
			{
				maxYBoom = 36f;
			}
		}

		/// <summary>
		/// Draws the screen under the offset and the next one. For an offset X of 1500, scr_x = 1
		/// and x_off = 220, so screen 1 is drawn at -220 and screen 2 at 1060, if it exists.
		/// </summary>
		public void Draw(SpriteBatch batch, Vector2 drawOffset)
		{
			int off_x = (int)drawOffset.X;
			int off_y = (int)drawOffset.Y;
			int scr_x = off_x / 1280;

			if (scr_x >= screensAcross)
				return;

			int x_off = off_x - 1280 * scr_x;

			Rectangle box = new Rectangle(-x_off, -off_y, 1280, 720);
			batch.Draw(levelScreens[scr_x], box, Color.White);

			int scr1 = scr_x + 1;

			if (scr1 >= screensAcross)
				return;

			Rectangle box2 = new Rectangle(1280 - x_off, -off_y, 1280, 720);
			batch.Draw(levelScreens[scr1], box2, Color.White);
		}
	}
}
