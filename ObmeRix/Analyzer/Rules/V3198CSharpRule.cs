/*
 * Reports simple assignments to a local variable or ordinary parameter when the variable already
 * holds the value being assigned, for integer, string and boolean types. Each declaration visitor
 * stores in one shared flag whether its body holds an #if directive and subscribes a handler to
 * AfterNodeVisit that clears the flag, so the suppression works only if the declaration is visited
 * before the assignments inside it. VisitAssignmentExpression drops cases that cannot or should
 * not be reported, then IsAssignedSameValue picks a typed helper by the types of both sides. A
 * helper compares the virtual values of the left and right sides, applies the exclusions, and
 * returns the shared value as text and the contract expression. The error is then reported at both
 * the assignment and that contract expression.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using static BelraVex.ObmeRix.Analyzer.Core.RulesTweaker;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Implements one visitor interface per syntax kind it reacts to: assignments are checked,
    /// while method, constructor, destructor and property declarations only maintain the directive
    /// flag.
    /// </summary>
    public class V3198CSharpRule : ISingleErrorCodeRule,
                                   IVisitAssignmentExpressionRule,
                                   IVisitMethodDeclarationRule,
                                   IVisitConstructorDeclarationRule,
                                   IVisitDestructorDeclarationRule,
                                   IVisitPropertyDeclarationRule
    {
        public string ErrorCode => "V3198";
        public uint Level => 3;

        public uint CWEId => 1164;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// Shared by every declaration visitor and the assignment visitor; it is one bool for the
        /// declaration being visited, and while it is true every assignment visit returns at once.
        /// </summary>
        private bool _methodDeclarationContainsCompilationDirective = false;

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results
            )
        {
            
            // suppress error if method body contains compilation directives
            if (_methodDeclarationContainsCompilationDirective)
            {
                return;
            }

            // if node already in object initializer, then do nothing
            if (node.Parent is InitializerExpressionSyntax parentNode &&
                parentNode.IsKind(SyntaxKind.ObjectInitializerExpression))
            {
                return;
            }

            // Only plain `=` is checked; with `+=` and similar operators the stored result differs
            // from the right side, so equal values mean nothing.
            if (!node.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                return;
            }

            var leftNode = node.Left;
            var rightNode = node.Right;

            var leftSymbol = model.GetSymbol(leftNode);

            // if variable is property or field, then do nothing
            if (leftSymbol is IPropertySymbol || leftSymbol is IFieldSymbol)
            {
                return;
            }

            // An out parameter must be assigned before the method returns, and a ref parameter
            // writes to the caller's storage, so repeating a value there still has an effect
            // outside the method.
            if (leftSymbol is IParameterSymbol parameterSymbol &&
                (parameterSymbol.RefKind == RefKind.Out ||
                 parameterSymbol.RefKind == RefKind.Ref))
            {
                return;
            }

            var rightSymbol = model.GetSymbol(rightNode);

            // A const on the right, such as `x = MaxCount;` with a const field or local, is
            // skipped before any value tracking is done.
            if (IsConst(rightSymbol))
            {
                return;
            }

            // Code marked as a unit test is skipped, as is `x = x`, whose two sides always share a
            // value.
            if (node.IsInsideUnitTestMarked(model)
                || SyntaxNodeUtils.AreNodesTheSameVariable(model, leftNode, rightNode))
            {
                return;
            }

            // Filled by IsAssignedSameValue: the shared value as display text and the node where
            // the left side got that value.
            string assignedValue;
            Microsoft.CodeAnalysis.SyntaxNode variableDeclaration;

            //checking if pvsconfig for method of contract
            if (!IsAssignedSameValue(model,
                                     visitInfo,
                                     leftNode,
                                     rightNode,
                                     results.RulesTweaker,
                                     out assignedValue,
                                     out variableDeclaration))
            {
                return;
            }

            // The report needs a second location, so a match without a contract expression is
            // dropped.
            if (variableDeclaration is null)
            {
                return;
            }

            // The verbose text is built from the normalized left text and the value, so `x = y;`
            // with both holding 5 produces a message naming x and 5.
            results.AppendError(this, new[] { node, variableDeclaration },
                AnalyzerResources.V3198Message,
                string.Format(AnalyzerResources.V3198MessageVerbose,
                leftNode.GetNormalizedText(),
                assignedValue),
                verboseMessageTemplate: AnalyzerResources.V3198MessageVerbose);
        }

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results
            )
        {
            // Add check of condition compilation directives
            _methodDeclarationContainsCompilationDirective = node.DescendantTrivia().Any(trivia => trivia.IsKind(SyntaxKind.IfDirectiveTrivia));

            // Add handler after node visit
            visitInfo.AfterNodeVisit += MarkExitFromMethodDeclaration;
        }

        /// <summary>
        /// Same flag handling as VisitMethodDeclaration, applied to constructors.
        /// </summary>
        public void VisitConstructorDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConstructorDeclarationSyntax node,
            AnalysisResults results
            )
        {
            // Add check of condition compilation directives
            _methodDeclarationContainsCompilationDirective = node.DescendantTrivia().Any(trivia => trivia.IsKind(SyntaxKind.IfDirectiveTrivia));

            // Add handler after node visit
            visitInfo.AfterNodeVisit += MarkExitFromMethodDeclaration;
        }

        /// <summary>
        /// Same flag handling as VisitMethodDeclaration, applied to destructors.
        /// </summary>
        public void VisitDestructorDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            DestructorDeclarationSyntax node,
            AnalysisResults results
            )
        {
            // Add check of condition compilation directives
            _methodDeclarationContainsCompilationDirective = node.DescendantTrivia().Any(trivia => trivia.IsKind(SyntaxKind.IfDirectiveTrivia));

            // Add handler after node visit
            visitInfo.AfterNodeVisit += MarkExitFromMethodDeclaration;
        }

        /// <summary>
        /// Same flag handling as VisitMethodDeclaration, applied to property declarations including
        /// their accessors.
        /// </summary>
        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            // Add check of condition compilation directives
            _methodDeclarationContainsCompilationDirective = node.DescendantTrivia().Any(trivia => trivia.IsKind(SyntaxKind.IfDirectiveTrivia));

            // Add handler after node visit
            visitInfo.AfterNodeVisit += MarkExitFromMethodDeclaration;
        }

        /// <summary>
        /// Picks a helper only when both sides fall in the same category: two integer types, two
        /// strings or two booleans; any other pair, such as an int on the left and a bool on the
        /// right, returns false.
        /// </summary>
        private bool IsAssignedSameValue(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax leftNode,
            ExpressionSyntax rightNode,
            RulesTweaker rulesTweaker,
            out string assignedValue,
            out Microsoft.CodeAnalysis.SyntaxNode contractExpr)
        {
            // Cleared first so that every false return leaves empty text and a null node.
            assignedValue = string.Empty;
            contractExpr  = null;
            // Cover cases of numeric types without conversation into another type
            if (model.GetTypeSymbol(leftNode)?.SpecialType.IsIntegerType() == true)
            {
                if (model.GetTypeSymbol(rightNode)?.SpecialType.IsIntegerType() == true)
                {
                    return IsAssignedSameIntegerValue(model,
                                                      visitInfo,
                                                      leftNode,
                                                      rightNode,
                                                      rulesTweaker,
                                                      out assignedValue,
                                                      out contractExpr);
                }
            }
            if(model.GetTypeSymbol(leftNode)?.SpecialType.IsStringType() == true)
            {
                if (model.GetTypeSymbol(rightNode)?.SpecialType.IsStringType() == true)
                {
                    return IsAssignedSameStringValue(model,
                                                     visitInfo,
                                                     leftNode,
                                                     rightNode,
                                                     rulesTweaker,
                                                     out assignedValue,
                                                     out contractExpr);
                }
            }
            if (model.GetTypeSymbol(leftNode)?.SpecialType.IsBooleanType() == true)
            {
                if (model.GetTypeSymbol(rightNode)?.SpecialType.IsBooleanType() == true)
                {
                    return IsAssignedSameBooleanValue(model,
                                                      visitInfo,
                                                      leftNode,
                                                      rightNode,
                                                      rulesTweaker,
                                                      out assignedValue,
                                                      out contractExpr);
                }
            }
            return false;
        }

        /// <summary>
        /// Works on integer virtual values stored as lists of ranges; the check needs exactly one
        /// range per side with Low equal to High, and both sides must hold the same number.
        /// </summary>
        private bool IsAssignedSameIntegerValue(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax left,
            ExpressionSyntax right,
            RulesTweaker rulesTweaker,
            out string assignedValue,
            out Microsoft.CodeAnalysis.SyntaxNode contractExpr)
        {
            assignedValue = string.Empty;
            contractExpr = null;
            var virtualValueLeft = VirtualValuesUtils.GetIntegerVirtualValue(model,
                                                                             visitInfo.ParentContainer,
                                                                             left,
                                                                             visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                                                                             true);
            var virtualValueRight = VirtualValuesUtils.GetIntegerVirtualValue(model,
                                                                              visitInfo.ParentContainer,
                                                                              right,
                                                                              visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                                                                              true);
            
            var leftInts = virtualValueLeft.GetRanges();
            var rightInts = virtualValueRight.GetRanges();

            // if ranges contain more than one value then check is skipped
            if (leftInts.Count != 1 || rightInts.Count != 1)
            {
                return false;
            }

            var leftLow = leftInts[0];
            var rightLow = rightInts[0];

            // if ranges contain more than one value then check is skipped
            if (leftLow.Low != leftLow.High || rightLow.Low != rightLow.High)
            {
                return false;
            }

            if(rightLow.Low !=  leftLow.Low)
            {
                return false;
            }
            
            var sharesIntegerVariableValue = leftLow.Low;

            // When the left side's contract is Explicit, a literal on the right or a shared value
            // of zero is not reported, so `x = 5;` and `x = 0;` pass silently while `x = y;` with
            // y known to be 5 is reported.
            if (virtualValueLeft.ContractType == ContractType.Explicit)
            {
                if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax ||
                    sharesIntegerVariableValue == System.Numerics.BigInteger.Zero)
                {
                    return false;
                }
            }

            // A value learned from a test like `x == Max` against a const is not reported.
            if (IsValueFromComparisonWithConst(model, virtualValueLeft.ContractExpression))
            {
                return false;
            }

            // A literal written into the same variable in every branch of the surrounding if chain
            // is not reported, even if one branch repeats the known value.
            if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax &&
                IsAssignedInAllIfBranches(model, left))
            {
                return false;
            }

            // A right side whose value comes from a call to a method listed in the rules tweaker
            // settings is not reported.
            if (virtualValueRight.ContractType == ContractType.Invocation
                && ExcludedByPvsconfig(model, virtualValueRight.ContractExpression, rulesTweaker))
            {
                return false;
            }

            contractExpr = virtualValueLeft.ContractExpression;

            // For a char right side the number is shown as a character by casting through ushort,
            // so 65 is reported as "A".
            if (model.GetTypeSymbol(right).AreTypesEqual(typeof(char)))
            {
                assignedValue = ((char)(ushort)sharesIntegerVariableValue).ToString();
            }
            else
            {
                assignedValue = sharesIntegerVariableValue.ToString();
            }

            return true;
        }

        /// <summary>
        /// Same scheme as the integer helper, but string virtual values must both be in the Set
        /// state and each hold exactly one value, which may be null.
        /// </summary>
        private bool IsAssignedSameStringValue(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax left,
            ExpressionSyntax right,
            RulesTweaker rulesTweaker,
            out string assignedValue,
            out Microsoft.CodeAnalysis.SyntaxNode contractExpr)
        {
            assignedValue = string.Empty;
            contractExpr = null;

            var virtualValueLeft = VirtualValuesUtils.GetStringVirtualValue(model,
                                                                            visitInfo.ParentContainer,
                                                                            left,
                                                                            visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                                                                            true);
            var virtualValueRight = VirtualValuesUtils.GetStringVirtualValue(model,
                                                                             visitInfo.ParentContainer,
                                                                             right,
                                                                             visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                                                                             true);

            if(virtualValueLeft.State != VirtualState.Set
                || virtualValueRight.State != VirtualState.Set)
            {
                return false;
            }
            // if ranges contain more than one value then check is skipped
            if (virtualValueLeft.Values.Count != 1 || virtualValueRight.Values.Count != 1)
            {
                return false;
            }
            // The values are compared with the string operator, which is ordinal and
            // case-sensitive, so "a" and "A" do not match.
            if(virtualValueLeft.Values.First() != virtualValueRight.Values.First())
            {
                return false;
            }
            var sharesStringVarValue = virtualValueLeft.Values.First();
            // With an Explicit contract, a literal on the right, an empty string or null is not
            // reported.
            if (virtualValueLeft.ContractType == ContractType.Explicit)
            {
                if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax ||
                    sharesStringVarValue == string.Empty || sharesStringVarValue == null)
                {
                    return false;
                }
            }

            if (IsValueFromComparisonWithConst(model, virtualValueLeft.ContractExpression))
            {
                return false;
            }

            if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax &&
                IsAssignedInAllIfBranches(model, left))
            {
                return false;
            }

            if (virtualValueRight.ContractType == ContractType.Invocation
                && ExcludedByPvsconfig(model,virtualValueRight.ContractExpression, rulesTweaker))
            {
                return false;
            }

            // A shared null value is shown in the message as the text "null".
            assignedValue = sharesStringVarValue ?? "null";
            contractExpr = virtualValueLeft.ContractExpression;
            return true;
        }

        /// <summary>
        /// Only the left side needs a Set virtual value; the right side is evaluated by
        /// GetBooleanValueForNode, and its virtual value is fetched later, just for the invocation
        /// exclusion.
        /// </summary>
        private bool IsAssignedSameBooleanValue(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax left,
            ExpressionSyntax right,
            RulesTweaker rulesTweaker,
            out string assignedValue,
            out Microsoft.CodeAnalysis.SyntaxNode contractExpr)
        {
            assignedValue = string.Empty;
            contractExpr = null;

            var virtualValueLeft = VirtualValuesUtils.GetBooleanVirtualValue(model,
                                                                             visitInfo.ParentContainer,
                                                                             left,
                                                                             true);
            if(virtualValueLeft.State != VirtualState.Set)
            {
                return false;
            }
            var sharesBooleanVarValue = virtualValueLeft.Value;

            var prospectiveBooleanValue = GetBooleanValueForNode(model, visitInfo, right);


            // The evaluator returns a nullable bool, so an unknown right side yields null, which
            // never equals the left's bool, and the method returns false.
            if (sharesBooleanVarValue != prospectiveBooleanValue)
            {
                return false;
            }

            var noneBooleanValue = sharesBooleanVarValue;

            // With an Explicit contract, a literal on the right or a shared value of false is not
            // reported, so only a non-literal true is.
            if (virtualValueLeft.ContractType == ContractType.Explicit)
            {
                if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax ||
                    !noneBooleanValue)
                {
                    return false;
                }
            }

            if (IsValueFromComparisonWithConst(model, virtualValueLeft.ContractExpression))
            {
                return false;
            }

            if (right.SkipParenthesizeCastAndPrefixUnary() is LiteralExpressionSyntax &&
                IsAssignedInAllIfBranches(model, left))
            {
                return false;
            }

            var virtualValueRight = VirtualValuesUtils.GetBooleanVirtualValue(model, 
                                                                              visitInfo.ParentContainer,
                                                                              right,
                                                                              true);

            if (virtualValueRight.ContractType == ContractType.Invocation
                && ExcludedByPvsconfig(model, virtualValueRight.ContractExpression, rulesTweaker))
            {
                return false;
            }

            assignedValue = noneBooleanValue ? "true" : "false";
            contractExpr = virtualValueLeft.ContractExpression;
            return true;
        }

        /// <summary>
        /// Builds a virtual values finder for the node and evaluates the collected values as a
        /// boolean expression; the result may be null.
        /// </summary>
        private bool? GetBooleanValueForNode(
            SemanticModelAdapter model, 
            VisitInfo visitInfo, 
            ExpressionSyntax node)
        {            
            VirtualValuesFinder virtualValuesFinder = VirtualValuesFinder.Create(
                model, 
                visitInfo.ParentContainer, 
                node,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            BooleanVirtualValuesEvaluator virtualValuesEvaluator = new BooleanVirtualValuesEvaluator(
                model, 
                node,
                virtualValuesFinder.GetVirtualValuesContainer(node));

            return virtualValuesEvaluator.Evaluate();
        }

        /// <summary>
        /// Finds the method a value came from and asks the rules tweaker whether that method's
        /// return value is to be ignored.
        /// </summary>
        private bool ExcludedByPvsconfig(SemanticModelAdapter model, 
            SyntaxNode contractNode,
            RulesTweaker rulesTweaker)
        {
            // if contract expresion is this one
            // `int a = 5; a = 5;`
            // find that 5
            var analyzedNode = contractNode;
            // For a declarator the initializer value is examined; for an assignment its right
            // side; any other node, such as a call, is used as it stands, with parentheses, casts
            // and `as` stripped in the first two cases.
            if(contractNode is VariableDeclaratorSyntax declaratorSyntax)
            {
                analyzedNode = declaratorSyntax.Initializer?.Value.SkipParenthesizeCastAndAs();
            }
            else if(contractNode is AssignmentExpressionSyntax assignmentExpression)
            {
                analyzedNode = assignmentExpression.Right.SkipParenthesizeCastAndAs();
            }

            var semanticSymbol =  model.GetSymbol(analyzedNode);

            // Without a symbol there is no method name to look up, so nothing is excluded.
            if(semanticSymbol == null)
            {
                return false;
            }

            // The lookup key is the containing type's full name, a dot and the member name, in the
            // form Namespace.Type.Method.
            string methodNameFull = $"{semanticSymbol.ContainingType.FullName()}.{semanticSymbol.Name}";

            return rulesTweaker.V3198_IsIgnoreReturnValue(methodNameFull);
        }

        private void MarkExitFromMethodDeclaration(object sender, AfterBlockVisitEventArgs e)
        {
            _methodDeclarationContainsCompilationDirective = false;
        }

        private bool IsValueFromComparisonWithConst(SemanticModelAdapter model, SyntaxNode contractExpression)
        {
            // Only `==` and `!=` count; other comparisons such as `<` return false.
            if (contractExpression is BinaryExpressionSyntax binaryExpressionSyntax)
            {
                if (binaryExpressionSyntax.IsKind(SyntaxKind.EqualsExpression) ||
                    binaryExpressionSyntax.IsKind(SyntaxKind.NotEqualsExpression))
                {
                    var leftSymbol = model.GetSymbol(binaryExpressionSyntax.Left);
                    var rightSymbol = model.GetSymbol(binaryExpressionSyntax.Right);
                    return IsConst(leftSymbol) || IsConst(rightSymbol);
                }
            }
            return false;
        }

        private bool IsConst(ISymbol symbol)
        {
            // Parameters cannot be const, so fields and locals are all that is checked; enum
            // members count too, since Roslyn models them as const fields.
            return (symbol is IFieldSymbol && ((IFieldSymbol)symbol).IsConst)
                   || (symbol is ILocalSymbol && ((ILocalSymbol)symbol).IsConst);
        }

        /// <summary>
        /// Finds the if statement from the variable by UpTo, climbs to the head of its else-if
        /// chain, and requires every body in that chain to assign the same variable directly.
        /// </summary>
        private bool IsAssignedInAllIfBranches(SemanticModelAdapter model, SyntaxNode variableToAssign)
        {
            var ifStatement = variableToAssign.UpTo<IfStatementSyntax>();
            if (ifStatement == null)
            {
                return false;
            }

            var parentIfStatement = GetParentIf(ifStatement);
            if (parentIfStatement == null)
            {
                return false;
            }

            // The list holds the body of each if and else-if plus a final else body if there is
            // one; a chain without a final else still yields true when every listed body assigns.
            var branches = GetIfBranchesOfSameLevel(parentIfStatement);

            foreach (var ifNode in branches)
            {
                var isBlockSyntax = ifNode is BlockSyntax;

                var result = false;
                // Nested assignments are also returned here; the parent checks below keep only
                // those that are a statement of the branch itself.
                foreach (var assignment in ifNode.DescendantNodesAndSelf().OfType<AssignmentExpressionSyntax>())
                {
                    // In a block the assignment's parent is an expression statement whose parent
                    // is the block; in a body without braces the expression statement is the
                    // branch itself. In `if (a) { if (b) x = 1; } else x = 2;` the first branch
                    // fails this test, so the result is false.
                    if (isBlockSyntax)
                    {
                        if (assignment.Parent?.Parent != ifNode)
                        {
                            continue;
                        }
                    }
                    else if (assignment.Parent != ifNode)
                    {
                        continue;
                    }

                    if (SyntaxNodeUtils.AreNodesTheSameVariable(model, assignment.Left, variableToAssign))
                    {
                        result = true;
                        break;
                    }
                }

                // One branch without a direct assignment to the variable is enough to return
                // false.
                if (!result)
                {
                    return false;
                }
            }

            return true;

        }



        /// <summary>
        /// Follows the Else links down the chain: for `if (a) A else if (b) B else C` the result is
        /// A, B and C in that order.
        /// </summary>
        private List<SyntaxNode> GetIfBranchesOfSameLevel(IfStatementSyntax ifStatment)
        {
            List<SyntaxNode> branches = new List<SyntaxNode>();
            IfStatementSyntax currentIf = ifStatment;
            while (true)
            {
                branches.Add(currentIf.Statement);
                if (currentIf.Else != null)
                {
                    if (currentIf.Else.Statement is IfStatementSyntax elseIf)
                    {
                        currentIf = elseIf;
                    }
                    else
                    {
                        branches.Add(currentIf.Else.Statement);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            return branches;
        }

        /// <summary>
        /// Climbs while the if sits in an else clause, so starting at `if (b)` in `if (a) ... else
        /// if (b) ...` returns `if (a)`; an if outside any else clause is returned as it is.
        /// </summary>
        private IfStatementSyntax GetParentIf(IfStatementSyntax ifStatment)
        {
            var parIfStmnt = ifStatment;
            var parent = ifStatment.Parent;
            while (parent is ElseClauseSyntax)
            {
                parIfStmnt = parent.Parent as IfStatementSyntax;
                if (parIfStmnt == null)
                {
                    break;
                }
                parent = parIfStmnt.Parent;
            }

            if (parIfStmnt == null)
            {
                return null;
            }

            return parIfStmnt;
        }
    }
}
