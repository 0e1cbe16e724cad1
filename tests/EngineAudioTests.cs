/*
 * Plays a generated tone through the engine's sound manager and a two-channel sound bank on the
 * SDL.NET mixer, which is initialised first. The test adds sounds, checks that nothing loads
 * before Load, and plays the tone three times to see the channel choice and the volume scaling.
 * The "GL" collection runs it one at a time with the other tests in that collection.
 */
using System;
using System.IO;
using Jalromex.Audio;
using SdlDotNet.Audio;
using Xunit;

namespace Tests
{
    [Collection("GL")]
    public class EngineAudioTests
    {
        /// <summary>
        /// Writes half a second of a 440 Hz tone as an 8-bit mono WAV file.
        /// </summary>
        static string WriteTone()
        {
            string path = Path.Combine(Path.GetTempPath(), "tone-" + Path.GetRandomFileName() + ".wav");
            const int rate = 22050;
            // 22050 / 2 = 11025 one-byte samples, which is half a second.
            byte[] samples = new byte[rate / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (byte)(128 + 100 * Math.Sin(i * 2 * Math.PI * 440 / rate));

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // BinaryWriter writes these ASCII chars as one byte each.
                w.Write(new char[] { 'R', 'I', 'F', 'F' });
                // The RIFF size counts everything after this field: 4 bytes for "WAVE", 24 for the
                // fmt chunk, 8 for the data header, then the samples.
                w.Write(36 + samples.Length);
                w.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                w.Write(16);
                // Format 1 (PCM) and one channel; the byte rate equals the sample rate and the
                // block align is 1, because each sample is a single byte.
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate);
                w.Write((short)1);
                w.Write((short)8);
                w.Write(new char[] { 'd', 'a', 't', 'a' });
                w.Write(samples.Length);
                w.Write(samples);
            }
            return path;
        }

        [Fact]
        public void SoundBankLoadsOnLoadAndPlaysRoundTheChannelsAtTheMasterVolume()
        {
            Mixer.Initialize();
            string tone = WriteTone();
            SoundManager manager = new SoundManager();
            SoundBank bank = manager.CreateNewSoundBank("test", 2);

            Assert.True(bank.AddSound(tone, "beep"));
            // A path with no file behind it is refused.
            Assert.False(bank.AddSound(tone + ".missing", "none"));
            Assert.Equal(0, bank.NumLoadedSounds);
            bank.Load();
            Assert.Equal(1, bank.NumLoadedSounds);

            manager.Volume = 0.5f;
            // A master volume of 0.5 scales the requested 200 to a channel volume of 100. The two
            // channels are then used in turn: 0, 1, then 0 again.
            Assert.Equal(0, bank.PlaySound("beep", 200));
            Assert.True(bank.GetChannel(0).IsPlaying());
            Assert.Equal(100, bank.GetChannel(0).Volume);
            Assert.Equal(1, bank.PlaySound("beep"));
            Assert.Equal(0, bank.PlaySound("beep"));

            bank.Unload();
            File.Delete(tone);
        }
    }
}
