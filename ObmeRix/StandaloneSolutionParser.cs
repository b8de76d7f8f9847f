/*
 * Two console entry points that read a solution through SolutionFile.GetSolution and print what
 * they find to standard output. ParseSolution checks the extension, resolves the solution
 * configuration and writes one pipe-separated line per C# or C++ project included in the build.
 * ParseProjects optionally reads a solution only for its solution items, then writes the given
 * projects and those items as a single XML document. Both report bad input as an AnalysisRunState
 * value rather than throwing, but only for an InvalidProjectFileException from the solution
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Exceptions;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;
using System.IO;
using System.Xml.Serialization;
using SolutionFile = BelraVex.ObmeRix.Analyzer.SolutionFile;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Uses for parsing and printing solution and projcts infomration to the standard output.
    /// </summary>
    public static class StandaloneSolutionParser
    {
        /// <summary>
        /// Parses the target project(s)/solution to print the project and solution item(s) configuration mapping.
        /// </summary>
        /// <param name="solutionPath">Solution path to get list of projects in</param>
        /// <param name="platform">Platform name to check build configuration</param>
        /// <param name="configuration">Configuration name to build</param>
        public static AnalysisRunState ParseSolution(string solutionPath, string platform, string configuration)
        {
            SolutionConfigurationInSolution solutionConfiguration;
            var executeResultCode = AnalysisRunState.Success;

            var fileExtension = Path.GetExtension(solutionPath);
            // The comparison is ordinal and case-sensitive, so a path ending in ".SLN" returns
            // IncorrectExtension before any file is read.
            if(fileExtension == null || !fileExtension.Equals(".sln"))
            {
                return AnalysisRunState.IncorrectExtension;
            }

            // On Windows only, both names are lowered before the lookup, so the configuration
            // passed to GetSolution and the names printed below are lowercase there.
            if (EnvironmentUtils.IsWindows)
            {
                platform = platform?.ToLower();
                configuration = configuration?.ToLower();
            }
            
            SolutionFile solution = null;
            try
            {
                // GetSolution also yields the matching solution configuration through its out
                // parameter; a null result for it is handled below as an invalid solution.
                solution = SolutionFile.GetSolution(solutionPath, configuration, platform, out solutionConfiguration);
            }
            catch (InvalidProjectFileException e)
            {
                EVBENORLogger.LogError(AnalyzerResources.ErrorMessageErrorOpeningSolution, solutionPath, e.Message);
                return AnalysisRunState.InvalidSolutionOrProject;
            }

            if(solutionConfiguration == null)
            {
                return AnalysisRunState.InvalidSolutionOrProject;
            }

            // Only projects whose path ends in .csproj or .vcxproj, in any letter case, are
            // printed; other project kinds and folders are skipped.
            foreach (var project in solution.ProjectsInOrder.Where(project =>
            {
                var fileExtension = Path.GetExtension(project.AbsolutePath);
                return fileExtension != null && (fileExtension.Equals(".csproj", StringComparison.OrdinalIgnoreCase) || fileExtension.Equals(".vcxproj", StringComparison.OrdinalIgnoreCase));
            }))
            {
                // FirstOrDefault on the pairs returns a default pair when no key matches, and its
                // null Value makes the check below skip the project.
                var projectConfiguration =
                    project.ProjectConfigurations.FirstOrDefault(t => t.Key == solutionConfiguration.FullName).Value;
                if (projectConfiguration == null || !projectConfiguration.IncludeInBuild)
                {
                    continue;
                }
                var projectPlatformName = projectConfiguration.PlatformName;
                var projectConfigurationName = projectConfiguration.ConfigurationName;
                if (EnvironmentUtils.IsWindows)
                {
                    projectPlatformName = projectPlatformName.ToLower();
                    projectConfigurationName = projectConfigurationName.ToLower();
                }
                // Each line reads path|platform|configuration|guid, for example
                // "/w/App/App.csproj|anycpu|debug|{guid}" on Windows after lowering.
                Console.WriteLine(project.AbsolutePath + "|" + projectPlatformName + "|" + projectConfigurationName + "|" + project.ProjectGuid);
            }

            return executeResultCode;
        }

        public static AnalysisRunState ParseProjects(IEnumerable<EvaluationProjectBox> projects, string solutionPath, string targetConfiguration, string targetPlatform)
        {
            List<string> solutionItems = new List<string>();
            // With a blank solution path no solution is read and SolutionItems stays an empty
            // list, so projects alone can still be serialized.
            if (!string.IsNullOrWhiteSpace(solutionPath))
            {
                try
                {
                    // Only InvalidProjectFileException is turned into InvalidSolutionOrProject;
                    // any other exception from GetSolution leaves this method.
                    var solution = SolutionFile.GetSolution(solutionPath, targetConfiguration, targetPlatform, out SolutionConfigurationInSolution solutionConfiguration);
                    if (solutionConfiguration == null)
                    {
                        return AnalysisRunState.InvalidSolutionOrProject;
                    }
                    solutionItems = solution.SolutionItems;
                }
                catch (InvalidProjectFileException e)
                {
                    EVBENORLogger.LogError(AnalyzerResources.ErrorMessageErrorOpeningSolution, solutionPath, e.Message);
                    return AnalysisRunState.InvalidSolutionOrProject;
                }
            }
            // The projects sequence is enumerated once, here, wrapping each EvalProject in a
            // ProjectEvaluationResult.
            var solutionEvaluationResult = new SolutionEvaluationResult
            {
                ProjectResults = projects.Select(p => new ProjectEvaluationResult(p.EvalProject)).ToList(),
                SolutionItems = solutionItems
            };
            // The whole result goes to Console.Out as one XML document, so nothing else may be
            // written to standard output in this call.
            XmlSerializer serializer = new XmlSerializer(typeof(SolutionEvaluationResult));
            serializer.Serialize(Console.Out, solutionEvaluationResult);
            return AnalysisRunState.Success;
        }
    }
}
