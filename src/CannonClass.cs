/*
 * Builds shared instanced geometry for up to 124 cannons: a shaded pipe and a triangular base.
 * Each Cannon then pushes its own pose and tint into those shared pipe and base batches, and
 * DrawAll submits both batches together. StaticInit must run before any Reset, Draw or DrawAll,
 * because all three use the static batches it creates. A Cannon chooses its base orientation once,
 * from whichever neighbouring side of the map is solid. Launcher adds a loaded launch angle, a
 * strength that swings back and forth, and a fixed pool of mines that it fires round-robin from
 * the pipe centre.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class Cannon : GameObject
    {
        /// <summary>
        /// Sets how many instance copies of each mesh are built, and each copy's vertices carry
        /// their instance number in Z. The largest pipe vertex index, 124*6-1 = 743, must fit in
        /// the short index array.
        /// </summary>
        public const int CANNON_COUNT = 124;
        static Instances<VertexPositionColor> pipes;
        static Instances<VertexPositionColor> bases;
        public static void StaticInit()
        {
            // The pipe is two quads side by side in x. The left quad runs from -0.2 to 0.05, grey
            // to white, and the right runs from 0.05 to 0.2, white to grey, so a white highlight
            // stripe runs down the pipe from y 0.2 to -0.5.
            float pipehigh = -0.2f;
            float pipelow = 0.05f;
            float pipewide = 0.2f;
            VertexPositionColor[] pipedata = new VertexPositionColor[CANNON_COUNT * 6];
            short[] pipeinds = new short[CANNON_COUNT * 12];
            VertexPositionColor[] basedata = new VertexPositionColor[CANNON_COUNT * 3];
            for (int i = 0; i < CANNON_COUNT; i++)
            {
                pipedata[i * 6] = new VertexPositionColor(new Vector3(pipehigh, 0.2f, i),Color.Gray);
                pipedata[i * 6 + 1] = new VertexPositionColor(new Vector3(pipehigh, -0.5f, i), Color.Gray);
                pipedata[i * 6 + 2] = new VertexPositionColor(new Vector3(pipelow, 0.2f, i), Color.White);
                pipedata[i * 6 + 3] = new VertexPositionColor(new Vector3(pipelow, -0.5f, i), Color.White);
                pipedata[i * 6 + 4] = new VertexPositionColor(new Vector3(pipewide, 0.2f, i), Color.Gray);
                pipedata[i * 6 + 5] = new VertexPositionColor(new Vector3(pipewide, -0.5f, i), Color.Gray);
                // Four triangles per pipe, offset by i*6 into this instance's vertices: (0,1,2)
                // and (1,3,2) form the left quad, and (2,3,4) and (3,5,4) form the right.
                pipeinds[i * 12 + 0] = (short)(i * 6 + 0);
                pipeinds[i * 12 + 1] = (short)(i * 6 + 1);
                pipeinds[i * 12 + 2] = (short)(i * 6 + 2);
                pipeinds[i * 12 + 3] = (short)(i * 6 + 1);
                pipeinds[i * 12 + 4] = (short)(i * 6 + 3);
                pipeinds[i * 12 + 5] = (short)(i * 6 + 2);
                pipeinds[i * 12 + 6] = (short)(i * 6 + 2);
                pipeinds[i * 12 + 7] = (short)(i * 6 + 3);
                pipeinds[i * 12 + 8] = (short)(i * 6 + 4);
                pipeinds[i * 12 + 9] = (short)(i * 6 + 3);
                pipeinds[i * 12 + 10] = (short)(i * 6 + 5);
                pipeinds[i * 12 + 11] = (short)(i * 6 + 4);
                // The base is a single triangle with its wide edge at y=0.5 and its tip at y=-0.2.
                basedata[i * 3] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, i), Color.Gray);
                basedata[i * 3 + 1] = new VertexPositionColor(new Vector3(0f, -0.2f, i), Color.Gray);
                basedata[i * 3 + 2] = new VertexPositionColor(new Vector3(0.5f, 0.5f, i), Color.Gray);
            }
            pipes = new Instances<VertexPositionColor>(pipedata, pipeinds, 6, 12, CANNON_COUNT);
            bases = new Instances<VertexPositionColor>(basedata, 3, CANNON_COUNT);
        }
        public static void Reset()
        {
            pipes.Reset();
            bases.Reset();
        }
        public static void DrawAll(Map map)
        {
            pipes.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
            bases.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }

        /// <summary>
        /// Rotation of the base, fixed at construction; angle is the pipe's rotation and is set by
        /// subclasses.
        /// </summary>
        float baseangle;
        protected float angle;
        protected Color pipecolor;

        public Cannon(ObjectType type, BinaryReader reader, Map map)
            : base(type, reader)
        {
            float dist;
            // Probes one scale step toward each side in the order Down, Left, Right, Up and turns
            // the base toward the first solid side found. A cannon touching both floor and wall
            // therefore sits on the floor, and with no contact the base stays at 0. At angle 0 the
            // base's wide edge at y=+0.5 faces the +Y side that is probed as Down.
            if (map.Collide(pos + new Vector2(0, scale.Y), scale, Direction.Down, out dist))
                baseangle = 0f;
            else if (map.Collide(pos - new Vector2(scale.X, 0), scale, Direction.Left, out dist))
                baseangle = MathHelper.PiOver2;
            else if (map.Collide(pos + new Vector2(scale.X, 0), scale, Direction.Right, out dist))
                baseangle = -MathHelper.PiOver2;
            else if (map.Collide(pos - new Vector2(0, scale.Y), scale, Direction.Up, out dist))
                baseangle = MathHelper.Pi;
            else
                baseangle = 0;
            pipecolor = Color.White;
        }
        public override void Draw(Map map)
        {
            // Passes the pose, a uniform scale taken from scale.X, and the tint into the shared
            // batches.
            pipes.Draw(Centre, angle, scale.X, pipecolor.ToVector4());
            bases.Draw(Centre, baseangle, scale.X, 1f);

            base.Draw(map);
        }
        public override Rect? DrawRect
        {
            get { return null; }
        }
    }
    /// <summary>
    /// A Cannon that fires Mines at a fixed interval, with a launch strength that oscillates
    /// between bounds loaded from the level data.
    /// </summary>
    class Launcher : Cannon
    {
        private Player player;
        private Mine[] mines;
        private int nextmine = 0;

        private float strength;
        private bool strengthup;
        private float minstrength;
        private float maxstrength;
        private float speed;
        private int firerate;
        private int firetime;
        private int minetime;

        public Launcher(BinaryReader reader, Map map, Player player)
            : base(ObjectType.Launcher, reader, map)
        {
            this.player = player;

            // These fields follow the Cannon data in exactly this order; changing the order
            // misreads every later value.
            angle = reader.ReadSingle();
            minstrength = reader.ReadSingle();
            maxstrength = reader.ReadSingle();
            speed = reader.ReadSingle();
            firerate = reader.ReadInt32();
            int movement = reader.ReadInt32();
            firetime = reader.ReadInt32();
            minetime = reader.ReadInt32();
            strength = minstrength;
            strengthup = true;
            // The pool size is minetime/firerate rounded up, which is the most mines alive at
            // once: minetime 300 with firerate 100 gives 3. firerate must be positive.
            mines = new Mine[(minetime + firerate - 1) / firerate];
            for (int i = 0; i < mines.Length; i++)
            {
                // Mines are half the cannon's size and stay disabled until they are fired.
                mines[i] = new Mine(player, scale / 2f);
                mines[i].Disabled = true;
            }
            // Pre-advances the strength swing, so launchers loaded with different movement counts
            // start at different points of the cycle.
            for (int i = 0; i < movement; i++)
                Movement();
        }
        /// <summary>
        /// Switches off every mine in flight; nextmine and firetime keep their current values.
        /// </summary>
        public override void ReInit(Map map)
        {
            for (int i = 0; i < mines.Length; i++)
                mines[i].Disabled = true;
            base.ReInit(map);
        }
        public override void Update(Map map, Objects objects)
        {
            // Over the last 50 ticks before a shot the pipe fades from white toward red: firetime
            // 25 gives Color(1, 0.5, 0.5).
            if (firetime < 50)
            {
                float val = firetime / 50f;
                pipecolor = new Color(1f, val, val, 1);
            }
            else
                pipecolor = Color.White;

            // Reloading to firerate before the decrement below leaves exactly firerate ticks
            // between shots.
            if (firetime == 0)
            {
                firetime = firerate;
                Sound.PlaySound("Launch", map, Centre, scale.X);
                Vector2 fireball = Global.AngleDistToVector(angle, strength);
                // Mines are reused round-robin. When nextmine wraps, the mine being refired was
                // launched mines.Length*firerate ticks earlier, which is at least minetime.
                mines[nextmine].Fire(Centre, fireball, minetime);
                nextmine++;
                if (nextmine == mines.Length)
                    nextmine = 0;
            }
            firetime--;
            Movement();
            for (int i = 0; i < mines.Length; i++)
            {
                if (!mines[i].Disabled)
                    mines[i].Update(map, objects);
            }

            base.Update(map, objects);
        }
        /// <summary>
        /// A triangle wave: strength steps by speed and flips direction only after passing a bound,
        /// so it can overshoot by up to one step. With min 2, max 3 and speed 0.4 it goes 2.4, 2.8,
        /// 3.2, then down through 2.8 to 1.6, then back up.
        /// </summary>
        void Movement()
        {
            if (strengthup)
            {
                strength += speed;
                if (strength > maxstrength)
                    strengthup = false;
            }
            else
            {
                strength -= speed;
                if (strength < minstrength)
                    strengthup = true;
            }
        }
        public override void Draw(Map map)
        {
            for (int i = 0; i < mines.Length; i++)
            {
                if (!mines[i].Disabled)
                    mines[i].Draw(map);
            }
            base.Draw(map);
        }
    }
}
