/*
 * Draws a white ring whose alpha peaks along an ellipse of the target radius and falls off with
 * the inverse square of the distance from it. Each Iterate computes one pixel and mirrors that
 * colour into all four quadrants.
 */
using System;
using Jalromex;
using System.Drawing;
using Jalromex.Core;

namespace Eufloria.Generation
{
    class RingGenerator : TextureGenerator
    {
        private float mTargetRadius;
        private float mGlowRadius;
        private float mYScale;
        private float mXScale;

        public RingGenerator(ref TextureResource t, int width, int height, float targetRadius, float glowRadius, float yScale, float xScale)
            : base(ref t, width, height, true)
        {
            mYScale = yScale;
            mXScale = xScale;
            mTargetRadius = targetRadius;
            mGlowRadius = glowRadius;
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();
            int a;
            int val = 255;

            float value;

            // Dividing by the scales stretches the circle into an ellipse. All distances below are
            // measured in these scaled units.
            float nx = (mHalfWidth - mX) / mXScale;
            float ny = (mHeight / 2 - mY) / mYScale;

            float dist = (float)Math.Sqrt(nx * nx + ny * ny);

            // This is the distance from the ring line itself, not from the centre, so the glow
            // spreads both inward and outward.
            dist = Math.Abs(mTargetRadius - dist);

            if (dist > mGlowRadius)
            {
                value = 0f;
            }
            else
            {
                // Within 1 unit of the ring, alpha is full. Beyond that it is 1/d², so d = 2 gives
                // 0.25, an alpha of 63. Past glowRadius, alpha is zero.
                if (dist > 1f)
                {
                    value = 1f / (dist * dist);
                }
                else
                {
                    value = 1f;
                }
            }

            a = (int)(value * 255);
            
            Color c = Color.FromArgb(a, val, val, val);

            mSurface.Draw(new Point(mX, mY), c);
            // Mirror positions: with width 64 and mX 10, the reflected column is 53. Rows mirror
            // the same way through mHeight.
            mSurface.Draw(new Point(mWidth - mX - 1, mY), c);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), c);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), c);


            if (mSurface.MustLock)
                mSurface.Unlock();

            return base.Iterate();
        }
    }
}
