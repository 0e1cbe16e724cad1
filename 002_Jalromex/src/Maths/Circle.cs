/*
 * A circle value type with a centre and a radius, offering point containment and overlap tests
 * against float rectangles, integer rectangles and other circles. Every test compares squared
 * distances with a strict less-than, so shapes that only touch do not count. One rectangle
 * overload also reports a penetration value and a push-out vector. Because it is a struct, each
 * assignment or argument passes a copy.
 */
using System;
using System.Drawing;

namespace Jalromex.Maths
{
    ///<summary>Represents a extent (volume) in game space</summary>
    public struct Circle
    {
        ///<summary>Circle radius</summary>
        private float mRadius;
        ///<summary>Center of circle</summary>
        private Vector2f mPosition;

        ///<summary>Circle radius</summary>
        public float Radius
        {
            get { return mRadius; }
            set { mRadius = value; }
        }

        ///<summary>Center of circle</summary>
        public Vector2f Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public float X { get { return mPosition.X; } set { mPosition.X = value; } }
        public float Y { get { return mPosition.Y; } set { mPosition.Y = value; } }

        public Circle(Vector2f position, float radius)
        {
            mPosition = position;
            mRadius = radius;
        }

        public Circle(float x, float y, float radius)
        {
            mPosition = new Vector2f(x, y);
            mRadius = radius;
        }

        public Circle(Circle rhs)
        {
            mPosition = rhs.mPosition;
            mRadius = rhs.mRadius;
        }

        public bool Contains(Vector2f point)
        {
            // A point exactly on the edge is outside; for example, centre (0,0) and radius 2 give
            // 4 < 4 = false for the point (2,0).
            return (point - mPosition).LengthSquared < (mRadius * mRadius);
        }

        public bool Intersects(RectangleF rect)
        {
            // Clamping the centre into the rectangle gives the rectangle's nearest point; if the
            // centre is inside, that point is the centre itself, the distance is 0 and any
            // positive radius hits.
            float testX = X;
            float testY = Y;
            // Example: centre (0,0), radius 5 and a rectangle spanning x 3..10 and y -1..1 give a
            // nearest point of (3,0) and a distSq of 9 < 25, so the test hits.
            if (testX < rect.Left)
                testX = rect.Left;
            if (testX > rect.Right)
                testX = rect.Right;
            if (testY < rect.Top)
                testY = rect.Top;
            if (testY > rect.Bottom)
                testY = rect.Bottom;

            float distX = testX - X;
            float distY = testY - Y;
            float distSq = (distX * distX) + (distY * distY);
            float radSq = Radius * Radius;

            if (distSq < radSq)
            {
                return true;
            }
            return false;
        }

        public bool Intersects(Rectangle rect)
        {
            // The centre is truncated to ints for clamping, but the distance is still measured
            // from the float centre; for example, X = 2.7 inside the rectangle gives testX 2 and
            // distX = -0.7.
            int testX = (int)X;
            int testY = (int)Y;
            if (testX < rect.Left)
                testX = rect.Left;
            if (testX > rect.Right)
                testX = rect.Right;
            if (testY < rect.Top)
                testY = rect.Top;
            if (testY > rect.Bottom)
                testY = rect.Bottom;

            float distX = testX - X;
            float distY = testY - Y;
            float distSq = (distX * distX) + (distY * distY);
            float radSq = Radius * Radius;

            if (distSq < radSq)
            {
                return true;
            }
            return false;
        }

        public bool Intersects(RectangleF rect, ref Vector2f correction, out float penetration)
        {
            float testX = X;
            float testY = Y;
            if (testX < rect.Left)
                testX = rect.Left;
            if (testX > rect.Right)
                testX = rect.Right;
            if (testY < rect.Top)
                testY = rect.Top;
            if (testY > rect.Bottom)
                testY = rect.Bottom;

            float distX = testX - X;
            float distY = testY - Y;
            float distSq = (distX * distX) + (distY * distY);
            float radSq = Radius * Radius;

            if (distSq < radSq)
            {
                // The penetration is a difference of squares, not a distance: a radius of 5 and a
                // distance of 3 give 25 - 9 = 16.
                penetration = radSq - distSq;
                // The vector runs from the nearest rectangle point toward the centre and is scaled
                // to Radius - length, so a distance of 3 with a radius of 5 gives a push of length
                // 2 away from the rectangle.
                Vector2f corr = new Vector2f(-distX, -distY);
                float length = (float)Math.Sqrt(distSq);
                if (length > 0.01f)
                {
                    corr.X /= length;
                    corr.Y /= length;
                    corr.X *= Radius - length;
                    corr.Y *= Radius - length;
                    correction = corr;
                }
                else
                {
                    // When the centre lies within 0.01 of the nearest point, for example inside
                    // the rectangle, there is no usable direction, so the push falls back to
                    // (Radius, 0).
                    corr.X = Radius;
                    corr.Y = 0;
                    correction = corr;
                }
                return true;
            }
            // On a miss, correction keeps whatever value the caller passed in.
            penetration = 0;
            return false;
        }

        public bool Intersects(Circle other)
        {
            // Two circles overlap when the distance between their centres is below the sum of
            // their radii.
            float radius = other.Radius + mRadius;
            return (other.Position - mPosition).LengthSquared < (radius * radius);
        }
    }
}
