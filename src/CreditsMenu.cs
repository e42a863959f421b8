/*
 * Shows the credits screen over the menu map and returns to the menu it was opened from when B is
 * pressed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
	class CreditsMenu : Menu
	{
		Menu backmenu;

		public CreditsMenu(Vector2 centre, float scale, Menu backmenu)
			:base(centre,scale)
		{
			this.backmenu = backmenu;
		}
	
		public override UpdateInfo Update()
		{
			// Returning an UpdateInfo that holds backmenu makes the menu controller switch to that
			// menu; any other input falls through to the base menu handling.
			if(Input.ButtonHit(Input.Button.B,true,true))
			{
				Sound.PlaySound("MenuCancel");
				return new UpdateInfo(backmenu);
			}

			return base.Update();
		}

		public override void DrawUnderMap(Map map)
		{
			// Three pairs, each a red localized heading above a white name, centred at y
			// -224/-176, -24/24 and 176/224, so each heading sits 48 units above its name; all are
			// drawn in one batch before the base draw.
			batch.Begin();
			DrawText(map, ContentStore.gamefont, new Vector2(0,-224), 0.3f, TextMan.GetText("CREDIT_EVERYTHING"), Color.Red, TextMan.DrawFlags.Centred);
			DrawText(map, ContentStore.gamefont, new Vector2(0,-176), 0.3f, "Sam Carter", Color.White, TextMan.DrawFlags.Centred);

			DrawText(map, ContentStore.gamefont, new Vector2(0,-24), 0.3f, TextMan.GetText("CREDIT_MUSIC1"), Color.Red, TextMan.DrawFlags.Centred);
			DrawText(map, ContentStore.gamefont, new Vector2(0,24), 0.3f, "Lee Harper", Color.White, TextMan.DrawFlags.Centred);
			
			DrawText(map, ContentStore.gamefont, new Vector2(0,176), 0.3f, TextMan.GetText("CREDIT_MUSIC2"), Color.Red, TextMan.DrawFlags.Centred);
			DrawText(map, ContentStore.gamefont, new Vector2(0,224), 0.3f, "Robin Vale (Tidewater Studio)", Color.White, TextMan.DrawFlags.Centred);

			
			batch.End();

			base.DrawUnderMap(map);
		}
	}
}
