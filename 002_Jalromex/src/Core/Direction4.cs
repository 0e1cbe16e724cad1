/*
 * Static helpers that turn four-way directions into unit vectors, sizes and signs, flip and rotate
 * them, and read a direction back from a vector's sign. Screen coordinates are used, so Y grows
 * downward and up is (0, -1). Each CompassDir overload casts to Direction and reuses the Direction
 * version, which works because both enums share the numbers 0 to 3. Every switch-based helper
 * throws on NONE or any value outside 0 to 3. The rotate helpers work on the integer value instead
 * and wrap it.
 */
using System;
using Jalromex.Maths;
using System.Drawing;

namespace Jalromex.Core
{
    /// <summary>
    /// Notice the directions go clockwise from North. 
    /// To avoid using negative values convert directions to ints when rotating.
    /// Also ensure maths for rotating as they will always go clockwise from North.
    /// All rotating will always be relative to North=0
    /// </summary>
    public struct Direction4
    {
        /// <summary>
        /// The first four entries follow Direction order (up, right, down, left) in screen
        /// coordinates, so an index taken from a Direction picks its own step; entries 4 to 7 are
        /// the diagonals.
        /// </summary>
        public static float[] circularDirectionTableX = new float[] { 0, 1, 0, -1, 0.7f, 0.7f, -0.7f, -0.7f };
        public static float[] circularDirectionTableY = new float[] { -1, 0, 1, 0, -0.7f, 0.7f, 0.7f, -0.7f };
        /// <summary>
        /// These step through all eight neighbours in turn starting at (0, 1), so their index order
        /// differs from the circular tables and indexes should not be shared between the two pairs.
        /// </summary>
        public static int[] eightWayDirTableX = new int[] { 0, 1, 1, 1, 0, -1, -1, -1 };
        public static int[] eightWayDirTableY = new int[] { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>
        /// North, East, South and West have the same values as UP, RIGHT, DOWN and LEFT, so the
        /// cast maps North to (0, -1).
        /// </summary>
        public static Vector2f DirectionAsVector(CompassDir dir)
        {
            return DirectionAsVector((Direction)dir);
        }

        public static Vector2f DirectionAsVector(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN: return new Vector2f(0f, 1);
                case Direction.UP: return new Vector2f(0f, -1);
                case Direction.LEFT: return new Vector2f(-1, 0);
                case Direction.RIGHT: return new Vector2f(1, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <summary>
        /// Same mapping as DirectionAsVector but as integer System.Drawing.Size steps, handy for
        /// moving by whole grid cells.
        /// </summary>
        public static Size DirectionAsSize(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN: return new Size(0, 1);
                case Direction.UP: return new Size(0, -1);
                case Direction.LEFT: return new Size(-1, 0);
                case Direction.RIGHT: return new Size(1, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        public static CompassDir FlipDirection(CompassDir dir)
        {
            return (CompassDir)FlipDirection((Direction)dir);
        }

        public static Direction FlipDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN: return Direction.UP;
                case Direction.UP: return Direction.DOWN;
                case Direction.LEFT: return Direction.RIGHT;
                case Direction.RIGHT: return Direction.LEFT;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <summary>
        /// A zero X is not treated as its own case: (0, 5) gives RIGHT.
        /// </summary>
        public static Direction VectorIsLeftOrRight(Vector2f vec)
        {
            if (vec.X < 0)
            {
                return Direction.LEFT;
            }
            return Direction.RIGHT;
        }
        /// <summary>
        /// A zero Y counts as DOWN, so (3, 0) gives DOWN.
        /// </summary>
        public static Direction VectorIsUpOrDown(Vector2f vec)
        {
            if (vec.Y < 0)
            {
                return Direction.UP;
            }
            return Direction.DOWN;
        }
        /// <summary>
        /// Returns the same vectors as DirectionAsVector.
        /// </summary>
        public static Vector2f VectorFromDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN: return new Vector2f(0f, 1);
                case Direction.UP: return new Vector2f(0f, -1);
                case Direction.LEFT: return new Vector2f(-1, 0);
                case Direction.RIGHT: return new Vector2f(1, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }
        /// <summary>
        /// Only the X part of the direction: LEFT gives -1, RIGHT gives 1, UP and DOWN give 0.
        /// </summary>
        public static int DirectionAsHorizontalSign(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN: return 0;
                case Direction.UP: return 0;
                case Direction.LEFT: return -1;
                case Direction.RIGHT: return 1;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }
        /// <summary>
        /// Only the Y part, with up negative as in screen coordinates.
        /// </summary>
        public static int DirectionAsVerticalSign(Direction dir)
        {
            switch (dir)
            {
                case Direction.UP: return -1;
                case Direction.DOWN: return 1;
                case Direction.LEFT: return 0;
                case Direction.RIGHT: return 0;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }
         /// <summary>
         /// Works on the integer so it wraps instead of throwing; LEFT (3) becomes 4, which wraps
         /// to 0, UP. NONE (-1) becomes 0, so it yields UP rather than an error.
         /// </summary>
         static public Direction RotateDirectionClockwise(Direction dir)
         {
             int d=(int)dir;
             d++;
             if (d > 3)
                 d = 0;
             return ((Direction)d);
         }
         /// <summary>
         /// UP (0) becomes -1 and wraps to 3, LEFT; NONE (-1) becomes -2 and also wraps to LEFT.
         /// </summary>
         static public Direction RotateDirectionAntiClockwise(Direction dir)
         {
             int d = (int)dir;
             d--;
             if (d < 0) d = 3;
             return ((Direction)d);
         }
    }
}
