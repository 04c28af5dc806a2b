using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tower
{
    /// <summary>
    /// Shown when an exception ends the game: its message and stack trace stay on screen until
    /// Back (Escape) is pressed.
    /// </summary>
    public class CrashDebugGame : Game
    {
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private readonly Exception exception;

        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;
            // MonoGame (DesktopGL) keeps the ended game's GL context to delete later and its
            // glViewport, glScissor and glMakeCurrent entry points, all from the GL library that SDL
            // unloaded with the game's window: forgotten here, this second game loads its own.
            BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", statics).GetValue(null)).Clear();
            Type gl = typeof(Game).Assembly.GetType("MonoGame.OpenGL.GL");
            foreach (string entryPoint in new string[] { "Viewport", "Scissor", "MakeCurrent" })
            {
                gl.GetField(entryPoint, statics).SetValue(null, null);
            }
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Fonts/mainFont");
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Exit();
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "**** CRASH LOG ****", new Vector2(60f, 40f), Color.White);
            spriteBatch.DrawString(font, "Press Back to Exit", new Vector2(60f, 80f), Color.White);
            spriteBatch.DrawString(font, exception.Message + "\n" + exception.StackTrace, new Vector2(60f, 140f), Color.White, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
