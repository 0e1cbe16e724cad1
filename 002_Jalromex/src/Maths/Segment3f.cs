using System;

namespace Jalromex.Maths
{
    /// <summary>
    /// A struct that represents a 3D line segment with a floating point start and end point.
    /// </summary>
    public struct Segment3f
    {
        private Vector3f mStart;
        private Vector3f mEnd;

        public Vector3f Start
        {
            get { return mStart; }
            set { mStart = value; }
        }

        public Vector3f End
        {
            get { return mEnd; }
            set { mEnd = value; }
        }

        /// <summary>
        /// Creates a line segment between start and end points.
        /// </summary>
        /// <param name="start">Start Vector3f (floating point vector in 3D space).</param>
        /// <param name="end">End Vector3f.</param>
        public Segment3f(Vector3f start, Vector3f end)
        {
            mStart = start;
            mEnd = end;
        }
    }
}
