/*
 * Tests pop-up menu navigation through a fixture gamepad, with Input bound to player one for each
 * test. Press drives the pad through a release frame and then a press frame before calling Update.
 * Dispose releases the buttons and restores the earlier player, so later tests in the shared
 * "Game" collection start clean.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class PopUpMenuTests : IDisposable
    {
        readonly GameFixture fixture;
        readonly PlayerIndex? oldplayer;

        public PopUpMenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // Saved before SetPlayer so Dispose can put back whichever player was active.
            oldplayer = Input.player;
            Input.SetPlayer(PlayerIndex.One);
        }

        public void Dispose()
        {
            // The release is sent through both updates so the next test does not start with these
            // buttons still held.
            fixture.Pad.Held = 0;
            fixture.Pad.Update(null);
            Input.Update();
            Input.SetPlayer(oldplayer);
        }

        /// <summary>
        /// One press of the buttons as Input sees it: released on the frame before, down on this one.
        /// </summary>
        PopUpMenu.UpdateInfo Press(PopUpMenu menu, Buttons buttons)
        {
            // Without this release frame, pressing the same buttons twice in a row would read as
            // held rather than newly pressed.
            fixture.Pad.Held = 0;
            fixture.Pad.Update(null);
            Input.Update();
            fixture.Pad.Held = buttons;
            fixture.Pad.Update(null);
            Input.Update();
            return menu.Update();
        }

        [Fact]
        public void MovesStepOverDisabledOptionsAndStopAtTheEnds()
        {
            PopUpMenu menu = new PopUpMenu("Title", "Zero", "One", "Two", "Three");
            menu.SetEnabled(1, false);
            menu.SetEnabled(3, false);

            // Down from option 0 skips disabled 1 and lands on 2, and a move alone selects
            // nothing.
            Assert.Null(Press(menu, Buttons.DPadDown).selected);
            Assert.Equal(2, Press(menu, Buttons.A).selected);
            // Nothing enabled below: the selection stays.
            Press(menu, Buttons.DPadDown);
            Assert.Equal(2, Press(menu, Buttons.A).selected);
            // Up from 2 skips disabled 1 back to 0, and a second Up at the top stays on 0.
            Press(menu, Buttons.DPadUp);
            Assert.Equal(0, Press(menu, Buttons.A).selected);
            Press(menu, Buttons.DPadUp);
            Assert.Equal(0, Press(menu, Buttons.A).selected);

            // B backs out, and wins over A in the same frame.
            PopUpMenu.UpdateInfo info = Press(menu, Buttons.B | Buttons.A);
            Assert.True(info.back);
            Assert.Null(info.selected);
        }
    }
}
