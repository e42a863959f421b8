/*
 * Level select screen: shows a zooming preview of the chosen level, a strip of level numbers, the
 * medal coins won, a leaderboard and button hints. It turns input into a game launch, a recording
 * replay or a return to the back menu. Update runs each tick and returns an UpdateInfo; when it
 * launches a game it sets overtogame, so the next Update can clear the difficulty and animate any
 * newly won coin. An open upsell or difficulty popup takes input first. DrawUnderMap renders the
 * preview into an off-screen target and then the main layout, and DrawOverMap adds coins and
 * popups.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GrowingPains
{
    class PlayMenu : Menu
    {
        /// <summary>
        /// Number of visible leaderboard rows. One extra row is fetched so the bottom row can fade
        /// in while scrolling.
        /// </summary>
        private const int SHOWN_ENTRIES = 11;
        /// <summary>
        /// Level numbers grow to MAX_SCALE at the centre and shrink to MIN_SCALE one step away.
        /// Spacing is MAX_SPACING for the nearest step and MIN_SPACING for each step beyond.
        /// </summary>
        private const float MAX_SCALE = 1.2f;
        private const float MIN_SCALE = 0.4f;
        private const float MAX_SPACING = 64.0f;
        private const float MIN_SPACING = 40.0f;

        /// <summary>
        /// Per-coin animation: a damped spring wobble on the angle with rare random kicks, plus the
        /// shrink-and-fade-in played when a medal is won.
        /// </summary>
        private struct CoinInfo
        {
            public float angle;
            public float vector;
            public float scale;
            public float alpha;

            public void Reset()
            {
                angle = 0;
                vector = 0;
                scale = 1.0f;
                alpha = 1.0f;
            }
            public void Won()
            {
                scale = 8.0f;
                alpha = 0;
            }

            public void Update()
            {
                angle += vector;
                // Each tick the spring pulls the angle back toward zero by 5% of its value, and
                // damping removes 5% of the speed. A kick of 0.1 therefore dies out as a wobble.
                vector = vector - angle * 0.05f;
                vector *= 0.95f;
                // Gives one chance in 4000 per tick of a kick of 0.1 in a random direction.
                if (Global.rnd.Next(4000) == 187)
                {
                    if (Global.rnd.Next(2) == 0)
                        vector = 0.1f;
                    else
                        vector = -0.1f;
                }
                // Alpha climbs by 0.02 and scale falls by 0.15 per tick, both clamped. After Won
                // sets scale 8 and alpha 0, the coin takes about 47 ticks to shrink and 50 ticks
                // to become opaque.
                if ((alpha = alpha + 0.02f) > 1)
                    alpha = 1;
                if ((scale = scale - 0.15f) < 1.0f)
                    scale = 1;
            }
        }

        private Menu backmenu;
        private PopUpMenu selectdiff;

        private Difficulty difficulty;
        private bool overtogame;

        /* Map */
        private Map levelmap;
        /// <summary>
        /// Ticks left holding the preview at its smallest zoom before it jumps back to MapZoomMax.
        /// </summary>
        private int mapscalepause;
        private float mapscale;
        private Upsell upsell;

        /* Level Select */
        private int level;
        /// <summary>
        /// Eased copy of level, used to slide the number strip smoothly.
        /// </summary>
        private float shownlevel;
        /// <summary>
        /// Medal count for the level as seen on the previous Update, compared against after
        /// returning from a game.
        /// </summary>
        private int previousmedal;
        private CoinInfo[] coins;

        /* Leaderboard */
        private int leader_select;
        /// <summary>
        /// Top row of the visible leaderboard as a fractional value, eased toward a target each
        /// tick. Its fraction drives the row slide and fades.
        /// </summary>
        private float leader_base;
        private Difficulty leader_diff;
        private LevelTimes.Filter leader_filter;
        /// <summary>
        /// Tick after which holding Up or Down repeats the move.
        /// </summary>
        private int up_time;
        private int down_time;

        public PlayMenu(Vector2 centre, float scale, Menu backmenu)
            : base(centre, scale)
        {
            this.backmenu = backmenu;
            
            coins = new CoinInfo[3];

            leader_diff = Difficulty.Easy;
            leader_filter = LevelTimes.Filter.Everyone;
            // NewLevel resets the coins, so the coins array must be allocated before this call.
            NewLevel();
        }

        public override UpdateInfo Update()
        {
            // The previous Update launched a game, and control has now come back to this menu.
            if (overtogame)
            {
                difficulty = Difficulty.None;
                overtogame = false;

                // If the level's medal count rose during that game, the coin for the highest new
                // medal plays its win animation. Medals are counted 1 to 3, so count minus one is
                // the coin's index.
                if (GameProgress.medalswon[level] > previousmedal)
                {
                    coins[GameProgress.medalswon[level] - 1].Won();
                }
            }
            // Recorded on every tick so that the check above compares against the count seen
            // before the game.
            previousmedal = GameProgress.medalswon[level];

            // A difficulty chosen on an earlier tick launches the level on this one. It is set
            // either directly for a level with no medals or from the popup.
            if (difficulty != Difficulty.None)
            {
                overtogame = true;
                return new UpdateInfo(level, difficulty, null);
            }

            // An open upsell takes all input and freezes the rest of the menu until its Update
            // reports that it is done.
            if (upsell != null)
            {
                if (upsell.Update())
                {
                    upsell = null;
                }
                return new UpdateInfo((Menu)null);
            }

            // Moves 10% of the remaining distance each tick. Going from level 2 to 3, shownlevel
            // becomes 2.1, then 2.19, then 2.271, and so on.
            shownlevel += (level - shownlevel) * 0.1f;

            /* Coins */
            for (int i = 0; i < coins.Length; i++)
            {
                coins[i].Update();
            }

            /* Pop Up Menu */
            if (selectdiff != null)
            {
                // Popup index 0, 1 or 2 maps to Easy, Medium or Hard. Closing the popup by
                // choosing leaves difficulty set, so the next Update launches the level.
                PopUpMenu.UpdateInfo update = selectdiff.Update();
                if (update.selected != null)
                {
                    if (update.selected.Value == 0)
                        difficulty = Difficulty.Easy;
                    if (update.selected.Value == 1)
                        difficulty = Difficulty.Medium;
                    if (update.selected.Value == 2)
                        difficulty = Difficulty.Hard;
                    selectdiff = null;
                }

                if (update.back)
                    selectdiff = null;
            }
            else
            {
                // Input is only handled when no popup is open. An early return here skips the
                // leaderboard and zoom steps below for that tick.
                UpdateInfo? up = UpdateInput();
                if (up != null)
                    return up.Value;
            }

            /* Leaderboard */
            float new_leader_base = leader_select - 5;
            // The target top row keeps the selection in the sixth of the 11 rows, clamped so the
            // window neither runs past the last entry nor rises above the first. With 20 entries
            // and selection 18, 13 becomes 9. With 5 entries and selection 3, -2 becomes -6 and
            // then 0.
            if (new_leader_base + SHOWN_ENTRIES > LevelTimes.GetCount(level, leader_diff, leader_filter))
                new_leader_base = LevelTimes.GetCount(level, leader_diff, leader_filter) - SHOWN_ENTRIES;
            if (new_leader_base < 0)
                new_leader_base = 0;

            // Moves 20% of the way each tick, so leader_base is usually fractional while
            // scrolling.
            leader_base += (new_leader_base - leader_base) * 0.2f;

            /* Map Zoom */
            if (mapscalepause > 0)
            {
                // When the pause runs out, the preview jumps back to full zoom.
                if ((mapscalepause = mapscalepause - 1) == 0)
                    mapscale = MapZoomMax;
            }
            else
            {
                // Shrinks 1% per tick. Dropping below the minimum starts a 100-tick pause at that
                // size.
                mapscale *= 0.99f;
                if (mapscale < MapZoomMin)
                    mapscalepause = 100;
            }

            return base.Update();
        }

        private UpdateInfo? UpdateInput()
        {
            /* Select */
            if (Input.ButtonHit(Input.Button.A))
            {
                // In trial mode only the first level can be played. Other levels open an upsell if
                // the signed-in gamer may buy content, and the press is consumed either way.
                if (Guide.IsTrialMode && level > 0)
                {
                    if (Input.GetGamer().Privileges.AllowPurchaseContent)
                    {
                        upsell = new Upsell();
                    }
                    return null;
                }
                else if (GameProgress.LevelOpen(level))
                {
                    // A level with no medals has only Easy unlocked, so it launches straight away
                    // without a popup.
                    if (GameProgress.medalswon[level] == 0)
                    {
                        difficulty = Difficulty.Easy;
                    }
                    else 
                    {
                        Sound.PlaySound("MenuSelect");
                        string[] options = new string[3];
                        options[0] = TextMan.GetText("EASY");
                        options[1] = TextMan.GetText("MEDIUM");
                        options[2] = TextMan.GetText("HARD");
                        selectdiff = new PopUpMenu(TextMan.GetText("SELECT_DIFFICULTY"), options);
                        for (int i = 0; i < options.Length; i++)
                        {
                            // Option i is enabled when i is at most the medals won, so each medal
                            // unlocks the next difficulty. With one medal, Easy and Medium are
                            // enabled.
                            selectdiff.SetEnabled(i, i < GameProgress.medalswon[level] + 1);
                        }
                        // Preselects the option whose index equals the medals won, so one medal
                        // preselects Medium.
                        selectdiff.Selected = GameProgress.medalswon[level];
                    }
                }
                else
                {
                    Sound.PlaySound("MenuCancel");
                }
            }

            /* Back */
            if (Input.ButtonHit(Input.Button.B))
            {
                Sound.PlaySound("MenuCancel");
                return new UpdateInfo(backmenu);
            }

            /* Show Me */
            if (Input.ButtonHit(Input.Button.X))
            {
                // Null when no gamer is signed in or when Find returns no position.
                int? pos = GamerPos;
                if (pos != null)
                {
                    Sound.PlaySound("MenuSelect");
                    leader_select = pos.Value;
                }
                else
                {
                    Sound.PlaySound("MenuCancel");
                }
            }

            /* Play Recording */
            if (Input.ButtonHit(Input.Button.Y))
            {
                // Only entries that carry a recording can be replayed. The replay runs at the
                // leaderboard's difficulty, not one picked in the popup.
                LevelTimes.Entry sel = SelectedEntry;

                if (sel != null && sel.recording != null)
                {
                    Sound.PlaySound("MenuSelect");
                    overtogame = true;
                    // overtogame is set here as well, so returning from the replay clears
                    // difficulty and rechecks medals.
                    return new UpdateInfo(level, leader_diff, sel.recording);
                }
                else
                {
                    Sound.PlaySound("MenuCancel");
                }
            }

            /* Change Level */
            if (Input.ButtonHit(Input.Button.Left) && level > 0)
            {
                Sound.PlaySound("MenuMove");
                level--;
                NewLevel();
            }
            // Level changes are limited to indices 0 through 8 here.
            if (Input.ButtonHit(Input.Button.Right) && level < 8)
            {
                Sound.PlaySound("MenuMove");
                level++;
                NewLevel();
            }

            /* Change Leaderboard Position */
            bool movement = false;
            // A fresh press moves the selection once and arms a 20-tick delay. After the delay,
            // while the second ButtonHit form passes, the selection moves again every 2 ticks.
            if (Input.ButtonHit(Input.Button.Up))
            {
                up_time = Global.ticker + 20;
                movement = true;
            }
            if (Input.ButtonHit(Input.Button.Up, true, false) && Global.ticker > up_time)
            {
                up_time = Global.ticker + 2;
                movement = true;
            }
            // Stops at the top row.
            if (movement && leader_select > 0)
            {
                Sound.PlaySound("MenuMove");
                leader_select--;
            }

            movement = false;
            if (Input.ButtonHit(Input.Button.Down))
            {
                down_time = Global.ticker + 20;
                movement = true;
            }
            if (Input.ButtonHit(Input.Button.Down, true, false) && Global.ticker > down_time)
            {
                down_time = Global.ticker + 2;
                movement = true;
            }
            if (movement)
            {
                // Stops at the last entry of the current list.
                int leadercount = LevelTimes.GetCount(level, leader_diff, leader_filter);
                if (leader_select < leadercount - 1)
                {
                    Sound.PlaySound("MenuMove");
                    leader_select++;
                }
            }

            /* Change Filter */
            if (Input.ButtonHit(Input.Button.LB))
            {
                Sound.PlaySound("MenuSelect");
                if (leader_filter == LevelTimes.Filter.Everyone)
                    leader_filter = LevelTimes.Filter.Friends;
                else
                    leader_filter = LevelTimes.Filter.Everyone;
                    
                // The old index means nothing in the other list, so selection and scroll start
                // over at the top.
                leader_select = 0;
                leader_base = 0;
            }

            /* Change Difficulty */
            if (Input.ButtonHit(Input.Button.RB))
            {
                Sound.PlaySound("MenuSelect");
                if (leader_diff == Difficulty.Easy)
                    leader_diff = Difficulty.Medium;
                else if (leader_diff == Difficulty.Medium)
                    leader_diff = Difficulty.Hard;
                else
                    leader_diff = Difficulty.Easy;

                // Resets selection and scroll for the same reason as the filter change does.
                leader_select = 0;
                leader_base = 0;
            }

            return null;
        }

        /// <summary>
        /// Loads the level's preview map at full zoom and clears per-level state. Coins return to
        /// rest, which cancels any win animation, and the leaderboard returns to the top.
        /// </summary>
        private void NewLevel()
        {
            levelmap = LevelStore.GetMap(level);
            levelmap.Scale = MapZoomMax;
            mapscale = MapZoomMax;

            for (int i = 0; i < coins.Length; i++)
            {
                coins[i].Reset();
            }

            leader_select = 0;
            leader_base = 0;
        }

        #region Drawing

        public override void DrawUnderMap(Map map)
        {
            // The preview map is drawn centred at the origin with the current zoom.
            levelmap.Centre = Vector2.Zero;
            levelmap.Scale = mapscale;

            // The preview is rendered into the SixthScreen target first, before switching to
            // FullScreen and clearing it. It is then drawn as a texture in the layout below.
            Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.SixthScreen);
            float h = Colors.LimitHue(Colors.MenuHue + 3);
            levelmap.Draw(h, 0, 0.001f);

            Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.FullScreen);
            Global.graphics.GraphicsDevice.Clear(Color.Black);

            batch.Begin();
            
            DrawLevelNumbers(map);

            // Scales the preview target relative to a 1920-wide layout, doubled when the screen is
            // taller than 480. A 1280x720 screen gives 1.5, then 3.
            float extrascale = 1920.0f / Global.screenWidth;
            if (Global.screenHeight > 480)
                extrascale *= 2;

            DrawTex(map, new Vector2(-704, 192), extrascale, 0, RenderTargets.SixthScreen, null,
                Color.Gray, TextMan.DrawFlags.VerCentre);

            DrawLeaderboard(map);
            
            Vector2 buttonpos = new Vector2(128, 176);
            // Each button hint is grey when its action would be refused: playing a locked level,
            // Show Me with no position, or a replay with no recording.
            LevelTimes.Entry sel = SelectedEntry;
            bool recavail = sel != null && sel.recording != null;
            DrawButtonInfo(map, ref buttonpos, "'", TextMan.GetText("PLAY_LEVEL"), GameProgress.LevelOpen(level));
            DrawButtonInfo(map, ref buttonpos, ")", TextMan.GetText("RETURN_MAIN"), true);
            DrawButtonInfo(map, ref buttonpos, "&", TextMan.GetText("SHOW_ME"), GamerPos != null);
            DrawButtonInfo(map, ref buttonpos, "(", TextMan.GetText("PLAY_RECORDING"), recavail);
            DrawButtonInfo(map, ref buttonpos, "*", TextMan.GetText("LEADERBOARD_FILTER"), true);
            DrawButtonInfo(map, ref buttonpos, "-", TextMan.GetText("LEADERBOARD_DIFFICULTY"), true);

            batch.End();

            base.DrawUnderMap(map);
        }

        private void DrawLevelNumbers(Map map)
        {
            for (int i = 0; i < LevelStore.LEVEL_COUNT; i++)
            {
                // Within one step of the eased centre, a number scales from 1.2 down to 0.4 and
                // sits 64 units per step away. Further out it stays at 0.4 and each extra step
                // adds 40. With shownlevel 2.5, level 3 gets scale 0.8 at x -352; with shownlevel
                // 2, level 5 sits at x -240.
                float dist = Math.Abs(i - shownlevel);
                Vector2 pos = new Vector2(-384.0f, -320);
                Color color = Color.White;
                float scale;

                if (dist > 1)
                {
                    scale = MIN_SCALE;
                    if (i > shownlevel)
                        pos.X += MAX_SPACING + (dist - 1.0f) * MIN_SPACING;
                    else
                        pos.X -= MAX_SPACING + (dist - 1.0f) * MIN_SPACING;
                }
                else
                {
                    scale = MAX_SCALE - dist * (MAX_SCALE - MIN_SCALE);
                    pos.X += MAX_SPACING * (i - shownlevel);
                }

                if (GameProgress.medalswon[i] == 1)   // Wooden
                    color = new Color(176, 143, 101);
                if (GameProgress.medalswon[i] == 2)   // Silver
                    color = new Color(188, 185, 172);
                if (GameProgress.medalswon[i] == 3)   // Gold
                    color = new Color(252, 239, 140);

                // Later checks win: a locked level shows grey over any medal colour, and the
                // selected level shows red over both.
                if (!GameProgress.LevelOpen(i))
                    color = Color.Gray;

                if (i == level)
                    color = Color.Red;

                DrawNumber(map, pos, i + 1, scale, color);
            }
        }

        private void DrawNumber(Map map, Vector2 pos, int num, float scale, Color color)
        {
            // Only the ones digit, num % 10, picks the texture.
            GameTex tex = ContentStore.numbers[num % 10];
            DrawTex(map, pos, scale, 0, tex.Tex, tex.Rect, color, TextMan.DrawFlags.Centred);
        }

        private void DrawButtonInfo(Map map, ref Vector2 pos, string button, string text, bool available)
        {
            float buttonscale = 0.7f;
            // These two glyphs are drawn at a smaller scale than the other buttons.
            if (button == "-" || button == "*")
                buttonscale = 0.25f;
            Color col;
            if (available)
                col = Color.White;
            else
                col = Color.Gray;

            DrawText(map, ContentStore.controller_buttons, pos, buttonscale, button, col, TextMan.DrawFlags.VerCentre);
            DrawText(map, ContentStore.gamefont, pos + new Vector2(MAX_SPACING, 0), 0.25f, "- " + text, col, TextMan.DrawFlags.VerCentre);

            // pos is passed by ref, so successive calls stack rows 48 units apart.
            pos.Y += 48;
        }

        private void DrawLeaderboard(Map map)
        {
            // The header joins the filter name and the difficulty name with a dash.
            string header = "";
            if (leader_filter == LevelTimes.Filter.Everyone)
                header += TextMan.GetText("EVERYONE") + " - ";
            if (leader_filter == LevelTimes.Filter.Friends)
                header += TextMan.GetText("FRIENDS") + " - ";
            if (leader_diff == Difficulty.Easy)
                header += TextMan.GetText("EASY");
            if (leader_diff == Difficulty.Medium)
                header += TextMan.GetText("MEDIUM");
            if (leader_diff == Difficulty.Hard)
                header += TextMan.GetText("HARD");
            Vector2 leaderpos = new Vector2(96, -432);
            DrawText(map, ContentStore.gamefont, leaderpos, 0.25f, header, new Color(0.5f, 1, 1), TextMan.DrawFlags.None);

            // An empty list shows a centred message instead of rows.
            if (LevelTimes.GetCount(level, leader_diff, leader_filter) == 0)
            {
                leaderpos = new Vector2(416, -192);
                DrawText(map, ContentStore.gamefont, leaderpos, 0.2f, TextMan.GetText("NO_ENTRIES"), Color.White, TextMan.DrawFlags.HorCentre);
                return;
            }

            // Splits the eased scroll position. With leader_base 3.4, rows are fetched from index
            // 3 and the list starts 0.4 of a row (16 units) higher, at y -376.
            float leaderaddpos = leader_base - (int)leader_base;
            int leaderbase = (int)leader_base;

            // One row beyond the visible 11 is requested so the bottom row can fade in while
            // scrolling.
            LevelTimes.Entry[] leaderlist = LevelTimes.GetList(level, leader_diff, leader_filter, leaderbase, SHOWN_ENTRIES + 1);
            
            float leaderspacing = MIN_SPACING;
            float leaderscale = 0.2f;
            float namex = 192;
            float timex = 576;

            leaderpos = new Vector2(0, -360 - leaderaddpos * leaderspacing);

            for (int i = 0; i < leaderlist.Length; i++)
            {
                // Drawing stops at the first null entry.
                if (leaderlist[i] == null)
                    break;

                // Entries without a recording are dimmed, and the selected rank is drawn in red.
                Vector4 color = new Vector4(1, 1, 1, 1);
                if (leaderlist[i].recording == null)
                    color = new Vector4(0.8f, 0.8f, 0.8f, 1);
                if (leaderbase + i == leader_select)
                    color = new Vector4(1, 0, 0, 1);
                // The top row fades out as the scroll fraction grows; with a fraction of 0.4 it is
                // drawn at alpha 0.6.
                if (i == 0)
                    color.W = 1 - leaderaddpos;
                // The extra last row fades in as the top row fades out.
                if (i == leaderlist.Length - 1)
                    color.W = leaderaddpos;
                // The colour is premultiplied by its alpha before drawing.
                color.X *= color.W;
                color.Y *= color.W;
                color.Z *= color.W;

                leaderpos.X = namex - 32;
                // The rank is 1-based and right-aligned 32 units left of the name column.
                DrawText(map, ContentStore.gamefont, leaderpos, leaderscale, (leaderbase + i + 1).ToString(), new Color(color), TextMan.DrawFlags.HorRight);
                
                leaderpos.X = namex;
                // Names are shortened to fit the 352 units from the name column to 32 short of the
                // time column, then passed through RemoveUnsupportedChars.
                string playername = TextMan.ReduceString(leaderlist[i].gamertag, leaderscale, timex - namex - 32);
                playername = TextMan.RemoveUnsupportedChars(playername);
                DrawText(map, ContentStore.gamefont, leaderpos, leaderscale, playername, new Color(color), TextMan.DrawFlags.None);

                Vector2 timepos = new Vector2(timex, leaderpos.Y);
                float timescale = leaderscale;
                // The time goes straight to TextMan.DrawTime, so its position and scale are first
                // converted with MapToScreen.
                MapToScreen(map, ref timepos, ref timescale);
                TextMan.DrawTime(ContentStore.gamefont, batch, timepos, timescale, leaderlist[i].time,
                    new Color(color), TextMan.DrawFlags.None);
                
                leaderpos.Y += leaderspacing;
            }
        }

        public override void DrawOverMap(Map map)
        {
            batch.Begin();
            DrawCoins(map);

            // Matches the trial check in UpdateInput, showing a message over levels past the
            // first.
            if (Guide.IsTrialMode && level > 0)
            {
                Vector2 noplaypos = new Vector2(-384, 192);
                float textscale = 0.3f;
                MapToScreen(map, ref noplaypos, ref textscale);
                TextMan.DrawText(ContentStore.gamefont, batch, TextMan.GetText("ONLY_FULL"), noplaypos,
                    Color.White, -0.7f, textscale, TextMan.DrawFlags.Centred);
            }

            batch.End();

            // The upsell and the popup are drawn after the batch ends, on top of the coins.
            if (upsell != null)
                upsell.Draw();

            if (selectdiff != null)
                selectdiff.Draw();

            base.DrawOverMap(map);
        }

        private void DrawCoins(Map map)
        {
            // The first pass queues the empty coin background in all three slots and the second
            // pass overlays the won coins, so each coin lies over its background.
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector2 coinpos = new Vector2(-576 + i * 192, -128);
                    GameTex gtex;

                    if (j == 0)
                    {
                        gtex = ContentStore.coins[3];
                        DrawTex(map, coinpos, 0.5f, 0, gtex.Tex, gtex.Rect, Color.White, TextMan.DrawFlags.Centred);
                    }
                    else if (GameProgress.medalswon[level] > i)
                    {
                        // Coin i shows once more than i medals are won, using the angle, scale and
                        // alpha from its CoinInfo.
                        gtex = ContentStore.coins[i];
                        Color c = new Color(1, 1, 1, coins[i].alpha);
                        DrawTex(map, coinpos,
                            0.5f * coins[i].scale, coins[i].angle, gtex.Tex, gtex.Rect, c, TextMan.DrawFlags.Centred);
                    }
                }
            }
        }
        #endregion

        #region Leaderboard
        private int? GamerPos
        {
            get
            {
                // Null when no gamer is signed in; otherwise whatever Find returns for the gamer's
                // tag in the current list.
                Gamer gamer = Input.GetGamer();
                if (gamer != null)
                    return LevelTimes.Find(level, leader_diff, leader_filter, gamer.Gamertag);
                return null;
            }
        }

        /* Returns null if there is no log available */
        private LevelTimes.Entry SelectedEntry
        {
            get
            {
                // Fetches the single entry at leader_select.
                LevelTimes.Entry[] sel = LevelTimes.GetList(level, leader_diff, leader_filter, leader_select, 1);
                return sel[0];
            }
        }
        #endregion

        private float MapZoomMax
        {
            get
            {
                // Both zoom limits pass through ScaleToScreen, so the preview's zoom range follows
                // whatever that conversion returns.
                return Global.ScaleToScreen(131072.0f);
            }
        }

        private float MapZoomMin
        {
            get
            {
                return Global.ScaleToScreen(0.4f);
            }
        }
    }
}
