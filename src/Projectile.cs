/*
 * A projectile flying in a straight line: a gravity-free circular body whose velocity is reapplied
 * every Update, with the sprite position and rotation copied from the body. It explodes and
 * removes itself on its first collision. Otherwise it does so after three seconds, though the
 * explosion then shows only if its Y is above 0. Destroy takes the body out of the world and the
 * object off the main screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Tower
{
	public class Projectile : AnimatableObject
	{
        public const int FLAG_HITPLAYER         = 0x1;
        public const int FLAG_HITENEMY          = 0x2;
        public const int FLAG_HITBULLETS        = 0x4;

		protected Body       controlBody;
		
		protected Vector2 velocity;
		
		protected float healthPerHit;
		
		protected float timeremaining;

        protected int projectileFlags;

        
		public Vector2 Velocity { get { return velocity; } set { velocity = value; } }
		public float HealthPerHit { get { return healthPerHit; } set { healthPerHit = value; } }

		public Projectile ()
		{
			healthPerHit = 1;
		
			timeremaining = 3;
		}

		
		public bool MyOnCollision(Fixture f1, Fixture f2, Contact contact)
		{
			// Once Destroy has run the field is null, so a later callback skips the explosion and
			// removal; returning true lets the contact proceed.
			if (controlBody == null)
			{
				return true;
			}
		
			AddExplosion();
			
			Destroy();
			
			return true;
		}

		public void SetupProjectile(Vector2 Pos, Vector2 vel, float radius, float density, int flags)
		{		
			float sca = (radius * G.GameSettings.SCALE_GRAPHICS_TO_PHYSICS);

			controlBody = BodyFactory.CreateBody(G.MainScreen.World); 						
			
			Fixture fix = FixtureFactory.AttachCircle(sca, density, controlBody);
			fix.OnCollision += MyOnCollision;

			controlBody.BodyType = BodyType.Dynamic;
			controlBody.Position = Pos;
			controlBody.IgnoreGravity = true;
			controlBody.CollisionCategories = Category.Cat5;

			// Starts from all categories and removes those the flags don't allow. With only
			// FLAG_HITENEMY set, Cat2, Cat3 and Cat5 are removed, so it hits enemies and every
			// other category.
			Category collidesWith = Category.All;
					
			if ((flags & FLAG_HITPLAYER) == 0)
			{
				collidesWith &= ~Category.Cat2;
				collidesWith &= ~Category.Cat3;
			}
			
			if ((flags & FLAG_HITENEMY) == 0)
			{
				collidesWith &= ~Category.Cat4;
			}
		
            if ((flags & FLAG_HITBULLETS) == 0)
            {
                collidesWith &= ~Category.Cat5;
            }
		
            controlBody.CollidesWith = collidesWith;
			
			controlBody.LinearVelocity = vel;
			velocity                   = vel;
			
            projectileFlags            = flags;
		}

		public void AddExplosion()
		{
			AnimatableObject ao = new AnimatableObject();
			ao.Position = this.position;
			ao.SetupAnimatable(G.MainScreen.ExplosionTypes[0]);
			ao.LifeSpan = 2.0f;
			G.MainScreen.AddDynamicObject(ao);
		}

		public void Destroy()
		{
			if (controlBody != null)
			{
				G.MainScreen.World.RemoveBody(controlBody);				
			}
			
			controlBody = null;
			G.MainScreen.RemoveDynamicObject(this);
		}

		public override void Update(GameTime gameTime)
		{
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;


			if (controlBody != null)
			{
				// Reapplying the stored velocity keeps speed and direction fixed whatever the
				// physics step did.
				controlBody.LinearVelocity = velocity;
				position = controlBody.Position;

				
				Vector2 vel = velocity;
				
				vel.Normalize();
				
				// Acos gives 0 to π, so the angle is mirrored when Y is not positive. For example,
				// velocity (0, -1) gives acos(0) = π/2, which is stored as 2π - π/2 = 3π/2.
				if (vel.Y > 0)
				{
					controlBody.Rotation = (float)Math.Acos(vel.X); // Rotate the right way
				}
				else
				{
					controlBody.Rotation = (float)((2 * Math.PI) - Math.Acos(vel.X)); // Rotate the other way
				}
				
				
				rotation = controlBody.Rotation;
			}
			
			timeremaining -= elapsed;
			if (timeremaining < 0)
			{
				if (position.Y > 0)
				{
					AddExplosion();
				}
				
				Destroy();
			}
			
			base.Update(gameTime);
		}	
	}
}
