/*
 * A level object: a chain of spiked rings that swings like a pendulum around its centre, with a
 * Mine at the free end. StaticInit builds 124 copies of the ring shape once into a shared
 * Instances batch. Each Draw queues one instance per chain link, and DrawAll submits the batch.
 * The constructor reads the swing's fields from the level stream; Setup then pre-runs a per-object
 * number of steps so that otherwise equal swings start out of phase, and Update advances one step
 * per frame before updating the mine. The swing reverses whenever the mine's move is blocked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;


namespace GrowingPains
{
    class SpikeSwing : GameObject
    {
        private const int SWING_COUNT = 124;

        private const int CIRCLE_SEGS = 16;
        private const int PRIM_COUNT = CIRCLE_SEGS * 4;
        /// <summary>
        /// Each of the 16 segments has three vertices (inner, middle and outer radius), giving 48
        /// vertices. Two quads per segment give 64 triangles and 192 indices.
        /// </summary>
        private const int VERTEX_COUNT = CIRCLE_SEGS * 3;
        private const int INDEX_COUNT = PRIM_COUNT * 3;

        private static Instances<VertexPositionColor> instances;

        private int length;
        private float angle;
        private float speed;
        private float gravity;
        private int offset;
        private Mine mine;


        public static void StaticInit()
        {
            VertexPositionColor[] verts = new VertexPositionColor[VERTEX_COUNT * SWING_COUNT];
            short[] indices = new short[INDEX_COUNT * SWING_COUNT];

            for (int i = 0; i < SWING_COUNT; i++)
            {
                CreateSpikeSwing(ref verts, ref indices, i); 
            }

            instances = new Instances<VertexPositionColor>(verts, indices, VERTEX_COUNT, INDEX_COUNT, SWING_COUNT); 
        }

        private static void CreateSpikeSwing(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            // Each copy writes into its own slice of the shared arrays, and its id is stored in
            // the z coordinate of its vertices.
            int indexvert = id * VERTEX_COUNT;
            int indexindex = id * INDEX_COUNT;

            for (int i = 0; i < CIRCLE_SEGS; i++)
            {
                int j = (i + 1) % CIRCLE_SEGS;
                float angle1 = MathHelper.TwoPi * i / CIRCLE_SEGS;
                // The ring is centred half a unit below the local origin, between radius 0.25 and
                // 0.45.
                Vector2 offset = new Vector2(0.0f, -0.5f);
                Vector2 vert1 = offset + Global.AngleDistToVector(angle1, 0.25f);
                Vector2 vert2 = offset + Global.AngleDistToVector(angle1, 0.35f);
                Vector2 vert3 = offset + Global.AngleDistToVector(angle1, 0.45f);

                // The middle vertex is brighter and opaque while the edges are darker and half
                // transparent, which shades the ring as a raised ridge.
                verts[indexvert + i * 3 + 0] = new VertexPositionColor(new Vector3(vert1, id), new Color(0.4f, 0.4f, 0.4f, 0.5f));
                verts[indexvert + i * 3 + 1] = new VertexPositionColor(new Vector3(vert2, id), new Color(0.7f, 0.7f, 0.7f, 1.0f));
                verts[indexvert + i * 3 + 2] = new VertexPositionColor(new Vector3(vert3, id), new Color(0.4f, 0.4f, 0.4f, 0.5f));

                // Joins segment i to the next segment j (15 wraps to 0) with an inner band and an
                // outer band: 4 triangles, 12 indices.
                indices[indexindex + i * 12 +  0] = (short)(indexvert + i * 3 + 0);
                indices[indexindex + i * 12 +  1] = (short)(indexvert + i * 3 + 1);
                indices[indexindex + i * 12 +  2] = (short)(indexvert + j * 3 + 0);
                indices[indexindex + i * 12 +  3] = (short)(indexvert + i * 3 + 1);
                indices[indexindex + i * 12 +  4] = (short)(indexvert + j * 3 + 1);
                indices[indexindex + i * 12 +  5] = (short)(indexvert + j * 3 + 0);
                indices[indexindex + i * 12 +  6] = (short)(indexvert + i * 3 + 1);
                indices[indexindex + i * 12 +  7] = (short)(indexvert + i * 3 + 2);
                indices[indexindex + i * 12 +  8] = (short)(indexvert + j * 3 + 1);
                indices[indexindex + i * 12 +  9] = (short)(indexvert + i * 3 + 2);
                indices[indexindex + i * 12 + 10] = (short)(indexvert + j * 3 + 2);
                indices[indexindex + i * 12 + 11] = (short)(indexvert + j * 3 + 1);
            }
        }

        public static void Reset()
        {
            instances.Reset();
        }

        public static void DrawAll(Map map)
        {
            instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }


        public SpikeSwing(BinaryReader reader, Map map, Player player)
            : base(ObjectType.SpikeSwing, reader)
        {
            // These reads must follow the stream layout: length and then angle, speed and gravity,
            // then offset.
            length = reader.ReadInt32();
            angle = reader.ReadSingle();
            speed = reader.ReadSingle();
            gravity = reader.ReadSingle();
            offset = reader.ReadInt32();

            // The mine takes the chain's scale and is placed at the chain end before Setup runs.
            mine = new Mine(player, scale);
            mine.SetPos(MinePos);
        }

        public override void Setup(Map map, Objects objects)
        {
            // Example: an offset of 30 runs 30 movement steps before the first frame.
            for (int i = 0; i < offset; ++i)
            {
                Movement(map, objects);
            }

            base.Setup(map, objects);
        }

        public override void Update(Map map, Objects objects)
        {
            Movement(map, objects);
            mine.Update(map, objects);

            base.Update(map, objects);
        }

        private void Movement(Map map, Objects objects)
        {
            float prevspeed = speed;

            // The angle is kept within -π..π.
            angle = MathHelper.WrapAngle(angle + speed);

            // With positive gravity, angle π acts as the rest point. Near π the speed change
            // opposes the offset: at π-0.5 with gravity 0.01, WrapAngle gives -0.5 and speed rises
            // by 0.005. Near 0 the change adds to the offset: at 0.5, speed also rises by 0.005,
            // pushing the chain further from 0.
            if (angle > -MathHelper.PiOver2 && angle < MathHelper.PiOver2)
            {
                speed += angle * gravity;
            }
            else
            {
                speed -= MathHelper.WrapAngle(angle - MathHelper.Pi) * gravity;
            }

            // If the mine cannot reach the new end position, the speed before this step is
            // reversed, discarding this step's gravity change.
            if (mine.MoveTo(map, objects, MinePos) != Direction.None)
            {
                speed = -prevspeed;
            }
        }

        private Vector2 MinePos
        {
            get
            {
                // The chain end lies length × scale.X from the centre along the current angle.
                float dist = length * scale.X;
                return Centre + Global.AngleDistToVector(angle, dist);
            }
        }

        public override void Draw(Map map)
        {
            // Links are spaced scale.X apart, starting at the centre. For example, length 5 places
            // links at 0 to 4 × scale.X and the mine at 5 × scale.X.
            for (int i = 0; i < length; ++i)
            {
                Vector2 location = Centre + Global.AngleDistToVector(angle, i * scale.X);
                instances.Draw(location, angle, scale.X, 1.0f);
            }

            mine.Draw(map);

            base.Draw(map);
        }
    }
}
