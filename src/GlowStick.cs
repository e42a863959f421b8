/*
 * A collectible glow stick. Each tick it checks for contact with the player, and on a hit it plays
 * a sound, bursts into five GlowBlobs, starts a map ripple, nudges the background hue and disables
 * itself. Until then it sways and cycles its colour in Draw, using the shared glowstick effect
 * that DrawAll sets up with the projection and map view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System;
using System.IO;

namespace GrowingPains
{
    class GlowStick: GameObject
    {
        const int GLOWSTICK_COUNT = 120;
        const int PRIM_COUNT = 2;
        const int VERTEX_COUNT = 4;
        const int INDEX_COUNT = 6;

        /// <summary>
        /// One buffer of GLOWSTICK_COUNT quads, 0.7 wide by 1 tall, built by StaticInit with each
        /// slot number in z.
        /// </summary>
        static Instances<VertexPosition> instances;

        Player player;

        public static void StaticInit()
        {
            VertexPosition[] vertices = new VertexPosition[GLOWSTICK_COUNT * VERTEX_COUNT];
            short[] indices = new short[GLOWSTICK_COUNT * INDEX_COUNT];

            for (int i = 0; i < GLOWSTICK_COUNT; i++)
            {
                int vi = i * VERTEX_COUNT;
                int ii = i * INDEX_COUNT;

                vertices[vi] = new VertexPosition(new Vector3(-0.35f, -0.5f, i));
                vertices[vi + 1] = new VertexPosition(new Vector3(0.35f, -0.5f, i));
                vertices[vi + 2] = new VertexPosition(new Vector3(-0.35f, 0.5f, i));
                vertices[vi + 3] = new VertexPosition(new Vector3(0.35f, 0.5f, i));

                indices[ii + 0] = (short)(vi + 0);
                indices[ii + 1] = (short)(vi + 1);
                indices[ii + 2] = (short)(vi + 2);
                indices[ii + 3] = (short)(vi + 1);
                indices[ii + 4] = (short)(vi + 3);
                indices[ii + 5] = (short)(vi + 2);
            }

            instances = new Instances<VertexPosition>(vertices, indices, VERTEX_COUNT, INDEX_COUNT, GLOWSTICK_COUNT);
        }

        public static void Reset()
        {
            instances.Reset();
        }

        public static void DrawAll(Map map)
        {
            Effect effect = ContentStore.Effects.glowstick;
            effect.Parameters["Projection"].SetValue(Global.projection);
            effect.Parameters["View"].SetValue(map.GetView());

            instances.DrawAll(effect, PrimitiveType.TriangleList);
        }

        public GlowStick(BinaryReader reader, Player player) : base(ObjectType.GlowStick, reader)
        {
            this.player = player;
        }

        public override void Update(Map map, Objects objects)
        {
            if (Hit(player))
            {
                Sound.PlaySound("Collect");

                LaunchGlowBlobs();

                map.NewRipple(Centre, scale.Y);

                Colors.NudgeBgHue();

                flags |= Flags.Disabled;
            }

            base.Update(map, objects);
        }

        void LaunchGlowBlobs()
        {
            int count = 5;
            // Five blobs are spaced 2π/5 (72°) apart from a random start angle, all at speed 0.5
            // and a quarter of the stick's size.
            float startangle = Global.RndFloat(MathHelper.TwoPi);
            float dist = 2.5f + Global.RndFloat();

            float hue = Global.RndFloat(MathHelper.TwoPi);
            for (int i = 0; i < count; i++)
            {
                float ang = startangle + i * MathHelper.TwoPi / count;
                Vector2 vector = Global.AngleDistToVector(ang, 0.5f);
                // All blobs from one stick share the same hue and gravity angle (2.5-3.5, roughly down).
                GlowBlob.New(Centre, scale / 4f, vector, dist, hue);
            }
        }

        public override void Draw(Map map)
        {
            Effect effect = ContentStore.Effects.glowstick;

            // Sways up to ±0.8 radians. The phase and the hue both shift with x measured in stick
            // widths, so neighbouring sticks move and colour out of step: a stick one width to the
            // right is 0.1 ahead in phase and 0.2 behind in hue.
            float angle = 0.8f * (float)Math.Sin(0.1f * Global.ticker + 0.1f * pos.X / scale.X);
            float hue = 0.1f * Global.ticker - 0.2f * pos.X / scale.X;

            // Passes hue, 1, the stick height and 0 in the vector, with width as the scale
            // argument.
            instances.Draw(Centre, angle, scale.X, new Vector4(hue, 1, scale.Y, 0));

            base.Draw(map);
        }
    }
}
