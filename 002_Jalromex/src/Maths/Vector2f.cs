/*
 * Two-component float vector value type for positions and directions. It offers arithmetic
 * operators, length and normalisation, angle conversion, interpolation, distance queries and
 * eight-way grid snapping. Being a struct, every assignment or return copies the value, so the
 * shared static preset vectors are handed out as copies and NormalizedVersion can normalise its
 * own copy. Normalize, the Length setter and the Direction getter need a direction and throw
 * MathsException on a zero vector, so check IsZero first when a vector may be empty.
 * GetEightWayGridDir expects a unit vector, which is why UnitTests normalises each input before
 * checking it.
 */
using System;

namespace Jalromex.Maths
{
	/// <summary>
    /// Implmentation of basic Vector (float based)
	/// </summary>
    public struct Vector2f
	{
		private float mX;
		private float mY;
        /// <summary>
        /// Shared preset vectors; the properties below return copies of them, so changing a
        /// returned value leaves these untouched.
        /// </summary>
        private static Vector2f mZero = new Vector2f(0, 0);
        private static Vector2f mUp = new Vector2f(0, 1);
        private static Vector2f mDown = new Vector2f(0, -1);
        private static Vector2f mLeft = new Vector2f(-1, 0);
        private static Vector2f mRight = new Vector2f(1, 0);
        /// <summary>
        /// UnitX and UnitY hold the same values as Right and Up; Unit is (1,1), whose length is
        /// about 1.414, not 1.
        /// </summary>
        private static Vector2f mUnitX = new Vector2f(1, 0);
        private static Vector2f mUnitY = new Vector2f(0, 1);
        private static Vector2f mUnit = new Vector2f(1, 1);
        /// <summary>
        /// Return a zero Vector2f, only useful because you can't have default struct constructors
        /// </summary>
        /// 
        public static Vector2f Zero
        {
            get
            {
                return mZero;
            }
        }
        /// <summary>
        /// Static 'Up' Vector
        /// </summary>
        public static Vector2f Up
        {
            get { return mUp; }
        }
        /// <summary>
        /// Static 'down' Vector
        /// </summary>
        public static Vector2f Down
        {
            get { return mDown; }
        }
        /// <summary>
        /// Static 'Left' Vector
        /// </summary>
        public static Vector2f Left
        {
            get { return mLeft; }
        }
        /// <summary>
        /// Static 'Right' Vector
        /// </summary>
        public static Vector2f Right
        {
            get { return mRight; }
        }
        public static Vector2f UnitX
        {
            get { return mUnitX; }
        }
        public static Vector2f UnitY
        {
            get { return mUnitY; }
        }
        public static Vector2f Unit
        {
            get { return mUnit; }
        }
		/// <summary>
		/// X property accesor
		/// </summary>
		public float X
		{
			set
			{
				mX = value;
			}
			get
			{
				return mX;
			}
		}
		/// <summary>
		/// Y property accessor
		/// </summary>
		public float Y
		{
			set
			{
				mY = value;
			}
			get
			{
				return mY;
			}
		}
        /// <summary>
        /// Treat these vectors as zero elevation
        /// </summary>
        public Vector3f XYZ
        {
            get
            {
                return new Vector3f(X, Y, 0.0f);
            }
        }
		/// <summary>
		/// Array indexing into x/y
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public float this[int i]
		{
			get
			{
				// Index 0 maps to X and 1 to Y; any other index, negative ones included, throws in
				// both the getter and the setter.
				switch(i)
				{
					case 0:
						return mX;
					case 1:
						return mY;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector class");
				}
			}
			set
			{
				switch(i)
				{
					case 0:
						mX = value;
						break;
					case 1:
						mY = value;
						break;
					default:
						throw new IndexOutOfRangeException("Trying to access out of range in Vector class");
				}
			}
		}
        public Vector2f(float x, float y)
        {
            mX = x;
            mY = y;
        }
        /// <summary>
        /// Self-checks for GetEightWayGridDir
        /// </summary>
        public static void UnitTests()
        {
            // Each case normalises first because GetEightWayGridDir compares X against cosines on
            // the unit circle; (100,-100000) becomes nearly (0,-1), lands in the middle band as
            // (0,1), and the negative Y flips it to (0,-1).
            Vector2f test = new Vector2f(100, 1);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(1,0));

            test = new Vector2f(100, 120);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(1, 1));

