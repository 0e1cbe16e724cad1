using System;

namespace Jalromex.Maths
{
	/// <summary>
	/// Represents a 3-dimensional vector (float based).
	/// </summary>
	public struct Vector3f
	{
        private float mX;
        private float mY;
        private float mZ;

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

        /// <summary>
        /// Returns a copy Vector2f for the XY values
        /// </summary>
        public Vector2f XY
        {
            get { return new Vector2f(this.X, this.Y); }
        }

        // ----- End Properties ----- //
        // ----- Constructors ----- //
        /// <summary>
        /// Constructor using raw x, y and z values.
        /// </summary>
        public Vector3f(float x, float y, float z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }

        /// <summary>
        /// Constructor using raw x and y values, with zero elevation.
        /// </summary>
        public Vector3f(float x, float y)
        {
            mX = x;
            mY = y;
            mZ = 0;
        }

        /// <summary>
        /// Conversion contructor. Takes a 2D unit vector direction in radians.
        /// </summary>
        public Vector3f(double directionRadians)
        {
            // Builds a unit vector at the given angle in the XY plane; Z is zero.
            mX = (float)System.Math.Cos(directionRadians);
            mY = (float)System.Math.Sin(directionRadians);
            mZ = 0;
        }

        /// <summary>
        /// Copy-constructor - must be explicit, because this is a struct and
        /// we want native behaviour.
        /// </summary>
        /// <param name="rhs">Source Vector to copy</param>
        public Vector3f(Vector3f rhs)
        {
            mX = rhs.mX;
            mY = rhs.mY;
            mZ = rhs.mZ;
        }

        /// <summary>
        /// Conversion constructor. Source vector has a zero Z value
        /// </summary>
        public Vector3f(Vector2f rhs)
        {
            mX = rhs.X;
            mY = rhs.Y;
            mZ = 0f;
        }

        /// <summary>
        /// Conversion constructor, with the Z value given.
        /// </summary>
        public Vector3f(Vector2f rhs, float z)
        {
            mX = rhs.X;
            mY = rhs.Y;
            mZ = z;
        }

        // ----- End Constructors ----- //

        private static Vector3f mZero = new Vector3f(0, 0, 0);
        /// <summary>
        /// Returns a zero-filled vector
        /// </summary>
        public static Vector3f Zero { get { return mZero; } }

        private static Vector3f mUp = new Vector3f(0, 1, 0);
        /// <summary>
        /// Returns a Vector3f pointing upwards (+ve y)
        /// </summary>
        public static Vector3f Up { get { return mUp; } }

        private static Vector3f mRight = new Vector3f(1, 0, 0);
        /// <summary>
        /// Returns a Vector3f pointing right (+ve x)
        /// </summary>
        public static Vector3f Right { get { return mRight; } }

        private static Vector3f mForward = new Vector3f(0, 0, 1);
        /// <summary>
        /// Returns a Vector3f pointing forward (+ve z)
        /// </summary>
        public static Vector3f Forward { get { return mForward; } }

        private static Vector3f mUnitX = new Vector3f(1, 0, 0);
        /// <summary>
        /// Returns a unit Vector3f in the X direction (1, 0, 0)
        /// </summary>
        public static Vector3f UnitX { get { return mUnitX; } }

        private static Vector3f mUnitY = new Vector3f(0, 1, 0);
        /// <summary>
        /// Returns a unit Vector3f in the Y direction (0, 1, 0)
        /// </summary>
        public static Vector3f UnitY { get { return mUnitY; } }

        private static Vector3f mUnitZ = new Vector3f(0, 0, 1);
        /// <summary>
        /// Returns a unit Vector3f in the Z direction (0, 0, 1)
        /// </summary>
        public static Vector3f UnitZ { get { return mUnitZ; } }

        public static Vector3f operator +(Vector3f lhs, Vector3f rhs)
        {   return new Vector3f(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);   }

