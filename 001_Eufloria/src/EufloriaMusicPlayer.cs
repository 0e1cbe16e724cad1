/*
 * Plays the game's music through SDL and chains tracks together. SDL's music-finished event calls
 * PlayNextTune, which either starts a queued track or, when nothing is playing, picks the next
 * one. Track 0 is the menu loop, and tracks 1 to 13 are cycled in order while a colony game
 * exists. Update runs every frame: it eases the volume toward the configured level, stops the
 * music when music is switched off, and starts a tune when nothing is playing. A track number of
 * -1 paired with null music means there is no current or pending track.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Audio;
using SdlDotNet.Core;

namespace Eufloria
{
    class EufloriaMusicPlayer
    {
        /// <summary>
        /// Assigned by the constructor, so it refers to the most recently constructed player.
        /// </summary>
        public static EufloriaMusicPlayer Instance = null;

        /// <summary>
        /// Matches the 14 entries, 0 to 13, that GetTrackData can return.
        /// </summary>
        static readonly int mNumTracks = 14; // Max tracks we can have in the game

        /// <summary>
        /// Smoothed volume that Update moves toward the target level; it starts at the MusicOn
        /// setting, so 0 or 1.
        /// </summary>
        float mMusicVol = 1.0f;

        public int IntMusicVol
        {
            get { return mIntMusicVol; }
            set { mIntMusicVol = value; }
        }
        /// <summary>
        /// Recomputed from mMusicVol on every UpdateMusicVolume, so a value written through the
        /// setter lasts only until the next frame.
        /// </summary>
        int mIntMusicVol = 255;

        SdlDotNet.Audio.Music mCurrentMusic = null;
        SdlDotNet.Audio.Music mNextMusic = null;

        int mCurrentTune = -1;
        int mNextTune = -1;

        public EufloriaMusicPlayer()
        {
            // Turns on SDL's finished callback so that Events.MusicFinished is raised and
            // PlayNextTune chains the next track.
            MusicPlayer.EnableMusicFinishedCallback();
            Events.MusicFinished += new EventHandler<MusicFinishedEventArgs>(MusicFinished);

            mMusicVol = (float)Globals.P.MusicOn.Int;

            Instance = this;
        }

        /// <summary>
        /// Maps a track index to embedded audio bytes; any index outside 0 to 13 returns null.
        /// </summary>
        public static byte[] GetTrackData(int track)
        {
            switch (track)
            {
                default: return null;
                case 0: return Eufloria.Music.Music.menu_loop;

                case 1: return Eufloria.Music.Music.Milieu___Airjet_Yellow;
                case 2: return Eufloria.Music.Music.Milieu___Burnt_Dusk__Reduction_;
                case 3: return Eufloria.Music.Music.Milieu___Empty_Space;
                case 4: return Eufloria.Music.Music.Milieu___Floral_Piano;
                case 5: return Eufloria.Music.Music.Milieu___Ghost_Signals;
                case 6: return Eufloria.Music.Music.Milieu___Halfspeed_Capsule_Growth;
                case 7: return Eufloria.Music.Music.Milieu___Meander;
                case 8: return Eufloria.Music.Music.Milieu___One_Hundred_Fathoms;
                case 9: return Eufloria.Music.Music.Milieu___Open;
                case 10: return Eufloria.Music.Music.Milieu___Pink_Leaves;
                case 11: return Eufloria.Music.Music.Milieu___Sleepership;
                case 12: return Eufloria.Music.Music.Milieu___Softwhite__Reduction_;
                case 13: return Eufloria.Music.Music.Milieu___Spheric_Residuals;
            }
        }

        public void MusicFinished(object sender, MusicFinishedEventArgs args)
        {
            PlayNextTune();
        }

        void PlayNextTune()
        {
            // Without an initialised SDL music system nothing is queued or started.
            if (!SdlDotNet.Audio.Music.IsInitialized) return;

            // Start pending music
            if (mNextMusic != null)
            {
                // A pending track becomes current and starts playing once, and the old music
                // object is disposed after the switch.
                MusicPlayer.CurrentMusic = mNextMusic;
                if (mCurrentMusic != null)
                {
                    mCurrentMusic.Dispose();
                }

                mCurrentTune = mNextTune;
                mCurrentMusic = mNextMusic;
                MusicPlayer.Play(false);

                mNextTune = -1;
                mNextMusic = null;
                return;
            }
            
            // Queue the next tune?
            if (MusicPlayer.IsPlaying)
            {
                // While a track plays, the following one is only queued here. In a colony game the
                // index advances with wraparound: 13 becomes 1, 0 becomes 1, and -1 becomes 13.
                // Outside a colony game the same tune is queued again.
                if (Globals.P.MusicOn.Float != 0)
                {
                    mNextTune = mCurrentTune;
                    if (Game.Instance.ColonyGame != null)
                    {
                        mNextTune++;
                        if (mNextTune == 14)
                        {
                            mNextTune = 1;
                        }
                        if (mNextTune < 1)
                        {
                            mNextTune = 13;
                        }
                    }

                    mNextMusic = new SdlDotNet.Audio.Music(GetTrackData(mNextTune));
                }
            }
            else// Play next game tune
            {
                // Nothing is playing, so the finished track is disposed and the next game tune is
                // started directly. If music is off or no colony game exists, mCurrentTune stays
                // -1 and nothing starts.
                if (mCurrentMusic != null)
                {
                    mCurrentMusic.Dispose();
                }
                int previousTune = mCurrentTune;
                mCurrentTune = -1;

                if (Globals.P.MusicOn.Float != 0 && Game.Instance.ColonyGame != null)
                {
                    mCurrentTune = previousTune + 1;
                    if (mCurrentTune == 14)
                    {
                        mCurrentTune = 1;
                    }

                    if (mCurrentTune < 1)
                    {
                        mCurrentTune = 13;
                    }
                }

                if (mCurrentTune != -1)
                {
                    mCurrentMusic = new SdlDotNet.Audio.Music(GetTrackData(mCurrentTune));
                    MusicPlayer.CurrentMusic = mCurrentMusic;
                    // The argument is true only for the menu track 0.
                    MusicPlayer.Play(mCurrentTune == 0);
                }
            }
        }

        public void Update()
        {
            UpdateMusicVolume();

            // Defined tracks to play
            if (mCurrentTune != -1)
            {
                // Music turned off? -> stop music
                if (Globals.P.MusicOn.Float == 0)
                {
                    Stop();
                }
            }
            else if (Globals.P.MusicOn.Float != 0 && MusicPlayer.IsPlaying == false) // Random tune
            {
                // A game in progress gets a random game track; otherwise the menu loop, track 0,
                // is played.
                if (Game.Instance.ColonyGame != null)
                {
                    PlayRandomGameTune();
                }
                else
                {
                    PlayTune(0);
                }
            }
        }

        void UpdateMusicVolume()
        {
            // The target level is the MusicOn flag times MusicVolume, so switching music off
            // drives it to zero.
            float volume = Globals.P.MusicOn.Float * Globals.P.MusicVolume;

            // Moves 1% of the remaining gap each call; going from 0 toward 1 gives 0.01, then
            // 0.0199, and so on.
            mMusicVol += ((volume - mMusicVol)) * 0.01f;

            // Scales to SDL's range, so a full volume of 1.0 gives 128.
            mIntMusicVol = (int)(mMusicVol * 128.0f);

            MusicPlayer.Volume = mIntMusicVol;
        }

        public void PlayRandomGameTune()
        {
            // Next(13) yields 0 to 12, so the result is a game track from 1 to 13 and never the
            // menu track.
            int track = Game.GameRandom.Next(13) + 1;
            PlayTune(track);
        }

        public bool IsPlayingTune(int tune)
        {
            return mCurrentTune == tune;
        }

        public void PlayTune(int tune)
        {
            // The fade-out begins and any pending track is discarded first; the new track is then
            // installed as pending and started at once through PlayNextTune's pending path.
            Stop();
            if (Globals.P.MusicOn.Float == 0)
            {
                return;
            }
            
            mNextTune = tune;
            mNextMusic = new SdlDotNet.Audio.Music(GetTrackData(mNextTune));
            PlayNextTune();
        }

        public void Stop()
        {
            // Acts only when music is playing and not already fading. It fades out over 3000 ms
            // and drops any queued track so the finished callback won't start it.
            if (MusicPlayer.IsPlaying && !MusicPlayer.IsFading)
            {
                MusicPlayer.Fadeout(3000);

                // No music pending
                if (mNextMusic != null)
                {
                    mNextMusic.Dispose();
                    mNextMusic = null;
                    mNextTune = -1;
                }
            }
        }

        public void Kill()
        {
            for (int i = 0; i < mNumTracks; ++i)
            {
            }
        }
    }
}
