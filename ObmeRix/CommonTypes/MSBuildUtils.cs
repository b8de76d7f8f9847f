/*
 * Loads .csproj, .vbproj and .vcxproj files into MSBuild Project objects and keeps the version
 * tables used to choose a tools version for them. CreateProject takes cached build properties, or
 * reads the ToolsVersion from the project file or maps the VisualStudioVersion environment
 * variable, and loads the project; on certain load errors without that variable it continues with
 * no project. ReevaluateProjectIfNecessary may then reload it: a C++ project with a tools version
 * derived from its PlatformToolset through the VS version tables, a .NET project with MSBuild's
 * current tools version. A successful reload is stored in a static cache keyed by path, platform
 * and configuration, so later loads start from those settings. The build tools environment must be
 * initialized before a collection or project is created, and smaller helpers expand property
 * values and test toolset names and configuration types.
 */
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Exceptions;
using Microsoft.Build.Utilities;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// All state here is static, so the lock map, the build properties cache and the version tables
    /// are shared by every caller in the process.
    /// </summary>
    internal static class MSBuildUtils
    {
        /// <summary>
        /// Holds one lock object per ProjectCollection, taken in ReevaluateCppProjectIfNecessary
        /// around checking and unloading a project, so callers reloading in the same collection do
        /// not interleave those two steps; entries stay until ClearProjectCollectionLockMap.
        /// </summary>
        private static readonly ConcurrentDictionary<ProjectCollection, object> _projectCollectionLockMap =
            new ConcurrentDictionary<ProjectCollection, object>();

        /// <summary>
        /// The message of a VC path (VCTargetsPath) failure met while evaluating a C++ project, which the
        /// command line reports in place of the exception's own text; null while none is pending.
        /// </summary>
        private static string _vcPathExceptionMessage;

        /// <summary>
        /// Where the MSBuild binary logs of the project evaluations go (--createBinaryLogs).
        /// </summary>
        internal static string DirectoryForBinaryLogs => Path.Combine(Path.GetTempPath(), "EVBENOR-Studio", "BinaryLogs");

        /// <summary>
        /// Copies the pending message into message and reports whether it is non-empty; the field
        /// itself is left as it is, so repeated calls return the same message.
        /// </summary>
        internal static bool TryGetVCPathExceptionMessage(out string message)
        {
            message = _vcPathExceptionMessage;
            return !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Drops the per-collection locks, so the collections the runner unloads can be collected.
        /// </summary>
        internal static void ClearProjectCollectionLockMap()
        {
            _projectCollectionLockMap.Clear();
        }

        /// <summary>
        /// Keys are either a year (2005 to 2013) or a major number (14 to 17), each a form
        /// GetToolsVersionFromSolution can parse from a solution header; values are VS version
        /// strings such as "12.0", the form the other tables use as keys.
        /// </summary>
        internal static Dictionary<int, string> VsVersions = new Dictionary<int, string>
        {
            { 2005, "8.0" },
            { 2008, "9.0" },
            { 2010, "10.0" },
            { 2012, "11.0" },
            { 2013, "12.0" },
            { 14, "14.0" },
            { 15, "15.0" },
            { 16, "16.0" },
            { 17, "17.0" }
        };

        /// <summary>
        /// Maps a VS version string to the platform toolsets belonging to it;
        /// GetVSVersionByToolsetName searches it by value (e.g. "v141" gives "15.0") and
        /// IsToolsetNameSupported accepts any name in it. The sets use the default, case-sensitive
        /// comparer.
        /// </summary>
        internal static readonly Dictionary<string, HashSet<string>> VSAssociatedPlatformToolsets =
            new Dictionary<string, HashSet<string>>
            {
                { "10.0", new HashSet<string> {"v100", "Windows7.1SDK"} },
                { "11.0", new HashSet<string> {"v110", "v110_xp", "v110_wp80",
                                                "WindowsApplicationForDrivers8.0", "WindowsKernelModeDriver8.0", "WindowsUserModeDriver8.0"} },
                { "12.0", new HashSet<string> {"v120", "v120_xp", "v120_wp80", "v120_wp81",
                                                "WindowsApplicationForDrivers8.1", "WindowsKernelModeDriver8.1", "WindowsUserModeDriver8.1"} },
                { "14.0", new HashSet<string> {"v140", "v140_xp", "v140_clang_c2"} },
                { "15.0", new HashSet<string> {"v141", "v141_xp", "v141_clang_c2"} },
                { "16.0", new HashSet<string> {"v142"} },
                { "17.0", new HashSet<string> {"v143"} }
            };

        /// <summary>
        /// Driver toolsets with no fixed VS version; GetVSVersionByToolsetName resolves them by
        /// probing VCTargetsPath directories instead of a table. Names match ignoring case.
        /// </summary>
        internal static readonly HashSet<string> DerivedDriverToolsets = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WindowsApplicationForDrivers10.0", "WindowsKernelModeDriver10.0", "WindowsUserModeDriver10.0"
        };

        /// <summary>
        /// Name prefixes IsToolsetNameSupported accepts besides the exact names, so "Intel C++
        /// Compiler 19.0" passes.
        /// </summary>
        internal static string[] SupportedToolSets_Masks =
        {
            "Intel C++ Compiler",
        };

        /// <summary>
        /// Orderable rank of a ToolsVersion string: numeric versions rank by their value, "Current"
        /// ranks above ordinary versions and unparseable text below them. Max is used in
        /// GetVSVersionFromVcTargetsPath to force one toolset to sort first.
        /// </summary>
        internal sealed class ToolsetPriority : IComparable<ToolsetPriority>
        {
            private double _value;
            public static ToolsetPriority Max { get; } = new ToolsetPriority(double.MaxValue);
            public static ToolsetPriority Min { get; } = new ToolsetPriority(double.MinValue);

            private ToolsetPriority(double value) => _value = value;

            /// <summary>
            /// Null throws; "Current" in any case gets a value at the top of the scale; a parseable
            /// number maps to itself, so "15.0" and "15" both give 15; any other text gets a value
            /// at the bottom.
            /// </summary>
            private static double GetToolsetPriority(string toolsVersion)
            {
                if (toolsVersion == null) 
                    throw new ArgumentNullException($"toolsVersion cannot be null");

                if (string.Equals(toolsVersion, "Current", StringComparison.OrdinalIgnoreCase))
                    return PrevPriority(Max._value);

                // NumberStyles.Any with the invariant format means "14.0" parses with a dot
                // whatever the machine's culture is.
                if (double.TryParse(toolsVersion, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out double doubleValue))
                    return doubleValue;

                return NextPriority(Min._value);
            }

            private static double PrevPriority(double priority) => --priority;
            private static double NextPriority(double priority) => ++priority;
            internal ToolsetPriority(string toolsVersion) : this(GetToolsetPriority(toolsVersion)) { }
            /// <summary>
            /// Equality goes through operator ==, so an object of any other type, which becomes
            /// null after the cast, compares unequal.
            /// </summary>
            public override bool Equals(object obj) => this == obj as ToolsetPriority;
            public override int GetHashCode() => _value.GetHashCode();

            /// <summary>
            /// A null other counts as smaller, and the same instance compares 0 without reading
            /// values, which includes Max against itself.
            /// </summary>
            public int CompareTo(ToolsetPriority other)
            {
                if (other == null)
                    return 1;
                return ReferenceEquals(this, other) ? 0 : _value.CompareTo(other._value);
            }

            /// <summary>
            /// &lt; and &gt; return false when either side is null, whereas CompareTo treats null
            /// as smallest; sorting uses CompareTo.
            /// </summary>
            public static bool operator <(ToolsetPriority lhs, ToolsetPriority rhs)
            {
                if (lhs == null || rhs == null)
                    return false;
                return lhs._value.CompareTo(rhs._value) < 0;
            }

            public static bool operator >(ToolsetPriority lhs, ToolsetPriority rhs)
            {
                if (lhs == null || rhs == null)
                    return false;
                return lhs._value.CompareTo(rhs._value) > 0;
            }

            /// <summary>
            /// With two nulls, &lt;= and &gt;= are true through ==, since ReferenceEquals(null,
            /// null) holds.
            /// </summary>
            public static bool operator <=(ToolsetPriority lhs, ToolsetPriority rhs) => lhs < rhs || lhs == rhs;
            public static bool operator >=(ToolsetPriority lhs, ToolsetPriority rhs) => lhs > rhs || lhs == rhs;

            /// <summary>
            /// Two priorities are equal when their values differ by less than double.Epsilon; for
            /// example new ToolsetPriority("12.0") == new ToolsetPriority("12") is true.
            /// </summary>
            public static bool operator ==(ToolsetPriority lhs, ToolsetPriority rhs)
            {
                if (ReferenceEquals(lhs, rhs))
                    return true;
                if (lhs is null || rhs is null)
                    return false;

                return Math.Abs(lhs._value - rhs._value) < double.Epsilon;
            }

            public static bool operator !=(ToolsetPriority lhs, ToolsetPriority rhs) => !(lhs == rhs);
        }

        /// <summary>
        /// Chosen in CreateProject from the file extension; Undefined is only the starting value,
        /// because any other extension throws.
        /// </summary>
        private enum ProjectType
        {
            Undefined,
            VcxProject,
            DotNetProject
        }

        /// <summary>
        /// Key of BuildPropertiesCache, compared through ProjectCacheComparer rather than the
        /// struct's default equality; a missing Platform or Configuration is stored as an empty
        /// string.
        /// </summary>
        private struct ProjectParameters
        {
            public string ProjectPath { get; set; }
            public string Platform { get; set; }
            public string Configuration { get; set; }
        }

        /// <summary>
        /// Tools version and escaped global properties passed to ProjectCollection.LoadProject; a
        /// cached instance is handed out as is, so later loads receive the same dictionary object.
        /// </summary>
        private class BuildProperties
        {
            public string ToolsVersion { get; set; }
            public Dictionary<string, string> GlobalProperties { get; set; }
        }

        /// <summary>
        /// Process-wide cache of the settings that loaded a project after a successful
        /// reevaluation; written by ReevaluateProjectIfNecessary and read first by
        /// GetBuildProperties.
        /// </summary>
        private sealed class BuildPropertiesCache
        {
            private static readonly BuildPropertiesCache _instance = new BuildPropertiesCache();
            private static readonly ConcurrentDictionary<ProjectParameters, BuildProperties> _cache
                = new ConcurrentDictionary<ProjectParameters, BuildProperties>(new ProjectCacheComparer());

            private BuildPropertiesCache() {}
            public static BuildPropertiesCache Instance => _instance;

            /// <summary>
            /// A missing key reads as null instead of throwing, and setting replaces any earlier
            /// entry for the same key.
            /// </summary>
            public BuildProperties this[ProjectParameters projectParams] 
            { 
                get 
                {
                    _cache.TryGetValue(projectParams, out BuildProperties bp);
                    return bp;
                }
                set => _cache[projectParams] = value;
            }

            /// <summary>
            /// Paths compare by the OS-dependent rule and platform and configuration ignore case,
            /// so "Debug"/"x64" and "debug"/"X64" for one path share an entry.
            /// </summary>
            private sealed class ProjectCacheComparer: IEqualityComparer<ProjectParameters>
            {
                public bool Equals(ProjectParameters x, ProjectParameters y) =>
                    string.Equals(x.ProjectPath, y.ProjectPath, EnvironmentUtils.OSDependentPathComparisonOption)
                    && string.Equals(x.Platform, y.Platform, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Configuration, y.Configuration, StringComparison.OrdinalIgnoreCase);

                /// <summary>
                /// Each part hashes with the same comparer its Equals check uses, so equal keys
                /// hash alike; null parts hash as empty strings.
                /// </summary>
                public int GetHashCode(ProjectParameters obj) =>
                    EnvironmentUtils.OSDependentPathComparer.GetHashCode(obj.ProjectPath ?? string.Empty)
                        ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Platform ?? string.Empty)
                        ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Configuration ?? string.Empty);
            }
        }

        /// <summary>
        /// ConfigurationType values IsConfigurationTypeSupported rejects, compared ignoring case.
        /// </summary>
        internal static string[] UnsupportedConfiguartionTypes =
        {
            "makefile",
            "utility",
        };

        //File header example.
        //Microsoft Visual Studio Solution File, Format Version 12.00
        //# Visual Studio 14
        //# Visual Studio Version 16
        internal static readonly Dictionary<string, string> VSToToolsVersionMap = new Dictionary<string, string>
        {
            { "10.0", "4.0" },
            { "11.0", "4.0" },
            { "12.0", "12.0" },
            { "14.0", "14.0" },
            { "15.0", "15.0" },
            { "16.0", "Current" },
            { "17.0", "Current" }
        };

        /// <summary>
        /// Reads at most the first four lines of a solution file and returns the VS version string
        /// for the first header line whose number is a VsVersions key; empty when the path is blank
        /// or nothing matches.
        /// </summary>
        internal static string GetToolsVersionFromSolution(string filePath)
        {
            string toolsVersion = string.Empty;

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // The longer template must come first: "# Visual Studio Version 16" would
                // otherwise match "# Visual Studio" and leave "Version 16", which does not parse.
                string[] templates =
                new string[] { "# Visual Studio Version", "# Visual Studio" }
                .OrderByDescending(template => template.Length).ToArray();

                foreach (string line in File.ReadLines(filePath).Take(4))
                {
                    var matchedTemplate = templates.FirstOrDefault(p => line.StartsWith(p));
                    if (matchedTemplate != null)
                    {
                        // Example: "# Visual Studio 14" leaves "14", giving "14.0"; "# Visual
                        // Studio Version 17" leaves "17", giving "17.0". A number that is not in
                        // VsVersions skips the line and the search goes on.
                        if (int.TryParse(line.Substring(matchedTemplate.Length).Trim(), out int versionNumber))
                        {
                            if (VsVersions.Keys.Contains(versionNumber))
                            {
                                toolsVersion = VsVersions[versionNumber];
                                break;
                            }
                        }
                    }
                }
            }

            return toolsVersion;
        }

        //MSBuild for derived Wdk projects like c# and vb.net requires explicitly defining 
        //destination framework.
        //It's possible to take VS xx.0 as it's close or equals to build tools version, but
        //it may be incorrect on some environments and versions.
        //For example, foolish case: 2017 VS with 2015 wdk is possible environment that 
        //cannot correctly handled taking into account only build tools versions.
        //For that purpose we'd like to take into consideration  platform toolset
        //that should determine base framework final build parameters.
        //Where possible, we should use appropriate VS version, excluding the reversed 
        //case - supplying different VS version with attempt of building a project with unexpected
        //framework,  that leads to somehow more hard to understand errors.
        private static string GetVSVersionFromVcTargetsPath(string toolsetName, ProjectCollection projectCollection, IDictionary<string, string> globalProperties, string previousEvaluationToolsVersion = "")
        {
            // Tries toolsets from highest priority down, with the toolset of the previous
            // evaluation forced to the front through ToolsetPriority.Max; the first whose
            // VCTargetsPath has a PlatformToolsets folder for this platform and toolset decides
            // the result.
            foreach (Toolset toolset in projectCollection.Toolsets.OrderByDescending(t => string.Equals(t.ToolsVersion, previousEvaluationToolsVersion, StringComparison.OrdinalIgnoreCase) ? ToolsetPriority.Max : new ToolsetPriority(t.ToolsVersion)))
            {
                // Toolset.Properties is a dictionary; FirstOrDefault over it yields a default pair
                // with a null Value when no key matches, ignoring case.
                ProjectPropertyInstance vcTargetsPathProperty = toolset.Properties.FirstOrDefault(x => string.Equals(x.Key, "VCTargetsPath", StringComparison.OrdinalIgnoreCase)).Value;

                if (vcTargetsPathProperty != null)
                {
                    // Without a Platform global property no directory can be probed, so the loop
                    // finds nothing and the method returns empty.
                    if (globalProperties.ContainsKey("Platform"))
                    {
                        // Example: Platform "x64" and toolset "WindowsKernelModeDriver10.0" probe
                        // <VCTargetsPath>/Platforms/x64/PlatformToolsets/WindowsKernelModeDriver10.0.
                        if (Directory.Exists(Path.Combine(vcTargetsPathProperty.EvaluatedValue, "Platforms", globalProperties["Platform"], "PlatformToolsets", toolsetName)))
                        {
                            // Reverse lookup in VSToToolsVersionMap: a toolset version "15.0"
                            // gives "15.0", but "4.0" and "Current" each belong to two VS
                            // versions, so the key is whichever the dictionary yields first. No
                            // match gives a default pair, hence the empty fallback, and the loop
                            // still ends here.
                            var matchedPair = VSToToolsVersionMap.FirstOrDefault(kvp => kvp.Value.Equals(toolset.ToolsVersion, StringComparison.OrdinalIgnoreCase));
                            return matchedPair.Key ?? string.Empty;
                        }         
                    }
                }
            }
            // fallback
            return string.Empty;
        }

        /// <summary>
        /// Maps a platform toolset name to a VS version string such as "15.0", or to empty when the
        /// name is unknown.
        /// </summary>
        internal static string GetVSVersionByToolsetName(
            string toolsetName, 
            Project project, 
            ProjectCollection projectCollection, IDictionary<string, string> globalProperties, string previousEvaluationToolsVersion = "")
        {
            if (DerivedDriverToolsets.Contains(toolsetName))
            {
                return GetVSVersionFromVcTargetsPath(toolsetName, projectCollection, globalProperties, previousEvaluationToolsVersion);
            }
            else
            {
                // Ordinary toolsets are found by exact, case-sensitive membership; for example
                // "v120_xp" gives "12.0".
                return (from x in VSAssociatedPlatformToolsets
                        where x.Value.Contains(toolsetName)
                        select x.Key).FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// Splits on commas, semicolons and spaces and drops empties: "DEBUG; TRACE,X" gives DEBUG,
        /// TRACE and X, which JoinDefineConstants turns back into "DEBUG;TRACE;X".
        /// </summary>
        internal static IEnumerable<string> SplitDefineConstantsCsc(string originalDefineConstants)
        {
            return originalDefineConstants.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string JoinDefineConstants(IEnumerable<string> defineConstants)
        {
            return string.Join(";", defineConstants);
        }

        /// <summary>
        /// Returns false with configType empty when the project has no ConfigurationType property;
        /// otherwise configType holds the expanded value and the result is false only for a
        /// rejected type such as "Makefile".
        /// </summary>
        internal static bool IsConfigurationTypeSupported(Project project, out string configType)
        {
            configType = string.Empty;
            ProjectProperty confTypeProp = project.Properties.FirstOrDefault(p => string.Equals(p.Name, 
                                                        "ConfigurationType", StringComparison.InvariantCultureIgnoreCase));
            if (confTypeProp != null && confTypeProp.EvaluatedValue != null)
            {
                // The evaluated value goes through ExpandValue once more before the comparison; a
                // blank value becomes empty, which is not in the rejected list.
                string expandedConfigType = configType = ExpandValue(confTypeProp, project);
                return !UnsupportedConfiguartionTypes.Any(conf => expandedConfigType.Equals(conf, 
                                                        StringComparison.InvariantCultureIgnoreCase));
            }

            return false;
        }

        /// <summary>
        /// True for a name found in any VS toolset set or in DerivedDriverToolsets, ignoring case,
        /// or one starting with a SupportedToolSets_Masks prefix; null or empty gives false.
        /// </summary>
        internal static bool IsToolsetNameSupported(string toolsetName)
        {
            if (string.IsNullOrEmpty(toolsetName))
                return false;

            bool isDriversToolset = VSAssociatedPlatformToolsets.Values.SelectMany(set => set.Select(setValue => setValue))
                .Concat(DerivedDriverToolsets).Where(s => toolsetName.Equals(s, StringComparison.InvariantCultureIgnoreCase)).Any();
            bool isIccToolset = SupportedToolSets_Masks.Where(s => toolsetName.StartsWith(s, StringComparison.InvariantCultureIgnoreCase)).Any();

            return isDriversToolset  || isIccToolset;
        }

        /// <summary>
        /// A toolset counts only if MSBuild.exe exists in its ToolsPath and it defines
        /// MSBuildToolsRoot pointing at an existing directory; each call reads the file system.
        /// </summary>
        internal static bool IsCorrectToolset(Toolset toolset)
        {
            return File.Exists(toolset.ToolsPath + Path.DirectorySeparatorChar + "MSBuild.exe")
                && toolset.Properties.ContainsKey(MSBuildToolsRoot) && Directory.Exists(toolset.Properties[MSBuildToolsRoot].EvaluatedValue);
        }

        /// <summary>
        /// Pairs each usable toolset with its priority, highest first, e.g. "Current", "15.0",
        /// "14.0". The query is deferred, so each enumeration repeats the IsCorrectToolset file
        /// checks.
        /// </summary>
        internal
        static IEnumerable<Tuple<ToolsetPriority, Toolset>> GetOrderedByPriorityToolsets(ICollection<Toolset> availableToolsets)
        {
            return availableToolsets.Select(toolset => new Tuple<ToolsetPriority, Toolset>(new ToolsetPriority(toolset.ToolsVersion), toolset))
                                        .Where(tsTuple => IsCorrectToolset(tsTuple.Item2)).OrderByDescending(tsTuple => tsTuple.Item1);
        }

        internal const string MSBuildToolsRoot = "MSBuildToolsRoot";
        internal const string DefaultPlatformToolsets = "v100";

        /// <summary>
        /// True when TargetFrameworks holds at least one non-empty entry after splitting on ';':
        /// "net48;net6.0" and "net6.0" both give true, while an undefined property, read as empty,
        /// gives false.
        /// </summary>
        internal static bool IsMultiTargetProject(Project project)
        {
            var tframeworksProp = project.GetPropertyValue("TargetFrameworks");
            var tframeworks = tframeworksProp.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            return tframeworks.Length >= 1;

        }

        /// <summary>
        /// Case-insensitive substring test, so "v140_Clang_C2" and "v141_clang_c2" both match.
        /// </summary>
        internal static bool IsMicrosoftClangToolset(string toolsetName)
        {
            toolsetName = toolsetName.ToLowerInvariant();
            return toolsetName.Contains("clang_c2");
        }

        /// <summary>
        /// A .vcxproj is named by its expanded ProjectName property, empty when that property is
        /// absent; any other project by its file name without extension.
        /// </summary>
        internal static string GetProjectName(Project project)
        {
            if (Path.GetExtension(project.FullPath)
                .Equals(".vcxproj", StringComparison.InvariantCultureIgnoreCase))
            {
                return ExpandValue(project.Properties.FirstOrDefault(p =>
                                        p.Name.Equals("ProjectName", StringComparison.OrdinalIgnoreCase)), project);
            }
            else
            {
                return Path.GetFileNameWithoutExtension(project.FullPath);
            }
        }

        /// <summary>
        /// Only true, on, yes and the negations !false, !off and !no count as true, ignoring case;
        /// anything else, including "1", null or blank, is false.
        /// </summary>
        internal static bool ConvertParameterValue(string parameterValue)
        {
            return !string.IsNullOrWhiteSpace(parameterValue)
                   &&
                   (
                       string.Equals(parameterValue, "true", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(parameterValue, "on", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(parameterValue, "yes", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(parameterValue, "!false", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(parameterValue, "!off", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(parameterValue, "!no", StringComparison.OrdinalIgnoreCase)
                   );
        }

        /// <summary>
        /// Every ExpandValue overload funnels into the string overload: a null item, metadata or
        /// property, or a blank value, gives empty.
        /// </summary>
        internal static string ExpandValue(ProjectItem projectItem, string valueName, Project parentProject)
        {
            if (projectItem == null)
                return string.Empty;

            string metadataValue = projectItem.GetMetadataValue(valueName);
            return ExpandValue(metadataValue, parentProject);
        }

        internal static string ExpandValue(ProjectMetadata projectMetadata, Project parentProject)
        {
            if (projectMetadata == null)
                return string.Empty;

            return ExpandValue(projectMetadata.EvaluatedValue, parentProject);
        }

        internal static string ExpandValue(ProjectProperty projectProp, Project parentProject)
        {
            if (projectProp == null)
                return string.Empty;

            return ExpandValue(projectProp.EvaluatedValue, parentProject);
        }

        /// <summary>
        /// With a null project the value comes back unchanged; otherwise Project.ExpandString
        /// expands property references in it against that project's evaluation.
        /// </summary>
        internal static string ExpandValue(string evaluatedValue, Project parentProject)
        {
            if (string.IsNullOrWhiteSpace(evaluatedValue))
                return string.Empty;

            return parentProject == null ? evaluatedValue : parentProject.ExpandString(evaluatedValue);
        }

        /// <summary>
        /// Finds the property by name ignoring case; a blank name or no match gives empty.
        /// </summary>
        internal static string ExpandValue(string propName, ICollection<ProjectProperty> properties, Project parentProject)
        {
            if (string.IsNullOrWhiteSpace(propName))
                return string.Empty;

            return ExpandValue(properties.FirstOrDefault(p => string.Equals(p.Name, propName,
                                                                StringComparison.OrdinalIgnoreCase)), parentProject);
        }

        /// <summary>
        /// Same lookup for metadata; there is no blank-name check here, so a name that matches
        /// nothing simply gives empty.
        /// </summary>
        internal static string ExpandValue(string metadataName, ICollection<ProjectMetadata> metadataItems, Project parentProject)
        {
            return ExpandValue(metadataItems.FirstOrDefault(mi => string.Equals(mi.Name, metadataName,
                                                                    StringComparison.OrdinalIgnoreCase)), parentProject);
        }

        /// <summary>
        /// Throws InvalidOperationException until the build tools environment is initialized; each
        /// call returns a new, separate collection.
        /// </summary>
        internal static ProjectCollection CreateProjectCollection()
        {
            ThrowIfBuildToolsEnvNotInitialized();

            return new ProjectCollection();
        }

        /// <summary>
        /// Creates a fresh collection for every project loaded this way.
        /// </summary>
        internal static Project CreateProject(string projectPath, IDictionary<string, string> globalProperties)
        {
            return CreateProject(projectPath, globalProperties, MSBuildUtils.CreateProjectCollection());
        }

        /// <summary>
        /// Loads a project with cached or derived build properties, then hands it to
        /// ReevaluateProjectIfNecessary, which may reload it with another tools version or throw
        /// when no project results. Only .csproj, .vbproj and .vcxproj are accepted.
        /// </summary>
        internal static Project CreateProject(string projectPath, IDictionary<string, string> globalProperties, ProjectCollection projectCollection)
        {
            ThrowIfBuildToolsEnvNotInitialized();

            if (projectCollection == null)
            {
                throw new ArgumentException($"{nameof(ProjectCollection)} can't be null.");
            }

            // When VisualStudioVersion is set in the environment it picks the tools version in
            // GetBuildProperties and turns off the recovery below: load errors are rethrown and
            // C++ reevaluation is skipped.
            string vsVersion = Environment.GetEnvironmentVariable("VisualStudioVersion");
            Project project = null;
            ProjectType projType = ProjectType.Undefined;
            InvalidProjectFileException projectLoadException = null;

            string extension = Path.GetExtension(projectPath);
            if (string.Equals(extension, ".csproj", StringComparison.OrdinalIgnoreCase) 
                || string.Equals(extension, ".vbproj", StringComparison.OrdinalIgnoreCase))
            {
                projType = ProjectType.DotNetProject;
            }
            else if (string.Equals(extension, ".vcxproj", StringComparison.OrdinalIgnoreCase))
            {
                projType = ProjectType.VcxProject;
            }
            else
            {
                throw new ObmeRixException($"Unsupported project type: {extension}.");
            }

            string platformToolset = null;
            // Reads the project file from disk unless the cache already has an entry for this
            // path, platform and configuration.
            var buildProperties = GetBuildProperties(projectPath, vsVersion, globalProperties);

            try
            {
                project = projectCollection.LoadProject(projectPath, buildProperties.GlobalProperties, buildProperties.ToolsVersion);
            }
            catch (InvalidProjectFileException ex)
            {
                // Recovery covers only the three listed error codes and only without
                // VisualStudioVersion; the exception is then kept and project stays null, so
                // reevaluation must produce a project or the kept message is reported.
                if (vsVersion != null)
                {
                    throw;
                }
                else if (ex.ErrorCode.Equals("MSB4019", StringComparison.OrdinalIgnoreCase) 
                    || ex.ErrorCode.Equals("MSB4226", StringComparison.OrdinalIgnoreCase) 
                    || ex.ErrorCode.Equals("MSB4132", StringComparison.OrdinalIgnoreCase))
                {
                    if (projType == ProjectType.VcxProject)
                    {
                        // A C++ project also needs a platform toolset to drive reevaluation, read
                        // straight from the XML because the project did not load; if the file
                        // names different toolsets the original exception is rethrown.
                        platformToolset = GetPlatformToolsetFromProject(projectPath, globalProperties);
                        if (platformToolset == null)
                        {
                            throw;
                        }
                    }
                    // For a .NET project keeping the exception is enough, since the null project
                    // makes ReevaluateDotNetProjectIfNecessary retry.
                    projectLoadException = ex;
                }
                else
                {
                    throw;
                }
            }

            return ReevaluateProjectIfNecessary(projectCollection, project, projectPath, buildProperties.GlobalProperties, 
                                                buildProperties.ToolsVersion, platformToolset, projectLoadException, 
                                                projType, vsVersion);
        }

        private static void ThrowIfBuildToolsEnvNotInitialized()
        {
            if (!BuildToolsUtils.EnvironmentIsInitialized)
            {
                throw new InvalidOperationException(string.Format(Resources.BuildToolsEnvNotInitialized, "InitializeBuildToolsEnvironment"));
            }
        }

        /// <summary>
        /// Returns the requested tools version when a usable toolset has that priority, else the
        /// lowest usable version above it, else the request unchanged. Example: "14.0" with usable
        /// "Current", "15.0" and "12.0" gives "15.0"; "Current" with no usable "Current" stays
        /// "Current".
        /// </summary>
        private static string GetIncreasedToolsVersionIfNecessary(ICollection<Toolset> availableToolsets, string toolsVersionForNextEvaluation)
        {
            ToolsetPriority tvForNextEvalPriority = new ToolsetPriority(toolsVersionForNextEvaluation);

            var orderedToolsets = GetOrderedByPriorityToolsets(availableToolsets);
            if (orderedToolsets.Any(ts => ts.Item1 == tvForNextEvalPriority))
            {
                return toolsVersionForNextEvaluation;
            }
            else
            {
                // The list is in descending order, so the last entry above the request is the one
                // nearest to it.
                var nextToolset = orderedToolsets.LastOrDefault(tuple => tuple.Item1 > tvForNextEvalPriority);
                return nextToolset?.Item2?.ToolsVersion ?? toolsVersionForNextEvaluation;
            }
        }

        /// <summary>
        /// Picks a tools version from the platform toolset and reloads the C++ project when it
        /// differs from previousEvaluationToolsVersion or the retarget case applies; the new
        /// version goes back through the ref parameter and isSuccessfulReevaluation reports a
        /// reload.
        /// </summary>
        private static Project ReevaluateCppProjectIfNecessary(ProjectCollection projectCollection, Project project, 
                                                                    string projectPath, 
                                                                    Dictionary<string, string>  globalProps, String platformToolset,
                                                                    ref string previousEvaluationToolsVersion,
                                                                    out bool isSuccessfulReevaluation)
        {
            isSuccessfulReevaluation = false;

            if (project != null)
            {
                // A loaded project's own PlatformToolset takes precedence over the one read from
                // the XML, since its evaluation has applied the global properties.
                ProjectProperty platformToolsetEvaluation = project.Properties.FirstOrDefault(prop => prop.Name.Equals("PlatformToolset", StringComparison.OrdinalIgnoreCase));
                if (platformToolsetEvaluation != null)
                {
                    platformToolset = ExpandValue(platformToolsetEvaluation, project);
                }
            }

            if (platformToolset != null)
            {
                string vsVersion = GetVSVersionByToolsetName(platformToolset, project, projectCollection, globalProps, previousEvaluationToolsVersion);
                // Only VS versions in VSToToolsVersionMap, "10.0" to "17.0", lead to a reload; an
                // unknown toolset leaves the project as it is.
                if (!string.IsNullOrWhiteSpace(vsVersion) && VSToToolsVersionMap.ContainsKey(vsVersion))
                {
                    string vsVersionAsString = VsVersions[2010];
                    string vsXXVersionAsString = VsVersions[2012];

                    string toolsVersionForNextEvaluation = VSToToolsVersionMap[vsVersion];
                    // The retarget case needs a previous tools version of "4.0" (the value mapped
                    // from "11.0"), a VS 11.0 toolset such as "v110_xp" and a loaded project whose
                    // SubToolsetVersion is "10.0"; the project is then reloaded even if the tools
                    // version stays the same.
                    bool isMultiTarget = string.Equals(VSToToolsVersionMap[vsXXVersionAsString], previousEvaluationToolsVersion, StringComparison.OrdinalIgnoreCase);
                    bool isVsEqualsVsXX = VSAssociatedPlatformToolsets.ContainsKey(vsXXVersionAsString) && VSAssociatedPlatformToolsets[vsXXVersionAsString].Contains(platformToolset);
                    bool shouldHandleReittarget = isMultiTarget && isVsEqualsVsXX && project != null && project.SubToolsetVersion.Equals(vsVersionAsString);

                    // Example: toolset "v141" gives VS "15.0" and tools version "15.0"; if no
                    // usable 15.0 toolset exists but "Current" does, "Current" is used.
                    toolsVersionForNextEvaluation = GetIncreasedToolsVersionIfNecessary(projectCollection.Toolsets, toolsVersionForNextEvaluation);

                    if (!string.Equals(previousEvaluationToolsVersion, toolsVersionForNextEvaluation, StringComparison.OrdinalIgnoreCase)
                        || shouldHandleReittarget)
                    {
                        previousEvaluationToolsVersion = toolsVersionForNextEvaluation;
                        // globalProps is the caller's dictionary, which
                        // ReevaluateProjectIfNecessary may cache, so the added VisualStudioVersion
                        // carries into later loads of this path; an existing value is left alone.
                        if (shouldHandleReittarget && !globalProps.ContainsKey("VisualStudioVersion"))
                        {
                            globalProps.Add("VisualStudioVersion", vsXXVersionAsString);
                        }
                        BuildToolsUtils.ReinitializeCurrentToolset(projectCollection, vsVersion);
                        // The lock makes the membership check and the unload one step for callers
                        // sharing this collection, with GetOrAdd keeping one lock object per
                        // collection; the reload itself runs outside it.
                        lock (_projectCollectionLockMap.GetOrAdd(projectCollection, new object()))
                        {
                            if (projectCollection.LoadedProjects.Contains(project))
                            {
                                projectCollection.UnloadProject(project);
                            }
                        }
                        // A load failure here propagates to the caller instead of being reported
                        // as a failed reevaluation.
                        project = projectCollection.LoadProject(projectPath, globalProps, previousEvaluationToolsVersion);
                        isSuccessfulReevaluation = true;
                    }
                }
            }

            return project;
        }

        // Sometimes for some unknown reasons .Net projects are seemed to be successfuly laoded in terms of MSBuild,
        // but actually projects have been loaded unsuccessfully. This could be easily proved by our tool through checking parameters.
        private static Project ReevaluateDotNetProjectIfNecessary(ProjectCollection projectCollection, Project project, 
                                                                    string projectPath, 
                                                                    Dictionary<string, string> globalProps, ref string toolsVer,
                                                                    out bool isSucessfulReevaluation)
        {
            isSucessfulReevaluation = false;

            // Reloads with MSBuild's current tools version when the first load gave no project, or
            // when that version is "Current" and MSBUILD_EXE_PATH equals
            // EnvironmentUtilsSpecific.DummyMSBuildPath; the reload happens only if the version is
            // a VSToToolsVersionMap value such as "15.0" or "Current", and toolsVer is updated
            // through ref.
            if (project == null || (string.Equals(GetMSBuildVersion(), "Current", StringComparison.OrdinalIgnoreCase)
                && string.Equals(Environment.GetEnvironmentVariable("MSBUILD_EXE_PATH"), EnvironmentUtilsSpecific.DummyMSBuildPath, EnvironmentUtils.OSDependentPathComparisonOption)))
            {
                string msBuildVersion = GetMSBuildVersion();
                if (VSToToolsVersionMap.Values.Contains(msBuildVersion))
                {
                    toolsVer = msBuildVersion;
                    project = projectCollection.LoadProject(projectPath, globalProps, toolsVer);
                    isSucessfulReevaluation = true;
                }
            }

            return project;
        }

        /// <summary>
        /// Reevaluation runs only when both Platform and Configuration are non-empty global
        /// properties or no project loaded, and C++ reevaluation also needs vsVersion, the
        /// VisualStudioVersion environment value, to be null; a project still null at the end
        /// raises InvalidProjectFileException.
        /// </summary>
        private static Project ReevaluateProjectIfNecessary(ProjectCollection projectCollection, Project project, string projectPath, 
                                                            Dictionary<string, string> globalProps, string toolsVer, string platformToolset, 
                                                            InvalidProjectFileException projectLoadException, ProjectType projType, string vsVersion)
        {
            if ((globalProps.ContainsKey("Platform") && !string.IsNullOrEmpty(globalProps["Platform"])
                && globalProps.ContainsKey("Configuration") && !string.IsNullOrEmpty(globalProps["Configuration"]))
                || project == null)
            {
                bool isSuccessfulReevaluation = false;

                if (projType == ProjectType.DotNetProject)
                {
                    project = ReevaluateDotNetProjectIfNecessary(projectCollection, project, projectPath, 
                                                                        globalProps, ref toolsVer, out isSuccessfulReevaluation);
                }
                else if (projType == ProjectType.VcxProject)
                {
                    if (vsVersion == null)
                    {
                        project = ReevaluateCppProjectIfNecessary(projectCollection, project, projectPath, 
                                                                        globalProps, platformToolset, 
                                                                        ref toolsVer, out isSuccessfulReevaluation);
                    }
                }
                // A successful reload stores its tools version and globals under this path,
                // platform and configuration, so the next GetBuildProperties call starts from them
                // instead of reading the file.
                if (isSuccessfulReevaluation)
                {
                    var projParams = new ProjectParameters()
                    {
                        ProjectPath = projectPath,
                        Platform = globalProps.ContainsKey("Platform") ? globalProps["Platform"] : string.Empty,
                        Configuration = globalProps.ContainsKey("Configuration") ? globalProps["Configuration"] : string.Empty
                    };
                    BuildPropertiesCache.Instance[projParams] = new BuildProperties()
                    {
                        ToolsVersion = toolsVer,
                        GlobalProperties = globalProps
                    };
                }
            }
            if (project == null)
            {
                string errorMessage;
                // The verbose message adds the text of the original load error when CreateProject
                // kept one.
                if (projectLoadException == null)
                {
                    errorMessage = string.Format(Resources.ReevaluationErrorMessage, Path.GetFileName(projectPath), toolsVer, 
                                                                                                        platformToolset);
                }
                else
                {
                    errorMessage = string.Format(Resources.ReevaluationErrorVerboseMessage, Path.GetFileName(projectPath), 
                                                                toolsVer, platformToolset, projectLoadException.Message);
                }
                throw new InvalidProjectFileException(errorMessage);
            }
            return project;
        }

        private static string GetMSBuildVersion()
        {
            // The tools version the loaded MSBuild libraries report as current, which the .NET
            // reevaluation compares and loads with.
            return ToolLocationHelper.CurrentToolsVersion;
        }

        /// <summary>
        /// Collects the text of every PlatformToolset element in the file: none gives
        /// DefaultPlatformToolsets, all identical give that value, differing values give null.
        /// Example: two configurations with "v141" give "v141"; "v141" and "v142" give null.
        /// </summary>
        private static string GetPlatformToolsetFromProject(string projectPath, IDictionary<string, string> globalProperties)
        {
            var projectDocument = new XmlDocument();
            // With a null XmlResolver the load does not fetch external resources the document
            // refers to.
            projectDocument.XmlResolver = null;
            projectDocument.Load(projectPath);
            List<string> platformToolsets = projectDocument.GetElementsByTagName("PlatformToolset")
                                                        .Cast<XmlNode>()
                                                        .Select(node => node.InnerText).ToList();
            if (platformToolsets.Count == 0)
            {
                return DefaultPlatformToolsets;
            }

            if (platformToolsets.Distinct().Count() == 1)
            {
                return platformToolsets[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cached properties for this path, platform and configuration when present, as
        /// the stored object, so other global properties passed now are not applied; otherwise
        /// builds new properties without caching them.
        /// </summary>
        private static BuildProperties GetBuildProperties(string projectPath, string vsVersion, IDictionary<string, string> globalProps)
        {
            BuildProperties properties = null;

            var projParams = new ProjectParameters()
            {
                ProjectPath = projectPath,
                Platform = globalProps.ContainsKey("Platform") ? globalProps["Platform"] : string.Empty,
                Configuration = globalProps.ContainsKey("Configuration") ? globalProps["Configuration"] : string.Empty
            };

            properties = BuildPropertiesCache.Instance[projParams];
            if (properties != null)
            {
                return properties;
            }

            properties = new BuildProperties();

            // Without a usable VisualStudioVersion, the ToolsVersion attribute of the first
            // Project element is read with a streaming reader, stopping there, and a missing
            // attribute leaves null; with one, "15.0" gives "15.0" and "17.0" gives "Current".
            if (vsVersion == null || !VSToToolsVersionMap.ContainsKey(vsVersion))
            {
                using (var reader = XmlReader.Create(new FileStream(projectPath, FileMode.Open, FileAccess.Read), new XmlReaderSettings { CloseInput = true }))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && string.Equals(reader.Name, "Project"))
                        {
                            properties.ToolsVersion = reader.GetAttribute("ToolsVersion");
                            // Workaround: toolsVersion 16.0 is not supported yet in MSBuild for that reason
                            // the "current" tools version is used.
                            if (properties.ToolsVersion == "16.0" || properties.ToolsVersion == "17.0")
                                properties.ToolsVersion = "Current";
                            break;
                        }
                    }
                }
            }
            else
            {
                properties.ToolsVersion = VSToToolsVersionMap[vsVersion];
            }

            // Values are escaped with ProjectCollection.Escape so characters MSBuild treats as
            // special, such as ';', are taken literally; the caller's dictionary is copied, not
            // changed.
            properties.GlobalProperties = globalProps.ToDictionary(kvp => kvp.Key, kvp => ProjectCollection.Escape(kvp.Value));
            return properties;
        }
    }
}
