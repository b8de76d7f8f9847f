/*
 * Annotation linking a value to a dependent variable, with a semantic-model-based test of variable
 * relevance.
 */
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public interface IRelationAnnotation
	{
		public IVirtualVariable DependentVariable { get; }
		bool IsRelevantVariableForRelation(
			SemanticModelAdapter model,
			IVirtualVariable variable);
	}
}
