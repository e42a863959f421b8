/*
 * Background light stripes: tall quads that are dark at their edges and slightly lighter along the
 * centre. Each sweeps along a random direction across the screen and wraps back to its start.
 * StaticInit builds 124 copies of the shape, each Draw queues one instance, and DrawAll submits
 * them. Position is kept in unscaled units from -1200 to 1200 and is converted to screen scale
 * only at draw time.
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
    class Stripe : GameObject
    {
        private const int STRIPE_COUNT = 124;
        private const int STRIPE_PRIM_COUNT = 2*2;
        /// <summary>
        /// Two columns of two triangles each give 4 triangles over 6 vertices: three across and two
        /// rows.
        /// </summary>
        private const int STRIPE_VERTEX_COUNT = STRIPE_PRIM_COUNT + 2;
        private const int STRIPE_INDEX_COUNT = 6*STRIPE_PRIM_COUNT;

        private const float STRIPE_WIDTH = 200.0f;
        private const float STRIPE_HEIGHT = 1200.0f;


        private static Instances<VertexPositionColor> instances;

        private float angle;
        private float position;
        private float speed;
        private float blend;


        public static void StaticInit()
        {
            VertexPositionColor[] verts = new VertexPositionColor[STRIPE_VERTEX_COUNT * STRIPE_COUNT];
            short[] indices = new short[STRIPE_INDEX_COUNT * STRIPE_COUNT];

            for (int i = 0; i < STRIPE_COUNT; i++)
            {
                CreateStripe(ref verts, ref indices, i);
            }

            instances = new Instances<VertexPositionColor>(verts, indices, STRIPE_VERTEX_COUNT, STRIPE_INDEX_COUNT, STRIPE_COUNT);
        }

        private static void CreateStripe(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            int indexvert = id * STRIPE_VERTEX_COUNT;
            int indexindex = id * STRIPE_INDEX_COUNT;

            // The quad is 400 units wide and 2400 tall. Its centre column is 0.05 grey and its
            // edges black, so brightness peaks along the centre line.
            verts[indexvert+0] = new VertexPositionColor(new Vector3(-STRIPE_WIDTH, -STRIPE_HEIGHT, id), new Color(0.0f, 0.0f, 0.0f));
            verts[indexvert+1] = new VertexPositionColor(new Vector3(             0, -STRIPE_HEIGHT, id), new Color(0.05f, 0.05f, 0.05f));
            verts[indexvert+2] = new VertexPositionColor(new Vector3( STRIPE_WIDTH, -STRIPE_HEIGHT, id), new Color(0.0f, 0.0f, 0.0f));
            verts[indexvert+3] = new VertexPositionColor(new Vector3(-STRIPE_WIDTH,  STRIPE_HEIGHT, id), new Color(0.0f, 0.0f, 0.0f));
            verts[indexvert+4] = new VertexPositionColor(new Vector3(             0,  STRIPE_HEIGHT, id), new Color(0.05f, 0.05f, 0.05f));
            verts[indexvert+5] = new VertexPositionColor(new Vector3( STRIPE_WIDTH,  STRIPE_HEIGHT, id), new Color(0.0f, 0.0f, 0.0f));

            // Left half: triangles 0-1-3 and 1-4-3. Right half: 1-2-4 and 2-5-4.
            indices[indexindex+ 0] = (short)(indexvert + 0);
            indices[indexindex+ 1] = (short)(indexvert + 1);
            indices[indexindex+ 2] = (short)(indexvert + 3);
            indices[indexindex+ 3] = (short)(indexvert + 1);
            indices[indexindex+ 4] = (short)(indexvert + 4);
            indices[indexindex+ 5] = (short)(indexvert + 3);
            indices[indexindex+ 6] = (short)(indexvert + 1);
            indices[indexindex+ 7] = (short)(indexvert + 2);
            indices[indexindex+ 8] = (short)(indexvert + 4);
            indices[indexindex+ 9] = (short)(indexvert + 2);
            indices[indexindex+10] = (short)(indexvert + 5);
            indices[indexindex+11] = (short)(indexvert + 4);
        }

        public static void Reset()
        {
            instances.Reset();
        }

        public static void DrawAll(Map map)
        {
            instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }

        public Stripe()
            : base(ObjectType.Stripe)
        {
            angle = Global.RndFloat(MathHelper.TwoPi);
            // Each stripe starts at the far end and moves 2 to 10 units per update. blend later
            // scales the stripe's colour.
            position = -STRIPE_HEIGHT;
            speed = 2.0f + Global.RndFloat(8.0f);
            blend = 0.5f + Global.RndFloat(0.5f);
            
            // Runs between 0 and 499 updates so stripes start at different points of their sweep.
            for(int i = Global.rnd.Next(500); i > 0; --i)
                Update(null, null); 
        }

        public override void Update(Map map, Objects objects)
        {
            // Past +1200 the stripe jumps back to -1200. At speed 10 one sweep takes 240 updates.
            if((position += speed) > STRIPE_HEIGHT)
            {
                position = -STRIPE_HEIGHT;
            }

            base.Update(map, objects);
        }

        public override void Draw(Map map)
        {
            // pos is recomputed from the angle and the scaled distance on every draw. The quad is
            // rotated a quarter turn less than its travel angle.
            pos = Global.AngleDistToVector(angle, Global.ScaleToScreen(position));
            instances.Draw(pos, angle - MathHelper.PiOver2, Global.ScaleToScreen(1.0f), new Vector4(blend, blend, blend, 1.0f));
            base.Draw(map);
        }
    }
}
