using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Collects the member and element accesses of a condition (`x.y`, `x[i]`): once the condition
    /// has been evaluated past them, their owners were dereferenced, so they are not null. Accesses
    /// made through ?., inside nameof or inside a lambda dereference nothing at that point.
    /// </summary>
    public class OwnersNotNullCollector
    {
        private readonly SemanticModelAdapter _model;
        private readonly ExpressionSyntax _root;

        public OwnersNotNullCollector(SemanticModelAdapter model, ExpressionSyntax root)
        {
            _model = model;
            _root = root;
        }

        public List<ExpressionSyntax> Collect() =>
            _root.DescendantNodesAndSelf(node => !(node is AnonymousFunctionExpressionSyntax))
                 .Where(node => node is MemberAccessExpressionSyntax || node is ElementAccessExpressionSyntax)
                 .Cast<ExpressionSyntax>()
                 .Where(access => !access.IsInsideNameof()
                                  && !(access is MemberAccessExpressionSyntax memberAccess
                                       && _model.GetSymbol(memberAccess.Expression) is ITypeSymbol or INamespaceSymbol))
                 .ToList();
    }
}
