/*
 * Axis-aligned 3D box stored as a min corner and a max corner, with set, query, expand, intersect
 * and union operations. Every named side and corner reads one of the two vectors. Left, Top and
 * Back are the min X, Y and Z, and Right, Bottom and Front are the max, so Y grows from top to
 * bottom. GetVertex numbers the eight corners, and the drawing code builds its vertex order from
 * that numbering. Point containment is inclusive, while the box, sphere and intersection tests are
 * strict.
 */
using System;

namespace Jalromex.Maths
{
    public class BoundingBox3D
    {
        private Vector3f mMin;
        private Vector3f mMax;

        public BoundingBox3D()
        {
            // Min starts very large and max very negative, so the first ExpandToContainPoint on an
            // ordinary point pulls both corners onto it.
            mMin = new Vector3f(10000000.0f, 1000000.0f, 1000000.0f);
            mMax = new Vector3f(-1000000.0f, -10000000.0f, -10000000.0f);
        }

        public BoundingBox3D(Sphere sphere)
        {
            // The half-extent on every axis is the radius: centre (1,2,3) with radius 2 gives min
            // (-1,0,1) and max (3,4,5).
            mMin = new Vector3f(sphere.X - sphere.Radius, sphere.Y - sphere.Radius, sphere.Z - sphere.Radius);
            mMax = new Vector3f(sphere.X + sphere.Radius, sphere.Y + sphere.Radius, sphere.Z + sphere.Radius);
        }

        public BoundingBox3D(float x, float y, float z, float width, float height, float depth)
        {
            // x, y, z is the min corner; width, height and depth are added to reach the max
            // corner.
            mMin = new Vector3f(x, y, z);
            mMax = new Vector3f(x + width, y + height, z + depth);
        }

        public BoundingBox3D(Vector3f min, Vector3f max)
        {
            mMin = min;
            mMax = max;
        }

        public BoundingBox3D(BoundingBox3D box)
        {
            mMax = box.Maxs;
            mMin = box.Mins;
        }

        #region Fundamental Properties

        public Vector3f Mins
        {
            get { return mMin; }
            set { mMin = value; }
        }

        public Vector3f Maxs
        {
            get { return mMax; }
            set { mMax = value; }
        }

        public float Left
        {
            get { return mMin.X; }
            set { mMin.X = value; }
        }

        public float Right
        {
            get { return mMax.X; }
            set { mMax.X = value; }
        }

        public float Bottom
        {
            get { return mMax.Y; }
            set { mMax.Y = value; }
        }

        public float Top
        {
            get { return mMin.Y; }
            set { mMin.Y = value; }
        }

        public float Front
        {
            get { return mMax.Z; }
            set { mMax.Z = value; }
        }

        public float Back
        {
            get { return mMin.Z; }
            set { mMin.Z = value; }
        }

        public float Width
        {
            get { return mMax.X - mMin.X; }
        }

        /// <summary>
        /// With centre set, the X midpoint is kept and the new width is spread evenly: X range
        /// [0,4] with width 2 becomes [1,3]. Otherwise min X stays put and only max X moves.
        /// </summary>
        public void SetWidth(float width, bool centre)
        {
            if (centre)
            {
                Vector3f center = Center;

                float halfWidth = width * 0.5F;
                mMin.X = center.X - halfWidth;
                mMax.X = center.X + halfWidth;
            }
            else
            {
                mMax.X = mMin.X + width;
            }
        }

        public float Height
        {
            get { return mMax.Y - mMin.Y; }

        }

        /// <summary>
        /// Same rule on the Y axis; without centre, Top stays fixed.
        /// </summary>
        public void SetHeight(float height, bool centre)
        {
            if (centre)
            {
                Vector3f center = Center;

                float halfHeight = height * 0.5F;
                mMin.Y = center.Y - halfHeight;
                mMax.Y = center.Y + halfHeight;
            }
            else
            {
                mMax.Y = mMin.Y + height;
            }
        }

