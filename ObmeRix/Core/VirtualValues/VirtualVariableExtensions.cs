/*
 * Gives a display name for a virtual variable from its syntax node: the declared identifier for a
 * property or variable declarator, the member name for a this-qualified access, and the node's
 * full text otherwise.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static class VirtualVariableExtensions
    {
        public static string GetVariableName(this IVirtualVariable variable)
        {
            switch (variable.GetNode())
            {
                case PropertyDeclarationSyntax prop: return prop.Identifier.ToString();
                case VariableDeclaratorSyntax varDecl: return varDecl.Identifier.ToString();
                // Example: this.count gives count, while other.count falls to the default and
                // gives the whole text.
                case MemberAccessExpressionSyntax mae when mae.Expression is ThisExpressionSyntax:
                    return mae.Name.ToString();
                default: return variable.GetNode().ToString();
            }
        }
    }
}
