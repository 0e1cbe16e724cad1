using System.Collections.Generic;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Filing;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// Queues textured quads from anywhere in the program, one Blitter per texture, and draws
    /// them all on Flush. Each texture has a second, alpha Blitter: quads with any corner less
    /// than fully opaque go there, and Flush draws every solid batch before any alpha batch, each
    /// group in the order its textures were first drawn with since the last Flush.
    /// </summary>
    public class Batcher
    {
        static Batcher mInstance = null;

        Dictionary<long, Blitter> mBlitters = new Dictionary<long, Blitter>();
        Dictionary<long, Blitter> mAlphaBlitters = new Dictionary<long, Blitter>();

        /// <summary>
        /// Blitters holding quads since the last Flush, in the order they were first used.
        /// </summary>
        List<Blitter> mPending = new List<Blitter>();
        List<Blitter> mAlphaPending = new List<Blitter>();

        public static Batcher Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new Batcher();
                }
                return mInstance;
            }
        }

        private Batcher()
        {
        }

        /// <summary>
        /// The solid Blitter for the texture with this crc, made on first use from the texture
        /// TextureLoader holds under that crc. Its GL settings can be changed through it.
        /// </summary>
        public Blitter Blitter(long crc)
        {
            return Find(mBlitters, crc);
        }

        public Blitter Blitter(TextureHandle handle)
        {
            return Blitter(handle.crc);
        }

        /// <summary>
        /// The alpha Blitter for the texture with this crc, made on first use.
        /// </summary>
        public Blitter AlphaBlitter(long crc)
        {
            return Find(mAlphaBlitters, crc);
        }

        static Blitter Find(Dictionary<long, Blitter> blitters, long crc)
        {
            Blitter blitter;
            if (!blitters.TryGetValue(crc, out blitter))
            {
                blitter = new Blitter(crc);
                blitters.Add(crc, blitter);
            }
            return blitter;
        }

        /// <summary>
        /// Queues one quad on the texture with this crc. Corners go top-left, top-right,
        /// bottom-right, bottom-left; texture coordinates are in texels of the surface.
        /// </summary>
        public void Draw(long texture, Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors)
        {
            bool translucent = false;
            for (int i = 0; i < 4; i++)
            {
                if (colors[i].A < 1.0f)
                    translucent = true;
            }

            Blitter blitter = translucent ? AlphaBlitter(texture) : Blitter(texture);
            List<Blitter> pending = translucent ? mAlphaPending : mPending;
            if (!pending.Contains(blitter))
                pending.Add(blitter);

            blitter.Draw(verts, texcoords, colors);
        }

        /// <summary>
        /// Draws everything queued: the solid batches first, then the alpha ones, blended.
        /// </summary>
        public void Flush()
        {
            if (mPending.Count == 0 && mAlphaPending.Count == 0)
                return;

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            foreach (Blitter blitter in mPending)
            {
                blitter.Flush();
            }
            mPending.Clear();

            foreach (Blitter blitter in mAlphaPending)
            {
                blitter.Flush();
            }
            mAlphaPending.Clear();
        }
    }
}
