/*
 * Builds textures one pixel per call to Iterate. TextureGenerator creates a 32-bit surface on the
 * given texture resource and walks mX along a row, then wraps to the next mY. Its step total is
 * the whole image, or a quarter of it when xy symmetry is on. GlowGenerator renders a radial glow.
 * Each step measures the current pixel's distance from the centre, turns that distance into a grey
 * colour with an alpha value, and writes the colour to the pixel and its three mirror images. It
 * then hands over to the base class to advance.
 */
using System;
using SdlDotNet.Graphics;
using System.Drawing;
using Color = System.Drawing.Color;



namespace Eufloria.Generation
{
    class TextureGenerator : Generator
    {
        protected int mWidth;
        protected int mHeight;
        protected int mX = 0, mY = 0;
        protected Surface mSurface;
        protected float mHalfWidth;
        protected float mHalfHeight;
        protected bool mXYSymmetry;
        protected TextureResource mTexture;

        public TextureGenerator(ref TextureResource t, int width, int height, bool xysymmetry)
            : base((xysymmetry ? width / 2 * (height / 2) : width * height),t.Name)
        {
            mTexture = t;
            mXYSymmetry = xysymmetry;
            mWidth = width;
            mHeight = height;
            mHalfWidth = width / 2;
            mHalfHeight = height / 2;
            // The masks put red in the lowest byte and alpha in the highest. The new surface is
            // stored on the resource as well as kept here, so the caller's texture holds the
            // pixels being drawn.
            t.Surface = new SdlDotNet.Graphics.Surface(mWidth, mHeight, 32, 0x000000FF, 0x0000FF00, 0x00FF0000, unchecked((int)0xFF000000));
            mSurface = t.Surface;
        }

        public override bool Iterate()
        {
            bool complete = base.Iterate();
            mX++;
            // Under symmetry a row wraps at half the width, matching the quartered step total;
            // width 64 gives 32 columns per row.
            if (mX == (mXYSymmetry?mWidth/2:mWidth))
            {
                mX = 0;
                mY++;
            }

            return complete;
        }

    }

    class GlowGenerator : TextureGenerator
    {
        int mCol;
        float mInvDistStrength;
        float mGlowRad;
        bool mCentrePixel;
        float mSinFalloff;
        float mCosBrightness;
        float mMinRad;
        /// <summary>
        /// This overload adds a minimum radius. The other overload leaves mMinRad at 0, and since
        /// dist is never negative, every pixel then passes the dist &gt;= mMinRad test.
        /// </summary>
        public GlowGenerator(ref TextureResource t, int width, int height, int col, float invDistStrength, float glowRadMul, bool centrePixel, float sinFalloff, float cosBrightness,float minrad)
            : this(ref t, width, height, col, invDistStrength, glowRadMul, centrePixel, sinFalloff, cosBrightness)
        {
            mMinRad = minrad;
        }
        public GlowGenerator(ref TextureResource t, int width, int height, int col, float invDistStrength, float glowRadMul, bool centrePixel, float sinFalloff, float cosBrightness)
            : base(ref t, width, height, false)
        {
            mCosBrightness = cosBrightness;
            mSinFalloff = sinFalloff;
            mCentrePixel = centrePixel;
            mGlowRad = glowRadMul;
            mCol = col;
            mInvDistStrength = invDistStrength;
        }
        public override bool Iterate()
        {
            // The surface is locked only when SDL reports that pixel writes need it, and it is
            // unlocked again before the step advances.
            if (mSurface.MustLock) { mSurface.Lock(); }
            float x = mHalfWidth - mX, y = mHeight / 2 - mY;
            // dist is the pixel's distance from the centre scaled by mGlowRad. A pixel 3 across
            // and 4 up from the centre, with mGlowRad 2, gives 5 * 2 = 10.
            float dist=(float)Math.Sqrt(x*x+y*y)*mGlowRad;
            if (dist >= mMinRad)
            {
                float glow;
                float invdiststrength = mInvDistStrength;
                // Glow falls off as 1/dist and is capped at 1. At the exact centre dist is 0, and
                // mCentrePixel then replaces the strength factor with 1.
                if (dist > 0)
                {
                    glow = 1.0f / dist;
                }
                else
                {
                    if (mCentrePixel) { invdiststrength = 1; }
                    glow = 1.0f;
                }
                if (glow > 1.0f) { glow = 1.0f; }
                int c;
                float boost = 1.0f;
                // a maps dist from 0 to the half width onto 0 to pi/2. The sine term makes boost
                // fall from mSinFalloff at the centre to 0 at the edge, and boost is forced to 0
                // past the half width.
                float a=(float)(dist/mHalfWidth*Math.PI*0.5);
                if (mSinFalloff > 0)
                {
                    boost = (float)(1.0f - Math.Sin(a))*mSinFalloff;
                    if (boost < 0 || dist>mHalfWidth) { boost = 0; }
                }
                c = (int)(invdiststrength * glow * 255 * boost);
                // The cosine option adds boost * 255 inside the quarter turn. With mSinFalloff at
                // 0, boost stays 1, so this adds 255 and the clamp makes the pixel fully opaque.
                // The clamped c becomes the alpha over a grey of level mCol.
                if (mCosBrightness > 0 && a <(Math.PI*0.5)) { c += (int)(boost * 255); }
                if (c > 255) { c = 255; }
                if (c < 0) { c = 0; }
                Color col = Color.FromArgb(c, mCol, mCol, mCol);
                // The value is written to the pixel and its mirrors across both axes; in a 64 by
                // 64 surface, (2,3) also sets (61,3), (61,60) and (2,60).
                mSurface.Draw(new Point(mX, mY), col);
                mSurface.Draw(new Point(mWidth - mX - 1, mY), col);
                mSurface.Draw(new Point(mWidth - mX - 1, mHeight - mY - 1), col);
                mSurface.Draw(new Point(mX, mHeight - mY - 1), col);
            }
            if (mSurface.MustLock) { mSurface.Unlock(); }
            // The base step runs after drawing, so mX and mY name the pixel just written during
            // this call.
            return base.Iterate();
        }


    }

}
