/*
 * Holds per-project evaluation results and solution item strings; both lists start empty rather
 * than null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class SolutionEvaluationResult
    {
        public List<ProjectEvaluationResult> ProjectResults { get; set; } = new List<ProjectEvaluationResult>();
        public List<string> SolutionItems { get; set; } = new List<string>();
    }
}
