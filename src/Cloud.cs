/*
 * Moves one textured cloud sideways at a constant speed and draws it. Update advances the position
 * and wraps it back to the left bound at a random height once it passes the right bound. Render
 * converts that physics-space position to screen pixels and skips clouds outside a fixed
 * horizontal range.
 */
namespace Tower
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Media;

    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Factories;

    public class Cloud
    {
        Texture2D texture;
        Vector2 position;

        float speed;
        float scale;

        float maxPos;
        float minPos;
        float maxYPos;

        public Cloud(Texture2D tex, Vector2 pos, float spd, float sc, float minX, float maxX, float maxY)
        {
            texture = tex;
            position = pos;

            speed = spd;

            // The bounds are widened by CLOUD_OFFSET, which is read only here: with minX 0, maxX
            // 100 and an offset of 150, the cloud wraps from beyond 250 back to -150.
            maxPos = maxX + Defines.CLOUD_OFFSET;
            minPos = minX - Defines.CLOUD_OFFSET;
            maxYPos = maxY;

            scale = sc;
        }

        public void Update(float elapsed)
        {
            position += new Vector2(elapsed * speed, 0);

            if (position.X > maxPos)
            {
                float y = (float)G.TheGame.GeneralRandom.NextDouble() * maxYPos;
                // Any overshoot past maxPos is dropped, and the new y lies in (-maxYPos, 0].
                position = new Vector2(minPos, -y);
            }
        }

        public void Render(SpriteBatch batch, Vector2 drawOffset)
        {
            Vector2 newPos = position * G.GameSettings.SCALE_PHYSICS_TO_GRAPHICS - drawOffset;

            // Culls on X only, using the fixed bounds after drawOffset has been subtracted.
            if (newPos.X < -720 || newPos.X > 2000)
                return;

            // The size is the texture's pixel size times scale, truncated to int; opaque white
            // draws the texture untinted.
            Rectangle rect = new Rectangle((int)newPos.X, (int)newPos.Y, (int)(texture.Width * scale), (int)(texture.Height * scale));
            batch.Draw(texture, rect, new Color(255, 255, 255, 255));
        }
    }
}
