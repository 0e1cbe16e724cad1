using System;
using Jalromex.Core;

namespace Jalromex.Maths
{
    /// <summary>
    /// A rotation Quaternion
    /// </summary>
    public struct Quaternion
    {
        private float mX;
        private float mY;
        private float mZ;
        private float mW;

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

        // Construction
        public Quaternion(float x, float y, float z, float w)
        {
            mX = x;
            mY = y;
            mZ = z;
            mW = w;
        }

        /// <summary>
        /// Constructs a quaternion from the given Vector4f
        /// </summary>
        /// <param name="vec4">The source Vector4f to base
        /// the Quaternion on.</param>
        public Quaternion(Vector4f vec4)
        {
            mX = vec4.X;
            mY = vec4.Y;
            mZ = vec4.Z;
            mW = vec4.W;
        }

        /// <summary>
        /// Returns an identity Quaternion (a Quaternion with
        /// no rotations)
        /// </summary>
        public static Quaternion Identity
        {
            get { return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); }
        }

        /// <summary>
        /// Slerps two Quaternions.
        /// </summary>
        /// <param name="a">The start quaterion.</param>
        /// <param name="b">The end quaternion.</param>
        /// <param name="t">How far you want to slerp.</param>
        /// <returns>A quaternion representing the slerpd result.</returns>
        public static Quaternion Slerp(ref Quaternion a, ref Quaternion b, float t)
        {
            // The inputs are passed by ref only to avoid copying and are never written to.
            Quaternion quat;
            quat = new Quaternion();
            float omega = 0.0f;

            float cosom = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
            float sinom = 0;
            float scale0 = 0;
            float scale1 = 0;

            // When a and b are almost opposite (cosom near -1), the angle between them is
            // undefined, so the else branch blends towards a quaternion at right angles to b
            // instead.
            if ((1.0f + cosom) > Utils.EPSILON)
            {
                // When a and b are almost equal, sin(omega) is near zero and dividing by it would
                // blow up; plain linear weights give nearly the same result there.
                if ((1.0f - cosom) > Utils.EPSILON)
                {
                    // omega is the angle between the two 4D vectors; the sine weights keep the
                    // result on the unit sphere for unit inputs, e.g. t = 0.5 with omega = 90
                    // degrees gives both weights about 0.707.
                    omega = (float)System.Math.Acos(cosom);
                    sinom = (float)System.Math.Sin(omega);
                    // At t = 0 this gives scale0 = 1 and scale1 = 0, so the result is exactly a;
                    // at t = 1 it is exactly b.
                    scale0 = (float)System.Math.Sin((1.0f - t) * omega) / sinom;
                    scale1 = (float)System.Math.Sin(t * omega) / sinom;
                }
                else
                {
                    scale0 = 1.0f - t;
                    scale1 = t;

                }

                // The result is not renormalised, so in the linear branch its length can drift
                // slightly below 1 for unit inputs.
                quat.X = scale0 * a.X + scale1 * b.X;
                quat.Y = scale0 * a.Y + scale1 * b.Y;
                quat.Z = scale0 * a.Z + scale1 * b.Z;
                quat.W = scale0 * a.W + scale1 * b.W;
            }
            else
            {
                // (-b.Y, b.X, -b.W, b.Z) has a zero dot product with b, so it is perpendicular to
                // b and gives a well defined path.
                quat.X = -b.Y;
                quat.Y = b.X;
                quat.Z = -b.W;
                quat.W = b.Z;

                // The weights run over a quarter turn, so t = 0 gives a and t = 1 gives the
                // perpendicular quaternion.
                scale0 = (float)System.Math.Sin((1.0f - t) * System.Math.PI / 2);
                scale1 = (float)System.Math.Sin(t * System.Math.PI / 2);

                quat.X = scale0 * a.X + scale1 * quat.X;
                quat.Y = scale0 * a.Y + scale1 * quat.Y;
                quat.Z = scale0 * a.Z + scale1 * quat.Z;
                quat.W = scale0 * a.W + scale1 * quat.W;
            }

            return quat;
        }

