using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// The text of the object a method is called on (`list` in `list.First()`), empty when it
        /// is called without one.
        /// </summary>
        public static string GetMethodCallerString(this InvocationExpressionSyntax invocation) =>
            invocation.GetCaller()?.GetNormalizedText() ?? string.Empty;
    }
}
