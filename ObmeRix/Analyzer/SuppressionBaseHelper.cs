using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Build.Evaluation;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The command line's suppress files: one message base for the run, against which each
    /// project's warnings are marked (a warning that a suppress file of its project or solution
    /// holds is retired) and into which the report's warnings are written with --suppressAll.
    /// A project's suppress files are the ones its project file lists (None/Text items), else the
    /// one beside it; the solution's (its solution items) and the --suppressFile ones are added.
    /// </summary>
    internal static class SuppressionBaseHelper
    {
        /// <summary>
        /// This single base serves every project and mode of the run. Init replaces it, and until
        /// then it is built with the parameterless constructor.
        /// </summary>
        private static EVBENORMessageBase _messageBase = new SynchronousEVBENORMessageBase();

        /// <summary>
        /// Per project name: its suppress files and whether any of them (not the solution's) is
        /// primary.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<List<string>, bool>> _projectNamesToSuppressPaths =
            new ConcurrentDictionary<string, Tuple<List<string>, bool>>();

        /// <summary>
        /// The rules config's //V_DISABLE_SUPPRESS_FILE_SORTING: suppress files are saved unsorted.
        /// </summary>
        public static bool IsDisableSuppressFileSorting { get; set; }

        /// <summary>
        /// The solution parser's projects, evaluated with the run's properties.
        /// </summary>
        public static ProjectCollection ProjectCollection { get; set; }

        /// <summary>
        /// The suppress files given with --suppressFile.
        /// </summary>
        public static IList<string> SuppressFileFromFlagPath { get; set; } = new List<string>();

        /// <summary>
        /// A suppress file could not be read or written during the run.
        /// </summary>
        public static bool ErrorWasEncountered { get; private set; }

        public static void Init(int threadsCount)
        {
            // The old base is disposed before its replacement is created, and the error handler is
            // attached only to the new one.
            _messageBase.Dispose();
            _messageBase = new SynchronousEVBENORMessageBase(threadsCount);
            _messageBase.SuppressMessageError += (sender, e) =>
            {
                ErrorWasEncountered = true;
                EVBENORLogger.LogError($"{e.SuppressFile}: {e.SuppressMessageError.Message}");
            };
            ErrorWasEncountered = false;
            // Cached path lists must go, because building an entry registers primary marks with
            // the base. A stale entry would leave the new base without them.
            _projectNamesToSuppressPaths.Clear();
        }

        /// <summary>
        /// The suppress files among the solution items of a .sln; none for a project.
        /// </summary>
        public static IEnumerable<string> GetSuppressFilesFromSolution(string targetPath)
        {
            // The result is empty for a blank path, a path that is not a solution, or a missing
            // file.
            if (string.IsNullOrWhiteSpace(targetPath) || !EnvironmentUtils.IsTargetPathSolution(targetPath) || !File.Exists(targetPath))
            {
                return Enumerable.Empty<string>();
            }

            return SuppressionUtils.GetSuppressFiles(new SolutionFile(targetPath).SolutionItems).ToList();
        }

        /// <summary>
        /// Retires each warning that a suppress file of its project (or of the solution) holds.
        /// </summary>
        public static void MarkSuppressedMessages(string projectPath, List<ErrorInfo> errors, string projectName, string solutionPath,
            IDictionary<string, string> properties, bool disableSynchronizeSuppressFiles)
        {
            // Nothing is marked for a null or empty error list or for a blank project path.
            if (errors == null || errors.Count == 0 || string.IsNullOrWhiteSpace(projectPath))
            {
                return;
            }

            var suppressPaths = GetProjectSuppressPaths(projectPath, projectName, solutionPath, properties);
            foreach (var error in errors)
            {
                // Paths are ordered as the project's own, then the solution's, then the
                // --suppressFile ones. The first file holding the warning retires it, and the rest
                // are not checked.
                foreach (var suppressPath in suppressPaths.Item1)
                {
                    if (_messageBase.ContainsMessage(suppressPath, error, projectName,
                        SuppressionUtils.GetMergedDisableSuppressFileSyncStatus(disableSynchronizeSuppressFiles,
                            suppressPaths.Item2, suppressPath, _messageBase, suppressPaths.Item1, error)))
                    {
                        error.IsRetired = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// --suppressAll: adds the report's warnings that are not suppressed yet to the first
        /// suppress file of each of their projects (saved by SaveAllChanges).
        /// </summary>
        public static void SuppressMessages(IEnumerable<ErrorInfo> notSuppressedErrorInfos,
            ConcurrentDictionary<string, (string projectPath, IDictionary<string, string> properties)> projectPathsMap, string solutionPath)
        {
            foreach (var error in notSuppressedErrorInfos)
            {
                foreach (var projectName in error.ProjectNames)
                {
                    // A project name missing from the map is skipped, so the warning is not
                    // written for that project.
                    if (!projectPathsMap.TryGetValue(projectName, out var project))
                    {
                        continue;
                    }

                    // The first path is always the project's own file, because
                    // GetProjectSuppressPaths puts those first.
                    var suppressPath = GetProjectSuppressPaths(project.projectPath, projectName, solutionPath, project.properties).Item1.FirstOrDefault();
                    if (suppressPath != null)
                    {
                        _messageBase.AddMessage(suppressPath, error, projectName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Loads every project's suppress files and the solution's into the inter-project cache,
        /// so a message suppressed in one project is known to the others.
        /// </summary>
        public static void RefreshInterProjectCache(IEnumerable<(string projectPath, IDictionary<string, string> properties)> projects, string solutionPath)
        {
            // Files that are also solution items are removed from the project list, so each file
            // sits in exactly one list. Distinct merges files that several projects share.
            var solutionSuppressPaths = GetSuppressFilesFromSolution(solutionPath).ToList();
            var projectSuppressPaths = projects
                .SelectMany(project => GetProjectSuppressPaths(project.projectPath, Path.GetFileNameWithoutExtension(project.projectPath),
                    solutionPath, project.properties).Item1)
                .Except(solutionSuppressPaths, EnvironmentUtils.OSDependentPathComparer)
                .Distinct(EnvironmentUtils.OSDependentPathComparer)
                .ToList();
            _messageBase.RefreshInterProjectCache(projectSuppressPaths, solutionSuppressPaths);
        }

        public static void SaveAllChanges()
        {
            SaveAllChangesAndGetSaved();
        }

        /// <summary>
        /// SaveAllChanges discards this list; only sorting logs it.
        /// </summary>
        private static List<string> SaveAllChangesAndGetSaved()
        {
            return _messageBase.SaveAllProjects().ToList();
        }

        public static void ClearProjectNamesToSuppressPaths()
        {
            // The next lookup re-reads the project files and registers the primary marks again.
            _projectNamesToSuppressPaths.Clear();
        }

        /// <summary>
        /// The suppression mode's --files entries: a source file, optionally with ":line".
        /// </summary>
        internal static class FileNameExtentionWithLineNumberMatcher
        {
            /// <summary>
            /// The file part is lazy, and the line is an optional trailing ":" followed by digits.
            /// "a.cs:12" gives "a.cs" and 12. "C:\src\a.cs" keeps its drive colon, since no digits
            /// end it. "a.cs:" stays whole.
            /// </summary>
            private static readonly Regex FileWithLineNumber = new Regex(@"^(?<file>.+?)(:(?<line>\d+))?$");

            public static string GetFilePathFromString(string entry, out int lineNumber)
            {
                lineNumber = 0;
                // Null is treated as empty, and an empty or blank entry fails the match because
                // the file part needs at least one character.
                var match = FileWithLineNumber.Match((entry ?? string.Empty).Trim());
                if (!match.Success)
                {
                    return string.Empty;
                }

                if (match.Groups["line"].Success)
                {
                    // A line number beyond the range of int makes int.Parse throw
                    // OverflowException.
                    lineNumber = int.Parse(match.Groups["line"].Value);
                }

                // A line of 0 means none was given, and Selected takes it to match any line.
                return match.Groups["file"].Value;
            }
        }

        /// <summary>
        /// --suppressAll SuppressOnly: every warning of the report goes into the suppress files of
        /// its project.
        /// </summary>
        public static AnalysisRunState SuppressMessagesFromLog(string plogPath, bool progress, bool isUnrealEngineSolution,
            IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath, string failLogsFilesDirectory, ApplicationSettings settings)
        {
            var errors = ReadReport(plogPath);
            // GetSuppressTargets drops targets without paths, so First() below always has one. In
            // an Unreal Engine solution, every warning goes to the solution's first suppress file.
            foreach (var (projectName, suppressPaths) in GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, null))
            {
                var projectErrors = ErrorsOfProject(errors, projectName, isUnrealEngineSolution).ToList();
                foreach (var error in projectErrors)
                {
                    _messageBase.AddMessage(suppressPaths.First(), error, projectName, false);
                }
                if (progress)
                {
                    // The count is per project, so a warning belonging to several projects is
                    // counted, and added, for each of them.
                    EVBENORLogger.LogInfo("{0}: {1} message(s) suppressed in {2}", projectName, projectErrors.Count, suppressPaths.First());
                }
            }

            SaveAllChanges();
            // The state reflects any suppress file error since Init, not only those from this
            // call.
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// CreateEmptySuppressFiles: a suppress file (named by the pattern, else after the project)
        /// beside each project, listed in the project file when it is not yet.
        /// </summary>
        public static AnalysisRunState AddEmptySuppressFilesItemsToProjectsFiles(string targetPath, bool progress, bool isUnrealEngineSolution,
            bool markAsPrimary, IEnumerable<EvaluationProjectBox> evaluationProjects, string suppressFilePattern,
            out Dictionary<string, (string, Encoding)> projectPathsToRawXmlWithEncoding, out IEnumerable<string> modifiedSuppressFiles)
        {
            projectPathsToRawXmlWithEncoding = new Dictionary<string, (string, Encoding)>(EnvironmentUtils.OSDependentPathComparer);
            var createdFiles = new List<string>();
            // Unreal Engine solutions get no suppress files from this mode.
            var projects = isUnrealEngineSolution ? Enumerable.Empty<EvaluationProjectBox>() : evaluationProjects;
            foreach (var project in projects)
            {
                // With a pattern, every project's file has the same name and differs only by
                // directory.
                var fileName = (string.IsNullOrWhiteSpace(suppressFilePattern) ? project.Name : suppressFilePattern) + SuppressionUtils.SuppressXMLMessagesExt;
                var suppressPath = Path.Combine(Path.GetDirectoryName(project.Path), fileName);
                if (!File.Exists(suppressPath))
                {
                    // For a path that does not exist, the table is created and marked modified, so
                    // the save below writes it as an empty file.
                    _messageBase.GetSuppressFileTable(suppressPath, project.Name, markAsPrimary);
                    _messageBase.SetModifiedSuppressFile(suppressPath);
                    createdFiles.Add(suppressPath);
                }

                if (!SuppressionUtils.GetSuppressFilesItems(project.Path, project.EvalProject).Contains(suppressPath, EnvironmentUtils.OSDependentPathComparer))
                {
                    // The item is relative to the project directory, which is where the file was
                    // created. The project file is not saved here; its raw XML and encoding go
                    // back to the caller.
                    project.EvalProject.Xml.AddItem("None", fileName);
                    projectPathsToRawXmlWithEncoding[project.Path] = (project.EvalProject.Xml.RawXml, project.EvalProject.Xml.Encoding);
                }
            }

            SaveAllChanges();
            // Only newly created suppress files are reported, not the edited project files.
            modifiedSuppressFiles = createdFiles;
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// Suppress/UnSuppress: the report's warnings, narrowed by group, code and file, added to
        /// (or removed from) the suppress files of their projects.
        /// </summary>
        public static AnalysisRunState AddToOrRemoveFromMessagesFromSuppressFiles(string plogPath, bool progress, bool isUnrealEngineSolution,
            bool markAsPrimary, IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath, ApplicationSettings settings,
            string failLogsFilesDirectory, bool suppress, IList<string> groups, IList<string> errorCodes, IList<string> files,
            string suppressFilePattern, out Dictionary<string, (string, Encoding)> projectPathsToRawXmlWithEncoding,
            out IEnumerable<string> modifiedSuppressFiles, bool useSolutionDirAsSourceTreeRoot)
        {
            // This mode never edits project files, so this stays null.
            projectPathsToRawXmlWithEncoding = null;
            var changedFiles = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);
            // Selection by group, code and file happens before the warnings are split by project.
            var errors = ReadReport(plogPath).Where(error => Selected(error, groups, errorCodes, files)).ToList();
            foreach (var (projectName, suppressPaths) in GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, suppressFilePattern))
            {
                foreach (var error in ErrorsOfProject(errors, projectName, isUnrealEngineSolution))
                {
                    // Adding goes only to the project's own file. Removing goes to every file, so
                    // the warning also leaves the solution's and the --suppressFile ones.
                    var paths = suppress ? suppressPaths.Take(1) : suppressPaths;
                    foreach (var suppressPath in paths)
                    {
                        if (suppress ? _messageBase.AddMessage(suppressPath, error, projectName, markAsPrimary)
                                     : _messageBase.RemoveMessage(suppressPath, error, projectName))
                        {
                            // A file is listed only when AddMessage or RemoveMessage reports a
                            // change to it.
                            changedFiles.Add(suppressPath);
                        }
                    }
                }
            }

            SaveAllChanges();
            modifiedSuppressFiles = changedFiles.ToList();
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// FilterFromSuppress: the report's warnings that no suppress file of their project holds.
        /// </summary>
        public static AnalysisRunState FilterMessagesFromSuppress(string plogPath, bool progress, IEnumerable<EvaluationProjectBox> evaluationProjects,
            out List<ErrorInfo> errorInfos, bool isUnrealEngineSolution, string targetPath, string failLogsFilesDirectory, ApplicationSettings settings)
        {
            var errors = ReadReport(plogPath);
            MarkReportErrors(errors, isUnrealEngineSolution, evaluationProjects, targetPath);
            errorInfos = errors.Where(error => !error.IsRetired).ToList();
            if (progress)
            {
                EVBENORLogger.LogInfo("{0} of {1} message(s) are not suppressed.", errorInfos.Count, errors.Count);
            }
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// Where the filtered report is written: beside the report, "_filtered" added to its name.
        /// </summary>
        public static string GetFilteredReportPath(string plogPath)
        {
            // For example, "out/report.plog" becomes "report_filtered.plog" in the full path of
            // "out".
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(plogPath)),
                Path.GetFileNameWithoutExtension(plogPath) + "_filtered" + Path.GetExtension(plogPath));
        }

        /// <summary>
        /// UpdateSuppressFiles: each suppress file keeps only the messages the report still holds.
        /// </summary>
        public static AnalysisRunState UpdateSuppressMessages(string plogPath, bool progress, bool isUnrealEngineSolution,
            IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath, ApplicationSettings settings, string failLogsFilesDirectory,
            out IEnumerable<string> modifiedSuppressFiles)
        {
            var errors = ReadReport(plogPath);
            var changedFiles = new List<string>();
            foreach (var (projectName, suppressPaths) in GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, null))
            {
                // The report's warnings in the suppress files' own form, keyed as their rows are.
                var actual = projectName.ManufactureProjectTable();
                foreach (var error in ErrorsOfProject(errors, projectName, isUnrealEngineSolution))
                {
                    var normalized = error.Clone();
                    // The message and file name are reduced the way suppress file rows store them.
                    // Otherwise no row would match, and every message in the file would be
                    // removed.
                    normalized.Message = normalized.Message.NormalizeMessageForSuppressFile(EVBENORMessageBase.ReplaceDigitChar);
                    normalized.FileName = Path.GetFileName(normalized.FileName.Replace("|?|", string.Empty));
                    var row = actual.NewRow();
                    normalized.FillRecord(row);
                    // The key is taken as the leading columns of the row, which assumes the key
                    // columns come first. A duplicate key is skipped because Rows.Add throws
                    // ConstraintException on it.
                    if (!actual.Rows.Contains(row.ItemArray.Take(actual.PrimaryKey.Length).ToArray()))
                    {
                        actual.Rows.Add(row);
                    }
                }

                // Missing files are skipped, so this mode never creates one.
                foreach (var suppressPath in suppressPaths.Where(File.Exists))
                {
                    var removed = _messageBase.RemoveNotExistsMessages(suppressPath, actual);
                    // A file is listed only when something was removed and the base accepts it as
                    // modified.
                    if (removed > 0 && _messageBase.SetModifiedSuppressFile(suppressPath))
                    {
                        changedFiles.Add(suppressPath);
                    }
                    if (progress)
                    {
                        EVBENORLogger.LogInfo("{0}: {1} message(s) removed", suppressPath, removed);
                    }
                }
            }

            SaveAllChanges();
            modifiedSuppressFiles = changedFiles;
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// CountSuppressedMessages: the messages the suppress files hold, and (with a report) how
        /// many of its warnings they suppress.
        /// </summary>
        public static AnalysisRunState GetCountSuppressedMessages(string plogPath, bool progress, bool isUnrealEngineSolution,
            IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath, ApplicationSettings settings, string failLogsFilesDirectory,
            out int suppressedDiagsCount, out int suppressionDiagsFromReportCount)
        {
            var targets = GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, null).ToList();
            // Distinct counts a solution file shared by many projects once. A message held by two
            // different files is counted in each.
            suppressedDiagsCount = targets.SelectMany(target => target.SuppressPaths)
                .Distinct(EnvironmentUtils.OSDependentPathComparer)
                .Where(File.Exists)
                .Sum(suppressPath => _messageBase.GetUniqueMessages(suppressPath).Count);

            suppressionDiagsFromReportCount = 0;
            if (!string.IsNullOrWhiteSpace(plogPath))
            {
                var errors = ReadReport(plogPath);
                MarkReportErrors(errors, isUnrealEngineSolution, evaluationProjects, targetPath);
                // Each retired warning counts once, however many files hold it.
                suppressionDiagsFromReportCount = errors.Count(error => error.IsRetired);
            }
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        /// <summary>
        /// SortSuppressedMessages: each suppress file written again, which saves it sorted.
        /// </summary>
        public static AnalysisRunState SortSuppressedMessages(bool isUnrealEngineSolution, bool progress,
            IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath)
        {
            foreach (var (projectName, suppressPaths) in GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, null))
            {
                foreach (var suppressPath in suppressPaths.Where(File.Exists))
                {
                    // Loading and marking an existing file makes the save rewrite it unchanged in
                    // content; the save does the ordering.
                    _messageBase.GetSuppressFileTable(suppressPath, projectName, false);
                    _messageBase.SetModifiedSuppressFile(suppressPath);
                }
            }

            var saved = SaveAllChangesAndGetSaved();
            if (progress)
            {
                LogModifiedSuppressFiles(saved);
            }
            return ErrorWasEncountered ? AnalysisRunState.SuppressionError : AnalysisRunState.Success;
        }

        public static void LogModifiedProjectFiles(IEnumerable<string> modifiedProjectsPaths)
        {
            foreach (var path in modifiedProjectsPaths)
            {
                EVBENORLogger.LogInfo("Modified project file: {0}", path);
            }
        }

        public static void LogModifiedSuppressFiles(IEnumerable<string> modifiedSuppressFiles)
        {
            foreach (var path in modifiedSuppressFiles)
            {
                EVBENORLogger.LogInfo("Modified suppress file: {0}", path);
            }
        }

        /// <summary>
        /// The report's warnings (.json or .plog).
        /// </summary>
        private static List<ErrorInfo> ReadReport(string plogPath)
        {
            // The extension is compared case-insensitively. Anything other than .json is read as
            // an XML DataSet.
            if (string.Equals(Path.GetExtension(plogPath), ".json", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(plogPath))
                {
                    return JsonEvbenorReport.Deserialize(reader).Warnings.Select(JsonEvbenorReport.Warning.WarningToErrorInfo).ToList();
                }
            }

            var dataSet = new DataSet();
            dataSet.ReadXml(plogPath);
            return dataSet.Tables[DataTableNames.MessageTableName].TransformTableToList();
        }

        /// <summary>
        /// Each project's (or, for an Unreal Engine solution, the solution's) name and suppress
        /// files; with a pattern, only the files whose name begins with it.
        /// </summary>
        private static IEnumerable<(string ProjectName, List<string> SuppressPaths)> GetSuppressTargets(bool isUnrealEngineSolution,
            IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath, string suppressFilePattern)
        {
            // An Unreal Engine solution is one target, named after the solution, with only the
            // solution's suppress files.
            var targets = isUnrealEngineSolution
                ? new[] { (Path.GetFileNameWithoutExtension(targetPath), GetSuppressFilesFromSolution(targetPath).ToList()) }
                : evaluationProjects.Select(project => (project.Name, GetProjectSuppressPaths(project.Path, project.Name, targetPath, project.Properties).Item1));
            // The pattern is a prefix of the file name, compared with OS-dependent case. Targets
            // left without paths are dropped, so callers may take First().
            return targets
                .Select(target => (target.Item1, target.Item2.Where(path => string.IsNullOrWhiteSpace(suppressFilePattern)
                    || Path.GetFileName(path).StartsWith(suppressFilePattern, EnvironmentUtils.OSDependentPathComparisonOption)).ToList()))
                .Where(target => target.Item2.Count > 0);
        }

        private static IEnumerable<ErrorInfo> ErrorsOfProject(IEnumerable<ErrorInfo> errors, string projectName, bool isUnrealEngineSolution)
        {
            // In an Unreal Engine solution, every warning belongs to the single target.
            return isUnrealEngineSolution ? errors : errors.Where(error => error.ProjectNames.Contains(projectName));
        }

        private static void MarkReportErrors(List<ErrorInfo> errors, bool isUnrealEngineSolution, IEnumerable<EvaluationProjectBox> evaluationProjects, string targetPath)
        {
            foreach (var (projectName, suppressPaths) in GetSuppressTargets(isUnrealEngineSolution, evaluationProjects, targetPath, null))
            {
                foreach (var error in ErrorsOfProject(errors, projectName, isUnrealEngineSolution))
                {
                    // The last argument is always true here, while MarkSuppressedMessages computes
                    // it for each file.
                    if (suppressPaths.Any(suppressPath => _messageBase.ContainsMessage(suppressPath, error, projectName, true)))
                    {
                        error.IsRetired = true;
                    }
                }
            }
        }

        /// <summary>
        /// The report's warnings selected by --groups (analyzer group names), --errorCodes and
        /// --files (a file, optionally at a line); no selection takes all.
        /// </summary>
        private static bool Selected(ErrorInfo error, IList<string> groups, IList<string> errorCodes, IList<string> files)
        {
            // A null or empty list applies no filter. An entry matches if any item in its list
            // matches, and all three lists must match. A group name absent from
            // GroupNamesToAnalyzerType matches nothing.
            if (groups?.Any() == true && !groups.Any(group => Core.PVSRulesConfig.GroupNamesToAnalyzerType.TryGetValue(group.Trim(), out var type) && type == error.AnalyzerType))
                return false;
            if (errorCodes?.Any() == true && !errorCodes.Any(code => string.Equals(code.Trim(), error.ErrorCode, StringComparison.OrdinalIgnoreCase)))
                return false;
            if (files?.Any() == true && !files.Any(entry =>
                {
                    var file = FileNameExtentionWithLineNumberMatcher.GetFilePathFromString(entry, out int line);
                    // Only file names are compared, so same-named files in different directories
                    // all match. "|?|" is removed from the report's name first.
                    return string.Equals(Path.GetFileName(file), Path.GetFileName(error.FileName.Replace("|?|", string.Empty)), EnvironmentUtils.OSDependentPathComparisonOption)
                        && (line == 0 || line == error.LineNumber);
                }))
                return false;
            return true;
        }

        private static Tuple<List<string>, bool> GetProjectSuppressPaths(string projectPath, string projectName, string solutionPath,
            IDictionary<string, string> properties)
        {
            // The key is the project name, else the path. The first caller's solution path and
            // properties fix the entry until it is cleared. Under contention GetOrAdd may run this
            // factory more than once and keep one result.
            return _projectNamesToSuppressPaths.GetOrAdd(projectName ?? projectPath, key =>
            {
                var solutionSuppressPaths = GetSuppressFilesFromSolution(solutionPath).ToList();
                var suppressPaths = GetSuppressFilesOfProject(projectPath, properties).ToList();
                if (suppressPaths.Count == 0)
                {
                    suppressPaths.Add(SuppressionUtils.GetAutoGeneratedSuppressFilePathForProject(projectPath, out _));
                }

                // Distinct keeps first occurrences, so the project's own files stay ahead of the
                // solution's and flag ones. SuppressMessages relies on this order.
                suppressPaths = suppressPaths.Concat(solutionSuppressPaths)
                    .Concat(SuppressFileFromFlagPath ?? Enumerable.Empty<string>())
                    .Distinct(EnvironmentUtils.OSDependentPathComparer)
                    .ToList();
                SuppressionUtils.UpdatePrimaryMarkSuppressFilesCache(_messageBase, solutionSuppressPaths, out bool hasAnyPrimaryProjectSuppressFile,
                    suppressPaths.ToArray());
                return Tuple.Create(suppressPaths, hasAnyPrimaryProjectSuppressFile);
            });
        }

        /// <summary>
        /// The suppress files the project file lists, from its evaluation in the run's project
        /// collection; none when it cannot be evaluated.
        /// </summary>
        private static IEnumerable<string> GetSuppressFilesOfProject(string projectPath, IDictionary<string, string> properties)
        {
            if (!File.Exists(projectPath))
            {
                return Enumerable.Empty<string>();
            }

            try
            {
                // Without a run collection, the global one is used.
                var collection = ProjectCollection ?? ProjectCollection.GlobalProjectCollection;
                // An already loaded evaluation is reused, and the given properties are then not
                // applied.
                var project = collection.GetLoadedProjects(projectPath).FirstOrDefault()
                    ?? collection.LoadProject(projectPath, properties ?? new Dictionary<string, string>(), null);
                return SuppressionUtils.GetSuppressFilesItems(projectPath, project).ToList();
            }
            catch (Exception ex) when (ex is Microsoft.Build.Exceptions.InvalidProjectFileException || ex is InvalidOperationException || ex is IOException)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
