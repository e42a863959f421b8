/*
 * Marks a respawn spot: the first time the player touches a checkpoint, it plays a sound, moves
 * the global restart position and size into it, and starts a colour flash. All checkpoints write
 * their quads into one shared static vertex array. Each frame therefore needs Reset first, then
 * every checkpoint's Draw to append six vertices, then one DrawAll to render them together.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class Checkpoint : GameObject
    {
        /// <summary>
        /// The shared array has room for this many quads, so nextid must stay below it within one
        /// frame.
        /// </summary>
        private const int MAX_POINTS = 16;
        private const int HIGHLIGHT_UP = 30;
        /// <summary>
        /// Evaluates to 100. The flash spends its first 30 ticks fading from white to red and the
        /// last 100 fading back to white.
        /// </summary>
        private const int HIGHLIGHT_DOWN = HIGHLIGHT_TIME - HIGHLIGHT_UP;
        private const int HIGHLIGHT_TIME = 130;

        /* Rendering */
        private static VertexPositionColorTexture[] verts;
        /// <summary>
        /// Number of quads appended since Reset, which is also the slot the next Draw writes to.
        /// </summary>
        private static int nextid;

        private Player player;
        private int highlight;
        private bool activated;

        public static void StaticInit()
        {
            verts = new VertexPositionColorTexture[MAX_POINTS * 6];
        }

        public static void Reset()
        {
            nextid = 0;
        }

        public static void DrawAll(Map map)
        {
            if (nextid == 0)
                return;

            Effect eff = ContentStore.Effects.checkpoint;
            eff.Parameters["Projection"].SetValue(Global.projection);
            eff.Parameters["View"].SetValue(map.GetView());
            eff.Parameters["Angle"].SetValue(Global.ticker * 0.1f);
            eff.CurrentTechnique.Passes[0].Apply();

            // Draws two triangles per appended quad. Only the first nextid*6 vertices are read, so
            // slots left over from earlier frames are ignored.
            Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, verts, 0, nextid * 2);
        }

        public bool Activated
        {
            get
            {
                return activated;
            }
        }

        public Checkpoint(System.IO.BinaryReader reader, Player player)
            : base(ObjectType.Checkpoint, reader)
        {
            this.player = player;
        }

        public override void Update(Map map, Objects objects)
        {
            // The activated flag limits this to the first contact, so later touches leave the
            // restart point alone.
            if (Hit(player) && !activated)
            {
                Sound.PlaySound("Checkpoint");

                // The restart point is a quarter width in and half height up from pos, with half
                // the size. A 64x64 checkpoint gives an offset of (16, 32) and a restart scale of
                // (32, 32).
                Global.restartpos = pos + new Vector2(scale.X / 4 , scale.Y / 2);
                Global.restartscale = scale / 2;
                Counters.Add();
                highlight = HIGHLIGHT_TIME;
                activated = true;
            }

            if (highlight > 0)
                highlight--;

            base.Update(map, objects);
        }

        public override void Draw(Map map)
        {
            Color c = Color.White;
            if (activated)
            {
                // highlight counts down from 130. Above 100, g runs from 1 to 0, so the colour
                // goes from white to red; 115 gives (1, 0.5, 0.5). Below that, g = highlight/100,
                // so 50 also gives (1, 0.5, 0.5), and 0 settles back to white.
                if (highlight > HIGHLIGHT_DOWN)
                {
                    float g = (highlight - HIGHLIGHT_DOWN) / (float)HIGHLIGHT_UP;
                    c = new Color(1, g, g);
                }
                else
                {
                    float g = highlight / (float)HIGHLIGHT_DOWN;
                    c = new Color(1, 1 - g, 1 - g);
                }
            }
            
            // The quad reaches 20% of scale past each side, and the texture coordinates run from
            // -0.2 to 1.2 to match. Texture space 0..1 therefore lands exactly on pos..pos+scale.
            Vector2 botleft = pos - scale * 0.2f;
            Vector2 topright = pos + scale * 1.2f;

            // The two triangles share the bottom-right and top-left corners to fill the quad.
            verts[nextid * 6] = new VertexPositionColorTexture(new Vector3(botleft.X, botleft.Y, 0), c, new Vector2(-0.2f, -0.2f));
            verts[nextid * 6 + 1] = new VertexPositionColorTexture(new Vector3(topright.X, botleft.Y, 0), c, new Vector2(1.2f, -0.2f));
            verts[nextid * 6 + 2] = new VertexPositionColorTexture(new Vector3(botleft.X, topright.Y, 0), c, new Vector2(-0.2f, 1.2f));

            verts[nextid * 6 + 3] = new VertexPositionColorTexture(new Vector3(botleft.X, topright.Y, 0), c, new Vector2(-0.2f, 1.2f));
            verts[nextid * 6 + 4] = new VertexPositionColorTexture(new Vector3(topright.X, botleft.Y, 0), c, new Vector2(1.2f, -0.2f));
            verts[nextid * 6 + 5] = new VertexPositionColorTexture(new Vector3(topright.X, topright.Y, 0), c, new Vector2(1.2f, 1.2f));

            // Advancing the count reserves this slot and also tells DrawAll how many triangles to
            // draw.
            nextid++;

            base.Draw(map);
        }
    }
}
