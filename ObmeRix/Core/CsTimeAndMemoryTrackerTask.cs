/*
 * Works like CppTimeAndMemoryTrackerTask but derives directly from Task. The Task(Action)
 * constructor leaves the task unstarted, so the timed action and both continuations run only after
 * a caller starts it. Afterwards the getters prefer the values copied by the continuations, fall
 * back to the shared InformationAboutAnalyzedFile once the task is complete, and before that
 * report zero time or null memory.
 */
using System;
using System.Threading.Tasks;

namespace BelraVex.ObmeRix.Core {
  public class CsTimeAndMemoryTrackerTask : Task, ITimeAndMemoryTracker 
  {
      public CsTimeAndMemoryTrackerTask(Action action, string sourceFilePath, InformationAboutAnalyzedFile informationAboutAnalyzedFile) : base(TaskUtils.EventTimeTracked(action, informationAboutAnalyzedFile).Invoke) 
      {
          SourceFilePath = sourceFilePath;
          trackedFile = informationAboutAnalyzedFile;
              
          //set results after completion
          this.ContinueWith(t => AnalysisTime = informationAboutAnalyzedFile.Time);
          // Each continuation runs independently after the task ends, so the getters read the
          // tracked values directly once the task has completed.
          this.ContinueWith(t => MemoryUsage = informationAboutAnalyzedFile.Memory);
          
      }

      private readonly InformationAboutAnalyzedFile trackedFile;
      private TimeSpan? analysisTime;
      private long? memoryUsage;
      public TimeSpan AnalysisTime
      {
          get { return analysisTime ?? (IsCompleted ? trackedFile.Time : default(TimeSpan)); }
          set { analysisTime = value; }
      }
      public long? MemoryUsage
      {
          get { return memoryUsage ?? (IsCompleted ? (long?)trackedFile.Memory : null); }
          set { memoryUsage = value; }
      }
      public string SourceFilePath { get; set; }
  }
}
