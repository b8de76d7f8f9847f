using System;
using System.Diagnostics;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Measures how long an action runs, in the unit asked for (the runner times its whole run in nanoseconds).
    /// </summary>
    public static class Timer
    {
        public enum TimeUnit
        {
            Nanoseconds,
            Microseconds,
            Milliseconds,
            Seconds
        }

        public static double Time(Action action, TimeUnit unit)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                stopwatch.Stop();
            }

            double seconds = (double)stopwatch.ElapsedTicks / Stopwatch.Frequency;
            switch (unit)
            {
                case TimeUnit.Nanoseconds: return seconds * 1e9;
                case TimeUnit.Microseconds: return seconds * 1e6;
                case TimeUnit.Milliseconds: return seconds * 1e3;
                default: return seconds;
            }
        }
    }
}
