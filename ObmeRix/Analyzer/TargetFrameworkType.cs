/*
 * Classifies a target framework family. Unknown is the zero default.
 */
namespace BelraVex.ObmeRix.Analyzer
{
    public enum TargetFrameworkType
    {
        Unknown,
        NETFramework,
        NETCore,
        NETStandard,
        NET
    }
}
