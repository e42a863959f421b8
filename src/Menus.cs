/*
 * Runs the front-end: it owns the background map, the active Menu and a sprite batch, and turns
 * each Menu.UpdateInfo into its own UpdateInfo for the caller. Update advances the menu hue and
 * map, does periodic friends and level-time work, then updates the active menu and switches menus
 * when asked. Draw renders the map into a half-width target, then composites it over the menu's
 * background layer and under its foreground layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace GrowingPains
{
	class Menus
	{
		/// <summary>
		/// The level constructor sets action StartLevel with the chosen level; the other marks no
		/// level with playlevel -1, Difficulty.None and a null recording.
		/// </summary>
		public struct UpdateInfo
		{
			public Menu.Action action;
			public int playlevel;
			public Difficulty difficulty;
			public InputRecord recording;

			public UpdateInfo(int playlevel, Difficulty difficulty, InputRecord recording)
			{
				this.action = Menu.Action.StartLevel;
				this.playlevel = playlevel;
				this.difficulty = difficulty;
				this.recording = recording;
			}

			public UpdateInfo(Menu.Action action)
			{
				this.action = action;
				this.playlevel = -1;
				this.difficulty = Difficulty.None;
				this.recording = null;
			}
		}
	
		SpriteBatch batch;
		Map map;
		float mapoffset;
		
		Menu currentmenu;
		Menu startmenu;

		// Bit of a hack to store this so we can reset when the user goes from trial - full.
		bool wastrial=false;

		public Menus()
		{
			batch = new SpriteBatch(Global.graphics.GraphicsDevice);

			startmenu = new StartMenu(new Vector2(-136,-80),0.5f);
			currentmenu = startmenu;

			LoadMap();
		}

		public UpdateInfo Update()
		{
			Colors.UpdateMenuHue();

			// Reloads when the game leaves trial mode, so the full-game menu map replaces the
			// trial one.
			if(wastrial && !Guide.IsTrialMode)
				LoadMap();

			map.Update();
			
			mapoffset += 0.001f;

			// HACK - want to do this approx every second
			if(Global.ticker%4096==0)
				if(Input.player.HasValue)
				{
					Network.GenerateFriendsHash();
					// Only save if something was downloaded

					if(LevelTimes.FoldInNewEntries())
					{
						GameProgress.Save();
					}
				}

			Menu.UpdateInfo update = currentmenu.Update();
			// A menu change takes priority over any action; MoveTo gets false here and true in
			// LoadMap.
			if(update.newmenu != null)
			{
				currentmenu = update.newmenu;
				currentmenu.MoveTo(map,false);
			}
			else if(update.action == Menu.Action.StartLevel)
			{
				return new UpdateInfo(update.playlevel,update.difficulty,update.recording);
			}

			// Any other action, including start with a new menu, is passed on with no level data.
			return new UpdateInfo(update.action);
		}

		public void Draw()
		{
			// Need output to half-width-texture so the menu shader works properly.

			Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.HalfScreen);
			Global.graphics.GraphicsDevice.Clear(Color.Transparent);
			Global.graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
			Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			map.Draw(Colors.MenuHue,mapoffset,0.001f);
			map.DrawOutline(0.001f);

			Global.graphics.GraphicsDevice.SetRenderTarget(RenderTargets.FullScreen);
			Global.graphics.GraphicsDevice.Clear(Color.Black);

			// Draw menu segment background
			currentmenu.DrawUnderMap(map);

			// Map is half screen width
			batch.Begin();
			// Stretch factor for the half-width texture; a target half the screen's width gives 2.
			float ratio = Global.screenWidth/RenderTargets.HalfScreen.Width;
			batch.Draw(RenderTargets.HalfScreen,Vector2.Zero,null,Color.White,0,Vector2.Zero,ratio,SpriteEffects.None,0);
			batch.End();

			// Draw menu
			currentmenu.DrawOverMap(map);
		}

		void LoadMap()
		{
			string mapname;
			// Trial mode loads a separate menu map file.
			if(Guide.IsTrialMode)
				mapname = "maps/trialmenus.gpm";
			else
				mapname = "maps/menus.gpm";

			// Opened read-only, allowing other readers, and closed once the map is loaded.
			FileStream fileStream = new FileStream(mapname,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
			BinaryReader reader = new BinaryReader(fileStream);
			
			map = new Map();
			map.Load(reader);

			reader.Close();
			fileStream.Close();
		
			// Must follow the new map assignment so the current menu is placed on the new map,
			// with true as opposed to the false used on menu switches.
			currentmenu.MoveTo(map,true);

			// Remembered so Update can spot the change out of trial mode.
			wastrial = Guide.IsTrialMode;
		}
	}
}
