/*
 * Base for scene objects, with Update and Draw hooks, link fields and an optional lifespan. When a
 * positive lifespan counts down to zero or below, Update asks G.MainScreen to remove the object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
	public class DynamicObject
	{
		public const int TYPE_PHYSICS = 0;

		protected DynamicObject next;
		protected DynamicObject previous;
		protected float         lifeSpan;
        protected int           type;
        protected int           placeIdx;

		public DynamicObject Next { get { return next; } set { next = value; } }
		public DynamicObject Previous { get { return previous; } set { previous = value; } }
        public int PlaceIdx { get { return placeIdx; } set { placeIdx = value; } }
        public int Type { get { return type; } set { type = value; } }



		public DynamicObject ()
		{
			next       = null;
			previous   = null;

			// A lifespan of -1, or any value not above zero, is never counted down.
			lifeSpan   = -1;
			type       = -1;
			// Physics.Removed only reports a placement when this is zero or more.
			placeIdx   = -1;
		}

		public float LifeSpan
		{
			get
			{
				return lifeSpan;
			}
			set
			{
				lifeSpan = value;
			}
		}


        public virtual void Removed()
        {
        }
		
		public virtual void Update(GameTime gameTime) 
		{
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (lifeSpan > 0)
			{
				lifeSpan -= elapsed;

				if (lifeSpan <= 0)
				{				
					G.MainScreen.RemoveDynamicObject(this);
				}
			}
		}
		
		public virtual void Draw(SpriteBatch batch, Vector2 drawOffset)
		{
		}
	}	
}
