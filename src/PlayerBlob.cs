/*
 * Small circles that burst from the player. StaticInit builds BLOB_COUNT circle meshes, each with
 * its own colour jittered around the player's HSV colour. Each PlayerBlob picks a random launch
 * velocity, biased upward, and adds the player's velocity. Update bounces it off whatever Move
 * reports and applies horizontal drag and gravity, and Draw places it by centre and width.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace GrowingPains
{
    class PlayerBlob: GameObject
    {
        public const int BLOB_COUNT = 6 * 8;

        const int CIRCLE_SEGS = 16; // vertices around the outside
        const int PRIM_COUNT = CIRCLE_SEGS;
        const int VERTEX_COUNT = CIRCLE_SEGS + 1;
        const int INDEX_COUNT = CIRCLE_SEGS * 3;

        const float MAX_ANGLE = MathHelper.PiOver2 - 0.3f;

        static Instances<VertexPositionColor> instances;

        public static void StaticInit()
        {
            VertexPositionColor[] vertices = new VertexPositionColor[BLOB_COUNT * VERTEX_COUNT];
            short[] indices = new short[BLOB_COUNT * INDEX_COUNT];

            for (int i = 0; i < BLOB_COUNT; i++)
            {
                // Hue varies by ±0.1, saturation by ±0.25 and value by ±0.2; the colour is baked
                // into the vertices, so each slot's colour is fixed when StaticInit runs.
                float hue = Colors.PLAYER_HUE + Global.RndFloat(0.2f) - 0.1f;
                float sat = Colors.PLAYER_SAT + Global.RndFloat(0.5f) - 0.25f;
                float val = Colors.PLAYER_VAL + Global.RndFloat(0.4f) - 0.20f;

                Color col = Colors.HSVtoColor(hue, sat, val);

                int vi = i * VERTEX_COUNT;
                int ii = i * INDEX_COUNT;

                for (int j = 0; j < CIRCLE_SEGS; j++)
                {
                    float angle = MathHelper.TwoPi * j / CIRCLE_SEGS;
                    Vector2 ofs = Global.AngleDistToVector(angle, 0.5f);
                    vertices[vi + j] = new VertexPositionColor(new Vector3(ofs, i), col);

                    indices[ii + j * 3 + 0] = (short)(vi + j);
                    indices[ii + j * 3 + 1] = (short)(vi + (j + 1) % CIRCLE_SEGS);
                    indices[ii + j * 3 + 2] = (short)(vi + CIRCLE_SEGS);
                }

                vertices[vi + CIRCLE_SEGS] = new VertexPositionColor(new Vector3(0, 0, i), col);
            }

            instances = new Instances<VertexPositionColor>(vertices, indices, VERTEX_COUNT, INDEX_COUNT, BLOB_COUNT);
        }

        public static void Reset()
        {
            instances.Reset();
        }

        public static void DrawAll(Map map)
        {
            instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
        }

        public PlayerBlob(Vector2 pos, Vector2 startvector, Vector2 scale) : base(ObjectType.PlayerBlob)
        {
            this.pos = pos - scale / 2;
            this.scale = scale;

            // generate a random vector that keeps all the blobs spread evenly within a circle:
            float anglex = Global.RndFloat(MAX_ANGLE);
            float angley = Global.RndFloat(MAX_ANGLE);

            // Each component is tan of a random angle below MAX_ANGLE (about 1.27 rad, tan ≈ 3.23)
            // divided by MAX_VALUE. This gives 0 to 1, skewed toward small values: half the
            // maximum angle gives 0.737 / 3.23 ≈ 0.23.
            vector.X = (float)Math.Tan(anglex) / MAX_VALUE;
            vector.Y = (float)Math.Tan(angley) / MAX_VALUE;

            if (Global.rnd.Next(2) == 0)
                vector.X = -vector.X;

            if (Global.rnd.Next(2) == 0)
                vector.Y = -vector.Y;

            // After the random signs, subtracting 1 shifts the burst upward, against the +Y
            // gravity applied in Update.
            vector.Y -= 1f;

            // add in player's velocity:
            vector += startvector;
        }

        /// <summary>
        /// Static field, set before any constructor runs, from the constant MAX_ANGLE.
        /// </summary>
        static float MAX_VALUE = (float)Math.Tan(MAX_ANGLE);

        public override void Update(Map map, Objects objects)
        {
            var dir = Move(map, objects);
            if ((dir & Direction.Left) != 0 || (dir & Direction.Right) != 0)
                vector.X = -vector.X * 0.8f;
            if ((dir & Direction.Up) != 0 || (dir & Direction.Down) != 0)
                vector.Y = -vector.Y * 0.8f;

            vector.X = Global.TendToZero(vector.X, 0.004f);
            vector.Y += 0.05f;

            base.Update(map, objects);
        }

        public override void Draw(Map map)
        {
            instances.Draw(Centre, 0, scale.X, 1);

            base.Draw(map);
        }
    }
}
