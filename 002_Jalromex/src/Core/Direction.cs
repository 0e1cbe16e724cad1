/*
 * Two four-way direction enums numbered alike, 0 to 3 clockwise from the top and -1 for none, so a
 * cast between them keeps its meaning.
 */
using Jalromex.Maths;

namespace Jalromex.Core
{
    public enum CompassDir
    {
        NONE = -1,
        North = 0,
        East = 1,
        South = 2,
        West = 3

    }

    public enum Direction
    {
        NONE=-1,
        UP=0,
        RIGHT=1,
        DOWN=2,
        LEFT=3,
    }
}
