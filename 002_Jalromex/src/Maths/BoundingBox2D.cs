using System;
using Jalromex.Maths;

namespace Jalromex.Maths
{
    /// <summary>
    /// Represents a 2D bounding box (i.e. a rectangle) using floating point coordinates
    /// </summary>
    public class BoundingBox2D
    {

        private Vector2f mMin;
        private Vector2f mMax;

        /// <summary>
        /// Constructor for a 2D bounding box (rectangle). No bounds are set.
        /// </summary>
        public BoundingBox2D()
        {
            // Starts inverted (min above max) so the first ExpandToContainPoint collapses the box
            // onto that point, provided its coordinates lie within ±1,000,000. Width and Height
            // are negative until then.
            mMin = new Vector2f(10000000.0f, 1000000.0f);
            mMax = new Vector2f(-1000000.0f, -10000000.0f);
        }
        /// <summary>
        /// Constructor for a 2D bounding box (rectangle) with bounds that contain a circle.
        /// </summary>
        public BoundingBox2D(Circle circle)
        {
            // The box touches the circle at four points, so Contains(Circle) is false for the
            // circle it was built from.
            mMin = new Vector2f(circle.X - circle.Radius, circle.Y - circle.Radius);
            mMax = new Vector2f(circle.X + circle.Radius, circle.Y + circle.Radius);
        }

        /// <summary>
        /// Constructor for a 2D bounding box (rectangle) with specific values.
        /// </summary>
        public BoundingBox2D(float x, float y, float width, float height)
        {
            // A negative width or height gives an inverted box, where min is larger than max.
            mMin = new Vector2f(x, y);
            mMax = new Vector2f(x + width, y + height);
        }

        /// <summary>
        /// Constructor for a 2D bounding box (rectangle) defined by top left and bottom right corners.
        /// </summary>
        /// <param name="min">Top left corner.</param>
        /// <param name="max">Bottom right corner.</param>
        public BoundingBox2D(Vector2f min, Vector2f max)
        {
            mMin = min;
            mMax = max;
        }

        /// <summary>
        /// Constructor for a 2D bounding box (rectangle) defined by top left and bottom right corners.
        /// Converts integer parameters to floating point.
        /// </summary>
        /// <param name="min">Top left corner.</param>
        /// <param name="max">Bottom right corner.</param>
        public BoundingBox2D(Vector2i min, Vector2i max)
        {
            mMin = new Vector2f((float)min.X, (float)min.Y);
            mMax = new Vector2f((float)max.X, (float)max.Y);
        }

        /// <summary>
        /// Copy constructor for a 2D bounding box (rectangle).
        /// </summary>
        /// <param name="box">BoundingBox2D to copy.</param>
        public BoundingBox2D(BoundingBox2D box)
        {
            mMax = box.Maxs;
            mMin = box.Mins;
        }

        /// <summary>
        /// Gets/sets the top left corner.
        /// </summary>
        public Vector2f Mins
        {
            get { return mMin; }
            set { mMin = value; }
        }

        /// <summary>
        /// Gets/sets the bottom right corner.
        /// </summary>
        public Vector2f Maxs
        {
            get { return mMax; }
            set { mMax = value; }
        }

        /// <summary>
        /// Gets/sets the leftmost side (x portion of mMin vector).
        /// </summary>
        public float Left
        {
            get { return mMin.X; }
            set { mMin.X = value; }
        }

        /// <summary>
        /// Gets/sets the right side (x portion of mMax vector).
        /// </summary>
        public float Right
        {
            get { return mMax.X; }
            set { mMax.X = value; }
        }

        /// <summary>
        /// Gets/sets the bottom side (y portion of mMax vector).
        /// </summary>
        public float Bottom
        {
            get { return mMax.Y; }
            set { mMax.Y = value; }
        }

        /// <summary>
        /// Gets/sets the top side (y portion of mMin vector).
        /// </summary>
        public float Top
        {
            // Top is the smaller Y, so the corner and edge names assume Y grows downward, as in
            // screen coordinates.
            get { return mMin.Y; }
            set { mMin.Y = value; }
        }

