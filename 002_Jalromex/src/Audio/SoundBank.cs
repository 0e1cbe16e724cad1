/*
 * Groups a fixed block of mixer channels with a set of nicknamed sounds and plays them round-robin
 * across that block. AddSound records sounds by file path, Load turns the paths into Sound
 * objects, and Unload releases them; while the bank is unloaded, every play call returns without
 * sound. PlaySound and its overloads take the channel at the cursor and then advance it, wrapping
 * after the last one. The InChannel, fade and kill calls take a bank-relative index directly.
 * Every volume passes through SetChannelVolume, which scales it by the owning SoundManager's
 * volume.
 */
using System.IO;
using System.Collections.Generic;
using SdlDotNet.Audio;

namespace Jalromex.Audio
{
    public class SoundBank
    {
        #region Member Fields

        SoundManager mManager = null;
        string mName = null;
        int mNumChannels = 0;
        /// <summary>
        /// Indexed 0 to mNumChannels - 1 within the bank; entry i wraps mixer channel mStartChannel
        /// + i.
        /// </summary>
        Channel[] mChannels = null;
        int mCurrentChannel = 0;
        SoundDictionary mSounds = new SoundDictionary();
        bool mLoaded = false;
        /// <summary>
        /// Maps each nickname to its file path and survives Unload, so a later Load can recreate
        /// the sounds.
        /// </summary>
        Dictionary<string, string> mRequestedSamples = new Dictionary<string, string>();

        int mStartChannel = -1;

        #endregion

        public SoundBank(int numChannels, string name, SoundManager manager)
        {
            mManager = manager;
            mName = name;
            mNumChannels = numChannels;
            mChannels = new Channel[mNumChannels];

            // Allocate the specified number of channels from the mixer
            mStartChannel = Mixer.ChannelsAllocated;
            // Reserves a contiguous block after the channels already allocated: with 8 allocated
            // and numChannels 4, this bank gets mixer channels 8 to 11 and the total becomes 12.
            Mixer.ChannelsAllocated = Mixer.ChannelsAllocated + mNumChannels;

            for (int i = 0; i < mNumChannels; i++)
            {
                mChannels[i] = Mixer.CreateChannel(mStartChannel + i);
            }
        }

        /// <summary>
        /// Returns false only when the file is missing. A loaded bank creates the sound at once,
        /// and the path is recorded either way for Load. A nickname already present keeps its first
        /// sound and path.
        /// </summary>
        public bool AddSound(string resourceFilename, string nickname)
        {
            if (File.Exists(resourceFilename) == false)
                return false;

            if (mLoaded)
            {
                if (mSounds.ContainsKey(nickname) == false)
                    mSounds.Add(nickname, new Sound(resourceFilename));
            }

            // we store in case of loading later
            if (mRequestedSamples.ContainsKey(nickname) == false)
                mRequestedSamples.Add(nickname, resourceFilename);

            return true;
        }

        /// <summary>
        /// Creates the sound at once whether or not the bank is loaded, and records no path, so
        /// Unload disposes it and Load does not bring it back.
        /// </summary>
        public bool AddSound(byte[] memory, string nickname)
        {
            if (memory == null)
                return false;

            if (mSounds.ContainsKey(nickname) == false)
                mSounds.Add(nickname, new Sound(memory));

            return true;
        }

        public void RemoveSound(string nickname)
        {
            if (mSounds.ContainsKey(nickname))
            {
                mSounds[nickname].Dispose();
                mSounds.Remove(nickname);
            }

            // remove from requested as well
            if (mRequestedSamples.ContainsKey(nickname))
            {
                mRequestedSamples.Remove(nickname);
            }
        }

        public void Load()
        {
            if (mLoaded)
                return;

            foreach (string nickname in mRequestedSamples.Keys)
            {
                mSounds.Add(nickname, new Sound(mRequestedSamples[nickname]));
            }

            mLoaded = true;
        }

        /// <summary>
        /// Forgets the recorded paths only; sounds already loaded stay playable until Unload.
        /// </summary>
        public void Clear()
        {
            mRequestedSamples.Clear();
        }

        /// <summary>
        /// Disposes every loaded sound, including those added from memory, but keeps the recorded
        /// paths for a later Load.
        /// </summary>
        public void Unload()
        {
            if (mLoaded == false)
                return;

            foreach (Sound s in mSounds.Values)
            {
                s.Dispose();
            }
            mSounds.Clear();
            mLoaded = false;
        }

