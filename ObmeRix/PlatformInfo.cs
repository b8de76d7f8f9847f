/*
 * Builds an analysis configuration from an MSBuild project. Configuration and platform come
 * straight from project properties, and the target OS comes from TargetPlatformIdentifier mapped
 * onto a fixed set of names. The host OS and architecture come from the running process. A null
 * project still yields a configuration, with empty or null target values.
 */
using System.Linq;
using System;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public class PlatformInfo
    {
        public static AnalysisConfiguration GetAnalysisConfigurationFromProject(Project project)
        {
            // --------------------------------------------------
            // 1. Configuration (Debug/Release)
            // --------------------------------------------------
            var configuration =
                project?.GetPropertyValue("Configuration")
                ?? string.Empty;


            // --------------------------------------------------
            // 2. Platform (x64/Win32 — MSVC)
            // --------------------------------------------------
            var inferredPlatform =
                project?.GetPropertyValue("Platform")
                ?? string.Empty;


            // --------------------------------------------------
            // 3. Свойство ОС
            // --------------------------------------------------

            // .NET / SDK
            var targetPlatformIdentifier =
                project?.GetPropertyValue("TargetPlatformIdentifier");

            // An empty or blank identifier is kept as it is, and it is null for a null project.
            // Anything else is normalized: " OSX " becomes macOS and android becomes Unknown.
            if(!string.IsNullOrWhiteSpace(targetPlatformIdentifier)) {
                targetPlatformIdentifier = NormalizeOSIdentifier(targetPlatformIdentifier);
            }


            // --------------------------------------------------
            // 4. Host → ВСЕГДА runtime
            // --------------------------------------------------
            var platformHost = new PlatformHost();


            // --------------------------------------------------
            // 5. Target → только то, что явно подтверждено
            // --------------------------------------------------
            var platformTarget = new PlatformTarget
            {
                OS = targetPlatformIdentifier,
                Arch = inferredPlatform
            };

            // Abi is never set, so the target always carries a null ABI. The target architecture
            // is the project's Platform text, such as Win32, while the host's uses the runtime's
            // enum name, such as X64.
            return new AnalysisConfiguration(
                new CommonTypes.Host(platformHost.OS, platformHost.Arch),
                new CommonTypes.Target(platformTarget.OS, platformTarget.Arch, platformTarget.Abi),
                configuration);
        }


        // --------------------------------------------------
        // Normalization ONLY (no OS heuristics)
        // --------------------------------------------------
        private static string NormalizeOSIdentifier(string id)
        {
            // Matching ignores surrounding spaces and letter case; osx and macos both map to
            // macOS.
            switch (id.Trim().ToLowerInvariant())
            {
                case "windows":
                    return "Windows";

                case "linux":
                    return "Linux";

                case "macos":
                case "osx":
                    return "macOS";

                default:
                    return "Unknown";
            }
        }
    }


    //HOST DATA
    public class PlatformHost
    {
        public string OS { get; }
        public string Arch { get; }

        public PlatformHost()
        {
            // Checked in the order Windows, Linux, OSX; a host matching none is reported as
            // Unknown.
            OS = EnvironmentUtils.IsWindows
                ? "Windows"
                : EnvironmentUtils.IsLinux
                    ? "Linux"
                    : EnvironmentUtils.IsOSX
                        ? "macOS"
                        : "Unknown";

            Arch = RuntimeInformation.ProcessArchitecture.ToString();
        }
    }


    //TARGET DATA
    public class PlatformTarget
    {
        /// <summary>
        /// These settable values are filled by GetAnalysisConfigurationFromProject and then copied
        /// into a Target.
        /// </summary>
        public string OS { get; set; }
        public string Arch { get; set; }
        public string Abi { get; set; }
    }
}
