using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace GrowingPains.Tests
{
    /// <summary>
    /// The jobs played inside a level: level 1 (a corridor of three rooms, see maps/make_maps.py)
    /// from the play menu, with routes of pad presses.
    /// </summary>
    [Collection("Game")]
    public class PlayJobsTests : JobsTestBase
    {
        const float U = 1f / 8192;

        public PlayJobsTests(GameFixture fixture)
            : base(fixture)
        {
        }

        /// <summary>
        /// Signs in and starts level 1 from the play menu; it waits on "Press A to start".
        /// </summary>
        Level StartLevel()
        {
            SignIn();
            GameProgress.done_tutorial = true;
            Choose(0);
            f.Press(Buttons.A);
            return Game<Level>("level");
        }

        void WaitForCircle()
        {
            for (int i = 0; i < 60 && Game<object>("circlestate").ToString() != "Inactive"; i++)
                f.Step(1);
        }

        [Fact]
        public void PlayingALevelRunsJumpsGrowsOpensTheDoorDiesAndRetriesUntilGameOver()
        {
            Level level = StartLevel();
            Objects objects = Field<Objects>(level, "objects");
            Player player = objects.Player;

            // A starts; run right and jump into the first step's wall: the player slides on it in
            // the air, and A jumps off it, up and away from the wall.
            Play("2:A 3:> 82:>A 86:> 93:>");
            Assert.True(Field<int>(player, "rightslidecount") > 0 && !Field<bool>(player, "onground"));
            Play("0:>A 1:>");
            Vector2 vector = Field<Vector2>(player, "vector");
            Assert.True(vector.X < 0 && vector.Y < -0.4f);

            // On over both steps: the four glow sticks open the door, and past it is the checkpoint.
            Play("0:> 103:>A 106:> 250:>");
            Assert.Equal(4, objects.GlowSticksCollected);
            Assert.Equal(1, objects.CheckpointsReached);
            Assert.True(player.Centre.X > 100 * U);
            TimeSpan time = Field<TimeSpan>(level, "leveltime");
            Assert.True(time > TimeSpan.FromSeconds(5));

            // RT grows twice as fast (60 frames as 120: 2^(120/700) = 1.126); LT spends power and
            // holds the size; LB zooms in on the player.
            Play("0:- 15:-");
            float width = player.Scale.X;
            Play("0:r 60:-");
            Assert.InRange(player.Scale.X / width, 1.12f, 1.13f);
            width = player.Scale.X;
            Play("0:l 60:-");
            Assert.Equal(1000 - 60, Field<int>(player, "power"));
            Assert.InRange(player.Scale.X / width, 1f, 1.002f);
            Play("0:q 3:- 40:-");
            Map map = Field<Map>(level, "map");
            Assert.True(Field<bool>(level, "zoomview"));
            Assert.Equal(Global.ScaleToScreen(24) / player.Scale.X, map.Scale, 0.05f * map.Scale);
            Assert.True(Field<TimeSpan>(level, "leveltime") > time);

            // By now the checkpoint's flash has faded back to white, and the blobs of each glow
            // stick fell roughly down (a gravity angle of 2.5 to 3.5).
            Checkpoint.Reset();
            objects.FindNextCheckpoint(0, true).Draw(map);
            var verts = (VertexPositionColorTexture[])typeof(Checkpoint).GetField("verts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(Color.White, verts[0].Color);
            var blobs = (GlowBlob[])typeof(GlowBlob).GetField("bloblist", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var gravities = Array.ConvertAll(blobs, b => Field<Vector2>(b, "gravity"));
            Assert.Equal(20, Array.FindAll(gravities, g => g.Y > 0.008f).Length);

            // Running on into the mine kills the player; A retries from the checkpoint.
            Play("0:> 90:>");
            Assert.True(player.Dead);
            Assert.Equal(8, Field<int>(level, "lives"));
            Play("40:A 43:-");
            Assert.False(player.Dead);
            Assert.InRange(player.Centre.X, 100 * U, 104 * U);

            // X kills the player too; each retry starts from the checkpoint, the last life gives
            // game over, and A then returns to the menus.
            while (Field<int>(level, "lives") > 0)
            {
                Play("0:A 3:- 10:X 13:- 50:A 53:-");
                Assert.InRange(player.Centre.X, 100 * U, 104 * U);
            }
            Assert.True(player.Dead);
            Play("60:A 63:-");
            WaitForCircle();
            Assert.Null(Game<Level>("level"));
            Assert.IsType<PlayMenu>(Current);
        }
        [Fact]
        public void PauseStopsTheLevelAndResumesRestartsOrQuits()
        {
            Level level = StartLevel();
            Play("2:A 3:> 60:-");
            f.Press(Buttons.Start);
            Assert.NotNull(Field<PopUpMenu>(level, "pause"));
            TimeSpan time = Field<TimeSpan>(level, "leveltime");
            f.Step(20);
            Assert.Equal(time, Field<TimeSpan>(level, "leveltime"));

            // B, Start and Resume each close it, and the level runs on.
            f.Press(Buttons.B);
            Assert.Null(Field<PopUpMenu>(level, "pause"));
            f.Press(Buttons.Start);
            f.Press(Buttons.Start);
            Assert.Null(Field<PopUpMenu>(level, "pause"));
            f.Press(Buttons.Start);
            f.Press(Buttons.A);
            Assert.Null(Field<PopUpMenu>(level, "pause"));
            Assert.True(Field<TimeSpan>(level, "leveltime") > time);

            // Restart puts the player back at the start with the clock at zero.
            f.Press(Buttons.Start);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.A);
            Assert.Null(Field<PopUpMenu>(level, "pause"));
            Assert.True(Field<bool>(level, "start"));
            Assert.Equal(TimeSpan.Zero, Field<TimeSpan>(level, "leveltime"));
            Assert.Equal(0.5f * U, Field<Objects>(level, "objects").Player.Centre.X, 0.01f * U);

            // Quit returns to the play menu.
            f.Press(Buttons.Start);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.A);
            WaitForCircle();
            Assert.Null(Game<Level>("level"));
            Assert.IsType<PlayMenu>(Current);
        }

        /// <summary>
        /// Notes the name of every cue the audio engine has playing after each frame.
        /// </summary>
        class CueLog : GameComponent
        {
            public readonly HashSet<string> Heard = new HashSet<string>();

            public CueLog(Game game)
                : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                object engine = typeof(Sound).GetField("audioEngine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                foreach (Cue cue in Field<List<Cue>>(engine, "ActiveCues"))
                    Heard.Add(cue.Name);
            }
        }

        [Fact]
        public void SoundPlaysMenuAndGameCuesAndFadesTheMusicBetweenMenuAndLevel()
        {
            CueLog log = new CueLog(f.Game);
            f.Game.Components.Add(log);
            try
            {
                SignIn();
                f.Press(Buttons.DPadDown);
                f.Press(Buttons.DPadUp);
                Assert.Superset(new HashSet<string> { "MenuSelect", "MenuMove" }, log.Heard);

                // Starting a level fades the title music out while the circle opens; the level's
                // music then starts and comes up (the first in-game track 0.2 over the volume).
                StartLevel();
                Assert.True(MediaPlayer.Volume < Sound.MusicVolume);
                Assert.Same(ContentStore.Music.title, MediaPlayer.Queue.ActiveSong);
                WaitForCircle();
                f.Step(1);
                Assert.Same(ContentStore.Music.ingame[0], MediaPlayer.Queue.ActiveSong);
                Assert.Equal(Sound.MusicVolume + 0.2f, MediaPlayer.Volume, 3);

                // Collect a glow stick, grow, jump, land, shrink, die; pause and close it.
                log.Heard.Clear();
                Play("2:A 3:> 60:>r 70:> 82:>A 86:> 130:l 140:- 150:X 153:- 160:S 163:- 170:S 173:-");
                Assert.Superset(new HashSet<string> { "Collect", "Grow", "Jump", "Land", "Shrink", "Death", "MenuSelect", "MenuCancel" }, log.Heard);

                // Quitting fades the level's music out while the circle closes, then the title
                // music comes back.
                f.Press(Buttons.Start);
                f.Press(Buttons.DPadDown);
                f.Press(Buttons.DPadDown);
                f.Press(Buttons.A);
                Assert.True(MediaPlayer.Volume < Sound.MusicVolume + 0.2f);
                Assert.Same(ContentStore.Music.ingame[0], MediaPlayer.Queue.ActiveSong);
                WaitForCircle();
                f.Step(1);
                Assert.Same(ContentStore.Music.title, MediaPlayer.Queue.ActiveSong);
                Assert.Equal(Sound.MusicVolume, MediaPlayer.Volume, 3);
            }
            finally
            {
                f.Game.Components.Remove(log);
            }
        }

        /// <summary>
        /// Whether the back buffer is lit at its centre and near its bottom left corner (with the
        /// offscreen video driver only the bottom left 800 x 480 of it is drawn).
        /// </summary>
        (bool centre, bool corner) Sample()
        {
            GraphicsDevice device = f.Game.GraphicsDevice;
            int width = device.PresentationParameters.BackBufferWidth, height = device.PresentationParameters.BackBufferHeight;
            Color[] pixels = new Color[width * height];
            device.GetBackBufferData(pixels);
            Color centre = pixels[height / 2 * width + width / 2], corner = pixels[height * 49 / 50 * width + width / 50];
            return (centre.R + centre.G + centre.B > 30, corner.R + corner.G + corner.B > 30);
        }

        /// <summary>
        /// Samples each frame until the circle is done.
        /// </summary>
        List<(bool, bool)> Circle()
        {
            var frames = new List<(bool, bool)>();
            for (int i = 0; i < 60 && Game<object>("circlestate").ToString() != "Inactive"; i++)
            {
                f.Step(1);
                frames.Add(Sample());
            }
            return frames;
        }

        /// <summary>
        /// Holds the buttons until the circle starts.
        /// </summary>
        void Begin(Buttons buttons)
        {
            f.Pad.Held = buttons;
            for (int i = 0; i < 10 && Game<object>("circlestate").ToString() == "Inactive"; i++)
                f.Step(1);
            f.Pad.Held = 0;
        }

        [Fact]
        public void TheCircleOpensFromTheMenuIntoTheLevelAndClosesBack()
        {
            // The play menu is black at the two points sampled, the level lit all over.
            SignIn();
            GameProgress.done_tutorial = true;
            Choose(0);
            Assert.Equal((false, false), Sample());
            Begin(Buttons.A);
            Assert.Equal("ZoomOut", Game<object>("circlestate").ToString());
            var opening = Circle();
            Assert.Contains((true, false), opening);
            Assert.Equal((true, true), opening[opening.Count - 1]);
            Assert.InRange(opening.Count, 30, 40);

            f.Press(Buttons.Start);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadDown);
            Begin(Buttons.A);
            Assert.Equal("ZoomIn", Game<object>("circlestate").ToString());
            var closing = Circle();
            Assert.Contains((true, false), closing);
            Assert.Equal((false, false), closing[closing.Count - 1]);
            Assert.IsType<PlayMenu>(Current);
        }
    }
}
