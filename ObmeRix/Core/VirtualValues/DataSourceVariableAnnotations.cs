using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Marks the value a call annotated as a source of external (tainted) data returns: the value
    /// carries a taint annotation that starts at the call, which the taint rules follow.
    /// </summary>
    public class TaintedDataSourceVariableAnnotation
    {
        public IVariableAnnotation AppendOrigin(SyntaxNode originatingNode, OriginType originType) =>
            new TaintAnnotation(originatingNode);
    }

    /// <summary>
    /// Marks the value a call annotated as returning sensitive data returns: the value carries an
    /// origin annotation of that kind that starts at the call.
    /// </summary>
    public class SensitiveDataVariableAnnotation
    {
        public IVariableAnnotation AppendOrigin(SyntaxNode originatingNode, OriginType originType) =>
            new VariableAnnotation<OriginType>(originType, originatingNode, originatingNode);
    }
}
