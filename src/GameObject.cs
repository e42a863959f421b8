/*
 * Base type for level objects: an axis-aligned box with pos as its top-left corner and scale as
 * its size, plus a velocity and flag bits, and the shared swept movement that derived objects use.
 * Move scales the velocity by the object's size and, one axis at a time, passes Objects.Collide
 * the strip the box would sweep through. It then sets the position from the coordinate that comes
 * back and spawns a Ping when a blocked move was fast enough. The virtual Collide tests such a
 * strip against this object's own box. Objects read from a level stream consume one Int32
 * difficulty and then four floats, in that order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class GameObject
    {
        // how much of speed is needed for it to start affecting ping strength
        const float PING_SPEED = 0.07f;

        ObjectType type;
        Difficulty levelappear;
        /// <summary>
        /// The Flags values are separate powers of two, so any mix of Solid, EnemySolid, Disabled
        /// and Enemy can be held at once.
        /// </summary>
        protected Flags flags;
        protected Vector2 pos, vector, scale;

        public ObjectType ObjectType
        {
            get { return type; }
        }

        public Difficulty LevelAppear
        {
            get { return levelappear;  }
        }

        public bool Solid
        {
            get { return (flags & Flags.Solid) != 0; }
        }

        public bool EnemySolid
        {
            get { return (flags & Flags.EnemySolid) != 0; }
        }

        public bool Disabled
        {
            set
            {
                if (value)
                    flags |= Flags.Disabled;
                else
                    flags &= ~Flags.Disabled;
            }
            get
            {
                return (flags & Flags.Disabled) != 0;
            }
        }

        public Vector2 Centre
        {
            // This is the midpoint of the box. For example, pos (10,20) with scale (4,6) gives
            // (12,23).
            get { return pos + scale / 2; }
        }

        public Vector2 Scale
        {
            get { return scale; }
        }

        protected enum Flags
        {
            None = 0,
            Solid = 1,
            EnemySolid = 2,
            Disabled = 4,
            Enemy = 8,
        }

        public GameObject(ObjectType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The read order must match the stream layout exactly: difficulty as Int32, then X, Y,
        /// width and height as singles. The velocity and flags are not read and stay zero.
        /// </summary>
        public GameObject(ObjectType type, BinaryReader reader)
        {
            this.type = type;

            levelappear = (Difficulty)reader.ReadInt32();

            pos.X = reader.ReadSingle();
            pos.Y = reader.ReadSingle();
            scale.X = reader.ReadSingle();
            scale.Y = reader.ReadSingle();
        }

        public virtual void Setup(Map map, Objects objects)
        { }

        public virtual void ReInit(Map map)
        { }

        public bool Hit(GameObject obj)
        {
            // Both boxes are built from their top-left and bottom-right corners, and the overlap
            // test itself is left to Rect.
            Rect orect = new Rect(obj.pos, obj.pos + obj.scale);
            return Hit(orect);
        }

        public bool Hit(Rect objrect)
        {
            Rect rect = new Rect(pos, pos + scale);
            return rect.Overlaps(objrect);
        }

        public virtual void Update(Map map, Objects objects)
        {
        }

        protected virtual Direction Move(Map map, Objects objects)
        {
            Direction result = Direction.None;
            // The velocity is in units of the object's own size, so multiplying by scale gives the
            // world displacement. For example, a vector of (0.5,0) on a box 4 wide moves it 2
            // units right.
            Vector2 move = vector * scale;
            // The Enemy bit is passed to every collision query, so the query knows what kind of
            // object is moving.
            bool enemy = ((flags & Flags.Enemy) != 0);

            // move horizontal
            if (move.X > 0)
            {
                // search at x + w
                Vector2 lpos = new Vector2(pos.X + scale.X, pos.Y);
                // The probe is the strip just beyond the right edge, as wide as the move, so the
                // object's own box is not part of the test.
                Vector2 lsize = new Vector2(move.X, scale.Y);

                // test for collisions
                float newposx;
                // newposx is used as the new right edge whether or not a hit is reported.
                // Subtracting 1.000001 times the width leaves the box a hair short of that edge,
                // so the next sweep does not start out overlapping it.
                if (objects.Collide(map, enemy, lpos, lsize, Direction.Right, out newposx))
                {
                    result |= Direction.Right;
                }

                // error check
                pos.X = newposx - scale.X * 1.000001f;
            }
            else if (move.X < 0)
            {
                // search at x + move
                Vector2 lpos = new Vector2(pos.X + move.X, pos.Y);
                // The left probe spans from pos.X + move.X up to the current left edge. The
                // returned value becomes the new left edge directly, with no nudge.
                Vector2 lsize = new Vector2(-move.X, scale.Y);

                // test for collisions
                float newposx;
                if (objects.Collide(map, enemy, lpos, lsize, Direction.Left, out newposx))
                {
                    result |= Direction.Left;
                }

                // error check
                pos.X = newposx;
            }

            // move vertical
            if (move.Y > 0)
            {
                // search at y + h
                Vector2 lpos = new Vector2(pos.X, pos.Y + scale.Y);
                // The downward probe is the strip below the bottom edge, as tall as the move. The
                // result is pulled back by the height, with the same tiny margin as on the right.
                Vector2 lsize = new Vector2(scale.X, move.Y);

                // test for collisions
                float newposy;
                if (objects.Collide(map, enemy, lpos, lsize, Direction.Down, out newposy))
                {
                    result |= Direction.Down;
                }

                // error check
                pos.Y = newposy - scale.Y * 1.000001f;
            }
            else if (move.Y < 0)
            {
                // search at y + move
                Vector2 lpos = new Vector2(pos.X, pos.Y + move.Y);
                // The upward probe covers the strip above the top edge. The returned value becomes
                // pos.Y as is.
                Vector2 lsize = new Vector2(scale.X, -move.Y);

                // test for collisions
                float newposy;
                if (objects.Collide(map, enemy, lpos, lsize, Direction.Up, out newposy))
                {
                    result |= Direction.Up;
                }

                // error check
                pos.Y = newposy;
            }

            // add ping
            if ((result & Direction.Down) != 0 && vector.Y > PING_SPEED)
            {
                // The ping grows with the speed beyond PING_SPEED. A box 10 wide landing at
                // vector.Y = 0.17 gives 10 * (1 + 0.1) = 11, centred on its bottom edge. All four
                // cases take scale.X as the base size.
                float objsz = scale.X * (1 + (vector.Y - PING_SPEED)); 
                Ping.New(new Vector2(pos.X + scale.X / 2, pos.Y + scale.Y), objsz);
            }
            if ((result & Direction.Up) != 0 && vector.Y < -PING_SPEED)
            {
                // Here vector.Y is negative, so 1 - (vector.Y + PING_SPEED) grows with upward
                // speed. For example, -0.17 gives a factor of 1.1.
                float objsz = scale.X * (1 - (vector.Y + PING_SPEED));
                Ping.New(new Vector2(pos.X + scale.X / 2, pos.Y), objsz);
            }
            if ((result & Direction.Right) != 0 && vector.X > PING_SPEED)
            {
                float objsz = scale.X * (1 + (vector.X - PING_SPEED));
                Ping.New(new Vector2(pos.X + scale.X, pos.Y + scale.Y / 2), objsz);
            }
            if ((result & Direction.Left) != 0 && vector.X < -PING_SPEED)
            {
                float objsz = scale.X * (1 - (vector.X + PING_SPEED));
                Ping.New(new Vector2(pos.X, pos.Y + scale.Y / 2), objsz);
            }

            // done
            return result;
        }

        /// <summary>
        /// Tests a swept strip (pos, size) moving in dirn against this box. For Down, the strip
        /// must overlap it on X, its far edge must pass the top, and its near edge must be at or
        /// above the top; newpos is then the top edge. The other directions mirror this. When
        /// nothing is hit, newpos stays 0, so callers must check the return value.
        /// </summary>
        public virtual bool Collide(Vector2 pos, Vector2 size, Direction dirn, out float newpos)
        {
            bool hit = false;
            newpos = 0;

            // move down
            if (dirn == Direction.Down && VerLineUp(pos, size)
                && FltCmp.GT(pos.Y + size.Y, this.pos.Y) && FltCmp.LE(pos.Y, this.pos.Y))
            {
                newpos = this.pos.Y;
                hit = true;
            }

            // move up
            if (dirn == Direction.Up && VerLineUp(pos, size)
                && FltCmp.GE(pos.Y + size.Y, this.pos.Y + scale.Y) && FltCmp.LT(pos.Y, this.pos.Y + scale.Y))
            {
                newpos = this.pos.Y + scale.Y;
                hit = true;
            }

            // move right
            if (dirn == Direction.Right && HorLineUp(pos, size)
                && FltCmp.GT(pos.X + size.X, this.pos.X) && FltCmp.LE(pos.X, this.pos.X))
            {
                newpos = this.pos.X;
                hit = true;
            }

            // move left
            if (dirn == Direction.Left && HorLineUp(pos, size)
                && FltCmp.GE(pos.X + size.X, this.pos.X + scale.X) && FltCmp.LT(pos.X, this.pos.X + scale.X))
            {
                newpos = this.pos.X + scale.X;
                hit = true;
            }

            return hit;
        }

        public bool VerLineUp(Vector2 pos, Vector2 size)
        {
            // The overlap is strict, so a strip that only touches this box's side does not count.
            // Vertical moves use this test, and HorLineUp is the same check on Y for horizontal
            // moves.
            return pos.X + size.X > this.pos.X && pos.X < this.pos.X + scale.X;
        }

        public bool HorLineUp(Vector2 pos, Vector2 size)
        {
            return pos.Y + size.Y > this.pos.Y && pos.Y < this.pos.Y + scale.Y;
        }

        public virtual void Draw(Map map)
        {
        }

        public virtual Rect? DrawRect
        {
            // Spans one Scale on each side of Centre on both axes, which is twice the object's
            // size. Because the result is nullable, an override can return null.
            get { return new Rect(Centre.Y - Scale.Y, Centre.Y + Scale.Y, Centre.X - Scale.X, Centre.X + Scale.X); }
        }
    }
}
