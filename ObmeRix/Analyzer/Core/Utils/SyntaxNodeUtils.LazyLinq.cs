using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// The call builds a deferred query (Where, Select): its result runs over the sequence
        /// only when it is enumerated.
        /// </summary>
        public static bool IsLazyLinqCall(this SemanticModelAdapter model, InvocationExpressionSyntax invocation) =>
            model.GetMethodAnnotation(invocation, true)?.DefferedCollectionProcessing == true;

        /// <summary>
        /// The call runs the query it is made on at once (ToList, Any), so it is no longer lazy.
        /// </summary>
        public static bool IsMethodResetLazyLinqStatus(this SemanticModelAdapter model, InvocationExpressionSyntax invocation) =>
            model.GetMethodAnnotation(invocation, true)?.ImmediateCollectionProcessing == true;
    }
}
