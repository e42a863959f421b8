/*
 * Owns every game object in a level and drives its update, drawing and collision each frame. Load
 * builds the player, reads the level objects kept for the chosen difficulty, runs Setup on each
 * one and collects the solid ones. It must run before Update, Draw or Collide, which rely on the
 * player and the solid list. Each frame, Update skips objects whose size is far from the player's
 * and counts collected glow sticks. Draw brackets per-object Draw calls between static Reset and
 * DrawAll calls for each object type. Collide clamps a moving box against solid objects and then
 * the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    class Objects
    {
        List<GameObject> objects;
        List<GameObject> solid;
        Player player;
        /// <summary>
        /// Written only at the end of Update, so it holds the total from the last completed frame.
        /// </summary>
        int stickscollected;

        public Player Player
        {
            get { return player; }
        }

        public Objects()
        {
            objects = new List<GameObject>();
        }

        public void Reset(Map map)
        {
            for (int a=0; a<objects.Count; a++)
            {
                objects[a].ReInit(map);
            }
        }

        public void Add(GameObject obj)
        {
            objects.Add(obj);
        }

        public void Remove(GameObject obj)
        {
            objects.Remove(obj);
        }

        public void Update(Map map)
        {
            // A disabled glow stick is counted as collected; disabled objects of any type are not
            // updated.
            int sticks = 0;

            GlowBlob.UpdateAll(map, this);
            Ping.UpdateAll();

            // ResetSound runs before the object loop and AdjustSound after it, so the laser sound
            // is settled once from all object updates in this frame.
            Laser.ResetSound();

            Rect viewrect = WorldView(map);

            for (int a = 0; a < objects.Count; a++)
            {
                if (objects[a].Disabled)
                {
                    if (objects[a].ObjectType == ObjectType.GlowStick)
                    {
                        sticks++;
                    }
                }
                else
                {
                    if (ObjectInScale(map, objects[a]))
                    {
                        objects[a].Update(map, this);
                    }
                }
            }

            Laser.AdjustSound();

            stickscollected = sticks;
        }

        public int GlowSticksCollected
        {
            get { return stickscollected; }
        }

        public int CheckpointsReached
        {
            get 
            {
                // Counted fresh on each read by walking the whole list, so the result follows
                // checkpoint activation at once.
                int count = 0;
                for (int a = 0; a < objects.Count; a++)
                {
                    if (objects[a].ObjectType == ObjectType.Checkpoint)
                    {
                        Checkpoint chkpt = (Checkpoint)objects[a];
                        if (chkpt.Activated) count++;
                    }
                }
                return count;
            }
        }

        public void PreRender()
        {
            player.PreRender();
        }

        public void DrawBg(Map map)
        {
            Global.graphics.GraphicsDevice.BlendState = BlendState.Additive;
            Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            Effect effect = ContentStore.Effects.basic;
            // Stars and pings are drawn with the map view applied, in world space. The projection
            // is then reset so stripes are drawn in screen space. All three are drawn with
            // additive blending.
            effect.Parameters["Projection"].SetValue(map.GetView() * Global.projection);

            Star.DrawAll(map);
            Ping.DrawAll(map);
            effect.Parameters["Projection"].SetValue(Global.projection);

            Stripe.DrawAll(map);
        }

        public void Draw(Map map)
        {
            Effect effect = ContentStore.Effects.basic;
            effect.Parameters["Projection"].SetValue(map.GetView() * Global.projection);

            Rect viewrect = WorldView(map);

            // Every type is reset before the object loop and flushed by DrawAll after it, so each
            // object's Draw call falls between the two. Blend and rasterizer state are set just
            // before the flush.
            Checkpoint.Reset();
            GlowBlob.Reset();
            GlowStick.Reset();
            Door.Reset();
            PlayerBlob.Reset();
            SpikeSwing.Reset();
            Mine.Reset();
            Bomber.Reset();
            Cannon.Reset();
            Spark.Reset();
            Laser.Reset();

            Star.Reset();
            Stripe.Reset();

            for (int a = 0; a < objects.Count; a++)
            {
                if (!objects[a].Disabled && ObjectInScale(map, objects[a]))
                {
                    objects[a].Draw(map);
                }
            }

            Global.graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            Checkpoint.DrawAll(map);
            GlowBlob.DrawAll(map);
            GlowStick.DrawAll(map);
            Door.DrawAll(map);
            PlayerBlob.DrawAll(map);
            SpikeSwing.DrawAll(map);
            Mine.DrawAll(map);
            Bomber.DrawAll(map);
            Cannon.DrawAll(map);
            Spark.DrawAll(map);
            Laser.DrawAll(map);
            // The player is drawn last, after every other type, so it appears on top.
            player.DrawNow(map);
        }

        /// <summary>
        /// Culls by relative size, using the object's X scale divided by the player's reference
        /// scale. The ratio must lie between 0.05 and 20. For example, an object of scale 2 next to
        /// a player at 50 gives 0.04 and is skipped. The player, goal, stars and stripes are always
        /// kept.
        /// </summary>
        bool ObjectInScale(Map map, GameObject obj)
        {
            if (obj.ObjectType == ObjectType.Player ||
                obj.ObjectType == ObjectType.Goal ||
                obj.ObjectType == ObjectType.Star ||
                obj.ObjectType == ObjectType.Stripe)
            {
                return true;
            }

            float scale = obj.Scale.X / player.ScaleForRelativeStuff;
            if (scale < 0.05f) return false;
            if (scale > 20f) return false;

            return true;
        }

        bool ObjectInView(Map map, GameObject obj, Rect view)
        {
            if (obj.DrawRect != null)
            {
                if (obj.DrawRect.Value.r < view.l || obj.DrawRect.Value.l > view.r || obj.DrawRect.Value.b < view.t || obj.DrawRect.Value.t > view.b)
                {
                    return false;
                }
            }
            return true;
        }

        Rect WorldView(Map map)
        {
            Vector2 tl = map.ScreenToWorld(Vector2.Zero);
            Vector2 br = map.ScreenToWorld(Global.ScreenSize());
            return new Rect(tl, br);
        }

        /// <summary>
        /// newpos starts at the box's leading edge in the direction of travel. Every hit that
        /// limits the move further replaces it: for Up and Left the largest hit coordinate wins,
        /// and for Down and Right the smallest. For example, moving Down with pos.Y 10 and size.Y 4
        /// starts at 14; hits at 13 and then 12 leave 12. Returns false with the leading edge when
        /// nothing limits the move.
        /// </summary>
        public bool Collide(Map map, bool enemy, Vector2 pos, Vector2 size, Direction dirn, out float newpos)
        {
            bool didhit = false;
            float newhit;

            if (dirn == Direction.Up)
            {
                newpos = pos.Y;
            }
            else
            if (dirn == Direction.Down)
            {
                newpos = pos.Y + size.Y;
            }
            else
            if (dirn == Direction.Left)
            {
                newpos = pos.X;
            }
            else
            {
                newpos = pos.X + size.X;
            }

            // The loop runs one step past the end of the list, and that extra step tests the map
            // itself.
            for (int a = 0; a <= solid.Count; a++)
            {
                bool collide = false;
                if (a < solid.Count)
                {
                    // Enemies test EnemySolid and everyone else tests Solid; disabled objects
                    // never block.
                    if ((!enemy && !solid[a].Solid) ||
                        (enemy && !solid[a].EnemySolid) ||
                        solid[a].Disabled) continue;
                    collide = solid[a].Collide(pos, size, dirn, out newhit);
                }
                else
                {
                    collide = map.Collide(pos, size, dirn, out newhit);
                }

                if (collide)
                {
                    if ((dirn == Direction.Up && newpos < newhit) ||
                        (dirn == Direction.Down && newpos > newhit) ||
                        (dirn == Direction.Left && newpos < newhit) ||
                        (dirn == Direction.Right && newpos > newhit))
                    {
                        newpos = newhit;
                        didhit = true;
                    }
                }
            }
            return didhit;
        }

        /// <summary>
        /// Glow sticks are counted whether or not they have been collected.
        /// </summary>
        public int GlowSticksSmallerThan(float scale)
        {
            int count = 0;
            for (int a=0; a<objects.Count; a++)
            {
                if (objects[a].ObjectType == ObjectType.GlowStick && objects[a].Scale.X < scale)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// With next set, picks the checkpoint with the smallest scale above the given scale.
        /// Otherwise it picks the largest scale below 90% of it. For example, at scale 10 with
        /// checkpoints at 5, 9.5, 12 and 20, next gives 12 and previous gives 5, because 9.5 is
        /// above the cutoff of 9. Returns null when none qualifies.
        /// </summary>
        public Checkpoint FindNextCheckpoint(float scale, bool next)
        {
            Checkpoint bestchkpt = null;
            for (int a = 0; a < objects.Count; a++)
            {
                if (objects[a].ObjectType == ObjectType.Checkpoint)
                {
                    if (next && objects[a].Scale.X > scale)
                    {
                        if (bestchkpt == null || objects[a].Scale.X < bestchkpt.Scale.X)
                        {
                            bestchkpt = objects[a] as Checkpoint;
                        }
                    }
                    if (!next && objects[a].Scale.X < scale * 0.9f)
                    {
                        if (bestchkpt == null || objects[a].Scale.X > bestchkpt.Scale.X)
                        {
                            bestchkpt = objects[a] as Checkpoint;
                        }
                    }
                }
            }
            return bestchkpt;
        }

        public void Load(BinaryReader reader, Map map, Difficulty difficulty)
        {
            // The player is created first and added ahead of the level objects, and object
            // constructors below receive it.
            player = new Player(map);
            Sound.player = player;
            objects.Add(player);

            solid = new List<GameObject>();

            int chkpt_count = 0;

            int object_count = reader.ReadInt32();
            for (int a = 0; a < object_count;a++)
            {
                ObjectType objecttype = (ObjectType)reader.ReadInt32();
                GameObject obj = null;
                switch (objecttype)
                {
                    case ObjectType.GlowStick: obj = new GlowStick(reader, player); break;
                    case ObjectType.Door: obj = new Door(reader, player); break;

                    case ObjectType.Checkpoint:
                        obj = new Checkpoint(reader, player);
                        break;

                    case ObjectType.Mine: obj = new Mine(reader, map, this, player); break;
                    case ObjectType.Bomber: obj = new Bomber(reader, map, player); break;
                    case ObjectType.Launcher: obj = new Launcher(reader, map, player); break;
                    case ObjectType.SpikeSwing: obj = new SpikeSwing(reader, map, player); break;
                    case ObjectType.Laser: obj = new Laser(reader, map, this, player); break;

                    case ObjectType.Goal: obj = new Goal(reader, player); break;
                }
                // LevelAppear and difficulty are used as bit flags; objects whose flags share no
                // bit with the difficulty are dropped, and so are not counted as checkpoints.
                if ((obj.LevelAppear & difficulty) != 0)
                {
                    objects.Add(obj);
                    if (objecttype == ObjectType.Checkpoint)
                        chkpt_count++;
                }
            }

            // Setup runs only after every object is in the list, so an object can look up others
            // during Setup. The solid list is then built from the flags as they stand after Setup.
            for (int a = 0; a < objects.Count;a++)
            {
                objects[a].Setup(map, this);
                if (objects[a].Solid || objects[a].EnemySolid)
                {
                    solid.Add(objects[a]);
                }
            }

            // The total counts the checkpoints kept for this difficulty.
            Counters.SetTotal(chkpt_count);
            GlowBlob.StaticReInit();
        }

        public void CreateRandomStuff(Map map)
        {
            BgSnake.Init(map);
            // Adds 64 stars and 16 stripes to the shared list. These types always pass the scale
            // check in Update and Draw.
            for (int a = 0; a < 64; a++)
            {
                objects.Add(new Star(map));
            }
            for (int a = 0; a < 16; a++)
            {
                objects.Add(new Stripe());
            }
        }
    }
}
