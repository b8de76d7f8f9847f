using System;
using System.Collections.Generic;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The build-tools environment MSBuildUtils evaluates projects in. The analysis sets it up once
    /// (InitializeBuildToolsEnvironment) before MSBuildUtils creates project collections, which
    /// refuse to run before that.
    /// </summary>
    internal static partial class BuildToolsUtils
    {
        public static bool EnvironmentIsInitialized { get; private set; }

        /// <summary>
        /// Whether the compiler errors of the evaluated projects are written to the log.
        /// </summary>
        public static bool LogCompilerErrors { get; private set; }

        /// <summary>
        /// The reference assembly folders of a .NET Framework version ("4.8"), where a non-SDK
        /// project's references are looked for.
        /// </summary>
        public static IEnumerable<string> GetFoldersToFindAssemblyLocation(string targetFrameworkVersion) =>
            Microsoft.Build.Utilities.ToolLocationHelper.GetPathToReferenceAssemblies(".NETFramework", "v" + targetFrameworkVersion, string.Empty);

        public static void InitializeBuildToolsEnvironment(bool logCompilerErrors)
        {
            LogCompilerErrors = logCompilerErrors;

            // MSBuild's evaluation looks for its tools beside MSBUILD_EXE_PATH; without one set it
            // is pointed at the build tools shipped beside the analyzer (the dummy path that
            // MSBuildUtils reloads projects for).
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MSBUILD_EXE_PATH")))
                Environment.SetEnvironmentVariable("MSBUILD_EXE_PATH", EnvironmentUtilsSpecific.DummyMSBuildPath);

            EnvironmentIsInitialized = true;
        }

        /// <summary>
        /// Makes the tools version of the given Visual Studio version the collection's default, when
        /// the collection has that toolset, so that the project is loaded again with it.
        /// </summary>
        public static void ReinitializeCurrentToolset(ProjectCollection projectCollection, string vsVersion)
        {
            if (vsVersion != null
                && MSBuildUtils.VSToToolsVersionMap.TryGetValue(vsVersion, out string toolsVersion)
                && projectCollection.GetToolset(toolsVersion) != null)
            {
                projectCollection.DefaultToolsVersion = toolsVersion;
            }
        }
    }
}
