/*
 * Draws a rectangle with soft, rounded edges into a texture, one pixel per call of Iterate. Alpha
 * fades with distance from an inner rectangle inset by the border. Each call colours the current
 * mX, mY and writes that colour to all four mirrored positions. It then lets the base
 * TextureGenerator advance the position and report whether to continue.
 */
using System.Drawing;
using Jalromex.Maths;
using Jalromex.Core;

namespace Eufloria.Generation
{
    class CurvedRectGenerator : TextureGenerator
    {
        private float mMinRadius;
        private float mMaxRadius;
        private float mBorder;
        private ColorF mColour;

        public CurvedRectGenerator(ref TextureResource t, int width, int height, float border, float minradius, float maxradius, ColorF col)
            : base(ref t, width, height, true)
        {
            mMinRadius = minradius;
            mMaxRadius = maxradius;
            mBorder = border;
            mColour = col;
        }

        public override bool Iterate()
        {
            // The surface is locked around the draws when it requires it, and unlocked before
            // handing back to the base.
            if (mSurface.MustLock)
            {
                mSurface.Lock();
            }

            RectangleF rect = new RectangleF(mBorder, mBorder, mWidth - 2 * mBorder, mHeight - 2 * mBorder);
            Vector2f xy = new Vector2f(mX, mY);

            // perc is 1 up to mMinRadius from the inner rectangle, 0 beyond mMaxRadius and linear
            // between. With min 4, max 12 and distance 8 it is (8 - 4) / 8 = 0.5.
            float rad = xy.DistanceTo(rect);
            float perc;
            if (rad > mMaxRadius)
                perc = 0;
            else if (rad > mMinRadius)
                perc = ((mMaxRadius - mMinRadius) - (rad - mMinRadius)) / (mMaxRadius - mMinRadius);
            else
                perc = 1;

            // Alpha scales that fraction by the colour's own alpha, giving 0 to 255.
            int alpha = (int)(perc * 255 * mColour.A);

            Color c = Color.FromArgb(alpha, mColour.GetColor());

            // Mirrored writes make the result symmetric about both centre lines, so only one
            // quadrant's positions need to be visited.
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
