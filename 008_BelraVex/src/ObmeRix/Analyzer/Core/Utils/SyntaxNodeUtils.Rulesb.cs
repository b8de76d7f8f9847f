using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Whether each call of the method gives a new value (its annotation says so): null when
        /// the call resolves to no method or the method has no annotation, so nothing is known.
        /// </summary>
        public static bool? IsReturnsNewValueMethod(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol))
                return null;

            var annotation = model.GetMethodAnnotation(invocation);
            if (annotation == null)
                return null;

            return annotation.IsReturnsNewValue && !annotation.IsReturnsInternal;
        }
    }
}
