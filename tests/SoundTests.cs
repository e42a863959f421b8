using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace GrowingPains.Tests
{
    /// <summary>
    /// In the running game's collection: Game1 has called Sound.StaticInit, and audio can't come back
    /// in a process once a game has been disposed.
    /// </summary>
    [Collection("Game")]
    public class SoundTests
    {
        public SoundTests(GameFixture fixture)
        {
        }

        /// <summary>
        /// The banks the build writes hold every cue the game plays, the "Default" category and the
        /// per-cue "Distance" variable; Laser keeps looping at its resting distance.
        /// </summary>
        [Fact]
        public void EveryCueThatTheGameNamesPlays()
        {
            Sound.SoundVolume = Sound.SoundVolume;
            foreach (string name in new[] { "Checkpoint", "Collect", "Death", "DoorOpen", "Explode", "Goal",
                "Jump", "Land", "MenuCancel", "MenuMove", "MenuSelect", "Grow", "Shrink" })
                Assert.True(Sound.PlaySound(name).IsPlaying, name);
            foreach (string name in new[] { "Explode", "Launch", "Spike" })
                Assert.True(Sound.PlaySound(name, 2.5f).IsPlaying, name);

            Cue laser = Sound.PlaySound("Laser", 1000f);
            Assert.Equal(1000f, laser.GetVariable("Distance"));
            Cue move = Sound.PlaySound("MenuMove");
            for (int i = 0; i < 60; i++)
            {
                Sound.Update();
                Thread.Sleep(16);
            }
            Assert.False(move.IsPlaying);
            Assert.True(laser.IsPlaying);
            laser.Stop(AudioStopOptions.Immediate);
        }
    }
}
