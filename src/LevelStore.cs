/*
 * Reads every level file into memory once and hands out readers over the cached data. Each file
 * starts with a map header, which Map.Load reads. The rest of the file is copied into a memory
 * stream that is kept for reading the level's object data later. LoadAll must run before GetLevel
 * or GetMap. In both getters a null index selects the tutorial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace GrowingPains
{
    static class LevelStore
    {
        public const int LEVEL_COUNT = 9;

        static MemoryStream[] levels;
        static Map [] maps;

        static MemoryStream tutorial_level;
        static Map tutorial_map;
        
        public static void LoadAll()
        {
            levels= new MemoryStream[LEVEL_COUNT];
            maps = new Map[LEVEL_COUNT];

            for (int a = 0; a < LEVEL_COUNT; a++)
            {
                // Files are named by a four-digit index, so level 3 reads maps/0003.gpm.
                LoadLevel("maps/" + a.ToString("0000") + ".gpm", out maps[a], out levels[a]);
            }

            LoadLevel("maps/tut.gpm", out tutorial_map, out tutorial_level);
        }

        static void LoadLevel(string filename, out Map map, out MemoryStream level)
        {
            FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader reader = new BinaryReader(file);

            map = new Map();
            map.Load(reader);

            // Whatever follows the map header, up to the end of the file, becomes the level's
            // object data.
            long size = file.Length - file.Position;
            byte[] data = new byte[size];
            reader.Read(data, 0, (int)size);
            level = new MemoryStream(data);

            reader.Close();
            file.Close();
        }

        public static BinaryReader GetLevel(int? index)
        {
            if (index == null)
            {
                // Each index has a single stream, so it is rewound here. Any reader returned
                // earlier for the same level shares this position.
                tutorial_level.Seek(0, SeekOrigin.Begin);
                return new BinaryReader(tutorial_level);
            }
            else
            {
                levels[index.Value].Seek(0, SeekOrigin.Begin);
                return new BinaryReader(levels[index.Value]);
            }
        }

        public static Map GetMap(int? index)
        {
            if (index == null)
            {
                return tutorial_map;
            }
            else
            {
                return maps[index.Value];
            }
        }
    }
}
