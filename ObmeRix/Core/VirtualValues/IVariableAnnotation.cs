using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Represent an abstract source of a value that need to be
    /// tracked by the analyzer.
    /// </summary>
    public interface IVariableAnnotation
    {
        /// <summary>
        /// The node of reference to the original object.
        /// </summary>
        SyntaxNode OriginatingNode { get; }

        /// <summary>
        /// Additional string representation of this annotation.
        /// </summary>
        string TypeString { get; }

        /// <summary>
        /// Creates a copy of the current VariableAnnotation instance.
        /// </summary>
        /// <returns>VariableAnnotation</returns>
        IVariableAnnotation Copy();
    }
}
