/*
 * A 4×4 float matrix stored as 16 values in row-major order, where [row, column] maps to row * 4 +
 * column. New instances start as identity through the field initializer. The product builds a new
 * matrix, while Concat, Rotate and the axis setters change the matrix in place. Data and ToArray
 * hand out the live array, so any writes through them change the matrix itself.
 */
using System;

namespace Jalromex.Maths
{
    public class Matrix
    {
        /// <summary>
        /// The array is public and is exposed directly by Data and ToArray, not as a copy.
        /// </summary>
        public float[] mData = { 
            1.0f,0.0f, 0.0f, 0.0f, 
            0.0f,1.0f, 0.0f, 0.0f, 
            0.0f,0.0f, 1.0f, 0.0f,
            0.0f,0.0f, 0.0f, 1.0f
        };

	    /// <summary>
	    /// A single shared instance; changes made through its Data, indexers or Concat affect every
	    /// user of Identity.
	    /// </summary>
	    static public Matrix Identity = new Matrix(new float[] { 
                            1,0,0,0, 
                            0,1,0,0, 
                            0,0,1,0,
                            0,0,0,1
                    });

        public float[] Data { get { return mData; } }

        public Matrix()
        {

        }

        public Matrix(Matrix m)
        {
            Set(m);
        }

        ///<summary>Initialise array in row-major order, with float m[16]</summary>
        public Matrix(float[] m)
        {
            // Only the first 16 entries are read; a shorter array throws IndexOutOfRangeException.
            for (int i = 0; i < 16; i++)
            {
                mData[i] = m[i];
            }
        }

        private void Set(Matrix result)
        {
            for (int i = 0; i < 16; i++)
            {
                mData[i] = result.mData[i];
            }
        }

        ///<summary>Sets the matrix to a an identity matrix</summary>
        public void SetIdentity()
        {
            // Writes all 16 entries, so any earlier contents are fully replaced.
            mData[0] = 1.0f;
            mData[4] = 0.0f;
            mData[8] = 0.0f;
            mData[12] = 0.0f;

            mData[1] = 0.0f;
            mData[5] = 1.0f;
            mData[9] = 0.0f;
            mData[13] = 0.0f;

            mData[2] = 0.0f;
            mData[6] = 0.0f;
            mData[10] = 1.0f;
            mData[14] = 0.0f;

            mData[3] = 0.0f;
            mData[7] = 0.0f;
            mData[11] = 0.0f;
            mData[15] = 1.0f;
        }

        ///<summary>Sets the translation part of the matrix</summary>
        public void LoadTranslation(Vector3f translation)
        {
            // Writes row 3, columns 0–2, and leaves the rest of the matrix unchanged.
            mData[12] = translation.X;
            mData[13] = translation.Y;
            mData[14] = translation.Z;
        }

        ///<summary>Multiplies a matrix by another matrix</summary>
        ///<param name="b">Another matrix</param>
        ///<returns>the multiplied matrix</returns>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix result = new Matrix();
            for (int rowa = 0; rowa < 4; rowa++)
            {
                for (int colb = 0; colb < 4; colb++)
                {
                    // Standard product: entry (r, c) is row r of a dotted with column c of b; both
                    // inputs are left unchanged.
                    result[rowa, colb] =
                        a[rowa, 0] * b[0, colb] +
                        a[rowa, 1] * b[1, colb] +
                        a[rowa, 2] * b[2, colb] +
                        a[rowa, 3] * b[3, colb];
                }
            }
            return result;
        }

        ///<summary>Appends a matrix to the back of this one</summary>
        public Matrix Concat(Matrix b)
        {
            // The matrix becomes this × b with b on the right, and this is returned so that calls
            // can be chained.
            Matrix result = this * b;
            Set(result);
            return this;
        }

        public float this[int i]
        {
            // A raw index into the 16-value array, with no row/column mapping.
            get { return mData[i]; }
            set { mData[i] = value; }
        }

        /// (row, column)
        public float this[int i, int j]
        {
            get { return mData[i * 4 + j]; }
            set { mData[i * 4 + j] = value; }
        }


        /// <summary>
        /// Overwrites all 16 entries with a rotation of angle radians about axis; the formula
        /// assumes a unit-length axis. For example, axis (0,0,1) at π/2 gives c = 0 and s = 1, so
        /// row 0 becomes (0,1,0,0) and row 1 becomes (-1,0,0,0).
        /// </summary>
        public void Rotate(Vector3f axis, float angle)
        {
            float x = axis.X;
            float y = axis.Y;
            float z = axis.Z;

            // the cos value
            float c = (float)Math.Cos(angle);

            // the sin value
            float s = (float)Math.Sin(angle);

            this[0, 0] = x * x * (1 - c) + c;
            this[0, 1] = x * y * (1 - c) + z * s;
            this[0, 2] = x * z * (1 - c) - y * s;
            this[0, 3] = 0.0f;
            this[1, 0] = y * x * (1 - c) - z * s;
            this[1, 1] = y * y * (1 - c) + c;
            this[1, 2] = y * z * (1 - c) + x * s;
            this[1, 3] = 0.0f;
            this[2, 0] = z * x * (1 - c) + y * s;
            this[2, 1] = z * y * (1 - c) - x * s;
            this[2, 2] = z * z * (1 - c) + c;
            this[2, 3] = 0.0f;
            this[3, 0] = 0.0f;
            this[3, 1] = 0.0f;
            this[3, 2] = 0.0f;
            this[3, 3] = 1.0f;
        }

		public Vector3f RightAxis
		{
			get
			{
				// The axis properties read and write columns 0, 1 and 2 over rows 0–2.
				return new Vector3f(this[0, 0], this[1, 0], this[2, 0]);
			}
			set
			{
				this[0, 0] = value.X;
				this[1, 0] = value.Y;
				this[2, 0] = value.Z;
			}
		}

		public Vector3f UpAxis
		{
			get
			{
				return new Vector3f(this[0, 1], this[1, 1], this[2, 1]);
			}
			set
			{
				this[0, 1] = value.X;
				this[1, 1] = value.Y;
				this[2, 1] = value.Z;
			}
		}

		public Vector3f ForwardAxis
		{
			get
			{
				return new Vector3f(this[0, 2], this[1, 2], this[2, 2]);
			}
			set
			{
				this[0, 2] = value.X;
				this[1, 2] = value.Y;
				this[2, 2] = value.Z;
			}
		}

		public float[] ToArray()
		{
			return mData;
		}

        public void ConcatRotation(Vector3f axis, float angle)
        {
            // The matrix becomes this × rotation.
            Matrix m = MakeRotation(axis, angle);
            Concat(m);
        }

        static public Matrix MakeRotation(Vector3f axis, float angle)
        {
            Matrix rotation = new Matrix();
            rotation.Rotate(axis, angle);
            return rotation;
        }

	}
}