        /// <summary>
        /// Gets the width of the bounding box in world coordinates.
        /// </summary>
        public float Width
        {
            get { return mMax.X - mMin.X; }
        }

        /// <summary>
        /// Sets the width of the bounding box in world coordinates.
        /// </summary>
        /// <param name="width">new width.</param>
        public void SetWidth(float width, bool centre)
        {
            // With centre set, both sides move about the midpoint: a 0..10 box set to width 4
            // becomes 3..7. Otherwise the left side stays put.
            if (centre)
            {
                Vector2f tempCentre = Center;
                float centreCorrection = width / 2;
                mMin.X = tempCentre.X - centreCorrection;
                mMax.X = tempCentre.X + centreCorrection;
            }
            else
            {
                mMax.X = mMin.X + width;
            }
        }

        /// <summary>
        /// Gets the height of the bounding box in world coordinates.
        /// </summary>
        public float Height
        {
            get { return mMax.Y - mMin.Y; }
        }

        /// <summary>
        /// Sets the height of the bounding box in world coordinates.
        /// </summary>
        /// <param name="height">new height.</param>
        public void SetHeight(float height, bool centre)
        {
            if (centre)
            {
                Vector2f tempCentre = Center;
                float centreCorrection = height / 2;
                mMin.Y = tempCentre.Y - centreCorrection;
                mMax.Y = tempCentre.Y + centreCorrection;
            }
            else
            {
                mMax.Y = mMin.Y + height;
            }
        }

        /// <summary>
        /// Gets/sets the top left corner vector.
        /// </summary>
        public Vector2f TopLeft
        {
            get { return new Vector2f(mMin.X, mMin.Y); }
            set { mMin.X = value.X; mMin.Y = value.Y; }
        }

        /// <summary>
        /// Gets/sets the top right corner vector.
        /// </summary>
        public Vector2f TopRight
        {
            get { return new Vector2f(mMax.X, mMin.Y); }
            set { mMax.X = value.X; mMin.Y = value.Y; }
        }

        /// <summary>
        /// Gets/sets the bottom right corner vector.
        /// </summary>
        public Vector2f BottomRight
        {
            get { return new Vector2f(mMax.X, mMax.Y); }
            set { mMax.X = value.X; mMax.Y = value.Y; }
        }

        /// <summary>
        /// Gets/sets the bottom left corner vector.
        /// </summary>
        public Vector2f BottomLeft
        {
            get { return new Vector2f(mMin.X, mMax.Y); }
            set { mMin.X = value.X; mMax.Y = value.Y; }
        }

        /// <summary>
        /// Gets the line segment representing the top edge of this bounding box.
        /// </summary>
        public Segment2f TopEdge
        {
            get { return new Segment2f(TopLeft, TopRight); }
        }

        /// <summary>
        /// Gets the line segment representing the bottom edge of this bounding box.
        /// </summary>
        public Segment2f BottomEdge
        {
            get { return new Segment2f(BottomLeft, BottomRight); }
        }

        /// <summary>
        /// Gets the line segment representing the left edge of this bounding box.
        /// </summary>
        public Segment2f LeftEdge
        {
            // The left and right edges run bottom to top. The segment tests ignore direction.
            get { return new Segment2f(BottomLeft, TopLeft); }
        }

        /// <summary>
        /// Gets the line segment representing the right edge of this bounding box.
        /// </summary>
        public Segment2f RightEdge
        {
            get { return new Segment2f(BottomRight, TopRight); }
        }

        /// <summary>
        /// Gets the specified vertex of the bounding box.
        /// </summary>
        /// <param name="index">Vertex index (0 top left, then top right, bottom right, bottom left).</param>
        /// <returns></returns>
        public Vector2f GetVertex(int index)
        {
            // Wraps the index into 0..3, so 4 maps to top left and -1 maps to bottom left.
            index &= 0x3;

            switch (index)
            {
                case 0:
                    return TopLeft;
                case 1:
                    return TopRight;
                case 2:
                    return BottomRight;
                case 3:
                    return BottomLeft;
            }

            return TopLeft;
        }

