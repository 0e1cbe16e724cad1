// Replacement for SdlDotNet.Audio (SdlDotNet 6.1 API) over SDL_mixer 1.2 through DllImport:
// the mixer, its channels, sound samples and streamed music. When the audio device cannot be
// opened, sounds and music load as empty and playing them does nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using SdlDotNet.Core;

namespace SdlDotNet.Audio
{
    public static class Mixer
    {
        private static bool mOpen = false;

        /// <summary>
        /// True once Initialize has opened the audio device.
        /// </summary>
        internal static bool IsOpen { get { return mOpen; } }

        /// <summary>
        /// Opens the audio device (44.1 kHz, 16-bit stereo). Returns false when there is none.
        /// </summary>
        public static bool Initialize()
        {
            if (mOpen)
                return true;

            if (Sdl.SDL_WasInit(Sdl.SDL_INIT_AUDIO) == 0 && Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_AUDIO) != 0)
                return false;

            Sdl.Mix_Init(Sdl.MIX_INIT_OGG);
            mOpen = Sdl.Mix_OpenAudio(44100, Sdl.AUDIO_S16SYS, 2, 1024) == 0;
            return mOpen;
        }

        internal static void Close()
        {
            if (mOpen)
            {
                Sdl.Mix_CloseAudio();
                mOpen = false;
            }
        }

        /// <summary>
        /// Number of mixing channels; setting it adds or removes channels.
        /// </summary>
        public static int ChannelsAllocated
        {
            get { return Sdl.Mix_AllocateChannels(-1); }
            set { Sdl.Mix_AllocateChannels(value); }
        }

