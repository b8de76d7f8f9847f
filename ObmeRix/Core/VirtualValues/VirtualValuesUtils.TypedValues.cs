/*
 * Builds, finds and merges the abstract values that the analysis tracks for integer, string and
 * reference expressions. Each of the three kinds follows the same pattern. A private OrNull
 * resolver handles compile-time constants directly. For other expressions it either replays the
 * enclosing full expression through VirtualValuesEvaluator up to the requested node, or looks up a
 * variable already registered in the container. The public Get wrappers replace a null result with
 * a new unknown value, and their VisitInfoContainer overloads first find the right container
 * through VirtualValuesFinder; GetOrCreate uses direct lookup only and registers a new variable
 * when none exists. The container helpers at the end match variables across containers with
 * FindVirtualVariable and copy, add or merge their values.
 */
using System;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// Resolves an integer expression to a virtual value, or null. A constant of integer type
        /// becomes a new explicit constant, and a constant of any other type gives null. A
        /// non-constant goes through the count special case, through evaluation of the enclosing
        /// full expression when analyzeFullExpression is true, or through a direct search of
        /// container.IntegerVariables.
        /// </summary>
        private static IntegerVirtualValue GetIntegerVirtualValueOrNull(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            // The special type sets the type of a constant value and supplies the upper bound that
            // is applied to counts.
            var spec = model.GetTypeSymbol(expression).GetSpecialType();
            var constVal = model.GetConstantValue(expression);
            if (constVal.HasValue)
            {
                if (spec.IsIntegerType())
                {
                    var value = new IntegerVirtualValue(spec);
                    // When ConvertToInteger returns null, the constant is stored as 0 rather than
                    // left unknown.
                    value.SetConstant(constVal.Value.ConvertToInteger() ?? 0, contractType: ContractType.Explicit);
                    return value;
                }
            }
            else
            {
                // The cast below throws InvalidCastException unless every expression that
                // VirtualValuesCountHelper accepts is a member access.
                if (VirtualValuesCountHelper.IsSpecialCountCase(model, expression))
                {
                    var memberAccessExpression = (MemberAccessExpressionSyntax)expression;
                    // The receiver's reference value is resolved with the same
                    // analyzeFullExpression flag and token, so the count reflects what is known
                    // about the receiver at this point.
                    var referenceValue = GetReferenceVirtualValue(model, container, memberAccessExpression.Expression,
                        analyzeFullExpression, cancellationToken);
                    spec.GetMinAndMaxValues(out var minValue, out var maxValue);
                    // The method works on a clone of referenceValue.Count, not on the count
                    // itself. The clone's maximum is capped at the max that GetMinAndMaxValues
                    // reports for the expression's own type.
                    var intValue = referenceValue.Count.Clone(false);
                    intValue.RestrictMaxBound(maxValue);
                    return intValue;
                }

                IntegerVariable iVar = null;
                ExpressionSyntax fullExpression = null;
                // With analyzeFullExpression, the value comes from evaluating the enclosing
                // expression up to this node. Without it, only a variable already registered for
                // this expression is found, and nothing is evaluated.
                if (analyzeFullExpression)
                {
                    // The descend flags control how far outward GetFullExpression reaches. When it
                    // returns null, iVar stays null and the method returns null.
                    fullExpression = GetFullExpression(expression, descendOutOfInvocation, descendOutOfAssignment);
                    if (fullExpression != null)
                    {
                        // The expression is the stop node, and GetStopNodeVariable returns the
                        // IntegerVariable there. The two delegates are how it merges one variable
                        // into another: the first stores from & to into to, the second stores from
                        // | to.
                        var evaluator = new VirtualValuesEvaluator(model, fullExpression, expression, container, cancellationToken);
                        iVar = evaluator.GetStopNodeVariable<IntegerVariable>(
                            (from, to) => to.Value.CopyFrom(from.Value & to.Value),
                            (from, to) => to.Value.CopyFrom(from.Value | to.Value));
                    }
                }
                else
                {
                    iVar = FindVirtualVariable<IntegerVariable>(model, container.IntegerVariables, expression);
                }

                if (iVar != null)
                {
                    // In the direct-lookup branch fullExpression is still null, so it is computed
                    // here with the default descend flags before the reset check.
                    fullExpression ??= GetFullExpression(expression);
                    // A volatile expression has its found value reset to default, so no earlier
                    // knowledge about it is reported. Otherwise ResetByRefOutArguments receives
                    // the full expression, the stop node and the variable.
                    if (IsVolatile(model, expression)) iVar.Value.ResetToDefault();
                    else if (fullExpression != null) ResetByRefOutArguments(model, fullExpression, expression, iVar);
                    return iVar.Value;
                }
            }

            // Reached for constants that are not integers and whenever no variable was found.
            return null;
        }

        /// <summary>
        /// Gets the IntegerVirtualValue, returns null if it has no value
        /// </summary>
        public static IntegerVirtualValue GetIntegerVirtualValue(this SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, CancellationToken cancellationToken = default, bool descendOutOfInvocation = true,
            bool needToCheckBigInteger = false)
        {
            // The finder picks the container that holds the state at this expression, using the
            // caller's token.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, expression, cancellationToken);
            var value = GetIntegerVirtualValue(model, virtualValuesFinder.GetVirtualValuesContainer(expression), expression,
                cancellationToken: cancellationToken, descendOutOfInvocation: descendOutOfInvocation);
            // Only when needToCheckBigInteger is set does the resolved value also pass through
            // CheckConversionOverflow with the visit info.
            return needToCheckBigInteger ? CheckConversionOverflow(model, visitInfoContainer, expression, value, cancellationToken) : value;
        }
        /// <summary>
        /// Gets the IntegerVirtualValue, returns UnknownValue if it has no value
        /// </summary>
        public static IntegerVirtualValue GetIntegerVirtualValue(this SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var virtualValue = GetIntegerVirtualValueOrNull(model, container, expression, analyzeFullExpression, cancellationToken, descendOutOfInvocation, descendOutOfAssignment);
            if (virtualValue == null)
            {
                // The fallback is built only from the expression's special type, with no range or
                // bounds set, unlike the values made by CreateIntegerVirtualValue.
                virtualValue = new IntegerVirtualValue(model.GetTypeSymbol((ExpressionSyntax)expression).GetSpecialType());
            }
            return virtualValue;
        }

        public static IntegerVirtualValue GetOrCreateIntegerVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node,
            CancellationToken cancellationToken = default)
        {
            // Only expressions and variable declarators are accepted. Any other node, a
            // ParameterSyntax included, throws NotSupportedException.
            if (node is ExpressionSyntax expr)
            {
                return GetOrCreateIntegerVirtualValue(model, container, expr, cancellationToken);
            }
            else if (node is VariableDeclaratorSyntax decl)
            {
                // The declarator overload takes no token, so cancellationToken is not passed on
                // here.
                return GetOrCreateIntegerVirtualValue(model, container, decl);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or creates IntegerVirtualValue
        /// </summary>
        public static IntegerVirtualValue GetOrCreateIntegerVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression,
            CancellationToken cancellationToken = default)
        {
            // analyzeFullExpression is false, so only a variable already registered for this
            // expression is reused. An integer constant still yields a new constant value, and
            // that value is not added to the container.
            var value = GetIntegerVirtualValueOrNull(model, container, expression, false, cancellationToken);
            if (value == null)
            {
                // A missing variable is registered with the expression as its node and
                // GetOwner(expression) as its owner, so the next call with the same expression
                // finds it.
                value = CreateIntegerVirtualValue(model, container, expression, GetOwner(expression));
            }
            return value;
        }

        public static IntegerVirtualValue GetOrCreateIntegerVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
            VariableDeclaratorSyntax declarator)
        {
            // Declarators are looked up directly, with no constant handling and no evaluation, and
            // a newly created one gets a null owner.
            var variable = FindVirtualVariable<IntegerVariable>(model, container.IntegerVariables, declarator);
            var value = variable != null ? variable.Value : null;
            if (value == null)
            {
                value = CreateIntegerVirtualValue(model, container, declarator, null);
            }
            return value;
        }

        private static IntegerVirtualValue CreateIntegerVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node, ExpressionSyntax owner)
        {
            // A new value starts unconstrained within its type: both range and bounds are set to
            // the min and max that GetMinAndMaxValues reports for the node's special type. The
            // variable is added to the container before the value is returned.
            var spec = model.GetTypeSymbol(node).GetSpecialType();
            spec.GetMinAndMaxValues(out var min, out var max);
            var value = new IntegerVirtualValue(spec);
            value.SetRange(min, max);
            value.SetBounds(min, max);
            container.AddIntegerVariable(new IntegerVariable(node, owner, value));
            return value;
        }

        /// <summary>
        /// Follows the same steps as the integer resolver, without the count special case. A null
        /// literal, including one wrapped in the null-forgiving operator, becomes an explicit null
        /// constant. A string constant becomes an explicit constant with that text, and a constant
        /// of any other type gives null.
        /// </summary>
        private static StringVirtualValue GetStringVirtualValueOrNull(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var constVal = model.GetConstantValue(expression);
            if (constVal.HasValue)
            {
                // The null-literal test runs before the string-type test, so a null constant is
                // always recorded as a null constant.
                if (expression.SkipSuppressNullable().IsKind(SyntaxKind.NullLiteralExpression))
                {
                    var value = new StringVirtualValue();
                    value.AppendConstant(null, contractType: ContractType.Explicit);
                    return value;
                }
                if (model.GetTypeSymbol(expression).GetSpecialType() == SpecialType.System_String)
                {
                    var value = new StringVirtualValue();
                    value.AppendConstant((string)constVal.Value, contractType: ContractType.Explicit);
                    return value;
                }
            }
            else
            {
                StringVariable sVar = null;
                ExpressionSyntax fullExpression = null;
                if (analyzeFullExpression)
                {
                    fullExpression = GetFullExpression(expression, descendOutOfInvocation, descendOutOfAssignment);
                    if (fullExpression != null)
                    {
                        // The stop-node evaluation and the & and | merge delegates are the same as
                        // in the integer path.
                        var evaluator = new VirtualValuesEvaluator(model, fullExpression, expression, container, cancellationToken);
                        sVar = evaluator.GetStopNodeVariable<StringVariable>(
                            (from, to) => to.Value.CopyFrom(from.Value & to.Value),
                            (from, to) => to.Value.CopyFrom(from.Value | to.Value));
                    }
                }
                else
                {
                    sVar = FindVirtualVariable<StringVariable>(model, container.StringVariables, expression);
                }

                if (sVar != null)
                {
                    fullExpression ??= GetFullExpression(expression);
                    // A volatile string is reset with the parameterless ResetToDefault, as in the
                    // integer path.
                    if (IsVolatile(model, expression)) sVar.Value.ResetToDefault();
                    else if (fullExpression != null) ResetByRefOutArguments(model, fullExpression, expression, sVar);
                    return sVar.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the StringVirtualValue, returns null if it has no value
        /// </summary>
        public static StringVirtualValue GetStringVirtualValue(this SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, CancellationToken cancellationToken = default, bool descendOutOfInvocation = true)
        {
            // Unlike the integer overload, this finder always uses the walker's
            // TimeoutAndGlobalCancellationToken. The caller's cancellationToken reaches only the
            // evaluation that follows.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, expression,
                visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken);
            return GetStringVirtualValue(model, virtualValuesFinder.GetVirtualValuesContainer(expression), expression,
                cancellationToken: cancellationToken, descendOutOfInvocation: descendOutOfInvocation);
        }

        /// <summary>
        /// Gets the StringVirtualValue, returns UnknownValue if it has no value
        /// </summary>
        public static StringVirtualValue GetStringVirtualValue(this SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var value = GetStringVirtualValueOrNull(model, container, expression, analyzeFullExpression, cancellationToken, descendOutOfInvocation, descendOutOfAssignment);
            if (value == null)
            {
                // The fallback is a new, empty StringVirtualValue.
                value = new StringVirtualValue();
            }
            return value;
        }

        public static StringVirtualValue GetOrCreateStringVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node,
            CancellationToken cancellationToken = default)
        {
            if (node is ExpressionSyntax expr)
            {
                return GetOrCreateStringVirtualValue(model, container, expr, cancellationToken);
            }
            else if (node is VariableDeclaratorSyntax decl)
            {
                return GetOrCreateStringVirtualValue(model, container, decl);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or creates StringVirtualValue
        /// </summary>
        public static StringVirtualValue GetOrCreateStringVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression,
            CancellationToken cancellationToken = default)
        {
            // Direct lookup only, so a variable created here is keyed on the expression and owned
            // by GetOwner(expression).
            var value = GetStringVirtualValueOrNull(model, container, expression, false, cancellationToken);
            if (value == null)
            {
                value = CreateStringVirtualValue(model, container, expression, GetOwner(expression));
            }
            return value;
        }

        public static StringVirtualValue GetOrCreateStringVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, VariableDeclaratorSyntax declarator)
        {
            var variable = FindVirtualVariable<StringVariable>(model, container.StringVariables, declarator);
            var value = variable != null ? variable.Value : null;
            if (value == null)
            {
                value = CreateStringVirtualValue(model, container, declarator, null);
            }
            return value;
        }

        private static StringVirtualValue CreateStringVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node, ExpressionSyntax owner)
        {
            // A string variable is registered with a new StringVirtualValue that has no range or
            // content set first.
            var value = new StringVirtualValue();
            container.AddStringVariable(new StringVariable(node, owner, value));
            return value;
        }

        /// <summary>
        /// Resolves a reference value. Constants are split four ways: a null constant, a value-type
        /// constant, a string constant, and any other reference or nullable constant. A constant
        /// outside these cases gives null, and non-constants follow the same lookup or evaluation
        /// pattern as the other kinds.
        /// </summary>
        private static ReferenceVirtualValue GetReferenceVirtualValueOrNull(SemanticModelAdapter model, VirtualValuesContainer container,
            ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default, bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var type = model.GetTypeSymbol(expression);
            var spec = type.GetSpecialType();
            var constVal = model.GetConstantValue(expression);
            if (constVal.HasValue)
            {
                if (constVal.Value == null)
                {
                    // A null constant also records the expression itself as the contract
                    // expression.
                    return new ReferenceVirtualValue(true, contractExpression: expression, contractType: ContractType.Explicit);
                }

                // A constant of a value type is given false as the constructor's first argument,
                // with an explicit contract.
                if (type is { IsValueType: true })
                {
                    return new ReferenceVirtualValue(false, contractType: ContractType.Explicit);
                }

                if (spec == SpecialType.System_String)
                {
                    var stringVal = constVal.Value as string;
                    var countValue = new IntegerVirtualValue(SpecialType.System_Int64);
                    // The count is the string's length as an Int64, so "abc" gives 3 and "" gives
                    // 0.
                    countValue.SetConstant(stringVal?.Length ?? 0, contractType: ContractType.Explicit);
                    var value = new ReferenceVirtualValue(false, contractType: ContractType.Explicit);
                    value.Count.CopyFrom(countValue);
                    // A constant join records where its parts meet without a separator.
                    if (expression is BinaryExpressionSyntax join && join.IsKind(SyntaxKind.AddExpression)
                        && BelraVex.ObmeRix.Core.Utils.IncorrectConcatenationUtils.IsIncorrectConcatenationOfConstant(join.Left, join.Right, model, container, out var valueAtSite))
                        value.AppendOrigin(join, OriginType.ConcatenationWithoutSeparator, valueAtSite as ReferenceVirtualValue ?? value);
                    return value;
                }

                if (type.IsReferenceTypeOrNullable())
                {
                    // Null constants have already returned above, so the flag passed here is
                    // false.
                    return new ReferenceVirtualValue(constVal.Value == null, contractType: ContractType.Explicit);
                }
            }
            else
            {
                ReferenceVariable rVar = null;
                ExpressionSyntax fullExpression = null;
                if (analyzeFullExpression)
                {
                    // A non-nullable boolean or integer expression is answered with an explicit
                    // value built with false, and it is not evaluated. This shortcut applies only
                    // when analyzeFullExpression is true.
                    if (!type.IsReferenceTypeOrNullable() && (spec == SpecialType.System_Boolean || spec.IsIntegerType()))
                    {
                        return new ReferenceVirtualValue(false, contractType: ContractType.Explicit);
                    }

                    fullExpression = GetFullExpression(expression, descendOutOfInvocation, descendOutOfAssignment);
                    if (fullExpression != null)
                    {
                        // Merges with & like the other kinds, but first reads LastAccessNode and
                        // LastNullCheck from both sides, because CopyFrom overwrites the target's.
                        // Each is then set to the node that GetLastOfNodes picks from the two, so
                        // the latest access and the latest null check are both kept.
                        void from2to(ReferenceVariable from, ReferenceVariable to)
                        {
                            var fromLastAccessNode = from.Value.LastAccessNode;
                            var toLastAccessNode = to.Value.LastAccessNode;
                            var fromLastNullCheck = from.Value.LastNullCheck;
                            var toLastNullCheck = to.Value.LastNullCheck;
                            to.Value.CopyFrom(from.Value & to.Value);
                            to.Value.LastAccessNode = GetLastOfNodes(fromLastAccessNode, toLastAccessNode);
                            to.Value.LastNullCheck = GetLastOfNodes(fromLastNullCheck, toLastNullCheck);
                        }
                        // The same as from2to, except the copied value is from | to.
                        void to2from(ReferenceVariable from, ReferenceVariable to)
                        {
                            var fromLastAccessNode = from.Value.LastAccessNode;
                            var toLastAccessNode = to.Value.LastAccessNode;
                            var fromLastNullCheck = from.Value.LastNullCheck;
                            var toLastNullCheck = to.Value.LastNullCheck;
                            to.Value.CopyFrom(from.Value | to.Value);
                            to.Value.LastAccessNode = GetLastOfNodes(fromLastAccessNode, toLastAccessNode);
                            to.Value.LastNullCheck = GetLastOfNodes(fromLastNullCheck, toLastNullCheck);
                        }

                        var evaluator = new VirtualValuesEvaluator(model, fullExpression, expression, container, cancellationToken);
                        rVar = evaluator.GetStopNodeVariable<ReferenceVariable>(from2to, to2from);
                    }
                }
                else
                {
                    rVar = FindVirtualVariable<ReferenceVariable>(model, container.ReferenceVariables, expression);
                }

                if (rVar != null)
                {
                    fullExpression ??= GetFullExpression(expression);
                    // A volatile reference is reset with ResetToDefault(false, false, false,
                    // true), not with the parameterless reset used for integers and strings.
                    if (IsVolatile(model, expression)) rVar.Value.ResetToDefault(false, false, false, true);
                    else if (fullExpression != null) ResetByRefOutArguments(model, fullExpression, expression, rVar);
                    return rVar.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the ReferenceVirtualValue, returns null if it has no value
        /// </summary>
        public static ReferenceVirtualValue GetReferenceVirtualValue(this SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, bool descendOutOfInvocation = true)
        {
            // The walker's combined token is used both for finding the container and for the
            // evaluation.
            var token = visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken;
            return GetReferenceVirtualValue(model, visitInfoContainer, expression, token, descendOutOfInvocation);
        }

        /// <summary>
        /// Gets the ReferenceVirtualValue, returns null if it has no value
        /// </summary>
        public static ReferenceVirtualValue GetReferenceVirtualValue(this SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, CancellationToken cancellationToken, bool descendOutOfInvocation = true)
        {
            // This finder uses the given token, unlike the string overload, which always uses the
            // walker's.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, expression, cancellationToken);
            return GetReferenceVirtualValue(model, virtualValuesFinder.GetVirtualValuesContainer(expression), expression, cancellationToken: cancellationToken,
                descendOutOfInvocation: descendOutOfInvocation);
        }

        /// <summary>
        /// Gets the ReferenceVirtualValue, returns UnknownValue if it has no value
        /// </summary>
        public static ReferenceVirtualValue GetReferenceVirtualValue(this SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var value = GetReferenceVirtualValueOrNull(model, container, expression, analyzeFullExpression, cancellationToken, descendOutOfInvocation, descendOutOfAssignment);
            if (value == null)
            {
                // The fallback is a default-constructed ReferenceVirtualValue.
                value = new ReferenceVirtualValue();
            }
            return value;
        }

        public static ReferenceVirtualValue GetOrCreateReferenceVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node,
            CancellationToken cancellationToken = default)
        {
            if (node is ExpressionSyntax expr)
            {
                return GetOrCreateReferenceVirtualValue(model, container, expr, cancellationToken);
            }
            else if (node is VariableDeclaratorSyntax decl)
            {
                return GetOrCreateReferenceVirtualValue(model, container, decl);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or creates ReferenceVirtualValue
        /// </summary>
        public static ReferenceVirtualValue GetOrCreateReferenceVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax expression,
            CancellationToken cancellationToken = default)
        {
            // Direct lookup only. A missing variable is registered under the expression, with
            // GetOwner(expression) as its owner.
            var value = GetReferenceVirtualValueOrNull(model, container, expression, false, cancellationToken);
            if (value == null)
            {
                value = CreateReferenceVirtualValue(model, container, expression, GetOwner(expression));
            }
            return value;
        }

        public static ReferenceVirtualValue GetOrCreateReferenceVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, VariableDeclaratorSyntax declarator)
        {
            var variable = FindVirtualVariable<ReferenceVariable>(model, container.ReferenceVariables, declarator);
            var value = variable != null ? variable.Value : null;
            if (value == null)
            {
                value = CreateReferenceVirtualValue(model, container, declarator, null);
            }
            return value;
        }

        /// <summary>
        /// Parameters can be handled only through this overload, because the SyntaxNode dispatcher
        /// throws for them. A new parameter variable gets a null owner.
        /// </summary>
        public static ReferenceVirtualValue GetOrCreateReferenceVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, ParameterSyntax node)
        {
            var variable = FindVirtualVariable<ReferenceVariable>(model, container.ReferenceVariables, node);
            var value = variable != null ? variable.Value : null;
            if (value == null)
            {
                value = CreateReferenceVirtualValue(model, container, node, null);
            }
            return value;
        }

        private static ReferenceVirtualValue CreateReferenceVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container, SyntaxNode node, ExpressionSyntax owner)
        {
            // Registers a default-constructed ReferenceVirtualValue for the node.
            var value = new ReferenceVirtualValue();
            container.AddReferenceVariable(new ReferenceVariable(node, owner, value));
            return value;
        }

        /// <summary>
        /// Folds flags from a loop body's container back into the outer container. For each
        /// variable in from that has a match in to, Assigned is OR-ed in. Variables found only in
        /// from are not added.
        /// </summary>
        public static void CopyAssignedContainersAfterLoop(SemanticModelAdapter model, VirtualValuesContainer from,
            VirtualValuesContainer to, bool preserveToContainerLastChecks = false)
        {
            foreach (var fromVar in from)
            {
                var toVar = FindVirtualVariable(model, to, fromVar);
                if (toVar != null)
                {
                    toVar.GetValue().Assigned |= fromVar.GetValue().Assigned;
                    if (toVar is ReferenceVariable toRVar)
                    {
                        // The cast throws InvalidCastException if a reference variable in to is
                        // ever matched to a variable of another kind in from.
                        var fromRVar = (ReferenceVariable)fromVar;
                        toRVar.Value.ReAssigned |= fromRVar.Value.ReAssigned;
                        // Keeps the later of the two last access nodes and the later of the two
                        // last null checks. setToNullCondition follows whether the loop
                        // re-assigned the variable, and rewriteCondition is off when
                        // preserveToContainerLastChecks is set.
                        SetLastOfNodes(toRVar, GetLastOfNodes(toRVar.Value.LastAccessNode, fromRVar.Value.LastAccessNode),
                            GetLastOfNodes(toRVar.Value.LastNullCheck, fromRVar.Value.LastNullCheck), setToNullCondition: fromRVar.Value.ReAssigned,
                            rewriteCondition: !preserveToContainerLastChecks);
                    }
                }
            }
        }

        public static void CopyVirtualValuesContainers(SemanticModelAdapter model, VirtualValuesContainer from, VirtualValuesContainer to,
            bool copyAssignments = false, bool copyAssignedOnly = false, bool skipOwnerNotNull = false)
        {
            CopyVirtualValuesContainers(model, from.AllVariables, to, copyAssignments, copyAssignedOnly, skipOwnerNotNull);
        }

        /// <summary>
        /// Variables with the OwnerNotNull contract are skipped when skipOwnerNotNull is set. A
        /// matched variable is overwritten unless copyAssignedOnly is set and the source was not
        /// assigned. An unmatched variable is always added as a clone, whatever copyAssignedOnly
        /// says.
        /// </summary>
        public static void CopyVirtualValuesContainers(SemanticModelAdapter model, List<IVirtualVariable> from, VirtualValuesContainer to,
            bool copyAssignments = false, bool copyAssignedOnly = false, bool skipOwnerNotNull = false)
        {
            foreach (var fromVar in from)
            {
                if (!skipOwnerNotNull || fromVar.GetValue().ContractType != ContractType.OwnerNotNull)
                {
                    var toVar = FindVirtualVariable(model, to, fromVar);
                    if (toVar != null)
                    {
                        if (!copyAssignedOnly || fromVar.GetValue().Assigned)
                        {
                            // copyAssignments is passed through, and the third argument of
                            // CopyFrom is always true.
                            toVar.GetValue().CopyFrom(fromVar.GetValue(), copyAssignments, true);
                            toVar.GetValue().Parent = fromVar.GetValue(); // just for proper finding links in the parent's path
                        }
                    }
                    else to.Add(fromVar.Clone());
                }
            }
            // Member values are synced once, after all copies and additions are done.
            to.SyncMemberValues(model);
        }

        public static void AddAbsentVariablesToContainer(SemanticModelAdapter model, VirtualValuesContainer container,
            List<IVirtualVariable> variables)
        {
            foreach (var variable in variables)
            {
                // Variables already present in the container are left untouched. Only missing ones
                // are cloned in.
                if (FindVirtualVariable(model, container, variable) == null) container.Add(variable.Clone());
            }
        }

        public static VirtualValuesContainer MergeMultipleContainers(IEnumerable<VirtualValuesContainer> containers,
            SemanticModelAdapter model, bool mergeAssigned, bool initializeWithDefault = false, bool ensureVariables = false)
        {
            // The result is always a new container, so an empty sequence returns an empty
            // container. The inputs are merged into it in order, and mergeAssigned and
            // ensureVariables are passed to every merge.
            var container = new VirtualValuesContainer();
            var isFirst = true;
            foreach (var curContainer in containers)
            {
                // The first merge always runs with initializeWithDefault false, and only the later
                // merges use the caller's value. For example, with three containers and
                // initializeWithDefault true, the flags are false, true, true.
                MergeVirtualValuesContainers(model, curContainer, container, isFirst ? false : initializeWithDefault, mergeAssigned,
                    ensureVariables: ensureVariables);
                isFirst = false;
            }

            return container;
        }
    }
}
