/*
 * Shared enums: Direction and Difficulty use separate bit values so they combine as flags, with
 * All as Easy|Medium|Hard = 7. ObjectType lists object kinds in default order.
 */
using Microsoft.Xna.Framework;

namespace GrowingPains
{
    public enum Direction
    {
        None = 0,
        Up = 1,
        Right = 2,
        Down = 4,
        Left = 8
    };

    public enum Difficulty
    {
        None = 0,
        Easy = 1,
        Medium = 2,
        Hard = 4,
        All = 7
    };

    public enum ObjectType
    {
        GlowStick, Door, Checkpoint, Mine, Bomber, Launcher,
        SpikeSwing, Laser, Goal, Player, PlayerBlob, GlowBlob,
        Bomb, BgSnake, Star, Ping, Stripe, Hair
    };
}
