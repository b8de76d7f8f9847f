/*
 * Wraps an action so that, after it returns, its Stopwatch-measured run time is written to the
 * given InformationAboutAnalyzedFile.Time. If the action throws, the exception propagates and Time
 * is left unchanged.
 */
using System;
using System.Diagnostics;

namespace BelraVex.ObmeRix.Core {
  internal static class TaskUtils {
      public static Action EventTimeTracked(Action action, InformationAboutAnalyzedFile informationAboutAnalyzedFile) {
          return () => {
              var stopwatch = new Stopwatch();
              stopwatch.Start();
              action();
              stopwatch.Stop();
              informationAboutAnalyzedFile.Time = stopwatch.Elapsed;
              return;
          };
      }
  }

  public class InformationAboutAnalyzedFile {
      public long? Memory { get; set; }
      public TimeSpan Time { get; set; }
  }
}
