// Replacement for SdlDotNet.Graphics (SdlDotNet 6.1 API) over SDL 1.2 and SDL_image through
// DllImport: the video mode with its OpenGL context, and surfaces with real pixels.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SdlDotNet.Core;

namespace SdlDotNet.Graphics
{
    /// <summary>
    /// SDL_GLattr values.
    /// </summary>
    public enum OpenGLAttr
    {
        StencilSize = 7
    }

    public class VideoResizeEventArgs : EventArgs
    {
        private int mWidth;
        private int mHeight;

        internal VideoResizeEventArgs(int width, int height)
        {
            mWidth = width;
            mHeight = height;
        }

        public int Width { get { return mWidth; } }
        public int Height { get { return mHeight; } }
    }

    /// <summary>
    /// The window: video mode, OpenGL context and caption.
    /// </summary>
    public static class Video
    {
        private static Surface mScreen = null;

        /// <summary>
        /// Starts SDL's video (and event) subsystem once.
        /// </summary>
        internal static void Initialize()
        {
            if (Sdl.SDL_WasInit(Sdl.SDL_INIT_VIDEO) == 0 && Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_VIDEO) != 0)
            {
                throw new InvalidOperationException("SDL video: " + Sdl.SDL_GetError());
            }
        }

        public static Surface SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool openGL, bool fullScreen, bool hardwareSurface, bool frame)
        {
            Initialize();

            int flags = 0;
            if (resizable) flags |= Sdl.SDL_RESIZABLE;
            if (openGL) flags |= Sdl.SDL_OPENGL;
            if (fullScreen) flags |= Sdl.SDL_FULLSCREEN;
            if (hardwareSurface) flags |= Sdl.SDL_HWSURFACE;
            if (!frame) flags |= Sdl.SDL_NOFRAME;

            IntPtr handle = Sdl.SDL_SetVideoMode(width, height, bitsPerPixel, flags);
            if (handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL_SetVideoMode: " + Sdl.SDL_GetError());
            }
            return Screen;
        }

        /// <summary>
        /// The window's surface, or null before SetVideoMode.
        /// </summary>
        public static Surface Screen
        {
            get
            {
                IntPtr handle = Sdl.SDL_GetVideoSurface();
                if (handle == IntPtr.Zero)
                    return null;
                if (mScreen == null || mScreen.Handle != handle)
                    mScreen = new Surface(handle, false);
                return mScreen;
            }
        }

        public static string WindowCaption
        {
            set { Sdl.SDL_WM_SetCaption(value, value); }
        }

        public static void GLSwapBuffers()
        {
            Sdl.SDL_GL_SwapBuffers();
        }

        /// <summary>
        /// Takes effect at the next SetVideoMode.
        /// </summary>
        public static void GLSetAttribute(OpenGLAttr attribute, int value)
        {
            Initialize();
            Sdl.SDL_GL_SetAttribute((int)attribute, value);
        }

        /// <summary>
        /// Full-screen sizes in SDL's order (largest first). When SDL allows any size, or lists
        /// none, this gives the desktop's current size.
        /// </summary>
        public static Size[] ListModes()
        {
            Initialize();

            IntPtr modes = Sdl.SDL_ListModes(IntPtr.Zero, Sdl.SDL_FULLSCREEN | Sdl.SDL_HWSURFACE);
            if (modes == IntPtr.Zero || modes == new IntPtr(-1))
            {
                Sdl.SDL_VideoInfo info = (Sdl.SDL_VideoInfo)Marshal.PtrToStructure(Sdl.SDL_GetVideoInfo(), typeof(Sdl.SDL_VideoInfo));
                return new Size[] { new Size(info.current_w, info.current_h) };
            }

            int count = 0;
            while (Marshal.ReadIntPtr(modes, count * IntPtr.Size) != IntPtr.Zero)
                count++;

            Size[] sizes = new Size[count];
            for (int i = 0; i < count; i++)
            {
                Sdl.SDL_Rect rect = (Sdl.SDL_Rect)Marshal.PtrToStructure(Marshal.ReadIntPtr(modes, i * IntPtr.Size), typeof(Sdl.SDL_Rect));
                sizes[i] = new Size(rect.w, rect.h);
            }
            return sizes;
        }
    }

    /// <summary>
    /// An SDL_Surface: a block of pixels in some pixel format.
    /// </summary>
    public class Surface : BaseSdlResource
    {
        private static readonly int OffsetFlags = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "flags");
        private static readonly int OffsetFormat = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "format");
        private static readonly int OffsetW = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "w");
        private static readonly int OffsetH = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "h");
        private static readonly int OffsetPitch = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "pitch");
        private static readonly int OffsetPixels = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "pixels");
        private static readonly int OffsetOffset = (int)Marshal.OffsetOf(typeof(Sdl.SDL_Surface), "offset");
        private static readonly int OffsetBytesPerPixel = (int)Marshal.OffsetOf(typeof(Sdl.SDL_PixelFormat), "BytesPerPixel");

        internal Surface(IntPtr handle, bool owned)
        {
            Handle = handle;
            Owned = owned;
        }

        /// <summary>
        /// Loads an image file (PNG, JPEG, BMP, ...) through SDL_image, in the file's own format.
        /// </summary>
        public Surface(string file)
        {
            Handle = Sdl.IMG_Load(file);
            if (Handle == IntPtr.Zero)
            {
                throw new System.IO.FileLoadException("IMG_Load: " + Sdl.SDL_GetError(), file);
            }
        }

        /// <summary>
        /// A blank 32-bit ARGB surface (A 0xFF000000, R 0xFF0000, G 0xFF00, B 0xFF), whose pixels
        /// are the bytes B, G, R, A in memory with a pitch of width * 4.
        /// </summary>
        public Surface(int width, int height)
            : this(width, height, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, unchecked((int)0xFF000000))
        {
        }

        /// <summary>
        /// A blank surface with the given depth and channel masks.
        /// </summary>
        public Surface(int width, int height, int bitsPerPixel, int redMask, int greenMask, int blueMask, int alphaMask)
        {
            Handle = Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, bitsPerPixel, redMask, greenMask, blueMask, alphaMask);
            if (Handle == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL_CreateRGBSurface: " + Sdl.SDL_GetError());
            }
        }

        protected override void CloseHandle(IntPtr handle)
        {
            Sdl.SDL_FreeSurface(handle);
        }

        public int Width { get { return Marshal.ReadInt32(Handle, OffsetW); } }
        public int Height { get { return Marshal.ReadInt32(Handle, OffsetH); } }

        private int Pitch { get { return (ushort)Marshal.ReadInt16(Handle, OffsetPitch); } }
        private int Flags { get { return Marshal.ReadInt32(Handle, OffsetFlags); } }
        private IntPtr Format { get { return Marshal.ReadIntPtr(Handle, OffsetFormat); } }
        private int BytesPerPixel { get { return Marshal.ReadByte(Format, OffsetBytesPerPixel); } }

        /// <summary>
        /// The first pixel. Valid for direct access while the surface is locked (if MustLock).
        /// </summary>
        public IntPtr Pixels { get { return Marshal.ReadIntPtr(Handle, OffsetPixels); } }

        /// <summary>
        /// True when Lock must be called before reading or writing Pixels (SDL_MUSTLOCK).
        /// </summary>
        public bool MustLock
        {
            get
            {
                return Marshal.ReadInt32(Handle, OffsetOffset) != 0 ||
                    (Flags & (Sdl.SDL_HWSURFACE | Sdl.SDL_ASYNCBLIT | Sdl.SDL_RLEACCEL)) != 0;
            }
        }

        public void Lock()
        {
            Sdl.SDL_LockSurface(Handle);
        }

        public void Unlock()
        {
            Sdl.SDL_UnlockSurface(Handle);
        }

        /// <summary>
        /// Whether blits from this surface blend with its alpha (SDL_SRCALPHA). Switch it off to
        /// copy the pixels, alpha included, onto another surface with an alpha channel.
        /// </summary>
        public bool AlphaBlending
        {
            get { return (Flags & Sdl.SDL_SRCALPHA) != 0; }
            set { Sdl.SDL_SetAlpha(Handle, value ? Sdl.SDL_SRCALPHA : 0, 255); }
        }

        /// <summary>
        /// Sets one pixel to color, alpha included, with no blending. Points outside the surface
        /// are ignored.
        /// </summary>
        public void Draw(Point point, Color color)
        {
            if (point.X < 0 || point.Y < 0 || point.X >= Width || point.Y >= Height)
                return;

            int value = Sdl.SDL_MapRGBA(Format, color.R, color.G, color.B, color.A);
            bool mustLock = MustLock;
            if (mustLock) Lock();
            int bytes = BytesPerPixel;
            IntPtr pixel = new IntPtr(Pixels.ToInt64() + (long)point.Y * Pitch + point.X * bytes);
            switch (bytes)
            {
                case 1:
                    Marshal.WriteByte(pixel, (byte)value);
                    break;
                case 2:
                    Marshal.WriteInt16(pixel, (short)value);
                    break;
                case 3:
                    Marshal.WriteByte(pixel, 0, (byte)value);
                    Marshal.WriteByte(pixel, 1, (byte)(value >> 8));
                    Marshal.WriteByte(pixel, 2, (byte)(value >> 16));
                    break;
                default:
                    Marshal.WriteInt32(pixel, value);
                    break;
            }
            if (mustLock) Unlock();
        }

        /// <summary>
        /// Reads one pixel as a colour, whatever the surface's format.
        /// </summary>
        public Color GetPixel(Point point)
        {
            if (point.X < 0 || point.Y < 0 || point.X >= Width || point.Y >= Height)
                throw new ArgumentOutOfRangeException("point");

            bool mustLock = MustLock;
            if (mustLock) Lock();
            int bytes = BytesPerPixel;
            IntPtr pixel = new IntPtr(Pixels.ToInt64() + (long)point.Y * Pitch + point.X * bytes);
            int value;
            switch (bytes)
            {
                case 1:
                    value = Marshal.ReadByte(pixel);
                    break;
                case 2:
                    value = (ushort)Marshal.ReadInt16(pixel);
                    break;
                case 3:
                    value = Marshal.ReadByte(pixel, 0) | (Marshal.ReadByte(pixel, 1) << 8) | (Marshal.ReadByte(pixel, 2) << 16);
                    break;
                default:
                    value = Marshal.ReadInt32(pixel);
                    break;
            }
            if (mustLock) Unlock();

            byte r, g, b, a;
            Sdl.SDL_GetRGBA(value, Format, out r, out g, out b, out a);
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Sets every pixel to color, alpha included. Returns the filled rectangle.
        /// </summary>
        public Rectangle Fill(Color color)
        {
            Sdl.SDL_FillRect(Handle, IntPtr.Zero, Sdl.SDL_MapRGBA(Format, color.R, color.G, color.B, color.A));
            return new Rectangle(0, 0, Width, Height);
        }

        /// <summary>
        /// SDL_BlitSurface of sourceRectangle of source onto this surface at destinationRectangle's
        /// position. Returns the area drawn, after clipping.
        /// </summary>
        public Rectangle Blit(Surface source, Rectangle destinationRectangle, Rectangle sourceRectangle)
        {
            Sdl.SDL_Rect src = ToSdl(sourceRectangle);
            Sdl.SDL_Rect dst = ToSdl(destinationRectangle);
            Sdl.SDL_UpperBlit(source.Handle, ref src, Handle, ref dst);
            return new Rectangle(dst.x, dst.y, dst.w, dst.h);
        }

        private static Sdl.SDL_Rect ToSdl(Rectangle rectangle)
        {
            Sdl.SDL_Rect rect;
            rect.x = (short)rectangle.X;
            rect.y = (short)rectangle.Y;
            rect.w = (ushort)rectangle.Width;
            rect.h = (ushort)rectangle.Height;
            return rect;
        }

        /// <summary>
        /// A copy in the same format with the rows in reverse order.
        /// </summary>
        public Surface CreateFlippedVerticalSurface()
        {
            Surface flipped = new Surface(Copy(Format), true);

            flipped.Lock();
            int height = flipped.Height;
            int pitch = flipped.Pitch;
            long pixels = flipped.Pixels.ToInt64();
            byte[] top = new byte[pitch];
            byte[] bottom = new byte[pitch];
            for (int y = 0; y < height / 2; y++)
            {
                IntPtr topRow = new IntPtr(pixels + (long)y * pitch);
                IntPtr bottomRow = new IntPtr(pixels + (long)(height - 1 - y) * pitch);
                Marshal.Copy(topRow, top, 0, pitch);
                Marshal.Copy(bottomRow, bottom, 0, pitch);
                Marshal.Copy(bottom, 0, topRow, pitch);
                Marshal.Copy(top, 0, bottomRow, pitch);
            }
            flipped.Unlock();
            return flipped;
        }

        /// <summary>
        /// The pixels as a new 32-bit ARGB bitmap.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                IntPtr argb = Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, 1, 1, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, unchecked((int)0xFF000000));
                Surface converted = new Surface(Copy(Marshal.ReadIntPtr(argb, OffsetFormat)), true);
                Sdl.SDL_FreeSurface(argb);

                int width = converted.Width;
                int height = converted.Height;
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                converted.Lock();
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(new IntPtr(converted.Pixels.ToInt64() + (long)y * converted.Pitch), row, 0, row.Length);
                    Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row.Length);
                }
                converted.Unlock();
                bitmap.UnlockBits(data);
                converted.Dispose();
                return bitmap;
            }
        }

        /// <summary>
        /// Writes the surface to a BMP file.
        /// </summary>
        public void SaveBmp(string file)
        {
            Sdl.SDL_SaveBMP_RW(Handle, Sdl.SDL_RWFromFile(file, "wb"), 1);
        }

        /// <summary>
        /// A new SDL surface holding this one's pixels (alpha kept) in the given pixel format.
        /// </summary>
        private IntPtr Copy(IntPtr format)
        {
            IntPtr copy = Sdl.SDL_ConvertSurface(Handle, format, Sdl.SDL_SWSURFACE);
            if (copy == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL_ConvertSurface: " + Sdl.SDL_GetError());
            }
            return copy;
        }
    }
}

namespace SdlDotNet.Graphics.Primitives
{
    /// <summary>
    /// Nothing of SdlDotNet.Graphics.Primitives is used; this type only lets the program's
    /// `using SdlDotNet.Graphics.Primitives;` lines name an existing namespace.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
