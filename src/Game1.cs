/*
 * Runs the whole game: it sizes the back buffer to the display, initialises static assets, and
 * each tick either advances the current Level or the Menus, but only once the sign-in and storage
 * checks pass. Starting or ending a level runs a circle transition: ZoomOut grows a radius from 0
 * to 0.72 while showing a snapshot of the menus, then starts the level music; ZoomIn shrinks it
 * back below 0, then returns to title music and drops the level. Draw lets the level or menus
 * render into RenderTargets.FullScreen and then copies that to the back buffer, or during a
 * transition draws the snapshot and applies the circle effect over it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GrowingPains {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Optional; it is only updated and drawn when not null.
        /// </summary>
        FrameRateCounter framerate;

        SpriteBatch batch;
        private Level level;
        private Menus menus;

        /// <summary>
        /// Inactive means no transition; ZoomOut runs when a level starts and ZoomIn when one ends.
        /// </summary>
        private enum CircleState { Inactive, ZoomOut, ZoomIn };
        private CircleState circlestate;
        /// <summary>
        /// Ranges from 0 to 0.72 and moves by 0.02 per tick, so each transition lasts about 36
        /// ticks.
        /// </summary>
        private float circleradius;
        /// <summary>
        /// Chosen when a level starts, played only when the zoom-out finishes.
        /// </summary>
        private Sound.Music music;

        /// <summary>
        /// Each is non-null while a Guide dialog is still open; the matching check keeps returning
        /// false until it completes.
        /// </summary>
        private IAsyncResult signoutResult;
        private IAsyncResult storageResult;



        public Game1() {
            Global.graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // The back buffer takes the size of the current display mode.
            Global.graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            Global.graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // Called once by hand so screen size and projection are set before any resize event
            // fires.
            Window_ClientSizeChanged(null, null);
            Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);

            // All levels and the static assets of each object type are set up here, before the
            // menus are built or any Level is created.
            LevelStore.LoadAll();
            Sound.StaticInit();
            Player.StaticInit();
            PlayerBlob.StaticInit();
            GlowStick.StaticInit();
            GlowBlob.StaticInit();
            Checkpoint.StaticInit();
            Door.StaticInit();
            Goal.StaticInit();
            Star.StaticInit();
            Ping.StaticInit();
            Stripe.StaticInit();
            Hair.StaticInit();
            Mine.StaticInit();
            Cannon.StaticInit();
            Bomber.StaticInit();
            SpikeSwing.StaticInit();
            Laser.StaticInit();
            Spark.StaticInit();
            
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            menus = new Menus();
            
            base.Initialize();
        }

        void Window_ClientSizeChanged(object sender, EventArgs e) {
            Viewport vp = Global.graphics.GraphicsDevice.Viewport;
            Global.screenWidth = vp.Width;
            Global.screenHeight = Global.graphics.GraphicsDevice.Viewport.Height;

            // Origin at the screen centre, one unit per pixel; the negative height flips the
            // vertical axis so larger y values are lower on screen.
            Global.projection = Matrix.CreateOrthographic(Global.screenWidth, -Global.screenHeight, -1f, 1f);
        }


        protected override void LoadContent() {
            ContentStore.LoadContent(Content);
            // Title music starts once content has been loaded.
            Sound.PlayMusic(Sound.Music.Title);
        }

        protected override void UnloadContent() {
        }

        protected override void Update(GameTime gameTime) {
            // The counter is driven by hand here rather than as a registered component.
            if (framerate != null) {
                framerate.Update(gameTime);
            }

            Global.ticker++;

            // While a sign-in or storage dialog is pending, all game logic is frozen, but the
            // circle transition and base.Update still run.
            if (UpdateCheck()) {
                Network.Update();
                Sound.Update();
                GameProgress.Update();

                Input.Update();

                if (level != null) {
                    // The level steps by the fixed TargetElapsedTime, not the measured gameTime.
                    Level.UpdateInfo linfo = level.Update(base.TargetElapsedTime);
                    // An end action is ignored while a transition is running, so a level cannot
                    // start a second zoom-in.
                    if (linfo.action != Level.UpdateInfo.Action.None && circlestate == CircleState.Inactive) {
                        Sound.MusicFadeOut = true;
                        if (linfo.action == Level.UpdateInfo.Action.Won) {
                            // Progress is saved only for a win, not for death or quit.
                            GameProgress.Save();
                        }

                        Laser.ResetSound();
                        Laser.AdjustSound();

                        circlestate = CircleState.ZoomIn;
                        // Zoom-in starts from the full radius and shrinks to close the view.
                        circleradius = 0.72f;
                    }
                }
                else {
                    Menus.UpdateInfo minfo = menus.Update();

                    if (minfo.action == Menu.Action.StartLevel) {
                        Sound.MusicFadeOut = true;
                        // Snapshot of the menu screen, shown under the growing circle during the
                        // zoom-out.
                        RenderTargets.SnapFullScreen();
                        circlestate = CircleState.ZoomOut;
                        circleradius = 0f;

                        level = new Level(minfo.playlevel, minfo.difficulty);
                        level.PlayRecording(minfo.recording);
                        // Music cycles by level number: for example level 4 gives 4 % 3 = 1, so
                        // InGame2.
                        if (minfo.playlevel % 3 == 0) {
                            music = Sound.Music.InGame;
                        }
                        if (minfo.playlevel %3 == 1) {
                            music = Sound.Music.InGame2;
                        }
                        if (minfo.playlevel %3 == 2) {
                            music = Sound.Music.InGame3;
                        }
                        
                    }
                    else if (minfo.action == Menu.Action.StartTutorial) {
                        Sound.MusicFadeOut = true;
                        RenderTargets.SnapFullScreen();
                        circlestate = CircleState.ZoomOut;
                        circleradius = 0f;

                        // The parameterless constructor builds the tutorial level.
                        level = new Level();
                        music = Sound.Music.InGame;
                    }
                    else if (minfo.action == Menu.Action.Quit) {
                        Exit();
                    }
                }
            }
            // Runs even when the checks fail, so a transition finishes while a dialog is open.
            UpdateCircle();

            base.Update(gameTime);
        }

        private void UpdateCircle() {
            if (circlestate == CircleState.ZoomOut) {
                // From 0 in steps of 0.02 the radius passes 0.72 after about 37 ticks; only then
                // does the level music start.
                if ((circleradius += 0.02f) > 0.72f) {
                    circlestate = CircleState.Inactive;
                    Sound.PlayMusic(music);
                }
            }
            if (circlestate == CircleState.ZoomIn) {
                if ((circleradius -= 0.02f) < 0f) {
                    circlestate = CircleState.Inactive;
                    Sound.PlayMusic(Sound.Music.Title);
                    // The level is kept until the circle closes so its image stays on screen; the
                    // next Update goes to the menus.
                    level = null;
                }
            }
        }

        //  MANAGING SIGN-IN CHANGES AND STORAGE
        private bool UpdateCheck() {
            // Storage is checked only once sign-in passes.
            if (!CheckSignIn()) {
                return false;
            }
            if (!CheckStorage()) {
                return false;
            }
            return true;
        }

        private bool CheckSignIn() {
            // A sign-out message was shown; once it is closed the game returns to a fresh title
            // menu with no level.
            if (signoutResult != null) {
                if (!signoutResult.IsCompleted) {
                    return false;
                }
                menus = new Menus();
                level = null;
                signoutResult = null;
                Global.CloseGuide();
            }

            // No player chosen yet, so there is no profile to check.
            if (!Input.player.HasValue) {
                return true;
            }
            if (!Input.PlayerSignedIn(Input.player.Value)) {
                // If the Guide can't be opened now, this tick still returns false and the check
                // repeats next tick.
                if (Global.OpenGuide()) {
                    string message = "The signed in profile has changed.  Returning to the title screen.";
                    signoutResult = Guide.BeginShowMessageBox(Input.player.Value, "Signed In Profile Changed", message, new string[] { "Ok" }, 0, MessageBoxIcon.None, null, null);

                    // The profile changed, so its storage device and the chosen player are
                    // dropped.
                    Global.usedevice = false;
                    Global.device = null;
                    Input.SetPlayer(null);
                }
                return false;
            }
            return true;
        }

        private bool CheckStorage() {
            if (storageResult != null) {
                if (!storageResult.IsCompleted) {
                    return false;
                }
                Global.device = StorageDevice.EndShowSelector(storageResult);
                // No device chosen in the selector turns storage off, and the game then runs
                // without it.
                if (Global.device == null) {
                    Global.usedevice = false;
                }
                storageResult = null;
                Global.CloseGuide();
            }

            // With storage off there is nothing to check.
            if (!Global.usedevice) {
                return true;
            }
            if (Global.device == null) {
                if (Global.OpenGuide()) {
                    // The selector is shown for the current player; until it completes the game
                    // stays frozen.
                    storageResult = StorageDevice.BeginShowSelector(Input.player.Value, null, null);
                }
                return false;
            }
            return true;
        }

        protected override void Draw(GameTime gameTime) {
            if (level != null) {
                level.Draw();
            }
            else {
                menus.Draw();
            }

            // Without a transition the finished frame is copied straight to the back buffer with
            // opaque blending.
            if (circlestate == CircleState.Inactive) {
                Global.graphics.GraphicsDevice.SetRenderTarget(null);
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                batch.Draw(RenderTargets.FullScreen, Vector2.Zero, Color.White);
                batch.End();
            }
            else {
                // During a transition the snapshot is drawn first and the circle effect then draws
                // the live frame using the current radius.
                Global.graphics.GraphicsDevice.SetRenderTarget(null);
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                batch.Draw(RenderTargets.FullScreenSnapped, Vector2.Zero, Color.White);
                batch.End();

                Effect_Circle.Apply(RenderTargets.FullScreen, circleradius);
            }

            if (framerate != null) {
                framerate.Draw(gameTime);
            }

            // Progress overlay is drawn last, on top of everything.
            GameProgress.Draw();

            base.Draw(gameTime);
        }
        
    }
}
