/*
 * Menus are world-space layouts that the map camera flies to: each keeps a centre in world
 * coordinates and a design scale, MoveTo aims the map at them, and the drawing helpers turn layout
 * offsets into screen positions through the map. One SpriteBatch and one BasicEffect are shared by
 * every menu and built the first time the class is used, so the graphics device must already exist
 * by then. Subclasses override Update to report what should happen next through UpdateInfo, and
 * override the two draw hooks to paint before or after the map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class Menu
    {
        protected static SpriteBatch batch;
        protected static BasicEffect effect;
        /// <summary>
        /// Runs once before any Menu member is first used, so Global.graphics must already be set
        /// up. Matrix is a struct, so the projection is copied here and later changes to
        /// Global.projection do not reach this effect.
        /// </summary>
        static Menu()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.VertexColorEnabled = true;
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.Projection = Global.projection;
        }
        /// <summary>
        /// Must be called before drawing vertex-coloured primitives with the shared effect, because
        /// the view follows the map camera and changes as it moves.
        /// </summary>
        protected static void ApplyEffect(Map map)
        {
            effect.View = map.GetView();
            effect.CurrentTechnique.Passes[0].Apply();
        }
        protected Vector2 centre; //in world coordinates
        protected float scale; //in screen pixels per world meter, at default screen size
        public Menu(Vector2 centre, float scale)
        {
            this.centre = centre;
            this.scale = scale;
        }
        /// <summary>
        /// With force the map jumps straight to this menu; otherwise only the Target properties are
        /// set and the current centre and scale are left for the map to move from. The stored scale
        /// is given at default screen size, so it is converted for the actual screen first.
        /// </summary>
        public void MoveTo(Map map, bool force)
        {
            if (force)
            {
                map.Centre = centre;
                map.Scale = Global.ScaleToScreen(scale);
            }
            else
            {
                map.TargetCentre = centre;
                map.TargetScale = Global.ScaleToScreen(scale);
            }
        }
        public enum Action
        {
            None,
            NewMenu,
            StartLevel,
            StartTutorial,
            Quit
        }
        /// <summary>
        /// Each constructor assigns every field, as a struct constructor must; fields that do not
        /// apply are set to -1, Difficulty.None or null.
        /// </summary>
        public struct UpdateInfo
        {
            public Action action;
            public Menu newmenu;
            public int playlevel;
            public Difficulty difficulty;
            public InputRecord recording;

            /// <summary>
            /// Switch to the new menu.
            /// </summary>
            public UpdateInfo(Menu newmenu)
            {
                action = Action.NewMenu;
                this.newmenu = newmenu;
                playlevel = -1;
                difficulty = Difficulty.None;
                recording = null;
            }
            /// <summary>
            /// Start the given level on the given difficulty, optionally using a recorded level.
            /// </summary>
            public UpdateInfo(int playlevel, Difficulty difficulty, InputRecord recording)
            {
                action = Action.StartLevel;
                newmenu = null;
                this.playlevel = playlevel;
                this.difficulty = difficulty;
                this.recording = recording;
            }
            /// <summary>
            /// Do some other action, e.g. exit the game or start the tutorial.
            /// </summary>
            public UpdateInfo(Action action)
            {
                this.action = action;
                newmenu = null;
                playlevel = -1;
                difficulty = Difficulty.None;
                recording = null;
            }
        }
        public virtual UpdateInfo Update()
        {
            return new UpdateInfo((Menu)null);
        }
        public virtual void DrawUnderMap(Map map)
        {
        }
        public virtual void DrawOverMap(Map map)
        {
        }
        /// <summary>
        /// pos comes in as an offset from centre in menu pixels at design scale and leaves as a
        /// screen position; the scale parameter hides the field, so this.scale is the menu's own
        /// value. Example: this.scale 40, map.Scale 80, pos (40,0) gives a point one meter right of
        /// centre, and a scale of 1 becomes 2.
        /// </summary>
        protected void MapToScreen(Map map, ref Vector2 pos, ref float scale)
        {
            scale *= map.Scale / this.scale;
            pos = map.WorldToScreen(centre + pos / this.scale);
        }
        protected void DrawText(Map map, SpriteFont font, Vector2 pos, float scale, string text, Color color, TextMan.DrawFlags flags)
        {
            MapToScreen(map, ref pos, ref scale);
            TextMan.DrawText(font, batch, text, pos, color, 0, scale, flags);
        }
        protected void DrawTex(Map map, Vector2 pos, float scale, float angle, Texture2D tex, Rectangle? srcrect, Color color, TextMan.DrawFlags flags)
        {
            MapToScreen(map, ref pos, ref scale);
            Vector2 o = Vector2.Zero;
            Vector2 dim;
            if (srcrect.HasValue)
                dim = new Vector2(srcrect.Value.Width, srcrect.Value.Height);
            else
                dim = new Vector2(tex.Width, tex.Height);
            // The origin is measured in source pixels. If both horizontal flags are set, HorRight
            // wins because it is tested later, and VerBottom likewise beats VerCentre.
            if ((flags & TextMan.DrawFlags.HorCentre) != 0)
                o.X = dim.X / 2;
            if ((flags & TextMan.DrawFlags.HorRight) != 0)
                o.X = dim.X;
            if ((flags & TextMan.DrawFlags.VerCentre) != 0)
                o.Y = dim.Y / 2;
            if ((flags & TextMan.DrawFlags.VerBottom) != 0)
                o.Y = dim.Y;
            // SpriteBatch.Draw needs Begin to have been called first, and this method does not
            // call it.
            batch.Draw(tex, pos, srcrect, color, angle, o, scale, SpriteEffects.None, 0);
        }
    }
}
