// Replacement for Tao.OpenGl (Tao Framework) over the system OpenGL library (Debian's libGL.so.1,
// Mesa) through DllImport. It holds only the Gl members the program calls, with Tao's names and
// signatures.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    /// <summary>
    /// OpenGL 1.x entry points and enumerants.
    /// </summary>
    public static class Gl
    {
        private const string Library = "libGL.so.1";

        #region Constants

        public const int GL_FALSE = 0;
        public const int GL_TRUE = 1;
        public const int GL_LINES = 0x0001;
        public const int GL_LINE_STRIP = 0x0003;
        public const int GL_TRIANGLES = 0x0004;
        public const int GL_TRIANGLE_STRIP = 0x0005;
        public const int GL_TRIANGLE_FAN = 0x0006;
        public const int GL_QUADS = 0x0007;
        public const int GL_QUAD_STRIP = 0x0008;
        public const int GL_DEPTH_BUFFER_BIT = 0x0100;
        public const int GL_STENCIL_BUFFER_BIT = 0x0400;
        public const int GL_COLOR_BUFFER_BIT = 0x4000;
        public const int GL_EQUAL = 0x0202;
        public const int GL_LEQUAL = 0x0203;
        public const int GL_GREATER = 0x0204;
        public const int GL_ALWAYS = 0x0207;
        public const int GL_SRC_ALPHA = 0x0302;
        public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
        public const int GL_LINE_SMOOTH = 0x0B20;
        public const int GL_DEPTH_TEST = 0x0B71;
        public const int GL_STENCIL_TEST = 0x0B90;
        public const int GL_ALPHA_TEST = 0x0BC0;
        public const int GL_BLEND = 0x0BE2;
        public const int GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50;
        public const int GL_TEXTURE_2D = 0x0DE1;
        public const int GL_NICEST = 0x1102;
        public const int GL_COMPILE = 0x1300;
        public const int GL_UNSIGNED_BYTE = 0x1401;
        public const int GL_FLOAT = 0x1406;
        public const int GL_MODELVIEW = 0x1700;
        public const int GL_PROJECTION = 0x1701;
        public const int GL_RGBA = 0x1908;
        public const int GL_KEEP = 0x1E00;
        public const int GL_REPLACE = 0x1E01;
        public const int GL_EXTENSIONS = 0x1F03;
        public const int GL_NEAREST = 0x2600;
        public const int GL_LINEAR = 0x2601;
        public const int GL_TEXTURE_MAG_FILTER = 0x2800;
        public const int GL_TEXTURE_MIN_FILTER = 0x2801;
        public const int GL_VERTEX_ARRAY = 0x8074;
        public const int GL_NORMAL_ARRAY = 0x8075;
        public const int GL_COLOR_ARRAY = 0x8076;
        public const int GL_TEXTURE_COORD_ARRAY = 0x8078;
        public const int GL_BGRA = 0x80E1;
        public const int GL_TEXTURE0_ARB = 0x84C0;
        public const int GL_MAX_TEXTURE_UNITS = 0x84E2;

        #endregion

        #region Client arrays

        /// <summary>
        /// Arrays handed to the gl*Pointer functions, pinned per client array until that array is
        /// disabled or given a new pointer, because glDrawArrays reads them after the call.
        /// </summary>
        private static Dictionary<int, GCHandle> mPinnedArrays = new Dictionary<int, GCHandle>();

        private static IntPtr Pin(int array, object data)
        {
            // Any earlier pin for this client array is freed first, so each array holds at most
            // one pinned handle. A null array only frees the old pin and passes GL a zero pointer.
            Unpin(array);
            if (data == null)
                return IntPtr.Zero;

            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // The pin is keyed by the client-state enumerant, such as GL_VERTEX_ARRAY, not by the
            // data. Handing one array object to two pointer functions pins it twice, once under
            // each key, and each pin is freed separately.
            mPinnedArrays[array] = handle;
            return handle.AddrOfPinnedObject();
        }

        private static void Unpin(int array)
        {
            GCHandle handle;
            if (mPinnedArrays.TryGetValue(array, out handle))
            {
                handle.Free();
                mPinnedArrays.Remove(array);
            }
        }

        public static void glVertexPointer(int size, int type, int stride, object pointer)
        {
            VertexPointer(size, type, stride, Pin(GL_VERTEX_ARRAY, pointer));
        }

        public static void glColorPointer(int size, int type, int stride, object pointer)
        {
            ColorPointer(size, type, stride, Pin(GL_COLOR_ARRAY, pointer));
        }

        public static void glTexCoordPointer(int size, int type, int stride, object pointer)
        {
            TexCoordPointer(size, type, stride, Pin(GL_TEXTURE_COORD_ARRAY, pointer));
        }

        public static void glNormalPointer(int type, int stride, object pointer)
        {
            NormalPointer(type, stride, Pin(GL_NORMAL_ARRAY, pointer));
        }

        public static void glDisableClientState(int array)
        {
            DisableClientState(array);
            // GL stops reading the array once the state is disabled, so the pin is released only
            // after that call. A pointer that is never replaced and never disabled stays pinned
            // for as long as the process runs.
            Unpin(array);
        }

        [DllImport(Library, EntryPoint = "glVertexPointer")]
        private static extern void VertexPointer(int size, int type, int stride, IntPtr pointer);
        [DllImport(Library, EntryPoint = "glColorPointer")]
        private static extern void ColorPointer(int size, int type, int stride, IntPtr pointer);
        [DllImport(Library, EntryPoint = "glTexCoordPointer")]
        private static extern void TexCoordPointer(int size, int type, int stride, IntPtr pointer);
        [DllImport(Library, EntryPoint = "glNormalPointer")]
        private static extern void NormalPointer(int type, int stride, IntPtr pointer);
        [DllImport(Library, EntryPoint = "glDisableClientState")]
        private static extern void DisableClientState(int array);

        /// <summary>
        /// Enabling a client array pins nothing. Only the pointer setters above pin, and only the
        /// wrapped glDisableClientState or a new pointer releases a pin.
        /// </summary>
        [DllImport(Library)]
        public static extern void glEnableClientState(int array);
        [DllImport(Library)]
        public static extern void glDrawArrays(int mode, int first, int count);

        #endregion

        #region Values taken as int that GL takes as GLboolean or returns as a C string

        /// <summary>
        /// Returns the string GL gives for name, or null when no context is current.
        /// </summary>
        public static string glGetString(int name)
        {
            IntPtr text = GetString(name);
            return text == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(text);
        }

        public static void glColorMask(int red, int green, int blue, int alpha)
        {
            // GLboolean is a single byte, so each int is cut to its low byte: 1 stays GL_TRUE and
            // 0 stays GL_FALSE, but 256 also becomes GL_FALSE.
            ColorMask((byte)red, (byte)green, (byte)blue, (byte)alpha);
        }

        public static void glDepthMask(int flag)
        {
            // The same cut applies here: only the low byte of flag reaches GL, so callers should
            // pass GL_TRUE or GL_FALSE.
            DepthMask((byte)flag);
        }

        [DllImport(Library, EntryPoint = "glGetString")]
        private static extern IntPtr GetString(int name);
        [DllImport(Library, EntryPoint = "glColorMask")]
        private static extern void ColorMask(byte red, byte green, byte blue, byte alpha);
        [DllImport(Library, EntryPoint = "glDepthMask")]
        private static extern void DepthMask(byte flag);

        #endregion

        #region State

        [DllImport(Library)]
        public static extern void glEnable(int cap);
        [DllImport(Library)]
        public static extern void glDisable(int cap);
        [DllImport(Library)]
        public static extern void glAlphaFunc(int func, float reference);
        [DllImport(Library)]
        public static extern void glBlendFunc(int sfactor, int dfactor);
        [DllImport(Library)]
        public static extern void glDepthFunc(int func);
        [DllImport(Library)]
        public static extern void glStencilFunc(int func, int reference, int mask);
        [DllImport(Library)]
        public static extern void glStencilOp(int fail, int zfail, int zpass);
        [DllImport(Library)]
        public static extern void glHint(int target, int mode);
        [DllImport(Library)]
        public static extern void glPointSize(float size);
        [DllImport(Library)]
        public static extern void glGetIntegerv(int pname, [Out] int[] parameters);
        [DllImport(Library)]
        public static extern void glClear(int mask);
        [DllImport(Library)]
        public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(Library)]
        public static extern void glViewport(int x, int y, int width, int height);
        [DllImport(Library)]
        public static extern void glReadPixels(int x, int y, int width, int height, int format, int type, IntPtr pixels);
        [DllImport(Library)]
        public static extern void glFinish();

        #endregion

        #region Matrices

        [DllImport(Library)]
        public static extern void glMatrixMode(int mode);
        [DllImport(Library)]
        public static extern void glLoadIdentity();
        [DllImport(Library)]
        public static extern void glLoadMatrixf(float[] m);
        [DllImport(Library)]
        public static extern void glPushMatrix();
        [DllImport(Library)]
        public static extern void glPopMatrix();
        [DllImport(Library)]
        public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);
        [DllImport(Library)]
        public static extern void glTranslatef(float x, float y, float z);
        [DllImport(Library)]
        public static extern void glRotatef(float angle, float x, float y, float z);
        [DllImport(Library)]
        public static extern void glScalef(float x, float y, float z);

        #endregion

        #region Immediate mode

        [DllImport(Library)]
        public static extern void glBegin(int mode);
        [DllImport(Library)]
        public static extern void glEnd();
        [DllImport(Library)]
        public static extern void glColor4f(float red, float green, float blue, float alpha);
        [DllImport(Library)]
        public static extern void glNormal3f(float nx, float ny, float nz);
        [DllImport(Library)]
        public static extern void glTexCoord2f(float s, float t);
        [DllImport(Library)]
        public static extern void glTexCoord3f(float s, float t, float r);
        [DllImport(Library)]
        public static extern void glTexCoord4f(float s, float t, float r, float q);
        [DllImport(Library)]
        public static extern void glMultiTexCoord2f(int target, float s, float t);
        [DllImport(Library)]
        public static extern void glVertex2f(float x, float y);
        [DllImport(Library)]
        public static extern void glVertex2i(int x, int y);
        [DllImport(Library)]
        public static extern void glVertex3f(float x, float y, float z);
        [DllImport(Library)]
        public static extern void glVertex3i(int x, int y, int z);

        #endregion

        #region Display lists

        [DllImport(Library)]
        public static extern int glGenLists(int range);
        [DllImport(Library)]
        public static extern void glNewList(int list, int mode);
        [DllImport(Library)]
        public static extern void glEndList();
        [DllImport(Library)]
        public static extern void glCallList(int list);
        [DllImport(Library)]
        public static extern void glDeleteLists(int list, int range);

        #endregion

        #region Textures

        [DllImport(Library)]
        public static extern void glGenTextures(int n, [Out] int[] textures);
        [DllImport(Library)]
        public static extern void glDeleteTextures(int n, int[] textures);
        [DllImport(Library)]
        public static extern void glBindTexture(int target, int texture);
        [DllImport(Library)]
        public static extern void glTexParameteri(int target, int pname, int param);
        [DllImport(Library)]
        public static extern void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels);

        #endregion
    }
}
