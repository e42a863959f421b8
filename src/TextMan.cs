/*
 * Holds the game's display strings under fixed labels and offers helpers for drawing text with a
 * SpriteFont. DrawText works out an origin from the alignment flags. DrawDropText and DrawTime
 * build on it, one adding a shadow and the other laying a time out as five centred pieces. Other
 * helpers strip characters the game font lacks and shorten strings to fit a width with an
 * ellipsis. The table and a cache of two-digit strings are filled once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    static class TextMan
    {
        /// <summary>
        /// HorCentre, HorRight, VerCentre and VerBottom are single bits. Centred is 5, which is
        /// HorCentre with VerCentre, and VerCentreObj is 6, which is HorRight with VerCentre.
        /// </summary>
        public enum DrawFlags { None = 0, HorCentre = 1, HorRight = 2, VerCentre = 4, VerBottom = 8, Centred = 5, VerCentreObj = 6 };

        static Dictionary<string, string> table;
        static string[] dbldigits;

        static TextMan()
        {
            table = new Dictionary<string, string>();
            table.Add("PLAY_LEVEL", "Play level");
            table.Add("RETURN_MAIN", "Return to main menu");
            table.Add("PLAY_RECORDING", "Play recording");
            table.Add("SHOW_ME", "Show my time");
            table.Add("LEADERBOARD_FILTER", "Change filter");
            table.Add("LEADERBOARD_DIFFICULTY", "Change difficulty");
            table.Add("SELECT_DIFFICULTY", "Select difficulty");
            table.Add("EASY", "Bronze");
            table.Add("MEDIUM", "Silver");
            table.Add("HARD", "Gold");
            table.Add("EVERYONE", "Everyone");
            table.Add("FRIENDS", "Friends");
            table.Add("NO_ENTRIES", "No leaderboard entries found");
            table.Add("ONLY_FULL", "Only available in full game");
            table.Add("SFX_VOL", "Sound effects volume");
            table.Add("MUSIC_VOL", "Music volume");
            table.Add("HIGH_SCORE_SHARING", "High score sharing");
            table.Add("ENABLED", "Enabled");
            table.Add("DISABLED", "Disabled");
            table.Add("AUTO_RESTART", "Auto restart");
            table.Add("DIE_NEVER", "Never");
            table.Add("DIE_FIRST", "If I die before the first checkpoint");
            table.Add("DIE_SECOND", "If I die before the second checkpoint");
            table.Add("DIE_THIRD", "If I die before the third checkpoint");
            table.Add("DIE_ALWAYS", "Every time I die");
            table.Add("CREDIT_EVERYTHING", "Everything except the music");
            table.Add("CREDIT_MUSIC1", "Music (menus & level 1)");
            table.Add("CREDIT_MUSIC2", "Music (levels 2 & 3)");
            table.Add("QUIT_SURE", "Quit, are you sure?");
            table.Add("YES", "Yes");
            table.Add("NO", "No");
            table.Add("PAUSED", "PAUSED");
            table.Add("RESUME", "Resume");
            table.Add("RESTART", "Restart");
            table.Add("QUIT", "Quit");
            table.Add("UPSELL_UNLOCK", "Unlock full game");
            table.Add("UPSELL_CONTINUE", "Continue");
            table.Add("TUTORIAL_00",
                "Use the left thumbstick to move\nand A to jump.\n\nCollect all the glow sticks to\nopen the door.");
            table.Add("TUTORIAL_01",
                "Jump towards a wall to slide on it.\n\nPress A while sliding to wall jump.");
            table.Add("TUTORIAL_02",
                "When you land after a jump you\nwill squidge into the ground.\n\nPress A as you spring back for\na higher jump.");
            table.Add("TUTORIAL_03",
                "You will continually grow when playing.\n\nEscape the area before you get stuck.");
            table.Add("TUTORIAL_04",
                "Hold LT to stop yourself growing.\n\nThis uses power, the amount you\nhave left is shown at the top of\nthe screen.");
            table.Add("TUTORIAL_05",
                "If you find you're too small,\nhold RT to grow more quickly.\n\nYou can do this as much\nas you like.");
            table.Add("TUTORIAL_99",
                "Press X if you get stuck to restart\nfrom the last checkpoint.");

            // Holds the strings "00" to "99", so drawing a time is a lookup with no formatting
            // step.
            dbldigits = new string[100];
            for (int a = 0; a < 100; a++)
            {
                dbldigits[a] = a.ToString("00");
            }
        }

        public static string GetText(string label)
        {
            // Uses the dictionary indexer, so a label not in the table throws
            // KeyNotFoundException.
            return table[label];
        }

        public static string RemoveUnsupportedChars(string str)
        {
            for (int a = 0; a < str.Length; a++)
            {
                if (!ContentStore.gamefont.Characters.Contains(str[a]))
                {
                    // The post-decrement makes the loop test the same index again, since the next
                    // character has shifted into it. For example, in "aXb" with X unsupported,
                    // index 1 is tested again and then holds 'b'.
                    str = str.Remove(a--, 1);
                }
            }
            return str;
        }

        public static string ReduceString(string str, float scale, float width)
        {
            Vector2 size = ContentStore.gamefont.MeasureString(str);
            Vector2 dots = ContentStore.gamefont.MeasureString("...");

            // Strings that already fit at this scale come back unchanged. Otherwise characters are
            // dropped from the end until the text plus the scaled width of "..." fits, and then
            // "..." is appended.
            if (size.X * scale > width)
            {
                while(size.X * scale > width - dots.X * scale)
                {
                    str = str.Substring(0, str.Length - 1);
                    size = ContentStore.gamefont.MeasureString(str);
                }
                str += "...";
            }
            return str;
        }

        public static void DrawText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float angle, float scale, DrawFlags flags)
        {
            DrawText(font, batch, text, pos, color, angle, new Vector2(scale), flags);
        }

        public static void DrawText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float angle, Vector2 scale, DrawFlags flags)
        {
            Vector2 origin = Vector2.Zero;
            // The string is measured only when a flag is set. HorRight is checked after HorCentre
            // and VerBottom after VerCentre, so if both of a pair are set the later one wins.
            if (flags != DrawFlags.None)
            {
                Vector2 offset = font.MeasureString(text);
                if ((flags & DrawFlags.HorCentre) != 0)
                {
                    origin.X = offset.X / 2;
                }
                if ((flags & DrawFlags.HorRight) != 0)
                {
                    origin.X = offset.X;
                }
                if ((flags & DrawFlags.VerCentre) != 0)
                {
                    origin.Y = offset.Y / 2f;
                }
                if ((flags & DrawFlags.VerBottom) != 0)
                {
                    origin.Y = offset.Y;
                }
            }
            batch.DrawString(font, text, pos, color, angle, origin, scale, SpriteEffects.None, 0f);
        }

        public static void DrawDropText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float scale, DrawFlags flags)
        {
            // The shadow offset grows with the text scale, and the shadow is drawn first in black
            // with the text's alpha so the real text lands on top.
            Vector2 offset = scale * new Vector2(Global.ScaleToScreen(12f));
            DrawText(font, batch, text, pos + offset, new Color((byte)0, (byte)0, (byte)0, color.A), 0f, scale, flags);
            DrawText(font, batch, text, pos, color, 0f, scale, flags);
        }

        public static void DrawTime(SpriteFont font, SpriteBatch batch, Vector2 pos, float scale, TimeSpan? time, Color color, DrawFlags flags)
        {
            string m, s, x;
            // Each of the five pieces takes a slot 96 units wide at the given scale. Minutes and
            // seconds come from the TimeSpan components, and the last pair is hundredths of a
            // second. For example, 83.456 s shows as 01:23.45. A null time shows dashes in every
            // digit slot.
            float width = scale * 96;

            if (time != null)
            {
                m = dbldigits[time.Value.Minutes];
                s = dbldigits[time.Value.Seconds];
                x = dbldigits[time.Value.Milliseconds / 10];
            }
            else
            {
                m = "--";
                s = "--";
                x = "--";
            }

            if ((flags & DrawFlags.HorCentre) != 0)
            {
                // Moving back two slots puts the middle piece, the seconds, at the given position.
                pos.X -= width * 2;
            }

            DrawTimeBit(font, batch, pos, scale, m, color, flags);
            pos.X += width;
            DrawTimeBit(font, batch, pos, scale, ":", color, flags);
            pos.X += width;
            DrawTimeBit(font, batch, pos, scale, s, color, flags);
            pos.X += width;
            DrawTimeBit(font, batch, pos, scale, ".", color, flags);
            pos.X += width;
            DrawTimeBit(font, batch, pos, scale, x, color, flags);
        }

        static void DrawTimeBit(SpriteFont font, SpriteBatch batch, Vector2 pos, float scale, string str, Color color, DrawFlags flags)
        {
            // Each piece is always centred on its slot, whatever other flags the caller passes.
            DrawText(font, batch, str, pos, color, 0f, scale, DrawFlags.HorCentre | flags);
        }
    }
}
