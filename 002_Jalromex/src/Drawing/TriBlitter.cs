/*
 * Queues textured or untextured triangles in fixed-size client-side arrays and draws them through
 * OpenGL using the Tao bindings. Constructors take a texture handle, or a CRC used to look one up.
 * Initialise then fetches the SDL surface, wraps it in a GLSprite and allocates arrays of
 * mMaxNumTris × 3 entries, but only when OpenGL is allowed. Each Draw overload appends one
 * triangle and flushes first when the batch is nearly full. Flush binds the texture and applies
 * the SetGLParms state. It then sends the batch as vertex arrays when GL_EXT_vertex_array is
 * listed, or in immediate mode otherwise, and empties the batch.
 */
using System;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.Drawing
{
    public class TriBlitter
    {
        /// <summary>
        /// Chosen in Initialise. SupportVertexArrays decides which path Flush takes.
        /// </summary>
        protected struct ListGenerationParameters
        {
            public bool SupportOpenGL;
            public bool SupportVertexArrays;
        };

        /// <summary>
        /// Three consecutive floats per entry, so the array can go straight to glVertexPointer and
        /// glNormalPointer. texcoord and colour likewise match the 2 and 4 component counts used in
        /// Flush.
        /// </summary>
        protected struct vertex
        {
            public float x;
            public float y;
            public float z;
        }

        protected struct texcoord
        {
            public float u;
            public float v;
        }

        protected struct colour
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }

        /// <summary>
        /// Vertices queued since the last Flush. It is always a multiple of 3 and is the index
        /// where the next triangle is written.
        /// </summary>
        protected int mVertexCounter = 0;
        protected vertex[] mVerts = null;
        protected vertex[] mNormals = null;
        protected texcoord[] mTexCoords = null;
        protected colour[] mColours = null;
        protected Surface mSDLSurface = null;
        protected GLSprite mGLSprite = null;

        /// <summary>
        /// Used both as vertices per triangle and as the component count passed to glVertexPointer,
        /// which must match the three floats of vertex.
        /// </summary>
        int mPrimitiveSize = 3; // keep this down to 3!

        Filing.TextureHandle mTextureHandle;
        protected ListGenerationParameters mParms;
        /// <summary>
        /// Capacity in triangles. Each array holds three times this many vertices.
        /// </summary>
        protected int mMaxNumTris;
        /// <summary>
        /// The CRC constructors clear this when the lookup fails, before Initialise reads it. When
        /// false there is no surface, sprite or texcoord array, and drawing is untextured.
        /// </summary>
        protected bool mGotTexture = true;
        bool mUseNormals = false;

        public Filing.TextureHandle TextureHandle
        {
            get { return mTextureHandle; }
        }

        public Surface Surface
        {
            get { return mSDLSurface; }
        }

        public GLSprite Sprite
        {
            get { return mGLSprite; }
        }

        protected bool GL
        {
            get { return mParms.SupportOpenGL; }
        }

        public bool UseNormals
        {
            get { return mUseNormals; }
            set { mUseNormals = value; }
        }
 
        /// <summary>
        /// Set UseNormals to true first, as the assert requires. Call this before any Draw or Flush
        /// that uses normals; otherwise mNormals is still null when they index it.
        /// </summary>
        public void InitNormalBuffer()
        {
            Utils.Assert(mUseNormals);
            mNormals = new vertex[mMaxNumTris * mPrimitiveSize];
        }

        /// <summary>
        /// These Gl settings are write-only and take effect at the next Flush, through SetGLParms.
        /// </summary>
        int mGlWriteToDepthBuffer = Tao.OpenGl.Gl.GL_TRUE;
        public int GlWriteToDepthBuffer
        {
            set { mGlWriteToDepthBuffer = value; }
        }

        bool mGlDepthTest = true;
        public bool GlDepthTest
        {
            set { mGlDepthTest = value; }
        }

        bool mGlAlphaTest = true;
        public bool GlAlphaTest
        {
            set { mGlAlphaTest = value; }
        }

        int mGlMinFilter = Tao.OpenGl.Gl.GL_NEAREST;
        public int GlMinFilter
        {
            set { mGlMinFilter = value; }
        }

        int mGlMagFilter = Tao.OpenGl.Gl.GL_NEAREST;
        public int GlMagFilter
        {
            set { mGlMagFilter = value; }
        }

        int mGlAlphaFunc = Tao.OpenGl.Gl.GL_GREATER;
        public int GlAlphaFunc
        {
            set { mGlAlphaFunc = value; }
        }

        float mGlAlphaFuncValue = 0.01f;
        public float GlAlphaFuncValue
        {
            set { mGlAlphaFuncValue = value; }
        }

        int mGlPerspectiveCorrection = Tao.OpenGl.Gl.GL_NICEST;
        public int GlPerspectiveCorrection
        {
            set { mGlPerspectiveCorrection = value; }
        }

        public TriBlitter(Filing.TextureHandle handle, int maxNumTris, bool allowVertexArrays, bool allowGL)
        {
            mMaxNumTris = maxNumTris;
            Initialise(handle, allowVertexArrays, allowGL);
        }
 
        /// <summary>
        /// A failed lookup leaves mGotTexture false, so Initialise skips every texture step.
        /// </summary>
        public TriBlitter(long textureCRC, int maxNumTris, bool allowVertexArrays, bool allowGL)
        {
            Filing.TextureHandle handle = new Filing.TextureHandle();
            bool gotTexture = Filing.TextureLoader.Instance.GetHandle(textureCRC, ref handle);
            if (!gotTexture) mGotTexture = false;

            mMaxNumTris = maxNumTris;
            Initialise(handle, allowVertexArrays, allowGL);
        }

        public TriBlitter(Filing.TextureHandle handle, int maxNumTris)
        {
            mMaxNumTris = maxNumTris;
            Initialise(handle, true, true);
        }
 
        public TriBlitter(Filing.TextureHandle handle)
        {
            mMaxNumTris = 4096;
            Initialise(handle, true, true);
        }

        public TriBlitter(long textureCRC)
        {
            mMaxNumTris = 4096;

            Filing.TextureHandle handle = new Filing.TextureHandle();
            bool gotTexture = Filing.TextureLoader.Instance.GetHandle(textureCRC, ref handle);
            if (!gotTexture) mGotTexture = false;

            Initialise(handle, true, true);
        }

        /// <summary>
        /// The surface must be fetched before the GLSprite is built from it. Without allowGL the
        /// arrays stay null; Draw never indexes them because it tests GL first.
        /// </summary>
        void Initialise(Filing.TextureHandle handle, bool allowVertexArrays, bool allowGL)
        {
            mParms.SupportOpenGL = allowGL;
            
            if (mGotTexture)
            {
                mTextureHandle = handle;
                mSDLSurface = Filing.TextureLoader.Instance.GetTexture(mTextureHandle);
            }
        
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite = new GLSprite(mSDLSurface);
                }
 
                mParms.SupportVertexArrays = false;
                if (allowVertexArrays)
                {
                    // Vertex arrays are used only when the extension string names
                    // GL_EXT_vertex_array. A null string keeps the immediate-mode path.
                    string extensions = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_EXTENSIONS);
                    if (extensions != null)
                    {
                        mParms.SupportVertexArrays = (extensions.Contains("GL_EXT_vertex_array"));
                    }
                }

                mVerts = new vertex[mMaxNumTris * mPrimitiveSize];
                
                if (mGotTexture)
                {
                    mTexCoords = new texcoord[mMaxNumTris * mPrimitiveSize];
                }
                
                mColours = new colour[mMaxNumTris * mPrimitiveSize];
            }
        }

        public void Refresh()
        {
            if (mGotTexture)
            {
                if (mGLSprite != null) mGLSprite.Refresh();
            }
        }

        /// <summary>
        /// Texture coordinates are planar, taken from vertex X and Y scaled by PixelWidth and
        /// PixelHeight times 16; for example, X = 2 gives u = 32 × PixelWidth. The one normal and
        /// colour go on all three vertices. verts needs at least three entries.
        /// </summary>
        public void Draw(Vector3f[] verts, Vector3f normal, ColorF color)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check(); 
                }
                                             
                // Flushes once mVertexCounter + 3 reaches mMaxNumTris. With 4096, a counter of
                // 4092 passes the test and becomes 4095, and at 4095 the batch is flushed, so a
                // batch holds 1365 triangles, within the 12288 slots.
                if (!(mVertexCounter + mPrimitiveSize < mMaxNumTris))
                    Flush();
                                   
                for (int i = 0; i < mPrimitiveSize; i++)
                {
                    if (mGotTexture)
                    {
                        mTexCoords[mVertexCounter + i].u = verts[i].X * mGLSprite.PixelWidth * 16.0f;
                        mTexCoords[mVertexCounter + i].v = verts[i].Y * mGLSprite.PixelHeight * 16.0f;
                    }

                    mVerts[mVertexCounter + i].x = verts[i].X;
                    mVerts[mVertexCounter + i].y = verts[i].Y;
                    mVerts[mVertexCounter + i].z = verts[i].Z;
                
                    // Written only with UseNormals on, which needs InitNormalBuffer to have run.
                    if (mUseNormals)
                    {
                        mNormals[mVertexCounter + i].x = normal.X;
                        mNormals[mVertexCounter + i].y = normal.Y;
                        mNormals[mVertexCounter + i].z = normal.Z;
                    }

                    mColours[mVertexCounter + i].r = color.R;
                    mColours[mVertexCounter + i].g = color.G;
                    mColours[mVertexCounter + i].b = color.B;
                    mColours[mVertexCounter + i].a = color.A;
                }

                mVertexCounter += mPrimitiveSize;
            }
        }

        /// <summary>
        /// Takes a texture coordinate and a colour per vertex. Texcoords are scaled by PixelWidth
        /// and PixelHeight without the factor of 16. No normals are written, so with UseNormals on,
        /// Flush sends whatever the normal slots held before.
        /// </summary>
        public void Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check();
                }
             
                if (!(mVertexCounter + mPrimitiveSize < mMaxNumTris))
                    Flush();
                                      
                for (int i = 0; i < mPrimitiveSize; i++)
                {
                    if (mGotTexture)
                    {
                        mTexCoords[mVertexCounter + i].u = texcoords[i].X * mGLSprite.PixelWidth;
                        mTexCoords[mVertexCounter + i].v = texcoords[i].Y * mGLSprite.PixelHeight;
                    }

                    mVerts[mVertexCounter + i].x = verts[i].X;
                    mVerts[mVertexCounter + i].y = verts[i].Y;
                    mVerts[mVertexCounter + i].z = verts[i].Z;
                    
                    mColours[mVertexCounter + i].r = (float)colors[i].R;
                    mColours[mVertexCounter + i].g = (float)colors[i].G;
                    mColours[mVertexCounter + i].b = (float)colors[i].B;
                    mColours[mVertexCounter + i].a = (float)colors[i].A;
                }

                mVertexCounter += mPrimitiveSize;
            }
        }
  
        /// <summary>
        /// Same as the overload above, but one colour is shared by all three vertices.
        /// </summary>
        public void Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF color)
        {
            if (GL)
            {
                if (mGotTexture)
                {
                    mGLSprite.Check();
                }
             
                if (!(mVertexCounter + mPrimitiveSize < mMaxNumTris))
                    Flush();
                                                      
                for (int i = 0; i < mPrimitiveSize; i++)
                {
                    if (mGotTexture)
                    {
                        mTexCoords[mVertexCounter + i].u = texcoords[i].X * mGLSprite.PixelWidth;
                        mTexCoords[mVertexCounter + i].v = texcoords[i].Y * mGLSprite.PixelHeight;
                    }

                    mVerts[mVertexCounter + i].x = verts[i].X;
                    mVerts[mVertexCounter + i].y = verts[i].Y;
                    mVerts[mVertexCounter + i].z = verts[i].Z;
                    
                    mColours[mVertexCounter + i].r = color.R;
                    mColours[mVertexCounter + i].g = color.G;
                    mColours[mVertexCounter + i].b = color.B;
                    mColours[mVertexCounter + i].a = color.A;
                }

                mVertexCounter += mPrimitiveSize;
            }
        }

        /// <summary>
        /// An empty batch makes no GL calls at all, not even the state changes in SetGLParms.
        /// </summary>
        public void Flush()
        {
            if (mVertexCounter == 0) return;

            if (GL)
            {
                if (mGotTexture)
                {
                    // Bound before SetGLParms, because glTexParameteri changes the filters of
                    // whichever texture is bound at that moment.
                    Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, mGLSprite.TextureId);
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                }
                else
                {
                    Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
                }

                SetGLParms();

                if (mParms.SupportVertexArrays)
                {
                    Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_VERTEX_ARRAY);
                    Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_COLOR_ARRAY);
                    if (UseNormals)
                    {
                        Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_NORMAL_ARRAY);
                    }

                    if (mGotTexture)
                    {
                        Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);
                    }
                    else
                    {
                        Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);
                    }

                    // The whole arrays are passed, but glDrawArrays reads only the first
                    // mVertexCounter entries.
                    Tao.OpenGl.Gl.glVertexPointer(mPrimitiveSize, Tao.OpenGl.Gl.GL_FLOAT, 0, mVerts);

                    if (mGotTexture)
                    {
                        Tao.OpenGl.Gl.glTexCoordPointer(2, Tao.OpenGl.Gl.GL_FLOAT, 0, mTexCoords);
                    }
   
                    if (UseNormals)
                    {
                        Tao.OpenGl.Gl.glNormalPointer(Tao.OpenGl.Gl.GL_FLOAT, 0, mNormals);
                    }

                    Tao.OpenGl.Gl.glColorPointer(4, Tao.OpenGl.Gl.GL_FLOAT, 0, mColours);
                    Tao.OpenGl.Gl.glDrawArrays(Tao.OpenGl.Gl.GL_TRIANGLES, 0, mVertexCounter);

                    // Client states are disabled after drawing so later immediate-mode calls are
                    // not affected. The normal array is disabled as well.
                    Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_VERTEX_ARRAY);
                    Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_NORMAL_ARRAY);
                    Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_COLOR_ARRAY);
                    Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);

                    // The next batch starts again at index 0 and overwrites the old data.
                    mVertexCounter = 0;
                }
                else
                {
                    // Immediate-mode fallback; normals are sent per vertex when UseNormals is set.
                    Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLES);

                    // glVertex3f must come last for each vertex, because it emits the vertex with
                    // the colour, texcoord and normal set just before it.
                    if (mGotTexture)
                    {
                        for (int i = 0; i < mVertexCounter; i++)
                        {
                            Tao.OpenGl.Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
                            Tao.OpenGl.Gl.glTexCoord2f(mTexCoords[i].u, mTexCoords[i].v);
                            if (mUseNormals) Tao.OpenGl.Gl.glNormal3f(mNormals[i].x, mNormals[i].y, mNormals[i].z);
                            Tao.OpenGl.Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
                        }
                    }
                    else
                    {
                         for (int i = 0; i < mVertexCounter; i++)
                        {
                            Tao.OpenGl.Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
                            if (mUseNormals) Tao.OpenGl.Gl.glNormal3f(mNormals[i].x, mNormals[i].y, mNormals[i].z);
                            Tao.OpenGl.Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
                        }
                    }
 
                    Tao.OpenGl.Gl.glEnd();
                    mVertexCounter = 0;
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Reapplied on every Flush, so a value changed through a setter takes effect with the next
        /// batch.
        /// </summary>
        private void SetGLParms()
        {
            if (mGlDepthTest)
            {
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                // GL_LEQUAL lets a fragment at the same depth as one already drawn pass, so
                // geometry drawn again at equal depth still shows.
                Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_LEQUAL);
            }
            else
            {
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            }

            if (mGlAlphaTest)
            {
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_ALPHA_TEST); 
                // With the defaults GL_GREATER and 0.01, fragments whose alpha is 0.01 or lower
                // are discarded.
                Tao.OpenGl.Gl.glAlphaFunc(mGlAlphaFunc, mGlAlphaFuncValue);     
            }
            else
            {
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_ALPHA_TEST);
            }
            
            // The default GL_TRUE keeps depth writes on. Pass GL_FALSE to draw without updating
            // the depth buffer.
            Tao.OpenGl.Gl.glDepthMask(mGlWriteToDepthBuffer);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_MIN_FILTER, mGlMinFilter);
            Tao.OpenGl.Gl.glTexParameteri(Tao.OpenGl.Gl.GL_TEXTURE_2D, Tao.OpenGl.Gl.GL_TEXTURE_MAG_FILTER, mGlMagFilter);
            Tao.OpenGl.Gl.glHint(Tao.OpenGl.Gl.GL_PERSPECTIVE_CORRECTION_HINT, mGlPerspectiveCorrection);
        }
    }
}
