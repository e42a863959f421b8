/*
 * Records and replays pad input as a run-length list. Write reduces each frame's GamePadState to
 * eight button flags and either extends the current run or closes it into a (buttons, count)
 * entry. Read walks the entries back, rebuilding one GamePadState per call. StopRecording flushes
 * the final run, so it must come before Save, and Reset rewinds playback. Save and Load use an
 * int32 entry count followed by two bytes per entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GrowingPains
{
    class InputRecord
    {
        /// <summary>
        /// Eight flags, so the whole set fits the single byte InputInfo writes.
        /// </summary>
        [Flags]
        enum PadButtons
        {
            None = 0,
            A = 1,
            B = (1<<1),
            X = (1<<2),
            Y = (1<<3),
            LT = (1<<4),
            RT = (1<<5),
            Left = (1<<6),
            Right = (1<<7)
        }

        struct InputInfo
        {
            public PadButtons buttons;
            public int count; // how many frames these inputs were pressed in a row for

            public InputInfo(PadButtons buttons, int count) { this.buttons = buttons; this.count = count; }
            public InputInfo(BinaryReader reader)
            {
                buttons = (PadButtons)reader.ReadByte();
                // count is read and written as a byte, which is why Write caps a run at 255
                // frames.
                count = reader.ReadByte();
            }

            public void Save(BinaryWriter writer)
            {
                writer.Write((byte)buttons);
                writer.Write((byte)count);
            }
        }

        List<InputInfo> recording;

        // playback state:
        int readpos;
        /// <summary>
        /// Null until the first frame is written, and set back to null by StopRecording, so
        /// WriteState cannot add the last run twice.
        /// </summary>
        PadButtons? prevbuttons;
        /// <summary>
        /// Shared by recording and playback: Write stores the current frame here, and Read keeps
        /// the buttons of the entry being replayed.
        /// </summary>
        PadButtons buttons; // current buttons this frame
        int padcount; // how many frames these inputs have been pressed in a row for (less on playback). 0 means read another input

        bool stoprecording;

        public InputRecord()
        {
            recording = new List<InputInfo>(256); // init to a reasonable size for a typical level (not too big)
        }

        public InputRecord(BinaryReader reader)
        {
            Load(reader);
        }

        public int Length { get { return recording.Count; } }

        public void StopRecording()
        {
            WriteState();
            prevbuttons = null;
            stoprecording = true;
        }

        public void Reset()
        {
            readpos = 0;
            padcount = 0;
        }

        public void Write(GamePadState padstate)
        {
            if (stoprecording)
                return;

            buttons = StateToButtons(padstate);

            if (prevbuttons == null)
            {
                prevbuttons = buttons;
                padcount = 1;
            }
            else
            {
                // A run ends when the buttons change or it reaches 255 frames. A held for 300
                // frames gives (A, 255) and (A, 45), and the second entry is added only at the
                // next change or at StopRecording.
                if (prevbuttons == buttons && padcount < 255)
                    ++padcount;
                else
                {
                    WriteState();
                    prevbuttons = buttons;
                    padcount = 1;
                }
            }
        }

        void WriteState()
        {
            if (prevbuttons != null)
                recording.Add(new InputInfo(prevbuttons.Value, padcount));
        }

        public GamePadState Read(bool startpressed, bool lbpressed, bool rbpressed)
        {
            // Fetches the next entry when the current run is used up, then spends one frame of it.
            // Past the end, padcount goes negative and buttons keeps the last entry, so the final
            // input repeats.
            if (padcount == 0 && readpos < recording.Count)
            {
                buttons = recording[readpos].buttons;
                padcount = recording[readpos].count;
                readpos++;
            }
            --padcount;

            return ButtonsToState(buttons, startpressed, lbpressed, rbpressed);
        }

        public void ReturnFromPause()
        {
            // force it to check for new input states - may be an issue if pausing in the middle of a jump:
            padcount++;
        }

        PadButtons StateToButtons(GamePadState pad)
        {
            PadButtons buttons = PadButtons.None;

            if (pad.IsButtonDown(Buttons.A))
                buttons |= PadButtons.A;

            if (pad.IsButtonDown(Buttons.B))
                buttons |= PadButtons.B;

            if (pad.IsButtonDown(Buttons.X))
                buttons |= PadButtons.X;

            if (pad.IsButtonDown(Buttons.Y))
                buttons |= PadButtons.Y;

            // Analogue inputs count past halfway: triggers above 0.5, or left stick X beyond ±0.5,
            // which joins the D-pad for Left and Right.
            if (pad.Triggers.Left > 0.5f)
                buttons |= PadButtons.LT;

            if (pad.Triggers.Right > 0.5f)
                buttons |= PadButtons.RT;

            if (pad.ThumbSticks.Left.X < -0.5f || pad.IsButtonDown(Buttons.DPadLeft))
                buttons |= PadButtons.Left;

            if (pad.ThumbSticks.Left.X > 0.5f || pad.IsButtonDown(Buttons.DPadRight))
                buttons |= PadButtons.Right;

            return buttons;
        }

        /// <summary>
        /// Start and the shoulder buttons come from the caller, not the recording. Left and right
        /// are replayed on the D-pad with both thumbsticks at zero, triggers are fully on or off,
        /// and up and down are never pressed.
        /// </summary>
        GamePadState ButtonsToState(PadButtons padbuttons, bool startpressed, bool lbpressed, bool rbpressed)
        {
            float lt = (padbuttons & PadButtons.LT) == PadButtons.LT ? 1 : 0;
            float rt = (padbuttons & PadButtons.RT) == PadButtons.RT ? 1 : 0;

            Buttons buttons = 0;
            if ((padbuttons & PadButtons.A) == PadButtons.A)
                buttons |= Buttons.A;
            if ((padbuttons & PadButtons.B) == PadButtons.B)
                buttons |= Buttons.B;
            if ((padbuttons & PadButtons.X) == PadButtons.X)
                buttons |= Buttons.X;
            if ((padbuttons & PadButtons.Y) == PadButtons.Y)
                buttons |= Buttons.Y;
            if (startpressed)
                buttons |= Buttons.Start;
            if (lbpressed)
                buttons |= Buttons.LeftShoulder;
            if (rbpressed)
                buttons |= Buttons.RightShoulder;

            ButtonState up = 0, down = 0, left = 0, right = 0;
            if ((padbuttons & PadButtons.Left) == PadButtons.Left)
                left = ButtonState.Pressed;
            if ((padbuttons & PadButtons.Right) == PadButtons.Right)
                right = ButtonState.Pressed;

            GamePadThumbSticks sticks = new GamePadThumbSticks(Vector2.Zero, Vector2.Zero);
            GamePadTriggers triggers = new GamePadTriggers(lt, rt);
            GamePadButtons gpbuttons = new GamePadButtons(buttons);
            GamePadDPad dpad = new GamePadDPad(up, down, left, right);

            return new GamePadState(sticks, triggers, gpbuttons, dpad);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(recording.Count);
            for (int i = 0; i < recording.Count; i++)
                recording[i].Save(writer);
        }

        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Replaces the list; readpos and padcount are left as they are.
            recording = new List<InputInfo>(count);
            for (int i = 0; i < count; i++)
                recording.Add(new InputInfo(reader));
        }
    }
}
