/*
 * C++ analysis run modes: AnalysisCanceled is 0, Default is 1, and the later members count on
 * implicitly up to 5.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace BelraVex.ObmeRix
{
    public enum CppAnalysisRunMode
    {
        AnalysisCanceled = 0,
        Default = 1,
        FirstRun,
        MergeRun,
        SecondRun,
        SingleRun
    }
}
