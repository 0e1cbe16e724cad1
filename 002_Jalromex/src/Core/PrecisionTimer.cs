using System;
using System.Diagnostics;

namespace Jalromex.Core
{
    /// <summary>
    /// High resolution timer over System.Diagnostics.Stopwatch. Start and Stop mark the span;
    /// Duration gives it in nanoseconds divided by the given divisor, so Duration(1) is
    /// nanoseconds and Duration(1000000) is milliseconds.
    /// </summary>
    public class PrecisionTimer
    {
        private const double NANOSECONDS_PER_SECOND = 1000000000.0;

        private long mStartTime;
        private long mStopTime;

        public PrecisionTimer()
        {
            mStartTime = 0;
            mStopTime = 0;
        }

        /// <summary>
        /// Marks the start of the span.
        /// </summary>
        public void Start()
        {
            mStartTime = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Marks the end of the span. The timer can be stopped again later to measure a longer span
        /// from the same start.
        /// </summary>
        public void Stop()
        {
            mStopTime = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Span between the last Start and Stop in nanoseconds, divided by divisor.
        /// </summary>
        public double Duration(int divisor)
        {
            return ((mStopTime - mStartTime) * NANOSECONDS_PER_SECOND / Stopwatch.Frequency) / divisor;
        }
    }
}
