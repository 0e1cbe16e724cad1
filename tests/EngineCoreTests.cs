/*
 * Checks core engine helpers: the CRC-32 overloads for bytes, strings and streams, the precision
 * timer's scaled duration, the profiler that nests sections under their CRC keys, and a list that
 * only queues removals until ProcessDeferred runs. The timing checks allow wide ranges because
 * Thread.Sleep only guarantees a minimum wait.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Jalromex.Core;
using Jalromex.Debugging;
using Xunit;

namespace Tests
{
    public class EngineCoreTests
    {
        [Fact]
        public void CrcOfBytesStringAndStreamAgree()
        {
            byte[] bytes = Encoding.ASCII.GetBytes("123456789");

            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926L, CRC.GetCrc32(bytes));
            Assert.Equal(0xCBF43926L, CRC.GetCrc32("123456789"));
            Assert.Equal(0xCBF43926L, CRC.GetCrc32(new MemoryStream(bytes)));
        }

        [Fact]
        public void CrcOfLongStreamReadsEveryBlock()
        {
            byte[] bytes = new byte[3000];
            new Random(2).NextBytes(bytes);

            // The stream overload must read all 3000 random bytes to match the array result.
            Assert.Equal(CRC.GetCrc32(bytes), CRC.GetCrc32(new MemoryStream(bytes)));
        }

        [Fact]
        public void PrecisionTimerMeasuresMilliseconds()
        {
            PrecisionTimer timer = new PrecisionTimer();
            timer.Start();
            Thread.Sleep(20);
            timer.Stop();

            double ms = timer.Duration(1000000);
            Assert.InRange(ms, 15.0, 2000.0);
            // Duration(1) must equal Duration(1000000) times a million, to zero decimal places, so
            // the argument divides the measured time.
            Assert.Equal(ms * 1000000, timer.Duration(1), 0);
        }

        [Fact]
        public void ProfilerNestsChildrenAndAccumulatesTime()
        {
            Profiler profiler = new Profiler();
            string outer = "Frame", inner = "AI";
            // The second Start nests "AI" under "Frame", and each Stop ends the most recently
            // started section.
            profiler.Start(ref outer);
            profiler.Start(ref inner);
            Thread.Sleep(10);
            profiler.Stop();
            profiler.Stop();

            // Profiles and their children are keyed by the CRC of the section name.
            ProfileElement frame = profiler.Profiles[CRC.GetCrc32("Frame")];
            ProfileElement ai = frame.Children[CRC.GetCrc32("AI")];
            Assert.InRange(ai.Time, 5.0f, 2000.0f);
            Assert.True(frame.Time >= ai.Time);
            Assert.Equal(ProfileElement.RunningState.Stopped, frame.State);
        }

        [Fact]
        public void DeferredListRemovesOnlyWhenProcessed()
        {
            DeferredList<int> list = new DeferredList<int> { 1, 2, 3 };
            foreach (int i in list)
            {
                // While the list is being enumerated, the removal is only queued, so the loop
                // never sees a changed collection.
                if (i != 2) list.RemoveDeferred(i);
            }
            Assert.Equal(3, list.Count);

            list.ProcessDeferred();
            Assert.Equal(new[] { 2 }, list);
        }
    }
}