        /// <summary>
        /// Returns the channel index used. The cursor advances even when the bank is unloaded and
        /// nothing plays. With 3 channels, successive calls return 0, 1, 2, 0.
        /// </summary>
        public int PlaySound(string name)
        {
            int chanToPlay = mCurrentChannel;
            PlaySoundInternal(name, chanToPlay);
            NextChannel();

            return chanToPlay;
        }

        private void NextChannel()
        {
            ++mCurrentChannel;

            if (mCurrentChannel == mNumChannels)
                mCurrentChannel = 0;
        }

        public int PlaySound(string name, int volume)
        {
            int chanToPlay = mCurrentChannel;
            PlaySoundInternal(name, chanToPlay, volume);
            NextChannel();
            return chanToPlay;
        }

        public int PlaySound(string name, int volume, int leftVol, int rightVol)
        {
            int chanToPlay = mCurrentChannel;
            PlaySoundInternal(name, chanToPlay, volume, leftVol, rightVol);
            NextChannel();

            return chanToPlay;
        }

        /// <summary>
        /// Uses the given channel without moving the cursor, so a later PlaySound may land on the
        /// same channel.
        /// </summary>
        public void PlayLoopedSoundInChannel(int channel, string name, int volume)
        {
            if (mLoaded == false)
                return;

            mChannels[channel].Play(mSounds[name], true);
            SetChannelVolume(channel, volume);
        }

        public void PlaySoundInChannel(int channel, string name, int volume)
        {
            if (mLoaded == false)
                return;

            mChannels[channel].Play(mSounds[name], false);
            SetChannelVolume(channel, volume);
        }

        /// <summary>
        /// Starts on the cursor channel but does not advance the cursor, so the next PlaySound
        /// reuses that channel.
        /// </summary>
        public int FadeSoundIn(string name, int ms, int loops)
        {
            int chanToPlay = mCurrentChannel;
            if (mLoaded == false)
                return chanToPlay;

            mChannels[chanToPlay].FadeIn(mSounds[name], ms, loops);
            SetChannelVolume(chanToPlay, 255);
            return chanToPlay;
        }

        public void FadeOutAll(int ms)
        {
            for (int i = 0; i < mNumChannels; ++i)
            {
                FadeChannelOut(i, ms);
            }
        }

        public void FadeChannelOut(int channel, int ms)
        {
            mChannels[channel].Fadeout(ms);
        }

        /// <summary>
        /// Clamps to 0..255, then scales by the manager volume and truncates: 300 with a manager
        /// volume of 0.5 becomes 255 * 0.5 = 127.5, stored as 127.
        /// </summary>
        public void SetChannelVolume(int channel, int volume)
        {
            if (volume < 0)
                volume = 0;
            if (volume > 255)
                volume = 255;

            mChannels[channel].Volume = (int)(volume * mManager.Volume);
        }
           
        public void KillChannel(int channel)
        {
            mChannels[channel].Stop();
        }

        /// <summary>
        /// A channel counts as free unless it is playing, has a sound and has nonzero volume, so a
        /// playing channel at volume 0 is reported free.
        /// </summary>
        public bool ChannelFree(int channel)
        {
            return !(mChannels[channel].IsPlaying() && mChannels[channel].Sound != null && mChannels[channel].Volume != 0);
        }

        public int NumLoadedSounds { get { return mSounds.Count; } }

        /// <summary>
        /// Plays at full volume 255. The other overloads call this first and then override the
        /// volume; the panning overload sets the pan last.
        /// </summary>
        private void PlaySoundInternal(string name, int channel)
        {
            if (mLoaded == false)
                return;

            mChannels[channel].Play(mSounds[name]);
            SetChannelVolume(channel, 255);
        }

        private void PlaySoundInternal(string name, int channel, int volume)
        {
            if (mLoaded == false)
                return;

            PlaySoundInternal(name, channel);
            SetChannelVolume(channel, volume);
        }

        private void PlaySoundInternal(string name, int channel, int volume, int leftVol, int rightVol)
        {
            if (mLoaded == false)
                return;

            PlaySoundInternal(name, channel);
            SetChannelVolume(channel, volume);
            mChannels[channel].SetPanning(leftVol, rightVol);
        }

        /*
         * Get the channel within this bank at index chan
        */
        public Channel GetChannel(int chan)
        {
            return mChannels[chan];
        }

        /*
         * Sets chan to the index of the first free channel within this bank
         * Returns false if no channel is free.
        */
        public bool GetFreeChannel(ref int chan)
        {
            // Scans from index 0, so the lowest free channel wins; chan keeps its incoming value
            // when none is free.
            for (int i = 0; i < mChannels.Length; ++i)
            {
                if (ChannelFree(i))
                {
                    chan = i;
                    return true;
                }
            }
            return false;
        }
    }
}
