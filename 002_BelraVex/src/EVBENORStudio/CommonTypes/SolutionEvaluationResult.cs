/*
 * Deserialized helper output: the evaluated projects plus the solution item paths, both lists
 * starting empty rather than null.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class SolutionEvaluationResult
    {
        public List<ProjectEvaluationResult> ProjectResults { get; set; } = new List<ProjectEvaluationResult>();
        public List<string> SolutionItems { get; set; } = new List<string>();
    }
}
