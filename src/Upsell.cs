/*
 * Runs the trial upsell screen: seven screenshots travel along a half ellipse around the screen
 * centre, each tilting back and forth and fading in and out at the ends of its path. When one
 * passes the end, it restarts at the beginning and takes the next image in turn. Update returns
 * true when the screen should close, which happens at once outside trial mode or on the A button;
 * X opens the marketplace. Draw layers background, all shadows, all screenshots, foreground and
 * button prompts.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class Upsell
    {
        const int NUM_SCREENS = 7;
        /// <summary>
        /// Seven screens at this spacing span 7 × 0.4488 ≈ 3.14 radians, the same range posangle
        /// covers before it wraps.
        /// </summary>
        const float ANGLE_SPACE = 0.44879895f;
        const float FADE_ANGLE = 0.3f;

        class Screen
        {
            /// <summary>
            /// Shared by every Screen, so images are handed out in turn rather than at random.
            /// </summary>
            private static int nextscreen = 0; //Screens are given out sequentially to make sure they are distributed

            float posangle;
            float angle, angledelta;

            int id;

            public Screen(float posangle)
            {
                this.posangle = posangle;
                angle = Global.RndFloat(MathHelper.TwoPi);
                NewScreen();
            }

            public void Update()
            {
                angle += angledelta;
                // Moves 0.01 radians per update; past pi it drops back by pi, e.g. 3.145 becomes
                // about 0.0035, and picks a new image.
                if ((posangle += 0.01f) > (MathHelper.Pi))
                {
                    posangle -= MathHelper.Pi;
                    NewScreen();
                }
            }

            public void DrawShadow(SpriteBatch batch)
            {
                Texture2D tex = ContentStore.Upsell.shadow;
                Color col = new Color(1.0f, 1.0f, 1.0f, Alpha);
                float scale = Global.ScaleToScreen(0.8f);
                // Shadow sits 16 pixels down and right of the screenshot, an offset not scaled to
                // the screen.
                Vector2 pos = Pos + new Vector2(16.0f, 16.0f);
                Vector2 origin = new Vector2(tex.Width / 2f, tex.Height / 2f);

                batch.Draw(tex, pos, null, col, RenderAngle, origin, scale, SpriteEffects.None, 0.0f);
            }

            public void Draw(SpriteBatch batch)
            {
                Texture2D tex = ContentStore.Upsell.screens[id];
                Color col = new Color(1.0f, 1.0f, 1.0f, Alpha);
                float scale = Global.ScaleToScreen(0.8f);
                Vector2 origin = new Vector2(tex.Width / 2f, tex.Height / 2f);

                batch.Draw(tex, Pos, null, col, RenderAngle, origin, scale, SpriteEffects.None, 0.0f);
            }

            Vector2 Pos
            {
                get
                {
                    Vector2 pos = Global.CentreScreen();
                    pos.X += Global.screenWidth * 0.4f * (float)Math.Cos(posangle);
                    pos.Y += Global.screenHeight * 0.4f * (float)Math.Sin(posangle);

                    return pos;
                }
            }

            float RenderAngle
            {
                get
                {
                    // Tilt swings between -0.2 and 0.2 radians as angle advances.
                    return (float)(0.2 * Math.Sin(angle));
                }
            }

            float Alpha
            {
                get
                {
                    float a = 1.0f;
                    // Linear fade over the first and last 0.3 radians of the path; e.g. posangle
                    // 0.15 gives alpha 0.5.
                    if (posangle < FADE_ANGLE)
                        a = posangle / FADE_ANGLE;
                    if (posangle > (MathHelper.Pi - FADE_ANGLE))
                        a = (MathHelper.Pi - posangle) / FADE_ANGLE;
                    return a;
                }
            }

            void NewScreen()
            {
                id = nextscreen;
                // Wraps at the number of loaded images, not at NUM_SCREENS.
                if (++nextscreen == ContentStore.Upsell.screens.Length)
                    nextscreen = 0;

                // Wobble speed is 0.05 plus a random extra scaled by 0.05, chosen again for each
                // new image.
                angledelta = 0.05f + 0.05f * Global.RndFloat();
            }
        }

        SpriteBatch batch;
        Screen[] screens;

        public Upsell()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            screens = new Screen[NUM_SCREENS];
            for (int i = 0; i < NUM_SCREENS; i++)
            {
                float angle = i * ANGLE_SPACE;
                screens[i] = new Screen(angle);
            }
        }

        public bool Update()
        {
            for (int i = 0; i < NUM_SCREENS; i++)
                screens[i].Update();

            // A bought game skips the screen straight away.
            if (!Guide.IsTrialMode)
                return true;

            if (Input.ButtonHit(Input.Button.A, true, true))
                return true;
            if (Input.ButtonHit(Input.Button.X, true, true))
                Guide.ShowMarketplace(Input.player.Value);

            return false;
        }

        public void Draw()
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Rectangle rect = new Rectangle(0, 0, Global.screenWidth, Global.screenHeight);
            batch.Draw(ContentStore.Upsell.background, rect, Color.White);

            // Every shadow is drawn before any screenshot, so no shadow falls across a
            // neighbouring screenshot.
            for (int i = 0; i < NUM_SCREENS; i++)
                screens[i].DrawShadow(batch);

            for (int i = 0; i < NUM_SCREENS; i++)
                screens[i].Draw(batch);

            batch.Draw(ContentStore.Upsell.foreground, rect, Color.White);

            Vector2 pos = new Vector2(Global.screenWidth * 0.15f, Global.screenHeight * 0.8f);
            // Left prompt: button glyph from the controller font, then the unlock text.
            TextMan.DrawText(ContentStore.controller_buttons, batch, "&", pos, Color.White, 0.0f, 0.75f, TextMan.DrawFlags.VerCentreObj);
            TextMan.DrawDropText(ContentStore.gamefont, batch, " - " + TextMan.GetText("UPSELL_UNLOCK"), pos, Color.White, 0.3f, TextMan.DrawFlags.VerCentre);
            // Right prompt mirrors the left one: the continue text comes before its button glyph.
            pos = new Vector2(Global.screenWidth * 0.85f, Global.screenHeight * 0.8f);
            TextMan.DrawText(ContentStore.controller_buttons, batch, "'", pos, Color.White, 0.0f, 0.75f, TextMan.DrawFlags.VerCentre);
            TextMan.DrawDropText(ContentStore.gamefont, batch, TextMan.GetText("UPSELL_CONTINUE") + " - ", pos, Color.White, 0.3f, TextMan.DrawFlags.VerCentreObj);

            batch.End();
        }
    }
}
