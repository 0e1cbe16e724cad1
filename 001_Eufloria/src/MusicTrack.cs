namespace Eufloria
{
    using System.Threading;


    /// <summary>
    /// Handles the playing and loading of a MusicTrack
    /// </summary>
    class MusicTrack
    {
        public enum State
        {
            /// <summary>
            /// Initial state
            /// </summary>
            Stopped,

            /// <summary>
            /// The mct is loading the sound data in the background
            /// </summary>
            Loading,

            /// <summary>
            /// The mct has finished loading, but should start to play it
            /// </summary>
            Loaded,

            /// <summary>
            /// Ready to play
            /// </summary>
            Playing,

            /// <summary>
            /// Playing but fading out
            /// </summary>
            Stopping
        };

        /// <summary>
        /// Current state of the player
        /// </summary>
        private State mState = State.Stopped;


        /// <summary>
        /// Name of the sound bank
        /// </summary>
        private string mName;

        
        /// <summary>
        /// Tune number
        /// </summary>
        private int mTune;

        /// <summary>
        /// Current State
        /// </summary>
        public State CurrentState
        {
            get { return this.mState; }
            set { this.mState = value; }
        }


        /// <summary>
        /// Tune number
        /// </summary>
        public int Tune
        {
            get { return this.mTune; }
            set { this.mTune = value; }
        }


        /// <summary>
        /// Thread that loads the music data
        /// </summary>
        private Thread mLoadingThread;


        /// <summary>
        /// Sound object that can hold the actual Wave data in one sound - only use one channel
        /// </summary>
        private Jalromex.Audio.SoundBank mMusicBank;
        public Jalromex.Audio.SoundBank MusicBank
        {
            get { return this.mMusicBank; }
        }


        /// <summary>
        /// the track can either loop or not.
        /// </summary>
        public bool Loop = false;


        public MusicTrack(int tune)
        {
            this.mTune = tune;
            this.mName = "track" + tune.ToString("00");
            mMusicBank = new Jalromex.Audio.SoundBank(1, mName, Game.Instance.SoundManager);

            //load track immediately from asset file
            mMusicBank.Load();
        }


        /// <summary>
        /// Update - should be called once per frame
        /// </summary>
        public void Update()
        {
            if (this.CurrentState == State.Playing)
            {
                // Volume is reapplied every frame so changes from MusicPlayer's eased volume reach
                // a track that is already playing.
                mMusicBank.GetChannel(0).Volume = MusicPlayer.Instance.IntMusicVol;

                // if the music has ended, stop and remove the sound
                if (mMusicBank.ChannelFree(0))
                {
                    this.CurrentState = State.Stopped;
                    mMusicBank.RemoveSound("track");
                }
            }

            // Checked after Playing, so a track that just finished loading starts in this frame
            // but gets its first volume update in the next one.
            if (this.CurrentState == State.Loaded)
            {
                // Play the sound
                if (this.Loop)
                {
                    mMusicBank.PlayLoopedSoundInChannel(0, "track", MusicPlayer.Instance.IntMusicVol);
                }
                else
                {
                    mMusicBank.PlaySoundInChannel(0, "track", MusicPlayer.Instance.IntMusicVol);
                }

                // Set the state
                this.mState = State.Playing;
            }

            // Stopping lasts until the 5000 ms fade from Stop has emptied channel 0.
            if (this.CurrentState == State.Stopping)
            {
                // if the music has faded out, stop and remove the sound
                if (mMusicBank.ChannelFree(0))
                {
                    this.CurrentState = State.Stopped;
                    mMusicBank.RemoveSound("track");
                }
            }

            // Clears sound data left over when a track ends up Stopped, for example after Kill,
            // but only once the channel is no longer in use.
            if (this.CurrentState == State.Stopped)
            {
                //check if the sound is still in memory, remove it if so
                if (this.mMusicBank.NumLoadedSounds > 0)
                {
                    if (this.mMusicBank.ChannelFree(0))
                    {
                        this.mMusicBank.RemoveSound("track");
                    }
                }
            }
        }

        /// <summary>
        /// stop the music
        /// </summary>
        public void Stop()
        {
            // Only a playing track fades; a track still Loading ignores Stop and starts playing
            // once loaded.
            if (this.mState == State.Playing)
            {
                this.mState = State.Stopping;
                mMusicBank.FadeChannelOut(0, 5000);
            }
        }


        /// <summary>
        /// Load the sound data from the music file and then play it
        /// </summary>
        public void Play()
        {
            // Play does nothing unless the track is Stopped, so repeated calls while Loading or
            // Playing never start a second loader thread.
            if (this.mState == State.Stopped)
            {
                this.mState = State.Loading;

                // Launch a thread to load the file; it sets the state to Loaded
                // when the file has been loaded
                mLoadingThread = new Thread(new ParameterizedThreadStart(MusicTrack.Loader));
                mLoadingThread.Start(this);
            }
        }


        /// <summary>
        /// Set the current state to Loaded - this is called from the loading thread
        /// </summary>
        public void OnLoaded()
        {
            // Written from the loader thread while Update reads mState on the game thread; there
            // is no lock around it.
            mState = State.Loaded;
        }


        /// <summary>
        /// The static function called when the thread must load the sound data
        /// </summary>
        /// <param name="obj"></param>
        private static void Loader(object obj)
        {
            // The track is passed as the thread argument because the static method has no instance
            // of its own.
            MusicTrack m = (MusicTrack)obj;
            // GetTrackData returns null for tune numbers it does not list.
            m.MusicBank.AddSound(MusicPlayer.GetTrackData(m.Tune), "track");
            m.OnLoaded();
        }


        public void Kill()
        {
            if (mLoadingThread != null)
            {
                // Abort stops a load still in progress; if the thread has already finished, the
                // call has no effect.
                mLoadingThread.Abort();
            }

            mLoadingThread = null;


            // The channel is killed at once, with no fade, before its sound is removed.
            if (!mMusicBank.ChannelFree(0))
            {
                mMusicBank.KillChannel(0);
            }

            mMusicBank.RemoveSound("track");

        }
    }

}