        public float Depth
        {
            get { return mMax.Z - mMin.Z; }
        }

        /// <summary>
        /// Same rule on the Z axis; without centre, Back stays fixed.
        /// </summary>
        public void SetDepth(float depth, bool centre)
        {
            if (centre)
            {
                Vector3f center = Center;

                float halfDepth = depth * 0.5F;
                mMin.Z = center.Z - halfDepth;
                mMax.Z = center.Z + halfDepth;
            }
            else
            {
                mMax.Z = mMin.Z + depth;
            }
        }

        #endregion

        #region Derived Properties

        /// <summary>
        /// Each corner setter writes only the three components that corner reads, so it moves the
        /// faces meeting at that corner and leaves the opposite faces alone.
        /// </summary>
        public Vector3f TopLeftBack
        {
            get { return new Vector3f(mMin.X, mMin.Y, mMin.Z); }
            set { mMin.X = value.X; mMin.Y = value.Y; mMin.Z = value.Z; }
        }

        public Vector3f TopRightBack
        {
            get { return new Vector3f(mMax.X, mMin.Y, mMin.Z); }
            set { mMax.X = value.X; mMin.Y = value.Y; mMin.Z = value.Z; }
        }

        public Vector3f BottomRightBack
        {
            get { return new Vector3f(mMax.X, mMax.Y, mMin.Z); }
            set { mMax.X = value.X; mMax.Y = value.Y; mMin.Z = value.Z; }
        }

        public Vector3f BottomLeftBack
        {
            get { return new Vector3f(mMin.X, mMax.Y, mMin.Z); }
            set { mMin.X = value.X; mMax.Y = value.Y; mMin.Z = value.Z; }
        }

        public Vector3f TopLeftFront
        {
            get { return new Vector3f(mMin.X, mMin.Y, mMax.Z); }
            set { mMin.X = value.X; mMin.Y = value.Y; mMax.Z = value.Z; }
        }

        public Vector3f TopRightFront
        {
            get { return new Vector3f(mMax.X, mMin.Y, mMax.Z); }
            set { mMax.X = value.X; mMin.Y = value.Y; mMax.Z = value.Z; }
        }

        public Vector3f BottomRightFront
        {
            get { return new Vector3f(mMax.X, mMax.Y, mMax.Z); }
            set { mMax.X = value.X; mMax.Y = value.Y; mMax.Z = value.Z; }
        }

        public Vector3f BottomLeftFront
        {
            get { return new Vector3f(mMin.X, mMax.Y, mMax.Z); }
            set { mMin.X = value.X; mMax.Y = value.Y; mMax.Z = value.Z; }
        }

        /// <summary>
        /// All four edges lie on the front (max-Z) face.
        /// </summary>
        public Segment3f TopEdge
        {
            get { return new Segment3f(TopLeftFront, TopRightFront); }
        }

        public Segment3f BottomEdge
        {
            get { return new Segment3f(BottomLeftFront, BottomRightFront); }
        }

        public Segment3f LeftEdge
        {
            get { return new Segment3f(BottomLeftFront, TopLeftFront); }
        }

        public Segment3f RightEdge
        {
            get { return new Segment3f(BottomRightFront, TopRightFront); }
        }

        #endregion

        #region Other Functions

        public Vector3f GetVertex(int index)
        {
            // Masking keeps the low three bits, so any index maps to 0 to 7: 9 gives 1 and -1
            // gives 7.
            index &= 0x7;
            switch (index)
            {
                // 0 to 3 walk the back face in order, and 4 to 7 repeat that walk on the front
                // face, so corners i and i + 4 share X and Y.
                case 0: return TopLeftBack;
                case 1: return TopRightBack;
                case 2: return BottomRightBack;
                case 3: return BottomLeftBack;
                case 4: return TopLeftFront;
                case 5: return TopRightFront;
                case 6: return BottomRightFront;
                case 7: return BottomLeftFront;
            }
            return TopLeftBack;
        }

