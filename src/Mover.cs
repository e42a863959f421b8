/*
 * Moving hazards read a movement type and its parameters from level data, then advance one tick at
 * a time through Movement. Horizontal and Vertical sway around the start point and turn gradually
 * past their ends, Bouncer and Gravity move with collision and a constant downward pull, and
 * PingPong reflects off walls with no gravity. Movers made in code start with no movement until
 * Fire switches them to Gravity, which halts at the first hit.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace GrowingPains
{
    class Mover : GameObject
    {
        enum MoveType
        {
            None,
            Horizontal,
            Vertical,
            Bouncer,
            PingPong,
            Gravity
        }
        MoveType movetype;
        Vector2 startpos;
        Vector2 movepos;
        float speed;
        float endleft, endright;
        float turnaccel;
        public Mover(ObjectType type, BinaryReader reader, Map map, Objects objects)
            : base(type, reader)
        {
            // The stream must hold these fields in this order after the base object's fields:
            // type, angle, k, speed, offset.
            movetype = (MoveType)reader.ReadInt32();
            var angle = reader.ReadSingle();
            var k = reader.ReadSingle();
            startpos = pos;
            speed = reader.ReadSingle();
            var offset = reader.ReadInt32();
            flags |= GameObject.Flags.Enemy;
            if (movetype == MoveType.Horizontal)
            {
                // For sway types the angle field holds the half-range in multiples of the object's
                // size: width 2 and angle 3 give limits of -6 and 6 around the start.
                endleft = -scale.X * angle;
                endright = scale.X * angle;
                vector.X = speed;
            }
            if (movetype == MoveType.Vertical)
            {
                endleft = -scale.Y * angle;
                endright = scale.Y * angle;
                vector.Y = speed;
            }
            if (movetype == MoveType.Bouncer)
            {
                vector.X = speed;
            }
            if (movetype == MoveType.PingPong)
            {
                // For PingPong the angle field is in degrees.
                var radangle = MathHelper.ToRadians(angle);
                vector = Global.AngleDistToVector(radangle, speed);
            }
            turnaccel = Global.CalcAccel(speed, 0, k);
            // Running offset ticks ahead lets movers that share a path start at different points
            // along it.
            for (int n = 0; n < offset; n++)
            {
                Movement(map, objects);
            }
        }
        public Mover(ObjectType type)
            : base(type)
        {
        }
        protected void Fire(Vector2 pos, Vector2 vector)
        {
            // pos is given as a centre and stored as a top-left corner.
            this.pos = pos - scale / 2;
            this.vector = vector;
            movetype = MoveType.Gravity;
            Disabled = false;
        }
        public override void Update(Map map, Objects objects)
        {
            Movement(map, objects);
            base.Update(map, objects);
        }
        protected void Movement(Map map, Objects objects)
        {
            if (movetype == MoveType.Horizontal)
            {
                // movepos is the offset from startpos; vector is measured in object sizes per
                // tick, so it is multiplied by scale. Past either limit, vector changes by
                // turnaccel each tick so the turn is gradual; inside the range it snaps back to
                // the full speed in its current direction, and a zero component stays zero.
                movepos += scale * vector;
                if (movepos.X >= endright)
                {
                    vector.X += turnaccel;
                }
                else if (movepos.X <= endleft)
                {
                    vector.X -= turnaccel;
                }
                else if (vector.X < 0)
                {
                    vector.X = -Math.Abs(speed);
                }
                else if (vector.X > 0)
                {
                    vector.X = Math.Abs(speed);
                }
                pos = startpos + movepos;
            }
            if (movetype == MoveType.Vertical)
            {
                movepos += scale * vector;
                // Vertical reuses endleft and endright as its lower and upper Y limits.
                if (movepos.Y >= endright)
                {
                    vector.Y += turnaccel;
                }
                else if (movepos.Y <= endleft)
                {
                    vector.Y -= turnaccel;
                }
                else if (vector.Y < 0)
                {
                    vector.Y = -Math.Abs(speed);
                }
                else if (vector.Y > 0)
                {
                    vector.Y = Math.Abs(speed);
                }
                pos = startpos + movepos;
            }
            if (movetype == MoveType.Bouncer || movetype == MoveType.Gravity)
            {
                // Saved so a colliding bounce can be undone and retried in the new direction.
                var oldpos = pos;
                var hit = Move(map, objects);
                if (hit != Direction.None)
                    Sound.PlaySound("Spike", map, Centre, Scale.X);
                if (movetype == MoveType.Gravity)
                {
                    // A fired object stops for good on its first hit, because Movement does
                    // nothing with MoveType.None.
                    if (hit != Direction.None)
                    {
                        movetype = MoveType.None;
                    }
                }
                else
                {
                    if (hit != Direction.None)
                    {
                        if ((hit & Direction.Left) != 0 || (hit & Direction.Right) != 0)
                        {
                            vector.X = -vector.X;
                        }
                        if ((hit & Direction.Up) != 0 || (hit & Direction.Down) != 0) //can't be both at once unless you hit a corner
                        {
                            vector.Y = -vector.Y;
                            // Adds the gravity step that the early return below skips.
                            vector.Y += 0.004f;
                        }
                        //undo effects of previous move
                        pos = oldpos;
                        //do a move in the new direction
                        Movement(map, objects);
                        // Returning skips the gravity step at the end, since the retried move has
                        // already added it.
                        return;                            
                    }
                }
                // Constant gravity of 0.004 sizes per tick, added every tick.
                vector.Y += 0.004f;
            }
            if (movetype == MoveType.PingPong)
            {
                // PingPong keeps wherever Move stopped rather than undoing it, and only reflects
                // the blocked axis.
                Direction hit = Move(map, objects);
                if (hit != Direction.None)
                {
                    Sound.PlaySound("Spike", map, Centre, Scale.X);
                    if ((hit & Direction.Left) != 0 || (hit & Direction.Right) != 0)
                    {
                        vector.X = -vector.X;
                    }
                    if ((hit & Direction.Up) != 0 || (hit & Direction.Down) != 0)
                    {
                        vector.Y = -vector.Y;
                    }
                }
            }
        }
    }
}
