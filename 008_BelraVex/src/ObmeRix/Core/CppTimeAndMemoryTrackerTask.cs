using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Core {
  /// <summary>
  /// Task that can be blocked by other tasks and records time and memory like
  /// CsTimeAndMemoryTrackerTask. The weight is passed through to BlockableTask.
  /// </summary>
  public class CppTimeAndMemoryTrackerTask : BlockableTask, ITimeAndMemoryTracker
  {
      public CppTimeAndMemoryTrackerTask(Action action, string sourceFilePath, IEnumerable<Task> blockingTasks, InformationAboutAnalyzedFile informationAboutAnalyzedFile, uint weight = 0) : base(TaskUtils.EventTimeTracked(action, informationAboutAnalyzedFile), blockingTasks, weight) 
      {
          SourceFilePath = sourceFilePath;
              
          //set results after completion
          this.ContinueWith(t => AnalysisTime = informationAboutAnalyzedFile.Time);
          // The continuations are scheduled separately from the task's own completion, so the
          // properties may be filled in only after waiters resume.
          this.ContinueWith(t => MemoryUsage = informationAboutAnalyzedFile.Memory);
      }
      public TimeSpan AnalysisTime { get; set; }
      public long? MemoryUsage { get; set; }
      public string SourceFilePath { get; set; }
  }
}
