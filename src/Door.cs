/*
 * A door that blocks the player until enough glow sticks are collected, then stretches open and
 * fades. Setup fixes the threshold, and Update compares it with the running total each tick. Once
 * the total is met, the door drops Flags.Solid, plays a sound and moves from Normal to Opening to
 * FadeOut. All doors share one quad mesh drawn with the glow-stick effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System;
using System.IO;

namespace GrowingPains
{
    class Door : GameObject
    {
        enum State { Normal, Opening, FadeOut }
        const int DOOR_COUNT = 120;
        const int PRIM_COUNT = 2;
        const int VERTEX_COUNT = 4;
        const int INDEX_COUNT = 6;

        /// <summary>
        /// One buffer of DOOR_COUNT unit quads built by StaticInit, each from triangles (0,1,2) and
        /// (1,3,2), with its slot number in z.
        /// </summary>
        static Instances<VertexPosition> instances;

        Player player;
        int stickstoopen;
        State state;
        Vector2 openscale;
        Vector2 openvector;
        float saturation;

        public static void StaticInit()
        {
            VertexPosition[] vertices = new VertexPosition[DOOR_COUNT * VERTEX_COUNT];
            short[] indices = new short[DOOR_COUNT * INDEX_COUNT];

            for (int i = 0; i < DOOR_COUNT; i++)
            {
                int vi = i * VERTEX_COUNT;
                int ii = i * INDEX_COUNT;

                vertices[vi] = new VertexPosition(new Vector3(-0.5f, -0.5f, i));
                vertices[vi + 1] = new VertexPosition(new Vector3(0.5f, -0.5f, i));
                vertices[vi + 2] = new VertexPosition(new Vector3(-0.5f, 0.5f, i));
                vertices[vi + 3] = new VertexPosition(new Vector3(0.5f, 0.5f, i));

                indices[ii + 0] = (short)(vi + 0);
                indices[ii + 1] = (short)(vi + 1);
                indices[ii + 2] = (short)(vi + 2);
                indices[ii + 3] = (short)(vi + 1);
                indices[ii + 4] = (short)(vi + 3);
                indices[ii + 5] = (short)(vi + 2);
            }

            instances = new Instances<VertexPosition>(vertices, indices, VERTEX_COUNT, INDEX_COUNT, DOOR_COUNT);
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

        public Door(BinaryReader reader, Player player) : base(ObjectType.Door, reader)
        {
            this.player = player;
            // Opening clears only Flags.Solid, so EnemySolid stays set and enemies are still
            // blocked.
            this.flags |= Flags.Solid | Flags.EnemySolid;

            state = State.Normal;
            openscale = Vector2.One;
            openvector = Vector2.Zero;

            saturation = 1;
        }

        public override void Update(Map map, Objects objects)
        {
            if (state != State.Normal)
            {
                // openscale multiplies the door's size through openvector, which starts at (1.03,
                // 1/1.03). The first tick gives openvector ≈ (1.031, 0.970), and openscale becomes
                // the same, so the door widens and flattens.
                if (state == State.Opening)
                {
                    // slow down vector:
                    openvector = (openvector - Vector2.One) * 1.04f + Vector2.One;
                    // speed up scale:
                    openvector *= (Vector2.One / openscale - Vector2.One) * 0.04f + Vector2.One;
                    openscale *= openvector;

                    // FadeOut stops changing openscale; only saturation keeps falling.
                    if (Math.Abs(openvector.Y) < 1 && openscale.Y > 5)
                        state = State.FadeOut;
                }
                // Saturation drops by 0.005 a tick in both open states, going from 1 to 0 in 200
                // ticks and then clamping; the return skips base.Update once opening has begun.
                if ((saturation -= 0.005f) < 0)
                    saturation = 0;
                return;
            }
            else if (objects.GlowSticksCollected >= stickstoopen)
            {
                flags &= ~Flags.Solid;

                state = State.Opening;

                openvector = new Vector2(1.03f, 1 / 1.03f);

                Sound.PlaySound("DoorOpen");
            }

            base.Update(map, objects);
        }

        public override void Setup(Map map, Objects objects)
        {
            // Threshold is the count of glow sticks smaller than the door's width; Update opens
            // the door when GlowSticksCollected reaches it.
            stickstoopen = objects.GlowSticksSmallerThan(scale.X);

            base.Setup(map, objects);
        }

        public override void Draw(Map map)
        {
            Vector2 sca = scale * openscale;
            // Width goes in as the scale argument, and height goes in the vector with a
            // tick-driven first value and the fading saturation, the same layout GlowStick uses
            // for hue.
            instances.Draw(Centre, 0, sca.X, new Vector4(0.04f * Global.ticker, saturation, sca.Y, 0));

            base.Draw(map);
        }
    }
}
