using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    /// <summary>
    /// Glowing spark, used in particle systems
    /// </summary>
    class Spark
    {
        /// <summary>
        /// Each spark is drawn as one line, two vertices, so the shared vertex array holds
        /// MAX_SPARKS * 2 entries. Drawing more than MAX_SPARKS sparks between two Reset calls
        /// would run past the end of the array.
        /// </summary>
        private const int MAX_SPARKS = 2000;

        private static VertexPositionColor[] verts = new VertexPositionColor[MAX_SPARKS * 2];
        private static BasicEffect effect;
        private static int nextid;

        /// <summary>
        /// Position and movement directional vector
        /// </summary>
        private Vector2 pos, vector;

        /// <summary>
        /// Current scale and alpha
        /// </summary>
        private float scale, alpha;


        /// <summary>
        /// Create the static assets 
        /// </summary>
        public static void StaticInit() {
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.VertexColorEnabled = true;
            effect.World = Matrix.Identity;

            for (int i = 0; i < verts.Length; i++) {
                verts[i] = new VertexPositionColor(Vector3.Zero, Color.White);
            }
        }

        /// <summary>
        /// Reset the sparks for drawing, gets ready to draw a brand new frame or map view 
        /// </summary>
        public static void Reset() {
            // Draw fills the array from slot 0 again, so Reset must be called before each batch of
            // Draw calls or vertices keep piling up past the array's end.
            nextid = 0;
        }

        /// <summary>
        /// Draw all the sparks in a big vertex array, using the global projection and the map's view
        /// </summary>
        public static void DrawAll(Map map) {
            // DrawUserPrimitives with a primitive count of zero is skipped, so nothing is sent for
            // a frame with no sparks.
            if (nextid == 0) {
                return;
            }
            effect.Projection = Global.projection;
            effect.View = map.GetView();
            effect.CurrentTechnique.Passes[0].Apply();
            // nextid counts sparks, and a LineList takes one primitive per two vertices, so nextid
            // is the number of lines to draw.
            Global.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, verts, 0, nextid);
        }


        public Spark(float scale) {
            this.scale = scale;
        }

        public void ReInit() {
            alpha = 0f;
        }

        public void Start(Vector2 pos, Vector2 vector) {
            this.pos = pos;
            this.vector = vector;
            alpha = 1f;
        }

        public void Update() {
            pos += vector * scale;
            // A small constant added to Y every tick bends the path; at 0.01 per tick a spark
            // starting still moves 0.5 along Y after 50 ticks.
            vector.Y += 0.01f;

            if (alpha > 0) {
                // Alpha drops by 0.02 per tick, so a spark started at 1 fades out in 50 ticks. It
                // can go slightly below zero before the check stops it.
                alpha -= 0.02f;
            }
        }
        
        public void Draw() {
            Vector2 forward = vector;
            // A zero vector normalizes to NaN, which would put a NaN tip vertex into the array.
            forward.Normalize();
            // The tail sits at pos and the tip 0.4 * scale ahead along the direction of travel,
            // dimmer at the tail and brighter at the tip.
            Vector2 tip = pos + forward * 0.4f * scale;
            verts[nextid * 2] = new VertexPositionColor(new Vector3(pos, 0), new Color(0.5f, 0.5f, 0.5f, alpha));
            verts[nextid * 2 + 1] = new VertexPositionColor(new Vector3(tip, 0), new Color(1f, 1f, 1f, alpha));
            nextid++;
        }
    }
}
