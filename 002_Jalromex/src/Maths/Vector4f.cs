using System;

namespace Jalromex.Maths
{
	/// <summary>
	/// Represents a 4-dimensional vector.
	/// </summary>
	public struct Vector4f
	{
        private float mX;
        private float mY;
        private float mZ;
        private float mW;

        // ----- Properties ----- //
        public float X
        {
            get { return mX; }
            set { mX = value; }
        }

        public float Y
        {
            get { return mY; }
            set { mY = value; }
        }

        public float Z
        {
            get { return mZ; }
            set { mZ = value; }
        }

        public float W
        {
            get { return mW; }
            set { mW = value; }
        }

        /// <summary>
        /// Returns a copy Vector3f for the XYZ values
        /// </summary>
        public Vector3f XYZ
        {
            get { return new Vector3f(this.X, this.Y, this.Z); }
        }

        // ----- End Properties ----- //
        // ----- Constructors ----- //
        /// <summary>
        /// Constructor using raw x, y, z and w values.
        /// </summary>
        public Vector4f(float x, float y, float z, float w)
        {
            mX = x;
            mY = y;
            mZ = z;
            mW = w;
        }

        /// <summary>
        /// Conversion contructor. Takes a 2D unit vector direction in radians.
        /// </summary>
        public Vector4f(double directionRadians)
        {
            // Builds a unit vector at the given angle in the XY plane; Z and W are zero.
            mX = (float)System.Math.Cos(directionRadians);
            mY = (float)System.Math.Sin(directionRadians);
            mZ = 0;
            mW = 0;
        }

        /// <summary>
        /// Copy-constructor - must be explicit, because this is a struct and
        /// we want native behaviour.
        /// </summary>
        /// <param name="rhs">Source Vector to copy</param>
        public Vector4f(Vector4f rhs)
        {
            mX = rhs.mX;
            mY = rhs.mY;
            mZ = rhs.mZ;
            mW = rhs.mW;
        }

        /// <summary>
        /// Conversion constructor. Source vector has a zero W value
        /// </summary>
        public Vector4f(Vector3f rhs)
        {
            mX = rhs.X;
            mY = rhs.Y;
            mZ = rhs.Z;
            mW = 0f;
        }


        // ----- End Constructors ----- //
        // ----- Hidden methods and attributes ----- //



        // used by the index operator; primarily for loops.
        public float this[int i]
        {
            get
            {
                switch (i)
                {
                    // Only 0..3 are valid; any other index throws in both get and set.
                    default: throw new System.IndexOutOfRangeException("Trying to access out of range in Vector class");
                    case 0: return mX;
                    case 1: return mY;
                    case 2: return mZ;
                    case 3: return mW;
                }
            }
            set
            {
                switch (i)
                {
                    default: throw new System.IndexOutOfRangeException("Trying to access out of range in Vector class");
                    case 0: mX = value; break;
                    case 1: mY = value; break;
                    case 2: mZ = value; break;
                    case 3: mW = value; break;
                }
            }
        }
        
        /// <summary>
        /// Shared instances are returned by value since this is a struct, so callers cannot alter
        /// them through the properties.
        /// </summary>
        private static Vector4f mZero = new Vector4f(0, 0, 0, 0);
        /// <summary>
        /// Returns a zero-filled vector
        /// </summary>
        public static Vector4f Zero { get { return mZero; } }

        private static Vector4f mUp = new Vector4f(0, 1, 0, 0);
        /// <summary>
        /// Returns a Vector4f pointing upwards (+ve y)
        /// </summary>
        public static Vector4f Up { get { return mUp; } }

        private static Vector4f mDown = new Vector4f(0, -1, 0, 0);
        /// <summary>
        /// Returns a Vector4f pointing down (-ve y)
        /// </summary>
        public static Vector4f Down { get { return mDown; } }

        private static Vector4f mLeft = new Vector4f(-1, 0, 0, 0);
        /// <summary>
        /// Returns a Vector4f pointing left (-ve x)
        /// </summary>
        public static Vector4f Left { get { return mLeft; } }

