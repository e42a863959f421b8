/*
 * Converts hue-saturation-value colours, with hue measured from 0 to 6 for a full turn, and keeps
 * the drifting background and menu hues. HSVtoColor serves full-saturation, full-value requests
 * from a 1024-entry table built once, and computes all other cases directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    static class Colors
    {
        public static float PLAYER_HUE = 0.5f;
        public static float PLAYER_SAT = 0.75f;
        public static float PLAYER_VAL = 0.7f;
        
        static float bghue = 0f;
        static float targetbghue = 0f;

        static float menuhue;

        static Color[] lookup;
        static Colors()
        {
            lookup = new Color[1024];
            for (int i = 0; i < lookup.Length; i++)
            {
                float h = i * 6f / lookup.Length;
                lookup[i] = HSVtoColorCalc(h, 1, 1);
            }

            menuhue = 3;
        }
        public static float BgHue
        {
            // Drifts by 0.002 hue per tick on top of the eased bghue, completing a full cycle
            // every 3000 ticks.
            get { return LimitHue(bghue + Global.ticker * 0.002f); }
        }
        public static float MenuHue
        {
            get { return LimitHue(menuhue); }
        }
        public static void NudgeBgHue()
        {
            targetbghue += 0.3f;
        }
        public static void UpdateBgHue()
        {
            // Eases 10% of the remaining gap per call, so after a 0.3 nudge the first call moves
            // 0.03. targetbghue grows without bound, and LimitHue wraps the result.
            bghue += (targetbghue - bghue) * 0.1f;
        }
        public static void UpdateMenuHue()
        {
            menuhue += 0.002f;
        }
        public static Color BgColor
        {
            get { return HSVtoColor(BgHue, 1, 0.3f); }
        }

        public static float LimitHue(float h)
        {
            while (h < 0)
                h += 6;

            // Wraps the hue into [0,6): -1 becomes 5 and 13 becomes 1.
            return h - (int)(h / 6) * 6;
        }
        public static Color HSVtoColor(float h, float s, float v)
        {
            h = LimitHue(h);

            if (s == 1 && v == 1)
                return lookup[(int)(lookup.Length * h / 6f)];
            else
                return HSVtoColorCalc(h, s, v);
        }
        public static Color HSVtoColorCalc(float h, float s, float v)
        {
            //h goes 0 - 6 for 0 - 360
            float f = h - (int)h;
            // Six-sector HSV conversion in which f is the position within the sector. For h=1.5
            // and s=v=1 this gives p=0 and q=0.5, so the result is (0.5,1,0).
            float p = v * (1 - s);
            float q = v * (1 - s * f);
            float t = v * (1 - s * (1 - f));

            if (h < 1)
                return new Color(v, t, p);
            else if (h < 2)
                return new Color(q, v, p);
            else if (h < 3)
                return new Color(p, v, t);
            else if (h < 4)
                return new Color(p, q, v);
            else if (h < 5)
                return new Color(t, p, v);
            else
                return new Color(v, p, q);
        }
    }
}
