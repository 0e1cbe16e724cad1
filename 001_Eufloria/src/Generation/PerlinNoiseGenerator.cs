/*
 * Fills a greyscale texture with layered value noise, one pixel per Iterate call at the base
 * generator's current position. The constructor fills seven grids with random values in [0,1);
 * layer i has one sample every 2^(i+1) pixels. GetValue blends bilinearly between neighbouring
 * samples and wraps at the grid edges. Iterate averages all layers, maps the result into the
 * min..max range and writes it as a grey level.
 */
using System;
using System.Drawing;
using Jalromex.Core;
using Jalromex;
using Eufloria;

namespace Eufloria.Generation
{
    class PerlinNoiseGenerator : TextureGenerator
    {
        float[][,] mLayers;

        int mNumLayers;

        float mMin;
        float mRange;
        public PerlinNoiseGenerator(ref TextureResource t, int width, int height, float min, float max)
            : base(ref t, width, height, false)
        {
            mRange = max - min;
            mMin = min;
            mNumLayers = 7;
            // Layer periods are 2, 4, …, 128. A 256-pixel-wide texture gives grids 128, 64, …, 2
            // samples wide.
            mLayers = new float[mNumLayers][,];
            for (int i = 0; i < mNumLayers; i++)
            {
                int period = i + 1;
                period = (int)Math.Pow(2, period);

                int px = mWidth / period;
                int py = mHeight / period;

                mLayers[i] = new float[px, py];

                for (int x = 0; x < px; x++)
                {
                    for (int y = 0; y < py; y++)
                    {
                        mLayers[i][x, y] = (float)(Game.GameRandom.NextDouble());
                    }
                }
            }
        }

        private float GetValue(int layer, int x, int y)
        {
            int period = layer + 1;
            period = (int)Math.Pow(2, period);

            int px = mWidth / period;
            int py = mHeight / period;

            int cx = x / period;
            int cy = y / period;

            // The +1 lets dx reach 1.0 on the last pixel of a cell. For period 4 and x = 7, cx is
            // 1 and dx is (3+1)/4 = 1, so that pixel takes the next sample's full value.
            float dx = (x % period + 1) / (float)period;


            // The wrap makes the last cell blend toward the first sample, so the noise tiles
            // across the edges.
            int cax = (cx + 1) % px;
            int cay = (cy + 1) % py;

            float w1 = mLayers[layer][cx, cy] + (mLayers[layer][cax, cy] - mLayers[layer][cx, cy]) * dx;
            float w2 = mLayers[layer][cx, cay] + (mLayers[layer][cax, cay] - mLayers[layer][cx, cay]) * dx;

            float dy = (y % period + 1) / (float)period;
            float w3 = w1 + (w2 - w1) * dy;
            return w3;
        }

        public override bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();

            float f = 0;

            for (int i = 0; i < mNumLayers; i++)
            {
                f += GetValue(i, mX, mY);
            }

            // The mean of values in [0,1) also lies in [0,1).
            f /= mNumLayers;

            // Example: with min 0.2, max 0.6 and f = 0.5, f becomes 0.4, giving t = 102.
            f = mMin + f * mRange;

            int t = (int)(f * 255);
            
            mSurface.Draw(new Point(mX, mY), Color.FromArgb(255, t, t, t));


            if (mSurface.MustLock)
                mSurface.Unlock();

            return base.Iterate();
        }
    }
}
