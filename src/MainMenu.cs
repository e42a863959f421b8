/*
 * Runs the main menu: it moves a red highlight bar between options, opens submenus, and hosts the
 * quit confirmation and the trial upsell as modal layers. Each Update gives an open upsell
 * priority, then an open quit popup, and only then reads normal menu input, so an open layer
 * swallows all other input. Trial mode adds an unlock option at index 4, which pushes quit to 5.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace GrowingPains
{
    class MainMenu : Menu
    {
        Menu[] submenus;

        int selected = 0;
        PopUpMenu quitmenu;
        Upsell upsell = null;
        int purchasefail = 0;

        /// <summary>
        /// Top edges of the option bands. Option n is highlighted from optpos[n] to optpos[n+1], so
        /// seven entries cover selected values up to 5.
        /// </summary>
        float[] optpos = new float[]{
			-0.46875f,
            -0.0625f,
            0.34375f,
            0.78125f,
            1.1875f,
            1.59375f,
            2f
		};

        public MainMenu(Vector2 centre, float scale)
            : base(centre, scale)
        {
            submenus = new Menu[4];
            // These indices match selected 0 to 3; any selected value above 3 is handled before
            // submenus is indexed.
            submenus[0] = new PlayMenu(new Vector2(-0.3134766f, -0.328125f), 262144, this);
            submenus[1] = new OptionsMenu(new Vector2(0.2832031f, 0.09350586f), 262144, this);
            submenus[2] = new OtherGamesMenu(new Vector2(-0.1875f, 0.4841309f), 262144, this);
            submenus[3] = new CreditsMenu(new Vector2(-0.3261719f, 0.9973145f), 262144, this);
        }
        public override UpdateInfo Update()
        {
            if (upsell != null)
            {
                // Update reports when the upsell is finished. If the game is still in trial
                // afterwards it quits, while a completed purchase resets the cursor to the top.
                if (upsell.Update())
                {
                    if (Guide.IsTrialMode)
                        return new UpdateInfo(Action.Quit);
                    else
                    {
                        selected = 0;
                        upsell = null;
                    }
                }
                // Returning here skips base.Update, so the modal layer consumes this tick's input.
                return new UpdateInfo((Menu)null);
            }

            if (quitmenu != null)
            {
                PopUpMenu.UpdateInfo info = quitmenu.Update();
                if (info.back)
                    quitmenu = null;
                if (info.selected != null)
                {
                    // Option 0 is YES. In trial with purchase rights, YES shows the upsell instead
                    // of quitting.
                    if (info.selected.Value == 0)
                    {
                        if (Guide.IsTrialMode && Input.GetGamer().Privileges.AllowPurchaseContent)
                            upsell = new Upsell();
                        else
                            return new UpdateInfo(Action.Quit);
                    }
                    quitmenu = null;
                }
                return new UpdateInfo((Menu)null);
            }
            if (purchasefail > 0)
                purchasefail--;

            // Highest selectable index: 5 in trial (unlock at 4, quit at 5), and 4 otherwise (quit
            // at 4).
            int max = Guide.IsTrialMode ? 5 : 4;
            if (Input.ButtonHit(Input.Button.Up, true, true) && selected > 0)
            {
                Sound.PlaySound("MenuMove");
                selected--;
            }
            if (Input.ButtonHit(Input.Button.Down, true, true) && selected < max)
            {
                Sound.PlaySound("MenuMove");
                selected++;
            }
            if (Input.ButtonHit(Input.Button.A, true, true))
            {
                Sound.PlaySound("MenuSelect");
                // The first Play goes to the tutorial and sets the flag, so every later Play opens
                // submenus[0].
                if (selected == 0 && !GameProgress.done_tutorial)
                {
                    GameProgress.done_tutorial = true;
                    return new UpdateInfo(Action.StartTutorial);
                }
                else if (selected == 4 && Guide.IsTrialMode)
                {
                    // Without purchase rights, the profile message is shown for 200 ticks instead
                    // of opening the marketplace.
                    if (Input.GetGamer().Privileges.AllowPurchaseContent)
                        Guide.ShowMarketplace(Input.player.Value);
                    else
                        purchasefail = 200;
                    return new UpdateInfo((Menu)null);
                }
                else if ((selected == 4 && !Guide.IsTrialMode) || (selected == 5))
                {
                    string[] opts = new string[]
                    {
                        TextMan.GetText("YES"),
                        TextMan.GetText("NO"),
                    };
                    quitmenu = new PopUpMenu(TextMan.GetText("QUIT_SURE"), opts);
                    return new UpdateInfo((Menu)null);
                }
                return new UpdateInfo(submenus[selected]);
            }
            return base.Update();
        }
        public override void DrawUnderMap(Map map)
        {
            Vector2 min = new Vector2(-2, optpos[selected]);
            // The bar spans x -2 to 2.125 between the selected option's band edges. ApplyEffect
            // runs first so the bar is drawn with the map's effect.
            Vector2 max = new Vector2(2.125f, optpos[selected+1]);
            ApplyEffect(map);
            VertexPositionColor[] verts = ModelHelp.CreateRect(true, min, max, Color.Red);
            Global.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, verts, 0, 2);

            base.DrawUnderMap(map);
        }
        public override void DrawOverMap(Map map)
        {
            if (purchasefail > 0)
            {
                // Alpha is purchasefail/50, which saturates at 1, so the message is solid for 150
                // ticks and fades out over the last 50.
                Color color = new Color(1, 1, 1, purchasefail / 50f);
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                DrawText(map, ContentStore.gamefont, new Vector2(0, 384), 0.4f, "LIVE profile required to purchase", color, TextMan.DrawFlags.HorCentre);
                batch.End();
            }
            if (quitmenu != null)
                quitmenu.Draw();
            if (upsell != null)
                upsell.Draw();
            base.DrawOverMap(map);
        }
    }
}
