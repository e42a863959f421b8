/*
 * Draws a horizontal power meter. Animated blob quads are rendered with a shader effect into an
 * offscreen target, and a left part of that target is then shown over a backing texture and under
 * a frame. The constructor builds the blob geometry, the target and the sprite batch, and sets the
 * fixed effect parameters. Update eases the drawn scale toward the requested one. PreRender fills
 * the target that Draw samples, so it has to run first in each frame. The GPU resources are
 * static, so building a new bar replaces the resources of any earlier one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains {
    class PowerBar {

        private const int BLOB_COUNT = 64;
        private const int BAR_WIDTH = 512;
        private const int BAR_HEIGHT = 64;


        private static VertexBuffer vertices;
        private static IndexBuffer indices;
        private static RenderTarget2D rendertarg;
        private static SpriteBatch batch;

        private float scale;
        private float targetscale;

        
        public PowerBar() {
            // Each new player makes a new bar, so the bar of the player before is released.
            if (vertices != null) {
                vertices.Dispose();
                indices.Dispose();
                rendertarg.Dispose();
                batch.Dispose();
            }

            // Three rings of 64 blobs, each blob a quad of 4 vertices and 6 indices: 768 vertices
            // and 1152 indices, which fits the 16-bit short index range.
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[3*BLOB_COUNT*4];
            short[] tris = new short[3*BLOB_COUNT*6];

            for (int j = 0; j < 3; j++)
            {
                Vector2 texcoord = Vector2.Zero;
                // Rings start a third of a turn apart, at 0, 2π/3 and 4π/3.
                float startangle =  j * MathHelper.TwoPi / 3;

                // Each ring takes its own quarter of the blob texture: ring 0 top-left, ring 1
                // top-right, ring 2 bottom-left. Each quad spans 0.5 along both texture axes.
                if (j == 1)
                    texcoord = new Vector2(0.5f, 0.0f);
                if (j == 2)
                    texcoord = new Vector2(0.0f, 0.5f);

                for (int i = 0; i < BLOB_COUNT; i++)
                {
                    Vector2 size = new Vector2(20.0f, 20.0f);

                    //X = distance
                    //Y = angle at middle
                    //Z = angle at edge
                    Vector3 data = new Vector3(i * 8.0f, startangle + i * 0.2f, startangle + i * 0.4f);

                    // Example: blob 2 of ring 1 starts at vertex (64+2)*4 = 264 and index 396.
                    int vertexoffset = (j * BLOB_COUNT + i) * 4;
                    int indexoffset = (j * BLOB_COUNT + i)*6;

                    verts[vertexoffset + 0] =
                        new VertexPositionNormalTexture(new Vector3(-size.X, -size.Y, 0), data,
                            new Vector2(texcoord.X, texcoord.Y));
                    verts[vertexoffset + 1] =
                        new VertexPositionNormalTexture(new Vector3(size.X, -size.Y, 0), data,
                            new Vector2(texcoord.X + 0.5f, texcoord.Y));
                    verts[vertexoffset + 2] =
                        new VertexPositionNormalTexture(new Vector3(-size.X, size.Y, 0), data,
                            new Vector2(texcoord.X, texcoord.Y + 0.5f));
                    verts[vertexoffset + 3] =
                        new VertexPositionNormalTexture(new Vector3(size.X, size.Y, 0), data,
                            new Vector2(texcoord.X + 0.5f, texcoord.Y + 0.5f));

                    // Two triangles, 0-1-2 and 1-3-2, cover the quad.
                    tris[indexoffset + 0] = (short)(vertexoffset + 0);
                    tris[indexoffset + 1] = (short)(vertexoffset + 1);
                    tris[indexoffset + 2] = (short)(vertexoffset + 2);
                    tris[indexoffset + 3] = (short)(vertexoffset + 1);
                    tris[indexoffset + 4] = (short)(vertexoffset + 3);
                    tris[indexoffset + 5] = (short)(vertexoffset + 2);
                }
            }


            vertices = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexPositionNormalTexture), verts.Length, BufferUsage.WriteOnly);
            vertices.SetData<VertexPositionNormalTexture>(verts);

            indices = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, tris.Length, BufferUsage.WriteOnly);
            indices.SetData<short>(tris);
            
            // The target is sized in screen pixels, while the projection below keeps working in
            // the unscaled 512×64 bar units.
            rendertarg = new RenderTarget2D(Global.graphics.GraphicsDevice,
                (int)Global.ScaleToScreen(BAR_WIDTH), (int)Global.ScaleToScreen(BAR_HEIGHT));


            batch = new SpriteBatch(Global.graphics.GraphicsDevice);

            Effect powerbareff = ContentStore.Effects.powerbar;

            Matrix proj = Matrix.CreateOrthographic(BAR_WIDTH, BAR_HEIGHT, -1, 1);
            // The translation is applied before the centred orthographic projection, so bar x = 0
            // lands on the left edge and x = 512 on the right edge, with y centred.
            proj = Matrix.CreateTranslation(-BAR_WIDTH / 2, 0, 0) * proj;            
            
            powerbareff.Parameters["Projection"].SetValue(proj);
            powerbareff.Parameters["Texture"].SetValue(ContentStore.barblobs);

            // targetscale stays 0 until TargetScale is set, so Update eases the scale toward 0
            // until then.
            scale = 1;
        }

        public float TargetScale {
            set {targetscale = value;}
        }

        public void Update() {
            // Each call closes 20% of the remaining gap. From 1 toward 0.5 the values run 0.9,
            // 0.82, 0.756 and onward.
            scale += (targetscale - scale) * 0.2f;
        }

        public void PreRender() {
            // Draw reads this target as a texture, so another render target must be bound again
            // before Draw is called.
            Global.graphics.GraphicsDevice.SetRenderTarget(rendertarg);
            Global.graphics.GraphicsDevice.Clear(Color.Black);
            // Additive blending over the black clear makes overlapping blobs brighter. Culling is
            // off, so every quad is drawn whatever its winding.
            Global.graphics.GraphicsDevice.BlendState = BlendState.Additive;
            Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            
            Effect powerbareff = ContentStore.Effects.powerbar;

            powerbareff.Parameters["Scale"].SetValue(scale);
            powerbareff.Parameters["Time"].SetValue(Global.ticker);
            powerbareff.Techniques[0].Passes[0].Apply();

            Global.graphics.GraphicsDevice.SetVertexBuffer(vertices);            
            Global.graphics.GraphicsDevice.Indices = indices;
            // Draws the whole buffer: 768 vertices forming 384 triangles.
            Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,0, 4*BLOB_COUNT*3, 0, 2*BLOB_COUNT*3);
        }

        public void Draw(float amount) {
            batch.Begin();

            // Centres the target horizontally and places its top 8% of the way down the screen.
            Vector2 start = new Vector2(Global.screenWidth*0.5f - rendertarg.Width/2, Global.screenHeight*0.08f);

            // amount is the filled fraction. With a 512-pixel target and amount 0.25, cutoff is
            // 128: blob columns 0 to 127 are drawn at start, and backing columns 128 to 511 are
            // drawn from start + 128.
            int cutoff = (int)(amount*rendertarg.Width);
            Rectangle nextrect = new Rectangle(cutoff, 0, rendertarg.Width - cutoff, rendertarg.Height);
            Vector2 offset1 = start + new Vector2(cutoff, 0);
            batch.Draw(ContentStore.barbacking, offset1, nextrect, 
                new Color(1.0f, 1.0f, 1.0f, 0.5f));

            Rectangle rect = new Rectangle(0, 0, (int)(amount*rendertarg.Width), rendertarg.Height);
            batch.Draw(rendertarg, start, rect, new Color(1.0f, 1.0f, 1.0f, 0.5f));

            Texture2D frame = ContentStore.barframe;
            float w = Global.ScaleToScreen(frame.Width);
            float h = Global.ScaleToScreen(frame.Height);
            // The frame is drawn at screen scale and shifted up and left by half its size
            // difference from the target, which centres it over the bar.
            batch.Draw(frame,
                            start - (new Vector2(w - rendertarg.Width, h - rendertarg.Height) / 2), 
                            null, Color.White, 0.0f, Vector2.Zero, 
                            Global.ScaleToScreen(1.0f), SpriteEffects.None, 0.0f);

            batch.End();
        }
    }
}
