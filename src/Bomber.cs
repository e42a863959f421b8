/*
 * A cannon enemy that lobs bombs at the player. Each tick Bomber aims a launch velocity at the
 * player's current centre and, when its countdown reaches zero, fires the next of two pooled Bomb
 * objects in turn. A Bomb bounces under gravity and flashes faster as its fuse burns. When the
 * fuse ends it disables itself and fires its four pooled Mine objects in a fan. Update, Draw and
 * ReInit flow from Bomber to its bombs and from each bomb to its live mines, and the static
 * methods forward to Bomb's shared mesh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System;
using System.IO;

namespace GrowingPains
{
    class Bomber : Cannon
    {
        class Bomb : GameObject
        {
            const int BOMB_COUNT = 124;
            const int CIRCLE_SEGS = 16;
            const int PRIM_COUNT = CIRCLE_SEGS;
            const int VERTEX_COUNT = CIRCLE_SEGS + 1;
            const int INDEX_COUNT = CIRCLE_SEGS * 3;

            public const float GRAVITY = 0.005f;

            static Instances<VertexPositionColor> instances;

            Mine[] mines;
            int timer;
            float color;
            float colorchange;
            int minetime;
            int bombtime;

            public static void StaticInit()
            {
                // Builds BOMB_COUNT circles, each a fan of CIRCLE_SEGS triangles around a centre
                // vertex (17 vertices, 48 indices), with the circle's slot number in z; 124 * 17 =
                // 2108 vertices fits the short indices.
                VertexPositionColor[] vertices = new VertexPositionColor[BOMB_COUNT * VERTEX_COUNT];
                short[] indices = new short[BOMB_COUNT * INDEX_COUNT];

                for (int i = 0; i < BOMB_COUNT; i++)
                {
                    int vi = i * VERTEX_COUNT;
                    int ii = i * INDEX_COUNT;

                    for (int j = 0; j < CIRCLE_SEGS; j++)
                    {
                        float angle = MathHelper.TwoPi * j / CIRCLE_SEGS;
                        Vector2 ofs = Global.AngleDistToVector(angle, 0.5f);
                        vertices[vi + j] = new VertexPositionColor(new Vector3(ofs, i), Color.White);
                        indices[ii + j * 3 + 0] = (short)(vi + j);
                        indices[ii + j * 3 + 1] = (short)(vi + (j + 1) % CIRCLE_SEGS);
                        // Third corner is the centre vertex, written after the loop at
                        // vi + CIRCLE_SEGS.
                        indices[ii + j * 3 + 2] = (short)(vi + CIRCLE_SEGS);
                    }

                    vertices[vi + CIRCLE_SEGS] = new VertexPositionColor(new Vector3(0, 0, i), Color.White);
                }

                instances = new Instances<VertexPositionColor>(vertices, indices, VERTEX_COUNT, INDEX_COUNT, BOMB_COUNT);
            }

            public static void Reset()
            {
                instances.Reset();
            }

            public static void DrawAll(Map map)
            {
                instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
            }

            /// <summary>
            /// Starts disabled and only goes live when Fire is called; each of its mines gets the
            /// same scale as the bomb.
            /// </summary>
            public Bomb(Player player, Vector2 scale, int minetime): base(ObjectType.Bomb)
            {
                flags |= Flags.Disabled;
                this.scale = scale;
                this.minetime = minetime;

                mines = new Mine[4];
                for (int i = 0; i < mines.Length; i++)
                {
                    mines[i] = new Mine(player, scale);
                    mines[i].Disabled = true;
                }
            }

            public override void ReInit(Map map)
            {
                for (int i = 0; i < mines.Length; i++)
                    mines[i].Disabled = true;

                Disabled = true;

                base.ReInit(map);
            }

            public void Fire(Vector2 pos, Vector2 vector, int bombtime)
            {
                // pos is the top-left corner, so half the scale is subtracted to centre the bomb
                // on the launch point.
                this.pos = pos - scale / 2;
                this.vector = vector;
                this.bombtime = bombtime;
                timer = bombtime;
                // Refiring a bomb that is still in flight just restarts it from the new point; any
                // mines it already launched carry on.
                flags &= ~Flags.Disabled;
                color = 0;
                colorchange = 0;
            }

            public override void Update(Map map, Objects objects)
            {
                // The flash speeds up as the fuse burns. colorchange grows by 0.5/bombtime each
                // tick, reaching 0.5 at the end of the fuse, and color accumulates it and wraps at
                // 2. Draw shows red above 1, so by the end each red or white phase lasts about two
                // ticks.
                colorchange += 0.5f / bombtime;
                if ((color += colorchange) >= 2)
                    color -= 2;

                if ((flags & Flags.Disabled) == 0)
                {
                    var dir = Move(map, objects);
                    // Move reports which sides were hit; the blocked component is reversed and
                    // kept at 70%, so bounces lose energy.
                    if ((dir & Direction.Left) != 0 || (dir & Direction.Right) != 0)
                        vector.X = -vector.X * 0.7f;
                    if ((dir & Direction.Up) != 0 || (dir & Direction.Down) != 0)
                        vector.Y = -vector.Y * 0.7f;

                    vector.Y += GRAVITY;

                    if (--timer == 0)
                    {
                        flags |= Flags.Disabled;
                        Sound.PlaySound("Explode", map, Centre, scale.X);

                        // The four mines spread over 2 radians centred on angle 0: segwidth is
                        // 2/3, giving angles -1, -1/3, 1/3 and 1, each fired from the bomb centre
                        // at speed 0.2.
                        for (int i = 0; i < mines.Length; i++)
                        {
                            float width = 2;
                            float segwidth = width / (mines.Length - 1);
                            float angle = -width / 2 + segwidth * i;
                            Vector2 vec = Global.AngleDistToVector(angle, 0.2f);

                            mines[i].Fire(Centre, vec, minetime);
                        }
                    }
                }

                for (int i = 0; i < mines.Length; i++)
                    if (!mines[i].Disabled)
                        mines[i].Update(map, objects);

                base.Update(map, objects);
            }

            public override void Draw(Map map)
            {
                if ((flags & Flags.Disabled) == 0)
                {
                    Color col = Color.White;

                    if (color > 1)
                        col = Color.Red;

                    instances.Draw(Centre, 0, scale.X, col.ToVector4());

                    base.Draw(map);
                }

                for (int i = 0; i < mines.Length; i++)
                    if (!mines[i].Disabled)
                        mines[i].Draw(map);
            }
        }

        Player player;
        Bomb[] bombs;
        int firerate;
        int bombtime;
        int minetime;
        int nextbomb = 0;

        /// <summary>
        /// Ticks until the next launch; read from the level data, so it sets the delay before the
        /// first shot.
        /// </summary>
        int firetime;

        public static void StaticInit()
        {
            Bomb.StaticInit();
        }

        public static void Reset()
        {
            Bomb.Reset();
        }

        public static void DrawAll(Map map)
        {
            Bomb.DrawAll(map);
        }

        public Bomber(BinaryReader reader, Map map, Player player) : base(ObjectType.Bomber, reader, map)
        {
            this.player = player;
            firerate = reader.ReadInt32();
            firetime = reader.ReadInt32();
            bombtime = reader.ReadInt32();
            minetime = reader.ReadInt32();

            bombs = new Bomb[2];
            for (int i = 0; i < bombs.Length; i++)
                bombs[i] = new Bomb(player, scale / 2, minetime);
        }

        public override void ReInit(Map map)
        {
            for (int i = 0; i < bombs.Length; i++)
                bombs[i].ReInit(map);
        }

        public override void Update(Map map, Objects objects)
        {
            // The offset to the player is measured in bomb sizes, half the bomber's scale. Gravity
            // is added after each move, so a bomb drops about 0.0025*t*t over t ticks. Subtracting
            // that and dividing by bombtime makes the bomb reach the player as the fuse ends,
            // unless it bounces. With bombtime 100 and the player level, newvec.Y = -25/100 =
            // -0.25, an upward shot.
            Vector2 diff = (player.Centre - Centre) / (scale / 2);
            Vector2 newvec = Vector2.Zero;
            newvec.Y = (diff.Y - 0.0025f * bombtime * bombtime) / bombtime;
            newvec.X = diff.X / bombtime;

            angle = Global.VectorToAngle(newvec);

            // Over the last 50 ticks before a shot the pipe fades from white to red: at firetime
            // 25, col is 0.5, giving (1, 0.5, 0.5).
            if (firetime < 50)
            {
                float col = firetime / 50f;
                pipecolor = new Color(1f, col, col, 1f);
            }
            else
                pipecolor = Color.White;

            // After firing, firetime is reset to firerate and the decrement below runs in the same
            // tick, so shots come exactly firerate ticks apart.
            if (firetime == 0)
            {
                firetime = firerate;
                Sound.PlaySound("Launch", map, Centre, scale.X);
                bombs[nextbomb].Fire(Centre, newvec, bombtime);
                if (++nextbomb == bombs.Length)
                    nextbomb = 0;
            }
            firetime--;

            for (int i = 0; i < bombs.Length; i++)
                bombs[i].Update(map, objects);

            base.Update(map, objects);
        }

        public override void Draw(Map map)
        {
            for (int i = 0; i < bombs.Length; i++)
                bombs[i].Draw(map);

            base.Draw(map);
        }
    }
}
