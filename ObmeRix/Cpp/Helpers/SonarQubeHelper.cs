/*
 * Writes sonar-project.properties in the working directory so that it lists the source files to
 * analyze. Each entry point gathers a set of paths, either merges it into an existing file or
 * creates a new one, and logs read and write failures instead of throwing them. A merge joins
 * backslash-continued lines, copies unrelated properties and drops the old projectBaseDir. It also
 * overrides or appends the two tool properties and adds the surviving sonar.sources entries to the
 * set. The base directory is the common prefix of the files under the most used path root.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Cpp.Helpers
{
    internal static class SonarQubeHelper
    {
        /// <summary>
        /// The name is relative, so every read and write resolves it against
        /// Environment.CurrentDirectory.
        /// </summary>
        private const string SonarProjectPropertiesFileName = "sonar-project.properties";
        private const string SonarModulesDefinition = "sonar.modules";
        private const string SonarSourcesDefinition = "sonar.sources";
        private const string SonarProjectBaseDirDefinition = "sonar.projectBaseDir";
        /// <summary>
        /// Tool-specific keys. An existing line with one of these keys gets the new value,
        /// otherwise the key is appended. A key is written only when a non-blank value is given.
        /// </summary>
        private const string SonarSettingsXmlDefinition = "sonar.evbenor-studio.settingsPath";
        private const string SonarSourceTreeRoot = "sonar.evbenor-studio.sourceTreeRoot";

        /// <summary>
        /// C++ entry point; only dependency paths that exist on disk are listed. I/O, access and
        /// security exceptions are logged with the file name. Anything else goes to the generic
        /// log, including the InvalidOperationException that GetProjectBaseDir raises when no path
        /// is rooted.
        /// </summary>
        internal static void WriteSounarQubeData(List<CppProjectBox> projects, IEnumerable<KeyValuePair<string, HashSet<string>>> projectToPreprocessedFileDependencies, string sourceTreeRoot, string licFileSettingsPath)
        {
            try
            {
                if (File.Exists(SonarProjectPropertiesFileName))
                {
                    UpdateProjectPropertiesFile(File.ReadAllLines(SonarProjectPropertiesFileName), GetSourceFilesForAnalysis(projectToPreprocessedFileDependencies.Select(projDeps => projDeps.Value)), sourceTreeRoot, licFileSettingsPath);
                }
                else
                {
                    CreateProjectPropetiesFile(GetSourceFilesForAnalysis(projectToPreprocessedFileDependencies.Select(projDeps => projDeps.Value)), sourceTreeRoot, licFileSettingsPath);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                EVBENORLogger.LogError(Resources.FailedToReadOrWriteFile, SonarProjectPropertiesFileName, ex.Message);
            }
            catch (Exception ex)
            {
                EVBENORLogger.LogError(ex);
            }
        }

        /// <summary>
        /// .NET entry point; lists each task path after PathUtils.NormalizePath, with no existence
        /// check. Here an InvalidOperationException is logged as a file error.
        /// </summary>
        internal static void WriteSonarQubeData(IEnumerable<DotNetProjectBox> projects, string sourceTreeRoot, string licFileSettingsPath)
        {
            try
            {
                if (File.Exists(SonarProjectPropertiesFileName))
                {
                    UpdateProjectPropertiesFile(File.ReadAllLines(SonarProjectPropertiesFileName), GetSourceFilesForAnalysis(projects), sourceTreeRoot, licFileSettingsPath);
                }
                else
                {
                    CreateProjectPropetiesFile(GetSourceFilesForAnalysis(projects), sourceTreeRoot, licFileSettingsPath);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                EVBENORLogger.LogError(Resources.FailedToReadOrWriteFile, SonarProjectPropertiesFileName, ex.Message);
            }
            catch (Exception ex)
            {
                EVBENORLogger.LogError(ex);
            }
        }

        /// <summary>
        /// The HashSet uses ordinal, case-sensitive equality, so two paths that differ only in case
        /// both stay.
        /// </summary>
        private static ISet<string> GetSourceFilesForAnalysis(IEnumerable<DotNetProjectBox> projects)
        {
            var resultSourceList = new HashSet<string>();

            foreach (var project in projects)
            {
                resultSourceList.UnionWith(project.Tasks.Select(task => PathUtils.NormalizePath(task.SourceFilePath)));
            }

            return resultSourceList;
        }

        /// <summary>
        /// Keeps only paths for which File.Exists is true, so directories and missing files are
        /// left out.
        /// </summary>
        private static ISet<string> GetSourceFilesForAnalysis(IEnumerable<ISet<string>> preprocessedFileDependencies)
        {
            var resultSourceList = new HashSet<string>();

            foreach (var pprFileDeps in preprocessedFileDependencies)
            {
                foreach (var pprFileDep in pprFileDeps)
                {
                    if (File.Exists(pprFileDep))
                    {
                        resultSourceList.Add(pprFileDep);
                    }
                }
            }

            return resultSourceList;
        }

        /// <summary>
        /// Joins continuation lines. When a trimmed line that is not a comment ends with an odd
        /// number of backslashes, its last backslash is removed and the trimmed next line is
        /// appended. For example, the lines a=x\ then y\ then z become a=xy\ and z, then a=xyz. An
        /// even count, or a last line with nothing after it, stays as it is, and lines that are not
        /// joined keep their original, untrimmed text.
        /// </summary>
        private static IList<string> JoinMultilineProperties(IList<string> content)
        {
            var joinedContent = content.ToList();

            for (var i = 1; i < joinedContent.Count; ++i)
            {
                var curLine = joinedContent[i - 1].Trim();
                var nextLine = joinedContent[i].Trim();
                if (string.IsNullOrWhiteSpace(curLine) || curLine.StartsWith("#"))
                {
                    continue;
                }

                // backslash symbols at the end of the line are intended for escaping line break symbols
                var trailingSymbolsCount = 0;
                foreach (var symbol in curLine.Reverse())
                {
                    if (symbol != '\\')
                    {
                        break;
                    }
                    ++trailingSymbolsCount;
                }

                if (trailingSymbolsCount % 2 != 1) // if we have double backslashes at the end of the line, they are treated as a single backslash escaped by another backslash symbol
                {
                    continue;
                }

                // Only one backslash is removed: a line ending in three keeps two, and those two
                // then read as one escaped backslash.
                joinedContent[i - 1] = curLine.Substring(0, curLine.Length - 1) + nextLine;
                joinedContent.RemoveAt(i);
                // The loop's ++i then lands on the same index, so the merged line is tested again
                // against the line that moved up.
                --i; // try to join three+ multiline properties as one property
            }

            return joinedContent;
        }

        /// <summary>
        /// Union existing Sonar project file properties with <paramref name="sourceFiles"/>
        /// </summary>
        /// <param name="propertiesFileContent">collection of strings from existing properties file</param>
        /// <param name="sourceFiles">source files for analysis</param>
        /// <param name="sourceTreeRoot"> source tree root directory </param>
        /// <param name="settingsWithLicensePath">Path to the EVBENOR-Studio.settings file with license data </param>
        private static void UpdateProjectPropertiesFile(IEnumerable<string> propertiesFileContent, ISet<string> sourceFiles, string sourceTreeRoot, string settingsWithLicensePath)
        {
            // Joining first lets a sonar.sources value spread over continuation lines, as this
            // method writes it, be parsed as one line.
            var fileContent = JoinMultilineProperties(propertiesFileContent.ToList()).ToList();
            var updatedFileContent = new List<string>(fileContent.Count);
            // Holds the pending tool properties with backslashes doubled for the properties
            // format. Entries left here after the loop are appended.
            var evbenorPoperties = new Dictionary<string, string>(2);

            // Unlike CreateProjectPropetiesFile, the root keeps its trailing backslashes and the
            // settings path is not checked for existence.
            if (!string.IsNullOrWhiteSpace(sourceTreeRoot))
            {
                evbenorPoperties.Add(SonarSourceTreeRoot, sourceTreeRoot.Replace("\\", "\\\\"));
            }
            if (!string.IsNullOrWhiteSpace(settingsWithLicensePath))
            {
                evbenorPoperties.Add(SonarSettingsXmlDefinition, settingsWithLicensePath.Replace("\\", "\\\\"));
            }

            for (var i = 0; i < fileContent.Count; ++i)
            {
                var cleanLine = fileContent[i].Trim();
                var equalSymbolPos = -1;

                // Blank lines, comments and lines without '=' are copied trimmed. equalSymbolPos
                // is assigned only when the first two tests fail.
                if (string.IsNullOrWhiteSpace(cleanLine) || cleanLine.StartsWith("#") || (equalSymbolPos = cleanLine.IndexOf('=')) < 0)
                {
                    updatedFileContent.Add(cleanLine);
                }
                else
                {
                    var propertyName = cleanLine.Substring(0, equalSymbolPos).Trim();
                    // Returning before File.WriteAllLines leaves the existing file untouched.
                    if (string.Equals(propertyName, SonarModulesDefinition))
                    {
                        EVBENORLogger.LogInfo(CppAnalyzerResources.SonarQubeModulesNotSupported);
                        return;
                    }

                    // The old line is dropped; a fresh one computed from the final source set is
                    // appended at the end.
                    if (string.Equals(propertyName, SonarProjectBaseDirDefinition))
                    {
                        continue;
                    }

                    // override evbenor-studio.settingsPath and evbenor-studio.sourceTreeRoot
                    if (evbenorPoperties.TryGetValue(propertyName, out var propValue))
                    {
                        // Removing the key means a second line with that key is copied unchanged
                        // and the key is not appended again.
                        evbenorPoperties.Remove(propertyName);
                        updatedFileContent.Add(cleanLine.Substring(0, equalSymbolPos) + '=' + propValue);
                        continue;
                    }

                    if (!string.Equals(propertyName, SonarSourcesDefinition))
                    {
                        updatedFileContent.Add(cleanLine);
                        continue;
                    }                    

                    // sonar.sources=array1,array2,..,arrayN
                    var separators = new[] { "\",\"" };
                    var sonarSourcesString = cleanLine.Substring(equalSymbolPos + 1).Trim();

                    // The sources line is never copied; an empty value simply adds nothing to the
                    // set.
                    if (string.IsNullOrWhiteSpace(sonarSourcesString))
                    {
                        continue;
                    }

                    // Example: the value "C:\\a.c","C:\\b.c" is unescaped to "C:\a.c","C:\b.c".
                    // Splitting that on "," gives "C:\a.c and C:\b.c", and trimming the quotes
                    // leaves C:\a.c and C:\b.c. An unquoted list such as src,lib stays a single
                    // item.
                    foreach (var item in sonarSourcesString.Replace("\\\\", "\\").Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(src => src.Trim().Trim('\"')))
                    {
                        if (File.Exists(item))
                        {
                            sourceFiles.Add(item); // add to result list
                        }
                    }
                }
            }

            // add remaining evbenor-studio specific properties
            foreach (var item in evbenorPoperties)
            {
                updatedFileContent.Add(item.Key + "=" + item.Value);
            }

            // check $sonarsource.projectBaseDir and $sonarsource.sources properties
            var baseDirPropertyString = "sonar.projectBaseDir=" + GetProjectBaseDir(sourceFiles.ToList()).Replace("\\", "\\\\") + "\\\\";
            // Entries are quoted and joined by a comma, a backslash and a line break. Each entry
            // after the first therefore sits on a continuation line, which JoinMultilineProperties
            // puts back together on the next run.
            var sourcesPropertyString = "sonar.sources=" + string.Join(",\\" + Environment.NewLine, sourceFiles.Select(line => "\"" + line.Trim().Replace("\\", "\\\\") + "\""));

            updatedFileContent.Add(baseDirPropertyString);
            updatedFileContent.Add(sourcesPropertyString);

            // Replaces the whole file. Copied lines come out trimmed, and the base dir and sources
            // lines always come last.
            File.WriteAllLines(SonarProjectPropertiesFileName, updatedFileContent);
        }

        /// <summary>
        /// Get the largest common parent directory for <paramref name="sourceFiles"/> 
        /// </summary>
        /// <param name="sourceFiles"> A collection of source files </param>
        /// <returns> The longest common parent directory of <paramref name="sourceFiles"/> </returns>
        private static string GetProjectBaseDir(IEnumerable<string> sourceFiles)
        {
            var sourceFilesByRoot = new Dictionary<string, List<string>>();

            foreach (var sourceFile in sourceFiles)
            {
                if (string.IsNullOrWhiteSpace(sourceFile.Trim()))
                {
                    continue;
                }

                var root = Path.GetPathRoot(sourceFile);
                if (string.IsNullOrWhiteSpace(root))
                {
                    continue;
                }

                if (sourceFilesByRoot.ContainsKey(root))
                {
                    sourceFilesByRoot[root].Add(sourceFile);
                }
                else
                {
                    sourceFilesByRoot.Add(root, new List<string> { sourceFile });
                }
            }

            // On a tie, Aggregate keeps the right-hand entry, so the root enumerated last wins.
            var pathRootWithMaxFilesCount = sourceFilesByRoot.Aggregate((l, r) => l.Value.Count > r.Value.Count ? l : r).Key;
            var sourceFilenameWithLongestPath = sourceFilesByRoot[pathRootWithMaxFilesCount].Aggregate((l, r) => l.Split(Path.DirectorySeparatorChar).Length > r.Split(Path.DirectorySeparatorChar).Length ? l : r);
            var longestRootPath = Path.GetDirectoryName(sourceFilenameWithLongestPath);

            return GetLongestCommonPrefix(longestRootPath, sourceFilesByRoot[pathRootWithMaxFilesCount]);
        }

        /// <summary>
        /// Builds the file from scratch in this order: the base dir, then the source tree root with
        /// trailing backslashes trimmed, then the settings path, then the quoted non-blank sources.
        /// The settings line is written only if that file exists; otherwise an error is logged and
        /// the line is left out.
        /// </summary>
        private static void CreateProjectPropetiesFile(ISet<string> resultSourceList, string sourceTreeRoot, string licFileSettingsPath)
        {
            var rawProperties = new List<string>(4);
            var projBaseDirPropertyString = "sonar.projectBaseDir=" + GetProjectBaseDir(resultSourceList.ToList()).Replace("\\", "\\\\") + "\\\\";

            rawProperties.Add(projBaseDirPropertyString);

            if (!string.IsNullOrWhiteSpace(sourceTreeRoot))
            {
                var evbenorStudioSourceTreeRootPropertyString = "sonar.evbenor-studio.sourceTreeRoot=" + sourceTreeRoot.TrimEnd('\\').Replace("\\", "\\\\");
                rawProperties.Add(evbenorStudioSourceTreeRootPropertyString);
            }

            if (!string.IsNullOrWhiteSpace(licFileSettingsPath))
            {
                if (File.Exists(licFileSettingsPath))
                {
                    var evbenorStudioSettingsPropertyString = "sonar.evbenor-studio.settingsPath=" + licFileSettingsPath.Replace("\\", "\\\\");
                    rawProperties.Add(evbenorStudioSettingsPropertyString);
                }
                else
                {
                    EVBENORLogger.LogError(CppAnalyzerResources.ErrorMessageCouldNotFindSettingsFile, licFileSettingsPath);
                }
            }

            var sonarSourcesPropertyString = "sonar.sources=" + string.Join(",\\" + Environment.NewLine, resultSourceList.Where(sf => !string.IsNullOrWhiteSpace(sf)).Select(sourceFile => "\"" + sourceFile.Replace("\\", "\\\\") + "\""));

            rawProperties.Add(sonarSourcesPropertyString);

            File.WriteAllLines(SonarProjectPropertiesFileName, rawProperties);
        }

        /// <summary>
        /// Starts from the segment count of rootDir. For each file, the count drops to that file's
        /// segment count and to the index of the first segment that differs, ignoring case. The
        /// result is the first segments of rootDir joined back together. Example: rootDir C:\p\b
        /// (segments C:, p, b) against C:\p\a\x.c differs at index 2, giving C:\p.
        /// </summary>
        public static string GetLongestCommonPrefix(string rootDir, IList<string> sourceFiles)
        {
            // find largest possible root element index
            var minRootMembersCount = rootDir.Split(Path.DirectorySeparatorChar).Count();
            foreach (var sourceFile in sourceFiles)
            {
                var rootCandidateArray = sourceFile.Split(Path.DirectorySeparatorChar);
                minRootMembersCount = Math.Min(minRootMembersCount, rootCandidateArray.Length);
                for (var minRootElementIndex = 0; minRootElementIndex < minRootMembersCount; ++minRootElementIndex)
                {
                    var rootDirElement = rootDir.Split(Path.DirectorySeparatorChar)[minRootElementIndex];
                    var sourceFileElement = rootCandidateArray[minRootElementIndex];
                    if (!rootDirElement.Equals(sourceFileElement, StringComparison.OrdinalIgnoreCase))
                    {
                        // A difference in the first segment, such as another drive, leaves the
                        // count unchanged.
                        if (minRootElementIndex < 1)
                        {
                            break;
                        }
                        minRootMembersCount = minRootElementIndex;
                        break;
                    }
                }
            }

            // Calculate common prefix from concatenated folder names from 0 to minRootMembersCount-1 indexes
            var prefix = rootDir.Split(Path.DirectorySeparatorChar)[0];
            for (var i = 1; i < minRootMembersCount; ++i)
            {
                prefix = $"{prefix}{Path.DirectorySeparatorChar}{rootDir.Split(Path.DirectorySeparatorChar)[i]}";
            }

            // A prefix equal to or inside the current directory becomes the current directory
            // itself. Appending the separator before StartsWith keeps a sibling such as C:\p2 from
            // matching C:\p. Example: with current directory C:\p, the prefix C:\p\src yields
            // C:\p.
            if (prefix.Equals(Environment.CurrentDirectory, StringComparison.CurrentCultureIgnoreCase) || prefix.StartsWith(Environment.CurrentDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
            {
                return Environment.CurrentDirectory;
            }
            return prefix;
        }
    }
}
