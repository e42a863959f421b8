/*
 * Draws a texture at the screen origin through the "Circle" technique of the circletrans effect,
 * with a caller-given radius. One sprite batch is made in the static constructor and reused on
 * every call, so the graphics device must exist before the class is first used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    static class Effect_Circle
    {
        static SpriteBatch batch;

        static Effect_Circle()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
        }

        public static void Apply(Texture2D maintex, float radius)
        {
            Effect effect = ContentStore.Effects.circletrans;
            effect.CurrentTechnique = effect.Techniques["Circle"];
            effect.Parameters["Radius"].SetValue(radius);

            // The effect is passed to Begin, so every sprite drawn before End goes through the
            // Circle technique with the radius just set.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
            batch.Draw(maintex, Vector2.Zero, Color.White);
            batch.End();
        }
    }
}
