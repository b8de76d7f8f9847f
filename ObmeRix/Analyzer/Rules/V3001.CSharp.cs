/*
 * Reports binary expressions whose two operands, or two operands of a longer chain of the same
 * operator, are the same expression, such as `a == a` or `x > 0 && y && x > 0`. Each visited
 * binary expression shares one dictionary of findings that is kept in the visit tag of the node
 * that first created it. ApplyRuleV3001 drops the cases that are not worth reporting, compares the
 * two sides directly, and then falls back to FindDuplicateSubExpression for chains. That method
 * compares every pair of flattened operands and rejects a pair when an operand between them may
 * change a shared variable. When the owning node's visit ends, the AfterNodeVisit handler emits
 * one error per recorded node, with a CWE id chosen from the operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3001CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3001";

        /// <summary>
        /// Rule-level CWE id exposed through CWEId; each reported error picks its own id in
        /// VisitInfo_AfterBlockVisit instead.
        /// </summary>
        const uint CWEIndeterminate = 0;
        const uint CWEAlwaysTrue = 571;
        const uint CWEAlwaysFalse = 570;
        /// <summary>
        /// The key type is nullable so that FirstOrDefault's default pair has a null key, which
        /// GetValueOrDefault turns into CWEIndeterminate (0) for operators in neither set.
        /// </summary>
        static readonly Dictionary<uint?, HashSet<string>> CWEToOperatorsRelations = new Dictionary<uint?, HashSet<string>>
        {
            { CWEAlwaysTrue, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "<=", ">=", "==" } },
            { CWEAlwaysFalse, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "<", ">", "!=" } }
        };

        /// <summary>
        /// Starting level for every finding; ApplyRuleV3001 copies it into a local because
        /// FindDuplicateSubExpression may change that copy to 2 through a ref parameter.
        /// </summary>
        public uint Level { get; private set; } = 1;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint CWEId => CWEIndeterminate;

        public V3001CSharpRule()
        {
        }

        public void VisitBinaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            BinaryExpressionSyntax node,
            AnalysisResults results)
        {
            // A dictionary found through the parent container means an enclosing visit already
            // owns the findings, so this node adds to it and no second report handler is attached.
            var errorNodesContainer =
                visitInfo.ParentContainer.GetLastTag<Dictionary<SyntaxNode, ErrorData>>(this);
            if (errorNodesContainer != null)
            {
                ApplyRuleV3001(model, node.Left, node.Right, node.OperatorToken, node, errorNodesContainer);
            }
            else
            {
                // No owner exists yet, so this node's visit info becomes the owner: the dictionary
                // is stored in its tag, and the handler that flushes it runs after this node's
                // visit.
                errorNodesContainer = new Dictionary<SyntaxNode, ErrorData>();
                visitInfo.Tag.Set(this, errorNodesContainer);
                visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
                ApplyRuleV3001(model, node.Left, node.Right, node.OperatorToken, node, errorNodesContainer);
            }
        }

        /// <summary>
        /// One finding: the node used as the dictionary key is the duplicate operand, symmetricNode
        /// is its twin, and operatorToken is the operator of the binary expression being checked,
        /// which is not always the operator joining the two operands.
        /// </summary>
        public struct ErrorData
        {
            public uint level;
            public SyntaxToken operatorToken;
            public SyntaxNode symmetricNode;

            public ErrorData(uint level, SyntaxToken operatorToken, SyntaxNode symmetricNode)
            {
                this.level = level;
                this.operatorToken = operatorToken;
                this.symmetricNode = symmetricNode;
            }
        }

        /// <summary>
        /// Runs once per owning node and turns every recorded finding into an error; a tag without
        /// a dictionary produces nothing.
        /// </summary>
        private void VisitInfo_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            var errorNodesContainer = e.VisitInfo.Tag.Get<Dictionary<SyntaxNode, ErrorData>>(this);
            if (errorNodesContainer == null)
                return;
            foreach (var errorNode in errorNodesContainer)
            {
                // Example: a finding stored under `==` gets 571 and one under `<` gets 570. `&&`
                // is in neither set, so it gets 0.
                uint cwe = CWEToOperatorsRelations.FirstOrDefault(item =>
                {
                    var set = item.Value;
                    var node = errorNode.Value;
                    return set.Contains(node.operatorToken.Value);
                }).Key.GetValueOrDefault();
                // Both operand line numbers are reported, and Distinct collapses them to one
                // number when the duplicates share a line.
                e.Results.AppendError(
                    this,
                    new List<int>
                    {
                        errorNode.Key.GetLineNumber(),
                        errorNode.Value.symmetricNode.GetLineNumber()
                    }.Distinct(),
                    string.Format(AnalyzerResources.V3001Message, errorNode.Value.operatorToken),
                    string.Format(AnalyzerResources.V3001VerboseMessage,
                        errorNode.Key.GetNormalizedText(), errorNode.Value.operatorToken),
                    errorNode.Value.level,
                    cwe: cwe);
            }
        }

        /// <summary>
        /// The first finding recorded for a node wins, so a node reached again from an enclosing or
        /// nested expression is not reported twice.
        /// </summary>
        private void SafeAddNodeToContainer(Dictionary<SyntaxNode, ErrorData> container, SyntaxNode node, SyntaxNode symmetricNode, uint level, BinaryExpressionSyntax root)
        {
            if (container == null || node == null || root == null)
                return;

            if (container.ContainsKey(node))
                return;

            container.Add(node, new ErrorData(level, root.OperatorToken, symmetricNode));
        }

        private void ApplyRuleV3001(
            SemanticModelAdapter model,
            ExpressionSyntax left,
            ExpressionSyntax right,
            SyntaxToken operation,
            BinaryExpressionSyntax node,
            Dictionary<SyntaxNode, ErrorData> errorNodesContainer)
        {
            uint level = Level;
            // Parentheses are stripped first, so `(a) == a` compares `a` with `a`.
            left = left.SkipParenthesize();
            right = right.SkipParenthesize();
            if (left == null || right == null)
                return;
            // Operators outside the list, such as `+`, `*` and assignments, are never checked.
            if (!IsInterestedOperation(operation))
                return;
            //variable type
            var leftVar = model.GetTypeSymbol(left);
            var rightVar = model.GetTypeSymbol(right);
            //V3001 attention: 2 == 2
            if ((left.IsKind(SyntaxKind.NumericLiteralExpression) && right.IsKind(SyntaxKind.NumericLiteralExpression)))
            {
                return;
            }
            else if ((left.IsKind(SyntaxKind.StringLiteralExpression) && right.IsKind(SyntaxKind.StringLiteralExpression) ||
                (left.IsKind(SyntaxKind.CharacterLiteralExpression) && right.IsKind(SyntaxKind.CharacterLiteralExpression))))
            {
                if (SyntaxNodeUtils.AreConstantNodesEqual(model, left, right, SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue))
                {
                    SafeAddNodeToContainer(errorNodesContainer, left, right, level, node);
                    return;
                }
            }
            if (operation.IsOperatorEqual("|", "^", "&", "%"))
            {
                // For `| ^ & %` the pair is dropped when both sides are reference types, or when
                // neither side's type passes IsBaseType; an unknown type counts as not passing.
                if (leftVar?.IsReferenceType == true && rightVar?.IsReferenceType == true
                    ||
                    (leftVar?.IsBaseType() != true) && (rightVar?.IsBaseType() != true))
                {
                    return;
                }
            }

            if (operation.IsOperatorEqual("-") || operation.IsOperatorEqual("/") || operation.IsOperatorEqual("%") )
            {
                if (left.Kind() == SyntaxKind.NumericLiteralExpression && right.Kind() == SyntaxKind.NumericLiteralExpression)
                {
                    return;
                }
            }
            // Increment or decrement on either side, as in `i++ == i++`, changes the value between
            // evaluations, so the sides are not duplicates.
            if (left.IsPrefixOperation() || left.IsPostfixOperation() || right.IsPrefixOperation() || right.IsPostfixOperation())
                return;
            // `x != x` on a floating value is true for NaN, so such equality tests are not
            // reported. The check looks at the left type for float and the right type for double.
            if (operation.IsOperatorEqual("==") || operation.IsOperatorEqual("!="))
            {
                if (leftVar?.Name == typeof(float).Name || rightVar?.Name == typeof(double).Name)
                    return;
            }

            var invExpr1 = left as InvocationExpressionSyntax;
            var invExpr2 = right as InvocationExpressionSyntax;
            var exprMember1Exp = (invExpr1?.Expression as MemberAccessExpressionSyntax)?.Expression;
            var exprMember2Exp = (invExpr2?.Expression as MemberAccessExpressionSyntax)?.Expression;

            if (exprMember1Exp != null && exprMember2Exp != null)
            {
                // Example: `rnd.Next() == rnd.Next()` is skipped when either call target is typed
                // Random, because two calls usually return different values.
                if (string.Equals(model.GetTypeSymbol(exprMember1Exp)?.Name, typeof(Random).Name) || string.Equals(model.GetTypeSymbol(exprMember2Exp)?.Name, typeof(Random).Name))
                {
                    return;
                }
            }
            // Cases when V3001 should be excluded.
            if (left is InvocationExpressionSyntax && right is InvocationExpressionSyntax &&
                node.ParentSkippingParenthesized() is BinaryExpressionSyntax)
            {
                return;
            }

            // The direct comparison is done only for simple operands. Binary or invocation
            // operands fall through to the sizeof and chain checks, which inspect what may change
            // between the two sides.
            if (!(left is BinaryExpressionSyntax || right is BinaryExpressionSyntax ||
                  left is InvocationExpressionSyntax || right is InvocationExpressionSyntax) &&
                SyntaxNodeUtils.CompareExpressions(model, left, right, SyntaxNodeUtils.NodesComparrisonOptions.IgnorePrefix | SyntaxNodeUtils.NodesComparrisonOptions.IgnorePostfix))
            {
                SafeAddNodeToContainer(errorNodesContainer, left, right, level, node);
                return;
            }
            if (left is SizeOfExpressionSyntax && right is SizeOfExpressionSyntax)
            {
                // `sizeof(int) == sizeof(int)` is matched by comparing the compile-time constant
                // values of the two sides.
                var leftValue = model.GetConstantValue(left);
                var rightValue = model.GetConstantValue(right);
                if (leftValue.HasValue && rightValue.HasValue && leftValue.Value.Equals(rightValue.Value))
                {
                    SafeAddNodeToContainer(errorNodesContainer, left, right, level, node);
                    return;
                }
            }
            // Last resort: search the whole operand chain; level may come back as 2 when a call's
            // immutability is unknown.
            var duplicatedNodes = FindDuplicateSubExpression(model, node, ref level);
            if (duplicatedNodes != null)
            {
                SafeAddNodeToContainer(errorNodesContainer, duplicatedNodes.Item1, duplicatedNodes.Item2, level, node);
                return;
            }
        }

        //This function detects most interested operations for avoid wrong diagnostics.
        private bool IsInterestedOperation(SyntaxToken token)
        {
            // The token text is trimmed before it is matched against the operator list.
            var op = token.Text.Trim();
            return op == "<" || op == ">" || op == "-" || op == "/" || op == "%" || op == "|" || op == "^" || op == "&" ||
                          op == "<=" || op == ">=" || op == "==" || op == "!=" || op == "&&" || op == "||";
        }

        /// <summary>
        /// Returns the first pair of equal operands in the flattened chain that nothing in between
        /// can change, or null. `level` is changed to 2 when a method call's immutability cannot be
        /// determined.
        /// </summary>
        private Tuple<SyntaxNode, SyntaxNode> FindDuplicateSubExpression(
            SemanticModelAdapter model,
            BinaryExpressionSyntax node,
            ref uint level)
        {
            var nodeList = new List<ExpressionSyntax>();
            var crossVariables = new List<ExpressionSyntax>();
            // Fills nodeList with the chain's operands, which are compared pairwise, and
            // crossVariables with expressions whose presence in either operand of a pair excludes
            // that pair.
            SyntaxNodeUtils.ParseBooleanBinaryExpression(model, nodeList, crossVariables, node, node.OperatorToken);
            var invocations = GetInvocationsFromNode(model, node);
            // Calls with count -1 (names containing send, read and similar) or a count above 2
            // (the same call three or more times) may change state. The expressions they are
            // invoked on, e.g. `stream.Read`, veto any pair that mentions them.
            var interceptingModifyExpressions = invocations.Where(cm => cm.Value < 0 || cm.Value > 2).
                Select(cm => cm.Key.Expression.SkipParenthesize());

            // Every pair i < j is tried in order. Example: operands [a, b, a] are matched at (0,
            // 2), with b checked as the operand in between.
            for (int i = 0; i < nodeList.Count - 1; i++)
            {
                for (int j = i + 1; j < nodeList.Count; j++)
                {
                    SyntaxNodeUtils.NodesComparrisonOptions compareOptions =
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue;
                    // Two numeric literals are never paired.
                    if (nodeList[i].IsKind(SyntaxKind.NumericLiteralExpression) && nodeList[j].IsKind(SyntaxKind.NumericLiteralExpression)) { }
                    else
                    {
                        var expr1Bin = nodeList[i] as BinaryExpressionSyntax;
                        var expr2Bin = nodeList[j] as BinaryExpressionSyntax;
                        if (((expr1Bin != null) && ((expr1Bin.OperatorToken.IsBoolOperation()) || (expr1Bin.OperatorToken.IsBitwiseOperation()))) ||
                            ((expr1Bin != null) && ((expr1Bin.OperatorToken.IsBoolOperation()) || (expr1Bin.OperatorToken.IsBitwiseOperation()))))
                        {

                            if (((expr2Bin != null) && ((expr2Bin.OperatorToken.IsBoolOperation()) || (expr2Bin.OperatorToken.IsBitwiseOperation()))) ||
                                ((expr2Bin != null) && ((expr2Bin.OperatorToken.IsBoolOperation()) || (expr2Bin.OperatorToken.IsBitwiseOperation()))))
                            {
                                // When both operands are bool or bitwise binary expressions whose
                                // operands are all literals, or that contain sizeof, only literal
                                // values are compared and CompareByExpressionValue is dropped.
                                if (expr1Bin.Left is LiteralExpressionSyntax && expr1Bin.Right is LiteralExpressionSyntax &&
                                     expr2Bin.Left is LiteralExpressionSyntax && expr2Bin.Right is LiteralExpressionSyntax)
                                {
                                    compareOptions = SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue;
                                }
                                if (expr1Bin.Left is SizeOfExpressionSyntax || expr1Bin.Right is SizeOfExpressionSyntax ||
                                    expr2Bin.Left is SizeOfExpressionSyntax || expr2Bin.Right is SizeOfExpressionSyntax)
                                {
                                    compareOptions = SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue;
                                }
                            }
                        }
                        // Besides comparing equal, neither operand may contain a crossVariables
                        // entry or the target of a state-changing call.
                        if (SyntaxNodeUtils.CompareExpressions(model, nodeList[i], nodeList[j], compareOptions) &&
                            !SyntaxNodeUtils.ExpressionContainsIdentifiers(model, nodeList[i], crossVariables) &&
                            !SyntaxNodeUtils.ExpressionContainsIdentifiers(model, nodeList[j], crossVariables) &&
                            !SyntaxNodeUtils.ExpressionContainsIdentifiers(model, nodeList[i], interceptingModifyExpressions) &&
                            !SyntaxNodeUtils.ExpressionContainsIdentifiers(model, nodeList[j], interceptingModifyExpressions))
                        {
                            bool nonImmutableMethodFound = false;
                            // The predicate stops descent at invocations, so only the outermost
                            // calls inside the operand are checked. One method known to be not
                            // immutable discards the pair.
                            foreach (var descendant in nodeList[i].DescendantNodesAndSelf(desc => !(desc is InvocationExpressionSyntax)).OfType<InvocationExpressionSyntax>())
                            {
                                if(SkipNotImmutable(descendant, model, ref level))
                                {
                                    nonImmutableMethodFound = true;
                                    break;
                                }
                            }

                            if (!nonImmutableMethodFound)
                            {
                                // The identifiers of the earlier operand are checked against every
                                // operand strictly between i and j.
                                var identsLeftExpr = nodeList[i].DescendantNodesAndSelf().OfType<IdentifierNameSyntax>();
                                var identifierChanged = false;
                                foreach (var ident in identsLeftExpr)
                                {
                                    for (int k = i + 1; k < j; k++)
                                    {
                                        if (identifierChanged)
                                        {
                                            break;
                                        }

                                        // A modification in between means the second occurrence
                                        // may see another value. Example: in `a == 1 && (a = f())
                                        // > 0 && a == 1` the middle assignment to `a` rejects the
                                        // pair.
                                        foreach (var modifExpr in nodeList[k].DescendantNodesAndSelf().OfType<ExpressionSyntax>().Where(item => { return IsModifyingExpression(item); }))
                                        {
                                            if (modifExpr.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Any(exceptedIdentifier => { return SyntaxNodeUtils.CompareExpressions(model, ident, exceptedIdentifier, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways); }))
                                            {
                                                identifierChanged = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!identifierChanged)
                                {
                                    foreach (var ident in identsLeftExpr)
                                    {
                                        for (int k = i + 1; k < j; k++)
                                        {
                                            // An operand in between that is a call passing one of
                                            // the identifiers with ref, out or in may change it,
                                            // so the pair is rejected.
                                            var mid = nodeList[k] as InvocationExpressionSyntax;
                                            if (mid != null)
                                            {
                                                if (mid.ArgumentList.Arguments.Any(
                                                    arg =>
                                                        !arg.RefKindKeyword.IsKind(SyntaxKind.None) &&
                                                        SyntaxNodeUtils.AreNodesTheSameVariable(model, ident,
                                                            arg.Expression,
                                                            SyntaxNodeUtils.NodesComparrisonOptions
                                                                .CompareByValueAlways)))
                                                {
                                                    identifierChanged = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!identifierChanged)
                                {
                                    // The first pair that survives is returned, and later pairs
                                    // are not examined.
                                    return new Tuple<SyntaxNode, SyntaxNode>(nodeList[i], nodeList[j]);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the method is known to change state. Unknown immutability (null)
        /// keeps the pair but changes the finding's level to 2.
        /// </summary>
        private bool SkipNotImmutable(InvocationExpressionSyntax inv, SemanticModelAdapter model, ref uint level)
        {
            var immutablility = SyntaxNodeUtils.IsImmutableStateMethod(model, inv);
            if(immutablility == null)
            {
                level = 2u;
            }
            return immutablility == false;
        }

        /// <summary>
        /// Treated as changing a value here: simple and compound assignments, prefix and postfix
        /// operations, `??` and `unchecked(...)` expressions.
        /// </summary>
        private bool IsModifyingExpression(SyntaxNode node)
        {
            return node.Kind() == SyntaxKind.SimpleAssignmentExpression ||
                node.Kind().IsAssignmentOperation() ||
                node.IsPrefixOperation() || node.IsPostfixOperation() ||
                node.Kind() == SyntaxKind.CoalesceExpression ||
                node.Kind() == SyntaxKind.UncheckedExpression;
        }

        /// <summary>
        /// Climbs, skipping parentheses, to the topmost binary ancestor, so calls anywhere in the
        /// full expression are counted and not only those in this node's subtree.
        /// </summary>
        private Dictionary<InvocationExpressionSyntax, int> GetInvocationsFromNode(SemanticModelAdapter model, SyntaxNode node)
        {
            Dictionary<InvocationExpressionSyntax, int> callMetods = new Dictionary<InvocationExpressionSyntax, int>();
            var tmp = node.ParentSkippingParenthesized();
            while (tmp is BinaryExpressionSyntax)
            {
                node = tmp;
                tmp = tmp.ParentSkippingParenthesized();
            }
            var binaryExpression = node as BinaryExpressionSyntax;
            if (binaryExpression != null)
            {
                GetInvocationsFromBinaryExpr(model, callMetods, binaryExpression);
            }
            return callMetods;
        }

        /// <summary>
        /// Walks only through binary operands. Calls nested in arguments or other expression kinds
        /// are not counted.
        /// </summary>
        private void GetInvocationsFromBinaryExpr(SemanticModelAdapter model, Dictionary<InvocationExpressionSyntax, int> callMetods, BinaryExpressionSyntax node)
        {
            var left = node.Left.SkipParenthesize();
            var right = node.Right.SkipParenthesize();
            var leftInvocation = left as InvocationExpressionSyntax;
            if (leftInvocation != null)
            {
                AppendInvocationsMap(model, leftInvocation, callMetods);
            }
            var leftBinary = left as BinaryExpressionSyntax;
            if (leftBinary != null)
            {
                GetInvocationsFromBinaryExpr(model, callMetods, leftBinary);
            }
            var rightInvocation = right as InvocationExpressionSyntax;
            if (rightInvocation != null)
            {
                AppendInvocationsMap(model, rightInvocation, callMetods);
            }
            var rightBinary = right as BinaryExpressionSyntax;
            if (rightBinary != null)
            {
                GetInvocationsFromBinaryExpr(model, callMetods, rightBinary);
            }
        }

        /// <summary>
        /// Matched as substrings of the lowercased call name, so `ReadLine`, `WriteByte` and `Pop`
        /// all match.
        /// </summary>
        static readonly string[] excludeFunctionNames = new string[]{
            "send",
            "read",
            "write",
            "move",
            "pop",
            "push"
        };

        /// <summary>
        /// Counts equal invocations in the map. An excluded name is stored once with -1 and repeats
        /// leave it unchanged; any other call starts at 1 and is incremented for each equal call,
        /// so a third occurrence reaches 3.
        /// </summary>
        private void AppendInvocationsMap(SemanticModelAdapter model, InvocationExpressionSyntax metodSyntax, Dictionary<InvocationExpressionSyntax, int> callMetods)
        {
            // A call expression with no token name cannot be classified and is not counted.
            var tokenName = metodSyntax.Expression.SkipParenthesize().GetTokenName()?.ToString();
            if (tokenName == null)
                return;
            foreach (string name in excludeFunctionNames)
            {
                if (tokenName.ToLower().IndexOf(name) != -1)
                {
                    //this excepted function already called recenlty add it in list without increase number of that appearances
                    foreach (var element in callMetods)
                    {
                        if (SyntaxNodeUtils.AreInvocationElementsEqual(model, metodSyntax, element.Key,
                                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            return;
                        }
                    }
                    callMetods.Add(metodSyntax, -1);
                    return;
                }
            }
            foreach (var element in callMetods)
            {
                if (SyntaxNodeUtils.AreInvocationElementsEqual(model, metodSyntax, element.Key,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    // An equal call already in the map only increments that entry's count, so the
                    // map keeps one key per distinct call.
                    callMetods[element.Key]++;
                    return;
                }
            }
            callMetods.Add(metodSyntax, 1);
        }
    }
}
