/*
 * Cuts a fixed number of consecutive frames out of a sprite sheet into GameTex objects, starting
 * at the entry named name + "00", and returns them by index.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains 
{
    class SpriteSheetAnimation
    {
        GameTex[] list;

        public SpriteSheetAnimation(SpriteSheetRuntime.SpriteSheet sheet, string name, int frames)
        {
            // Frames are taken from consecutive indices after the "00" entry. For example, "coin"
            // with 4 frames reads indices idx through idx + 3.
            int idx = sheet.GetIndex(name + "00");

            list = new GameTex[frames];
            for (int i = 0; i < frames; i++)
            {
                list[i] = new GameTex(sheet.Texture, sheet.SourceRectangle(idx++));
            }
        }

        public int Length
        {
            get { return list.Length; }
        }

        public GameTex this[int frame]
        {
            get { return list[frame]; }
        }
    }
}
