/*
 * Background stars: five-pointed shapes that spin as they move. Each starts just beyond a bottom
 * screen corner, and its velocity's Y part grows every update. Once Y passes the starting Y, the
 * star fades and then respawns. StaticInit builds 124 copies of the shape once, each Draw queues
 * one instance, and DrawAll submits them. Size and speed come from the map's scale, so stars
 * follow the current zoom. The constructor pre-runs a random number of updates so stars are spread
 * along their paths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    class Star : GameObject
    {
        private const int STAR_COUNT = 124;
        private const int STAR_POINTS = 5;
        /// <summary>
        /// Two triangles per point give 10 triangles. The 11 vertices are 10 rim vertices,
        /// alternating inner radius 0.2 and tip radius 0.5, plus one centre vertex. There are 30
        /// indices.
        /// </summary>
        private const int STAR_PRIM_COUNT = STAR_POINTS * 2;
        private const int STAR_VERTEX_COUNT = STAR_PRIM_COUNT + 1;
        private const int STAR_INDEX_COUNT = STAR_POINTS * 6;

        
        private static Instances<VertexPositionColor> instances;

        private Vector4 color;
        private int respawndelay;

        float deadypos;

        float angle;
        float anglediff;

        public static void StaticInit()
        {
            VertexPositionColor[] verts = new VertexPositionColor[STAR_VERTEX_COUNT * STAR_COUNT];
            short[] indices = new short[STAR_INDEX_COUNT * STAR_COUNT];

            for (int i = 0; i < STAR_COUNT; i++)
            {
                CreateStar(ref verts, ref indices, i); 
            }

            instances = new Instances<VertexPositionColor>(verts, indices, STAR_VERTEX_COUNT, STAR_INDEX_COUNT, STAR_COUNT); 
        }

        private static void CreateStar(ref VertexPositionColor[] verts, ref short[] indices, int id)
        {
            int indexvert = id * STAR_VERTEX_COUNT;
            int indexindex = id * STAR_INDEX_COUNT;

            for (int i = 0; i < STAR_POINTS; i++)
            {
                // h is 2π/10. Inner vertices sit at even multiples of h and tips at odd multiples.
                float h = MathHelper.TwoPi / STAR_PRIM_COUNT;
                float angle1 = h * (i * 2);
                float angle2 = h * (i * 2 + 1);

		        Vector2 offset1 = Global.AngleDistToVector(angle1, 0.2f);
		        Vector2 offset2 = Global.AngleDistToVector(angle2, 0.5f);


                // Rim vertices are black and the centre vertex is white, so each star brightens
                // toward its middle.
                verts[indexvert + i * 2 + 0] = new VertexPositionColor(new Vector3(offset1, id), new Color(0.0f, 0.0f, 0.0f));
                verts[indexvert + i * 2 + 1] = new VertexPositionColor(new Vector3(offset2, id), new Color(0.0f, 0.0f, 0.0f));

                // Each point is drawn as two triangles: inner i, tip i, centre, then tip i, next
                // inner, centre. The next inner vertex wraps from index 10 back to 0.
                indices[indexindex + 0 + i * 6] = (short)(indexvert + 0 + i * 2);
                indices[indexindex + 1 + i * 6] = (short)(indexvert + 1 + i * 2);
                indices[indexindex + 2 + i * 6] = (short)(indexvert + STAR_PRIM_COUNT);
                indices[indexindex + 3 + i * 6] = (short)(indexvert + 1 + i * 2);
                indices[indexindex + 4 + i * 6] = (short)(indexvert + (2 + i * 2) % STAR_PRIM_COUNT);
                indices[indexindex + 5 + i * 6] = (short)(indexvert + STAR_PRIM_COUNT); 
            }

            verts[indexvert + STAR_PRIM_COUNT] = new VertexPositionColor(new Vector3(0, 0, id), Color.White);
        }

        public static void Reset()
        {
            instances.Reset();
        }

        public static void DrawAll(Map map)
        {
            instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }

        public Star(Map map)
            : base(ObjectType.Star)
        {
            Respawn(map);

            // Runs between 0 and 499 updates, so stars do not all begin at their spawn point.
            for(int i = Global.rnd.Next(500); i > 0; --i)
                Update(map, null); 
        }

        public override void Update(Map map, Objects objects)
        {
            if (respawndelay > 0)
            {
                // Alpha is the remaining delay divided by 50 and reaches 0 as the count ends. For
                // example, a delay of 25 gives 0.5; delays over 50 start above 1.
                color.W = respawndelay / 50.0f;
                
                // The star keeps moving while it fades and respawns when the count reaches zero.
                if((--respawndelay) == 0)
                {
                    Respawn(map);
                } 
            }

            pos += vector;
            vector.Y += scale.X * 0.00005f;

            angle += anglediff;

            // The delay is chosen only once per flight. A draw of 0 leaves respawndelay at 0, so
            // the check fires again and draws a new delay on the next update.
            if (pos.Y > deadypos && respawndelay == 0) {
                respawndelay = Global.rnd.Next(200);
            }

            base.Update(map, objects);
        }

        void Respawn(Map map) {
            //Random angle for the starfield
            float ang0 = Global.RndFloat(MathHelper.PiOver2);

            //Base size on the zoom scale
            scale = new Vector2(128.0f / map.ScaleForRelativeStuff);

            if(Global.rnd.Next(2) == 0) {
                scale *= 1.0f + Global.RndFloat(0.5f);
            } else {
                scale /= 1.0f + Global.RndFloat(0.5f);
            }

            // The speed is scaled by scale.X, so larger stars also move faster.
            float angdiff = 0.01f + Global.RndFloat()*0.03f;

            Vector2 startpos;

            // Half of the stars start 32 pixels off the bottom-left corner at angle ang0. The rest
            // start off the bottom-right corner at the mirrored angle -ang0.
            if (Global.rnd.Next(2) == 0) {
                vector = Global.AngleDistToVector(ang0, scale.X*angdiff);
                startpos = new Vector2(-32, Global.screenHeight+32);
            } else {
                vector = Global.AngleDistToVector(-ang0, scale.X*angdiff);
                startpos = new Vector2(Global.screenWidth+32, Global.screenHeight+32);
            }


            pos = map.ScreenToWorld(startpos);
            // The flight ends once Y passes this starting value again.
            deadypos = pos.Y;


            color = new Vector4(Global.RndFloat(0.5f), Global.RndFloat(0.5f),
                                                        Global.RndFloat(0.5f), 1.0f);

            angle = 0;
            // Spin per update is 0.02 plus a random amount, with a random sign.
            anglediff = 0.02f + Global.RndFloat(0.04f);
            if(Global.rnd.Next(2)==0)
                anglediff = -anglediff;

        }

        public override void Draw(Map map)
        {
            instances.Draw(pos, angle, scale.X, color);

            base.Draw(map);
        }
    }
}
