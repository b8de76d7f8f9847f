/*
 * Narrows a set of analysis tasks to those whose source file, or a file it reads according to CL
 * read tracking logs, matches one of a set of path masks. Filter runs the steps in a fixed order:
 * it normalizes the sources root, tlog directories and masks, builds a dependency table from the
 * tlogs, and matches each task in parallel. It then strips files already claimed by an earlier
 * match and drops tasks left with nothing. Each task's Filters maps every matching mask to the
 * paths it matched, and later steps rewrite that map. The masks are loaded as XML or, if the XML
 * cannot be parsed, as plain text lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Build.Utilities;
using BelraVex.ObmeRix.CommonTypes;
using PVSPaths = BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer
{
    [Serializable]
    public class SourceFilesFilters
    {
        /// <summary>
        /// Passed to IncrementalAnalysisManager.GetTaskItemsFromPath with a recursive search, so
        /// read logs are found in every subdirectory of each tlog directory.
        /// </summary>
        private const string ClReadTlogsMask = @"*CL.*read*.*";
        private const string ClWriteTlogsMask = @"*CL.*write*.*";

        public string SourcesRoot { get; set; }
        public bool XmlFormatted { get; set; }

        /// <summary>
        /// Path masks, one per Path element in XML form. Duplicates collapse under the OS-dependent
        /// path comparer.
        /// </summary>
        [XmlArrayItem("Path")] public HashSet<string> SourceFiles { get; set; } =
            new HashSet<string>(PVSPaths.EnvironmentUtils.OSDependentPathComparer);

        [XmlArrayItem("Dir")] public HashSet<string> TlogDirs { get; set; } =
            new HashSet<string>(PVSPaths.EnvironmentUtils.OSDependentPathComparer);

        public SourceFilesFilters() { }

        /// <summary>
        /// Used for the plain-text form, where every non-blank line is one mask and there are no
        /// tlog directories.
        /// </summary>
        internal SourceFilesFilters(IEnumerable<string> sourceFiles) : this(sourceFiles, null) { }

        /// <summary>
        /// Null inputs become empty sets, and both sets are rebuilt with the OS-dependent comparer.
        /// </summary>
        private SourceFilesFilters(IEnumerable<string> sourceFiles, IEnumerable<string> tlogDirs) : this()
        {
            SourceFiles = new HashSet<string>(sourceFiles ?? Enumerable.Empty<string>(),
                PVSPaths.EnvironmentUtils.OSDependentPathComparer);
            TlogDirs = new HashSet<string>(tlogDirs ?? Enumerable.Empty<string>(),
                PVSPaths.EnvironmentUtils.OSDependentPathComparer);
        }

        /// <summary>
        /// The copy gets its own new sets, so adding to or removing from its sets leaves this
        /// instance's sets unchanged.
        /// </summary>
        internal SourceFilesFilters Copy()
        {
            return new SourceFilesFilters(SourceFiles, TlogDirs)
            {
                SourcesRoot = SourcesRoot,
                XmlFormatted = XmlFormatted
            };
        }

        /// <summary>
        /// True when both paths are equal, or when pathToApplyRoot lies under sourceRoot and the
        /// other path ends with what follows the root. For example, root C:\src, task
        /// C:\src\a\b.cpp and tlog key D:\out\src\a\b.cpp: the remainder \a\b.cpp is a suffix of
        /// the key, so the result is true.
        /// </summary>
        private static bool RootedPathSegmentsAreEqual(string pathToApplyRoot, string pathToCheckForRootedSegment,
            string sourceRoot)
        {
            if (string.IsNullOrWhiteSpace(pathToApplyRoot) || string.IsNullOrWhiteSpace(pathToCheckForRootedSegment))
            {
                return false;
            }

            if (string.Equals(pathToApplyRoot, pathToCheckForRootedSegment,
                PVSPaths.EnvironmentUtils.OSDependentPathComparisonOption))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(sourceRoot))
            {
                return false;
            }

            return pathToApplyRoot.StartsWith(sourceRoot,
                       PVSPaths.EnvironmentUtils.OSDependentPathComparisonOption) &&
                   pathToCheckForRootedSegment.EndsWith(pathToApplyRoot.Substring(sourceRoot.Length),
                       PVSPaths.EnvironmentUtils.OSDependentPathComparisonOption);
        }

        /// <summary>
        /// Matches a run of two or more backslashes or any run of forward slashes, so each run can
        /// be replaced with a single separator.
        /// </summary>
        private static readonly Regex _pathNormalizerRegex = new Regex(@"(\\{2,}|/+)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant |
            (PVSPaths.EnvironmentUtils.IsWindows
                ? RegexOptions.IgnoreCase
                : RegexOptions.None));

        private void PrepareBeforeFiltration(bool skipAppendingWildcards)
        {
            // A root that is blank, not rooted, or that begins with the directory separator is
            // cleared, so the later root-stripping step is skipped.
            if (string.IsNullOrWhiteSpace(SourcesRoot) || !Path.IsPathRooted(SourcesRoot) ||
                SourcesRoot.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                SourcesRoot = null;
            }

            var procCurDir = Directory.GetCurrentDirectory();
            // Starting the replacement at index 2 keeps a leading \\ share prefix. For example,
            // \\srv\\\logs//x becomes \\srv\logs\x before it is expanded against the process's
            // current directory.
            TlogDirs = new HashSet<string>(TlogDirs
                    .Select(tlogDir => PathUtils.ExpandRelativePath(
                        _pathNormalizerRegex.Replace(tlogDir, @"\", int.MaxValue,
                            tlogDir.StartsWith(@"\\") ? 2 : 0),
                        procCurDir))
                    .Where(tlogDir => !string.IsNullOrWhiteSpace(tlogDir)),
                PVSPaths.EnvironmentUtils.OSDependentPathComparer);
            // Each mask gets a leading * unless wildcards are skipped or one is already there. If
            // the mask then begins with *root, the root is cut off, and the +1 accounts for the
            // star. For example, root C:\src turns *C:\src\a\*.cpp into *\a\*.cpp. This root test
            // always ignores case.
            SourceFiles = new HashSet<string>(SourceFiles
                    .Where(pathFilter => !string.IsNullOrWhiteSpace(pathFilter))
                    .Select(pathFilter =>
                        skipAppendingWildcards
                            ? pathFilter
                            : pathFilter.StartsWith("*") ? pathFilter : "*" + pathFilter)
                    .Select(pathFilter =>
                        _pathNormalizerRegex.Replace(pathFilter, Path.DirectorySeparatorChar.ToString()))
                    .Select(pathFilter => SourcesRoot != null &&
                                          pathFilter.StartsWith("*" + SourcesRoot,
                                              StringComparison.OrdinalIgnoreCase)
                        ? "*" + pathFilter.Substring(SourcesRoot.Length + 1)
                        : pathFilter),
                PVSPaths.EnvironmentUtils.OSDependentPathComparer);
        }

        /// <summary>
        /// Maps each task's normalized source path to the files its tlog entry records as read. A
        /// tlog key is kept only if some task path matches it under RootedPathSegmentsAreEqual,
        /// which lets tlogs written under a different root still line up.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> GetDependencyTable(IEnumerable<IProjectBox> projects)
        {
            var dirItems = new CanonicalTrackedInputFiles(
                TlogDirs
                    .SelectMany(tlogDir =>
                        IncrementalAnalysisManager.GetTaskItemsFromPath(
                            ClReadTlogsMask, tlogDir, SearchOption.AllDirectories)
                    )
                .ToArray(), null, null, false, false);

            var taskPaths = new HashSet<string>(
                projects.SelectMany(project => project.Tasks)
                    .Select(task => PathUtils.NormalizePath(task.SourceFilePath)));

            var dependencyTable = dirItems
                .DependencyTable
                .Select(root => (
                    taskPaths.FirstOrDefault(taskPath => RootedPathSegmentsAreEqual(taskPath, root.Key, SourcesRoot)),
                    root.Value)
                )
                .Where(pair => pair.Item1 != null)
                .Select(pair => (
                    PathUtils.NormalizePath(pair.Item1),
                    pair.Item2.Keys as IEnumerable<string>))
                .Where(pair => pair.Item1 != null)
                .GroupBy(pair => pair.Item1)
                .Select(group => group.First())
                .ToDictionary(pair => pair.Item1, pair => pair.Item2);

            return dependencyTable;
        }

        /// <summary>
        /// A task is removed from its project when there are no masks or when no mask fits its own
        /// file or any of its dependencies. Otherwise, every fitting mask is recorded with the
        /// subset of paths it matched.
        /// </summary>
        private void ApplyFiltersToTask(IAnalysisTask task, IDictionary<string, IEnumerable<string>> dependencyTable)
        {
            if (SourceFiles.Count == 0)
            {
                task.Project.RemoveTask(task);
                return;
            }

            var normSrcFilePath = PathUtils.NormalizePath(task.SourceFilePath);
            var paths = new List<string> {normSrcFilePath};

            if (dependencyTable.ContainsKey(normSrcFilePath))
            {
                paths.AddRange(dependencyTable[normSrcFilePath]);
            }

            var matched = false;
            foreach (var filterExpression in SourceFiles)
            {
                var filteredFilePaths = paths.Where(dep => PathUtils.FitsMask(dep, filterExpression)).ToList();
                if (!filteredFilePaths.Any())
                {
                    continue;
                }

                task.Filters.Add(filterExpression,
                    new HashSet<string>(filteredFilePaths, PVSPaths.EnvironmentUtils.OSDependentPathComparer));
                matched = true;
            }

            if (!matched)
            {
                task.Project.RemoveTask(task);
            }
        }

        /// <summary>
        /// Walks all filter sets across tasks in list order, and deletes each path from every later
        /// set once it has been seen. For example, if tasks A and B both matched h.h, only A keeps
        /// it. Filter entries left empty are then removed.
        /// </summary>
        private void RemoveDuplicateMatches(IList<IAnalysisTask> tasks)
        {
            var filtersToTargetFilePaths = tasks.SelectMany(task => task.Filters.Values).ToList();
            for (var filterPos = 0; filterPos < filtersToTargetFilePaths.Count; ++filterPos)
            {
                foreach (var targetFilePath in filtersToTargetFilePaths[filterPos])
                {
                    for (var duplicatesPos = filterPos + 1;
                         duplicatesPos < filtersToTargetFilePaths.Count;
                         ++duplicatesPos)
                    {
                        filtersToTargetFilePaths[duplicatesPos].Remove(targetFilePath);
                    }
                }
            }

            foreach (var task in tasks)
            {
                task.Filters.Where(filter => !filter.Value.Any()).ToList().ForEach(filter =>
                {
                    task.Filters.Remove(filter.Key);
                });
            }
        }

        /// <summary>
        /// PrepareBeforeFiltration must run first, because the dependency table and the mask
        /// matching both rely on its normalized tlog directories, root and masks.
        /// </summary>
        public void Filter(IEnumerable<IProjectBox> projects, bool skipAppendingWildcards)
        {
            PrepareBeforeFiltration(skipAppendingWildcards);
            var dependencyTable = GetDependencyTable(projects);

            var tasks = projects.SelectMany(project => project.Tasks).ToList();
            // Tasks that match nothing are removed from their projects during this loop.
            Parallel.ForEach(tasks,
                task => ApplyFiltersToTask(task, dependencyTable));

            // Re-reading the projects picks up only the tasks that survived matching.
            tasks = projects.SelectMany(project => project.Tasks).ToList();
            RemoveDuplicateMatches(tasks);

            // A task whose matches were all claimed by earlier tasks is removed here.
            tasks.Where(task => !task.Filters.Any(filter => filter.Value.Any())).ToList()
                .ForEach(task => { task.Project.RemoveTask(task); });
        }

        /// <summary>
        /// The file is read as XML first, and XmlFormatted records which form succeeded.
        /// </summary>
        public static SourceFilesFilters DeserializeSourceFileFilters(string sourceFileFiltersPath)
        {
            using (var stream = new FileStream(sourceFileFiltersPath,
                FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(SourceFilesFilters));
                    var result = (SourceFilesFilters) serializer.Deserialize(stream);
                    result.XmlFormatted = true;
                    return result;
                }
                catch (Exception exc) when (exc.AnyOfInnerExceptions<XmlException>())
                {
                    // Only failures with an XmlException somewhere in their inner exceptions fall
                    // back to plain text. Any other exception propagates.
                    return new SourceFilesFilters(
                        File.ReadAllLines(sourceFileFiltersPath).Where(s => !string.IsNullOrWhiteSpace(s)))
                    {
                        XmlFormatted = false
                    };
                }
            }
        }
    }
}
