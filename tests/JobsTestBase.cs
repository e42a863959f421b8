using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace GrowingPains.Tests
{
    /// <summary>
    /// Base of the tests that play the game's jobs through the running Game1 with the pad stand-in.
    /// Every test begins at the start screen, signed out, in trial mode, with no save file.
    /// </summary>
    [Collection("Game")]
    public abstract class JobsTestBase
    {
        protected readonly GameFixture f;

        protected JobsTestBase(GameFixture fixture)
        {
            f = fixture;
            f.Pad.Held = 0;
            Guide.SetFullGameForTest(false);
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                Guide.SignOutForTest(gamer.PlayerIndex);
            // The game sees the profile go and returns to the start screen once its message is done.
            for (int i = 0; i < 200 && !(Current is StartMenu && Game<Level>("level") == null && Game<object>("circlestate").ToString() == "Inactive"); i++)
                f.Step(1);
            Assert.IsType<StartMenu>(Current);
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
        }

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected T Game<T>(string name)
        {
            return Field<T>(f.Game, name);
        }

        internal Menu Current { get { return Field<Menu>(Game<Menus>("menus"), "currentmenu"); } }

        protected string SaveFile { get { return Path.Combine(f.SaveDir, "GrowingPains", "GrowingPains.sav"); } }

        protected void SignIn()
        {
            f.Press(Buttons.Start);
            f.Step(5);
            Assert.IsType<MainMenu>(Current);
        }

        /// <summary>
        /// From the main menu's first row, moves the bar down to the row and presses A.
        /// </summary>
        protected void Choose(int row)
        {
            for (int i = 0; i < row; i++)
                f.Press(Buttons.DPadDown);
            f.Press(Buttons.A);
        }

        /// <summary>
        /// Share of the back buffer's pixels that are not black.
        /// </summary>
        protected float Lit()
        {
            GraphicsDevice device = f.Game.GraphicsDevice;
            Color[] pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(pixels);
            int lit = 0;
            foreach (Color c in pixels)
                if (c.R + c.G + c.B > 30)
                    lit++;
            return (float)lit / pixels.Length;
        }

        /// <summary>
        /// Whether the game has asked its platform to exit (Game1 calls Exit on the menus' Quit).
        /// </summary>
        protected bool Exiting()
        {
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Game);
            FieldInfo exiting = platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
            bool result = (int)exiting.GetValue(platform) > 0;
            exiting.SetValue(platform, 0);
            return result;
        }
    }
}
