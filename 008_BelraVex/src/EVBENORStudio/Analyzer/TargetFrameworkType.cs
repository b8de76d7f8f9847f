namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Target framework family of a .NET project.
    /// </summary>
    internal enum TargetFrameworkType
    {
        Unknown,
        NETFramework,
        NETCore,
        NETStandard,
        NET
    }
}
