namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The MSBuild item, metadata and property names the C++ project parser reads.
    /// </summary>
    internal static class MSBuildConstants
    {
        public static class Tags
        {
            public const string ClCompile = "ClCompile";
            public const string ExcludedFromBuild = "ExcludedFromBuild";
            public const string PlatformToolset = "PlatformToolset";
        }
    }
}
