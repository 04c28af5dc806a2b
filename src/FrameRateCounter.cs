/*
 * Shows frames per second as a drawable game component. Draw counts each rendered frame. Once more
 * than a second of game time has passed, Update publishes that count and restarts it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Tower
{
	public class FrameRateCounter : DrawableGameComponent
	{
		ContentManager content;
		SpriteBatch spriteBatch;
		SpriteFont spriteFont;

		int frameRate;
		int frameCounter;
		TimeSpan elapsedTime = TimeSpan.Zero;

		public FrameRateCounter(Game game)
			: base(game)
		{
			content = new ContentManager(game.Services);
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			spriteFont = content.Load<SpriteFont>("Content/Verdana14");
		}

		protected override void UnloadContent()
		{
			content.Unload();
		}

		public override void Update(GameTime gameTime)
		{
			elapsedTime += gameTime.ElapsedGameTime;

			if (elapsedTime > TimeSpan.FromSeconds(1))
			{
				// Subtracting one second, instead of zeroing, keeps the overshoot, so the
				// one-second windows do not drift.
				elapsedTime -= TimeSpan.FromSeconds(1);
				frameRate = frameCounter;
				frameCounter = 0;
			}
		}


		public override void Draw(GameTime gameTime)
		{
			frameCounter++;

			string fps = string.Format("fps: {0}", frameRate);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// Drawing black one pixel off and then white on top gives the text a drop shadow.
			spriteBatch.DrawString(spriteFont, fps, new Vector2(33, 33), Color.Black);
			spriteBatch.DrawString(spriteFont, fps, new Vector2(32, 32), Color.White);

			spriteBatch.End();
		}
	}
}