        public static Vector3f operator -(Vector3f lhs, Vector3f rhs)
        {   return new Vector3f(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);   }

        /// <summary>
        /// Negative of a vector points in the opposite direction
        /// </summary>
        public static Vector3f operator -(Vector3f inVec)
        {   return new Vector3f(-inVec.X, -inVec.Y, -inVec.Z);   }

        public static Vector3f operator *(Vector3f lhs, float rhs)
        {   return new Vector3f(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);   }

        /// <summary>
        /// Division by zero follows float rules and yields infinities or NaN, no exception.
        /// </summary>
        public static Vector3f operator /(Vector3f lhs, float rhs)
        {   return new Vector3f(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs);   }

        /// <summary>
        /// The length of the Vector3f, i.e. System.Math.Sqrt(LengthSquared).
        /// Use LengthSquared for faster comparisons.
        /// </summary>
        public float Length
        {
            get { return (float)System.Math.Sqrt(this.LengthSquared); }
        }

        /// <summary>
        /// The length squared of the Vector, x^2 + y^2 + z^2.
        /// </summary>
        public float LengthSquared
        {
            get { return X * X + Y * Y + Z * Z; }
        }

        /// <summary>
        /// Normalises a Vector3f so that its length is 1. Throws a MathsException
        /// if an attempt is made to normalise a zero-length Vector.
        /// </summary>
        public void Normalize()
        {
            float fLength = this.Length;

            if (fLength == 0)
            {   throw new MathsException("Trying to normalise a zero-length Vector3f"); }

            X /= fLength; Y /= fLength; Z /= fLength;
        }

        /// <summary>
        /// Calculates the dot product of this vector with another. The result is returned.
        /// </summary>
        /// <param name="rhs">Other Vector3f</param>
        public float DotProduct(Vector3f rhs)
        {
            return X * rhs.X + Y * rhs.Y + Z * rhs.Z;
        }

        /// <summary>
        /// Calculates the (right-handed) cross product of this vector with another.
        /// </summary>
        /// <param name="rhs">Other Vector3f</param>
        public Vector3f CrossProduct(Vector3f rhs)
        {
            return new Vector3f(Y * rhs.Z - Z * rhs.Y,
                                Z * rhs.X - X * rhs.Z,
                                X * rhs.Y - Y * rhs.X);
        }

        public static Vector3f CrossProduct(Vector3f lhs, Vector3f rhs)
        {
            return lhs.CrossProduct(rhs);
        }

        /// <summary>
        /// direction of this Vector in just the X and Y directions in Radians anti-clockwise.
        /// A zero vector has no direction and throws a MathsException.
        /// </summary>
        public float Direction
        {
            get { Vector3f tmp = new Vector3f(this); tmp.Normalize(); return (float)System.Math.Atan2(tmp.Y, tmp.X); }
        }

        /// <summary>
        /// Transforms this vector by the matrix, as Vector4f.Transform does with a zero W.
        /// </summary>
        public Vector3f Transform(Matrix xform)
        {
            return new Vector4f(this).Transform(xform).XYZ;
        }

        public static Vector3f Lerp(Vector3f a, Vector3f b, float s)
        {
            return a + (b - a) * s;
        }

        public static Vector3f BezierLerp(Vector3f a, Vector3f b, Vector3f c, float s)
        {
            return Lerp(Lerp(a, b, s), Lerp(b, c, s), s);
        }

        /// <summary>
        /// Casts to a Vector2f, ignoring the Z value.
        /// </summary>
        public static explicit operator Vector2f(Vector3f vec3)
        {
            return new Vector2f(vec3.X, vec3.Y);
        }

        /// <summary>
        /// Casts from a Vector2f to a Vector3f with a zero Z value.
        /// </summary>
        public static explicit operator Vector3f(Vector2f vec2)
        {
            return new Vector3f(vec2.X, vec2.Y, 0.0f);
        }
    }
}
