// Replacement for the SpriteSheetRuntime sample library (not served): a texture holding named frames,
// and its content reader. The .xnb is written by the content build's writer (stubs/) in this layout:
// the Texture2D object, an Int32 frame count, then per frame its name (string) and its source
// rectangle as four Int32s (X, Y, Width, Height). Frames keep the order they were written in.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        readonly Dictionary<string, int> names;
        readonly List<Rectangle> rectangles;

        internal SpriteSheet(Texture2D texture, Dictionary<string, int> names, List<Rectangle> rectangles)
        {
            Texture = texture;
            this.names = names;
            this.rectangles = rectangles;
        }

        public Texture2D Texture { get; private set; }

        public int GetIndex(string name)
        {
            return names[name];
        }

        public Rectangle SourceRectangle(int index)
        {
            return rectangles[index];
        }
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();
            int count = input.ReadInt32();
            Dictionary<string, int> names = new Dictionary<string, int>();
            List<Rectangle> rectangles = new List<Rectangle>();
            for (int i = 0; i < count; i++)
            {
                names.Add(input.ReadString(), i);
                rectangles.Add(new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            }
            return new SpriteSheet(texture, names, rectangles);
        }
    }
}