            test = new Vector2f(5, 100);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(0, 1));

            test = new Vector2f(-100, 100);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(-1, 1));

            test = new Vector2f(-100, 1);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(-1, 0));

            test = new Vector2f(100, -100);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(1, -1));

            test = new Vector2f(100, -100000);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(0, -1));

            test = new Vector2f(-100, -100);
            test = test.NormalizedVersion();
            Core.Utils.Assert(test.GetEightWayGridDir() == new Vector2i(-1, -1));

        }
        /// <summary>
        /// Short constructor for generating a vector from an angle
        /// </summary>
        /// <param name="directionRadians">Angle in radians</param>
        public Vector2f(double directionRadians)
        {
            // Gives a unit vector at the angle measured from +X toward +Y: 0 gives (1,0), and PI/2
            // gives (about 0, 1) because the float cosine is not exactly zero.
            mX = (float) Math.Cos(directionRadians);
            mY = (float) Math.Sin(directionRadians);
        }
        public Vector2f(Vector2f rhs)
        {
            mX = rhs.mX;
            mY = rhs.mY;
        }
        public override string ToString()
        {
            return "(" + X.ToString() + "," + Y.ToString() + ")";
        }
		#region Operator overloads
		public static Vector2f operator+(Vector2f lhs, Vector2f rhs)
		{
			return new Vector2f(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}
        /// <summary>
        /// Negative of a vector is a reflection in x and y (ie pointing in the opposite direction)
        /// </summary>
        /// <returns></returns>
        public static Vector2f operator -(Vector2f inVec)
        {
            return new Vector2f(-inVec.X, -inVec.Y);
        }
		public static Vector2f operator-(Vector2f lhs, Vector2f rhs)
		{
			return new Vector2f(lhs.X-rhs.X, lhs.Y-rhs.Y);
		}

		public static Vector2f operator*(Vector2f lhs, float rhs)
		{
			return new Vector2f(lhs.X*rhs, lhs.Y*rhs);
		}
        public static Vector2f operator/(Vector2f lhs, float rhs)
        {
            // Dividing by zero follows float rules and yields infinite or NaN components rather
            // than throwing.
            return new Vector2f(lhs.X / rhs, lhs.Y / rhs);
        }
        public static Vector2f operator*(float lhs, Vector2f rhs)
        {
            return new Vector2f(lhs * rhs.X, lhs * rhs.Y);
        }
        #endregion Operator overloads
        #region Methods
        public float Length
		{
			get
			{
				return (float) Math.Sqrt(LengthSquared);
			}
            set
            {
                // A zero vector has no direction to scale along, so it throws; otherwise the
                // vector is normalised and then multiplied, e.g. (3,4) with Length set to 10
                // becomes (6,8).
                if (Length == 0.0f)
                    throw new MathsException("Trying to set the length of a zero-length (no direction) Vector2f");
                else {
                    Normalize();
                    this = this * value;
                }
            }

		}
		public float LengthSquared
		{
			get
			{return mX*mX + mY*mY;}
		}
		public bool IsZero()
		{
			// Exact comparison, so any vector with a non-zero squared length counts as non-zero.
			return Length == 0.0f;
		}
		public Vector2f NormalizedVersion()
		{
			// Temp is a copy of this struct, so normalising it leaves the original unchanged; it
			// still throws for a zero vector.
			Vector2f Temp = this;
			Temp.Normalize();
			return Temp;
		}
		/// <summary>
		/// Normalise the vector, and return the prior length
		/// </summary>
		/// <returns></returns>
		public float Normalize()
		{
			float ret = Length;
			// The check comes before the divisions, so a zero vector throws instead of getting NaN
			// components; the returned value is the length before scaling.
			if (ret == 0.0f)
			{
				throw new MathsException("Trying to normalise a zero-length Vector2f");
			}
			X /= ret;
			Y /= ret;
			return ret;

		}
        public Vector2f ArbitraryPerpendicular()
        {
            // Rotates a quarter turn from +X toward +Y: (1,0) becomes (0,1) and (0,1) becomes
            // (-1,0).
            return new Vector2f(-Y, X);
        }
        public Vector2f PerpendicularRight()
        {
            Vector3f vec3 = ((Vector3f)this).CrossProduct(Vector3f.UnitZ);
            return (Vector2f)vec3;
        }
		public float DotProduct(Vector2f rhs)
		{
			return X*rhs.X + Y*rhs.Y;
		}
        /// <summary>
        /// Make the Vector2f into a zero Vector2f
        /// </summary>
        public void SetZero()
        {
            X = 0;
            Y = 0;
        }
        /// <summary>
        /// Return the angle of this Vector2f in radians
        /// </summary>
        public float Direction
        {
            get
            {
                // Normalising the copy makes this getter throw on a zero vector; Atan2 returns an
                // angle in the range -PI to PI.
                Vector2f temp = new Vector2f(this);
                temp.Normalize();
                return (float)Math.Atan2(temp.Y, temp.X);
            }
            set
            {
                // The setter replaces the vector with a unit vector at that angle, so any previous
                // length is lost.
                mX = (float)Math.Cos(value);
                mY = (float)Math.Sin(value);
            }
        }
        /// <summary>
        /// Perform a cast
        /// </summary>
        /// <param name="floatVector"></param>
        /// <returns></returns>
        public static explicit operator Vector2i(Vector2f floatVector)
        {
            // The int casts truncate toward zero, so components 1.7 and -1.7 become 1 and -1.
            return new Vector2i((int)floatVector.X, (int)floatVector.Y);
        }

		#endregion Methods
        #region Static Utility Methods
        public static Vector2f Lerp(Vector2f a, Vector2f b, float s)
        {
            // s is not clamped: 0 gives a, 1 gives b, and values outside 0..1 extrapolate along
            // the line.
            return a + (b - a) * s;
        }
        public static Vector2f BezierLerp(Vector2f a, Vector2f b, Vector2f c, float s)
        {
            // Nested interpolation gives a quadratic Bezier curve with b as the control point;
            // with a=(0,0), b=(1,1), c=(2,0) and s=0.5 the inner results are (0.5,0.5) and
            // (1.5,0.5), giving (1,0.5).
            return Lerp(Lerp(a, b, s), Lerp(b, c, s), s);
        }
        /// <summary>
        /// Return the distance from this point to a certain position
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public float DistanceTo(Vector2f pos)
        {
            Segment2f seg = new Segment2f(this, pos);
            return seg.Length;
        }
        /// <summary>
        /// Return the distance from this point to a certain rectangle
        /// </summary>
        public float DistanceTo(System.Drawing.RectangleF rect)
        {
            // Splits the plane into nine regions around the rectangle: past a corner the distance
            // is to that corner, beside an edge it is the gap along one axis, and inside or on the
            // border it is 0. With Left 0, Top 0 and size 10x10, point (13,4) is right of Right=10
            // with Y inside, so the result is 3.
            if (mX < rect.Left)
            {
                if (mY < rect.Top)
                {
                    Segment2f mSeg = new Segment2f(this, new Vector2f(rect.Left, rect.Top));
                    return mSeg.Length;
                }
                else if (mY > rect.Bottom)
                {
                    Segment2f mSeg = new Segment2f(this, new Vector2f(rect.Left, rect.Bottom));
                    return mSeg.Length;
                }
                else
                    return rect.Left - mX;
            }
            else if (mX > rect.Right)
            {
                if (mY < rect.Top)
                {
                    Segment2f mSeg = new Segment2f(this, new Vector2f(rect.Right, rect.Top));
                    return mSeg.Length;
                }
                else if (mY > rect.Bottom)
                {
                    Segment2f mSeg = new Segment2f(this, new Vector2f(rect.Right, rect.Bottom));
                    return mSeg.Length;
                }
                else
                    return mX - rect.Right;
            }
            else
            {
                if (mY < rect.Top)
                    return rect.Top - mY;
                else if (mY > rect.Bottom)
                    return mY - rect.Bottom;
                else
                    return 0.0f;
            }
        }
        /// <summary>
        /// Reflect this vector about the normal
        /// </summary>
        /// <param name="Normal"></param>
        public void Reflect(Vector2f Normal)
        {
            // Computes v - 2(v·n)n, which mirrors v across the line perpendicular to Normal when
            // Normal has unit length; e.g. (1,-1) with normal (0,1) gives a dot of -1 and a result
            // of (1,1).
            this = this - 2.0f * (Normal * DotProduct(Normal));
        }
        /// <summary>
        /// Based on the array approach to vectors to grid locations, get the best
        /// of 8 directions
        /// </summary>
        /// <returns></returns>
        public Vector2i GetEightWayGridDir()
        {
            int x, y;
            // weighting is PI/8, half of a 45-degree sector; the X thresholds cos(PI/8)≈0.924,
            // cos(3PI/8)≈0.383, cos(5PI/8)≈-0.383 and cos(7PI/8)≈-0.924 split the upper half
            // circle into five bands.
            double weighting = (2 * Math.PI) / 8.0d / 2.0d;
            // y is a flat cos wave
            // x is a waving cos wave
            if (X > Math.Cos(weighting))
            {
                x = 1;
                y = 0;
            }
            else if (X > Math.Cos(weighting * 3.0d))
            {
                x = 1;
                y = 1;
            }
            else if (X > Math.Cos(weighting * 5.0d))
            {
                x = 0;
                y = 1;
            }
            else if (X > Math.Cos(weighting * 7.0d))
            {
                x = -1;
                y = 1;
            }
            else
            {
                x = -1;
                y = 0;
            }
            // Bands are worked out for the upper half only; a negative Y mirrors diagonal and
            // vertical results downward, while horizontal results keep y at 0. E.g. (0.640,0.768)
            // has X between 0.383 and 0.924, giving (1,1).
            if (Y < 0.0f)
                y = -y;
            return new Vector2i(x,y);

            
        }
        /// <summary>
        /// Advanced Methods
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static Vector2f MapSquareToCircle(Vector2f input)
        {
            // Both components must lie in -1..1 inclusive, so points on the square's edges are
            // accepted.
            if (input.X < -1.0f || input.X > 1.0f)
            {
                throw new MathsException("Vector2f::MapSquareToCircle() : X component must be within -1.0f < X < 1.0f");
            }
            if (input.Y < -1.0f || input.Y > 1.0f)
            {
                throw new MathsException("Vector2f::MapSquareToCircle() : Y component must be within -1.0f < Y < 1.0f");
            }

            // Each component is shrunk according to the other's size so the square's corners land
            // on the unit circle: (1,1) maps to about (0.707,0.707), length 1, while (1,0) stays
            // (1,0).
            Vector2f mOut = new Vector2f(input.X * (float)Math.Sqrt(1.0f - input.Y * input.Y * 0.5f),
                input.Y * (float)Math.Sqrt(1.0f - input.X * input.X * 0.5f));

            return mOut;
        }
        #endregion Static Utility Methods
    }
}
