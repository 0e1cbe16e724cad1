using System;

namespace Jalromex.Maths
{
    /// <summary>
    /// A struct that represents a 2D line segment with a floating point start and end point.
    /// </summary>
    public struct Segment2f
    {
        /// <summary>
        /// Value type, so each copy has its own start and end, and setting Start or End changes
        /// only that copy.
        /// </summary>
        private Vector2f mStart;
        private Vector2f mEnd;

        public Vector2f Start
        {
            get { return mStart; }
            set { mStart = value; }
        }

        public Vector2f End
        {
            get { return mEnd; }
            set { mEnd = value; }
        }

        /// <summary>
        /// Creates a line segment between start and end points.
        /// </summary>
        /// <param name="start">Start Vector2f (floating point vector in 2D space).</param>
        /// <param name="end">End Vector2f.</param>
        public Segment2f(Vector2f start, Vector2f end)
        {
            mStart = start;
            mEnd = end;
        }

        /// <summary>
        /// Copy constructor for a line segment.
        /// </summary>
        /// <param name="rhs">line segment to copy.</param>
        public Segment2f(Segment2f rhs)
        {
            mStart = rhs.mStart;
            mEnd = rhs.mEnd;
        }

        /// <summary>
        /// Gets the length of the line segment, i.e. the distance between the start and the end points.
        /// </summary>
        public float Length
        {
            get
            {
                return (float)Math.Sqrt(LengthSquared);
            }
        }

        /// <summary>
        /// Gets the squared length of the line segment, i.e. the squared distance between the start and the end points.
        /// Uses less processing power than the Length property since it doesn't require a square root operation.
        /// </summary>
        public float LengthSquared
        {
            get
            {
                float deltaX = mEnd.X - mStart.X;
                float deltaY = mEnd.Y - mStart.Y;
                return (deltaX * deltaX) + (deltaY * deltaY);
            }
        }

        /// <summary>
        /// Gets/sets the difference between the start and end points, that is, the displacement of the end point from the start point.
        /// </summary>
        public Vector2f Delta
        {
            get { return mEnd - mStart; }
            // Moves only the end point. The start stays fixed, so the segment's length and
            // direction change.
            set { mEnd = mStart + value; }
        }

        /// <summary>
        /// Gets/sets the normalised direction from between the start and end points.
        /// </summary>
        public Vector2f Direction
        {
            get { return (mEnd - mStart).NormalizedVersion(); }
            // Keeps the start and the current length and turns the end toward the new direction. A
            // zero-length segment stays zero-length.
            set { mEnd = mStart + (value.NormalizedVersion() * Length); }
        }

