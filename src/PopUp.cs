/*
 * A popup base that grows a backing panel outward from the screen centre to a target size and then
 * fades its contents in, with a vertical text menu built on it. PopUpMenu sizes the panel from its
 * title and options. Its Update reads one frame of input and reports cancel, a chosen index, or
 * nothing. Its Draw paints the panel through the base and then the text at the current alpha. Only
 * Update advances the grow and fade, so both Update and Draw must be called each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GrowingPains
{
    abstract class PopUp
    {
        /// <summary>
        /// Each popup makes its own SpriteBatch on the global graphics device, so that device must
        /// exist before any popup is constructed.
        /// </summary>
        protected SpriteBatch batch;
        protected float alpha = 0.0f;
        protected Vector2 size;
        Vector2 rendersize = Vector2.Zero;

        public PopUp()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
        }

        protected void Update()
        {
            // Each axis grows by 64 per call and is clamped to the target. For a 300x200 panel, Y
            // reaches 200 on the fourth call and X reaches 300 on the fifth. The exact equality
            // test works because the clamp assigns size itself. After that, alpha rises by 0.05
            // per call, taking twenty calls to reach 1.
            if ((rendersize.X += 64.0f) > size.X)
                rendersize.X = size.X;
            if ((rendersize.Y += 64.0f) > size.Y)
                rendersize.Y = size.Y;

            if (rendersize == size)
            {
                if ((alpha += 0.05f) > 1.0f)
                    alpha = 1.0f;
            }
        }

        protected void Draw()
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Texture2D tex = ContentStore.backing;
            Vector2 texsize = new Vector2(tex.Width, tex.Height);
            // The backing texture is stretched to rendersize with its origin at its centre, so the
            // panel grows outward from the screen centre.
            Vector2 scale = rendersize / texsize;
            batch.Draw(tex, Global.CentreScreen(), null, Color.White, 0.0f, texsize / 2, scale, SpriteEffects.None, 0.0f);

            batch.End();
        }
    }

    class PopUpMenu : PopUp
    {
        const float TITLE_SCALE = 0.6f, OPT_SCALE = 0.4f;
        const float TITLE_SPACING = 128, OPT_SPACING = 64, PADDING = 64;

        string title;
        string[] options;
        bool[] enabled;

        int selected;

        public PopUpMenu(string title, params string[] opts)
        {
            // copy strings
            this.title = title;
            // The array is kept rather than copied, so later changes the caller makes to it show
            // up in the menu.
            options = opts;

            // create enabled set
            enabled = new bool[opts.Length];

            // work out size
            size = TITLE_SCALE * ContentStore.gamefont.MeasureString(title);
            // The measured title height is replaced by TITLE_SPACING, while the title's measured
            // width is kept as the starting width.
            size.Y = TITLE_SPACING; // aditional spacing under title..

            for (int i = 0; i < opts.Length; i++)
            {
                Vector2 esize = OPT_SCALE * ContentStore.gamefont.MeasureString(opts[i]);
                // Each option adds 64 to the height, and the width becomes the widest scaled
                // string. With three options the height is 128 + 192 = 320, and then 448 after the
                // padding below, before screen scaling.
                size.Y += OPT_SPACING; // aditional for each option
                if (esize.X > size.X) // max x is max size
                    size.X = esize.X;
                enabled[i] = true;
            }

            // add a little padding on sides/bottom
            size.X = Global.ScaleToScreen(size.X + TITLE_SPACING);
            size.Y = Global.ScaleToScreen(size.Y + TITLE_SPACING);
        }

        public void SetEnabled(int option, bool enable)
        {
            // A disabled option is drawn grey and skipped by Up and Down. Neither this setter nor
            // the Selected setter moves the selection off a disabled option.
            enabled[option] = enable;
        }

        public int Selected
        {
            set 
            { 
                selected = value;
                // The value is clamped to 0 through Length - 1, so 5 with three options becomes 2.
                // With no options, the clamp ends at -1.
                if (selected < 0)
                    selected = 0;
                if (selected > options.Length - 1)
                    selected = options.Length - 1;
            }
        }

        public struct UpdateInfo
        {
            public bool back;
            public int? selected;

            public UpdateInfo(bool back, int? selected)
            {
                this.back = back;
                this.selected = selected;
            }
        }

        public UpdateInfo Update()
        {
            base.Update();

            // B takes priority over every other button that frame. It returns back = true with no
            // selection.
            if (Input.ButtonHit(Input.Button.B))
            {
                Sound.PlaySound("MenuCancel");
                return new UpdateInfo(true, null);
            }

            if (Input.ButtonHit(Input.Button.Up))
            {
                // This steps up past disabled options. If none above are enabled, trial ends below
                // 0 and the selection and sound stay unchanged. Down mirrors this against
                // options.Length.
                int trial = selected;
                do { trial--; }
                while (trial >= 0 && !enabled[trial]);
                if (trial >= 0)
                {
                    Sound.PlaySound("MenuMove");
                    selected = trial;
                }
            }
            if (Input.ButtonHit(Input.Button.Down))
            {
                int trial = selected;
                do { trial++; }
                while (trial < options.Length && !enabled[trial]);
                if (trial < options.Length)
                {
                    Sound.PlaySound("MenuMove");
                    selected = trial;
                }
            }

            // A reports the current index. A null selected in the result means no choice was made
            // this frame.
            if (Input.ButtonHit(Input.Button.A))
            {
                Sound.PlaySound("MenuSelect");
                return new UpdateInfo(false, selected);
            }

            return new UpdateInfo(false, null);
        }

        public void Draw()
        {
            base.Draw();

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Color color = new Color(1, 1, 1, alpha);
            // The vertical start uses the final size rather than rendersize, so the text sits
            // where the fully grown panel will be.
            Vector2 pos = new Vector2(Global.screenWidth / 2.0f, Global.screenHeight / 2 - size.Y / 2);

            pos.Y += Global.ScaleToScreen(PADDING); // padding on top
            pos.Y -= Global.ScaleToScreen(8); // accurateer
            TextMan.DrawDropText(ContentStore.gamefont, batch, title, pos, color, Global.ScaleToScreen(TITLE_SCALE), TextMan.DrawFlags.HorCentre);
            pos.Y += Global.ScaleToScreen(TITLE_SPACING); // leave some space for the title

            for (int i = 0; i < options.Length; i++)
            {
                color = new Color(1, 1, 1, alpha);
                if (i == selected)
                    color = new Color(1, 0, 0, alpha);
                // This test comes after the selected check, so a disabled option shows grey even
                // when it is selected.
                if (!enabled[i])
                    color = new Color(0.5f, 0.5f, 0.5f, alpha);

                TextMan.DrawDropText(ContentStore.gamefont, batch, options[i], pos, color, Global.ScaleToScreen(OPT_SCALE), TextMan.DrawFlags.HorCentre);
                pos.Y += Global.ScaleToScreen(OPT_SPACING);
            }

            batch.End();
        }
    }
}
