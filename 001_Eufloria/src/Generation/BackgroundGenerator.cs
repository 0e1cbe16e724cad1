/*
 * Fills a background texture one pixel value per Iterate call and mirrors it into all four
 * quadrants. The value grows with distance from the centre along a clamped cosine. The base
 * class's Iterate moves the mX and mY cursor and decides what to return.
 */
using System.Drawing;

namespace Eufloria.Generation
{
    class BackgroundGenerator : TextureGenerator
    {
        public BackgroundGenerator(ref TextureResource t, int width, int height) :
            base(ref t, width, height, true)
        {
        }

        #region implementation

        public override bool Iterate()
        {
            if (mSurface.MustLock) mSurface.Lock();

            int b;
            int g = 0;
            int r = 0;
            float mod;

            // Scaling the distance by 0.7 widens the curve. At the centre mod is 1 and b is 0.
            // Where the scaled length reaches mHalfWidth, cos(π/2) is 0 and b reaches 255. Farther
            // out the clamp holds b at 255.
            float dx = mHalfWidth - mX;
            float dy = mHeight / 2 - mY;
            float length = (float)System.Math.Sqrt((float)(dx * dx + dy * dy));

            const float power = 0.7f;

            length *= power;

            mod = (float)System.Math.Cos(length / (float)mHalfWidth * System.Math.PI * 0.5);

            if (mod < 0) mod = 0;

            b = (int)((1.0f - mod) * 255.0f);

            // FromArgb's first argument is alpha, so b sets opacity over black: the centre is
            // clear and the edges are opaque.
            Color color = Color.FromArgb(b, g, g, r);
            // One computed value is written to four mirrored points: (x, y), (w-1-x, y), (w-1-x,
            // h-1-y) and (x, h-1-y).
            mSurface.Draw(new Point(mX, mY), color);
            mSurface.Draw(new Point(mWidth - mX - 1, mY), color);
            mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), color);
            mSurface.Draw(new Point(mX, mHeight - mY - 1), color);

            if (mSurface.MustLock) mSurface.Unlock();

            return base.Iterate();
        }
        #endregion // implementation
    }
}
