using System.Collections.Generic;
using System.ServiceModel;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// Served by the CLMonitor program: the client asks it to stop monitoring (and to write the
    /// compilation dump when a path is given); the result comes back through the callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICLMonitoringContractCallback))]
    public interface ICLMonitoringContract
    {
        [OperationContract(IsOneWay = true)]
        void StopMonitoring(string dumpPath);
    }

    public interface ICLMonitoringContractCallback
    {
        /// <summary>
        /// The files found may come in several calls; the last one has isLastCallBack set.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MonitoringComplete(List<PreprocessedFileInfo> preprocessingList, Dictionary<string, List<string>> precompiledHeaderIncludes, bool isLastCallBack);
    }
}
