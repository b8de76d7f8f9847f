/*
 * Static helpers that answer reachability questions about C# syntax using tracked virtual values.
 * IsJumpStatement decides whether control can leave the end of a statement normally. It recurses
 * through blocks, branches, switch, try and wrapper statements, and into the bodies of invoked
 * methods, guarded by a shared stack of method symbols. IsSwitchSectionReachable weighs case
 * labels against the tracked values of the switch expression and returns true, false or null.
 * IsVariableComparedToZero combines range tests with a scan of comparisons that calls
 * IsZeroCheckVirtualValue, whose finder-based overload builds the variable list and delegates to
 * the list-based one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// Returns true when the statement cannot complete normally, so code after it is
        /// unreachable. The kind-only overload recognises direct jumps; this overload handles
        /// compound statements by recursing into the parts that decide it. Every path through the
        /// loop body returns, so the loop runs at most once and acts as an if.
        /// </summary>
        public static bool IsJumpStatement(this SemanticModelAdapter model, StatementSyntax statement, JumpKind jumpKind = JumpKind.AllJumps)
        {
            // A null statement is treated as one that falls through.
            if (statement == null)
            {
                return false;
            }

            var syntaxKind = statement.Kind();

            while (!IsJumpStatement(syntaxKind, jumpKind))
            {
                switch (syntaxKind)
                {
                    case SyntaxKind.Block:
                        var block = statement as BlockSyntax;

                        if (block == null)
                        {
                            break;
                        }

                        // An empty block falls through, so the break leads to the final return
                        // false.
                        List<StatementSyntax> blockStatements = block.Statements.ToList();

                        if (blockStatements.Count <= 0)
                        {
                            break;
                        }

                        // In inter-procedural mode the block is a callee body. Any return
                        // statement in it, outside anonymous functions (whose bodies the predicate
                        // keeps the search from entering), means the call can return to the
                        // caller, so the call is not a jump. For example, a callee body of { if
                        // (x) return; throw e; } yields false.
                        if (jumpKind == JumpKind.InterProceduralJumps &&
                            blockStatements.Any(blockStatement => blockStatement.DescendantNodesAndSelf(desc => !(desc is AnonymousFunctionExpressionSyntax)).Any(decs => decs.Kind() == SyntaxKind.ReturnStatement)))
                        {
                            return false;
                        }

                        // Only the last statement decides. A trailing empty statement is skipped
                        // when something precedes it, so { return; ; } still counts as a jump.
                        StatementSyntax lastStatement = blockStatements[blockStatements.Count - 1];

                        if (lastStatement.Kind() == SyntaxKind.EmptyStatement && blockStatements.Count > 1)
                        {
                            lastStatement = blockStatements[blockStatements.Count - 2];
                        }

                        return IsJumpStatement(model, lastStatement, jumpKind);
                    case SyntaxKind.IfStatement:
                        var ifStatement = statement as IfStatementSyntax;

                        // An if without an else can always fall through, so it only counts when
                        // both branches jump.
                        if (ifStatement == null || ifStatement.Else == null)
                        {
                            break;
                        }

                        if (IsJumpStatement(model, ifStatement.Statement, jumpKind))
                        {
                            return IsJumpStatement(model, ifStatement.Else.Statement, jumpKind);
                        }

                        break;
                    case SyntaxKind.SwitchStatement:
                        var switchStatement = statement as SwitchStatementSyntax;

                        if (switchStatement == null)
                        {
                            break;
                        }

                        // The switch jumps only if a default label exists and every section ends
                        // in a jump other than break. A break leaves the switch and continues
                        // after it, and without a default an unmatched value skips every section.
                        var containsDefaultSection = false;

                        foreach (SwitchSectionSyntax section in switchStatement.Sections)
                        {
                            foreach (SwitchLabelSyntax label in section.Labels)
                            {
                                if (label.Kind() == SyntaxKind.DefaultSwitchLabel)
                                {
                                    containsDefaultSection = true;
                                }
                            }

                            StatementSyntax lastSectionStatement = section.Statements.LastOrDefault();

                            // A section with no statements, or one ending in break or in a
                            // statement that can fall through, lets control continue after the
                            // switch.
                            if (lastSectionStatement == null ||
                                lastSectionStatement.Kind() == SyntaxKind.BreakStatement ||
                                !IsJumpStatement(model, lastSectionStatement, jumpKind))
                            {
                                return false;
                            }
                        }

                        return containsDefaultSection;
                    case SyntaxKind.TryStatement:
                        var tryStatement = statement as TryStatementSyntax;

                        if (tryStatement == null)
                        {
                            break;
                        }

                        // A finally block that always jumps overrides whatever the try and catch
                        // blocks do.
                        var finallyClause = tryStatement.Finally;

                        if (finallyClause != null && IsJumpStatement(model, finallyClause.Block, jumpKind))
                        {
                            return true;
                        }

                        // Otherwise the try block and every catch block must jump; a try with no
                        // catches needs only its try block.
                        if (IsJumpStatement(model, tryStatement.Block, jumpKind))
                        {
                            foreach (var @catch in tryStatement.Catches)
                            {
                                if (!IsJumpStatement(model, @catch.Block, jumpKind))
                                {
                                    return false;
                                }
                            }

                            return true;
                        }

                        break;
                    // Checked, labeled, lock and using statements complete exactly when their
                    // inner statement or block does, so each delegates to it.
                    case SyntaxKind.CheckedStatement:
                        var checkedStatement = statement as CheckedStatementSyntax;

                        if (checkedStatement == null)
                        {
                            break;
                        }

                        return IsJumpStatement(model, checkedStatement.Block, jumpKind);
                    case SyntaxKind.LabeledStatement:
                        var labledStatement = statement as LabeledStatementSyntax;

                        if (labledStatement == null)
                        {
                            break;
                        }

                        return IsJumpStatement(model, labledStatement.Statement, jumpKind);
                    case SyntaxKind.LockStatement:
                        var lockStatement = statement as LockStatementSyntax;

                        if (lockStatement == null)
                        {
                            break;
                        }

                        return IsJumpStatement(model, lockStatement.Statement, jumpKind);
                    case SyntaxKind.UsingStatement:
                        var usingStatement = statement as UsingStatementSyntax;

                        if (usingStatement == null)
                        {
                            break;
                        }

                        return IsJumpStatement(model, usingStatement.Statement, jumpKind);
                    case SyntaxKind.ExpressionStatement:
                        var expression = ((ExpressionStatementSyntax)statement).Expression;

                        // Only an expression statement that is a plain invocation can be a jump
                        // here; other expressions fall through.
                        if (expression == null || expression.Kind() != SyntaxKind.InvocationExpression)
                        {
                            break;
                        }

                        // A call annotated as an assert failure is treated as never returning.
                        var annotation = model.GetMethodAnnotation((InvocationExpressionSyntax)expression);

                        if (annotation != null && annotation.IsAssertFail)
                        {
                            return true;
                        }

                        var methodSymbol = model.GetSymbol(expression);

                        // Methods already on the stack are skipped, which stops endless recursion
                        // through recursive or mutually recursive calls; such a call ends as
                        // false.
                        if (methodSymbol != null && !_jumpInterproceduralAnalysisStack.Value.Any(stackedSymbol => stackedSymbol.EqualsSymbol(methodSymbol)))
                        {
                            // The callee body is a block or an arrow expression clause; any other
                            // result is not examined and the call counts as falling through.
                            var body = GetBodyForExpression(model, expression, false, out _, out _, out _);
                            var bodyBlock = body as BlockSyntax;

                            if (bodyBlock != null)
                            {
                                var result = false;

                                try
                                {
                                    // The symbol is pushed before recursing and popped in finally,
                                    // so the stack stays balanced even if the analysis throws. The
                                    // callee is checked in inter-procedural mode whatever jumpKind
                                    // the caller passed.
                                    _jumpInterproceduralAnalysisStack.Value.Push(methodSymbol);

                                    result = IsJumpStatement(model, bodyBlock, JumpKind.InterProceduralJumps);

                                    return result;
                                }
                                finally
                                {
                                    _jumpInterproceduralAnalysisStack.Value.Pop();
                                }
                            }

                            var bodyExpressionClause = body as ArrowExpressionClauseSyntax;

                            if (bodyExpressionClause != null)
                            {
                                // For an expression-bodied callee only the syntax kind of its
                                // expression is tested; calls inside it are not followed.
                                return IsJumpStatement(bodyExpressionClause.Expression.Kind(), JumpKind.InterProceduralJumps);
                            }
                        }

                        break;
                }

                // Kinds with no case above, and cases that break, end here as statements that can
                // fall through.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the called symbol is declared in source and the target of the
        /// call is fixed at compile time. A base.M() call always binds to that exact member. Any
        /// other call form, including a plain identifier call, also qualifies if the member is
        /// sealed, its containing symbol is sealed, or it is neither virtual nor override. A symbol
        /// without source declarations, or a null symbol, gives false.
        /// </summary>
        public static bool IsMethodValidForInterProceduralAnalysis(this ExpressionSyntax invokingExpression, ISymbol interprocNodeSymbol)
        {
            if (interprocNodeSymbol != null && interprocNodeSymbol.DeclaringSyntaxReferences.Any())
            {
                var memberAccessExpression = invokingExpression as MemberAccessExpressionSyntax;

                if (memberAccessExpression == null || !(memberAccessExpression.Expression is BaseExpressionSyntax))
                {
                    return interprocNodeSymbol.IsSealed ||
                           (interprocNodeSymbol.ContainingSymbol?.IsSealed ?? false) ||
                           !interprocNodeSymbol.IsVirtual && !interprocNodeSymbol.IsOverride;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the section is certainly reached, false when no tracked value can
        /// match it, and null when this cannot be decided. The tracked variables of the switch
        /// expression are split by kind, and each label is compared against the list of its kind. A
        /// default label or a pattern label makes the result unknown at once.
        /// </summary>
        public static bool? IsSwitchSectionReachable(SemanticModelAdapter model, SwitchSectionSyntax switchSection, List<IVirtualVariable> expressionVars)
        {
            bool? result = null;

            // lookingForEquivalence becomes true once a label lies inside every tracked range; a
            // later label outside the ranges then can no longer make the result false.
            // foundNumbers gathers every integer label value for the combined check after the
            // loop.
            var lookingForEquivalence = false;
            var foundNumbers = new List<object>();

            List<ReferenceVariable> referenceVariables = expressionVars.OfType<ReferenceVariable>().ToList();
            List<IntegerVariable> integerVariables = expressionVars.OfType<IntegerVariable>().ToList();
            List<StringVariable> stringVariables = expressionVars.OfType<StringVariable>().ToList();

            foreach (SwitchLabelSyntax label in switchSection.Labels)
            {
                if (!(label is CaseSwitchLabelSyntax caseLabel))
                {
                    return null;
                }

                // For case null, every reference variable being null means reached and every one
                // being non-null means not reached. Mixed or unknown nullness, or no reference
                // variables at all, gives null.
                if (caseLabel.Value.Kind() == SyntaxKind.NullLiteralExpression)
                {
                    var hasReferenceVariables = referenceVariables.Any();

                    if (hasReferenceVariables && referenceVariables.All(refVar => refVar.Value.IsNull == true))
                    {
                        result = true;

                        continue;
                    }

                    if (hasReferenceVariables && referenceVariables.All(var => var.Value.IsNull == false))
                    {
                        result = false;

                        continue;
                    }

                    return null;
                }

                // Character, numeric and member-access labels are compared as BigInteger through
                // their string form. A char is first widened to int so that it compares by its
                // numeric code. Labels without a constant value, or whose text does not parse, are
                // skipped.
                if (caseLabel.Value.Kind() == SyntaxKind.CharacterLiteralExpression ||
                    caseLabel.Value.Kind() == SyntaxKind.NumericLiteralExpression ||
                    caseLabel.Value.Kind() == SyntaxKind.SimpleMemberAccessExpression)
                {
                    var constantValue = model.GetConstantValue(caseLabel.Value);

                    if (!constantValue.HasValue)
                    {
                        continue;
                    }

                    object constValue = constantValue.Value;

                    if (constValue is char)
                    {
                        constValue = (int)(char)constValue;
                    }

                    if (!BigInteger.TryParse(constValue.ToString(), out var integerValue))
                    {
                        continue;
                    }

                    var hasIntegerVariables = integerVariables.Any();

                    foundNumbers.Add(integerValue);

                    // A number outside every integer variable's range makes the section
                    // unreachable unless an earlier label already matched. A number inside every
                    // range makes it possible, and certain when each variable holds a single
                    // value. For example, with x in [1,5], case 7 sets false, and a following case
                    // 3 resets the result to null.
                    if (hasIntegerVariables && integerVariables.All(var => !var.Value.IsInRange(integerValue)) && !lookingForEquivalence)
                    {
                        result = false;
                    }
                    else if (hasIntegerVariables && integerVariables.All(var => var.Value.IsInRange(integerValue)))
                    {
                        lookingForEquivalence = true;

                        if (result == false)
                        {
                            result = null;
                        }

                        if (integerVariables.All(var => var.Value.IsSingleValue))
                        {
                            result = true;
                        }
                    }
                    else if (hasIntegerVariables && switchSection.Labels.Count > 1)
                    {
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (caseLabel.Value.Kind() == SyntaxKind.StringLiteralExpression)
                {
                    var constantValue = model.GetConstantValue(caseLabel.Value);

                    if (!constantValue.HasValue)
                    {
                        continue;
                    }

                    object constValue = constantValue.Value;

                    if (!(constValue is string stringValue))
                    {
                        continue;
                    }

                    var hasStringVariables = stringVariables.Any();

                    // String labels follow the same rules as numbers: absent from every variable's
                    // value set means false, present in every set means possible, and certain when
                    // each set holds exactly one string.
                    if (hasStringVariables && stringVariables.All(var => !var.Value.HasValue(stringValue)) && !lookingForEquivalence)
                    {
                        result = false;
                    }
                    else if (hasStringVariables && stringVariables.All(var => var.Value.HasValue(stringValue)))
                    {
                        lookingForEquivalence = true;

                        if (result == false)
                        {
                            result = null;
                        }

                        if (stringVariables.All(var => var.Value.Values.Count == 1))
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    continue;
                }
            }

            // If the labels left the result undecided, the section is still certain when the
            // single integer variable's values all appear among the label numbers. The labels'
            // constants are appended to a CopyAsDefault copy, and the variable is compared against
            // it. For example, a variable holding exactly 2 or 4, with labels case 2: case 4:,
            // stays null through the loop and becomes true here.
            if (!result.HasValue && foundNumbers.Count > 1 && integerVariables.CountEqualTo(1))
            {
                var virtValue = integerVariables.Single().Value;
                var virtValueWithEveryNumber = virtValue.CopyAsDefault();

                foreach (object number in foundNumbers)
                {
                    if (!(number is BigInteger integer))
                    {
                        return null;
                    }

                    virtValueWithEveryNumber.AppendConstant(integer);
                }

                if (virtValueWithEveryNumber.Equals(virtValue, true) || virtValue.IsSubsetOf(virtValueWithEveryNumber))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false when the node is evaluated only on some paths of its surrounding
        /// expression or statement. That covers being under a conditional access or a ternary,
        /// being one of a for loop's incrementor expressions, lying within a do loop's condition,
        /// or being under a query expression.
        /// </summary>
        public static bool IsMethodAlwaysExecuted(this SyntaxNode node)
        {
            var result = true;

            foreach (SyntaxNode ancestor in node.Ancestors())
            {
                if (ancestor is ConditionalAccessExpressionSyntax ||
                    ancestor is ConditionalExpressionSyntax ||
                    ancestor is ForStatementSyntax forStatement && forStatement.Incrementors.Contains(node) ||
                    ancestor is DoStatementSyntax doStatement && doStatement.Condition.Contains(node) ||
                    ancestor is QueryExpressionSyntax)
                {
                    result = false;
                }
            }

            if (result)
            {
                // Also false when the node is inside the right operand of any binary expression,
                // such as b.M() in a && b.M(). The ancestor walk stops at an anonymous method
                // expression or a local function statement, so binary expressions outside those
                // bodies are not considered.
                result = node
                             .Ancestors()
                             .TakeWhile(anc => !(anc is AnonymousMethodExpressionSyntax || anc is LocalFunctionStatementSyntax))
                             .LastOrDefault(anc => anc is BinaryExpressionSyntax binaryExpr && binaryExpr.Right.Contains(node)) == null;
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the expression's tracked integer value is exactly the single
        /// value 0. If the expression itself yields variables with isVariableAssigned set, those
        /// replace the list passed in. A null list, or no matching integer variable, gives false.
        /// </summary>
        public static bool IsZeroCheckVirtualValue(SemanticModelAdapter model, List<IVirtualVariable> virtualVariables, ExpressionSyntax expression)
        {
            if (expression == null)
            {
                return false;
            }

            var expressionVariables = GetVariablesFromConstantExpression(expression, model, out var isVariableAssigned);

            if (isVariableAssigned)
            {
                virtualVariables = expressionVariables;
            }

            if (virtualVariables == null)
            {
                return false;
            }

            IntegerVirtualValue integerVirtualVariable = FindVirtualVariable<IntegerVariable>(model, virtualVariables.OfType<IntegerVariable>(), expression)?.Value;

            if (integerVirtualVariable == null)
            {
                return false;
            }

            return integerVirtualVariable.IsSingleValue && integerVirtualVariable.IsInPreciseRange(0);
        }

        public static bool IsZeroCheckVirtualValue(SemanticModelAdapter model, VisitInfoContainer parentContainer, ExpressionSyntax expression)
        {
            if (expression == null)
            {
                return false;
            }

            // Collects the virtual values visible at the expression, under the walker's timeout
            // and cancellation token, and delegates to the list-based overload. AllVariables must
            // really be a List, or the explicit cast throws.
            var vvFinder = VirtualValuesFinder.Create(model, parentContainer, expression, parentContainer.Walker.TimeoutAndGlobalCancellationToken);
            List<IVirtualVariable> virtVars = (List<IVirtualVariable>)vvFinder.GetVirtualValuesContainer(expression).AllVariables;

            return IsZeroCheckVirtualValue(model, virtVars, expression);
        }

        /// <summary>
        /// Tells whether a variable's default range begins at zero. Reference variables, whose
        /// tracked count is used, and the special count cases do. So do the unsigned integral types
        /// byte, ushort, uint and ulong. Signed types and an unresolved type give false.
        /// </summary>
        public static bool IsValueDefaultRangeStartsFromZero(SemanticModelAdapter model, IVirtualVariable variableToCheck)
        {
            if (variableToCheck is ReferenceVariable)
            {
                return true;
            }

            if (VirtualValuesCountHelper.IsSpecialCountCase(model, variableToCheck.GetNode()))
            {
                return true;
            }

            ITypeSymbol typeSymbol = model.GetTypeSymbol(variableToCheck.GetNode());

            if (typeSymbol == null)
            {
                return false;
            }

            return typeSymbol.SpecialType == SpecialType.System_Byte ||
                   typeSymbol.SpecialType == SpecialType.System_UInt16 ||
                   typeSymbol.SpecialType == SpecialType.System_UInt32 ||
                   typeSymbol.SpecialType == SpecialType.System_UInt64;
        }

        public static bool IsVariableComparedToZero(SemanticModelAdapter model, SyntaxNode condition, List<IVirtualVariable> virtualValues, IVirtualVariable variableToCheck)
        {
            bool startsFromZero = IsValueDefaultRangeStartsFromZero(model, variableToCheck);
            // For a reference variable the tracked Count value is examined instead of the
            // reference itself.
            IntegerVirtualValue integerValue = variableToCheck is ReferenceVariable referenceVariable
                                                   ? referenceVariable.Value.Count
                                                   : variableToCheck.GetValue() as IntegerVirtualValue;

            // A missing value or one still in a default range carries no zero information; the
            // null case also returns false, because null is not equal to false.
            if (integerValue?.IsOneOfDefaultRanges() != false)
            {
                return false;
            }

            List<IntegerRange> integerRanges = integerValue.GetRanges();

            // For a type whose range does not naturally start at zero, a single range bounded by
            // 0, such as [0,10] for an int, shows that a zero comparison narrowed it.
            if (!startsFromZero && integerRanges.Count == 1)
            {
                IntegerRange virtualOnlyRange = integerRanges.Single();
                
                if (virtualOnlyRange.Low == 0 || virtualOnlyRange.High == 0)
                {
                    return true;
                }
            }

            if (!startsFromZero || integerRanges.Count == 1)
            {
                // A range containing 0 also counts when its low end is not the value's minimum and
                // its high end is not a default-range border. For example, an int with ranges
                // [-10,-2] and [-1,4] matches through [-1,4], provided 4 is not such a border.
                if (integerRanges.Any(x => x.Contains(0) && x.Low != integerValue.GetMinValue() && !IntegerVirtualValue.IsOneOfDefaultRangesBorder(x.High)))
                {
                    return true;
                }
            }

            // When the ranges are not conclusive, the condition is scanned for comparisons that
            // have the variable on one side. For a reference variable the parent of its node is
            // matched.
            var binaryExpressions = condition.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>();
            SyntaxNode variableNode = variableToCheck is ReferenceVariable ? variableToCheck.GetNode().Parent : variableToCheck.GetNode();

            foreach (BinaryExpressionSyntax expr in binaryExpressions)
            {
                switch (expr.Kind())
                {
                    case SyntaxKind.EqualsExpression:
                    case SyntaxKind.NotEqualsExpression:
                    case SyntaxKind.LessThanExpression:
                    case SyntaxKind.LessThanOrEqualExpression:
                    case SyntaxKind.GreaterThanExpression:
                    case SyntaxKind.GreaterThanOrEqualExpression:
                        // Both sides are stripped of parentheses and casts before matching, so
                        // (int)x == 0 and 0 < x are both found. The other side must be a zero
                        // literal or an expression whose tracked value is exactly 0.
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(model, expr.Right.SkipParenthesizeAndCast(), variableNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                        {
                            if (expr.Left.IsZeroLiteral() || IsZeroCheckVirtualValue(model, virtualValues, expr.Left))
                            {
                                return true;
                            }
                        }
                        else if (SyntaxNodeUtils.AreNodesTheSameVariable(model, expr.Left.SkipParenthesizeAndCast(), variableNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                        {
                            if (expr.Right.IsZeroLiteral() || IsZeroCheckVirtualValue(model, virtualValues, expr.Right))
                            {
                                return true;
                            }
                        }
                        break;
                    // Non-comparison binary expressions, such as && or +, are ignored, although
                    // their operands are still visited as separate descendants.
                    default:
                        continue;
                }
            }

            return false;
        }
    }
}
