/*
 * Drives the background music by keeping a fixed array of tracks and choosing, each frame, which
 * one should be playing. Update eases the volume toward the music setting and fades out any track
 * other than the current one. When the current tune ends, Update replays it or swaps it for
 * another. With no tune selected, it starts the menu tune, or a random game tune while a colony
 * game exists. The constructor publishes the shared Instance whose IntMusicVol each MusicTrack
 * reads while playing.
 */
namespace Eufloria
{
    using Eufloria;

    using Eufloria.Music;


    class MusicPlayer
    {
        #region fields

        private float mMusicVol = 1.0f;
        public int IntMusicVol
        {
            get { return mIntMusicVol; }
            set { mIntMusicVol = value; }
        }
        private int mIntMusicVol = 255;


        private float mMenuLoopVol = 1.0f;


        private int mCurrentTune = -1;

        static readonly int mNumTracks = 14;
        private MusicTrack[] mTunes = new MusicTrack[mNumTracks];

        #endregion fields


        public static MusicPlayer Instance = null;

        public MusicPlayer()
        {
            // Volume starts from the integer value of the music switch, and UpdateMusicVolume
            // eases it from there.
            mMusicVol = mMenuLoopVol = Globals.P.MusicOn.Int;

            for (int i = 0; i < mNumTracks; i++)
            {
                mTunes[i] = new MusicTrack(i);
            }


            Instance = this;
            // Only the menu tune loops. The others play once, and Update then picks what follows.
            mTunes[0].Loop = true;
        }


        /// <summary>
        /// Only indices 0 to 2 have data and the rest return null, but PlayTune only ever selects
        /// 0, 1 or 2.
        /// </summary>
        public static byte[] GetTrackData(int track) 
        {

            switch (track)
            {
                case 0: return DemoMusic.menu_loop;
                case 1: return DemoMusic.Milieu___Ghost_Signals;
                case 2: return DemoMusic.Milieu___Sleepership;

                default: return null;
            }
        }


        public void Update()
        {
            UpdateMusicVolume();
            for (int i = 0; i < mNumTracks; i++)
            {
                // Stop acts only on a Playing track, so tracks that are already fading or loading
                // are left alone.
                if (i != mCurrentTune && mTunes[i].CurrentState == MusicTrack.State.Playing)
                {
                    mTunes[i].Stop();
                }

                mTunes[i].Update();
            }


            if (mCurrentTune != -1)
            {
                if (Globals.P.MusicOn.Float != 0)
                {
                    if (mTunes[mCurrentTune].CurrentState == MusicTrack.State.Stopped)
                    {
                        // In a colony game a finished tune other than 2 becomes 1, so the menu
                        // tune hands over to game music. Outside a game the same tune is replayed.
                        if (Game.Instance.ColonyGame != null)
                        {
                            if (mCurrentTune != 2)
                            {
                                mCurrentTune = 1;
                            }
                            else
                            {
                                mCurrentTune = 2;
                            }
                        }


                        mTunes[mCurrentTune].Play();
                    }
                }
                else
                {
                    // With music switched off, the current tune fades out and the selection is
                    // cleared.
                    mTunes[mCurrentTune].Stop();
                    mCurrentTune = -1;
                }
            }
            else
            {
                if (Globals.P.MusicOn.Float != 0)
                {
                    if(Game.Instance.ColonyGame != null)
                    {
                        PlayRandomGameTune();           
                    }
                    else
                    {
                        PlayTune(0);
                    }
                    
                }
            }
        }


        private void UpdateMusicVolume()
        {
            float dv = Globals.P.MusicOn.Float * Globals.P.MusicVolume;
            // Moves one hundredth of the remaining gap per call. For example, going from 1.0
            // toward 0 gives 0.99, so IntMusicVol becomes 252.
            this.mMusicVol = this.mMusicVol + (dv - this.mMusicVol) * (1.0f / 100.0f);
            this.mIntMusicVol = (int)(this.mMusicVol * 255);
        }




        public void PlayRandomGameTune()
        {
            int r = 2;

            // Next(2) yields 0 or 1, which map to tune 2 or tune 1, so the initial value is always
            // overwritten.
            if (Game.GameRandom.Next(2) == 0)
            {
                r = 2;
            }
            else
            {
                r = 1;
            }
            PlayTune(r);
        }


        public void PlayTune(int tune)
        {
            if (mCurrentTune != -1)
            {
                mTunes[mCurrentTune].Stop();
            }



            // The previous tune is already fading at this point, so switching music off still
            // silences it.
            if (Globals.P.MusicOn.Float == 0)
            {                
                mCurrentTune = -1;
                return;
            }


            mCurrentTune = tune;
                        
            // Any tune other than 0 or 2, for example 7 or -1, is forced to 1.
            if (mCurrentTune != 0)
            {
                if (mCurrentTune != 2)
                {
                    mCurrentTune = 1;
                }
                else
                {
                    mCurrentTune = 2;
                }
            }

            mTunes[mCurrentTune].Play();
        }


        public void Kill()
        {
            for (int i = 0; i < mNumTracks; i++)
            {
                mTunes[i].Kill();
            }
        }

    }

}
