/*
 * A menu page that scrolls horizontally through the textures in ContentStore.othergames. Left and
 * Right change the selected index within the list's bounds, B returns to the menu it was opened
 * from, and the drawn position eases toward the selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class OtherGamesMenu: Menu
    {
        Menu backmenu;
        int game;
        float viewgame;

        public OtherGamesMenu(Vector2 centre, float scale, Menu backmenu) : base(centre, scale)
        {
            this.backmenu = backmenu;
        }

        public override UpdateInfo Update()
        {
            if (Input.ButtonHit(Input.Button.B, true, true))
            {
                Sound.PlaySound("MenuCancel");
                return new UpdateInfo(backmenu);
            }
            if (Input.ButtonHit(Input.Button.Left, true, true) && game > 0)
            {
                Sound.PlaySound("MenuMove");
                game--;
            }
            if (Input.ButtonHit(Input.Button.Right, true, true) && game < ContentStore.othergames.Length - 1)
            {
                Sound.PlaySound("MenuMove");
                game++;
            }

            // Closes 20% of the remaining gap each frame; moving from 0 to 1, viewgame goes 0.2,
            // 0.36, 0.488.
            viewgame += (game - viewgame) * 0.2f;

            return base.Update();
        }

        public override void DrawUnderMap(Map map)
        {
            batch.Begin();
            float width = 2048f;
            // Pages sit 2048 apart, shifted so the eased selection is at x = 0; only pages
            // strictly within one width of centre are drawn.
            Vector2 pos = new Vector2(-viewgame * width, 0);
            for (int i = 0; i < ContentStore.othergames.Length; i++)
            {
                // draw a screen off screen either side too:
                if (pos.X > -width && pos.X < width)
                {
                    var tex = ContentStore.othergames[i];
                    DrawTex(map, pos, 1, 0, tex, null, Color.White, TextMan.DrawFlags.Centred);
                }
                pos.X += width;
            }

            // draw left and right arrows:
            var arrow = ContentStore.arrow;
            // Each arrow is drawn only when there is another page in that direction.
            if (game > 0)
                DrawTex(map, new Vector2(-768f, 320f), 0.7f, -MathHelper.PiOver2, arrow, null, Color.White, TextMan.DrawFlags.HorCentre);
            if (game < ContentStore.othergames.Length - 1)
                DrawTex(map, new Vector2(768f, 320f), 0.7f, MathHelper.PiOver2, arrow, null, Color.White, TextMan.DrawFlags.HorCentre);

            batch.End();

            base.DrawUnderMap(map);
        }
    }
}
