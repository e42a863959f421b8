/*
 * Checks that ContentStore.LoadContent fills each sprite-sheet animation with frames that match
 * the sheet loaded from disk: every frame must share the sheet's texture and carry the source
 * rectangle of the named frame, in the listed order. The game's own content is loaded back
 * afterwards, so later tests see the textures they expect.
 */
using Microsoft.Xna.Framework.Content;
using SpriteSheetRuntime;
using Xunit;

namespace GrowingPains.Tests
{
    /// <summary>
    /// The "Game" collection shares GameFixture with the other game test classes, and xUnit does
    /// not run tests of one collection in parallel, which matters because ContentStore's fields are
    /// static.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture fixture;

        public ContentTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LoadContentLoadsAllAndTheSheetsGiveTheirFramesInOrder()
        {
            // A fresh manager, so every asset is read from its file rather than the game's cache.
            ContentManager content = new ContentManager(fixture.Game.Services, "Content");
            try
            {
                // LoadContent overwrites the static ContentStore fields, so until the finally
                // block they point into this throwaway manager's assets.
                ContentStore.LoadContent(content);

                AssertFrames(content, "gfx/numbers/numbers", ContentStore.numbers,
                    "00", "01", "02", "03", "04", "05", "06", "07", "08", "09");
                AssertFrames(content, "gfx/coins/coins", ContentStore.coins, "coin00", "coin01", "coin02", "coin03");
                AssertFrames(content, "gfx/counter/counter", ContentStore.counter, "counter00", "counter01");
            }
            finally
            {
                // The running game keeps its own content.
                ContentStore.LoadContent(fixture.Game.Content);
            }
        }

        /// <summary>
        /// The sheet comes from the same manager LoadContent used, so ContentManager's per-name
        /// cache hands back the same instance and Assert.Same on the texture can hold; for counter,
        /// frames must hold exactly 2 entries, frame 1 being the rectangle of "counter01".
        /// </summary>
        static void AssertFrames(ContentManager content, string sheetname, SpriteSheetAnimation frames, params string[] names)
        {
            SpriteSheet sheet = content.Load<SpriteSheet>(sheetname);
            Assert.Equal(names.Length, frames.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Same(sheet.Texture, frames[i].Tex);
                Assert.Equal(sheet.SourceRectangle(sheet.GetIndex(names[i])), frames[i].Rect);
            }
        }
    }
}
