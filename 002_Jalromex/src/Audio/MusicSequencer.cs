/*
 * Plays music segments one after another, each picked at random with equal weight from those added
 * by AddSegment. Update counts a timer down in the units of its interval. Once the timer has run
 * out and nothing is playing, it picks a segment, starts it and resets the timer to a value drawn
 * between 3 and 7. OnMusicFinished is hooked to SdlDotNet's music-finished event in the
 * constructor; it clears the current segment so the next Update can start another.
 */
namespace Jalromex.Audio
{
    using System;
    using System.Collections.Generic;
    using SdlDotNet.Audio;
    using SdlDotNet.Core;
    using Jalromex.AI;
    using Jalromex.Core;
    using System.Diagnostics;

    public class MusicSequencer
    {
        private WwRandom mRNG;
        private Dictionary<string, MusicSegment> mSegments = new Dictionary<string, MusicSegment>();
        private MusicSegment mCurrentSegment = null;
        private MusicSegment mLastSegment = null;
        /// <summary>
        /// Starts at 2, so the first segment begins once 2 units of Update interval have passed.
        /// </summary>
        private float mTimeUntilNext = 2.0f;

        public MusicSequencer(WwRandom rng)
        {
            MusicPlayer.EnableMusicFinishedCallback();
            Events.MusicFinished +=
                new EventHandler<MusicFinishedEventArgs>(this.OnMusicFinished);

            this.mRNG = rng;
        }

        public void AddSegment(string filename)
        {
            // Dictionary.Add throws if the same filename is added twice.
            this.mSegments.Add(filename, new MusicSegment(filename));
        }

        public void Update(float timeInterval)
        {
            // The timer stops counting at or below zero, so the next segment starts on the first
            // Update after the current one finishes. Example: timer reset to 5 and a segment
            // lasting 2 means a further wait of about 3; a segment lasting 60 lets the next start
            // at once.
            if (this.mTimeUntilNext <= 0.0f)
            {
                if (this.mCurrentSegment == null)
                {
                    this.SelectSegment(out this.mCurrentSegment);
                    this.mTimeUntilNext = this.mRNG.RandomInRange(3.0f, 7.0f);
                    this.mCurrentSegment.Play();
                }
            }
            else
            {
                this.mTimeUntilNext -= timeInterval;
            }
        }

        private void SelectSegment(out MusicSegment segment)
        {
            RouletteWheel<string> wheel = new RouletteWheel<string>();
            foreach (KeyValuePair<string, MusicSegment> pair in this.mSegments)
            {
                // Update calls this only while mCurrentSegment is null, so from there every
                // segment gets a slice.
                if (mCurrentSegment == null || pair.Value.FileName != mCurrentSegment.FileName)
                {
                    float size = 1.0f;
                    wheel.AddSlice(pair.Key, size);
                }
            }

            string key = wheel.Spin();
            this.mSegments.TryGetValue(key, out segment);

            System.Diagnostics.Debug.WriteLine(string.Format("Music sequencer selected {0}", segment.FilenameWithoutExtension));
        }

        private void OnMusicFinished(object sender, MusicFinishedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Music finished!");
            this.mLastSegment = mCurrentSegment;
            this.mCurrentSegment = null;
        }
    }
}
