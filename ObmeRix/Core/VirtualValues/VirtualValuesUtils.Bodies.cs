using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// The body, in the analyzed sources, of what the expression calls (a method, a local
        /// function, a constructor, a property's getter or, when isSetter, its setter), with its
        /// parameters, its modifiers and a constructor's this(...)/base(...) call; null when it has
        /// none there (metadata, abstract, extern).
        /// </summary>
        public static SyntaxNode GetBodyForExpression(SemanticModelAdapter model, SyntaxNode expression, bool isSetter,
            out List<SyntaxNode> parameters, out SyntaxTokenList modifiers, out ConstructorInitializerSyntax initializer)
        {
            parameters = new List<SyntaxNode>();
            modifiers = default;
            initializer = null;

            var symbol = model.GetSymbol(expression);
            var declaration = symbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            switch (declaration)
            {
                case BaseMethodDeclarationSyntax method:
                    parameters.AddRange(method.ParameterList.Parameters);
                    modifiers = method.Modifiers;
                    initializer = (method as ConstructorDeclarationSyntax)?.Initializer;
                    return (SyntaxNode)method.Body ?? method.ExpressionBody?.Expression;
                case LocalFunctionStatementSyntax localFunction:
                    parameters.AddRange(localFunction.ParameterList.Parameters);
                    modifiers = localFunction.Modifiers;
                    return (SyntaxNode)localFunction.Body ?? localFunction.ExpressionBody?.Expression;
                case PropertyDeclarationSyntax property:
                    modifiers = property.Modifiers;
                    if (property.ExpressionBody != null)
                        return isSetter ? null : property.ExpressionBody.Expression;
                    var accessor = property.AccessorList?.Accessors.FirstOrDefault(item =>
                        item.IsKind(isSetter ? SyntaxKind.SetAccessorDeclaration : SyntaxKind.GetAccessorDeclaration));
                    return (SyntaxNode)accessor?.Body ?? accessor?.ExpressionBody?.Expression;
                default:
                    return null;
            }
        }

        private static VirtualValuesFinder CreateLoopHeaderFinder<TLoop>(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            SyntaxNode node, CancellationToken cancellationToken) where TLoop : StatementSyntax
        {
            var loop = node.FirstAncestorOrSelf<TLoop>();
            if (loop == null)
                return null;
            // The loop's own container holds where the condition is true: the condition is judged
            // at the loop head (the values before the loop joined with those the body gives).
            if (visitInfoContainer.Walker?.VirtualValuesProcessor?.LoopHeadContainers.TryGetValue(loop, out var head) == true)
                return new ContainerVirtualValuesFinder(model, head);
            var container = new VirtualValuesFinder(model, visitInfoContainer, cancellationToken).GetVirtualValuesContainer(loop);
            return new ContainerVirtualValuesFinder(model, container);
        }

        /// <summary>
        /// A node of a for header is evaluated in the values around the loop.
        /// </summary>
        public static VirtualValuesFinder CreateForVirtualValuesFinder(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            SyntaxNode node, CancellationToken cancellationToken) =>
            CreateLoopHeaderFinder<ForStatementSyntax>(model, visitInfoContainer, node, cancellationToken);

        public static VirtualValuesFinder CreateForEachVirtualValuesFinder(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            SyntaxNode node, CancellationToken cancellationToken) =>
            CreateLoopHeaderFinder<CommonForEachStatementSyntax>(model, visitInfoContainer, node, cancellationToken);

        public static VirtualValuesFinder CreateWhileVirtualValuesFinder(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            SyntaxNode node, CancellationToken cancellationToken) =>
            CreateLoopHeaderFinder<WhileStatementSyntax>(model, visitInfoContainer, node, cancellationToken);

        public static VirtualValuesFinder CreateDoWhileVirtualValuesFinder(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            SyntaxNode node, CancellationToken cancellationToken) =>
            CreateLoopHeaderFinder<DoStatementSyntax>(model, visitInfoContainer, node, cancellationToken);
    }
}
