/*
 * Mines are hazards that kill the player on contact; their mesh, a shaded disc with four spikes
 * behind it, is built once for a fixed number of slots into two shared instance sets. A mine is
 * loaded from level data and then follows its Mover path, or is made in code and launched with
 * Fire, optionally with a lifetime after which it fades and disables itself. Draw passes each
 * mine's centre, rotation, size and colour to the two instance sets, and DrawAll renders both,
 * spikes first and cores after. StaticInit must run before any mine is drawn.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GrowingPains
{
    class Mine : Mover
    {
        /// <summary>
        /// Fixed number of mesh slots in each shared instance set.
        /// </summary>
        const int MINE_COUNT = 124;
        const int CIRCLE_SEGS = 16;
        const int CORE_PRIM_COUNT = CIRCLE_SEGS;
        /// <summary>
        /// One extra vertex for the centre of the disc's triangle fan.
        /// </summary>
        const int CORE_VERTEX_COUNT = CIRCLE_SEGS + 1;
        const int CORE_INDEX_COUNT = CORE_PRIM_COUNT * 3;
        const int SPIKE_PRIM_COUNT = 4;
        /// <summary>
        /// Four inner diamond points plus four outer spike tips.
        /// </summary>
        const int SPIKE_VERTEX_COUNT = SPIKE_PRIM_COUNT * 2;
        const int SPIKE_INDEX_COUNT = SPIKE_PRIM_COUNT * 3;
        static Instances<VertexPositionColor> coreinstances;
        static Instances<VertexPositionColor> spikeinstances;
        Player player;
        Vector2 oldpos;
        Vector2 startpos;
        int timer;
        public static void StaticInit()
        {
            // Every slot's mesh goes into one array; the slot id is written into each vertex's z
            // coordinate. Indices are shorts, and 124 * 17 = 2108 core vertices fits in that
            // range.
            var verts = new VertexPositionColor[CORE_VERTEX_COUNT * MINE_COUNT];
            var inds = new short[CORE_INDEX_COUNT * MINE_COUNT];
            for (int n = 0; n < MINE_COUNT; n++)
            {
                CreateCore(ref verts, ref inds, n);
            }
            coreinstances = new Instances<VertexPositionColor>(verts, inds, CORE_VERTEX_COUNT, CORE_INDEX_COUNT, MINE_COUNT);
            verts = new VertexPositionColor[SPIKE_VERTEX_COUNT * MINE_COUNT];
            inds = new short[SPIKE_INDEX_COUNT * MINE_COUNT];
            for (int n = 0; n < MINE_COUNT; n++)
            {
                CreateSpike(ref verts, ref inds, n);
            }
            spikeinstances = new Instances<VertexPositionColor>(verts, inds, SPIKE_VERTEX_COUNT, SPIKE_INDEX_COUNT, MINE_COUNT);
        }
        static void CreateCore(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            int voffset = id * CORE_VERTEX_COUNT;
            int ioffset = id * CORE_INDEX_COUNT;
            for (int n = 0; n < CIRCLE_SEGS; n++)
            {
                // Radius 0.5 gives a disc one unit across, which is then scaled by the mine's
                // width. The lightness follows the sine of the angle, so at n = 4 (angle pi/2) it
                // is 1 and at n = 12 it is 0, giving a shaded rim.
                var angle = n * MathHelper.TwoPi / CIRCLE_SEGS;
                var pos = Global.AngleDistToVector(angle, 0.5f);
                var lightness = 0.5f + 0.5f * (float)Math.Sin(angle);
                var col = new Color(lightness, lightness, lightness);
                verts[voffset + n] = new VertexPositionColor(new Vector3(pos, id), col);
                
                // Fan triangle: rim point n, the next rim point (wrapping from 15 back to 0), and
                // the centre vertex stored at CIRCLE_SEGS.
                indices[ioffset + n * 3] = (short)(voffset + n);
                indices[ioffset + n * 3 + 1] = (short)(voffset + (n + 1) % CIRCLE_SEGS);
                indices[ioffset + n * 3 + 2] = (short)(voffset + CIRCLE_SEGS);
            }
            verts[voffset + CIRCLE_SEGS] = new VertexPositionColor(new Vector3(0, 0, id), new Color(0.8f, 0.8f, 0.8f));
        }
        static void CreateSpike(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            int voffset = id * SPIKE_VERTEX_COUNT;
            int ioffset = id * SPIKE_INDEX_COUNT;
            // Tips at 0.7 reach past the disc's 0.5 radius, so the spikes show around the core.
            float d = 0.7f;
            verts[voffset] = new VertexPositionColor(new Vector3(-0.25f, 0, id), Color.Gray);
            verts[voffset + 1] = new VertexPositionColor(new Vector3(0, -0.25f, id), Color.Gray);
            verts[voffset + 2] = new VertexPositionColor(new Vector3(0.25f, 0, id), Color.Gray);
            verts[voffset + 3] = new VertexPositionColor(new Vector3(0, 0.25f, id), Color.Gray);

            verts[voffset + 4] = new VertexPositionColor(new Vector3(-d, -d, id), Color.White);
            verts[voffset + 5] = new VertexPositionColor(new Vector3(d, -d, id), Color.White);
            verts[voffset + 6] = new VertexPositionColor(new Vector3(d, d, id), Color.White);
            verts[voffset + 7] = new VertexPositionColor(new Vector3(-d, d, id), Color.White);

            for (int n = 0; n < SPIKE_PRIM_COUNT; n++)
            {
                // Triangle n joins outer tip 4+n to inner points n+1 (wrapping) and n. For n = 0
                // the tip (-d,-d) sits between (0,-0.25) and (-0.25,0).
                indices[ioffset + n * 3] = (short)(voffset + 4 + n);
                indices[ioffset + n * 3 + 1] = (short)(voffset + (n + 1) % SPIKE_PRIM_COUNT);
                indices[ioffset + n * 3 + 2] = (short)(voffset + n);
            }
        }
        public static void Reset()
        {
            spikeinstances.Reset();
            coreinstances.Reset();
        }
        public static void DrawAll(Map map)
        {
            spikeinstances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
            coreinstances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }
        public Mine(BinaryReader reader, Map map, Objects objects, Player player)
            : base(ObjectType.Mine, reader, map, objects)
        {
            this.player = player;
            // startpos only feeds the rotation phase in Draw; mines made by the other constructor
            // leave it at zero.
            startpos = pos;
        }
        public Mine(Player player, Vector2 scale)
            : base(ObjectType.Mine)
        {
            this.scale = scale;
            this.player = player;
        }
        public void SetPos(Vector2 centre)
        {
            // pos is the top-left corner, so half the size is taken off the centre.
            pos = centre - scale / 2;
        }
        public Direction MoveTo(Map map, Objects objects, Vector2 centre)
        {
            // vector is set in multiples of the mine's size, matching how Movement adds scale *
            // vector, so this single Move call covers the whole gap to the target; the returned
            // Direction reports any hit.
            Vector2 wp = centre - scale / 2;
            vector = (wp - pos) / scale;
            return Move(map, objects);
        }
        public void Fire(Vector2 pos, Vector2 vector, int time)
        {
            // Setting oldpos here keeps the first tick's kill velocity from being taken from a
            // stale position. pos is the centre, oldpos a top-left corner like the field pos.
            oldpos = pos - scale / 2;
            // The base Fire also sets the Gravity move type and enables the mine.
            Fire(pos, vector);
            // A time of 0 means no expiry, because the countdown below only runs while timer is
            // positive.
            timer = time;
        }
        public override void Update(Map map, Objects objects)
        {
            base.Update(map, objects);
            // Once fading drops alpha to 0.5 or below (the last 25 ticks), the mine no longer
            // kills. The kill velocity is the last tick's movement measured in mine widths.
            if (Alpha > 0.5 && Hit(player))
                player.Kill((pos - oldpos) / scale.X);
            if (timer > 0)
            {
                // On the final tick the mine disables itself and returns before oldpos is updated.
                if (--timer == 0)
                {
                    Disabled = true;
                    return;
                }
            }
            oldpos = pos;
        }
        public override void Draw(Map map)
        {
            // Rotation grows by 0.05 radians a tick; the offset from the start x keeps
            // neighbouring mines out of step.
            float a = 0.05f * Global.ticker + 0.1f * startpos.X / scale.X;
            spikeinstances.Draw(Centre, a, scale.X, Alpha);
            DrawCore(map, a);
            base.Draw(map);
        }
        void DrawCore(Map map, float angle)
        {
            // The delay grows with distance to the player and map zoom, so farther mines blip
            // later, like a radar sweep spreading out. v cycles between 0 and 1 every 32 ticks, so
            // the core pulses between red and white.
            float a = (Centre - player.Centre).Length() * 0.04f * map.Scale;
            float ta = (Global.ticker - a) % 32f; //radar screen-style blip
            float v = 0.5f + 0.5f * (float)Math.Sin(ta * 2 * Math.PI / 32f);
            coreinstances.Draw(Centre, angle, scale.X, new Vector4(1.0f, v, v, Alpha));
        }
        float Alpha
        {
            get
            {
                // Linear fade over the last 50 ticks, e.g. timer 25 gives alpha 0.5.
                if (timer > 0 && timer < 50)
                    return (timer) / 50f;
                return 1;
            }
        }
    }
}