        /// <summary>
        /// Gets all vertices of the bounding box in the following order: top left, top right, bottom right, bottom left.
        /// </summary>
        /// <returns></returns>
        public Vector2f[] GetVertices()
        {
            Vector2f[] mVertices = new Vector2f[4];
            mVertices[0] = GetVertex(0);
            mVertices[1] = GetVertex(1);
            mVertices[2] = GetVertex(2);
            mVertices[3] = GetVertex(3);
            return mVertices;
        }

        /// <summary>
        /// Gets/sets the centre of this bounding box in world space.
        /// </summary>
        public Vector2f Centre
        {
            get { return Center; }
            set { Center = value; }
        }

        /// <summary>
        /// Gets/sets the centre of this bounding box in world space.
        /// </summary>
        public Vector2f Center
        {
            get { return Vector2f.Lerp(mMin, mMax, 0.5f); }
            set
            {
                // Just set the min and max depending on how much we're shifting the centre
                Vector2f diff = value - Center;
                // Both corners shift by the same amount, so size is unchanged.
                mMin += diff;
                mMax += diff;
            }
        }

        /// <summary>
        /// Gets the area of this bounding box in world space.
        /// </summary>
        public float Area
        {
            get { return Width * Height; }
        }

        /// <summary>
        /// Determines whether the specified point is contained within this bounding box.
        /// Points that lay on the bounding box's edge are treated as being inside.
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <returns>True if the point is inside the bounding box, or the point lays exactly on the bounding box's edge.</returns>
        public bool Contains(Vector2f point)
        {
            // Inclusive on all four sides, unlike the box and circle overloads below, which are
            // strict.
            return point.X <= mMax.X && point.Y <= mMax.Y && point.X >= mMin.X && point.Y >= mMin.Y;
        }

        /// <summary>
        /// Determines whether the specified point is contained within this bounding box.
        /// Points that lay on the bounding box's edge are treated as being inside.
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <returns>True if the point is inside the bounding box, or the point lays exactly on the bounding box's edge.</returns>
        public bool Contains(Vector2i point)
        {
            // Integer coordinates are converted to float for the comparison.
            return point.X <= mMax.X && point.Y <= mMax.Y && point.X >= mMin.X && point.Y >= mMin.Y;
        }

        /// <summary>
        /// Determines whether the specified line is contained within this bounding box.
        /// Lines that lay on the bounding box's edge are treated as being inside.
        /// </summary>
        /// <param name="line">The line to test.</param>
        /// <returns>True if the line is inside the bounding box, or the line lays exactly on the bounding box's edge.</returns>
        public bool Contains(Segment2f line)
        {
            return Contains(line.Start) && Contains(line.End);
        }

        /// <summary>
        /// Determines whether the specified bounding box is strictly contained within this bounding box.
        /// </summary>
        /// <param name="box">The bounding box to test.</param>
        /// <returns>True if the bounding box is strictly inside the bounding box.</returns>
        public bool Contains(BoundingBox2D box)
        {
            // Strict, so a box never contains an equal box or one that shares an edge with it.
            return (box.Mins.X > mMin.X) && (box.Maxs.X < mMax.X) && (box.Mins.Y > mMin.Y) && (box.Maxs.Y < mMax.Y);
        }

        /// <summary>
        /// Determines whether the specified circle is strictly contained within this bounding box.
        /// </summary>
        /// <param name="circle">The circle to test.</param>
        /// <returns>True if the circle is strictly inside the bounding box.</returns>
        public bool Contains(Circle circle)
        {
            return
                (circle.X - circle.Radius > mMin.X) &&
                (circle.X + circle.Radius < mMax.X) &&
                (circle.Y - circle.Radius > mMin.Y) &&
                (circle.Y + circle.Radius < mMax.Y);
        }

        /// <summary>
        /// Expands this bounding box to include the specified point.
        /// </summary>
        /// <param name="point">The point that must be included within the bounding box.</param>
        public void ExpandToContainPoint(Vector2f point)
        {
            // Only an early exit. Max and Min would leave an enclosing box unchanged anyway.
            if (!Contains(point))
            {
                mMax.X = Math.Max(point.X, mMax.X);
                mMax.Y = Math.Max(point.Y, mMax.Y);
                mMin.X = Math.Min(point.X, mMin.X);
                mMin.Y = Math.Min(point.Y, mMin.Y);
            }
        }

