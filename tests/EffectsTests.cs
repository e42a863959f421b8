using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class EffectsTests
    {
        readonly GameFixture fixture;

        public EffectsTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        static bool AnyLit(RenderTarget2D target)
        {
            var pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels.Any(c => c.A > 0 && (c.R > 0 || c.G > 0 || c.B > 0));
        }

        /// <summary>
        /// The half-screen target holds the map as the effects draw it: its tiles and outline, and in a
        /// level also its background, the tiles' shadow and the stars, pings and stripes.
        /// </summary>
        [Fact]
        public void EveryEffectLoadsAndTheMenuAndALevelDraw()
        {
            var fx = ContentStore.Effects.fractals.Concat(new[] { ContentStore.Effects.map, ContentStore.Effects.outline,
                ContentStore.Effects.basic, ContentStore.Effects.glowstick, ContentStore.Effects.checkpoint,
                ContentStore.Effects.circletrans, ContentStore.Effects.goalblob, ContentStore.Effects.powerbar });
            Assert.All(fx, Assert.NotNull);

            var level = typeof(Game1).GetField("level", BindingFlags.NonPublic | BindingFlags.Instance);
            level.SetValue(fixture.Game, null);
            fixture.Step(2);
            Assert.True(AnyLit(RenderTargets.HalfScreen));

            level.SetValue(fixture.Game, new Level(0, Difficulty.Easy));
            fixture.Step(2);
            Assert.True(AnyLit(RenderTargets.HalfScreen));
            level.SetValue(fixture.Game, null);
        }
    }
}
