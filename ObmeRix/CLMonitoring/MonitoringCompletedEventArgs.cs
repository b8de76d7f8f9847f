using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// What a finished monitoring hands on: one preprocessing job per compiled source file, and
    /// the include folders of each precompiled header.
    /// </summary>
    public class MonitoringCompletedEventArgs : EventArgs
    {
        public List<PreprocessedFileInfo> PreprocessingList { get; }
        public Dictionary<string, List<string>> PrecompiledHeaderIncludes { get; }

        public MonitoringCompletedEventArgs(List<PreprocessedFileInfo> preprocessingList, Dictionary<string, List<string>> precompiledHeaderIncludes)
        {
            PreprocessingList = preprocessingList;
            PrecompiledHeaderIncludes = precompiledHeaderIncludes;
        }
    }
}
