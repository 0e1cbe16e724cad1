// Replacement for SdlDotNet: the native SDL 1.2 layer underneath it. DllImports of Debian's
// libSDL-1.2.so.0, libSDL_image-1.2.so.0 and libSDL_mixer-1.2.so.0, with the SDL 1.2 structures
// laid out for 64-bit (and 32-bit) targets. Internal to the stubs assembly.
using System;
using System.Runtime.InteropServices;

namespace SdlDotNet
{
    /// <summary>
    /// SDL 1.2, SDL_image and SDL_mixer entry points used by the SdlDotNet replacement.
    /// </summary>
    internal static class Sdl
    {
        private const string SdlLibrary = "libSDL-1.2.so.0";
        private const string ImageLibrary = "libSDL_image-1.2.so.0";
        private const string MixerLibrary = "libSDL_mixer-1.2.so.0";

        #region Constants

        public const int SDL_INIT_AUDIO = 0x00000010;
        public const int SDL_INIT_VIDEO = 0x00000020;

        public const int SDL_SWSURFACE = 0x00000000;
        public const int SDL_HWSURFACE = 0x00000001;
        public const int SDL_ASYNCBLIT = 0x00000004;
        public const int SDL_OPENGL = 0x00000002;
        public const int SDL_RESIZABLE = 0x00000010;
        public const int SDL_NOFRAME = 0x00000020;
        public const int SDL_FULLSCREEN = unchecked((int)0x80000000);
        public const int SDL_RLEACCEL = 0x00004000;
        public const int SDL_SRCALPHA = 0x00010000;

        public const byte SDL_KEYDOWN = 2;
        public const byte SDL_KEYUP = 3;
        public const byte SDL_MOUSEBUTTONDOWN = 5;
        public const byte SDL_MOUSEBUTTONUP = 6;
        public const byte SDL_QUIT = 12;
        public const byte SDL_VIDEORESIZE = 16;
        public const byte SDL_PRESSED = 1;

        /// <summary>SDL_Event is a union of at most 24 bytes on 64-bit; this leaves room.</summary>
        public const int SDL_EVENT_SIZE = 64;

        // Byte offsets inside SDL_Event (the same on 32-bit and 64-bit targets).
        public const int EventKeyUnicode = 16;      // SDL_KeyboardEvent.keysym.unicode
        public const int EventMouseButton = 2;      // SDL_MouseButtonEvent.button
        public const int EventMouseState = 3;       // SDL_MouseButtonEvent.state
        public const int EventResizeW = 4;          // SDL_ResizeEvent.w
        public const int EventResizeH = 8;          // SDL_ResizeEvent.h

