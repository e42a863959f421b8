using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrowingPains.Tests
{
    /// <summary>
    /// The one running Game1 of the test process, with the pad stand-in that Program adds, stepped a
    /// frame at a time. Saves go to a fresh folder; maps/ is found from the working directory as the
    /// game finds it, so that is the output folder.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly Game1 Game;
        public readonly KeyboardPad Pad;
        public readonly string SaveDir;
        readonly object platform;
        readonly MethodInfo pumpevents;

        public GameFixture()
        {
            SaveDir = Path.Combine(Path.GetTempPath(), "growingpains-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GROWINGPAINS_SAVE_DIR", SaveDir);
            // Sessions of copies running on this machine are not seen from here.
            Environment.SetEnvironmentVariable("GROWINGPAINS_NET_DIR", Path.Combine(SaveDir, "sessions"));
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Game = new Game1();
            Pad = new KeyboardPad(Game);
            Game.Components.Add(Pad);
            // Frames run as fast as they can; the game steps by its target elapsed time anyway.
            Game.IsFixedTimeStep = false;
            // RunOneFrame does not handle SDL's events as Run's loop does, so each step hands them
            // to MonoGame's platform first (the pad is connected through one).
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pumpevents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            Step(2);
        }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                pumpevents.Invoke(platform, null);
                Game.RunOneFrame();
            }
        }

        /// <summary>
        /// Holds the buttons for a few frames, then lets go for a few, so the game sees one press.
        /// </summary>
        public void Press(Buttons buttons, int hold = 3)
        {
            Pad.Held |= buttons;
            Step(hold);
            Pad.Held &= ~buttons;
            Step(3);
        }

        public void Dispose()
        {
            Game.Dispose();
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