        /// <summary>
        /// Expands this bounding box to include the specified line.
        /// </summary>
        /// <param name="line">The line that must be included within the bounding box.</param>
        public void ExpandToContainLine(Segment2f line)
        {
            if (!Contains(line))
            {
                ExpandToContainPoint(line.Start);
                ExpandToContainPoint(line.End);
            }
        }

        /// <summary>
        /// Expands this bounding box to include the specified bounding box.
        /// </summary>
        /// <param name="box">The bounding box that must be included within the bounding box.</param>
        public void ExpandToContainBoundingBox(BoundingBox2D box)
        {
            // The two extreme corners are enough to cover the whole other box.
            ExpandToContainPoint(box.Mins);
            ExpandToContainPoint(box.Maxs);
        }

        /// <summary>
        /// Inflates this bounding box to be larger by the specified amount in the x and y dimensions.
        /// </summary>
        /// <param name="fattenX">Width.</param>
        /// <param name="fattenY">Height.</param>
        public void Inflate(float fattenX, float fattenY)
        {
            // The amount is added to the full width, so each side moves by half: Inflate(2, 0) on
            // 0..10 gives -1..11. Negative amounts shrink the box and can invert it.
            SetWidth(Width + fattenX, true);
            SetHeight(Height + fattenY, true);
        }

        /// <summary>
        /// Returns this bounding box's intersection with the specified bounding box. This would be the bounding box
        /// that results from putting two boxes on top of each other and seeing where they overlap.
        /// </summary>
        /// <param name="box">The bounding box to intersect with this one.</param>
        /// <returns>The intersection bounding box.</returns>
        public BoundingBox2D Intersection(BoundingBox2D box)
        {
            return Intersection(this, box);
        }

        /// <summary>
        /// Static method that returns the intersection of two bounding boxes. This would the bounding box
        /// that results from putting two boxes on top of each other and seeing where they overlap.
        /// </summary>
        /// <param name="boxA">The first bounding box.</param>
        /// <param name="boxB">The second bounding box.</param>
        /// <returns>The intersection bounding box.</returns>
        static public BoundingBox2D Intersection(BoundingBox2D boxA, BoundingBox2D boxB)
        {
            // Disjoint boxes give an inverted result rather than an empty marker. For example, X
            // ranges 0..2 and 5..7 give min 5 and max 2, a width of -3, so callers must check
            // Width and Height.
            Vector2f cornerMax = new Vector2f(System.Math.Min(boxA.mMax.X, boxB.mMax.X), System.Math.Min(boxA.mMax.Y, boxB.mMax.Y));
            Vector2f cornerMin = new Vector2f(System.Math.Max(boxA.mMin.X, boxB.mMin.X), System.Math.Max(boxA.mMin.Y, boxB.mMin.Y));
            return new BoundingBox2D(cornerMin, cornerMax);
        }

        /// <summary>
        /// Returns this bounding box's union with the specified bounding box. This would be the bounding box
        /// that results from putting two boxes on top of each other and extending this one to cover the other.
        /// </summary>
        /// <param name="box">The bounding box to union with this one.</param>
        /// <returns>The union bounding box.</returns>
        public BoundingBox2D Union(BoundingBox2D box)
        {
            return Union(this, box);
        }

        /// <summary>
        /// Static method that returns the union of two bounding boxes. This would the bounding box
        /// that results from putting two boxes on top of each other and extending it to cover both.
        /// </summary>
        /// <param name="boxA">The first bounding box.</param>
        /// <param name="boxB">The second bounding box.</param>
        /// <returns>The union bounding box.</returns>
        static public BoundingBox2D Union(BoundingBox2D boxA, BoundingBox2D boxB)
        {
            Vector2f cornerMax = new Vector2f(System.Math.Max(boxA.mMax.X, boxB.mMax.X), System.Math.Max(boxA.mMax.Y, boxB.mMax.Y));
            Vector2f cornerMin = new Vector2f(System.Math.Min(boxA.mMin.X, boxB.mMin.X), System.Math.Min(boxA.mMin.Y, boxB.mMin.Y));
            return new BoundingBox2D(cornerMin, cornerMax);
        }

