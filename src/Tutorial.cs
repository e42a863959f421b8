/*
 * A pop-up that shows the localised text for one tutorial number and reports when the player
 * dismisses it with A, ignoring input for its first 30 ticks.
 */
using Microsoft.Xna.Framework;

namespace GrowingPains
{
    class Tutorial: PopUp
    {
        const float TEXT_SIZE = 0.3f;
        const float PADDING = 64;

        string text;
        int timer; // will return false for a second after appearing

        public Tutorial(int tutorial)
        {
            // The number is padded to two digits, so tutorial 3 reads key TUTORIAL_03.
            text = TextMan.GetText("TUTORIAL_" + tutorial.ToString("00"));

            timer = 30;

            // Box size is the text measured at 0.3 scale plus 64 padding on each side, converted
            // to screen units.
            size = TEXT_SIZE * ContentStore.gamefont.MeasureString(text);
            size.X = Global.ScaleToScreen(size.X + PADDING * 2);
            size.Y = Global.ScaleToScreen(size.Y + PADDING * 2);
        }

        public bool Update()
        {
            bool dismiss = false;

            base.Update();

            if (timer > 0)
                --timer;
            else
                dismiss = Input.ButtonHit(Input.Button.A, true, true);

            return dismiss;
        }

        public void Draw()
        {
            base.Draw();

            batch.Begin();
            TextMan.DrawDropText(ContentStore.gamefont, batch, text, Global.CentreScreen(), new Color(1, 1, 1, alpha), Global.ScaleToScreen(TEXT_SIZE), TextMan.DrawFlags.Centred);
            batch.End();
        }
    }
}
