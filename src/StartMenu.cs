/*
 * Waits for any controller to press Start, opening the sign-in guide when that player isn't signed
 * in. Once the remembered player is signed in they become the input player. When Input.player is
 * set and a storage device exists or storage is unused, progress loads and the main menu replaces
 * this one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace GrowingPains {
class StartMenu : Menu {
	//signin = which player is currently signing in, if they are
	PlayerIndex? signin;

	MainMenu mainmenu;

	public StartMenu(Vector2 centre, float scale) : base(centre, scale) {
		mainmenu = new MainMenu(new Vector2(0.046875f, 0.546875f), 256);
	}

	public override UpdateInfo Update() {
		if (Input.player != null) {
			if (Global.device != null || !Global.usedevice) {
				GameProgress.Load();
				return new UpdateInfo(mainmenu);
			}
		}
		var pressed = Input.AnyonePressedStart();
		if (pressed != null) {
			signin = pressed; 
			Sound.PlaySound("MenuSelect");
			if (!Input.PlayerSignedIn((PlayerIndex)pressed) && Global.OpenGuide()) {
				Guide.ShowSignIn(1, false);
				Global.CloseGuide();
			}
		}
		if (signin != null && Input.PlayerSignedIn((PlayerIndex)signin)) {
			Global.usedevice = true;
			Input.SetPlayer(signin);
			Network.GenerateFriendsHash();
		}
		return base.Update();
	}

}

}