        /// <summary>
        /// Determines whether this line segment intersects another line segment.
        /// </summary>
        /// <param name="segment">Second line segment.</param>
        /// <returns>true if they intersect, or false otherwise.</returns>
        public bool Intersects(Segment2f segment)
        {

            float coeffA;
            float coeffB;

            // This is the 2D cross product of the two direction vectors. It is near zero when the
            // segments are parallel or either one has zero length, and those cases, including
            // collinear overlap, count as no intersection.
            float denominator = (End.X - Start.X) * (segment.End.Y - segment.Start.Y) - ((End.Y - Start.Y) * (segment.End.X - segment.Start.X));

            // Handle the parallel lines special case
            if (Math.Abs(denominator) < 0.0001f) return false;

            // Find the coefficients of the point of intersection
            coeffA =
                (
                  (Start.Y - segment.Start.Y) * (segment.End.X - segment.Start.X)
                  - (Start.X - segment.Start.X) * (segment.End.Y - segment.Start.Y)
                ) / denominator;

            // coeffA is the fraction along this segment and coeffB the fraction along the other
            // one. For example, (0,0)-(2,0) against (1,-1)-(1,1) gives denominator 4 and both
            // coefficients 0.5, so they cross at (1,0).
            coeffB =
                (
                  (Start.Y - segment.Start.Y) * (End.X - Start.X)
                  - (Start.X - segment.Start.X) * (End.Y - Start.Y)
                ) / denominator;

            // If co-eff a and b are between 0..1, then an intersection has been found
            if (coeffA >= 0.0f && coeffA <= 1.0f &&
              coeffB >= 0.0f && coeffB <= 1.0f)
            {
                // The bounds are inclusive, so segments that only touch at an endpoint count as
                // intersecting.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this line segment intersects another line segment. Sets the intersectionPoint argument to the point of intersection if they do.
        /// </summary>
        /// <param name="segment">Second line segment.</param>
        /// <returns>true if they intersect, or false otherwise.</returns>
        public bool Intersects(Segment2f segment, ref Vector2f intersectionPoint)
        {
            float coeffA;
            float coeffB;
            float denominator = (End.X - Start.X) * (segment.End.Y - segment.Start.Y) - ((End.Y - Start.Y) * (segment.End.X - segment.Start.X));

            // Handle the parallel lines special case
            if (Math.Abs(denominator) < 0.0001f) return false;

            // Find the coefficients of the point of intersection
            coeffA = ((Start.Y - segment.Start.Y) * (segment.End.X - segment.Start.X) - (Start.X - segment.Start.X) * (segment.End.Y - segment.Start.Y)) / denominator;

            coeffB = ((Start.Y - segment.Start.Y) * (End.X - Start.X) - (Start.X - segment.Start.X) * (End.Y - Start.Y)) / denominator;

            // If co-eff a and b are between 0..1, then an intersection has been found
            if (coeffA >= 0.0f && coeffA <= 1.0f &&
              coeffB >= 0.0f && coeffB <= 1.0f)
            {
                // intersectionPoint is only written here. On a false result it keeps whatever the
                // caller passed in.
                intersectionPoint.X = Start.X + (coeffA * (End.X - Start.X));
                intersectionPoint.Y = Start.Y + (coeffA * (End.Y - Start.Y));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this line segment intersects a rectangle (specified from the System.Drawing namespace).
        /// </summary>
        /// <param name="rect">Rectangle.</param>
        /// <returns>true if the line intersects with the rectangle, or false otherwise.</returns>
        public bool Intersects(System.Drawing.Rectangle rect)
        {
            // The casts truncate toward zero, and Rectangle.Contains excludes the right and bottom
            // edges. A segment wholly inside is caught here, and any other hit must cross an edge
            // below.
            if (rect.Contains((int)Start.X, (int)Start.Y) ||
                rect.Contains((int)End.X, (int)End.Y))
                return true;


            // A segment lying along an edge is parallel to it and so is never detected by that
            // edge's test.
            Segment2f rhsSegment;
            rhsSegment = new Segment2f(new Vector2f(rect.Left, rect.Top), new Vector2f(rect.Right, rect.Top));
            if (Intersects(rhsSegment))
                return true;

            rhsSegment = new Segment2f(new Vector2f(rect.Left, rect.Bottom), new Vector2f(rect.Right, rect.Bottom));
            if (Intersects(rhsSegment))
                return true;

            rhsSegment = new Segment2f(new Vector2f(rect.Left, rect.Top), new Vector2f(rect.Left, rect.Bottom));
            if (Intersects(rhsSegment))
                return true;

            rhsSegment = new Segment2f(new Vector2f(rect.Right, rect.Top), new Vector2f(rect.Right, rect.Bottom));
            if (Intersects(rhsSegment))
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether this line segment intersects with a circle.
        /// </summary>
        /// <param name="c">A Circle.</param>
        /// <returns>true if the line intersects with the circle, or false otherwise.</returns>
        public bool Intersects(Circle c)
        {
            Vector2f CollisionPoint = new Vector2f(0, 0);
            return Intersects(c, ref CollisionPoint);
        }

        /// <summary>
        /// Determines whether this line segment intersects with a circle.
        /// </summary>
        /// <param name="c">Circle.</param>
        /// <param name="CollisionPoint">Set to the collision point between the line and circle. Undefined if false is returned.</param>
        /// <returns>true if the line intersects with the circle, or false otherwise.</returns>
        public bool Intersects(Circle c, ref Vector2f CollisionPoint)
        {
            //Vector AB = B - A
            //Vector AP = P - A
            Vector2f AP = c.Position - Start;
            Vector2f AB = End - Start;

            float lengthAB = AB.DotProduct(AB);

            float dot_ab_ap = AP.DotProduct(AB);

            // lengthAB is the squared length, so t is the centre's projection as a fraction of the
            // segment. A segment whose ends coincide is taken as its start point.
            float t = lengthAB > 0.0f ? dot_ab_ap / lengthAB : 0.0f;

            //If the circle centre projects outside the line segment
            if (t < 0) t = 0;
            else if (t > 1) t = 1;

            //Notice CollisionPoint is a reference variable
            CollisionPoint = Start + (AB * t);

            //Use Pythagoras to see if we are intersecting (NO sqrt... quick!)
            Vector2f CollisionToPos = CollisionPoint - c.Position;

            float distFromPointToCentre = CollisionToPos.DotProduct(CollisionToPos);

            float radius_squared = c.Radius * c.Radius;

            // Squared distances are compared, and a point exactly on the circle counts as a hit.
            if (distFromPointToCentre > radius_squared) return false; //no collision
            else return true; //yeah collision
        }

        /// <summary>
        /// Calculates the distance between a point in space and the closest point on this line segment.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <returns>Distance.</returns>
        public float DistanceTo(Vector2f point)
        {
            // Determine the vector of the line segment
            Vector2f lineVector = End - Start;

            // Determine the vector of the point to the start of the line segment
            Vector2f pointVector = point - Start;

            // Project point vector onto line vector
            float projection = pointVector.DotProduct(lineVector);

            // If projection < 0 then the closest point is the start of the line segment
            if (projection < 0)
                return pointVector.Length;

            // If projection > line vector magnitude squared, then the closest point on the line is the end point
            float lineMagnitudeSquared = lineVector.DotProduct(lineVector);
            if (lineMagnitudeSquared <= projection)
            {
                pointVector = point - End;
                return pointVector.Length;
            }

            // Calculate distance from the point to its projection on the line segment
            float normalisedProjection = projection / lineMagnitudeSquared;
            // For example, segment (0,0)-(4,0) and point (1,3) give projection 4 and squared
            // length 16. The ratio is 0.25, so the closest point is (1,0) and the distance is 3.
            pointVector = point - (Start + (normalisedProjection * lineVector));
            return pointVector.Length;

        }

        /// <summary>
        /// Gets the closest point to the passed search position on this line segment.
        /// </summary>
        public Vector2f ClosestPointTo(Vector2f searchPos)
        {
            //the projection of searchPos onto mSegment, the normalised distance between mStart and mEnd
            float t = (searchPos - Start).DotProduct(End - Start);
            float lengthSquared = LengthSquared;
            // For a zero-length segment the dot product is already 0, so t stays 0 and Start is
            // returned.
            if (lengthSquared > 0.0f)
                t /= lengthSquared;

            // clamp t to 0..1
            t = Math.Max(Math.Min(1.0f, t), 0.0f);

            // return the position at the distance t along the segment (lerp)

            return Vector2f.Lerp(Start, End, t);

        }

        /// <summary>
        /// Gets the projection of the passed search position onto this line segment, i.e. how far along the line this position would appear if perpendicular bisectors were drawn from the search position to the left and right.
        /// </summary>
        public float ProportionAlongSegment(Vector2f searchPos)
        {
            //the projection of searchPos onto mSegment
            return (searchPos - Start).DotProduct(End - Start);
        }

    }
}
