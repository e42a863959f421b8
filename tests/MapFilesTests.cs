using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class MapFilesTests
    {
        const float U = 1f / 8192;

        /// <summary>
        /// The running game gives the graphics device and has loaded the content the levels use.
        /// </summary>
        public MapFilesTests(GameFixture fixture)
        {
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static bool Solid(Map map, float l, float t, float r, float b)
        {
            float newpos;
            return map.Collide(new Vector2(l, t), new Vector2(r - l, b - t), Direction.Down, out newpos);
        }

        /// <summary>
        /// LevelStore reads the ten level files. Menus reads the trial or the full menu map: PRESS START
        /// around the start menu, a label in each row band of the main menu (six in trial, five in the
        /// full game) and nothing over the points the sub menus zoom in to, as they draw under the map.
        /// </summary>
        [Fact]
        public void LevelStoreAndMenusReadTheirMapFiles()
        {
            LevelStore.LoadAll();
            float[] bands = { -0.46875f, -0.0625f, 0.34375f, 0.78125f, 1.1875f, 1.59375f, 2f };
            var sub = new[] { new Vector2(-0.3134766f, -0.328125f), new Vector2(0.2832031f, 0.09350586f),
                new Vector2(-0.1875f, 0.4841309f), new Vector2(-0.3261719f, 0.9973145f) };
            try
            {
                foreach (bool trial in new[] { true, false })
                {
                    Guide.SetFullGameForTest(!trial);
                    var map = Field<Map>(new Menus(), "map");
                    Assert.True(Solid(map, -1236, -300, 964, -16));
                    for (int i = 0; i < 6; i++)
                        Assert.Equal(i < 5 || trial, Solid(map, -2, bands[i], 2.125f, bands[i + 1]));
                    Assert.All(sub, p => Assert.False(Solid(map, p.X - 0.004f, p.Y - 0.004f, p.X + 0.004f, p.Y + 0.004f)));
                }
            }
            finally
            {
                Guide.SetFullGameForTest(false);
            }
        }

        /// <summary>
        /// Each level, parsed by Level at each difficulty, and the tutorial hold a goal, and the player
        /// starts in an empty box on a floor.
        /// </summary>
        [Fact]
        public void EveryLevelHoldsAGoalAtEachDifficulty()
        {
            var levels = Enumerable.Range(0, LevelStore.LEVEL_COUNT).SelectMany(n =>
                new[] { Difficulty.Easy, Difficulty.Medium, Difficulty.Hard }.Select(d => new Level(n, d)));
            foreach (var level in levels.Append(new Level()))
            {
                var objects = Field<Objects>(level, "objects");
                Assert.Contains(Field<List<GameObject>>(objects, "objects"), o => o.ObjectType == ObjectType.Goal);
                var map = Field<Map>(level, "map");
                Assert.False(Solid(map, 0, -U, U, 0));
                Assert.True(Solid(map, 0, 0, U, U / 8));
            }
        }

        /// <summary>
        /// FindAllMostSplits, which Map.Load runs, marks each split by what most of its area holds:
        /// a mostly solid split painted mostly empty turns back, and splits eight levels deep
        /// (counts up to 65536) are weighed right.
        /// </summary>
        [Fact]
        public void SplitsAreMarkedByWhatMostOfTheirAreaHolds()
        {
            var root = new MapSection(new Rect(0, 1024, 0, 1024), MapSection.Tile.Solid);
            root.SetTile(MapSection.Tile.Empty, new Rect(0, 512, 0, 512));
            root.FindAllMostSplits(root);
            Assert.Equal(MapSection.Tile.SplitMostSolid, Field<MapSection.Tile>(root, "tile"));
            root.SetTile(MapSection.Tile.Empty, new Rect(0, 512, 512, 1024));
            root.SetTile(MapSection.Tile.Empty, new Rect(512, 1024, 0, 512));
            root.FindAllMostSplits(root);
            Assert.Equal(MapSection.Tile.SplitMostEmpty, Field<MapSection.Tile>(root, "tile"));

            // One 2 x 2 cell in each 4 x 4 solid over the three empty quarters: 3 to 1 empty.
            for (int x = 0; x < 1024; x += 4)
                for (int y = 0; y < 1024; y += 4)
                    if (x < 512 || y < 512)
                        root.SetTile(MapSection.Tile.Solid, new Rect(y, y + 2, x, x + 2));
            root.FindAllMostSplits(root);
            Assert.Equal(MapSection.Tile.SplitMostEmpty, Field<MapSection.Tile>(root, "tile"));
        }
    }
}
