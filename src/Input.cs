/*
 * Wraps one chosen gamepad and turns its state into button, trigger and thumbstick queries. Update
 * keeps two snapshots, the previous and the current frame, and the edge checks in ButtonHit
 * compare them. Record and PlayBack let a recording write or replace the current snapshot.
 * PlayBack should run after Update so the recorded state is the one queries see that frame.
 * SetPlayer picks the pad, and AnyonePressedStart polls all four pads to find one before a player
 * is chosen. The gamer lookups search the signed-in gamers for a matching index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    static class Input
    {
        /// <summary>
        /// While this is null, Update leaves both snapshots unchanged, so every query keeps
        /// returning the last known state.
        /// </summary>
        public static PlayerIndex? player = null;

        static GamePadState prevpad;
        static GamePadState currentpad;

        public enum Button
        {
            Start, A, B, X, Y,
            Up, Down, Left, Right,
            Back, LB, RB,
            DPad_Up, DPad_Down, DPad_Left, DPad_Right,
            LeftStick, RightStick
        };

        static Input()
        {
        }

        public static void SetPlayer(PlayerIndex? index)
        {
            player = index;
        }

        public static bool PlayerSignedIn(PlayerIndex index)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == index)
                {
                    return true;
                }
            }
            return false;
        }

        public static SignedInGamer GetGamer()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == player)
                {
                    return gamer;
                }
            }
            return null;
        }

        public static bool IsItMe()
        {
            SignedInGamer gamer = GetGamer();
            // Both a matching gamer and one of two fixed gamer tags are needed; with no signed-in
            // gamer on the chosen index it returns false.
            return gamer != null && (gamer.Gamertag == "DevTagOne" || gamer.Gamertag == "DevTagTwo");
        }

        public static void Update()
        {
            if (player != null)
            {
                // Shifting current into previous before the new read is what gives ButtonHit one
                // frame of history. The read uses no dead zone, so the thumbsticks report raw
                // values.
                prevpad = currentpad;
                currentpad = GamePad.GetState(player.Value, GamePadDeadZone.None);
            }
        }

        public static PlayerIndex? AnyonePressedStart()
        {
            // Pads are polled in order from index 0 to 3, so when several are pressing at once the
            // lowest index is returned. Pressing A also counts as pressing Start.
            for (int a = 0; a < 4; a++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)a);
                if (state.Buttons.Start == ButtonState.Pressed || state.Buttons.A == ButtonState.Pressed)
                {
                    return (PlayerIndex)a;
                }
            }
            return null;
        }

        public static void Record(InputRecord recording)
        {
            recording.Write(currentpad);
        }

        public static void PlayBack(InputRecord recording)
        {
            // The live Start and shoulder-button states are handed to the recording's Read, and
            // its result replaces the whole current snapshot. The previous snapshot is left alone,
            // so edge checks compare against the last frame.
            currentpad = recording.Read(
                currentpad.IsButtonDown(Buttons.Start), 
                currentpad.IsButtonDown(Buttons.LeftShoulder),
                currentpad.IsButtonDown(Buttons.RightShoulder));
        }

        /// <summary>
        /// When current is false the value comes from the previous frame's snapshot, which lets a
        /// caller compare trigger travel between frames.
        /// </summary>
        public static float Trigger(bool left, bool current)
        {
            if (current)
            {
                if (left)
                {
                    return currentpad.Triggers.Left;
                }
                else
                {
                    return currentpad.Triggers.Right;
                }
            }
            else
            {
                if (left)
                {
                    return prevpad.Triggers.Left;
                }
                else
                {
                    return prevpad.Triggers.Right;
                }
            }
        }

        public static Vector2 Thumbstick(bool left)
        {
            if (left)
            {
                return currentpad.ThumbSticks.Left;
            }
            else
            {
                return currentpad.ThumbSticks.Right;
            }
        }

        /// <summary>
        /// With edge on, down asks for a press this frame only: it must be released in the previous
        /// snapshot and pressed in the current one. Down off asks for a release edge. With edge off
        /// it reports the level held in the current snapshot.
        /// </summary>
        public static bool ButtonHit(Button button, bool down = true, bool edge = true)
        {
            if (edge)
            {
                if (down)
                {
                    return !IsPressed(prevpad, button) && IsPressed(currentpad, button);
                }
                else
                {
                    return IsPressed(prevpad, button) && !IsPressed(currentpad, button);
                }
            }
            else
            {
                if (down)
                {
                    return IsPressed(currentpad, button);
                }
                else
                {
                    return !IsPressed(currentpad, button);
                }
            }
        }

        /// <summary>
        /// Up, Down, Left and Right accept either the D-pad or the left stick past 0.5 on the
        /// matching axis. For example, a stick Y of 0.6 counts as Up. The DPad_ values read only
        /// the D-pad. Any value not listed reads as not pressed.
        /// </summary>
        static bool IsPressed(GamePadState state, Button button)
        {
            if (button == Button.Start)            return state.Buttons.Start == ButtonState.Pressed;
            else if (button == Button.A)           return state.Buttons.A == ButtonState.Pressed;
            else if (button == Button.B)           return state.Buttons.B == ButtonState.Pressed;
            else if (button == Button.X)           return state.Buttons.X == ButtonState.Pressed;
            else if (button == Button.Y)           return state.Buttons.Y == ButtonState.Pressed;
            else if (button == Button.Back)        return state.Buttons.Back == ButtonState.Pressed;
            else if (button == Button.LB)          return state.Buttons.LeftShoulder == ButtonState.Pressed;
            else if (button == Button.RB)          return state.Buttons.RightShoulder == ButtonState.Pressed;
            else if (button == Button.Up)          return state.ThumbSticks.Left.Y > 0.5f || state.DPad.Up == ButtonState.Pressed;
            else if (button == Button.Down)        return state.ThumbSticks.Left.Y < -0.5f || state.DPad.Down == ButtonState.Pressed;
            else if (button == Button.Left)        return state.ThumbSticks.Left.X < -0.5f || state.DPad.Left == ButtonState.Pressed;
            else if (button == Button.Right)       return state.ThumbSticks.Left.X > 0.5f || state.DPad.Right == ButtonState.Pressed;
            else if (button == Button.DPad_Up)     return state.DPad.Up == ButtonState.Pressed;
            else if (button == Button.DPad_Down)   return state.DPad.Down == ButtonState.Pressed;
            else if (button == Button.DPad_Left)   return state.DPad.Left == ButtonState.Pressed;
            else if (button == Button.DPad_Right)  return state.DPad.Right == ButtonState.Pressed;
            else if (button == Button.LeftStick)   return state.Buttons.LeftStick == ButtonState.Pressed;
            else if (button == Button.RightStick)  return state.Buttons.RightStick == ButtonState.Pressed;
            else                                  return false;
        }
    }
}
