namespace Jalromex.Audio
{
    /// <summary>
    /// Makes the sound banks and holds the master volume that every bank scales its channel
    /// volumes by (0 silent, 1 full).
    /// </summary>
    public class SoundManager
    {
        float mVolume = 1.0f;

        public float Volume
        {
            get { return mVolume; }
            set { mVolume = value; }
        }

        /// <summary>
        /// A new bank with numChannels mixer channels of its own.
        /// </summary>
        public SoundBank CreateNewSoundBank(string name, int numChannels)
        {
            return new SoundBank(numChannels, name, this);
        }
    }
}
