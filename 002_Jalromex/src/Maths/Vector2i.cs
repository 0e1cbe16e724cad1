using System;

namespace Jalromex.Maths
{
	/// <summary>
	/// Implementation of basic Vector (int based), e.g. screen and grid positions
	/// </summary>
	public struct Vector2i
	{
		private int mX;
		private int mY;

		/// <summary>
		/// X property accesor
		/// </summary>
		public int X
		{
			get { return mX; }
			set { mX = value; }
		}
		/// <summary>
		/// Y property accessor
		/// </summary>
		public int Y
		{
			get { return mY; }
			set { mY = value; }
		}

		public Vector2i(int x, int y)
		{
			mX = x;
			mY = y;
		}

		public float Length
		{
			get { return (float)Math.Sqrt(mX * mX + mY * mY); }
		}

		#region Operator overloads
		public static Vector2i operator +(Vector2i lhs, Vector2i rhs)
		{
			return new Vector2i(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}
		public static Vector2i operator -(Vector2i lhs, Vector2i rhs)
		{
			return new Vector2i(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}
		public static bool operator ==(Vector2i lhs, Vector2i rhs)
		{
			return lhs.mX == rhs.mX && lhs.mY == rhs.mY;
		}
		public static bool operator !=(Vector2i lhs, Vector2i rhs)
		{
			return !(lhs == rhs);
		}
		public override bool Equals(object obj)
		{
			return obj is Vector2i && this == (Vector2i)obj;
		}
		public override int GetHashCode()
		{
			return mX ^ (mY << 16);
		}
		/// <summary>
		/// Vector2i and System.Drawing.Point hold the same values, so each converts to the other
		/// </summary>
		public static implicit operator System.Drawing.Point(Vector2i vec)
		{
			return new System.Drawing.Point(vec.X, vec.Y);
		}
		public static implicit operator Vector2i(System.Drawing.Point point)
		{
			return new Vector2i(point.X, point.Y);
		}
		#endregion Operator overloads
	}
}