        private static Vector4f mRight = new Vector4f(1, 0, 0, 0);
        /// <summary>
        /// Returns a Vector4f pointing right (+ve x)
        /// </summary>
        public static Vector4f Right { get { return mRight; } }

        private static Vector4f mForward = new Vector4f(0, 0, 1, 0);
        /// <summary>
        /// Returns a Vector4f pointing forward (+ve z)
        /// </summary>
        public static Vector4f Forward { get { return mForward; } }

        private static Vector4f mBackward = new Vector4f(0, 0, -1, 0);
        /// <summary>
        /// Returns a Vector4f pointing backward (-ve z)
        /// </summary>
        public static Vector4f Backward { get { return mBackward; } }

        /// <summary>
        /// W axis directions, analogous to Forward and Backward on Z.
        /// </summary>
        private static Vector4f mHyperForward = new Vector4f(0, 0, 0, 1);
        /// <summary>
        /// Returns a Vector4f pointing in the "hyper-forward" (+ve w) direction, or 4th-dimension forward
        /// </summary>
        public static Vector4f HyperForward { get { return mHyperForward; } }

        private static Vector4f mHyperBackward = new Vector4f(0, 0, 0, -1);
        /// <summary>
        /// Returns a Vector4f pointing in the "hyper-backward" (-ve w) direction, or 4th-dimension backward
        /// </summary>
        public static Vector4f HyperBackward { get { return mHyperBackward; } }


        private static Vector4f mUnitX = new Vector4f(1, 0, 0, 0);
        /// <summary>
        /// Returns a unit Vector4f in the X direction (1, 0, 0, 0)
        /// </summary>
        public static Vector4f UnitX { get { return mUnitX; } }

        private static Vector4f mUnitY = new Vector4f(0, 1, 0, 0);
        /// <summary>
        /// Returns a unit Vector4f in the Y direction (0, 1, 0, 0)
        /// </summary>
        public static Vector4f UnitY { get { return mUnitY; } }

        private static Vector4f mUnitZ = new Vector4f(0, 0, 1, 0);
        /// <summary>
        /// Returns a unit Vector4f in the Z direction (0, 0, 1, 0)
        /// </summary>
        public static Vector4f UnitZ { get { return mUnitZ; } }

        private static Vector4f mUnitW = new Vector4f(0, 0, 0, 1);
        /// <summary>
        /// Returns a unit Vector4f in the W direction (0, 0, 0, 1)
        /// </summary>
        public static Vector4f UnitW { get { return mUnitW; } }

        public static Vector4f operator +(Vector4f lhs, Vector4f rhs)
        {   return new Vector4f(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z, lhs.W + rhs.W);   }

        public static Vector4f operator -(Vector4f lhs, Vector4f rhs)
        {   return new Vector4f(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z, lhs.W - rhs.W);   }

        public static Vector4f operator *(Vector4f lhs, float rhs)
        {   return new Vector4f(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs, lhs.W * rhs);   }

        /// <summary>
        /// Division by zero follows float rules and yields infinities or NaN, no exception.
        /// </summary>
        public static Vector4f operator /(Vector4f lhs, float rhs)
        {   return new Vector4f(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs, lhs.W / rhs);   }

        public static Vector4f operator *(float lhs, Vector4f rhs)
        {   return new Vector4f(lhs * rhs.X, lhs * rhs.Y, lhs * rhs.Z, lhs * rhs.W);   }

        /// <summary>
        /// The length of the Vector4f, i.e. System.Math.Sqrt(LengthSquared).
        /// Possible expensive operation due to the need to square-root. Use LengthSquared
        /// for faster calculations.
        /// </summary>
        public float Length
        {
            // Square root of LengthSquared; compare squared lengths instead when only ordering
            // matters.
            get { return (float)System.Math.Sqrt(this.LengthSquared); }
        }

