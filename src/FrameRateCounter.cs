/*
 * Counts drawn frames and, once per second of game time, publishes how many were drawn during that
 * second. Update only advances the clock and Draw both counts a frame and renders the last
 * published figure as small white text with a black drop shadow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace GrowingPains
{
    /// <summary>
    /// Shows the number of frames drawn in the most recent whole second.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        SpriteBatch spriteBatch;
        /// <summary>
        /// Figure on screen, replaced once per second by frameCounter.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        public FrameRateCounter(Game game)
            : base(game) {
            spriteBatch = new SpriteBatch(Global.graphics.GraphicsDevice);
        }

        public override void Update(GameTime gameTime) {
            elapsedTime += gameTime.ElapsedGameTime;

            // Subtracting one second instead of zeroing keeps the overshoot, so 1.016 s elapsed
            // leaves 0.016 s toward the next window.
            if (elapsedTime > TimeSpan.FromSeconds(1)) {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime) {
            // Counted in Draw, so the figure is frames drawn, not updates run.
            frameCounter++;

            string fps = string.Format("fps: {0}", frameRate);

            spriteBatch.Begin();
            // Nothing is drawn while the font is null; the black copy two pixels lower right acts
            // as the shadow.
            if (ContentStore.gamefont != null) {
                spriteBatch.DrawString(ContentStore.gamefont, fps, new Vector2(66, 66), Color.Black, 0, Vector2.Zero, 0.2f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(ContentStore.gamefont, fps, new Vector2(64, 64), Color.White, 0, Vector2.Zero, 0.2f, SpriteEffects.None, 0f);
            }
            spriteBatch.End();
        }
    }
}
