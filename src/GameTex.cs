/*
 * Pairs a texture with an optional source rectangle, so a whole texture and a single frame cut
 * from a sprite sheet can be sized, sampled and drawn the same way. Each size, texture-coordinate,
 * pixel and draw member checks srcrect and falls back to the full texture when it is null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class GameTex
    {
        Texture2D tex;
        Rectangle? srcrect;

        public Texture2D Tex 
        {
            get { return tex; }
        }

        public Rectangle? Rect
        {
            get { return srcrect; }
        }

        /// <summary>
        /// Gives the rectangle's corner as a 0–1 proportion of the whole texture. For example, a
        /// left edge of 32 in a texture 128 wide gives 0.25. Without a rectangle this is (0,0), and
        /// TexCoordBR is (1,1).
        /// </summary>
        public Vector2 TexCoordTL
        {
            get
            {
                if (srcrect.HasValue)
                {
                    float x, y;
                    x = (float)srcrect.Value.Left / tex.Width;
                    y = (float)srcrect.Value.Top / tex.Height;
                    return new Vector2(x, y);
                }
                else
                {
                    return Vector2.Zero;
                }
            }
        }

        public Vector2 TexCoordBR
        {
            get
            {
                if (srcrect.HasValue)
                {
                    float x, y;
                    x = (float)srcrect.Value.Right / tex.Width;
                    y = (float)srcrect.Value.Bottom / tex.Height;
                    return new Vector2(x, y);
                }
                else
                {
                    return Vector2.One;
                }
            }
        }
                

        public GameTex(Texture2D texture)
        {
            tex = texture;
            srcrect = null;
        }

        public GameTex(Texture2D texture, Rectangle srcrect)
        {
            tex = texture;
            this.srcrect = srcrect;
        }

        /// <summary>
        /// The caller must pass an array already sized for the region, that is Width * Height. In
        /// the rectangle case the whole texture is read, and the region is copied row by row into a
        /// tightly packed array.
        /// </summary>
        public void GetData(ref Color[] data)
        {
            if (!srcrect.HasValue)
            {
                // simple case
                tex.GetData(data);
            }
            else
            {
                // horrific inefficient way
                Color[] indata = new Color[tex.Width * tex.Height];
                tex.GetData(indata);

                for (int y = 0; y < srcrect.Value.Height; y++)
                {
                    for (int x = 0; x < srcrect.Value.Width; x++)
                    {
                        // The source index steps rows by the full texture width, offset by the
                        // rectangle's Top and Left. The destination steps rows by the rectangle's
                        // own width.
                        Color c = indata[(srcrect.Value.Top + y) * tex.Width + srcrect.Value.Left + x];
                        data[y * srcrect.Value.Width + x] = c;
                    }
                }
            }
        }

        public int Width
        {
            get
            {
                if (srcrect.HasValue)
                    return srcrect.Value.Width;
                else
                    return tex.Width;
            }
        }

        public int Height
        {
            get
            {
                if (srcrect.HasValue)
                    return srcrect.Value.Height;
                else
                    return tex.Height;
            }
        }

        public Vector2 Size
        {
            get { return new Vector2(Width, Height); }
        }

        public Vector2 Centre
        {
            // Integer division rounds odd sizes down, so a 5x7 region gives (2,3).
            get { return new Vector2(Width / 2, Height / 2); }
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color)
        {
            // A null srcrect makes SpriteBatch draw the whole texture.
            batch.Draw(tex, pos, srcrect, color);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, float scale, SpriteEffects effect, float depth)
        {
            batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 origin, Vector2 scale, SpriteEffects effect, float depth)
        {
            batch.Draw(tex, pos, srcrect, color, angle, origin, scale, effect, depth);
        }

        // tl and br give the part of the texture to draw, as proportions from 0 to 1
        public void Draw(SpriteBatch batch, Vector2 pos, Vector2 tl, Vector2 br, Color color)
        {
            // source rectangle
            Rectangle src = srcrect ?? new Rectangle(0, 0, tex.Width, tex.Height);

            // part of the source rectangle
            Rectangle part = new Rectangle((int)(src.X + src.Width * tl.X), (int)(src.Y + src.Height * tl.Y),
                (int)(src.Width * (br.X - tl.X)), (int)(src.Height * (br.Y - tl.Y)));

            // draw
            batch.Draw(tex, pos, part, color);
        }
    }
}