        /// <summary>
        /// The length squared of the Vector, x^2 + y^2 + z^2 + w^2.
        /// Use this method for faster calculations. For true length, use the Length
        /// property
        /// </summary>
        public float LengthSquared
        {
            get { return X * X + Y * Y + Z * Z + W * W; }
        }


        /// <summary>
        /// Normalises a Vector4f so that its length is 1. Throws a MathsException
        /// if an attempt is made to normalise a zero-length Vector.
        /// </summary>
        public void Normalize()
        {
            float fLength = this.Length;

            // Exact zero test; a very small but nonzero length still divides and can give huge
            // components.
            if (Length == 0)
            {   throw new MathsException("Trying to normalise a zero-length Vector4f"); }

            X /= fLength; Y /= fLength; Z /= fLength; W /= fLength;
        }

        /// <summary>
        /// Calculates the dot product of this vector with another. The result is returned.
        /// </summary>
        /// <param name="rhs">Other Vector4f</param>
        public float DotProduct(Vector4f rhs)
        {
            return X * rhs.X + Y * rhs.Y + Z * rhs.Z + W * rhs.W;
        }

        /// <summary>
        /// Sets the vector to the 0 vector
        /// </summary>
        public void SetZero()
        {
            X = 0; Y = 0; Z = 0; W = 0;
        }

        /// <summary>
        /// direction of this Vector in just the X and Y directions in Radians anti-clockwise.
        /// Setting this makes the vector a unit vector in that direction, with zero Z and W values.
        /// </summary>
        public float Direction
        {
            // Normalising first has no effect on Atan2's angle but makes a zero vector throw
            // MathsException rather than return 0.
            get { Vector4f tmp = new Vector4f(this);tmp.Normalize();return (float)System.Math.Atan2(tmp.Y, tmp.X); }
            // Overwrites Z and W with zero and forces length 1, whatever the previous magnitude.
            set { mX = (float)System.Math.Cos(value); mY = (float)System.Math.Sin(value); mZ = 0; mW = 0; }
        }

        /// <summary>
        /// Casts to a Vector2f, ignoring the Z and W values. 
        /// </summary>
        public static explicit operator Vector2f(Vector4f vec3)
        {
            return new Vector2f(vec3.X, vec3.Y);
        }

        /// <summary>
        /// Casts from a Vector2f to a Vector4f with zero Z and W values.
        /// </summary>
        public static explicit operator Vector4f(Vector2f vec2)
        {
            return new Vector4f(vec2.X, vec2.Y, 0.0f, 0.0f);
        }

        /// <summary>
        /// Converts from a Vector3f to a Vector4f. W is zero.
        /// </summary>
        public static explicit operator Vector4f(Vector3f vec3)
        {
            return new Vector4f(vec3.X, vec3.Y, vec3.Z, 0.0f);
        }

        // ---- For internal use by this library


        internal Vector4f Transform(Matrix xform)
        {
            // Treats the vector as a column and multiplies by xform on the left, row index first.
            return new Vector4f(xform[0, 0] * X + xform[0, 1] * Y + xform[0, 2] * Z + xform[0, 3] * W,
                                xform[1, 0] * X + xform[1, 1] * Y + xform[1, 2] * Z + xform[1, 3] * W,
                                xform[2, 0] * X + xform[2, 1] * Y + xform[2, 2] * Z + xform[2, 3] * W,
                                xform[3, 0] * X + xform[3, 1] * Y + xform[3, 2] * Z + xform[3, 3] * W
                                );
        }

        internal static void UnitTests()
        {
            Vector4f testVector = Vector4f.UnitX.Transform(Matrix.MakeRotation(Vector3f.UnitY, (float)(System.Math.PI / 2.0f)));
        }

		
		private bool Equals(Vector4f rhs, float tolerance)
		{
			// Strict less-than: a difference exactly equal to tolerance counts as unequal.
			return (System.Math.Abs(X - rhs.X) < tolerance &&
				System.Math.Abs(Y - rhs.Y) < tolerance &&
				System.Math.Abs(Z - rhs.Z) < tolerance &&
				System.Math.Abs(W - rhs.W) < tolerance);
		}
    }


}
