/*
 * Runs an analysis action as a blockable task and records how long it took for one source file.
 * TaskUtils.EventTimeTracked wraps the action so the elapsed time lands in the shared
 * InformationAboutAnalyzedFile. Two continuations then copy that object's Time and Memory into the
 * backing fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Core {
  public class CppTimeAndMemoryTrackerTask : BlockableTask, ITimeAndMemoryTracker
  {
      public CppTimeAndMemoryTrackerTask(Action action, string sourceFilePath, IEnumerable<Task> blockingTasks, InformationAboutAnalyzedFile informationAboutAnalyzedFile, uint weight = 0) : base(TaskUtils.EventTimeTracked(action, informationAboutAnalyzedFile), blockingTasks, weight) 
      {
          SourceFilePath = sourceFilePath;
          trackedFile = informationAboutAnalyzedFile;
              
          //set results after completion
          this.ContinueWith(t => AnalysisTime = informationAboutAnalyzedFile.Time);
          // The continuations are scheduled separately from the task's own completion, so the
          // getters read the tracked values directly once the task has completed.
          this.ContinueWith(t => MemoryUsage = informationAboutAnalyzedFile.Memory);
      }
      private readonly InformationAboutAnalyzedFile trackedFile;
      private TimeSpan? analysisTime;
      private long? memoryUsage;
      public TimeSpan AnalysisTime
      {
          // The backing field wins once a continuation has filled it. Otherwise a completed task
          // reads the shared object, and a running one reports TimeSpan.Zero. MemoryUsage follows
          // the same order but falls back to null.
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
