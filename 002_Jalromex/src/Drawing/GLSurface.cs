using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Tao.OpenGl;
using SdlDotNet.Graphics;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// An SDL surface copied into an OpenGL texture. The texture is the next power of two up from
    /// the surface on each axis; the surface sits in its top-left corner, so a 100 x 50 surface
    /// gives a 128 x 64 texture and a WidthRatio of 0.78125.
    /// </summary>
    public class GLSurface : IDisposable
    {
        static bool mMode2D = false;

        /// <summary>
        /// -1 while there is no texture: before the first upload, and after a video mode change
        /// has thrown the GL context's textures away. Check uploads again when it sees -1.
        /// </summary>
        protected int textureId = -1;
        /// <summary>
        /// Texture size in texels (the power of two sizes), kept as floats for the texture
        /// coordinate divisions.
        /// </summary>
        protected float textureWidth;
        protected float textureHeight;
        /// <summary>
        /// True when the surface rows go into the texture bottom row first.
        /// </summary>
        protected bool isFlipped = false;
        protected Surface surface;

        /// <summary>
        /// Setting true (again) puts GL into the 2D drawing state the sprites expect: a viewport
        /// over the whole screen, one unit per pixel with the origin at the top-left and y going
        /// down (z from 100 near to -100 far, as the game's own projections use), identity
        /// modelview left selected, no depth test, and alpha blending on.
        /// </summary>
        public static bool Mode2D
        {
            get { return mMode2D; }
            set
            {
                mMode2D = value;
                if (mMode2D)
                {
                    int width = Video.Screen.Width;
                    int height = Video.Screen.Height;
                    Gl.glViewport(0, 0, width, height);
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadIdentity();
                    Gl.glOrtho(0.0, (double)width, (double)height, 0.0, 100, -100);
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadIdentity();
                    Gl.glDisable(Gl.GL_DEPTH_TEST);
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                }
            }
        }

        /// <summary>
        /// The GL texture name; reading it uploads the texture first if it has been lost.
        /// </summary>
        public int TextureId { get { Check(); return textureId; } }
        public int TextureWidth { get { return (int)textureWidth; } }
        public int TextureHeight { get { return (int)textureHeight; } }
        /// <summary>
        /// The part of the texture width the surface covers, so TextureWidth * WidthRatio is the
        /// surface width.
        /// </summary>
        public float WidthRatio { get { return surface.Width / textureWidth; } }

        public GLSurface(Surface surface)
        {
            // Virtual, so a derived class's Refresh runs here as well and can work out what it
            // needs from the new texture size.
            Refresh(surface, false);
        }

        /// <summary>
        /// Uploads the texture again if it has been lost (the id is -1).
        /// </summary>
        public void Check()
        {
            if (textureId == -1)
                Refresh();
        }

        /// <summary>
        /// Copies the current surface pixels into the texture again, e.g. after drawing on the
        /// surface.
        /// </summary>
        public void Refresh()
        {
            Refresh(surface, isFlipped);
        }

        /// <summary>
        /// Takes a (new) surface and copies it into the texture, creating the texture when there
        /// is none.
        /// </summary>
        public virtual void Refresh(Surface surface, bool flipSurface)
        {
            this.surface = surface;
            isFlipped = flipSurface;

            int width = NextPowerOfTwo(surface.Width);
            int height = NextPowerOfTwo(surface.Height);
            textureWidth = width;
            textureHeight = height;

            // RGBA bytes, row by row from the top of the texture; texels outside the surface stay
            // transparent black.
            byte[] pixels = new byte[width * height * 4];
            if (surface.MustLock) surface.Lock();
            for (int y = 0; y < surface.Height; y++)
            {
                int row = isFlipped ? surface.Height - 1 - y : y;
                for (int x = 0; x < surface.Width; x++)
                {
                    Color c = surface.GetPixel(new Point(x, y));
                    int i = (row * width + x) * 4;
                    pixels[i] = c.R;
                    pixels[i + 1] = c.G;
                    pixels[i + 2] = c.B;
                    pixels[i + 3] = c.A;
                }
            }
            if (surface.MustLock) surface.Unlock();

            if (textureId == -1)
            {
                int[] ids = new int[1];
                Gl.glGenTextures(1, ids);
                textureId = ids[0];
            }
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            // No mipmaps are made, so the minifying filter must not ask for them.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            GCHandle pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, width, height, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pinned.AddrOfPinnedObject());
            pinned.Free();
        }

        static int NextPowerOfTwo(int size)
        {
            int p = 1;
            while (p < size)
                p <<= 1;
            return p;
        }

        /// <summary>
        /// Draws the whole surface with its top-left corner at the origin.
        /// </summary>
        public virtual void Draw()
        {
            Draw(0.0f, 0.0f);
        }

        /// <summary>
        /// Draws the whole surface at its own size with its top-left corner at the given point.
        /// </summary>
        public virtual void Draw(float locationX, float locationY)
        {
            Draw(new Rectangle(0, 0, surface.Width, surface.Height),
                new Rectangle((int)locationX, (int)locationY, surface.Width, surface.Height), Color.White);
        }

        public virtual void Draw(Vector2i location)
        {
            Draw((float)location.X, (float)location.Y);
        }

        /// <summary>
        /// Draws the source rectangle of the surface (in pixels) stretched over the destination
        /// rectangle, tinted by color.
        /// </summary>
        public void Draw(Rectangle sourceRect, Rectangle destRect, Color color)
        {
            Check();

            float left = sourceRect.Left / textureWidth;
            float right = sourceRect.Right / textureWidth;
            float top = sourceRect.Top / textureHeight;
            float bottom = sourceRect.Bottom / textureHeight;

            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);

            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(left, top);
            Gl.glVertex3i(destRect.Left, destRect.Top, 0);
            Gl.glTexCoord2f(right, top);
            Gl.glVertex3i(destRect.Right, destRect.Top, 0);
            Gl.glTexCoord2f(right, bottom);
            Gl.glVertex3i(destRect.Right, destRect.Bottom, 0);
            Gl.glTexCoord2f(left, bottom);
            Gl.glVertex3i(destRect.Left, destRect.Bottom, 0);
            Gl.glEnd();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Frees the GL texture; the surface belongs to whoever made it and is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (textureId != -1)
            {
                Gl.glDeleteTextures(1, new int[] { textureId });
                textureId = -1;
            }
        }
    }
}