        public static Channel CreateChannel(int index)
        {
            return new Channel(index);
        }
    }

    /// <summary>
    /// One mixing channel, by its index.
    /// </summary>
    public class Channel
    {
        private int mIndex;
        private Sound mSound = null;

        internal Channel(int index)
        {
            mIndex = index;
        }

        /// <summary>
        /// The sound last started on this channel.
        /// </summary>
        public Sound Sound { get { return mSound; } }

        public int Play(Sound sound)
        {
            return Play(sound, false);
        }

        /// <summary>
        /// Plays sound once, or forever when loop is true. Returns the channel, or -1 when
        /// nothing plays.
        /// </summary>
        public int Play(Sound sound, bool loop)
        {
            mSound = sound;
            if (!Mixer.IsOpen || sound.Handle == IntPtr.Zero)
                return -1;
            return Sdl.Mix_PlayChannelTimed(mIndex, sound.Handle, loop ? -1 : 0, -1);
        }

        /// <summary>
        /// Plays sound loops + 1 times (-1: forever), fading in over milliseconds.
        /// </summary>
        public int FadeIn(Sound sound, int milliseconds, int loops)
        {
            mSound = sound;
            if (!Mixer.IsOpen || sound.Handle == IntPtr.Zero)
                return -1;
            return Sdl.Mix_FadeInChannelTimed(mIndex, sound.Handle, loops, milliseconds, -1);
        }

        public int Fadeout(int milliseconds)
        {
            if (!Mixer.IsOpen)
                return 0;
            return Sdl.Mix_FadeOutChannel(mIndex, milliseconds);
        }

        public void Stop()
        {
            if (Mixer.IsOpen)
                Sdl.Mix_HaltChannel(mIndex);
        }

        public bool IsPlaying()
        {
            return Mixer.IsOpen && Sdl.Mix_Playing(mIndex) != 0;
        }

        /// <summary>
        /// 0 to 128 (larger values count as 128).
        /// </summary>
        public int Volume
        {
            get { return Mixer.IsOpen ? Sdl.Mix_Volume(mIndex, -1) : 0; }
            set
            {
                if (Mixer.IsOpen)
                    Sdl.Mix_Volume(mIndex, value);
            }
        }

        /// <summary>
        /// Left and right loudness, 0 to 255 each.
        /// </summary>
        public void SetPanning(int left, int right)
        {
            if (Mixer.IsOpen)
                Sdl.Mix_SetPanning(mIndex, (byte)left, (byte)right);
        }
    }

    /// <summary>
    /// A sound sample decoded into memory (WAV, OGG, ...).
    /// </summary>
    public class Sound : BaseSdlResource
    {
        public Sound(string file)
        {
            if (Mixer.IsOpen)
                Handle = Load(Sdl.SDL_RWFromFile(file, "rb"), file);
        }

        public Sound(byte[] data)
        {
            if (Mixer.IsOpen)
            {
                GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    Handle = Load(Sdl.SDL_RWFromMem(pin.AddrOfPinnedObject(), data.Length), "memory");
                }
                finally
                {
                    pin.Free();
                }
            }
        }

        private static IntPtr Load(IntPtr source, string name)
        {
            IntPtr chunk = Sdl.Mix_LoadWAV_RW(source, 1);
            if (chunk == IntPtr.Zero)
            {
                throw new System.IO.FileLoadException("Mix_LoadWAV_RW: " + Sdl.SDL_GetError(), name);
            }
            return chunk;
        }

        protected override void CloseHandle(IntPtr handle)
        {
            Sdl.Mix_FreeChunk(handle);
        }
    }

    /// <summary>
    /// Sounds by name.
    /// </summary>
    public class SoundDictionary : Dictionary<string, Sound>
    {
    }

    /// <summary>
    /// A piece of music, decoded while it plays.
    /// </summary>
    public class Music : BaseSdlResource
    {
        private GCHandle mData;
        private IntPtr mSource = IntPtr.Zero;

        public Music(string file)
        {
            if (Mixer.IsOpen)
            {
                Handle = Sdl.Mix_LoadMUS(file);
                if (Handle == IntPtr.Zero)
                    throw new System.IO.FileLoadException("Mix_LoadMUS: " + Sdl.SDL_GetError(), file);
            }
        }

        /// <summary>
        /// Music from an encoded file's bytes, which stay pinned until Dispose.
        /// </summary>
        public Music(byte[] data)
        {
            if (Mixer.IsOpen)
            {
                mData = GCHandle.Alloc(data, GCHandleType.Pinned);
                mSource = Sdl.SDL_RWFromMem(mData.AddrOfPinnedObject(), data.Length);
                Handle = Sdl.Mix_LoadMUS_RW(mSource);
                if (Handle == IntPtr.Zero)
                {
                    string error = Sdl.SDL_GetError();
                    Dispose();
                    throw new System.IO.FileLoadException("Mix_LoadMUS_RW: " + error);
                }
            }
        }

        /// <summary>
        /// True when the mixer is open, so music can play.
        /// </summary>
        public static bool IsInitialized { get { return Mixer.IsOpen; } }

        protected override void CloseHandle(IntPtr handle)
        {
            Sdl.Mix_FreeMusic(handle);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (mSource != IntPtr.Zero)
            {
                Sdl.SDL_FreeRW(mSource);
                mSource = IntPtr.Zero;
            }
            if (mData.IsAllocated)
                mData.Free();
        }
    }

    public class MusicFinishedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The one music stream of the mixer.
    /// </summary>
    public static class MusicPlayer
    {
        private static Music mCurrentMusic = null;
        private static Sdl.MusicFinishedDelegate mFinishedHook = null;
        private static int mFinished = 0;

        public static Music CurrentMusic
        {
            get { return mCurrentMusic; }
            set { mCurrentMusic = value; }
        }

        /// <summary>
        /// Makes the music in file the current music.
        /// </summary>
        public static void Load(string file)
        {
            mCurrentMusic = new Music(file);
        }

        /// <summary>
        /// Plays the current music once, or forever when continuous.
        /// </summary>
        public static void Play(bool continuous)
        {
            if (Mixer.IsOpen && mCurrentMusic != null && mCurrentMusic.Handle != IntPtr.Zero)
                Sdl.Mix_PlayMusic(mCurrentMusic.Handle, continuous ? -1 : 1);
        }

        public static void Fadeout(int milliseconds)
        {
            if (Mixer.IsOpen)
                Sdl.Mix_FadeOutMusic(milliseconds);
        }

        public static bool IsPlaying { get { return Mixer.IsOpen && Sdl.Mix_PlayingMusic() != 0; } }

        public static bool IsFading { get { return Mixer.IsOpen && Sdl.Mix_FadingMusic() != 0; } }

        /// <summary>
        /// 0 to 128.
        /// </summary>
        public static int Volume
        {
            set
            {
                if (Mixer.IsOpen)
                    Sdl.Mix_VolumeMusic(value);
            }
        }

        /// <summary>
        /// From now on, music that ends raises Events.MusicFinished inside Events.Run.
        /// </summary>
        public static void EnableMusicFinishedCallback()
        {
            if (mFinishedHook == null)
                mFinishedHook = new Sdl.MusicFinishedDelegate(OnMusicFinished);
            Sdl.Mix_HookMusicFinished(mFinishedHook);
        }

        // Runs on SDL's audio thread, where SDL_mixer must not be called: only flags the event.
        private static void OnMusicFinished()
        {
            Interlocked.Exchange(ref mFinished, 1);
        }

        /// <summary>
        /// True once after music has finished.
        /// </summary>
        internal static bool TakeFinished()
        {
            return Interlocked.Exchange(ref mFinished, 0) == 1;
        }
    }
}
