/*
 * Static helpers with no shared state, used around analysis runs. They cap or check a thread count
 * against the licence type and the machine's recommended count, build the MSBuild global property
 * dictionary, and filter a project-to-files map. They also decide whether a solution or project
 * belongs to Unreal Engine, from files beside the solution or from .uproject mentions in NMake
 * command lines. Finally, they inspect a TMP value from a supplied environment and list the
 * entries of a solution's SolutionItems sections by scanning the .sln text line by line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    internal static class Utils
    {
        /// <summary>
        /// Caps the requested thread count for licences other than Enterprise at
        /// LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount, and says so in message (empty when
        /// the count stays as it is).
        /// </summary>
        internal static int AdjustMaxThreadCountForLicenseType(int requestedThreadCount,
            LicenseInfoExtensions.LicenseTypes licenseType, out string message)
        {
            message = string.Empty;
            // Enterprise licences keep any count, and for other licences a count equal to the cap
            // passes unchanged because the test is strictly greater.
            if (licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense &&
                requestedThreadCount > LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount)
            {
                message = string.Format(Resources.MaxThreadsNonEnterprise, 16, LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount);
                return LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount;
            }
            return requestedThreadCount;
        }

        /// <summary>
        /// Says so in message when the thread count is above the count recommended for this
        /// machine (EnvironmentUtilsSpecific.RecommendedThreadCount).
        /// </summary>
        internal static bool TryGetMessageThreadCountMoreThanRecomended(int threadCount, out string message)
        {
            message = string.Empty;
            // At or below the recommended count the result is false with an empty message; above
            // it, the message names the recommended count first and then the requested count.
            if (threadCount <= CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.RecommendedThreadCount)
            {
                return false;
            }

            message = string.Format(Resources.RecommendThreadCount, CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.RecommendedThreadCount, threadCount);
            return true;
        }

        /// <summary>
        /// Each built-in argument is added under its MSBuild name only when it is not blank, and
        /// msBuildProperties entries are then applied on top in list order.
        /// </summary>
        public static Dictionary<string, string> GetGlobalProperties(
            string targetConfiguration = "",
            string targetPlatform = "",
            string solutionDirectory = "",
            string solutionName = "",
            string solutionPath = "",
            List<string> msBuildProperties = default)
            {
                var globalProperties = new Dictionary<string, string>();
                if (!string.IsNullOrWhiteSpace(targetConfiguration))
                {
                    globalProperties.Add("Configuration", targetConfiguration);
                }

                if (!string.IsNullOrWhiteSpace(targetPlatform))
                {
                    globalProperties.Add("Platform", targetPlatform);
                }

                if (!string.IsNullOrWhiteSpace(solutionDirectory))
                {
                    globalProperties.Add("SolutionDir", solutionDirectory);
                }

                if (!string.IsNullOrWhiteSpace(solutionName))
                {
                    globalProperties.Add("SolutionName", solutionName);
                }

                if (!string.IsNullOrWhiteSpace(solutionPath))
                {
                    globalProperties.Add("SolutionPath", solutionPath);
                }

                if (msBuildProperties != null)
                {
                    foreach (var msBuildProperty in msBuildProperties)
                    {
                        // Splitting into at most two parts keeps any further '=' in the value, so
                        // "A=b=c" gives name "A" and value "b=c", while an entry without '=' is
                        // skipped.
                        var propertyNameValue = msBuildProperty.Split(new[] { '=' }, 2);
                        if (propertyNameValue.Length == 2) // Just in case if some single '=' will be passed as a parameter value
                        {
                            // Only the name is trimmed; the value is stored exactly as given,
                            // spaces included.
                            var propertyName = propertyNameValue[0].Trim();
                            // The match ignores case over every key added so far, so
                            // "configuration=Release" given with targetConfiguration "Debug"
                            // overwrites the "Configuration" entry with "Release", keeping the
                            // built-in key's spelling. A later entry likewise overrides an earlier
                            // user entry whose name differs only in case.
                            var builtinKeyWithSameName = globalProperties.Keys.FirstOrDefault(p => p.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
                            if (!string.IsNullOrWhiteSpace(builtinKeyWithSameName))
                            {
                                globalProperties[builtinKeyWithSameName] = propertyNameValue[1];
                            }
                            else
                            {
                                globalProperties.Add(propertyName, propertyNameValue[1]);
                            }
                        }
                    }
                }

                return globalProperties;
            }

        internal static IDictionary<string, IEnumerable<string>> FilterProjectsToFilesMap(IDictionary<string, IEnumerable<string>> projectsToFilesMap, string extension = "")
        {
            // An entry is kept when its key is non-null, ends with extension and names an existing
            // file; the default empty extension matches every key. The result uses the
            // OS-dependent path comparer, and ToDictionary throws if two kept keys are equal under
            // it.
            return projectsToFilesMap.Where(pair => pair.Key != null && pair.Key.EndsWith(extension) && File.Exists(pair.Key)).ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                EnvironmentUtils.OSDependentPathComparer
            );
        }

        internal static string GetObmeRixNotSuppportAnalysisUEProjectsCmdMessage()
        {
            // One trailing period is removed before ": " and the documentation link resource are
            // appended, so "Not supported." becomes "Not supported: " followed by the link.
            string obmeRixPluginMessage = Resources.ObmeRixPluginNotSuppportAnalysisUEProjects;
            int lastCharacterIndex = obmeRixPluginMessage.Length - 1;
            return (obmeRixPluginMessage[lastCharacterIndex] == '.' ? obmeRixPluginMessage.Substring(0, lastCharacterIndex) : obmeRixPluginMessage)
                + ": " + Resources.ObmeRixAnalysisUEProjectsDocumentationUrl;
        }

        internal static bool IsUnrealEngineProjectOrSolution(string targetPath)
        {
            // A path counts if it is either an Unreal Engine solution or an Unreal Engine project,
            // and the solution test runs first.
            return IsUnrealEngineSolution(targetPath) || IsUnrealEngineProject(targetPath);
        }

        internal static bool IsUnrealEngineSolution(string targetPath)
        {
            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return false;
            }

            // The extension test is case-sensitive, so only ".sln" in lower case goes on to the
            // directory checks.
            if (!Path.GetExtension(targetPath).Equals(".sln"))
            {
                return false;
            }

            var solutionName = Path.GetFileNameWithoutExtension(targetPath);
            var solutionDir = Path.GetDirectoryName(targetPath);
            // First rule: a .uproject file with the solution's own name sits in the solution's
            // directory, with extension and name compared ignoring case.
            foreach (var file in Directory.EnumerateFiles(solutionDir))
            {
                var extension = Path.GetExtension(file);
                var name = Path.GetFileNameWithoutExtension(file);

                if (string.Equals(extension, ".uproject", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(name, solutionName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // Second rule: a Templates folder next to the solution whose TP_* subfolder holds a
            // .uproject file at its top level.
            var templatesDir = Path.Combine(solutionDir, "Templates");
            if (!Directory.Exists(templatesDir))
            {
                return false;
            }

            // Only the first TP_* folder returned by the enumeration is examined, and any others
            // are not searched.
            var firstTPRotoTypeDir = Directory.EnumerateDirectories(templatesDir, "TP_*", SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (firstTPRotoTypeDir != null)
            {
                return Directory.EnumerateFiles(firstTPRotoTypeDir, "*.uproject", SearchOption.TopDirectoryOnly).Any();
            }

            return false;
        }

        internal static bool IsUnrealEngineProject(string targetPath)
        {
            // A project qualifies only with a lower-case .vcxproj extension and a .uproject
            // mention in one of the three NMake command-line properties.
            return Path.GetExtension(targetPath).Equals(".vcxproj") &&
                   HasUnrealEngineMark(targetPath, "NMakeBuildCommandLine", "NMakeReBuildCommandLine", "NMakeCleanCommandLine");
        }

        internal static bool HasUnrealEngineMark(string projectPath, params string[] xmlNodeNames)
        {
            // With no node names there is nothing to search, so the method returns false without
            // touching the file.
            if (xmlNodeNames.Length == 0)
            {
                return false;
            }
            if (!File.Exists(projectPath))
            {
                return false;
            }

            // XmlResolver is set to null so that loading the project does not resolve external
            // resources; a malformed file makes Load throw, and that exception propagates to the
            // caller.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.Load(projectPath);

            foreach (var xmlNodeName in xmlNodeNames)
            {
                var xmlNodeList = xmlDoc.GetElementsByTagName(xmlNodeName);
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    var xmlNode = xmlNodeList.Item(i);
                    if (xmlNode.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    var xmlChildNodes = xmlNode.ChildNodes;
                    // Only an element whose sole child is a text node is examined, so an element
                    // mixing text with a comment or child elements is passed over.
                    if (xmlChildNodes.Count != 1)
                    {
                        continue;
                    }

                    var xmlTextNode = xmlChildNodes.Item(0);
                    // The text is lowered before the search, so ".UProject" inside a command line
                    // matches as well.
                    if (xmlTextNode.NodeType == XmlNodeType.Text &&
                        xmlTextNode.InnerText.ToLower().Contains(".uproject"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool HasIncrediBuildEnvironment(Dictionary<string, string> environment)
        {
            // The TMP value comes from the supplied dictionary, not from the process environment,
            // and a null dictionary or a missing key gives false.
            if (!TryGetEnvironmentVariableTMPData(environment, out string envValue))
            {
                return false;
            }
            // TMP is treated as a list of paths joined by the platform path separator, and each
            // part is normalized and checked on its own.
            string[] pathList = envValue.Split(Path.PathSeparator);

            foreach (var p in pathList)
            {
                var normalizedPath = PathUtils.NormalizePath(p);
                if (normalizedPath == null)
                {
                    continue;
                }

                var directory = new DirectoryInfo(normalizedPath);
                // DirectoryInfo reads Name and Parent from the path text, so the walk from the
                // path up to its root works whether or not the folders exist.
                do
                {
                    if (directory.Name.StartsWith("ib") &&
                        !Directory.Exists(directory.FullName))
                    {
                        return true;
                    }
                    directory = directory.Parent;
                } while (directory != null);
            }

            return false;
        }

        private static bool TryGetEnvironmentVariableTMPData(Dictionary<string, string> environment, out string envValue)
        {
            string key = "TMP";

            string tmpValue = string.Empty;
            // The lookup uses the dictionary's own key comparer, so whether "tmp" also matches
            // depends on how the caller built it; envValue is null whenever the key is absent.
            var hasValue = environment?.TryGetValue(key, out tmpValue) == true;
            envValue = hasValue ? tmpValue : null;
            return hasValue;
        }

        public static List<string> GetSolutionDirectories(string solutionFullPath)
        {
            List<string> directories = new();
            // A blank path returns the empty list without touching the file system.
            if (string.IsNullOrWhiteSpace(solutionFullPath))
            {
                return directories;
            }

            // https://learn.microsoft.com/en-us/visualstudio/extensibility/internals/solution-dot-sln-file?view=vs-2022#syntax
            /*
            Microsoft Visual Studio Solution File, Format Version 12.00
            # Visual Studio Version 17
            VisualStudioVersion = 17.4.33428.366
            MinimumVisualStudioVersion = 10.0.40219.1
            Project("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") = "MyOtherProject", "MyOtherProject\MyOtherProject.csproj", "{767ACC77-BC2D-4690-A927-512E39671F56}"
            EndProject
            Project("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") = "MyProject", "MyProject\MyProject.csproj", "{30068687-A8D3-4EAF-B27F-061DBE86672E}"
            EndProject
            Project("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") = "MyProjectTests", "MyProjectTests\MyProjectTests.csproj", "{BF46E65C-07D4-4494-B07F-2EF9B1ED8608}"
            EndProject
            Project("{2150E333-8FDC-42A3-9474-1A3956D46DE8}") = "pack", "pack", "{7750F28E-65CC-4F58-A6CB-D5CE26B55006}"
                ProjectSection(SolutionItems) = preProject
                    5.0.0.1 == 5.0.0.3
                    Clone of 5.0.0.1 == 5.0.0.1(1)
                    d == d(1)
                EndProjectSection
            EndProject
            Project("{2150E333-8FDC-42A3-9474-1A3956D46DE8}") = ".ci", ".ci", "{CA8A58F7-AD0A-49CA-8C63-DB473D51A4B6}"
                ProjectSection(SolutionItems) = preProject
                    .ci\appveyor.yml = .ci\appveyor.yml
                    .ci\BeforeBuild.ps1 = .ci\BeforeBuild.ps1
                    .ci\Custom.ps1 = .ci\Custom.ps1
                    .ci\deploy.yml = .ci\deploy.yml
                    release.yml = release.yml
                    release.yml.1 = release.yml.1
                    release.yml.1.1 = release.yml.1.1
                EndProjectSection
            EndProject
            Global
                GlobalSection(SolutionConfigurationPlatforms) = preSolution
                    Debug|Any CPU = Debug|Any CPU
                    Release|Any CPU = Release|Any CPU
                EndGlobalSection
                GlobalSection(ProjectConfigurationPlatforms) = postSolution
                    {BF46E65C-07D4-4494-B07F-2EF9B1ED8608}.Debug|Any CPU.ActiveCfg = Debug|Any CPU
                    {BF46E65C-07D4-4494-B07F-2EF9B1ED8608}.Debug|Any CPU.Build.0 = Debug|Any CPU
                    {BF46E65C-07D4-4494-B07F-2EF9B1ED8608}.Release|Any CPU.ActiveCfg = Release|Any CPU
                    {BF46E65C-07D4-4494-B07F-2EF9B1ED8608}.Release|Any CPU.Build.0 = Release|Any CPU
                    {30068687-A8D3-4EAF-B27F-061DBE86672E}.Debug|Any CPU.ActiveCfg = Debug|Any CPU
                    {30068687-A8D3-4EAF-B27F-061DBE86672E}.Debug|Any CPU.Build.0 = Debug|Any CPU
                    {30068687-A8D3-4EAF-B27F-061DBE86672E}.Release|Any CPU.ActiveCfg = Release|Any CPU
                    {30068687-A8D3-4EAF-B27F-061DBE86672E}.Release|Any CPU.Build.0 = Release|Any CPU
                    {767ACC77-BC2D-4690-A927-512E39671F56}.Debug|Any CPU.ActiveCfg = Debug|Any CPU
                    {767ACC77-BC2D-4690-A927-512E39671F56}.Debug|Any CPU.Build.0 = Debug|Any CPU
                    {767ACC77-BC2D-4690-A927-512E39671F56}.Release|Any CPU.ActiveCfg = Release|Any CPU
                    {767ACC77-BC2D-4690-A927-512E39671F56}.Release|Any CPU.Build.0 = Release|Any CPU
                EndGlobalSection
                GlobalSection(SolutionProperties) = preSolution
                    HideSolutionNode = FALSE
                EndGlobalSection
                GlobalSection(NestedProjects) = preSolution
                    {BF46E65C-07D4-4494-B07F-2EF9B1ED8608} = {B68ED8B1-1333-4ED4-BC0D-10AED8094638}
                    {30068687-A8D3-4EAF-B27F-061DBE86672E} = {B68ED8B1-1333-4ED4-BC0D-10AED8094638}
                    {767ACC77-BC2D-4690-A927-512E39671F56} = {69A8EF0D-E06A-4A4C-819F-846E7D1E01C6}
                EndGlobalSection
                GlobalSection(ExtensibilityGlobals) = postSolution
                    SolutionGuid = {7723B86A-6857-430D-91DD-AB4940CDF0E9}
                EndGlobalSection
            EndGlobal
            */
            // We need SolutionItems only
            TypeLine lineType = TypeLine.None;
            // Every entry is joined as text to the solution's folder plus a separator, so with
            // /work/app.sln the line ".ci\appveyor.yml = .ci\appveyor.yml" yields
            // "/work/.ci\appveyor.yml", with no normalization.
            string path = Path.GetDirectoryName(solutionFullPath) + Path.DirectorySeparatorChar;
            // A three-state scan: None until a Project( line, Project until EndProject, and
            // ProjectSection while inside a SolutionItems section, where each line is an entry.
            foreach (var line in File.ReadLines(solutionFullPath))
            {
                switch (lineType)
                {
                    case TypeLine.None:
                        if (line.TrimStart().StartsWith("Project("))
                        {
                            lineType = TypeLine.Project;
                        }
                        break;
                    case TypeLine.Project:
                        // A line of another kind of section also starts with "EndProject" when it
                        // reads EndProjectSection, which drops the scan back to None. The real
                        // EndProject line that follows is then simply ignored.
                        if (line.TrimStart().StartsWith("EndProject"))
                        {
                            lineType = TypeLine.None;
                        }
                        else if (line.TrimStart().StartsWith("ProjectSection(SolutionItems)"))
                        {
                            lineType = TypeLine.ProjectSection;
                        }
                        break;
                    case TypeLine.ProjectSection:
                        if (line.TrimStart().StartsWith("EndProjectSection"))
                        {
                            lineType = TypeLine.Project;
                        }
                        else
                        {
                            // The entry is the text after the first " = ", which is the right-hand
                            // side of an "item = item" line.
                            directories.Add(path + line.Substring(line.IndexOf(" = ") + 3));
                        }
                        break;
                    default:
                        break;
                }
            }
            return directories;
        }

        /// <summary>
        /// States of the line scanner in GetSolutionDirectories, where None means outside any
        /// Project block.
        /// </summary>
        private enum TypeLine
        {
           None = 0,
           Project = 1,
           ProjectSection = 2,
           Global = 3,
           GlobalSection = 4,
        }
    }
}
