/*
 * Defines contracts between analysis code and loaded projects. A task names one source file, its
 * filters and its owning project box. A project box exposes its properties, the evaluated MSBuild
 * Project and its tasks, which can be removed one at a time. A parser fills a list of project
 * boxes from a solution configuration, a project-to-files map or a single path, and reports an
 * AnalysisRunState.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    public interface IAnalysisTask
    {
        string SourceFilePath { get; }
        IDictionary<string, ISet<string>> Filters { get; }
        IProjectBox Project { get; }
    }

    public interface IProjectBox
    {
        IDictionary<string, string> Properties { get; }
        int TasksForAnalysisCount { get; }
        string Name { get; }
        string Path { get; }
        Project EvalProject { get; }
        IEnumerable<IAnalysisTask> Tasks { get; }
        void RemoveTask(IAnalysisTask task);
    }

    internal interface IProjectParser
    {
        List<IProjectBox> Projects { get; }
        AnalysisRunState OpenProjectsFromSolution(SolutionConfigurationInSolution solutionConfigurationInSolution,
            Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze,
            string solutionPath, System.Threading.Tasks.TaskFactory taskFactory);

        AnalysisRunState OpenProjectsWithoutSolution(IDictionary<string, IEnumerable<string>> projectsToFilesMap,
            System.Threading.Tasks.TaskFactory taskFactory);

        AnalysisRunState OpenProject(string filePath, IDictionary<string, IEnumerable<string>> projectsToFilesMap);
    }
}
