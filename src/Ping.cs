/*
 * Expanding ring effects drawn from a fixed pool. StaticInit builds ring meshes for 124 instances
 * into one instanced buffer and creates 64 reusable Ping objects, which all start disabled. New
 * restarts pool slots round-robin, and UpdateAll grows and fades every enabled ring each tick
 * until it disables itself. DrawAll refills the instance list from the enabled rings and renders
 * them with the basic effect in one call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GrowingPains
{
    class Ping : GameObject
    {
        private const int PING_COUNT = 124;
        private const int CIRCLE_SEGS = 16;

        /// <summary>
        /// Each of the 16 segments is a quad of two triangles over 17 inner/outer vertex pairs. The
        /// 17th pair repeats the angle 2π so the ring closes without wrapping indices. That gives
        /// 34 vertices and 96 indices per ring.
        /// </summary>
        private const int PRIM_COUNT = CIRCLE_SEGS * 2;
        private const int VERTEX_COUNT = 2 * (CIRCLE_SEGS + 1);
        private const int INDEX_COUNT = CIRCLE_SEGS * 2 * 3;

        public static void StaticInit()
        {
            VertexPositionColor[] verts = new VertexPositionColor[PING_COUNT * VERTEX_COUNT];
            short[] indices = new short[PING_COUNT * INDEX_COUNT];

            for (int i = 0; i < PING_COUNT; i++)
            {
                CreatePing(ref verts, ref indices, i);
            }

            instances = new Instances<VertexPositionColor>(verts, indices, VERTEX_COUNT, INDEX_COUNT, PING_COUNT);
            pings = new Ping[64];
            for (int i = 0; i < pings.Length; i++)
            {
                pings[i] = new Ping();
            }
        }
        private static void CreatePing(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            // Indices are written as absolute values with the ring's vertex offset added, so all
            // rings share one index array. The largest index, 124*34-1 = 4215, fits in a short.
            int voffset = id * VERTEX_COUNT;
            int ioffset = id * INDEX_COUNT;

            for (int i = 0; i <= CIRCLE_SEGS; i++)
            {
                float angle = MathHelper.TwoPi * i / CIRCLE_SEGS;
                // Makes a thin band between radius 0.4 and 0.5, with the inner edge darker than
                // the outer. Each vertex's z is set to the ring's id.
                Vector2 innerpos = Global.AngleDistToVector(angle, 0.4f);
                Vector2 outerpos = Global.AngleDistToVector(angle, 0.5f);

                verts[voffset + i * 2] = new VertexPositionColor(new Vector3(innerpos, id), new Color(0.1f, 0.1f, 0.1f));
                verts[voffset + i * 2 + 1] = new VertexPositionColor(new Vector3(outerpos, id), new Color(0.2f, 0.2f, 0.2f));

                // The final pair only closes the ring and does not start a segment of its own.
                if (i < CIRCLE_SEGS)
                {
                    // Segment i uses pairs i and i+1 as two triangles: (inner, outer, next inner)
                    // and (outer, next outer, next inner).
                    indices[ioffset + i * 6 + 0] = (short)(voffset + i * 2);
                    indices[ioffset + i * 6 + 1] = (short)(voffset + i * 2 + 1);
                    indices[ioffset + i * 6 + 2] = (short)(voffset + i * 2 + 2);
                    indices[ioffset + i * 6 + 3] = (short)(voffset + i * 2 + 1);
                    indices[ioffset + i * 6 + 4] = (short)(voffset + i * 2 + 3);
                    indices[ioffset + i * 6 + 5] = (short)(voffset + i * 2 + 2);
                }
            }
        }

        public static void New(Vector2 pos, float scale)
        {
            // Takes the next slot whether or not that ring is still running, so once 64 rings are
            // live the oldest one is restarted.
            pings[nextping].Start(pos, scale);
            if (++nextping == pings.Length)
                nextping = 0;
        }

        public static void UpdateAll()
        {
            for(int i = 0; i < pings.Length; i++)
                if(!pings[i].Disabled)
                    pings[i].Update();
        }
        public static void DrawAll(Map map)
        {
            // The instance list is cleared and rebuilt every frame, so only rings enabled right
            // now are drawn.
            instances.Reset();
            for(int i = 0; i < pings.Length; i++)
                if(!pings[i].Disabled)
                    pings[i].Draw();
            instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }

        private static Instances<VertexPositionColor> instances;
        private static Ping[] pings;
        private static int nextping;

        private float alpha;

        private Ping()
            : base(ObjectType.Ping)
        {
            flags |= Flags.Disabled;
        }

        private void Start(Vector2 pos, float scale)
        {
            this.pos = pos;
            this.scale = new Vector2(scale);
            flags &= ~Flags.Disabled;
            // Alpha starts at 2 and drops by 0.1 per update, so a ring lives about 21 updates.
            // Meanwhile scale grows 10% per update, reaching about 7.4 times its start after 21
            // updates.
            alpha = 2;
        }

        private void Update()
        {
            scale *= 1.1f;
            if ((alpha -= 0.1f) < 0)
                flags |= Flags.Disabled;
        }

        private void Draw()
        {
            // Only scale.X is passed: Start sets both axes equal and Update scales them together.
            // Alpha goes into the colour's RGB channels.
            instances.Draw(pos, 0, scale.X, new Vector4(alpha, alpha, alpha, 1));
        }
    }
}
