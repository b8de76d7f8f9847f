/*
 * Flags an `is` pattern in which an unparenthesized `not` sits inside an `or` beside a pattern
 * that has no `not` of its own, as in `x is not A or B`. `FindNotOrPattern` walks every `or`
 * pattern under the expression and returns the first such pair. `IsException2` can cancel the
 * report when the negated operand and the other side are related class or interface types.
 * `IsParentOrPattern` walks up the chain of enclosing `or` patterns. At most one error is reported
 * per `is` expression.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3207CSharpRule : ISingleErrorCodeRule, IVisitIsPatternExpressionRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;
        public string ErrorCode => "V3207";
        public uint Level => 1;
        public uint CWEId => 670;

        public void VisitIsPatternExpression(
            SemanticModelAdapter model, 
            Core.Walkers.VisitInfo visitInfo, 
            IsPatternExpressionSyntax node,
            AnalysisResults results)
        {
            // The error text names the negated pattern and its `or` partner found by the search.
            if (FindNotOrPattern(node, out var left, out var right, model))
            {
                results.AppendError(
                    this,
                    node,
                    AnalyzerResources.V3207Message,
                    string.Format(AnalyzerResources.V3207MessageVerbose,
                        left.GetNormalizedText(),
                        right.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3207MessageVerbose);
            }
        }

        private bool FindNotOrPattern(
            IsPatternExpressionSyntax node,
            out SyntaxNode left,
            out SyntaxNode right,
            SemanticModelAdapter model)
        {
            left = null;
            right = null;
            // Each `or` node is tried in tree order, and the first qualifying pair ends the
            // search.
            foreach (var orPattern in node.DescendantNodes().OfType<BinaryPatternSyntax>().Where(n => n.IsKind(SyntaxKind.OrPattern)))
            {
                var isLeftNotPattern = orPattern.Left.IsKind(SyntaxKind.NotPattern);
                var isRightNotPattern = orPattern.Right.IsKind(SyntaxKind.NotPattern);

                // Case one: the left operand is `not P`, where `P` is not parenthesized. The whole
                // right operand must contain no `not` at any depth.
                if (isLeftNotPattern && IsParenthesesNot(orPattern.Left) is false)
                {
                    bool hasRightNotPattern =
                        orPattern.Right.DescendantNodesAndSelf().Any(x => x.IsKind(SyntaxKind.NotPattern));
                    if (hasRightNotPattern is false)
                    {
                        // Returning false here stops the whole search, so `or` nodes later in the
                        // tree are never looked at.
                        if(IsException2(orPattern.Left, orPattern, model))
                            return false;
                        left = orPattern.Left;
                        right = orPattern.Right;
                        return true;
                    }
                }

                // Case two: the negation is this `or`'s right operand and the pair continues in an
                // enclosing `or`. Example: `A or not B or C` groups as `(A or not B) or C`, so the
                // pair reported is `not B` and `C`.
                if (isRightNotPattern && IsParenthesesNot(orPattern.Right) is false)
                {
                    if (IsParentOrPattern(orPattern, out var parentOrPattern) is false) continue;
                    bool hasRightNotPattern =
                        parentOrPattern.Right.DescendantNodesAndSelf().Any(x => x.IsKind(SyntaxKind.NotPattern));
                    if (hasRightNotPattern is false)
                    {
                        if(IsException2(orPattern.Right, parentOrPattern, model))
                            return false;
                        left = orPattern.Right;
                        right = parentOrPattern.Right;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true, meaning no report, only when `checkExpression` succeeds for the starting
        /// `or` and for every enclosing `or` up the chain. One failure at any level keeps the
        /// report.
        /// </summary>
        private bool IsException2(PatternSyntax targetNotPattern, BinaryPatternSyntax currentBinaryPattern, SemanticModelAdapter model)
        {
            bool hasErrorFound = true;
            do
            {
                if (!checkExpression())
                {
                    hasErrorFound = false;
                    break;
                }
            } while (IsParentOrPattern(currentBinaryPattern, out currentBinaryPattern));

            return hasErrorFound;

            // Requires `not` to wrap a constant pattern whose expression has a non-string class or
            // interface type. It then looks for a related non-string class or interface type among
            // the patterns on the current `or`'s right side.
            bool checkExpression()
            {
                if (targetNotPattern is UnaryPatternSyntax unaryPattern &&
                    unaryPattern.Pattern is ConstantPatternSyntax leftConstantPattern)
                {
                    var leftType = model.GetTypeSymbol(leftConstantPattern.Expression);
                    if (leftType is null) return false;
                
                    if (leftType.SpecialType == SpecialType.System_String) return false;
                    if (leftType.TypeKind != TypeKind.Class &&
                        leftType.TypeKind != TypeKind.Interface) return false;
                    
                    // The predicate lets the walk descend only through pattern nodes, so
                    // expressions nested inside other nodes are not visited.
                    var descendantNodes = currentBinaryPattern.Right.DescendantNodes(n => n is PatternSyntax).ToArray();
                    var hasEqualTypeIs = descendantNodes.Any(n =>
                    {
                        var rightType = model.GetTypeSymbol(n);
                        if (rightType is null) return false;
                
                        if (rightType.SpecialType == SpecialType.System_String) return false;
                        if (rightType.TypeKind != TypeKind.Class && rightType.TypeKind != TypeKind.Interface)
                            return false;
                
                        // When either side is an interface, the two are related if the other type
                        // implements it.
                        if (leftType.TypeKind == TypeKind.Interface)
                            return rightType.AllInterfaces.Contains(leftType);
                        if (rightType.TypeKind == TypeKind.Interface)
                            return leftType.AllInterfaces.Contains(rightType);

                        // Two distinct classes count as related when one is the other's base;
                        // identical types do not count.
                        if (leftType.EqualsSymbol(rightType) == false)
                        {
                            return leftType.IsEqualOrBaseType(rightType) || rightType.IsEqualOrBaseType(leftType);
                        }
                        return false;
                    });
                    return hasEqualTypeIs;
                }
                return false;
            }
        }

        private bool IsParentOrPattern(BinaryPatternSyntax orPattern, out BinaryPatternSyntax parentOrPattern)
        {
            parentOrPattern = null;
            if (orPattern.Parent is BinaryPatternSyntax parentBinaryPatternSyntax
                && parentBinaryPatternSyntax.IsKind(SyntaxKind.OrPattern))
            {
                parentOrPattern = parentBinaryPatternSyntax;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Detects `not (...)`, which the search ignores because the parentheses already make the
        /// negation's scope explicit.
        /// </summary>
        private bool IsParenthesesNot(PatternSyntax notPattern) =>
            notPattern is UnaryPatternSyntax unaryPattern && unaryPattern.Pattern.IsKind(SyntaxKind.ParenthesizedPattern);
    }
}
