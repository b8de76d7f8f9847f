using System;
using System.Threading.Tasks;

namespace BelraVex.ObmeRix.Core {
  /// <summary>
  /// Task that runs the action under a stopwatch and then copies the measured time and memory from
  /// the shared info object.
  /// </summary>
  public class CsTimeAndMemoryTrackerTask : Task, ITimeAndMemoryTracker 
  {
      public CsTimeAndMemoryTrackerTask(Action action, string sourceFilePath, InformationAboutAnalyzedFile informationAboutAnalyzedFile) : base(TaskUtils.EventTimeTracked(action, informationAboutAnalyzedFile).Invoke) 
      {
          SourceFilePath = sourceFilePath;
              
          //set results after completion
          this.ContinueWith(t => AnalysisTime = informationAboutAnalyzedFile.Time);
          // Each continuation runs independently after the task ends, so these values may still be
          // unset when a waiter sees the task complete.
          this.ContinueWith(t => MemoryUsage = informationAboutAnalyzedFile.Memory);
          
      }

      public TimeSpan AnalysisTime { get; set; }
      public long? MemoryUsage { get; set; }
      public string SourceFilePath { get; set; }
  }
}
