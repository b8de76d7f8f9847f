using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
        public static List<string> SuppressFileFromFlagPath { get; set; } = new List<string>();

        /// <summary>
        /// A suppress file could not be read or written during the run.
        /// </summary>
        public static bool ErrorWasEncountered { get; private set; }

        public static void Init(int threadsCount)
        {
            _messageBase.Dispose();
            _messageBase = new SynchronousEVBENORMessageBase(threadsCount);
            _messageBase.SuppressMessageError += (sender, e) =>
            {
                ErrorWasEncountered = true;
                EVBENORLogger.LogError($"{e.SuppressFile}: {e.SuppressMessageError.Message}");
            };
            ErrorWasEncountered = false;
            _projectNamesToSuppressPaths.Clear();
        }

        /// <summary>
        /// The suppress files among the solution items of a .sln; none for a project.
        /// </summary>
        public static IEnumerable<string> GetSuppressFilesFromSolution(string targetPath)
        {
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
            if (errors == null || errors.Count == 0 || string.IsNullOrWhiteSpace(projectPath))
            {
                return;
            }

            var suppressPaths = GetProjectSuppressPaths(projectPath, projectName, solutionPath, properties);
            foreach (var error in errors)
            {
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
                    if (!projectPathsMap.TryGetValue(projectName, out var project))
                    {
                        continue;
                    }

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
            _messageBase.SaveAllProjects();
        }

        public static void ClearProjectNamesToSuppressPaths()
        {
            _projectNamesToSuppressPaths.Clear();
        }

        private static Tuple<List<string>, bool> GetProjectSuppressPaths(string projectPath, string projectName, string solutionPath,
            IDictionary<string, string> properties)
        {
            return _projectNamesToSuppressPaths.GetOrAdd(projectName ?? projectPath, key =>
            {
                var solutionSuppressPaths = GetSuppressFilesFromSolution(solutionPath).ToList();
                var suppressPaths = GetSuppressFilesOfProject(projectPath, properties).ToList();
                if (suppressPaths.Count == 0)
                {
                    suppressPaths.Add(SuppressionUtils.GetAutoGeneratedSuppressFilePathForProject(projectPath, out _));
                }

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
                var collection = ProjectCollection ?? ProjectCollection.GlobalProjectCollection;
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
