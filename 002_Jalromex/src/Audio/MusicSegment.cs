using System.IO;
using SdlDotNet.Audio;

namespace Jalromex.Audio
{
    /// <summary>
    /// One piece of music from a file, played once through the SDL music player. The file is read
    /// the first time the segment plays.
    /// </summary>
    public class MusicSegment
    {
        string mFileName;
        Music mMusic = null;

        public MusicSegment(string filename)
        {
            mFileName = filename;
        }

        public string FileName { get { return mFileName; } }

        /// <summary>
        /// The file's name without its folder or extension.
        /// </summary>
        public string FilenameWithoutExtension { get { return Path.GetFileNameWithoutExtension(mFileName); } }

        /// <summary>
        /// Starts the segment in place of whatever music is playing; the player raises the
        /// music-finished event when it ends.
        /// </summary>
        public void Play()
        {
            if (mMusic == null)
            {
                mMusic = new Music(File.ReadAllBytes(mFileName));
            }
            MusicPlayer.CurrentMusic = mMusic;
            MusicPlayer.Play(false);
        }
    }
}
