using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public partial class V3219CSharpRule
    {
        /// <summary>
        /// The locals and parameters declared outside the lambdas passed as arguments and read
        /// inside them: one identifier for each captured variable.
        /// </summary>
        private static List<IdentifierNameSyntax> GetCapturedIdentifiersFromLambdaArguments(SemanticModelAdapter model, SeparatedSyntaxList<ArgumentSyntax>? arguments)
        {
            var captured = new List<IdentifierNameSyntax>();
            var symbols = new HashSet<ISymbol>(SymbolEqualityComparer.Default);
            foreach (var lambda in arguments.Value.Select(argument => argument.Expression).OfType<AnonymousFunctionExpressionSyntax>())
            {
                foreach (var identifier in lambda.DescendantNodes().OfType<IdentifierNameSyntax>())
                {
                    var symbol = model.GetSymbol(identifier);
                    if (!(symbol is ILocalSymbol || symbol is IParameterSymbol))
                        continue;
                    // A variable declared inside the lambda (its parameters included) is not captured.
                    if (symbol.DeclaringSyntaxReferences.Any(reference => lambda.Span.Contains(reference.Span)))
                        continue;
                    if (symbols.Add(symbol))
                        captured.Add(identifier);
                }
            }
            return captured;
        }
    }
}
