/*
 * Contract for opening projects into boxes of type P. It can open them from a solution under a
 * chosen solution configuration, from a map of project paths to files without a solution, or as
 * one project at a time. Each of these calls returns an AnalysisRunState, and the opened boxes are
 * read through ProjectsBoxes. P is covariant, so a parser of a derived box type can stand in for a
 * parser of IProjectBox.
 */
using Microsoft.Build.Construction;
using BelraVex.ObmeRix.Analyzer;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraVex.ObmeRix
{
    internal interface IProjectParser<out P>
        where P : IProjectBox
    {
        IReadOnlyCollection<P> ProjectsBoxes
        {
            get;
        }

        AnalysisRunState OpenProjectsFromSolution(
            SolutionConfigurationInSolution solutionConfigurationInSolution,
            Dictionary<string, System.Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze,
            string solutionPath,
            TaskFactory taskFactory
        );
        AnalysisRunState OpenProjectsWithoutSolution(
            IDictionary<string, IEnumerable<string>> projectsToFilesMap,
            TaskFactory taskFactory
        );
        AnalysisRunState OpenProject(
            string filePath,
            IDictionary<string, System.Collections.Generic.IEnumerable<string>> projectsToFilesMap
        );
    }
}