        public Vector3f[] GetVertices()
        {
            Vector3f[] retVal = new Vector3f[8];
            retVal[0] = GetVertex(0);
            retVal[1] = GetVertex(1);
            retVal[2] = GetVertex(2);
            retVal[3] = GetVertex(3);
            retVal[4] = GetVertex(4);
            retVal[5] = GetVertex(5);
            retVal[6] = GetVertex(6);
            retVal[7] = GetVertex(7);
            return retVal;
        }

        public Vector3f Centre
        {
            get {  return Center;  }
            set
            {
                Center = value;
            }
        }

        public Vector3f Center
        {
            // Midpoint of the two corners: min (0,0,0) and max (4,2,6) give (2,1,3).
            get { return Vector3f.Lerp(mMin, mMax, 0.5f); }
            set
            {
                // Updates the min/max values of this box such that the center of this box
                // matches the new value.

                Vector3f delta = value - Center;

                // Both corners move by the same delta, so the size is unchanged.
                mMin += delta;
                mMax += delta;
            }
        }

        public float Area
        {
            // Multiplies Width by Height; Depth takes no part.
            get { return Width * Height; }
        }

        /// <summary>
        /// Inclusive: a point lying on a face counts as inside.
        /// </summary>
        public bool Contains(Vector3f point)
        {
            return (point.X <= mMax.X && point.Y <= mMax.Y && point.Z <= mMax.Z &&
                    point.X >= mMin.X && point.Y >= mMin.Y && point.Z >= mMin.Z);
        }

        public bool Contains(Segment3f line)
        {
            return Contains(line.Start) && Contains(line.End);
        }

        /// <summary>
        /// Strict: a box sharing a face with this one, or the box itself, is not contained.
        /// </summary>
        public bool Contains(BoundingBox3D box)
        {
            return (box.Mins.X > mMin.X && box.Maxs.X < mMax.X &&
                    box.Mins.Y > mMin.Y && box.Maxs.Y < mMax.Y &&
                    box.Mins.Z > mMin.Z && box.Maxs.Z < mMax.Z);
        }

        public bool Contains(Sphere circle)
        {
            return (circle.X - circle.Radius > mMin.X && circle.X + circle.Radius < mMax.X &&
                    circle.Y - circle.Radius > mMin.Y && circle.Y + circle.Radius < mMax.Y &&
                    circle.Z - circle.Radius > mMin.Z && circle.Z + circle.Radius < mMax.Z);
        }

        public void ExpandToContainPoint(Vector3f point)
        {
            // Each axis widens only toward the point: a box spanning [0,1] on every axis with
            // point (2, 0.5, -1) becomes X [0,2], Y [0,1], Z [-1,1].
            if (Contains(point) == false)
            {
                mMax.X = Math.Max(point.X, mMax.X);
                mMax.Y = Math.Max(point.Y, mMax.Y);
                mMax.Z = Math.Max(point.Z, mMax.Z);

                mMin.X = Math.Min(point.X, mMin.X);
                mMin.Y = Math.Min(point.Y, mMin.Y);
                mMin.Z = Math.Min(point.Z, mMin.Z);
            }
        }

        public void ExpandToContainLine(Segment3f line)
        {
            if (Contains(line) == false)
            {
                // One (or both) of the new lines' vertices is outside the boundaries of 
                // this bounding box. We need to check the vertices to see which of them
                // we need to expand to encapsulate the new line.

                ExpandToContainPoint(line.Start);
                ExpandToContainPoint(line.End);
            }
            else
            {
                // The given line was contained within this bounding box already.
                // There is no need to resize.
            }
        }

        public void ExpandToContainBoundingBox(BoundingBox3D box)
        {
            // Taking in the other box's two extreme corners covers the whole box, as long as its
            // min is below its max on each axis.
            ExpandToContainPoint(box.Mins);
            ExpandToContainPoint(box.Maxs);
        }

