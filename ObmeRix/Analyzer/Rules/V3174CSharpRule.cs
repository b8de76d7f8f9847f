/*
 * Flags a chain of three or more member-to-member comparisons over the same two objects in which
 * exactly one comparison pairs differently named members, as in 'a.X == b.X && a.Y == b.Y && a.Z
 * == b.Y'. VisitBinaryExpression acts only on the outermost binary expression.
 * GetAllBinaryExpressions collects the comparisons, CheckDifferentObjects requires all of them to
 * compare the same pair of objects, and GetAnomalyNode picks the single comparison whose names
 * differ but could plausibly belong together. When two or more comparisons qualify, nothing is
 * reported.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// <para>CWE-670: Always-Incorrect Control Flow Implementation</para>
    /// </summary>
    /// <remarks>Diagnostic message example: <para>V3174. Suspicious sequence of comparisons: 'A == B && B == C'.</para></remarks>
    public class V3174CSharpRule : ISingleErrorCodeRule,
        IVisitBinaryExpressionRule
    {
        public string ErrorCode => "V3174";
        public uint Level => 1;
        public uint CWEId => 670;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            var anomalyNode = GetAnomalyNode(model, node);

            if (anomalyNode != null)
            {
                // The verbose text embeds the normalized source of the suspicious comparison, and
                // the error is attached to that comparison rather than to the whole condition.
                var verbose = string.Format(AnalyzerResources.V3174VerboseMessage, anomalyNode.GetNormalizedText());

                results.AppendError(
                    ruleInfo: this,
                    node: anomalyNode,
                    message: AnalyzerResources.V3174Message,
                    verboseMessage: verbose,
                    verboseMessageTemplate: AnalyzerResources.V3174VerboseMessage);
            }
        }

        public BinaryExpressionSyntax GetAnomalyNode(SemanticModelAdapter model, BinaryExpressionSyntax node)
        {
            // Nested binary expressions are skipped, so each chain is examined only once, from its
            // top node.
            if (node.Parent is BinaryExpressionSyntax)
                return null;

            var binaryExpressions = GetAllBinaryExpressions(node);

            // Returns null when fewer than three member comparisons were found, when their
            // operators differ, or when they compare different objects.
            if (binaryExpressions == null || CheckDifferentObjects(binaryExpressions, model))
                return null;

            BinaryExpressionSyntax resultExpression = null;

            foreach (var binaryExpression in binaryExpressions)
            {
                if (!(binaryExpression.Left is MemberAccessExpressionSyntax firstMemberAccess))
                    continue;

                if (!(binaryExpression.Right is MemberAccessExpressionSyntax secondMemberAccess))
                    continue;

                // Leading and trailing underscores are removed, so '_x' and 'x' compare as the
                // same name.
                var firstMemberName = firstMemberAccess.Name.Identifier.ValueText.Trim('_');
                var secondMemberName = secondMemberAccess.Name.Identifier.ValueText.Trim('_');

                // A pair whose names SearchSubWord relates in either direction is treated as
                // intended and skipped.
                if (SyntaxNodeUtils.SearchSubWord(firstMemberName, secondMemberName, true) ||
                   SyntaxNodeUtils.SearchSubWord(secondMemberName, firstMemberName, true))
                    continue;

                if (!CheckMembersAvailability(firstMemberAccess, secondMemberAccess, model))
                    continue;

                // A second candidate makes the chain ambiguous, so nothing is reported.
                if (resultExpression != null)
                    return null;

                resultExpression = binaryExpression;
            }

            return resultExpression;
        }

        /// <summary>
        /// Returns true when either object's type is unknown, when both types are equal, when one
        /// side is an enum type matching the other member access's type, or when either type has a
        /// property or field with the other member's name (ignoring case) that is accessible at
        /// that operand. For example, for 'a.Z == b.Y' it is true when a's type has an accessible
        /// 'Y'.
        /// </summary>
        public bool CheckMembersAvailability(MemberAccessExpressionSyntax left, MemberAccessExpressionSyntax right, SemanticModelAdapter model)
        {
            var firstType = model.GetTypeSymbol(left.Expression);
            var secondType = model.GetTypeSymbol(right.Expression);

            if (firstType == null || secondType == null)
                return true;

            if (SymbolEqualityComparer.Default.Equals(firstType, secondType))
                return true;

            if (AreSameEnumerations(model, firstType, right) || AreSameEnumerations(model, secondType, left))
                return true;

            var rightName = right.Name.Identifier.ValueText;

            foreach (var member in firstType.GetAllMembers())
            {
                if (!(member.IsKindEqual(SymbolKind.Property, SymbolKind.Field)))
                    continue;

                if (!(member.Name.Equals(rightName, System.StringComparison.OrdinalIgnoreCase)))
                    continue;

                if (!model.IsAccessible(left.SpanStart, member))
                    continue;

                return true;
            }

            var leftName = left.Name.Identifier.ValueText;

            foreach (var member in secondType.GetAllMembers())
            {
                if (!(member.IsKindEqual(SymbolKind.Property, SymbolKind.Field)))
                    continue;

                if (!(member.Name.Equals(leftName, System.StringComparison.OrdinalIgnoreCase)))
                    continue;

                if (!model.IsAccessible(right.SpanStart, member))
                    continue;

                return true;
            }


            return false;
        }

        /// <summary>
        /// True when type is an enum and node's own type is that same enum, e.g. 'Color.Red'
        /// compared with 'x.Color' of type Color.
        /// </summary>
        public bool AreSameEnumerations(SemanticModelAdapter model, ITypeSymbol type, SyntaxNode node)
        {
            return type.TypeKind == TypeKind.Enum && SymbolEqualityComparer.Default.Equals(type, model.GetTypeSymbol(node));
        }

        /// <summary>
        /// Walks down the left operands, collecting each binary right operand, plus the innermost
        /// left node, whose operands are both simple member accesses. 'a.X == b.X &amp;&amp; a.Y ==
        /// b.Y &amp;&amp; a.Z == b.Y' parses as '((a.X == b.X) &amp;&amp; (a.Y == b.Y)) &amp;&amp;
        /// (a.Z == b.Y)' and yields a.Z == b.Y, then a.Y == b.Y, then a.X == b.X.
        /// </summary>
        public List<BinaryExpressionSyntax> GetAllBinaryExpressions(BinaryExpressionSyntax node)
        {
            var binaryExpressions = new List<BinaryExpressionSyntax>();

            if (node.Right is BinaryExpressionSyntax rightBinayExpression)
                if (rightBinayExpression.Left.IsKind(SyntaxKind.SimpleMemberAccessExpression) &&
                   rightBinayExpression.Right.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                    binaryExpressions.Add(rightBinayExpression);

            while (node.Left is BinaryExpressionSyntax leftBinaryExpression)
            {
                if (leftBinaryExpression.Right is BinaryExpressionSyntax rightExpression)
                    if (rightExpression.Left.IsKind(SyntaxKind.SimpleMemberAccessExpression) &&
                    rightExpression.Right.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                        binaryExpressions.Add(rightExpression);

                node = leftBinaryExpression;
            }

            if (node.Left.IsKind(SyntaxKind.SimpleMemberAccessExpression) && node.Right.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                binaryExpressions.Add(node);

            // Fewer than three comparisons, or a mix such as '==' with '!=', yields null.
            if (binaryExpressions.Count < 3 || !AreOperatorsEqual(binaryExpressions))
                return null;

            return binaryExpressions;
        }

        /// <summary>
        /// Compares each operator's text with the first entry's; the caller guarantees the list is
        /// not empty.
        /// </summary>
        public bool AreOperatorsEqual(List<BinaryExpressionSyntax> binaryExpressions)
        {
            var firstOperatorText = binaryExpressions[0].OperatorToken;

            foreach (var binaryExpression in binaryExpressions)
            {
                if (firstOperatorText.Text != binaryExpression.OperatorToken.Text)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true, so the chain is ignored, when the operand objects of any comparison match
        /// the first comparison's pair neither in the same order nor swapped. 'a.X == b.X' and 'b.Y
        /// == a.Y' count as the same pair; the objects are compared with AreNodesTheSameVariable on
        /// the nodes returned by GetExpression.
        /// </summary>
        public bool CheckDifferentObjects(List<BinaryExpressionSyntax> binaryExpressions, SemanticModelAdapter model)
        {
            var firstLeftNode = binaryExpressions[0].Left.GetExpression();
            var firstRightNode = binaryExpressions[0].Right.GetExpression();

            for (int i = 1; i < binaryExpressions.Count; i++)
            {
                var secondLeftNode = binaryExpressions[i].Left.GetExpression();
                var secondRightNode = binaryExpressions[i].Right.GetExpression();

                if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, firstLeftNode, secondLeftNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) ||
                   !SyntaxNodeUtils.AreNodesTheSameVariable(model, firstRightNode, secondRightNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, firstLeftNode, secondRightNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) ||
                       !SyntaxNodeUtils.AreNodesTheSameVariable(model, firstRightNode, secondLeftNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                            return true;
                }
            }

            return false;
        }
    }
}