        /// <summary>
        /// Determines whether the specified line segment crosses the edges of this bounding box.
        /// </summary>
        /// <param name="line">Line segment.</param>
        /// <returns>True if they intersect, false otherwise.</returns>
        public bool Intersects(Segment2f line)
        {
            // find out if one end lies inside the box but not the other, i.e. the line lies half inside and half outside the box.
            if ((Contains(line.Start) && !Contains(line.End)) || (Contains(line.End) && !Contains(line.Start)))
            {
                return true;
            }
            else
            {
                // find out if the line intersects any of the box's edges
                Vector2f intersectionPoint = Vector2f.Zero;
                // Reached when both ends are inside or both are outside. A segment wholly inside
                // touches no edge and returns false, unlike Segment2f.Intersects(Rectangle). A
                // segment along an edge is parallel to it and also missed.
                if (line.Intersects(TopEdge, ref intersectionPoint) ||
                    line.Intersects(BottomEdge, ref intersectionPoint) ||
                    line.Intersects(LeftEdge, ref intersectionPoint) ||
                    line.Intersects(RightEdge, ref intersectionPoint)
                    )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Determines whether this bounding box overlaps with another bounding box.
        /// </summary>
        /// <param name="boxB">Other bounding box.</param>
        /// <returns>True if they overlap, false otherwise.</returns>
        public bool Intersects(BoundingBox2D boxB)
        {
            // Strict comparisons, so boxes that share only an edge or corner do not overlap.
            return (mMin.X < boxB.Maxs.X) && (mMax.X > boxB.Mins.X) && (mMin.Y < boxB.Maxs.Y) && (mMax.Y > boxB.Mins.Y);
        }



        /// <summary>
        /// Returns the equivalent Rectangle (System.Drawing namespace) for this bounding box.
        /// </summary>
        /// <returns>Rectangle.</returns>
        public System.Drawing.Rectangle ToRectangle()
        {
            // Position and size are truncated separately, so fractional parts are lost. Min 0.6
            // with width 1.8 becomes position 0 and width 1.
            return new System.Drawing.Rectangle((int)mMin.X, (int)mMin.Y, (int)Width, (int)Height);
        }

        /// <summary>
        /// Returns the equivalent RectangleF (System.Drawing namespace) for this bounding box.
        /// </summary>
        /// <returns>RectangleF.</returns>
        public System.Drawing.RectangleF ToRectangleF()
        {
            return new System.Drawing.RectangleF(mMin.X, mMin.Y, Width, Height);
        }

        /// <summary>
        /// Converts a Rectangle into a BoundingBox2
        /// </summary>
        /// <param name="Rect">Rectangle to convert.</param>
        /// <returns>BoundingBox.</returns>
        public static BoundingBox2D RectToBox(System.Drawing.Rectangle Rect)
        {
            return new BoundingBox2D((float)Rect.X, (float)Rect.Y, (float)Rect.Width, (float)Rect.Height);
        }

        /// <summary>
        /// Clamps a vector so it is within the bounds of this bounding box.
        /// </summary>
        /// <param name="vecToBeClamped">The vector to clamp.</param>
        /// <returns>Selected position clamped so it is within the bounds of this bounding box.</returns>
        public Vector2f ClampToBounds(Vector2f vecToBeClamped)
        {
            vecToBeClamped.X = Core.Utils.Clamp<float>(vecToBeClamped.X, Left, Right);
            vecToBeClamped.Y = Core.Utils.Clamp<float>(vecToBeClamped.Y, Top, Bottom);
            return vecToBeClamped;
        }

        /// <summary>
        /// String representation of this bounding box for debugging purposes.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return "Min: (" + mMin.X.ToString() + ", " + mMin.Y.ToString() +
                            "), Max: (" + mMax.X.ToString() + ", " + mMax.Y.ToString() + ").";

        }

    }
}
