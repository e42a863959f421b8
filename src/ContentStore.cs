/*
 * Loads the game's fonts, textures, sprite-sheet animations, shader effects, upsell images and
 * songs through an XNA ContentManager and keeps them in public static fields that the rest of the
 * game reads directly. LoadContent first runs the nested Effects, Upsell and Music loaders and
 * then fills its own fields. Every field stays null until LoadContent has run, so it must be
 * called before anything draws or plays music. Calling it again reassigns each field with whatever
 * the manager returns.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    static class ContentStore
    {
        public static SpriteFont gamefont;
        public static SpriteFont controller_buttons;

        public static Texture2D snake_shape;
        public static Texture2D backing;
        public static Texture2D gameover;
        public static Texture2D goalblob;
        public static Texture2D barblobs;
        public static Texture2D barbacking;
        public static Texture2D barframe;

        /// <summary>
        /// Each animation wraps a run of consecutive frames from one sprite sheet. The frame count
        /// is the number passed when it is built in LoadContent.
        /// </summary>
        public static SpriteSheetAnimation numbers;
        public static SpriteSheetAnimation coins;
        public static SpriteSheetAnimation counter;

        public static Texture2D saveicon;

        public static Texture2D[] othergames;
        public static Texture2D arrow;

        public static void LoadContent(ContentManager content)
        {
            Effects.LoadContent(content);
            Upsell.LoadContent(content);
            Music.LoadContent(content);

            gamefont = content.Load<SpriteFont>("GameFont");
            controller_buttons = content.Load<SpriteFont>("gfx/controller_buttons");

            snake_shape = content.Load<Texture2D>("gfx/snake_shape00");
            backing = content.Load<Texture2D>("gfx/backing");
            gameover = content.Load<Texture2D>("gfx/gameover");
            goalblob = content.Load<Texture2D>("gfx/goalblob");
            barblobs = content.Load<Texture2D>("gfx/powerbar/barblobs");
            barbacking = content.Load<Texture2D>("gfx/powerbar/barbacking");
            barframe = content.Load<Texture2D>("gfx/powerbar/barframe");

            SpriteSheetRuntime.SpriteSheet snumbers = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/numbers/numbers");
            // The empty prefix makes SpriteSheetAnimation start at the entry named "00" and take
            // ten consecutive frames from there.
            numbers = new SpriteSheetAnimation(snumbers, "", 10);
            SpriteSheetRuntime.SpriteSheet scoins = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/coins/coins");
            coins = new SpriteSheetAnimation(scoins, "coin", 4);
            SpriteSheetRuntime.SpriteSheet scounter = content.Load<SpriteSheetRuntime.SpriteSheet>("gfx/counter/counter");
            counter = new SpriteSheetAnimation(scounter, "counter", 2);

            saveicon = content.Load<Texture2D>("gfx/saveicon");

            // The array length fixes how many images are loaded. "{0:00}" zero-pads the index to
            // two digits, so i = 3 loads "gfx/othergames/game03".
            othergames = new Texture2D[4];
            for (int i = 0; i < othergames.Length; i++)
                othergames[i] = content.Load<Texture2D>("gfx/othergames/game" + string.Format("{0:00}", i));
            arrow = content.Load<Texture2D>("gfx/arrow");
        }

        public static class Effects
        {
            public const int BASIC_INSTANCE_COUNT = 124;
            public const int GLOWSTICK_INSTANCE_COUNT = 120;

            public static Effect[] fractals;
            public static Effect map, outline, basic, glowstick, checkpoint, circletrans, goalblob, powerbar;

            static public void LoadContent(ContentManager content)
            {
                // The order matters to anyone indexing the array: slot 0 holds the mandlebrot
                // effect and slot 1 the julia effect.
                fractals = new Effect[2];
                fractals[0] = content.Load<Effect>("fx/mandlebrot");
                fractals[1] = content.Load<Effect>("fx/julia");

                map = content.Load<Effect>("fx/map");
                outline = content.Load<Effect>("fx/outline");
                basic = content.Load<Effect>("fx/basic");
                glowstick = content.Load<Effect>("fx/glowstick");
                checkpoint = content.Load<Effect>("fx/checkpoint");
                circletrans = content.Load<Effect>("fx/circletrans");
                goalblob = content.Load<Effect>("fx/goalblob");
                powerbar = content.Load<Effect>("fx/powerbar");
            }
        }

        public static class Upsell
        {
            public static Texture2D background, foreground;
            public static Texture2D[] screens;
            public static Texture2D shadow;

            static public void LoadContent(ContentManager content)
            {
                background = content.Load<Texture2D>("gfx/upsell/background");
                foreground = content.Load<Texture2D>("gfx/upsell/foreground");

                // Nine screens are loaded, screen00 through screen08, using the same two-digit
                // padding as othergames.
                screens = new Texture2D[9];
                for (int i = 0; i < screens.Length; i++)
                    screens[i] = content.Load<Texture2D>("gfx/upsell/screen" + string.Format("{0:00}", i));

                shadow = content.Load<Texture2D>("gfx/upsell/shadow");
            }
        }

        public static class Music
        {
            public static Song[] ingame;
            public static Song title;

            static public void LoadContent(ContentManager content)
            {
                // The slot order matches Sound.PlayMusic, which plays ingame[0] for InGame,
                // ingame[1] for InGame2 and ingame[2] for InGame3.
                ingame = new Song[3];
                ingame[0] = content.Load<Song>("sfx/Music-InGame");
                ingame[1] = content.Load<Song>("sfx/Music-InGame2");
                ingame[2] = content.Load<Song>("sfx/Music-InGame3");
                title = content.Load<Song>("sfx/Music-Title");
            }
        }
    }
}
