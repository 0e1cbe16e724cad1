/*
 * Batches textured or plain quads into CPU-side vertex, texture-coordinate and colour arrays, then
 * submits them to OpenGL in one go when Flush is called. Flush uses client vertex arrays if
 * GL_EXT_vertex_array is allowed and reported, and falls back to immediate-mode glBegin/glEnd
 * otherwise. The texture comes from TextureLoader, either as a handle or looked up by CRC; a
 * failed CRC lookup clears mGotTexture, and quads are then drawn with colours alone. Each Draw
 * call appends four vertices and advances mVertexCounter, and Flush submits and resets them, so
 * callers must Flush after their last Draw. Without OpenGL, only the rectangle Draw overload acts,
 * blitting straight to the SDL screen.
 */
using System;
using Jalromex.Core;
using Jalromex.Filing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    public class Blitter
    {
        /// <summary>
        /// Assigned in Initialise only when a texture is available; after a failed CRC lookup it
        /// keeps its default value.
        /// </summary>
        private TextureHandle mTextureHandle;

        public TextureHandle TextureHandle
        {
            get { return mTextureHandle; }
        }
        /// <summary>
        /// SDL surface fetched from TextureLoader in Initialise; null when no texture was found.
        /// </summary>
        public Surface Surface
        {
            get { return mSDLSurface; }
        }
        /// <summary>
        /// Created only in OpenGL mode with a texture, so it is null in SDL-only mode or after a
        /// failed texture lookup.
        /// </summary>
        public GLSprite Sprite
        {
            get { return mGLSprite; }
        }

        /// <summary>
        /// Reads mParms.SupportOpenGL, which Initialise sets first; every Draw overload and Flush
        /// branch on it.
        /// </summary>
        protected bool GL
        {
            get { return mParms.SupportOpenGL; }
        }

        #region Public GL parameters

        /// <summary>
        /// These setters only store values; SetGLParms applies them during the next Flush, so a
        /// change made mid-batch also affects quads already queued.
        /// </summary>
        public bool GlWriteToDepthBuffer
        {
            // glDepthMask takes an integer GL boolean, so the flag is stored already converted to
            // GL_TRUE or GL_FALSE.
            set { mGlWriteToDepthBuffer = value ? Gl.GL_TRUE : Gl.GL_FALSE; }
        }
        public bool GlDepthTest
        {
            set { mGlDepthTest = value; }
        }
        public bool GlAlphaTest
        {
            set { mGlAlphaTest = value; }
        }
        public int GlMinFilter
        {
            set { mGlMinFilter = value; }
        }
        public int GlMagFilter
        {
            set { mGlMagFilter = value; }
        }
        /// <summary>
        /// Chooses between GL_LINEAR and GL_NEAREST, the two values the GlMinFilter setter would
        /// otherwise need passed in raw.
        /// </summary>
        public void SetMinFilter(bool linear)
        {
            if (linear) mGlMinFilter = Gl.GL_LINEAR;
            else mGlMinFilter = Gl.GL_NEAREST;
        }
        public void SetMagFilter(bool linear)
        {
            if (linear) mGlMagFilter = Gl.GL_LINEAR;
            else mGlMagFilter = Gl.GL_NEAREST;
        }
        public int GlAlphaFunc
        {
            set { mGlAlphaFunc = value; }
        }
        public float GlAlphaFuncValue
        {
            set { mGlAlphaFuncValue = value; }
        }
        public int GlPerspectiveCorrection
        {
            set { mGlPerspectiveCorrection = value; }
        }
        #endregion

        /// <summary>
        /// Vertices queued since the last Flush; each Draw adds four, so it stays a multiple of
        /// four and doubles as the next write index.
        /// </summary>
        protected int mVertexCounter = 0;
        // These arrays remain as large as the maximum number of quads
        protected vertex[] mVerts = null;
        /// <summary>
        /// Allocated only when a texture is present, so every write to it sits behind an
        /// mGotTexture check.
        /// </summary>
        protected texcoord[] mTexCoords = null;
        protected colour[] mColours = null;

        protected Surface mSDLSurface = null;
        protected GLSprite mGLSprite = null;

        #region Colors and rendering modes
        /// <summary>
        /// Starts true; only the CRC constructors clear it, and they must do so before Initialise
        /// because Initialise reads it.
        /// </summary>
        private bool mGotTexture = true;

        /// <summary>
        /// Defaults: depth writes, depth test and alpha test on, nearest filtering, and alpha test
        /// passing only above 0.01.
        /// </summary>
        private int mGlWriteToDepthBuffer = Gl.GL_TRUE; // Turn Off/On Depth Buffer Writing
        private bool mGlDepthTest = true; // Turn Off/On Depth Testing
        private bool mGlAlphaTest = true; // Turn Off/On Alpha Testing
        private int mGlMinFilter = Gl.GL_NEAREST; // Use nearest filtering
        private int mGlMagFilter = Gl.GL_NEAREST; // Use nearest filtering
        private int mGlAlphaFunc = Gl.GL_GREATER; // Do alpha test if alpha is greater...
        private float mGlAlphaFuncValue = 0.01f; // ... than 0.01f
        private int mGlPerspectiveCorrection = Gl.GL_NICEST; // Nicest perspective correction
        #endregion

        /// <summary>
        /// Constructor - a texture and the number of quads you intend to blit.
        /// </summary>
        /// <param name="maxNumQuads"></param>
        /// <param name="handle"></param>
        /// <param name="allowVertexArrays"></param>
        /// <param name="allowGL"></param>
        public Blitter(TextureHandle handle,
                       int maxNumQuads,
                       bool allowVertexArrays,
                       bool allowGL
            )
        {
            // Set before Initialise because the batch arrays are sized from it.
            mMaxNumQuads = maxNumQuads;
            Initialise(handle, allowVertexArrays, allowGL);
        }

        public Blitter(long textureCRC,
                       int maxNumQuads,
                       bool allowVertexArrays,
                       bool allowGL
            )
        {
            TextureHandle handle = new TextureHandle();
            // GetHandle fills the handle by reference and reports whether the CRC was found.
            bool gotTex = TextureLoader.Instance.GetHandle(textureCRC, ref handle);
            if (!gotTex) mGotTexture = false;

            mMaxNumQuads = maxNumQuads;

            Initialise(handle, allowVertexArrays, allowGL);
        }

        public Blitter(TextureHandle handle,
                       int maxNumQuads)
        {
            mMaxNumQuads = maxNumQuads;
            Initialise(handle, true, true);
        }

        public Blitter(TextureHandle handle)
        {
            // Default capacity when the caller gives none; the arrays then hold 4096 * 4 = 16384
            // entries each.
            mMaxNumQuads = 4096;
            Initialise(handle, true, true);
        }

        public Blitter( long textureCRC )
        {
            mMaxNumQuads = 4096;

            TextureHandle handle = new TextureHandle();
            bool gotTex = TextureLoader.Instance.GetHandle(textureCRC, ref handle);
            if (!gotTex) mGotTexture = false;

            Initialise(handle, true, true);
        }

        /// <summary>
        /// Initialisation - a texture and the buffers for the quads you intend to blit.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="allowVertexArrays"></param>
        /// <param name="allowGL"></param>
        private void Initialise(TextureHandle handle, bool allowVertexArrays, bool allowGL)
        {
            // Must come first, since the GL property read just below depends on it.
            mParms.SupportOpenGL = allowGL;

            if (mGotTexture)
            {
                mTextureHandle = handle;
                // Fetched even without OpenGL, because the SDL path of Draw blits this surface
                // directly.
                mSDLSurface = TextureLoader.Instance.GetTexture(mTextureHandle);
            }

            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite = new GLSprite(mSDLSurface);
                }

                // Cleared first so the array path is chosen only when the extension string
                // actually lists GL_EXT_vertex_array.
                mParms.SupportVertexArrays = false;
                if (allowVertexArrays)
                {
                    // glGetString needs a current GL context; a null result leaves vertex arrays
                    // disabled.
                    string extensions = Gl.glGetString(Gl.GL_EXTENSIONS);
                    if (extensions != null)
                    {
                        mParms.SupportVertexArrays = extensions.Contains("GL_EXT_vertex_array");
                    }
                }


                // Four entries per quad; these arrays exist only in OpenGL mode, and the Draw
                // overloads touch them only there.
                mVerts = new vertex[mMaxNumQuads * 4];
                if (mGotTexture)
                {
                    mTexCoords = new texcoord[mMaxNumQuads * 4];
                }
                mColours = new colour[mMaxNumQuads * 4];
            }
        }

        /// <summary>
        /// Refresh the blitter
        /// </summary>
        public void Refresh()
        {
            if (mGotTexture)
            {
                // Passes the refresh on to the GL sprite, which exists only in OpenGL mode with a
                // texture.
                if (mGLSprite != null) mGLSprite.Refresh();
            }
        }

        /// <summary>
        /// Draw a surface to the back buffer
        /// </summary>
        /// <param name="sourceRect">The source rectangle in the surface to be copied</param>
        /// <param name="destRect">The destination location on the screen</param>
        /// <param name="color">Colour to render each pixel as</param>
        /// <param name="zoom">Zoom out how many pixels to 1 dest pixel</param>
        /// <param name="flipx">flip the image about the x axis</param>
        /// <param name="flipy">flip the image about the y axis</param>
        /// <param name="rotations">rotate the image by a number of 90 degree rotations</param>
        public void Draw(Rectangle sourceRect, Rectangle destRect, Color color, float zoom, bool flipx, bool flipy, int rotations)
        {
            // Forwards with depth 0, so every corner of the quad lies at z = 0.
            Draw(sourceRect, destRect, 0, color, zoom, flipx, flipy, rotations);
        }

        public void Draw(Rectangle sourceRect, Rectangle destRect, float z, Color color, float zoom, bool flipx, bool flipy, int rotations)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    // Called on the sprite before each quad is queued, ahead of DrawPrepare.
                    mGLSprite.Check();
                }
                // Flushes when mVertexCounter + 4 is not below mMaxNumQuads; with 4096 that
                // happens once 4092 vertices are queued, before this quad is written.
                if (!(mVertexCounter + 4 < mMaxNumQuads))
                    Flush();
                if (mGotTexture)
                {
                    // DrawPrepare fills corners for this source rectangle, flip and rotation, so
                    // it must run before the corners are copied below.
                    mGLSprite.DrawPrepare(sourceRect, flipx, flipy, rotations);

                    mTexCoords[mVertexCounter + 0].u = mGLSprite.corners[0].X;
                    mTexCoords[mVertexCounter + 0].v = mGLSprite.corners[0].Y;
                    mTexCoords[mVertexCounter + 1].u = mGLSprite.corners[1].X;
                    mTexCoords[mVertexCounter + 1].v = mGLSprite.corners[1].Y;
                    mTexCoords[mVertexCounter + 2].u = mGLSprite.corners[2].X;
                    mTexCoords[mVertexCounter + 2].v = mGLSprite.corners[2].Y;
                    mTexCoords[mVertexCounter + 3].u = mGLSprite.corners[3].X;
                    mTexCoords[mVertexCounter + 3].v = mGLSprite.corners[3].Y;
                }

                // Corners go top-left, top-right, bottom-right, bottom-left, the same order as the
                // sprite corners copied into the texture coordinates.
                mVerts[mVertexCounter + 0].x = destRect.Left;
                mVerts[mVertexCounter + 0].y = destRect.Top;
                mVerts[mVertexCounter + 0].z = z;
                mVerts[mVertexCounter + 1].x = destRect.Right;
                mVerts[mVertexCounter + 1].y = destRect.Top;
                mVerts[mVertexCounter + 1].z = z;
                mVerts[mVertexCounter + 2].x = destRect.Right;
                mVerts[mVertexCounter + 2].y = destRect.Bottom;
                mVerts[mVertexCounter + 2].z = z;
                mVerts[mVertexCounter + 3].x = destRect.Left;
                mVerts[mVertexCounter + 3].y = destRect.Bottom;
                mVerts[mVertexCounter + 3].z = z;

                // Byte channels are scaled to 0–1 (R = 128 gives about 0.502); the other three
                // corners then copy corner 0.
                mColours[mVertexCounter + 0].r = (float)color.R / 255.0f;
                mColours[mVertexCounter + 0].g = (float)color.G / 255.0f;
                mColours[mVertexCounter + 0].b = (float)color.B / 255.0f;
                mColours[mVertexCounter + 0].a = (float)color.A / 255.0f;
                mColours[mVertexCounter + 1] = mColours[mVertexCounter + 0];
                mColours[mVertexCounter + 2] = mColours[mVertexCounter + 0];
                mColours[mVertexCounter + 3] = mColours[mVertexCounter + 0];

                mVertexCounter += 4;
            }
            else if (mGotTexture)
            {
                // SDL-only path: copies sourceRect of the surface to destRect on the screen, using
                // no colour, depth, flip or rotation.
                Video.Screen.Blit(mSDLSurface, destRect, sourceRect);
            }
        }

        /// <summary>Draw a coloured quadrilateral</summary>
        /// <param name="verts">Clockwise vertices: top-left, top-right, bottom-right, bottom-left</param>
        /// <param name="colors">Corner colours: top-left, top-right, bottom-right, bottom-left</param>
        public void Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors)
        {
            // Only acts in OpenGL mode; verts, texcoords and colors must each hold at least four
            // entries in the documented corner order.
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check();
                }
                if (!(mVertexCounter + 4 < mMaxNumQuads)) Flush();

                for (int i = 0; i < 4; i++)
                {
                    if (mGotTexture)
                    {
                        // Caller texture coordinates are multiplied by the sprite's PixelWidth and
                        // PixelHeight before storage; they are read only when a texture is
                        // present.
                        mTexCoords[mVertexCounter + i].u = texcoords[i].X * mGLSprite.PixelWidth;
                        mTexCoords[mVertexCounter + i].v = texcoords[i].Y * mGLSprite.PixelHeight;
                    }
                    mVerts[mVertexCounter + i].x = verts[i].X;
                    mVerts[mVertexCounter + i].y = verts[i].Y;
                    mVerts[mVertexCounter + i].z = verts[i].Z;

                    // ColorF channels are copied without the /255 scaling used by the Color
                    // overloads.
                    mColours[mVertexCounter + i].r = (float)colors[i].R;
                    mColours[mVertexCounter + i].g = (float)colors[i].G;
                    mColours[mVertexCounter + i].b = (float)colors[i].B;
                    mColours[mVertexCounter + i].a = (float)colors[i].A;
                }

                mVertexCounter += 4;
            }
        }

        /// <summary>Draw a single-coloured quadrilateral</summary>
        /// <param name="verts">Clockwise vertices: top-left, top-right, bottom-right, bottom-left</param>
        /// <param name="color">Colour applied to all corners</param>
        public void Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF color)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check();
                }
                if (!(mVertexCounter + 4 < mMaxNumQuads)) Flush();

                for (int i = 0; i < 4; i++)
                {
                    if (mGotTexture)
                    {
                        mTexCoords[mVertexCounter + i].u = texcoords[i].X * mGLSprite.PixelWidth;
                        mTexCoords[mVertexCounter + i].v = texcoords[i].Y * mGLSprite.PixelHeight;
                    }
                    mVerts[mVertexCounter + i].x = verts[i].X;
                    mVerts[mVertexCounter + i].y = verts[i].Y;
                    mVerts[mVertexCounter + i].z = verts[i].Z;

                    // A single colour is written to all four corners.
                    mColours[mVertexCounter + i].r = color.R;
                    mColours[mVertexCounter + i].g = color.G;
                    mColours[mVertexCounter + i].b = color.B;
                    mColours[mVertexCounter + i].a = color.A;
                }

                mVertexCounter += 4;
            }
        }

        /// <summary>
        /// Same as the single-depth rectangle overload, but z gives one depth per corner in
        /// top-left, top-right, bottom-right, bottom-left order, so it needs at least four entries.
        /// </summary>
        public void Draw(Rectangle sourceRect, Rectangle destRect, float[] z, Color color, float zoom, bool flipx, bool flipy, int rotations)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check();
                }
                if (!(mVertexCounter + 4 < mMaxNumQuads))
                    Flush();
                if (mGotTexture)
                {
                    mGLSprite.DrawPrepare(sourceRect, flipx, flipy, rotations);

                    mTexCoords[mVertexCounter + 0].u = mGLSprite.corners[0].X;
                    mTexCoords[mVertexCounter + 0].v = mGLSprite.corners[0].Y;
                    mTexCoords[mVertexCounter + 1].u = mGLSprite.corners[1].X;
                    mTexCoords[mVertexCounter + 1].v = mGLSprite.corners[1].Y;
                    mTexCoords[mVertexCounter + 2].u = mGLSprite.corners[2].X;
                    mTexCoords[mVertexCounter + 2].v = mGLSprite.corners[2].Y;
                    mTexCoords[mVertexCounter + 3].u = mGLSprite.corners[3].X;
                    mTexCoords[mVertexCounter + 3].v = mGLSprite.corners[3].Y;
                }

                mVerts[mVertexCounter + 0].x = destRect.Left;
                mVerts[mVertexCounter + 0].y = destRect.Top;
                mVerts[mVertexCounter + 0].z = z[0];
                mVerts[mVertexCounter + 1].x = destRect.Right;
                mVerts[mVertexCounter + 1].y = destRect.Top;
                mVerts[mVertexCounter + 1].z = z[1];
                mVerts[mVertexCounter + 2].x = destRect.Right;
                mVerts[mVertexCounter + 2].y = destRect.Bottom;
                mVerts[mVertexCounter + 2].z = z[2];
                mVerts[mVertexCounter + 3].x = destRect.Left;
                mVerts[mVertexCounter + 3].y = destRect.Bottom;
                mVerts[mVertexCounter + 3].z = z[3];

                mColours[mVertexCounter + 0].r = (float)color.R / 255.0f;
                mColours[mVertexCounter + 0].g = (float)color.G / 255.0f;
                mColours[mVertexCounter + 0].b = (float)color.B / 255.0f;
                mColours[mVertexCounter + 0].a = (float)color.A / 255.0f;
                mColours[mVertexCounter + 1] = mColours[mVertexCounter + 0];
                mColours[mVertexCounter + 2] = mColours[mVertexCounter + 0];
                mColours[mVertexCounter + 3] = mColours[mVertexCounter + 0];

                mVertexCounter += 4;
            }
        }

        /// <summary>
        /// Bind and render the batched quads
        /// </summary>
        public void Flush()
        {
            // With nothing queued it returns before touching any GL state, so an empty Flush is
            // cheap.
            if (mVertexCounter == 0)
                return;

            if (GL)
            {
                if (mGotTexture)
                {
                    // The texture is bound before SetGLParms because glTexParameteri applies the
                    // filters to whichever texture is currently bound.
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, mGLSprite.TextureId);
                    Gl.glEnable(Gl.GL_TEXTURE_2D);
                }
                else
                {
                    // Without a texture, texture object 0 is bound instead, so the quads do not
                    // sample this blitter's texture.
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                }
                SetGLParms();
                if (mParms.SupportVertexArrays)
                {
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    if (mGotTexture)
                    {
                        Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    }
                    else
                    {
                        Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    }
                    Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

                    // A stride of 0 means tightly packed, which holds because vertex, texcoord and
                    // colour contain only floats.
                    Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, mVerts);

                    if (mGotTexture)
                    {
                        Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, mTexCoords);
                    }

                    Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);

                    // mVertexCounter counts vertices, not quads, and GL_QUADS takes every four of
                    // them as one quad.
                    Gl.glDrawArrays(Gl.GL_QUADS, 0, mVertexCounter);

                    // All three client arrays are turned off afterwards so later drawing elsewhere
                    // does not read these buffers.
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
                    Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    mVertexCounter = 0;
                }
                else
                {
                    // Immediate mode: colour and texture coordinate are set before each
                    // glVertex3f, because the vertex takes the current colour and coordinate.
                    Gl.glBegin(Gl.GL_QUADS);

                    if (mGotTexture)
                    {
                        for (int i = 0; i < mVertexCounter; ++i)
                        {
                            Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
                            Gl.glTexCoord2f(mTexCoords[i].u, mTexCoords[i].v);
                            Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < mVertexCounter; ++i)
                        {
                            Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
                            Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
                        }
                    }

                    Gl.glEnd();
                    // Texturing is switched off after the immediate-mode batch.
                    Gl.glDisable(Gl.GL_TEXTURE_2D);
                    mVertexCounter = 0;
                }
            }
        }

        /// <summary>
        /// Set up the GL environment paramters
        /// </summary>
        private void SetGLParms()
        {
            // GL_LEQUAL lets a later quad at exactly the same depth pass the test, so quads drawn
            // at equal z are not rejected.
            if (mGlDepthTest)
            {
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthFunc(Gl.GL_LEQUAL);
            }
            else
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
            }
            if (mGlAlphaTest)
            {
                Gl.glEnable(Gl.GL_ALPHA_TEST);
                // With the defaults, fragments pass only when alpha is greater than 0.01, so fully
                // transparent texels are discarded.
                Gl.glAlphaFunc(mGlAlphaFunc, mGlAlphaFuncValue);
            }
            else
            {
                Gl.glDisable(Gl.GL_ALPHA_TEST);
            }
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, mGlMinFilter);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, mGlMagFilter);
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, mGlPerspectiveCorrection);
            Gl.glDepthMask(mGlWriteToDepthBuffer);
        }



        #region Private stuff
        /// <summary>
        /// Capabilities fixed in Initialise: whether OpenGL is used at all and whether Flush may
        /// use client vertex arrays.
        /// </summary>
        protected struct ListGenerationParameters
        {
            public bool SupportOpenGL;
            public bool SupportVertexArrays;
        };

        protected ListGenerationParameters mParms;

        /// <summary>
        /// Capacity in quads, set by every constructor before Initialise sizes the arrays from it.
        /// </summary>
        protected int mMaxNumQuads;

        // Local vertex structures
        protected struct vertex
        {
            /// <summary>
            /// Must stay exactly three floats, since glVertexPointer reads the array as packed x,
            /// y, z triples.
            /// </summary>
            public float x, y, z;
        };
        protected struct colour
        {
            /// <summary>
            /// Must stay four floats in r, g, b, a order to match glColorPointer with size 4 and
            /// stride 0.
            /// </summary>
            public float r, g, b, a;
        };
        protected struct texcoord
        {
            /// <summary>
            /// Must stay two floats, matching glTexCoordPointer with size 2 and stride 0.
            /// </summary>
            public float u, v;
        };
        #endregion
    }


}
