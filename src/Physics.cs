/*
 * Wraps a Farseer body built from a PhysicsInfo's collision shapes and draws its texture at the
 * body's position and rotation. Setup must run before Draw or Position, since both read the body.
 * Removed takes the body out of the world and reports any placement slot to the main screen. The
 * body's position is the texture's top-left corner, so GetCentrePosition rotates a half-size
 * offset, converted to physics units, to find the middle. AddExplosion uses that middle to place a
 * two-second explosion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;


namespace Tower
{
	public class Physics : DynamicObject
	{
		private Body       physicsBody;
		private Color      physicsColor;
		
		private Texture2D  texture;
		
		public Body PhysicsBody { get { return physicsBody; } set { physicsBody = value; } }
		
		public Vector2 Position { get { return physicsBody.Position; } }

		public Physics ()
		{
			physicsColor = Color.White;
			
			// Marks a physics block, unlike the -1 default.
			type = TYPE_PHYSICS;
		}
		
		
		public Vector2 GetCentrePosition()
		{
			if (texture == null)
			{
				return new Vector2(0, 0);
			}
		
			Vector2 ret = new Vector2(texture.Width * 0.5f * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS, texture.Height * 0.5f * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);
			
			Matrix worldMatrix;
			Matrix.CreateRotationZ(physicsBody.Rotation, out worldMatrix);

			ret = Vector2.Transform(ret, worldMatrix);
			
			return (physicsBody.Position + ret);
		}
		
        public override void Removed()
        {
            // A null body means Removed already ran or Setup never did, so repeat calls do
            // nothing.
            if (physicsBody == null)
            {
                return;
            }

            if (placeIdx >= 0)
            {
                G.MainScreen.PlacementRemoved(placeIdx);
            }

            G.MainScreen.World.RemoveBody(physicsBody);
            physicsBody = null;
        }

		public void AddExplosion()
		{
			AnimatableObject ao = new AnimatableObject();
			ao.Position         = GetCentrePosition();
			ao.SetupAnimatable(G.MainScreen.ExplosionTypes[0]);
			ao.LifeSpan         = 2.0f;
			G.MainScreen.AddDynamicObject(ao);
		}		
		
		
		public void Setup(PhysicsInfo info, Vector2 pos)
		{
			texture = info.TEXTURE;
			
			// The block itself is passed as the body's user data.
			physicsBody = BodyFactory.CreateCompoundPolygon(G.MainScreen.World, info.COLLISION, info.DENSITY, this);
			physicsBody.BodyType    = BodyType.Dynamic;
            physicsBody.Position = pos;
			physicsBody.Friction    = info.FRICTION;
			physicsBody.Restitution = info.RESTITUTION;
			physicsBody.AngularVelocity = 0;
			physicsBody.LinearVelocity  = new Vector2(0,0);
			physicsBody.CollisionCategories = Category.All;
			physicsBody.CollidesWith = Category.All;
		}


		/// <summary>
		/// Left empty so the base lifespan countdown never runs for blocks.
		/// </summary>
		public override void Update(GameTime gameTime) 
		{
		}

		public override void Draw(SpriteBatch batch, Vector2 drawOffset)
		{
			 Vector2 screenpos = (physicsBody.Position * G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS) - drawOffset;
			 
			 // Blocks whose screen X falls outside -720 to 2000 are not drawn.
			 if ((screenpos.X < -720) || (screenpos.X > 2000))
			 {
			 	return;
			 }
			 
			 batch.Draw(texture, 
			            screenpos,
			            null, 
			            physicsColor, 
			            physicsBody.Rotation, 
			            new Vector2(0, 0),
			            1f,
			            SpriteEffects.None, 
			            0);
		}		
	}	
}
