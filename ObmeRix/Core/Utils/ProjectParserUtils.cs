/*
 * Narrows a list of project paths using an include list and an exclude list, and edits the given
 * list in place before returning it. Exclude entries that are masks are first expanded into the
 * matching paths. Both lists are then matched against the paths by name suffix or full-path
 * comparison. Entries that match nothing are logged, and the unwanted paths are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using EVBENORLogger = BelraVex.ObmeRix.Analyzer.EVBENORLogger;

using SpecificPathUtils = BelraVex.ObmeRix.CommonTypes.SpecificCompilation.PathUtilsSpecific;
using EnvironmentUtils = BelraVex.ObmeRix.CommonTypes.EnvironmentUtils;

namespace BelraVex.ObmeRix.Core.Utils;

public static class ProjectParserUtils
{
    public static List<string> ApplyProjectsFilters(List<string> paths, IEnumerable<string> projectsSelectedToAnalysis, IEnumerable<string> projectsExcludedFromAnalysis)
    {
        var projectsExcludedInFilesSystemFormat = new List<string>();

        foreach (string projectPath in projectsExcludedFromAnalysis)
        {
            if (PathUtils.IsMask(projectPath))
            {
                foreach (string path in paths)
                {
                    if (SpecificPathUtils.FitsMask(path, PathUtils.NormalizePathMask(projectPath)))
                        projectsExcludedInFilesSystemFormat.Add(path);
                }

                continue;
            }

            projectsExcludedInFilesSystemFormat.Add(projectPath);
        }

        // The parameter is rebound to the expanded list, so masks are no longer seen from here on.
        projectsExcludedFromAnalysis = projectsExcludedInFilesSystemFormat;

        projectsSelectedToAnalysis = ApplyProjectFilter(paths, projectsSelectedToAnalysis, out IEnumerable<string> projectsSelectedToAnalysisNotFoundInSolution);
        projectsExcludedFromAnalysis = ApplyProjectFilter(paths, projectsExcludedFromAnalysis, out IEnumerable<string> projectsExcludedFromAnalysisNotFoundInSolution);

        IEnumerable<string> projectsNotFoundInSolution = projectsSelectedToAnalysisNotFoundInSolution
            .Concat(projectsExcludedFromAnalysisNotFoundInSolution);

        if (projectsNotFoundInSolution.Any())
        {
            EVBENORLogger.LogInfo(string.Format(
                AnalyzerResources.WarningMessageProjectsToFilterAreMissed,
                Environment.NewLine,
                string.Join(Environment.NewLine, projectsNotFoundInSolution)
            ));
        }

        // If any selection entry matched, every unselected path is removed along with the excluded
        // ones. For paths A, B, C with A selected and none excluded, B and C are removed. If no
        // selection entry matched anything, only exclusions apply.
        var projectsToRemove = projectsSelectedToAnalysis.Any()
            ? paths.Except(projectsSelectedToAnalysis)
                .Concat(projectsExcludedFromAnalysis)
            : projectsExcludedFromAnalysis;

        // The OS-dependent comparer collapses duplicates and drives the Contains checks used by
        // RemoveAll.
        projectsToRemove = projectsToRemove.ToHashSet(EnvironmentUtils.OSDependentPathComparer);

        // The caller's list is mutated, not copied.
        paths.RemoveAll(projectsToRemove.Contains);

        return paths;
    }

    internal static bool CompareProjectNameAndPath(string pathFromSolution, string checkedPath)
    {
        // A bare name matches as a suffix of the full path or of the file name without extension,
        // so "Core" matches "/src/MyCore.csproj". Anything else is compared as a whole path.
        if (PathUtils.IsFileNameValid(checkedPath))
        {
            return pathFromSolution.EndsWith(checkedPath, EnvironmentUtils.OSDependentPathComparisonOption)
                || Path.GetFileNameWithoutExtension(pathFromSolution).EndsWith(checkedPath, EnvironmentUtils.OSDependentPathComparisonOption);
        }
        else
        {
            return PathUtils.ComparePaths(pathFromSolution, checkedPath);
        }
    }

    internal static IEnumerable<string> ApplyProjectFilter(
        IEnumerable<string> projectsFromSolution,
        IEnumerable<string> projectsToPass,
        out IEnumerable<string> projectsMissedInSolution)
    {
        projectsMissedInSolution = [];

        // These queries are deferred, so they run again each time the results are enumerated,
        // including the Any and Except calls made by the caller.
        projectsToPass = projectsToPass
            .Select(filter => filter.Trim())
            .Where(filter => !string.IsNullOrWhiteSpace(filter));

        projectsMissedInSolution = projectsToPass
            .Where(ptp => !projectsFromSolution.Any(pfs => CompareProjectNameAndPath(pfs, ptp)));
        projectsToPass = projectsToPass.Except(projectsMissedInSolution);

        return projectsFromSolution.Where(pfs => projectsToPass.Any(ptp => CompareProjectNameAndPath(pfs, ptp)));
    }
}
