/*
 * Draws a ring of counter icons at the top right of the screen: collected ones use the second
 * texture, the rest the first. SetTotal sets the count and resets progress, Add marks one more
 * collected, and each Update turns the ring with a damped spring toward the newest collected
 * counter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    static class Counters
    {
        static SpriteBatch batch;
        static int current, total;

        static float angle, anglevec;

        static Counters()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
        }

        public static void SetTotal(int total)
        {
            current = 0;
            Counters.total = total;
            // Starts the ring one slot before the first counter, e.g. total 4 gives -pi/2, so the
            // first Add makes it swing forward.
            angle = CounterAngle(-1);
            anglevec = 0.0f;
        }

        public static void Add()
        {
            current++;
        }

        public static void Update()
        {
            angle += anglevec;
            // Spring pull of 4% of the gap to the newest counter's angle, then 8% damping; e.g.
            // angle 0, target pi/2 gives 0.0628, then 0.0578.
            anglevec += (CounterAngle(current - 1) - angle) * 0.04f;
            anglevec *= 0.92f;
        }

        public static void Draw()
        {
            Vector2 pos = new Vector2(Global.screenWidth * 0.85f, Global.screenHeight * 0.125f);

            batch.Begin();
            for (int i = 0; i < total; i++)
            {
                GameTex tex;
                if (i < current)
                    tex = ContentStore.counter[1];
                else
                    tex = ContentStore.counter[0];

                // Measured against the ring's angle, so the newest collected counter settles at
                // angle zero.
                float a = CounterAngle(i) - angle;
                Vector2 p = Global.AngleDistToVector(a, Global.ScaleToScreen(64.0f));

                tex.Draw(batch, pos + p, Color.White, 0.0f, tex.Centre, Global.ScaleToScreen(1.0f), SpriteEffects.None, 0.0f);
            }
            batch.End();
        }

        static float CounterAngle(int i)
        {
            return i * MathHelper.TwoPi / total;
        }
    }
}
