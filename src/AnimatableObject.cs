/*
 * Plays a looping frame animation at a position and rotation, and draws it centred on that
 * position. SetupAnimatable has to run before Update or Draw, because both read the animation it
 * stores. Update advances frames by elapsed time, then lets the base class count down any
 * lifespan.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
	public class AnimatableObject : DynamicObject
	{
		protected Vector2 position;
		protected float rotation;
		
		protected Animation anim;
		protected int currentFrame;
		
		protected float frameTimeRemaining;
		
		protected float width, height;
		
		public float Rotation { get { return rotation; } set { rotation = value; } }
		public Vector2 Position { get { return position; } set { position = value; } }

		public AnimatableObject ()
		{
			position         = new Vector2(0, 0);
			rotation         = 0;
			
			currentFrame     = 0;
			frameTimeRemaining = 0;
		}

		
		public void SetupAnimatable(global::Tower.Animation an)
		{
			anim = an;
	
			frameTimeRemaining = an.FrameLengths[0];
	
			width       = an.FrameTextures[0].Width;
			height      = an.FrameTextures[0].Height;
		}
		
		
		
		public override void Update(GameTime gameTime)
		{
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			
			frameTimeRemaining -= elapsed;		
			// Loops so that one long time step can skip several frames. With 0.1 s frames, 0.02 s
			// left and 0.25 s elapsed, the remainder goes -0.23, -0.13, -0.03, 0.07, which
			// advances three frames. Frame lengths must be positive for the loop to end.
			while (frameTimeRemaining < 0)
			{
				currentFrame++;
				if (currentFrame >= anim.NumFrames)
				{
					currentFrame = 0;
				}
			
				frameTimeRemaining += anim.FrameLengths[currentFrame];
			}
			

			base.Update(gameTime);
		}



		public Vector2 GetDrawPosition()
		{
			// The sprite is drawn from its top-left corner. So the half-size offset is rotated
			// with the sprite and added to the scaled position, which keeps the image centred on
			// position.
			Vector2 vorigin = new Vector2(-0.5f * width, -0.5f * height);
			
			Matrix worldMatrix;
			Matrix.CreateRotationZ(rotation, out worldMatrix);

			vorigin = Vector2.Transform(vorigin, worldMatrix);
			
			return ((position * G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS) + vorigin);
		}

		public override void Draw(SpriteBatch batch, Vector2 drawOffset)
		{
			batch.Draw(anim.FrameTextures[currentFrame], 
		               (GetDrawPosition() - drawOffset),
		               null,
		               Color.White,
		               rotation,
		               new Vector2(0f, 0f),
		               1,
		               SpriteEffects.None, 0);
		}
	}	
}
