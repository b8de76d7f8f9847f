/*
 * Builds AnalyzerOptions by passing its arguments straight to the AnalyzerOptions constructor.
 * When a verification callback was given at construction, it runs Verify on the result before
 * returning it.
 */
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class AnalyzerOptionsFactory
    {
        /// <summary>
        /// Reused by every Get call on this factory; when it is null, options are returned without
        /// verification.
        /// </summary>
        Action<string> verificationCallback;
        public AnalyzerOptionsFactory(Action<string> verificationCallback = null)
        {
            this.verificationCallback = verificationCallback;
        }

        /// <summary>
        /// The first eleven parameters are required, and the rest default to false or null, which
        /// is what reaches the constructor when they are omitted.
        /// </summary>
        public AnalyzerOptions Get(
            string targetConfiguration,
            string targetPlatform,
            string targetPath,
            bool displayBenchmarks, bool logCompilerErrors,
            ApplicationSettings settings,
            string licFilePath,
            string failLogsFilesDirectory,
            bool displayProgress,
            bool intermodularAnalysisCpp,
            bool analyzeModifiedFiles,
            bool evaluationOnly = false,
            bool initializedFromIPC = false,
            bool logAnalyzerPerformance = false,
            bool createBinaryLogs = false,
            bool analyzeProjectReferences = false,
            AnalyzerArguments analyzerArguments = null,
            List<string> msBuildProperties = null,
            FilteredOutMessagesSavingMode filteredOutMessagesSavingMode = FilteredOutMessagesSavingMode.Disabled)
        {
            var options = new AnalyzerOptions
          (
              targetConfiguration,
              targetPlatform,
              targetPath,
              displayBenchmarks,
              logCompilerErrors,
              settings,
              licFilePath,
              failLogsFilesDirectory,
              displayProgress,
              intermodularAnalysisCpp,
              analyzeModifiedFiles,
              evaluationOnly,
              initializedFromIPC,
              logAnalyzerPerformance,
              createBinaryLogs,
              analyzeProjectReferences,
              analyzerArguments,
              msBuildProperties
          );
            // Verification runs only after the whole options object is built, and only for
            // factories that were given a callback.
            if (verificationCallback != null)
                options.Verify(verificationCallback);

            return options;
        }
    }
}
