/*
 * Checks InputRecord, which stores gamepad input as runs of identical frames. The tests round-trip
 * a recording through Save and the BinaryReader constructor, replay it frame by frame with Read,
 * and cover the replay handling of Start, the shoulder buttons, pauses and Reset. Pad builds a
 * state with only buttons and the left trigger set. SavedAndLoaded writes to a memory stream and
 * rewinds it before reading.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GrowingPains.Tests
{
    public class InputRecordTests
    {
        static GamePadState Pad(Buttons buttons, float lefttrigger = 0)
        {
            return new GamePadState(Vector2.Zero, Vector2.Zero, lefttrigger, 0, buttons);
        }

        static InputRecord SavedAndLoaded(InputRecord recording)
        {
            MemoryStream stream = new MemoryStream();
            recording.Save(new BinaryWriter(stream));
            // Without the rewind the reader would start at the end of what was just written and
            // find nothing.
            stream.Position = 0;
            return new InputRecord(new BinaryReader(stream));
        }

        [Fact]
        public void ReplayGivesBackEveryRecordedFrameIncludingTheLastRun()
        {
            // Runs: 3 frames of A, 300 frames of right (split at 255), 2 of the left trigger, 4 of X.
            List<GamePadState> frames = new List<GamePadState>();
            for (int i = 0; i < 3; i++) frames.Add(Pad(Buttons.A));
            for (int i = 0; i < 300; i++) frames.Add(Pad(Buttons.DPadRight));
            for (int i = 0; i < 2; i++) frames.Add(Pad(0, 1f));
            for (int i = 0; i < 4; i++) frames.Add(Pad(Buttons.X));

            InputRecord recording = new InputRecord();
            foreach (GamePadState frame in frames)
                recording.Write(frame);
            recording.StopRecording();
            // Nothing written after the stop counts.
            recording.Write(Pad(Buttons.Y));

            InputRecord replay = SavedAndLoaded(recording);
            // Length counts runs: A, right 255, right 45, trigger, X gives 5. The Y written after
            // StopRecording adds none.
            Assert.Equal(5, replay.Length);
            for (int i = 0; i < frames.Count; i++)
            {
                // Every recorded frame must come back in order. A run of 300 is replayed as 255
                // frames and then 45, with no gap or extra frame at the split.
                GamePadState state = replay.Read(false, false, false);
                Assert.Equal(frames[i].IsButtonDown(Buttons.A), state.IsButtonDown(Buttons.A));
                Assert.Equal(frames[i].IsButtonDown(Buttons.X), state.IsButtonDown(Buttons.X));
                Assert.Equal(frames[i].IsButtonDown(Buttons.DPadRight), state.IsButtonDown(Buttons.DPadRight));
                // The trigger is compared exactly, so the recorded 1f must come back unchanged.
                Assert.Equal(frames[i].Triggers.Left, state.Triggers.Left);
            }
        }

        [Fact]
        public void ReplayTakesStartAndShouldersLiveAndPauseHoldsTheRun()
        {
            InputRecord recording = new InputRecord();
            recording.Write(Pad(Buttons.A | Buttons.Start | Buttons.LeftShoulder));
            recording.Write(Pad(Buttons.B));
            recording.StopRecording();

            // Replays start from a reset, as Level.PlayRecording does.
            recording.Reset();
            // Start and the shoulder buttons are not taken from the recording. With the third
            // argument true, RightShoulder reads down though it was never recorded, while the
            // recorded Start and LeftShoulder read up.
            GamePadState first = recording.Read(false, false, true);
            Assert.True(first.IsButtonDown(Buttons.A));
            Assert.False(first.IsButtonDown(Buttons.Start));
            Assert.False(first.IsButtonDown(Buttons.LeftShoulder));
            Assert.True(first.IsButtonDown(Buttons.RightShoulder));

            // A pause keeps the current run for one more frame.
            recording.ReturnFromPause();
            Assert.True(recording.Read(false, false, false).IsButtonDown(Buttons.A));
            Assert.True(recording.Read(false, false, false).IsButtonDown(Buttons.B));

            // Reset returns to the first run, so a replay can start over from its beginning.
            recording.Reset();
            Assert.True(recording.Read(false, false, false).IsButtonDown(Buttons.A));
        }
    }
}