        /// <summary>
        /// Grows X and Y about the centre, half of each amount on each side, and leaves Z
        /// unchanged: X [0,4] inflated by 2 becomes [-1,5].
        /// </summary>
        public void Inflate(float fattenX, float fattenY)
        {
            SetWidth(Width + fattenX, true);
            SetHeight(Height + fattenY, true);
        }

        public BoundingBox3D Intersection(BoundingBox3D box)
        {
            return Intersection(this, box);
        }

        public static BoundingBox3D Intersection(BoundingBox3D boxA, BoundingBox3D boxB)
        {
            // Per axis, takes the smaller max and the larger min. Disjoint boxes give a min above
            // the max: X ranges [0,2] and [3,5] give min 3 and max 2, so Width is -1.
            Vector3f newMax = new Vector3f(Math.Min(boxA.mMax.X, boxB.mMax.X), Math.Min(boxA.mMax.Y, boxB.mMax.Y), Math.Min(boxA.mMax.Z, boxB.mMax.Z));
            Vector3f newMin = new Vector3f(Math.Max(boxA.mMin.X, boxB.mMin.X), Math.Max(boxA.mMin.Y, boxB.mMin.Y), Math.Max(boxA.mMin.Z, boxB.mMin.Z));

            return new BoundingBox3D(newMin, newMax);
        }

        public BoundingBox3D Union(BoundingBox3D box)
        {
            return Union(this, box);
        }


        public static BoundingBox3D Union(BoundingBox3D boxA, BoundingBox3D boxB)
        {
            // Per axis, takes the larger max and the smaller min, so the result encloses both
            // boxes.
            Vector3f newMax = new Vector3f(Math.Max(boxA.mMax.X, boxB.mMax.X), Math.Max(boxA.mMax.Y, boxB.mMax.Y), Math.Max(boxA.mMax.Z, boxB.mMax.Z));
            Vector3f newMin = new Vector3f(Math.Min(boxA.mMin.X, boxB.mMin.X), Math.Min(boxA.mMin.Y, boxB.mMin.Y), Math.Min(boxA.mMin.Z, boxB.mMin.Z));

            return new BoundingBox3D(newMin, newMax);
        }

        public bool Intersects(BoundingBox3D boxB)
        {
            // Strict on every axis: X ranges [0,1] and [1,2] only touch, so 0 < 2 holds but 1 > 1
            // fails and the result is false.
            return (mMin.X < boxB.Maxs.X && mMax.X > boxB.Mins.X &&
                    mMin.Y < boxB.Maxs.Y && mMax.Y > boxB.Mins.Y &&
                    mMin.Z < boxB.Maxs.Z && mMax.Z > boxB.Mins.Z);
        }

        public static BoundingBox3D operator*(BoundingBox3D box, float value)
        {
            // Scales both corners about the origin, so the centre moves too: X range [1,3] times 2
            // becomes [2,6].
            return new BoundingBox3D(box.mMin * value, box.mMax * value);
        }

        public static BoundingBox3D operator/(BoundingBox3D box, float value)
        {
            return new BoundingBox3D(box.mMin / value, box.mMax / value);
        }

        public Vector3f ClampToBounds(Vector3f vecToBeClamped)
        {
            // Each component goes to Utils.Clamp with that axis's min, then max: Left/Right,
            // Top/Bottom, Back/Front.
            vecToBeClamped.X = Core.Utils.Clamp<float>(vecToBeClamped.X, Left, Right);
            vecToBeClamped.Y = Core.Utils.Clamp<float>(vecToBeClamped.Y, Top, Bottom);
            vecToBeClamped.Z = Core.Utils.Clamp<float>(vecToBeClamped.Z, Back, Front);
            return vecToBeClamped;
        }

        public override string ToString()
        {
            return "Min: (" + mMin.X + ", " + mMin.Y + ", " + mMin.Z + "), Max: (" + mMax.X + ", " + mMax.Y + ", " + mMax.Z + ").";
        }
        #endregion
    }
}
