/*
 * Holds a colour as four float channels, nominally 0 to 1, and converts it to and from
 * System.Drawing.Color, Vector3f, Vector4f and a float array. The arithmetic operators work
 * channel by channel, alpha included, and Lerp is built from them. Values are only limited to 0..1
 * when GetColor turns them back into 8-bit channels.
 */
using System;
using System.Drawing;
using Jalromex.Maths;

namespace Jalromex.Core
{
	/// <summary>
	/// A color, with individual component values for red, green and blue.
	/// </summary>
    public struct ColorF
    {
        float mA;
        float mR;
        float mG;
        float mB;
        public float A { get { return mA; } set { mA = value; } }
        public float R { get { return mR; } set { mR = value; } }
		public float G { get { return mG; } set { mG = value; } }
		public float B { get { return mB; } set { mB = value; } }
		
		/// <summary>
		/// Arguments are in R, G, B, A order, while the fields are declared A, R, G, B.
		/// </summary>
		public ColorF(float r, float g, float b, float a)
        {
            mA = a;
            mR = r;
            mG = g;
            mB = b;
        }

        public ColorF(Color color)
        {
            // Each 8-bit channel maps to 0..1: 255 becomes 1.0 and 128 becomes about 0.502.
            this.mA = (float)color.A / 255.0f;
            this.mR = (float)color.R / 255.0f;
            this.mG = (float)color.G / 255.0f;
            this.mB = (float)color.B / 255.0f;
        }

        public ColorF(Vector3f color)
        {
            // A three-component vector has no alpha, so the colour is made fully opaque.
            this.mA = 1;
            this.mR = color.X;
            this.mG = color.Y;
            this.mB = color.Z;
        }

        public ColorF(Vector4f color)
        {
            this.mA = color.W;
            this.mR = color.X;
            this.mG = color.Y;
            this.mB = color.Z;
        }

        /// <summary>
        /// Alpha is scaled along with the colour channels, so multiplying by 0.5 also halves the
        /// opacity.
        /// </summary>
        public static ColorF operator*(ColorF color, float value)
        {
            return new ColorF(color.R * value, color.G * value, color.B * value, color.A * value);
        }

        public static ColorF operator*(ColorF lhs, ColorF rhs)
        {
            return new ColorF(lhs.R * rhs.R, lhs.G * rhs.G, lhs.B * rhs.B, lhs.A * rhs.A);
        }

        public static ColorF operator-(ColorF lhs, ColorF rhs)
        {
            return new ColorF(lhs.R - rhs.R, lhs.G - rhs.G, lhs.B - rhs.B, lhs.A - rhs.A);
        }

        public static ColorF operator+(ColorF lhs, ColorF rhs)
        {
            return new ColorF(lhs.R + rhs.R, lhs.G + rhs.G, lhs.B + rhs.B, lhs.A + rhs.A);
        }

        /// <summary>
        /// The fields go to Utils.Clamp by ref before scaling, so this call can change the stored
        /// values as well as return a Color. The cast truncates: 0.5 gives 127, not 128.
        /// </summary>
        public Color GetColor()
        {
            Utils.Clamp(ref mA, 0, 1);
            Utils.Clamp(ref mR, 0, 1);
            Utils.Clamp(ref mG, 0, 1);
            Utils.Clamp(ref mB, 0, 1);

            return Color.FromArgb((int)(mA * 255), (int)(mR * 255), (int)(mG * 255), (int)(mB * 255));
        }

        /// <summary>
        /// Shifts the smallest channel to 0 and scales the others by (L + range) / range, where L =
        /// min + 1 - max. Example: (0.2, 0.4, 0.6) has range 0.4 and L 0.6, so the factor is 2.5
        /// and the result is (0, 0.5, 1). A grey colour has range 0 and becomes black.
        /// </summary>
        public void Saturate()
        {
            float minimum = Math.Min(mR, Math.Min(mG, mB)),
                    Maximum = Math.Max(mR, Math.Max(mG, mB));
            float del_Max = Maximum - minimum;

            float L = minimum + (1 - Maximum);
            float saturationFactor = del_Max > 0 ? (L + del_Max) / del_Max : 0;

            // Alpha is left unchanged.
            mR = (((mR - minimum)) * saturationFactor);
            mG = (((mG - minimum)) * saturationFactor);
            mB = (((mB - minimum)) * saturationFactor);
        }
		
		/// <summary>
		/// Returns a copy with the new alpha and leaves this colour unchanged.
		/// </summary>
		public ColorF Transparency(float a)
		{
			return new ColorF(mR, mG, mB, a);
		}
		
		public static ColorF Lerp(ColorF a, ColorF b, float s)
		{
			// Alpha is interpolated too. With s = 0.25, a red of 0 and b red of 1, the result is
			// 0.25. An s outside 0..1 extrapolates, because nothing clamps it here.
			return a + (b - a) * s;
		}

        public static ColorF ColorToColorF(Color col)
        {
            return new ColorF(col);
        }

        /// <summary>
        /// The array order is R, G, B, A.
        /// </summary>
        public float[] ToArrayRGBA()
        {
            float[] array = new float[4];
            array[0] = mR;
            array[1] = mG;
            array[2] = mB;
            array[3] = mA;
            return array;
        }
	}
}
