/*
 * Runs one level or the tutorial: it loads the map and objects, then each tick handles tutorial
 * popups, the pause menu, the "press A to start" wait, input recording and playback, deaths and
 * lives, and reaching the goal with medals and saved times. Update returns an UpdateInfo whose
 * action tells Game1 whether to leave the level. Restart reloads everything from the level store
 * and resets per-attempt state, so the pause menu, death handling and construction all share it.
 * Draw renders background and map into a half-size target using the stencil buffer, scales it into
 * the full-screen target, then draws objects, HUD, prompts and menus on top.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GrowingPains
{
    /// <summary>
    /// Created by Game1 for each play; Game1 calls Update every tick and Draw every frame and
    /// discards the instance when Update returns an action other than None.
    /// </summary>
    class Level
    {
        /// <summary>
        /// Result of one tick; any action other than None ends the level in Game1.
        /// </summary>
        public struct UpdateInfo
        {
            public enum Action { None, Died, Quit, Won };
            public Action action;
            public UpdateInfo(Action action) {
                this.action = action;
            }
        }

        /// <summary>
        /// Set to -1 for the tutorial; otherwise used as an index into GameProgress.medalswon and
        /// for LevelTimes.
        /// </summary>
        private int levelnum;

        private Difficulty difficulty;

        private SpriteBatch batch;

        private Map map;
        private Objects objects;

        /// <summary>
        /// Play time, counted only until the goal is reached.
        /// </summary>
        private TimeSpan leveltime;
        /// <summary>
        /// Screen position and size of the time display, which drift to the centre and grow after
        /// the goal.
        /// </summary>
        private Vector2 timepos;
        private float timescale;
        /// <summary>
        /// Ticker value when the goal was reached; null before that.
        /// </summary>
        private int? goaltime;

        private bool start;     // at the start of the level, "press A to start" must be active

        /// <summary>
        /// Set to 9 by Init; the tutorial never decreases it.
        /// </summary>
        private int lives;
        /// <summary>
        /// Ticker value of the current death, null while the player is alive.
        /// </summary>
        private int? deathtime;
        /// <summary>
        /// Non-null while the pause menu is open; it then takes every tick.
        /// </summary>
        private PopUpMenu pause;

        private bool tutorial;  // special first level
        private bool suicidetutorial;   // extra tutorial popup, shown once
        /// <summary>
        /// Number of the last tutorial popup shown.
        /// </summary>
        private int tutorialnum;
        /// <summary>
        /// Ticks left before the next tutorial popup, 0 when none is pending.
        /// </summary>
        private int nexttutorial;
        private Tutorial tutorial_popup;
        

        // records what the player does during the current attempt at the level
        private InputRecord recording;
        /// <summary>
        /// Fed into Input each tick, in place of live control, while not null.
        /// </summary>
        private InputRecord playback;   // recording being played back, if any


        // true to zoom in on the player
        private bool zoomview;
        // delay after pressing LB or RB, so a quick tap toggles zoom only once
        private int viewbuttontime;

        
        /// <summary>
        /// Has everything in regards to playing a level
        /// </summary>
        /// <param name="levelnum">level to play from the start</param>
        public Level(int levelnum, Difficulty difficulty) {
            this.levelnum = levelnum;
            this.difficulty = difficulty;
            tutorial = false;
            Restart();
        }


        /// <summary>
        /// Tutorial constructor
        /// </summary>
        public Level() {
            // Load gets null instead of this number, which selects the tutorial data.
            levelnum = -1;
            difficulty = Difficulty.All;
            tutorial = true;
            Restart();
        }



        /// <summary>
        /// Loading gives fresh Objects and a reset map, so everything from the previous attempt is
        /// discarded.
        /// </summary>
        public void Restart() {
            if (tutorial) {
                Load(null, difficulty);
            }
            else {
                Load(levelnum, difficulty);
            }
            SetMapView();
            Init();
            
            // A replay is rewound so it runs again from the start.
            if (playback != null) {
                playback.Reset();
            }

            Laser.ResetSound();
            Laser.AdjustSound();

            if (tutorial) {
                // Init set tutorialnum to 0, so the tutorial begins again from its first popup.
                objects.Player.Tutorial();
                tutorial_popup = new Tutorial(tutorialnum);
            }
        }

        public void PlayRecording(InputRecord recording) {
            // A null recording leaves playback unchanged.
            if (recording != null) {
                playback = recording;
                playback.Reset();
            }
        }

        private void Init() {
            // A restart makes a new batch, so the old one is released.
            if (batch != null) {
                batch.Dispose();
            }
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);

            leveltime = TimeSpan.Zero;
            // The time display starts centred near the top, 17% down the screen.
            timepos = new Vector2(Global.screenWidth * 0.5f, Global.screenHeight * 0.17f);
            timescale = 0.3f;
            goaltime = null;

            start = true;

            lives = 9;
            deathtime = null;

            // A new recording is made only on Restart; after a death that resets the objects in
            // place, the same recording keeps going.
            recording = new InputRecord();

            // Cleared on each restart, so the extra popup can show again.
            suicidetutorial = false;    // not yet played
            tutorialnum = 0;
            nexttutorial = 0;
        }

        public UpdateInfo Update(TimeSpan ticktime) {
            // Background, snakes and counters animate even while a popup or the pause menu is up.
            Colors.UpdateBgHue();
            BgSnake.UpdateAll(map);
            Counters.Update();

            if (tutorial_popup != null) {
                // The popup blocks the rest of the tick until its Update returns true.
                if (tutorial_popup.Update()) {
                    tutorial_popup = null;
                }
                return new UpdateInfo(UpdateInfo.Action.None);
            }

            PopUpMenu.UpdateInfo pinfo;
            if (pause != null) {
                pinfo = pause.Update();
                if (pinfo.selected.HasValue) {
                    // Menu item 0 resumes, 1 restarts and 2 quits; any choice closes the menu
                    // unless it quits.
                    if (pinfo.selected.Value == 1) {
                        Restart();
                    }
                    if (pinfo.selected.Value == 2) {
                        return new UpdateInfo(UpdateInfo.Action.Quit);
                    }
                    pause = null;
                }
                if (pinfo.back) {
                    pause = null;
                }
                // Start closes the menu as well.
                if (Input.ButtonHit(Input.Button.Start, true, true)) {
                    Sound.PlaySound("MenuCancel");
                    pause = null;
                }

                // On leaving the menu during a replay, playback resumes and Input is fed from it
                // again.
                if (pause == null && playback != null) {
                    playback.ReturnFromPause();
                    Input.PlayBack(playback);
                }

                return new UpdateInfo(UpdateInfo.Action.None);
            }

            // The menu opens on Start or whenever the system Guide is visible; this tick still
            // finishes and the menu takes over from the next.
            if (Input.ButtonHit(Input.Button.Start, true, true) || Guide.IsVisible) {
                Sound.PlaySound("MenuSelect");
                pause = new PopUpMenu(TextMan.GetText("PAUSED"),
                    TextMan.GetText("RESUME"), TextMan.GetText("RESTART"), TextMan.GetText("QUIT"));
            }

            map.Iterations = 40;
            map.Update();
            
            // Until A is pressed the view is held and the player does not move.
            if (start) {
                SetMapView();
                if (Input.ButtonHit(Input.Button.A, true, true)) {
                    start = false;
                }
                return new UpdateInfo(UpdateInfo.Action.None);
            }

            if (playback != null) {
                // Playback feeds Input before recording, so a replay is also recorded.
                Input.PlayBack(playback);
            }
            Input.Record(recording);

            objects.Update(map);
            
            UpdateMapView();

            if (objects.Player.Dead) {
                if (deathtime == null) {
                    deathtime = Global.ticker;
                    // the tutorial costs no lives
                    if (!tutorial) {
                        // Post-decrement compares the old value: going from 1 to 0 fades the music
                        // on the last life.
                        if ((lives--) == 1) {
                            // last life lost, so fade the music out early
                            Sound.MusicFadeOut = true;
                        }
                    }
                }
                if (Input.ButtonHit(Input.Button.A, true, true) &&
                    Global.ticker > deathtime.Value + 30) {
                    if (lives == 0) {
                        // out of lives, go back to the menu after a short wait
                        if (Global.ticker > deathtime.Value + 100) {
                            return new UpdateInfo(UpdateInfo.Action.Died);
                        }
                    }
                    else {
                        // A replay skips the start prompt and auto-restart and just resets the
                        // objects.
                        if (playback == null) {
                            start = true;
                            // Depending on the auto-restart setting the whole level restarts;
                            // otherwise the objects are reset and the timer and recording carry
                            // on.
                            if (DoIRestart()) {
                                Restart();
                                return new UpdateInfo(UpdateInfo.Action.None);
                            }
                        }
                        objects.Reset(map);
                        deathtime = null;                        
                    }
                }
            }

            // once the goal is reached, the level timer stops
            if (objects.Player.ReachedGoal) {
                if (goaltime == null) {
                    // Set once; later ticks measure the delays from it.
                    goaltime = Global.ticker;
                    // no music fadeout in the tutorial
                    if (!tutorial) {
                        Sound.MusicFadeOut = true;
                    }
                }

                if (tutorial) {
                    // The tutorial ends 150 ticks after the goal; a level ends 250 ticks after it.
                    if (Global.ticker > goaltime.Value + 150) {
                        return new UpdateInfo(UpdateInfo.Action.Won);
                    }
                }
                else if (Global.ticker > goaltime.Value + 250) {
                    recording.StopRecording();
                    // only a real play, not a replay, earns medals and times
                    if (playback == null) {
                        // award the medal for this difficulty if it is better than the one already won
                        if (difficulty == Difficulty.Easy && GameProgress.medalswon[levelnum] < 1) {
                            GameProgress.medalswon[levelnum] = 1;
                        }
                        if (difficulty == Difficulty.Medium && GameProgress.medalswon[levelnum] < 2) {
                            GameProgress.medalswon[levelnum] = 2;
                        }
                        if (difficulty == Difficulty.Hard && GameProgress.medalswon[levelnum] < 3) {
                            GameProgress.medalswon[levelnum] = 3;
                        }

                        var gamer = Input.GetGamer();
                        // A time and its recording are stored only when a gamer profile is
                        // available.
                        if (gamer != null) {
                            // store the time along with the recording of the run
                            LevelTimes.Entry entry = new LevelTimes.Entry(gamer.Gamertag, leveltime, recording);
                            LevelTimes.New(levelnum, difficulty, entry);
                            LevelTimes.FoldInNewEntries();
                        }
                        return new UpdateInfo(UpdateInfo.Action.Won);
                    }
                    else {
                        // A finished replay returns Quit, so Game1 does not save progress for it.
                        return new UpdateInfo(UpdateInfo.Action.Quit);
                    }
                }

                // move the time display towards the centre and grow it
                timepos += (Global.CentreScreen() - timepos) * 0.04f;
                // The growth factor is 1 + ln(1/s)/80: from 0.3 it grows by about 1.5% per tick,
                // and the growth fades as s nears 1, so the scale levels off there.
                timescale *= 1f + (float)(Math.Log(1 / timescale) / 80);
            }
            else {
                // Time keeps running only until the goal.
                leveltime += ticktime;
                if (leveltime.Hours > 0) {
                    // The clock stops at 59:59.999 rather than showing hours.
                    leveltime = new TimeSpan(0, 0, 59, 59, 999);
                }

                if (tutorial) {
                    UpdateTutorial();
                }
            }



            return new UpdateInfo(UpdateInfo.Action.None);
        }

        /// <summary>
        /// Either counts down to the next popup or checks whether the player has reached the spot
        /// that schedules it.
        /// </summary>
        private void UpdateTutorial() {
            if (nexttutorial > 0) {
                if (--nexttutorial == 0) {
                    // Popup 3 unlocks scaling and popup 4 unlocks the power.
                    tutorial_popup = new Tutorial(++tutorialnum);

                    if (tutorialnum == 3) {
                        objects.Player.Tutorial_CanScale();
                    }
                    if (tutorialnum == 4) {
                        objects.Player.Tutorial_CanUsePower();
                        return;
                    }
                }
            }
            else {
                // Each trigger schedules the next popup 50 ticks later.
                int delay = 50;
                if (tutorialnum == 0 && objects.Player.Centre.X > 0.003f) {
                    nexttutorial = delay;
                }
                if (tutorialnum == 1 && objects.Player.Centre.X > 0.007f) {
                    nexttutorial = delay;
                }
                if (tutorialnum == 2 && objects.Player.Centre.X > 0.013f) {
                    nexttutorial = delay;
                }
                if (tutorialnum == 3 && objects.Player.Centre.X > 0.019f) {
                    nexttutorial = delay;
                }
                // Popup 5 waits for the player to go back left and up.
                if (tutorialnum == 4 && objects.Player.Centre.X < 0.016f &&
                    objects.Player.Centre.Y < -0.01f) {
                    nexttutorial = delay;
                }
                // A one-off popup 99 for a set area while the player is large; it doesn't change
                // tutorialnum.
                if (!suicidetutorial && 
                    tutorialnum == 4 && 
                    objects.Player.Centre.X > 0.024f && 
                    objects.Player.Centre.X < 0.027f &&
                    objects.Player.Centre.Y < -0.02f &&
                    objects.Player.Scale.X > 0.00073313783f) {
                    tutorial_popup = new Tutorial(99);
                    suicidetutorial = true;
                }
            }
        }

        /// <summary>
        /// Setting 0 never restarts and 4 always does; otherwise it restarts while fewer
        /// checkpoints are reached than the setting, so with 2 it restarts after one checkpoint but
        /// not after two.
        /// </summary>
        private bool DoIRestart() {
            if (GameProgress.auto_restart == 0) {
                return false;
            }
            if (GameProgress.auto_restart == 4) {
                return true;
            }
            return objects.CheckpointsReached < GameProgress.auto_restart;
        }

        private void UpdateMapView() {
            if (Input.ButtonHit(Input.Button.LB, true, true) || 
                Input.ButtonHit(Input.Button.RB, true, true)) {

                // A press toggles zoom and starts a 25-tick window.
                zoomview = !zoomview;
                viewbuttontime = 25;
            }
            if (viewbuttontime > 0) {
                viewbuttontime--;
            }
            if (Input.ButtonHit(Input.Button.LB, false, true) ||
                Input.ButtonHit(Input.Button.RB, false, true)) {

                // a button held past the delay toggles the zoom back on release
                if (viewbuttontime == 0) {
                    zoomview = !zoomview;
                }
            }

            SetMapView();
        }

        private void SetMapView() {
            // zoom view follows the player
            if (zoomview) {
                // In zoom view the map follows the player, scaled inversely to the player's size.
                map.TargetCentre = objects.Player.Centre;
                map.TargetScale = Global.ScaleToScreen(24) / objects.Player.Scale.X;
            }
            else {
                // Outside zoom view only level 3 gets a fixed centre; other levels keep their
                // current target.
                if (levelnum == 3) {
                    map.TargetCentre = new Vector2(0, -Global.screenHeight * 0.45f / map.Scale);
                }
            }
        }

        public void Draw() {

            Global.graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.HalfScreen);
            // Only the stencil is cleared.
            Global.graphics.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            map.DrawBg(Colors.BgHue, 0.004f, false);
            BgSnake.DrawAll(map);
            map.DrawShadow(0.002f);

            // The map writes the stencil and the objects' background is drawn with the read state,
            // so it is limited by what the map wrote.
            Global.graphics.GraphicsDevice.DepthStencilState = RenderTargets.WriteStencilState;
            map.Draw(Colors.BgHue, Global.ticker * 0.001f, 0.002f);
            Global.graphics.GraphicsDevice.DepthStencilState = RenderTargets.ReadStencilState;
            objects.DrawBg(map);
            Global.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            map.DrawOutline(0.002f);

            objects.PreRender();

            Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.FullScreen);
            batch.Begin();
                // Ratio of screen width to half-target width, for example 1920 / 960 = 2.
                float scale = Global.screenWidth / RenderTargets.HalfScreen.Width;
                batch.Draw(RenderTargets.HalfScreen, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.End();
            objects.Draw(map);
            // The tutorial hides the counters, lives, time and game-over image.
            if (!tutorial) {
                Counters.Draw();
                DrawLives();
                DrawTime();
                DrawGameOver();
            }

            if (tutorial_popup != null) {
                tutorial_popup.Draw();
            }
            else {
                // Retry prompt shows only after the 30-tick delay and with lives left.
                if (objects.Player.Dead && Global.ticker > deathtime.Value + 30 && lives > 0) {
                    DrawPromptText("Press A to retry");
                }

                if (start) {
                    DrawPromptText("Press A to start");
                }
            }

            if (pause != null) {
                pause.Draw();
            }
        }


        private void DrawPromptText(string text) {
            TextMan.DrawFlags flags = TextMan.DrawFlags.Centred;
            float scale = Global.ScaleToScreen(0.3f);
            
            batch.Begin();
                TextMan.DrawDropText(ContentStore.gamefont, batch, text, Global.CentreScreen(), Color.White, scale, flags);
            batch.End();
        }

        private void DrawLives() {
            Vector2 lifepos = new Vector2(Global.screenWidth * 0.1f, Global.screenHeight * 0.125f);
            // Phase repeats every 100 ticks; each further life icon is 0.05 behind, wrapped into 0
            // to 1.
            float phase = Global.ticker * 0.01f % 1;

            batch.Begin();
                for (int i = 0; i < lives; i++) {
                    float draw_scale = Global.screenWidth * 0.015f;
                    Player.DrawAt(batch, lifepos, draw_scale, phase);
                    // Icons are spaced at 4/3 of their draw size.
                    lifepos.X += draw_scale * 4 / 3;
                    if ((phase -= 0.05f) < 0f) {
                        phase += 1;
                    }
                }
                
            batch.End();
        }

        private void DrawTime() {
            batch.Begin();
                // black shadow behind the white text
                Vector2 textshadow = timepos + new Vector2(2f, 2f);
                TextMan.DrawTime(ContentStore.gamefont, batch, textshadow, Global.ScaleToScreen(timescale), leveltime, Color.Black, TextMan.DrawFlags.Centred);
                TextMan.DrawTime(ContentStore.gamefont, batch, timepos, Global.ScaleToScreen(timescale), leveltime, Color.White, TextMan.DrawFlags.Centred);
            batch.End();
        }

        private void DrawGameOver() {
            // Shown only after the last life is lost.
            if (lives > 0 || !deathtime.HasValue) {
                return;
            }
            batch.Begin();
                Texture2D tex = ContentStore.gameover;
                // Origin at the texture centre so the image is centred on screen.
                Vector2 centre = new Vector2(tex.Width / 2, tex.Height / 2);

                // Starts at -0.2, so it stays invisible for 20 ticks and reaches full brightness
                // 120 ticks after the death.
                float fade = -0.2f + (Global.ticker - deathtime.Value) * 0.01f;
                Color color = new Color(fade, fade, fade, fade);

                float scale = Global.ScaleToScreen(1);
                batch.Draw(tex, Global.CentreScreen(), null, color, 0, centre, scale, SpriteEffects.None, 0f);

            batch.End();
        }
        
        /// <summary>
        /// Load the map and objects of a level
        /// </summary>
        /// <param name="levelnum">level to load, null for the tutorial</param>
        private void Load(int? levelnum, Difficulty difficulty) {
            // Objects and then views are read from the same reader, so this order must match the
            // level data.
            objects = new Objects();
            map = LevelStore.GetMap(levelnum);
            map.Reset();

            BinaryReader reader = LevelStore.GetLevel(levelnum);
            objects.Load(reader, map, difficulty);

            View.LoadAll(reader);
            objects.Player.SetInitialView(map);

            // Random decorations are made after the player and views are set up.
            objects.CreateRandomStuff(map);
        }
    }
}
