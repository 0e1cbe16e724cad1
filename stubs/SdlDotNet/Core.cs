// Replacement for SdlDotNet.Core (SdlDotNet 6.1 API) over SDL 1.2 through DllImport: the event
// loop that pumps SDL's events on the calling thread and raises them as .NET events, and the base
// of the classes that own an SDL resource.
using System;
using System.Runtime.InteropServices;
using SdlDotNet.Audio;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace SdlDotNet.Core
{
    /// <summary>
    /// An object holding a native SDL resource that is released on Dispose or finalisation.
    /// </summary>
    public abstract class BaseSdlResource : IDisposable
    {
        private IntPtr mHandle = IntPtr.Zero;
        private bool mOwned = true;

        /// <summary>
        /// The native pointer. Zero when nothing was loaded (e.g. sound with no audio device).
        /// </summary>
        internal IntPtr Handle
        {
            get { return mHandle; }
            set { mHandle = value; }
        }

        /// <summary>
        /// False for resources SDL itself owns, such as the screen surface.
        /// </summary>
        internal bool Owned
        {
            get { return mOwned; }
            set { mOwned = value; }
        }

        /// <summary>
        /// Releases the native resource behind handle.
        /// </summary>
        protected abstract void CloseHandle(IntPtr handle);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mHandle != IntPtr.Zero && mOwned)
            {
                CloseHandle(mHandle);
            }
            mHandle = IntPtr.Zero;
        }

        ~BaseSdlResource()
        {
            Dispose(false);
        }
    }

    public class QuitEventArgs : EventArgs
    {
    }

    public class TickEventArgs : EventArgs
    {
        private float mSecondsElapsed;
        private int mFps;

        internal TickEventArgs(float secondsElapsed, int fps)
        {
            mSecondsElapsed = secondsElapsed;
            mFps = fps;
        }

        /// <summary>
        /// Seconds since the previous tick (or since Run started, for the first tick).
        /// </summary>
        public float SecondsElapsed { get { return mSecondsElapsed; } }

        /// <summary>
        /// Ticks counted over the last whole second; 0 during the first second.
        /// </summary>
        public int Fps { get { return mFps; } }
    }

    /// <summary>
    /// SDL's event queue as .NET events, raised on the thread that calls Run.
    /// </summary>
    public static class Events
    {
        private static int mTargetFps = 60;
        private static bool mQuit = false;

        public static event EventHandler<QuitEventArgs> Quit;
        public static event EventHandler<TickEventArgs> Tick;
        public static event EventHandler<VideoResizeEventArgs> VideoResize;
        public static event EventHandler<KeyboardEventArgs> KeyboardDown;
        public static event EventHandler<KeyboardEventArgs> KeyboardUp;
        public static event EventHandler<MouseButtonEventArgs> MouseButtonDown;
        public static event EventHandler<MouseButtonEventArgs> MouseButtonUp;
        public static event EventHandler<MusicFinishedEventArgs> MusicFinished;

        /// <summary>
        /// The same as TargetFps.
        /// </summary>
        public static int Fps
        {
            get { return mTargetFps; }
            set { TargetFps = value; }
        }

        /// <summary>
        /// Ticks per second that Run aims for; it sleeps between ticks to keep to it.
        /// </summary>
        public static int TargetFps
        {
            get { return mTargetFps; }
            set { mTargetFps = Math.Max(1, value); }
        }

        /// <summary>
        /// Pumps SDL's events, raises them and a Tick per frame until QuitApplication is called,
        /// then closes the mixer and SDL.
        /// </summary>
        public static void Run()
        {
            Video.Initialize();

            IntPtr evt = Marshal.AllocHGlobal(Sdl.SDL_EVENT_SIZE);
            int lastTick = Sdl.SDL_GetTicks();
            double nextTick = lastTick;
            int fpsStart = lastTick;
            int fpsCount = 0;
            int fps = 0;
            try
            {
                while (!mQuit)
                {
                    while (!mQuit && Sdl.SDL_PollEvent(evt) != 0)
                    {
                        Dispatch(evt);
                    }
                    if (!mQuit && MusicPlayer.TakeFinished() && MusicFinished != null)
                    {
                        MusicFinished(null, new MusicFinishedEventArgs());
                    }
                    if (mQuit)
                    {
                        break;
                    }

                    // Frames are scheduled at fixed steps; a late frame restarts the schedule.
                    double step = 1000.0 / mTargetFps;
                    nextTick += step;
                    int now = Sdl.SDL_GetTicks();
                    if (nextTick > now)
                    {
                        Sdl.SDL_Delay((int)(nextTick - now));
                        now = Sdl.SDL_GetTicks();
                    }
                    else if (now - nextTick > step)
                    {
                        nextTick = now;
                    }

                    fpsCount++;
                    if (now - fpsStart >= 1000)
                    {
                        fps = fpsCount * 1000 / (now - fpsStart);
                        fpsCount = 0;
                        fpsStart = now;
                    }

                    TickEventArgs args = new TickEventArgs((now - lastTick) / 1000.0f, fps);
                    lastTick = now;
                    if (Tick != null)
                    {
                        Tick(null, args);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(evt);
            }

            Mixer.Close();
            Sdl.SDL_Quit();
        }

        /// <summary>
        /// Makes Run return once the current event or tick handler is done.
        /// </summary>
        public static void QuitApplication()
        {
            mQuit = true;
        }

        private static void Dispatch(IntPtr evt)
        {
            byte type = Marshal.ReadByte(evt);
            switch (type)
            {
                case Sdl.SDL_QUIT:
                    if (Quit != null)
                        Quit(null, new QuitEventArgs());
                    break;
                case Sdl.SDL_VIDEORESIZE:
                    if (VideoResize != null)
                        VideoResize(null, new VideoResizeEventArgs(Marshal.ReadInt32(evt, Sdl.EventResizeW), Marshal.ReadInt32(evt, Sdl.EventResizeH)));
                    break;
                case Sdl.SDL_KEYDOWN:
                    if (KeyboardDown != null)
                        KeyboardDown(null, new KeyboardEventArgs((char)Marshal.ReadInt16(evt, Sdl.EventKeyUnicode)));
                    break;
                case Sdl.SDL_KEYUP:
                    if (KeyboardUp != null)
                        KeyboardUp(null, new KeyboardEventArgs((char)Marshal.ReadInt16(evt, Sdl.EventKeyUnicode)));
                    break;
                case Sdl.SDL_MOUSEBUTTONDOWN:
                case Sdl.SDL_MOUSEBUTTONUP:
                    MouseButtonEventArgs args = new MouseButtonEventArgs((MouseButton)Marshal.ReadByte(evt, Sdl.EventMouseButton), Marshal.ReadByte(evt, Sdl.EventMouseState) == Sdl.SDL_PRESSED);
                    EventHandler<MouseButtonEventArgs> handler = type == Sdl.SDL_MOUSEBUTTONDOWN ? MouseButtonDown : MouseButtonUp;
                    if (handler != null)
                        handler(null, args);
                    break;
            }
        }
    }
}
