/*
 * Chooses one target framework for each project that lists several, so later lookups by project
 * path return a single framework. Each ResolveTargetFrameworks overload first looks for an
 * explicit TargetFramework in the global properties or the environment. If one is found, no
 * projects are loaded and GetTargetFramework returns null. Otherwise the overload's initializer
 * loads projects through MSBuild into a temporary ProjectCollection and records their
 * TargetFrameworks lists. Each project then gets its only listed framework, or the listed one
 * shared by the most projects. GetTargetFramework reads that map, so a ResolveTargetFrameworks
 * call must come first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Newtonsoft.Json.Linq;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    sealed internal class TargetFrameworkResolver
    {
        /// <summary>
        /// Maps project paths, compared case-insensitively, to their chosen framework; it is
        /// replaced by each resolve that loads projects and is not cancelled.
        /// </summary>
        private Dictionary<string, string> _projPathToTargetFrameworkMap;

        /// <summary>
        /// Set by every resolve call; when it is not blank, it overrides the per-project lookup.
        /// </summary>
        private string _explicitTargetFramework;

        public string GetTargetFramework(string projectPath, IDictionary<string, string> globalProps)
        {
            string projectTargetFramework = null;

            // Yields null when an explicit framework is set or the path was not recorded.
            if (string.IsNullOrWhiteSpace(_explicitTargetFramework) && _projPathToTargetFrameworkMap.Count > 0)
                _projPathToTargetFrameworkMap.TryGetValue(projectPath, out projectTargetFramework);

            return projectTargetFramework;
        }

        public void ResolveTargetFrameworks(string projectPath, IDictionary<string, string> globalProps)
        {
            // Loads only the one given project.
            void projectTFsCacheInitilizer(ProjectCollection prColl, ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap)
            {
                UpdateProjectsCache(projPathToTFSMap, projectPath, globalProps, prColl);
            }

            ResolveTargetFrameworksInternal(globalProps, projectTFsCacheInitilizer);
        }

        public void ResolveTargetFrameworks(
            CancellationToken cancellationToken,
            IEnumerable<string> projectPaths,
            IDictionary<string, string> globalProps)
        {
            // Loads the paths one after another and stops once cancellation is requested.
            void projectTFsCacheInitilizer(ProjectCollection prColl, ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap)
            {
                foreach (var projPath in projectPaths)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    UpdateProjectsCache(projPathToTFSMap, projPath, globalProps, prColl);
                }
            }

            ResolveTargetFrameworksInternal(globalProps, projectTFsCacheInitilizer, cancellationToken);
        }

        public void ResolveTargetFrameworks(
            CancellationToken cancellationToken,
            TaskFactory taskFactory,
            SolutionConfigurationInSolution slnConfiguration,
            string slnPath,
            List<string> msBuildProperties,
            List<ProjectInSolution> projectsInSolution)
        {
            void projectTFsCacheInitilizer(ProjectCollection prColl, ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap)
            {
                // One task per solution project, all started before waiting; creation itself is
                // serialized by the lock in UpdateProjectsCache.
                var tasks = new Task[projectsInSolution.Count];
                var i = 0;

                foreach (var project in projectsInSolution)
                {
                    void Action()
                    {
                        // A task that starts after cancellation records nothing.
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        UpdateProjectsCache(projPathToTFSMap, project, slnConfiguration, slnPath, msBuildProperties, prColl);
                    }

                    tasks[i++] = taskFactory.StartNew(Action);
                }

                // Must finish before ResolveTargetFrameworksInternal disposes the
                // ProjectCollection that the tasks share.
                Task.WaitAll(tasks);
            }

            // Blank configuration, platform and paths, because these properties serve only the
            // explicit-framework check; each project builds its own properties.
            var globalPropsdictionary = Utils.GetGlobalProperties(string.Empty, string.Empty, string.Empty, string.Empty, msBuildProperties: msBuildProperties);
            ResolveTargetFrameworksInternal(globalPropsdictionary, projectTFsCacheInitilizer, cancellationToken);
        }

        private void ResolveTargetFrameworksInternal(
            IDictionary<string, string> globalProps,
            Action<ProjectCollection, ConcurrentDictionary<string, HashSet<string>>> projectsCacheInitializer,
            CancellationToken? cancellationToken = null)
        {
            _explicitTargetFramework = GetTargetFrameworkFromEnvironment(globalProps);

            if (!string.IsNullOrWhiteSpace(_explicitTargetFramework))
                return;

            // Concurrent because the solution overload fills it from several tasks at once.
            var projPathToTFSMap = new ConcurrentDictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            using (var projectCollection = new ProjectCollection())
            {
                projectsCacheInitializer(projectCollection, projPathToTFSMap);
            }

            // A cancelled run discards what it loaded and keeps the map from any earlier call.
            if (cancellationToken?.IsCancellationRequested == true)
                return;

            _projPathToTargetFrameworkMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            InitializeTargetFrameworksCache(projPathToTFSMap);
        }

        private void InitializeTargetFrameworksCache(ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap)
        {
            // Counts each framework across all loaded projects, most frequent first.
            var orderedByFrequncyTFs = GetOrderedByFrequencyTargetFrameworks(projPathToTFSMap.Values);

            foreach (var projPathTFs in projPathToTFSMap)
            {
                var projPath = projPathTFs.Key;

                if (_projPathToTargetFrameworkMap.ContainsKey(projPath))
                    continue;

                var projTFS = projPathTFs.Value;
                string tfToAssign;

                // A single entry, for example from "net6.0;", is used as it is.
                if (projTFS.Count == 1)
                {
                    tfToAssign = projTFS.First();
                }
                else
                {
                    // Example: A {net48, net6.0}, B {net6.0} and C {net6.0, netstandard2.0} give
                    // net6.0 a count of 3 and the others 1, so A and C both get net6.0.
                    var tfIntersection = orderedByFrequncyTFs.First(tf => projTFS.Contains(tf));
                    tfToAssign = tfIntersection;
                }

                _projPathToTargetFrameworkMap.Add(projPath, tfToAssign);
            }
        }

        private void UpdateProjectsCache(
            ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap,
            ProjectInSolution projectInSolution,
            SolutionConfigurationInSolution slnConfiguration,
            string slnPath,
            List<string> msBuildProperties,
            ProjectCollection projectCollection)
        {
            // The normalized path serves only the existence and extension check; the cache key
            // below is the raw AbsolutePath.
            var projPath = PathUtils.NormalizePath(projectInSolution.AbsolutePath);

            if (!File.Exists(projPath) || !string.Equals(Path.GetExtension(projPath), ".csproj", StringComparison.OrdinalIgnoreCase))
                return;

            // Matches by the solution configuration's full name, such as "Debug|Any CPU"; if
            // nothing matches, or the match is excluded from the build, the project is skipped.
            var projectConfiguration = projectInSolution.ProjectConfigurations.FirstOrDefault(t => t.Key == slnConfiguration.FullName).Value;

            if (projectConfiguration?.IncludeInBuild != true)
                return;

            var configuration = projectConfiguration.ConfigurationName;
            var platform = projectConfiguration.PlatformName;
            var solutionDir = Path.GetDirectoryName(slnPath);
            // Appends a trailing separator, so /work/App.sln gives /work/.
            var solutionPath = solutionDir + Path.DirectorySeparatorChar;

            var globalPropsdictionary = Utils.GetGlobalProperties(configuration, platform, solutionPath, string.Empty, msBuildProperties: msBuildProperties);

            UpdateProjectsCache(projPathToTFSMap, projectInSolution.AbsolutePath, globalPropsdictionary, projectCollection);
        }

        private void UpdateProjectsCache(
            ConcurrentDictionary<string, HashSet<string>> projPathToTFSMap,
            string projectPath,
            IDictionary<string, string> globalProps,
            ProjectCollection projectCollection)
        {
            Project project = null;

            // Only creation in the shared collection is serialized; reading properties and TryAdd
            // run outside the lock.
            lock (_projectCollectionLocker)
            {
                try
                {
                    project = MSBuildUtils.CreateProject(projectPath, globalProps, projectCollection);
                }
                catch (Microsoft.Build.Exceptions.InvalidProjectFileException)
                {
                    //noop
                }
                catch (Exception ex)
                {
                    // Invalid project files are skipped silently and other failures are logged; in
                    // both cases project stays null and nothing is recorded.
                    EVBENORLogger.LogError(ex, string.Empty);
                }
            }

            if (project != null)
            {
                var toFs = GetTargetFrameworks(project);

                // Projects whose TargetFrameworks property yields no entries are left out of the
                // map.
                if (toFs != null)
                {
                    // If the same path is loaded twice, the first entry is kept.
                    projPathToTFSMap.TryAdd(projectPath, toFs);
                }
            }
        }

        /// <summary>
        /// Of the frameworks a project was loaded for, the one to analyze: the preferred one when
        /// the project has it, else the one the environment names (TargetFramework), else the
        /// first.
        /// </summary>
        public static TargetFrameworkInfo ResolveTargetFramework(IEnumerable<TargetFrameworkInfo> targetFrameworks, TargetFrameworkInfo preferredTF = null)
        {
            if (preferredTF != null && targetFrameworks.Contains(preferredTF))
                return preferredTF;

            // Read straight from the environment, not from global properties as in the instance
            // methods.
            var environmentTF = Environment.GetEnvironmentVariable("TargetFramework");
            if (!string.IsNullOrWhiteSpace(environmentTF))
            {
                var tf = new TargetFrameworkInfo(environmentTF);
                if (targetFrameworks.Contains(tf))
                    return tf;
            }

            // targetFrameworks must not be empty, because First throws InvalidOperationException
            // otherwise.
            return targetFrameworks.First();
        }

        private static readonly char[] _tfsSeparator = { ';' };
        private readonly object _projectCollectionLocker = new object();

        private static ImmutableArray<string> GetOrderedByFrequencyTargetFrameworks(IEnumerable<ISet<string>> tfsList)
        {
            // Case-insensitive, so net6.0 and NET6.0 count as one framework.
            var frequency = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (var tfs in tfsList)
            {
                foreach (var tf in tfs)
                {
                    if (frequency.ContainsKey(tf))
                        ++frequency[tf];
                    else
                        frequency.Add(tf, 1);
                }
            }

            // OrderByDescending is stable, so equal counts keep the dictionary's enumeration
            // order.
            var orderedByFrequncyTFs = frequency
                .OrderByDescending(p => p.Value)
                .Select(p => p.Key)
                .ToArray();

            return ImmutableArray.Create(orderedByFrequncyTFs);
        }

        private static HashSet<string> GetTargetFrameworks(Project project)
        {
            HashSet<string> projTFs = null;

            // Only the plural property is read; "net6.0;net48;" splits into two entries, and an
            // empty value yields null.
            var targetFrameworks = project.GetPropertyValue("TargetFrameworks");
            var tfs = targetFrameworks.Split(_tfsSeparator, StringSplitOptions.RemoveEmptyEntries);

            if (tfs.Length > 0)
            {
                projTFs = new HashSet<string>(tfs);
            }

            return projTFs;
        }

        private static string GetTargetFrameworkFromEnvironment(IDictionary<string, string> globalProps)
        {
            // A TargetFramework key in the global properties wins even when it is blank; the
            // environment is then not consulted and no framework counts as explicit.
            if (!globalProps.TryGetValue("TargetFramework", out var targetFramework))
                targetFramework = Environment.GetEnvironmentVariable("TargetFramework");

            return targetFramework;
        }
    }
}