        /// <summary>
        /// Creates a new Quaternion from the given rotational matrix
        /// </summary>
        /// <param name="rotMatrix">The matrix to create the Quaternion from.</param>
        public Quaternion(Matrix rotMatrix)
            : this()
        {
            
            // Algorithm in Ken Shoemake's article in 1987 SIGGRAPH course ONTES
            float qw = 0;
            Vector4f quat = Vector4f.Zero;
            // The trace of the upper 3x3 block equals 4w^2 - 1 for a pure rotation, so a positive
            // trace means |w| > 1/2 and w can be taken from it with good precision.
            float trace = rotMatrix[0, 0] + rotMatrix[1, 1] + rotMatrix[2, 2];

            if (trace > 0.0f)
            {	// |w| > 1/2,
                // This is 2w, e.g. for the identity the trace is 3, so qw = 2 and w = 1.
                qw = (float)System.Math.Sqrt(trace + 1.0f);  // 2w
                quat.W = qw * 0.5f;
                // Reused as 1/(4w), so each off-diagonal difference below yields one component
                // directly.
                qw = 0.5f / qw;  // 1/4w
                quat.X = (rotMatrix[1, 2] - rotMatrix[2, 1]) * qw;  
                quat.Y = (rotMatrix[2, 0] - rotMatrix[0, 2]) * qw;  
                quat.Z = (rotMatrix[0, 1] - rotMatrix[1, 0]) * qw; 
            }
            else
            {
                // |w| <= 1/2
                int[] nextAxis = { 1, 2, 0 };
                int i = 0, j = 0, k = 0;

                // Pick the largest diagonal entry so the square root below is of the largest
                // component and the divisions that follow stay well conditioned.
                if (rotMatrix[1, 1] > rotMatrix[0, 0]) i = 1;

                if (rotMatrix[2, 2] > rotMatrix[i, i]) i = 2;

                // j and k are the other two axes in cyclic order, e.g. i = 2 gives j = 0 and k =
                // 1.
                j = nextAxis[i];
                k = nextAxis[j];

                qw = (float)System.Math.Sqrt(rotMatrix[i, i] - (rotMatrix[j, j] + rotMatrix[k, k]) + 1.0f);
                // Components are written through the Vector4f indexer, where index 3 is W.
                quat[i] = qw * 0.5f;
                qw = 0.5f / qw;
                quat[3] = (rotMatrix[j, k] - rotMatrix[k, j]) * qw;
                quat[j] = (rotMatrix[i, j] + rotMatrix[j, i]) * qw;
                quat[k] = (rotMatrix[i, k] + rotMatrix[k, i]) * qw;
            }

            // Assigning to this is allowed in a struct constructor; chaining to this() first makes
            // all fields definitely assigned.
            this = new Quaternion(quat);
        }

        /// <summary>
        /// Converts this Quaternion to an Axis Angle
        /// </summary>
        /// <param name="axis">Returned axis</param>
        /// <param name="radians">Returned angle in radians.</param>
        public void ToAxisAngle(
            ref Vector3f axis, 
            ref float radians)
        {
            // For a unit quaternion this equals sin^2 of half the angle, the squared length of the
            // xyz part.
            float scale = 1.0f - (mW * mW);

            // Zero or negative means no rotation (or W was outside [-1, 1]), so a fixed X axis and
            // zero angle are returned rather than dividing by zero.
            if (scale <= 0.0f)
            {
                axis.X = 1.0f;
                axis.Y = axis.Z = 0.0f;
                radians = 0;
            }
            else
            {
                float inv = 1.0f / (float)System.Math.Sqrt(scale);

                axis.X = mX * inv;
                axis.Y = mY * inv;
                axis.Z = mZ * inv;

                // Acos gives half the angle, so the returned angle lies in [0, 2*pi] for W in [-1,
                // 1].
                radians = 2.0f * (float)System.Math.Acos(mW);
            }
        }

