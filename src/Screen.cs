/*
 * Base for the game's scenes: subclasses override Init, LoadRelativityContent, Update and Draw,
 * and inherit the Messenger callbacks. The constructor builds one SpriteBatch from the game's
 * graphics device service, exposed by Batch and used by RenderOnePopup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower
{
	// multiple different scenes of a game
	public abstract class Screen : Messenger
	{
        protected Game game;
		protected SpriteBatch batch;
		
        public SpriteBatch Batch
        {
            get { return batch; }
        }
        
		public Screen(Game game)
		{
            this.game = game;
            // With a null game no SpriteBatch is created, so batch and Batch stay null.
            if (game != null)
            {
                IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)
                    game.Services.GetService(typeof(IGraphicsDeviceService));
                batch = new SpriteBatch(graphicsService.GraphicsDevice);
                
            }
            
		}
		
		/// Content calls
        public virtual void Init()
        {

        }

		public virtual void LoadRelativityContent()
		{
		}
		public void RenderOnePopup(Popup pop, GameTime time)
		{
			// Each popup gets its own Begin/End pair, so this must not be called while batch is
			// already between Begin and End.
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            pop.Render(batch, time);
            batch.End();
		}
		public virtual void Draw(GameTime gameTime)
		{
		}
		public virtual bool Update(GameTime gameTime, Game game)
		{
            return false;
		}
	}
}
