/*
 * Groups a solution's per-project evaluation results with its solution items and project paths;
 * every list starts empty rather than null.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class SolutionEvaluationResult
    {
        public List<ProjectEvaluationResult> ProjectResults { get; set; } = new List<ProjectEvaluationResult>();
        public List<string> SolutionItems { get; set; } = new List<string>();
        public List<string> PathsToProjectsOfSolution { get; set; } = new List<string>();
    }
}
