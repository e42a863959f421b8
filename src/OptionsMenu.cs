/*
 * Runs an options screen with four rows: sound-effect volume, music volume, high-score sharing and
 * auto-restart. Update reads input each frame and writes the settings back, and DrawUnderMap lists
 * the rows with the selected one in red between arrows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GrowingPains
{
	class OptionsMenu : Menu
    {
		/// <summary>
		/// Rows 0 to 3, in the order DrawUnderMap draws them and Update indexes them.
		/// </summary>
		const int NUM_OPTIONS = 4;

		private Menu backmenu;
		private int selected;

		public OptionsMenu( Vector2 centre, float scale, Menu backmenu ) : base(centre, scale)
		{
			this.backmenu = backmenu;
		}

        /// <summary>
        /// Cancelling saves progress and returns the back menu at once, skipping the rest. Volumes
        /// change by 0.01 whenever ButtonHit reports Left or Right, are clamped to 0..1, and go
        /// through locals that are written back at the end. The sharing toggle and auto-restart use
        /// ButtonHit with its last argument true, and auto-restart stays within 0..4.
        /// </summary>
        public override Menu.UpdateInfo Update()
        {
			float sv = Sound.SoundVolume;
			float mv = Sound.MusicVolume;

			if( Input.ButtonHit( Input.Button.B, true, true ) )
			{
				Sound.PlaySound( "MenuCancel" );
				GameProgress.Save();
				return new Menu.UpdateInfo( backmenu );
			}

			if( Input.ButtonHit( Input.Button.Left, true, false ) )
			{
				if( selected == 0 )
				{
					sv -= 0.01f;
					if( sv < 0f ) sv = 0f;
				}
				if( selected == 1 )
				{
					mv -= 0.01f;
					if( mv < 0f ) mv = 0f;
				}
			}

			if( Input.ButtonHit( Input.Button.Right, true, false ) )
			{
				if( selected == 0 )
				{
					sv += 0.01f;
					if( sv > 1f ) sv = 1f;
				}
				if( selected == 1 )
				{
					mv += 0.01f;
					if( mv > 1f ) mv = 1f;
				}
			}

			if( Input.ButtonHit( Input.Button.Left, true, true ) )
			{
				if( selected == 2 )
				{
					GameProgress.share_high_scores = !GameProgress.share_high_scores;
				}
				if( selected == 3 && GameProgress.auto_restart > 0 )
				{
					GameProgress.auto_restart--;
				}
			}

			if( Input.ButtonHit( Input.Button.Right, true, true ) )
			{
				if( selected == 2 )
				{
					GameProgress.share_high_scores = !GameProgress.share_high_scores;
				}
				if( selected == 3 && GameProgress.auto_restart < 4 )
				{
					GameProgress.auto_restart++;
				}
			}

			if( Input.ButtonHit( Input.Button.Up, true, true ) && selected > 0 )
			{
				Sound.PlaySound( "MenuMove" );
				selected--;
			}

			if( Input.ButtonHit( Input.Button.Down, true, true ) && selected < (NUM_OPTIONS-1) )
			{
				Sound.PlaySound( "MenuMove" );
				selected++;
			}

			Sound.SoundVolume = sv;
			Sound.MusicVolume = mv;

            return base.Update();
        }

		public override void DrawUnderMap( Map map )
		{
			batch.Begin();

			int option = 0;
			Vector2 pos = new Vector2( -412f, -296f );

			// Truncated to a whole number, so a volume just below a whole percent, such as 0.2999,
			// shows 29.
			int sound_vol = (int)(100f*Sound.SoundVolume);
			DrawOption( map, ref option, ref pos, TextMan.GetText("SFX_VOL"), sound_vol.ToString() );

			int music_vol = (int)(100f*Sound.MusicVolume);
			DrawOption( map, ref option, ref pos, TextMan.GetText("MUSIC_VOL"), music_vol.ToString() );

			string share_hi_scores = GameProgress.share_high_scores ? TextMan.GetText("ENABLED") : TextMan.GetText("DISABLED");
			DrawOption( map, ref option, ref pos, TextMan.GetText("HIGH_SCORE_SHARING"), share_hi_scores );

			string auto_restart = "";
			// Values 0 to 3 each pick their own text, and any higher value picks the last one.
			if( GameProgress.auto_restart == 0 ) auto_restart = TextMan.GetText("DIE_NEVER");
			else if( GameProgress.auto_restart == 1 ) auto_restart = TextMan.GetText("DIE_FIRST");
			else if( GameProgress.auto_restart == 2 ) auto_restart = TextMan.GetText("DIE_SECOND");
			else if( GameProgress.auto_restart == 3 ) auto_restart = TextMan.GetText("DIE_THIRD");
			else auto_restart = TextMan.GetText("DIE_ALWAYS");
			DrawOption( map, ref option, ref pos, TextMan.GetText("AUTO_RESTART"), auto_restart );

			batch.End();

			base.DrawUnderMap( map );
		}

		/// <summary>
		/// Draws one row at pos with its value offset by (96, 48), then moves pos down 160 and
		/// advances option, so rows drawn in order get indices that match selected.
		/// </summary>
		void DrawOption( Map map, ref int option, ref Vector2 pos, string heading, string value )
		{
			Vector2 pos2 = pos + new Vector2( 96f, 48f );
			Color colour = Color.White;
			if( option == selected )
			{
				colour = Color.Red;
				DrawText( map, ContentStore.gamefont, pos2, 0.3f, "< ", colour, TextMan.DrawFlags.HorRight );
				value += " >";
			}
			DrawText( map, ContentStore.gamefont, pos, 0.3f, heading, Color.White, TextMan.DrawFlags.None );
			DrawText( map, ContentStore.gamefont, pos2, 0.3f, value, colour, TextMan.DrawFlags.None );
			pos.Y += 160;
			option += 1;
		}
	}
}
