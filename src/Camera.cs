/*
 * Holds the 3D camera state: a position, a look-at point, and the projection and view matrices.
 * Nothing here computes the matrices, so callers must set them; until then they stay zeroed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tower
{
	public class Camera
	{
		/// <summary>
		/// Starts 60 up and 120 back, looking at the origin.
		/// </summary>
		private Vector3 cameraPosition = new Vector3(0.0f, 60.0f, 120.0f);
		private Vector3 cameraLookAt = new Vector3(0.0f, 0.0f, 0.0f);
		private Matrix cameraProjectionMatrix;
		private Matrix cameraViewMatrix;

		public Vector3 CameraPosition
		{
			get { return cameraPosition; }
			set { cameraPosition = value; }
		}

		public Vector3 CameraLookAt
		{
			get { return cameraLookAt; }
			set { cameraLookAt = value; }
		}

		public Matrix CameraProjectionMatrix
		{
			get { return cameraProjectionMatrix; }
			set { cameraProjectionMatrix = value; }
		}

		public Matrix CameraViewMatrix
		{
			get { return cameraViewMatrix; }
			set { cameraViewMatrix = value; }
		}
	}
}
