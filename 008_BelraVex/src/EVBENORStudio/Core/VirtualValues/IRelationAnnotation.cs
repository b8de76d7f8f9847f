using BelraVex.EVBENORStudio.Analyzer.Core;

namespace BelraVex.EVBENORStudio.Core.VirtualValues
{
	/// <summary>
	/// Annotation linking a value to another variable it depends on.
	/// </summary>
	public interface IRelationAnnotation
	{
		public IVirtualVariable DependentVariable { get; }
		bool IsRelevantVariableForRelation(
			SemanticModelAdapter model,
			IVirtualVariable variable);
	}
}