        public const int AUDIO_S16SYS = 0x8010;
        public const int MIX_INIT_OGG = 0x00000010;

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_Rect
        {
            public short x;
            public short y;
            public ushort w;
            public ushort h;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_Surface
        {
            public int flags;
            public IntPtr format;
            public int w;
            public int h;
            public ushort pitch;
            public IntPtr pixels;
            public int offset;
            public IntPtr hwdata;
            public SDL_Rect clip_rect;
            public int unused1;
            public int locked;
            public IntPtr map;
            public int format_version;
            public int refcount;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_PixelFormat
        {
            public IntPtr palette;
            public byte BitsPerPixel;
            public byte BytesPerPixel;
            public byte Rloss;
            public byte Gloss;
            public byte Bloss;
            public byte Aloss;
            public byte Rshift;
            public byte Gshift;
            public byte Bshift;
            public byte Ashift;
            public int Rmask;
            public int Gmask;
            public int Bmask;
            public int Amask;
            public int colorkey;
            public byte alpha;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_VideoInfo
        {
            public int flags;
            public int video_mem;
            public IntPtr vfmt;
            public int current_w;
            public int current_h;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MusicFinishedDelegate();

        #endregion

        #region SDL

        [DllImport(SdlLibrary)]
        public static extern int SDL_Init(int flags);
        [DllImport(SdlLibrary)]
        public static extern int SDL_InitSubSystem(int flags);
        [DllImport(SdlLibrary)]
        public static extern int SDL_WasInit(int flags);
        [DllImport(SdlLibrary)]
        public static extern void SDL_Quit();
        [DllImport(SdlLibrary, EntryPoint = "SDL_GetError")]
        private static extern IntPtr GetError();

        /// <summary>
        /// The text is copied into a managed string straight away, so a later SDL call that sets a
        /// new error message does not change a string already returned.
        /// </summary>
        public static string SDL_GetError()
        {
            return Marshal.PtrToStringAnsi(GetError());
        }

        [DllImport(SdlLibrary)]
        public static extern int SDL_GetTicks();
        [DllImport(SdlLibrary)]
        public static extern void SDL_Delay(int ms);

        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_SetVideoMode(int width, int height, int bpp, int flags);
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_GetVideoSurface();
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_GetVideoInfo();
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_ListModes(IntPtr format, int flags);
        [DllImport(SdlLibrary)]
        public static extern void SDL_WM_SetCaption(string title, string icon);
        [DllImport(SdlLibrary)]
        public static extern int SDL_GL_SetAttribute(int attr, int value);
        [DllImport(SdlLibrary)]
        public static extern void SDL_GL_SwapBuffers();

        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_CreateRGBSurface(int flags, int width, int height, int depth, int Rmask, int Gmask, int Bmask, int Amask);
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_ConvertSurface(IntPtr src, IntPtr fmt, int flags);
        [DllImport(SdlLibrary)]
        public static extern void SDL_FreeSurface(IntPtr surface);
        [DllImport(SdlLibrary)]
        public static extern int SDL_LockSurface(IntPtr surface);
        [DllImport(SdlLibrary)]
        public static extern void SDL_UnlockSurface(IntPtr surface);
        [DllImport(SdlLibrary)]
        public static extern int SDL_FillRect(IntPtr dst, IntPtr dstrect, int color);
        [DllImport(SdlLibrary)]
        public static extern int SDL_UpperBlit(IntPtr src, ref SDL_Rect srcrect, IntPtr dst, ref SDL_Rect dstrect);
        [DllImport(SdlLibrary)]
        public static extern int SDL_SetAlpha(IntPtr surface, int flag, byte alpha);
        [DllImport(SdlLibrary)]
        public static extern int SDL_MapRGBA(IntPtr format, byte r, byte g, byte b, byte a);
        [DllImport(SdlLibrary)]
        public static extern void SDL_GetRGBA(int pixel, IntPtr format, out byte r, out byte g, out byte b, out byte a);
        [DllImport(SdlLibrary)]
        public static extern int SDL_SaveBMP_RW(IntPtr surface, IntPtr dst, int freedst);

        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_RWFromFile(string file, string mode);
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_RWFromMem(IntPtr mem, int size);
        [DllImport(SdlLibrary)]
        public static extern void SDL_FreeRW(IntPtr area);

        [DllImport(SdlLibrary)]
        public static extern int SDL_PollEvent(IntPtr evt);
        [DllImport(SdlLibrary)]
        public static extern int SDL_EnableUNICODE(int enable);
        [DllImport(SdlLibrary)]
        public static extern IntPtr SDL_GetKeyState(out int numkeys);
        [DllImport(SdlLibrary, EntryPoint = "SDL_GetKeyName")]
        private static extern IntPtr GetKeyName(int key);

        public static string SDL_GetKeyName(int key)
        {
            return Marshal.PtrToStringAnsi(GetKeyName(key));
        }

        [DllImport(SdlLibrary)]
        public static extern byte SDL_GetMouseState(out int x, out int y);
        [DllImport(SdlLibrary)]
        public static extern void SDL_WarpMouse(ushort x, ushort y);

        #endregion

        #region SDL_image

        [DllImport(ImageLibrary)]
        public static extern IntPtr IMG_Load(string file);

        #endregion

        #region SDL_mixer

        [DllImport(MixerLibrary)]
        public static extern int Mix_Init(int flags);
        [DllImport(MixerLibrary)]
        public static extern int Mix_OpenAudio(int frequency, ushort format, int channels, int chunksize);
        [DllImport(MixerLibrary)]
        public static extern void Mix_CloseAudio();
        [DllImport(MixerLibrary)]
        public static extern int Mix_AllocateChannels(int numchans);
        [DllImport(MixerLibrary)]
        public static extern IntPtr Mix_LoadWAV_RW(IntPtr src, int freesrc);
        [DllImport(MixerLibrary)]
        public static extern void Mix_FreeChunk(IntPtr chunk);
        [DllImport(MixerLibrary)]
        public static extern int Mix_PlayChannelTimed(int channel, IntPtr chunk, int loops, int ticks);
        [DllImport(MixerLibrary)]
        public static extern int Mix_FadeInChannelTimed(int channel, IntPtr chunk, int loops, int ms, int ticks);
        [DllImport(MixerLibrary)]
        public static extern int Mix_FadeOutChannel(int which, int ms);
        [DllImport(MixerLibrary)]
        public static extern int Mix_HaltChannel(int channel);
        [DllImport(MixerLibrary)]
        public static extern int Mix_Volume(int channel, int volume);
        [DllImport(MixerLibrary)]
        public static extern int Mix_SetPanning(int channel, byte left, byte right);
        [DllImport(MixerLibrary)]
        public static extern int Mix_Playing(int channel);

        [DllImport(MixerLibrary)]
        public static extern IntPtr Mix_LoadMUS(string file);
        [DllImport(MixerLibrary)]
        public static extern IntPtr Mix_LoadMUS_RW(IntPtr rw);
        [DllImport(MixerLibrary)]
        public static extern void Mix_FreeMusic(IntPtr music);
        [DllImport(MixerLibrary)]
        public static extern int Mix_PlayMusic(IntPtr music, int loops);
        [DllImport(MixerLibrary)]
        public static extern int Mix_FadeOutMusic(int ms);
        [DllImport(MixerLibrary)]
        public static extern int Mix_PlayingMusic();
        [DllImport(MixerLibrary)]
        public static extern int Mix_FadingMusic();
        [DllImport(MixerLibrary)]
        public static extern int Mix_VolumeMusic(int volume);
        /// <summary>
        /// SDL_mixer keeps only the native function pointer made from the delegate, so the caller
        /// must keep the delegate referenced from managed code for as long as it stays hooked; if
        /// the garbage collector frees it, the mixer calls a dead pointer when music ends.
        /// </summary>
        [DllImport(MixerLibrary)]
        public static extern void Mix_HookMusicFinished(MusicFinishedDelegate musicFinished);

        #endregion
    }
}
