/*
 * Renders one pixel of a soft-edged white disc per Iterate call into the base generator's surface,
 * treating (mX, mY) as the current pixel. The pixel is measured from the centre with separate X
 * and Y scales, so unequal scales give an ellipse. Its alpha is derived from that distance, and
 * the colour is written at four mirror-image positions.
 */
using System;
using System.Drawing;
using Jalromex.Maths;
using Jalromex;

namespace Eufloria.Generation
{
    class FilledCircleGenerator : TextureGenerator
    {
        float mMinRadius, mMaxRadius;
        float mYScale;
        float mXScale;

        public FilledCircleGenerator(ref TextureResource t, int width, int height, float minradius, float maxradius, float yScale, float xScale)
            : base(ref t, width, height, true)
        {
            mYScale = yScale;
            mXScale = xScale;
            mMinRadius = minradius;
            mMaxRadius = maxradius;
        }

        /// <summary>
        /// Locking only when the surface requires it; the matching Unlock comes after all four
        /// draws.
        /// </summary>
        public override bool Iterate()
        {
            if (mSurface.MustLock)
            {
                mSurface.Lock();
            }

            int alpha;
            int col = 255;
            float a;

            #region Get Point and flip it around the centre
            float nx = (float)(mHalfWidth - mX) / mXScale;
            float ny = ((float)(mHeight / 2) - mY) / mYScale;
            #endregion


            // Alpha is full inside mMinRadius, zero beyond mMaxRadius, and falls linearly between
            // them: with radii 10 and 20 and dist 15, a = (10 - 5) / 10 = 0.5, so alpha is 127.
            float dist = (float)Math.Sqrt(nx * nx + ny * ny);
            if (dist > mMaxRadius)
                a = 0;
            else if (dist > mMinRadius)
            {
                a = (mMaxRadius - mMinRadius - (dist - mMinRadius)) / (mMaxRadius - mMinRadius);
            }
            else
                a = 1;

            alpha = (int)(a * 255);

            Color c = Color.FromArgb(alpha, col, col, col);
            // The same colour goes to (mX, mY) and its reflections across the vertical axis, the
            // horizontal axis and both.
            mSurface.Draw(new Point(mX, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), c);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), c);

            if (mSurface.MustLock)
            {
                mSurface.Unlock();
            }

            return base.Iterate();
        }
    }
}
