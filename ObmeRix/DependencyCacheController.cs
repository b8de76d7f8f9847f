/*
 * Builds, loads and records one dependency cache per project box, driven by the analyzer options.
 * The tracking mode and hash flag decide whether a cache exists at all. A missing cache file is
 * created, the cache's source root is checked, and the result is stored in a map keyed by project
 * box. The most recently built cache is also kept in a field that each call overwrites.
 */
using BelraVex.ObmeRix.Analyzer;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public class DependencyCacheController
    {
        /// <summary>
        /// True only for the mode that tracks files with warnings as well as modified files; it is
        /// passed to each cache and picks the log message in NotifiyFound.
        /// </summary>
        private bool _isModifiedAndWarningsContainingFiles => _analyzerOptions.AnalyzeModifiedFilesMode == DependencyCacheTrackingMode.AnalyzeModifiedAndWarningsContinsFiles;

        /// <summary>
        /// Returns null when hashes are not appended and the cache mode is NotUseCache. Otherwise it
        /// loads the cache or creates and saves a new one, then records it for the project box,
        /// replacing any earlier entry.
        /// </summary>
        public DependencyCache AddDependencyCache(DependencyCacheMode dependencyCacheMode, IProjectBoxWithTasks projectBox, bool isUpdateDepCache)
        {
            // Hashes are needed whenever modified files are tracked in any way, or when the
            // options ask for them explicitly.
            var areHashesAppended = _analyzerOptions.AnalyzeModifiedFilesMode != DependencyCacheTrackingMode.DoNotAnalyzeModified || _analyzerOptions.AppendHashToCache;

            // Example: DoNotAnalyzeModified, AppendHashToCache false and NotUseCache skip the
            // block and give null; changing any one of the three builds a cache.
            if (areHashesAppended || dependencyCacheMode != DependencyCacheMode.NotUseCache)
            {
                currentProjectDependencyCache = new DependencyCache(projectBox.Path,
                                                       projectBox.Tasks.Select(x => x.SourceFilePath).ToList(),
                                                       _analyzerOptions.GetDependencyCachesRoot(projectBox),
                                                       _analyzerOptions.GetDependencyCachesSourcesRoot(projectBox),
                                                       areHashesAppended,
                                                       _isModifiedAndWarningsContainingFiles,
                                                       isUpdateDepCache);

                var dependencyCacheFound = currentProjectDependencyCache.TryLoad();
                if (!dependencyCacheFound)
                {
                    EVBENORLogger.LogInfo(AnalyzerResources.WarningMessageSourceFilesCacheGenerationRequiered, projectBox.Name);
                    // Saving right away means the cache file exists before the validation that
                    // follows.
                    currentProjectDependencyCache.Save();
                }

                // A failed check only logs an error; the cache is still registered and returned.
                switch (currentProjectDependencyCache.ValidateFilePath())
                {
                    case DependencyCache.ValidationResult.DepCacheSourceRootNotSpecified:
                        EVBENORLogger.LogUniqueError(string.Format(AnalyzerResources.ErrorDepCacheSourceRootNotSpecified, "dependencyCacheSourcesRoot", 'R'));
                        break;

                    case DependencyCache.ValidationResult.DepCacheSourceRootNotCorrect:
                        EVBENORLogger.LogUniqueError(string.Format(AnalyzerResources.ErrorDepCacheSourceRootNotCorrect, "dependencyCacheSourcesRoot", 'R'));
                        break;
                }

                projectsDependencyCaches[projectBox] = currentProjectDependencyCache;

                return currentProjectDependencyCache;
            }

            return null;
        }
        /// <summary>
        /// Logs the language with the message for the active tracking mode, using the warnings
        /// variant when both kinds of files are tracked.
        /// </summary>
        public void NotifiyFound(string language)
        {
            EVBENORLogger.LogInfo(_isModifiedAndWarningsContainingFiles ?
                AnalyzerResources.ModifiedAndWarningsContainingFilesNotFound : AnalyzerResources.ModifiedFilesNotFound,
                language);
        }

        private DependencyCache currentProjectDependencyCache;
        /// <summary>
        /// Filled only by AddDependencyCache; lookups depend on how project boxes compare for
        /// equality.
        /// </summary>
        public Dictionary<IProjectBoxWithTasks, DependencyCache> projectsDependencyCaches;
        private readonly Analyzer.Core.AnalyzerOptions _analyzerOptions;

        public DependencyCacheController(Analyzer.Core.AnalyzerOptions analyzerOptions)
        {
            _analyzerOptions = analyzerOptions;
            projectsDependencyCaches = new Dictionary<IProjectBoxWithTasks, DependencyCache>();
        }
    }
}
