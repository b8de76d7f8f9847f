/*
 * Exposes the analyzer's remote contract as one shared service instance, and its calls only record
 * requests for the host manager to act on. Stop and SetActivityState write static volatile flags,
 * which the host's polling loop reads through StopRequested and ActivityState. StartAnalysis hands
 * the real work to a new thread.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class AnalyzerService : IAnalyzerContract
    {
        #region members

        /// <summary>
        /// Static so the host manager can read it without holding the service instance, and
        /// volatile because it is written on a service thread and read by the polling thread.
        /// </summary>
        static volatile bool _stopFlag = false;
        static volatile bool _activityFlag = true;

        #endregion

        #region IAnalyzerContract

        public void Stop()
        {
            _stopFlag = true;
        }

        public void StartAnalysis(IDictionary<string, IEnumerable<string>> projectToFilesMap, bool obfuscateResults, bool incrementalAnalysisMode)
        {
            // Captured here because OperationContext.Current is only set on the thread serving
            // this call, not on the analyzer thread started below.
            IAnalyzerContractCallback callback = OperationContext.Current.GetCallbackChannel<IAnalyzerContractCallback>();

            // Cleared before each run, so a Stop from an earlier run does not cancel this one.
            _stopFlag = false;
            Thread analyzerThread = new Thread(() =>
            {
                // Rebuilt with the OS-dependent path comparer, so path lookups in the map follow
                // the platform's case rules whatever comparer the caller used.
                projectToFilesMap = new Dictionary<string, IEnumerable<string>>(projectToFilesMap, EnvironmentUtils.OSDependentPathComparer);
                AnalyzerServiceHostManager.RunAnalysis(projectToFilesMap, callback, obfuscateResults, incrementalAnalysisMode);
            });
            analyzerThread.Name = "Analyzer Thread";
            analyzerThread.Start();
        }

        public void SetActivityState(bool shouldBeActive)
        {
            _activityFlag = shouldBeActive;
        }

        public static bool StopRequested => _stopFlag;
        public static bool ActivityState => _activityFlag;

        #endregion
    }
}
