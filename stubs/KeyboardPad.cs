// Device stand-in for the Xbox 360 game pad, the game's only input. It attaches an SDL virtual game
// controller (read by MonoGame's GamePad as player one) and sets it each frame from the keyboard:
// arrows = D-pad, Z = A, X = B, C = X, V = Y, Enter = Start, Q/E = shoulders, 1/3 = triggers.
// Tests press it from code through Held.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GrowingPains
{
    public class KeyboardPad : GameComponent
    {
        const string SDL = "libSDL2-2.0.so.0";

        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(SDL)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)] static extern void SDL_JoystickUpdate();

        // SDL's controller button numbers, in order, with the pad buttons and keys they stand for.
        static readonly Buttons[] buttons = new Buttons[] {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        static readonly Keys[] keys = new Keys[] {
            Keys.Z, Keys.X, Keys.C, Keys.V, Keys.None, Keys.None, Keys.Enter,
            Keys.None, Keys.None, Keys.Q, Keys.E,
            Keys.Up, Keys.Down, Keys.Left, Keys.Right
        };
        const int LEFT_TRIGGER_AXIS = 4, RIGHT_TRIGGER_AXIS = 5;

        int device = -1;
        IntPtr joystick;
        // Keys that went down since the last update, so a tap shorter than a slow frame still
        // presses its button for one update.
        readonly List<Keys> tapped = new List<Keys>();

        /// <summary>
        /// Buttons held from code (tests), on top of the keyboard. LeftTrigger and RightTrigger pull
        /// the triggers fully.
        /// </summary>
        public Buttons Held;

        public KeyboardPad(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            device = SDL_JoystickAttachVirtual(1, 6, buttons.Length, 0);
            joystick = SDL_JoystickOpen(device);
            Game.Window.KeyDown += (sender, e) => tapped.Add(e.Key);
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            Buttons down = Held;
            for (int i = 0; i < buttons.Length; i++)
            {
                if (keys[i] != Keys.None && (keyboard.IsKeyDown(keys[i]) || tapped.Contains(keys[i])))
                    down |= buttons[i];
            }
            if (keyboard.IsKeyDown(Keys.D1) || tapped.Contains(Keys.D1))
                down |= Buttons.LeftTrigger;
            if (keyboard.IsKeyDown(Keys.D3) || tapped.Contains(Keys.D3))
                down |= Buttons.RightTrigger;
            tapped.Clear();

            for (int i = 0; i < buttons.Length; i++)
                SDL_JoystickSetVirtualButton(joystick, i, (byte)((down & buttons[i]) != 0 ? 1 : 0));
            // A trigger rests at -32768 and is fully pulled at 32767.
            SDL_JoystickSetVirtualAxis(joystick, LEFT_TRIGGER_AXIS, (down & Buttons.LeftTrigger) != 0 ? short.MaxValue : short.MinValue);
            SDL_JoystickSetVirtualAxis(joystick, RIGHT_TRIGGER_AXIS, (down & Buttons.RightTrigger) != 0 ? short.MaxValue : short.MinValue);
            SDL_JoystickUpdate();
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (device >= 0)
            {
                SDL_JoystickClose(joystick);
                SDL_JoystickDetachVirtual(device);
                device = -1;
            }
            base.Dispose(disposing);
        }
    }
}