        /// <summary>
        /// Converts a Quaernion into a 4 by 4 rotational matrix
        /// </summary>
        public Matrix ToMatrix4()
        {
            // Doubled components let every matrix entry below be formed with one multiply each,
            // e.g. xx2 = 2x^2.
            float x2 = mX + mX;
            float y2 = mY + mY;
            float z2 = mZ + mZ;

            float xx2 = mX * x2;
            float xy2 = mX * y2;
            float xz2 = mX * z2;

            float yy2 = mY * y2;
            float yz2 = mY * z2;
            float zz2 = mZ * z2;

            float wx2 = mW * x2;
            float wy2 = mW * y2;
            float wz2 = mW * z2;

            // The result assumes a unit quaternion; a non-unit input scales and skews the matrix.
            Matrix result = new Matrix();
            result[0, 0] = 1.0f - (yy2 + zz2);
            // Entries are laid out with the rotated X axis in row 0, so the transpose would give
            // the inverse rotation.
            result[0, 1] = xy2 + wz2;
            result[0, 2] = xz2 - wy2;
            result[0, 3] = 0f;

            result[1, 0] = xy2 - wz2;
            result[1, 1] = 1.0f - (xx2 + zz2);
            result[1, 2] = yz2 + wx2;
            result[1, 3] = 0f;

            result[2, 0] = xz2 + wy2;
            result[2, 1] = yz2 - wx2;
            result[2, 2] = 1.0f - (xx2 + yy2);
            result[2, 3] = 0f;

            // Translation is zero and [3,3] is 1, so the matrix is a pure rotation in homogeneous
            // form.
            result[3, 0] = 0f;
            result[3, 1] = 0f;
            result[3, 2] = 0f;
            result[3, 3] = 1f;

            return result;
        }

        /// <summary>
        /// Concatenates two Quaternions.
        /// </summary>
        /// <param name="q1">The first Quaternion</param>
        /// <param name="q2">The second Quaternion</param>
        /// <returns>The product of the multiplication between
        /// Quaternion <i>q1</i> and <i>q2</i>.</returns>
        public static Quaternion operator *(Quaternion q1, Quaternion q2)
        {
            // Quaternion multiplication is not commutative: q1 * q2 and q2 * q1 differ unless both
            // rotate about the same axis.
            float qw = q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z;
            float qx = q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y;
            float qy = q1.W * q2.Y + q1.Y * q2.W + q1.Z * q2.X - q1.X * q2.Z;
            float qz = q1.W * q2.Z + q1.Z * q2.W + q1.X * q2.Y - q1.Y * q2.X;
            
            return new Quaternion(qx, qy, qz, qw);
        }

        /// <summary>
        /// Normalizes this Quaternion.
        /// </summary>
        /// <returns></returns>
        public Quaternion Normalize()
        {
            // Normalize changes this value in place and also returns a copy, so calling it on a
            // local or field updates that variable.
            float magnitude = (float)System.Math.Sqrt(W * W + X * X + Y * Y + Z * Z);

            // Check for bad length to avoid divide by zero.
            if (magnitude == 0f)
            {
                W = 1f;
                X = Y = Z = 0f;
            }
            else
            {
                float normalizeFactor = 1f / magnitude;
                W *= normalizeFactor;
                X *= normalizeFactor;
                Y *= normalizeFactor;
                Z *= normalizeFactor;
            }

            return this;
        }

        /// <summary>
        /// Creates a Quaternion based upon a rotation about an arbitrary axis
        /// setting the angle of rotation about each of 
        /// the three orthogonal planes.
        /// </summary>
        /// <param name="up">This axis to rotate about.</param>
        /// <param name="yaw">The angle of yaw.</param>
        /// <param name="right">The axis to rotate about.</param>
        /// <param name="pitch">The angle of pitch.</param>
        /// <param name="forward">The axis to rotate about.</param>
        /// <param name="roll">The angle of roll.</param>
        /// <returns>The Quaternion created from the given yaw, pitch and row angles.</returns>
        public static Quaternion CreateFromYawPitchRoll(Vector3f up, float yaw,
            Vector3f right, float pitch, Vector3f forward, float roll)
        {
            float sy = (float)System.Math.Sin(yaw * 0.5f);
            Quaternion qx = new Quaternion(up.X * sy, up.Y * sy, up.Z * sy, (float)System.Math.Cos(yaw * 0.5f));
            qx.Normalize();
            float sp = (float)System.Math.Sin(pitch * 0.5f);
            Quaternion qy = new Quaternion(right.X * sp, right.Y * sp, right.Z * sp, (float)System.Math.Cos(pitch * 0.5f));
            qy.Normalize();
            float sr = (float)System.Math.Sin(roll * 0.5f);
            Quaternion qz = new Quaternion(forward.X * sr, forward.Y * sr, forward.Z * sr, (float)System.Math.Cos(roll * 0.5f));
            qz.Normalize();

            // build Quaternion from the 3 rotations:
            Quaternion qFinal = qx * qy * qz;

            // The product of unit quaternions is unit in exact maths; this removes rounding drift.
            qFinal.Normalize();

            return qFinal;
        }
    }
}
