/*
 * Finds the variable declarator that a property depends on by passing the property's declared
 * symbol to TypeUtils.IsTrivialProperty.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class PropertyDeclarationSyntaxExtension
    {
        public static VariableDeclaratorSyntax GetDependentVariable(this PropertyDeclarationSyntax property, SemanticModelAdapter model)
        {
            // Only the out node is used; a null node or any node that is not a
            // VariableDeclaratorSyntax becomes null.
            TypeUtils.IsTrivialProperty(model, model.GetDeclaredSymbol(property) as IPropertySymbol, out SyntaxNode variable);
            return variable as VariableDeclaratorSyntax;
        }
    }
}
