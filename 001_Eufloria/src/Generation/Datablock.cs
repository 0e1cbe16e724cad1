/*
 * Four floats giving a position, an angle and a distance.
 */
using Jalromex.Maths;

namespace Eufloria.Generation
{
    public struct Datablock
    {
        public float X;
        public float Y;
        public float Angle;
        public float Distance;
    }
}
