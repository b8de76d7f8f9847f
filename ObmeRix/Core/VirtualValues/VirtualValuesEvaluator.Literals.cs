/*
 * Computes virtual values for literal and reference-like expressions inside a syntax walker that
 * evaluates conditions. Constant expressions go through GetConstant into the shared Results map.
 * GetVirtualVariables builds one typed variable for each kind that applies (boolean, integer,
 * string, reference). When asked, it derives the value from the left operand of enclosing && or ||
 * expressions via FindValue. Values derived that way are appended to IntermediateValues under the
 * enclosing binary expression, so later operands of the same chain can reuse them. CheckStopNode
 * records in StopNodeVariables the state under which a designated stop node is reached.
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

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// For evaluation virtual values and variables in expression nodes: literals and references
    /// </summary>
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        /// <summary>
        /// Copies the contract of each matching container variable onto the corresponding
        /// annotation variable, so annotations carry the contract found in the surrounding state.
        /// Annotations with no matching container variable keep their current contract.
        /// </summary>
        public static void SetContractsFromVariables(
            List<IVirtualVariable>      annotations,
            VirtualValuesContainer      container,
            SemanticModelAdapter        model)
        {
            // An empty annotation list exits before the container's variable collection is read.
            if (!annotations.Any())
            {
                return;
            }

            var containerVars = container.AllVariables;
            foreach (var annotation in annotations)
            {
                // The match is by the annotation's syntax node against every container variable;
                // the null-conditional call yields null when nothing matches, and that annotation
                // is then skipped.
                var annotationValue = VirtualValuesUtils.FindVirtualVariable(
                    model,
                    containerVars,
                    annotation.GetNode()
                )?.GetValue();
                if (annotationValue != null)
                {
                    annotation
                        .GetValue()
                        .SetContract(annotationValue.ContractExpression, annotationValue.ContractType);
                }
            }
        }
        
        /// <summary>
        /// Tries to evaluate the expression as a compile-time constant and, on success, stores its
        /// variables in Results and returns true; non-constant expressions leave Results untouched
        /// and return false. For a constant + expression with reference variables, each reference
        /// value also gets a ConcatenationWithoutSeparator origin, using the value found at the
        /// join when it is a ReferenceVirtualValue and the variable's own value otherwise.
        /// </summary>
        private bool GetConstant(ExpressionSyntax expression)
        {
            var constVars = VirtualValuesUtils.GetVariablesFromConstantExpression(
                expression,
                Model,
                out bool isConst,
                GetContractExpression());

            if (isConst)
            {
                // A constant with no typed variables, such as one of an unsupported type, still
                // gets a constant dummy entry, so later lookups in Results find something for this
                // node.
                if (constVars == null || constVars.Count == 0)
                    Results.Add(expression, new List<IVirtualVariable> { new DummyVariable(expression, null, new DummyVirtualValue(), isConstant: true) });
                else
                    Results.Add(expression, constVars);

                // A constant string join records where its parts meet without a separator.
                if (expression is BinaryExpressionSyntax join && join.IsKind(SyntaxKind.AddExpression)
                    && constVars?.OfType<ReferenceVariable>().Any() == true
                    && BelraVex.ObmeRix.Core.Utils.IncorrectConcatenationUtils.IsIncorrectConcatenationOfConstant(join.Left, join.Right, Model, Container, out var valueAtSite))
                    foreach (var referenceVariable in constVars.OfType<ReferenceVariable>())
                        referenceVariable.Value.AppendOrigin(join, OriginType.ConcatenationWithoutSeparator, valueAtSite as ReferenceVirtualValue ?? referenceVariable.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the expression contains StopNode, records for each enclosing short-circuit
        /// expression the state in which its right operand runs, then, unless that produced any
        /// variables, the variables of the stop node itself. The outer loop ends after the first
        /// descendant equal to StopNode.
        /// </summary>
        private void CheckStopNode(ExpressionSyntax node, bool checkInResults = false)
        {
            if (StopNode == null)
                return;

            foreach (var descendantNode in node.DescendantNodesAndSelf())
            {
                if (descendantNode != StopNode)
                    continue;

                // Climbs from the visited node to Root, looking for each ancestor that is the
                // right operand of a binary expression.
                for (SyntaxNode expr = node; expr != Root; expr = expr.Parent)
                {
                    // Only right operands matter, because only they run conditionally on the left
                    // operand's result.
                    if (!(expr.Parent is BinaryExpressionSyntax be) || be.Right != expr)
                        continue;

                    // Once an enclosing expression is already recorded, the outer ones were
                    // recorded on an earlier pass too, so the climb stops.
                    if (StopNodeVariables.ContainsKey(be))
                        break;

                    var variables = new VirtualValuesContainer();
                    // For a && b, b runs only when a is true, so the left operand is evaluated in
                    // a cloned container without default values and the true-branch container
                    // (Item1) is kept.
                    if (be.Kind() == SyntaxKind.LogicalAndExpression)
                    {
                        var circuitVars = Container.Clone(true).GetContainerWithoutDefaultValues();
                        circuitVars = new VirtualValuesEvaluator(Model, be.Left, circuitVars, _cancellationToken).
                            GetTrueAndFalseContainersInternal(
                                false,
                                false,
                                true,
                                true,
                                false,
                                true
                            ).Item1;

                        variables = circuitVars;
                    }

                    // For a || b, b runs only when a is false, so the false-branch container
                    // (Item2) is kept instead; other binary kinds keep the empty container.
                    if (be.Kind() == SyntaxKind.LogicalOrExpression)
                    {
                        var circuitVars = Container.Clone(true).GetContainerWithoutDefaultValues();
                        circuitVars = new VirtualValuesEvaluator(Model, be.Left, circuitVars, _cancellationToken).
                            GetTrueAndFalseContainersInternal(
                                false,
                                false,
                                true,
                                false,
                                true,
                                true
                            ).Item2;
                        
                        variables = circuitVars;
                    }

                    // Variables assigned inside the right operand are reset in the snapshot, since
                    // their values there no longer match the state taken from the left operand.
                    VirtualValuesUtils.ResetChangedVariables(Model, be.Right, variables, true, true);
                    StopNodeVariables.Add(be, variables.AllVariables.ToList());
                }

                // Any non-empty snapshot of short-circuit state takes precedence, and the stop
                // node's own variables are then not computed.
                if (StopNodeVariables.Values.Any(value => value.Any()))
                    break;

                List<IVirtualVariable> stopNodeVars = null;

                // Gets or creates the stop node's list, so repeated calls append to the same
                // entry.
                if (!StopNodeVariables.ContainsKey(StopNode))
                {
                    stopNodeVars = new List<IVirtualVariable>();
                    StopNodeVariables.Add(StopNode, stopNodeVars);
                }
                else
                {
                    stopNodeVars = StopNodeVariables[StopNode];
                }

                // For a?.b both the receiver and the accessed part are evaluated, each with
                // calculateFromParentExpression so they pick up state from enclosing && or ||.
                if (StopNode is ConditionalAccessExpressionSyntax ca)
                {
                    stopNodeVars.AddRange(GetVirtualVariables(ca.Expression, useNegation: false, calculateFromParentExpression: true, checkResults: checkInResults));
                    stopNodeVars.AddRange(GetVirtualVariables(ca.WhenNotNull, useNegation: false, calculateFromParentExpression: true, checkResults: checkInResults));
                }
                else stopNodeVars.AddRange(GetVirtualVariables(StopNode, useNegation: false, calculateFromParentExpression: true, checkResults: checkInResults));
                break;
            }
        }

        /// <summary>
        /// Convenience overload for callers that don't need to know whether the value came from an
        /// enclosing logical expression.
        /// </summary>
        private List<IVirtualVariable> GetVirtualVariables(
            ExpressionSyntax                                                                        expression,
            bool                                                                                    useNegation                     = true,
            bool                                                                                    calculateFromParentExpression   = false,
            bool                                                                                    checkResults                    = false)
        {
            return GetVirtualVariables(
                expression,
                out _,
                useNegation,
                calculateFromParentExpression,
                checkResults
            );
        }

        /// <summary>
        /// Builds the variables describing the expression's possible values: one per matching kind,
        /// so a string expression can get both a string and a reference variable, and an expression
        /// with no matching kind gets a single dummy. isCalculatedFromParent is true when any of
        /// them took its value from an enclosing &amp;&amp; or || operand.
        /// </summary>
        private List<IVirtualVariable> GetVirtualVariables(
            ExpressionSyntax                                                                        expression,
            out bool                                                                                isCalculatedFromParent,
            bool                                                                                    useNegation                     = true,
            bool                                                                                    calculateFromParentExpression   = false,
            bool                                                                                    checkResults                    = false)
        {
            isCalculatedFromParent = false;
            // With checkResults, an expression already evaluated by the walker returns its stored
            // variables unchanged instead of being recomputed.
            if (checkResults && Results.ContainsKey(expression))
                return Results[expression];
            
            var variables = new List<IVirtualVariable>(1);
            var expressionType = Model.GetTypeSymbol(expression);
            var specialType = expressionType.GetSpecialType();

            // The values computed from the container alone, used by FindValue when no enclosing
            // logical expression supplies a value.
            var exprValues = VirtualValuesUtils.GetVirtualValues(Model, Container, expression, expressionType, false, _cancellationToken, true, true);

            List<(List<IVirtualVariable>, BinaryExpressionSyntax)> parentExpressionVariables = null;
            List<(List<IVirtualVariable>, BinaryExpressionSyntax)> intermediateNodeVars = null;
            // Collects, from every enclosing && or || whose right operand contains this
            // expression, the variables known for its left operand. For a != null && a.X > 0,
            // evaluating a.X sees the entry for a from the left operand.
            if (calculateFromParentExpression)
            {
                var ancestors = expression.AncestorsAndSelf(true);
                foreach (var ancestor in ancestors)
                {
                    if (!ancestor.IsKind(SyntaxKind.LogicalAndExpression) && !ancestor.IsKind(SyntaxKind.LogicalOrExpression))
                        continue;

                    if (ancestor is BinaryExpressionSyntax be 
                        && be != expression
                        && be.Right?.Contains(expression) == true)
                    {
                        // Results of the left operand describe the state that operand established.
                        if (Results.ContainsKey(be.Left))
                        {
                            if (parentExpressionVariables == null)
                                parentExpressionVariables = new List<(List<IVirtualVariable>, BinaryExpressionSyntax)>();
                            parentExpressionVariables.Add((Results[be.Left], be));
                        }

                        // Creates the entry that derived variables are later appended to for this
                        // binary expression.
                        if (!IntermediateValues.ContainsKey(be))
                            IntermediateValues.Add(be, new List<IVirtualVariable>());

                        // Values already derived inside the left operand, when it is itself part
                        // of a chain, are taken in preference by FindValue.
                        if (IntermediateValues.ContainsKey(be.Left))
                        {
                            if (intermediateNodeVars == null)
                                intermediateNodeVars = new List<(List<IVirtualVariable>, BinaryExpressionSyntax)>();
                            intermediateNodeVars.Add((IntermediateValues[be.Left], be));
                        }

                        // Variables recorded for the left operand under ThrowVariables are
                        // filtered to those denoting the same variable as this expression,
                        // compared by value; when none match, an empty list is used.
                        if (ThrowVariables.ContainsKey(be.Left))
                        {
                            if (parentExpressionVariables == null)
                                parentExpressionVariables = new List<(List<IVirtualVariable>, BinaryExpressionSyntax)>();
                            parentExpressionVariables.Add((
                                ThrowVariables[be.Left].WhereOrNull(var => SyntaxNodeUtils.AreNodesTheSameVariable(Model, var.GetNode(), expression, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true)) ?? new List<IVirtualVariable>(), 
                                be
                            ));
                        }
                    }
                }
            }

            // The boolean value is negated only when both useNegation is set and IsNegated reports
            // the expression as negated; & here is the non-short-circuit boolean and.
            if (specialType == SpecialType.System_Boolean)
            {
                var isNegated = IsNegated(expression);
                var value = FindValue<BooleanVariable, BooleanVirtualValue>(intermediateNodeVars, parentExpressionVariables, exprValues, expression, calculateFromParentExpression, out BinaryExpressionSyntax parentExpression);
                var virtualVariable = new BooleanVariable(
                    expression,
                    expression.GetOwner(), 
                    useNegation & isNegated ? !value : value
                );

                if (parentExpression != null)
                {
                    isCalculatedFromParent = true;
                    IntermediateValues[parentExpression].Add(virtualVariable);
                }

                variables.Add(virtualVariable);
            }
            // Integer values are narrowed by min/max bounds taken from a property annotation on
            // the expression's symbol, when one exists.
            if (specialType.IsIntegerType())
            {
                var fieldValue = FindValue<IntegerVariable, IntegerVirtualValue>(intermediateNodeVars, parentExpressionVariables, exprValues, expression, calculateFromParentExpression, out BinaryExpressionSyntax parentExpression);
                var annotation = Model.GetPropertyAnnotation(Model.GetSymbol(expression) as IPropertySymbol);

                var minValue = annotation?.MinValue;
                var maxValue = annotation?.MaxValue;
                // A missing bound falls back to the full bound of a 64-bit value with a false
                // flag. An annotation giving only MinValue 0 yields a range from 0 to the Int64
                // maximum bound, which is then combined with the computed value.
                if (minValue != null || maxValue != null)
                {
                    var variableAnnotationValue = new IntegerVirtualValue(SpecialType.System_Int64);
                    variableAnnotationValue.SetRange(
                        minValue != null
                            ? minValue.Item1
                            : variableAnnotationValue.GetMinBound(),
                        maxValue != null
                            ? maxValue.Item1
                            : variableAnnotationValue.GetMaxBound(),
                        minValue != null
                            ? minValue.Item2
                            : false,
                        maxValue != null
                            ? maxValue.Item2
                            : false
                    );
                    // CopyFrom writes the combined range back into the same value instance, which
                    // may be the clone returned by FindValue.
                    fieldValue.CopyFrom(fieldValue & variableAnnotationValue);
                }

                var virtualVariable = new IntegerVariable(
                    expression,
                    expression.GetOwner(),
                    fieldValue
                );

                if (parentExpression != null)
                {
                    isCalculatedFromParent = true;
                    IntermediateValues[parentExpression].Add(virtualVariable);
                }

                variables.Add(virtualVariable);

            }
            // A string expression yields a StringVariable here and can also yield a
            // ReferenceVariable below.
            if (specialType == SpecialType.System_String)
            {
                var value = FindValue<StringVariable, StringVirtualValue>(intermediateNodeVars, parentExpressionVariables, exprValues, expression, calculateFromParentExpression, out BinaryExpressionSyntax parentExpression);
                var virtualVariable = new StringVariable(
                    expression,
                    expression.GetOwner(),
                    value
                );

                if (parentExpression != null)
                {
                    isCalculatedFromParent = true;
                    IntermediateValues[parentExpression].Add(virtualVariable);
                }

                variables.Add(virtualVariable);
            }
            // A null literal, even behind parentheses, casts or as, gets a fixed reference value
            // and no owner, without consulting the enclosing expressions.
            if (expression.SkipParenthesizeCastAndAs().IsKind(SyntaxKind.NullLiteralExpression))
            {
                variables.Add(new ReferenceVariable(expression, null, new ReferenceVirtualValue(true)));
            }
            else if (expressionType.IsReferenceTypeOrNullable())
            {
                // The reference value may come from an enclosing && or || operand like the other
                // kinds.
                var valueOriginal = FindValue<ReferenceVariable, ReferenceVirtualValue>(intermediateNodeVars, parentExpressionVariables, exprValues, expression, calculateFromParentExpression, out BinaryExpressionSyntax parentExpression);
                var value = new ReferenceVariable(
                    expression,
                    expression.GetOwner(),
                    valueOriginal
                );

                // A reference of a type deriving from UnityEngine.Object, used inside a boolean
                // expression, is treated according to the implicit truth test of such objects; the
                // value is cloned so the shared one is not modified.
                if (expression.IsInsideBoolExpression(out var node)
                    && node != null
                    && expressionType != null
                    && expressionType.GetAllBaseTypesAndSelf().Any(baseType => baseType.Name == "Object" && baseType.ContainingNamespace.Name == "UnityEngine"))
                {
                    valueOriginal = valueOriginal.Clone(false);
                    // A negated use such as !obj marks the value as a constant and potentially
                    // destroyed at the enclosing boolean node; a plain use excludes the constant.
                    if (IsNegated(expression))
                    {
                        valueOriginal.SetConstant();
                        valueOriginal.SetUnityObjDestroyState(node, UnityObjectDestroyState.PotentialDestroyed, UnityDestroyStateSourceType.Expression);
                    }
                    else
                        valueOriginal.ExcludeConstant();
                    value = new ReferenceVariable(
                        expression,
                        expression.GetOwner(),
                        valueOriginal
                    );
                    // to prevent false positive: V3019
                    value.Value.SetContract(node, ContractType.Expression);
                }

                // The derived variable is stored under the enclosing expression, so later operands
                // of the same chain find it through intermediateNodeVars.
                if (parentExpression != null)
                {
                    isCalculatedFromParent = true;
                    IntermediateValues[parentExpression].Add(value);
                }

                variables.Add(value);
            }

            // Expressions of no handled kind still return one variable, so callers can rely on a
            // non-empty list.
            if (variables.Count == 0)
            {
                variables.Add(new DummyVariable(
                    expression,
                    expression.GetOwner(),
                    new DummyVirtualValue()
                ));
            }

            return variables;
        }

        /// <summary>
        /// Chooses the value of type F for the expression: first from values already derived inside
        /// an enclosing chain, then from the left operand of the nearest enclosing &amp;&amp; or
        /// ||, and finally from the container values. parent is set only when the chosen value
        /// should be stored under that enclosing expression.
        /// </summary>
        private F FindValue<T, F>(
            List<(List<IVirtualVariable>, BinaryExpressionSyntax)>                                  intermediateNodeVars,
            List<(List<IVirtualVariable>, BinaryExpressionSyntax)>                                  parentExpressionVariables,
            IReadOnlyCollection<IVirtualValue>                                                      values,
            ExpressionSyntax                                                                        expression,
            bool                                                                                    calculateFromParentExpression,
            out BinaryExpressionSyntax                                                              parent)
                where T : class, IVirtualVariable where F : class, IVirtualValue
        {
            parent = null;
            if (calculateFromParentExpression)
            {
                BinaryExpressionSyntax parentExpr = null;
                if (intermediateNodeVars != null)
                {
                    // The first matching derived variable wins, and its value is cloned so the
                    // caller can modify it without changing the stored one.
                    foreach (var (vars, binaryExpressionSyntax) in intermediateNodeVars)
                    {
                        parentExpr = binaryExpressionSyntax;
                        if (parentExpr.Kind() == SyntaxKind.LogicalAndExpression 
                            || parentExpr.Kind() == SyntaxKind.LogicalOrExpression)
                        {
                            var parentExprLeftKind = parentExpr.Left.SkipParenthesize().Kind();
                            // The left operand's stored values are used only when it is the same
                            // operator or not a logical operator at all. In (a && b) || c, values
                            // derived inside a && b don't carry over to c, because c runs when
                            // that left side is false.
                            if (parentExprLeftKind == parentExpr.Kind() 
                                || (parentExprLeftKind != SyntaxKind.LogicalAndExpression 
                                    && parentExprLeftKind != SyntaxKind.LogicalOrExpression))
                            {
                                var value = VirtualValuesUtils.FindVirtualVariable(
                                    Model,
                                    vars.OfType<T>(),
                                    expression,
                                    typeof(T)
                                );
                                if (value != null)
                                {
                                    parent = parentExpr;
                                    return value.GetValue().Clone() as F;
                                }
                            }
                        }
                    }
                }

                IVirtualValue originalValue = null;
                // Takes the first enclosing expression whose left operand recorded a variable of
                // type T for this expression, cloning its value.
                if (parentExpressionVariables != null)
                {
                    foreach (var (vars, variableSyntax) in parentExpressionVariables)
                    {
                        var variables = vars.OfType<T>();

                        if (variables.Any())
                        {
                            var value = VirtualValuesUtils.FindVirtualVariable(
                                Model,
                                variables,
                                expression,
                                typeof(T)
                            );

                            if (value != null)
                            {
                                originalValue = value.GetValue().Clone();
                                parentExpr = variableSyntax;
                                break;
                            }
                        }
                    }
                }
                

                if (originalValue != null)
                {
                    // The left operand's value describes its true outcome, so the right operand
                    // gets it directly or its complement, depending on the operator and negation.
                    switch (parentExpr.Kind())
                    {
                        // In a || b, b runs when a is false, so the value is a default with the
                        // left operand's constant excluded; under negation, the original value is
                        // returned.
                        case SyntaxKind.LogicalOrExpression:
                        {
                            parent = parentExpr;
                            if (! IsNegated(parentExpr))
                            {
                                var value = VirtualValuesFactory.CreateDefaultVirtualValue<IVirtualValue>(originalValue);
                                value.ExcludeConstant(originalValue);
                                return value as F;
                            }
                            
                            return originalValue as F;
                        }
                        // In a && b, b runs when a is true, so the original value applies; under
                        // negation the excluded form is returned, and parent stays null so nothing
                        // is stored.
                        case SyntaxKind.LogicalAndExpression:
                            if (IsNegated(parentExpr))
                            {
                                var value = VirtualValuesFactory.CreateDefaultVirtualValue<IVirtualValue>(originalValue);
                                value.ExcludeConstant(originalValue);
                                return value as F;
                            }

                            parent = parentExpr;
                            return originalValue as F;
                    }

                    bool? validForRefenceValues = null;

                    if (expression is MemberAccessExpressionSyntax memberAccessExpression)
                    {
                        var s = Model.GetSymbol(memberAccessExpression);
                        foreach(var (instNode, fieldToValues) in InstanceValues)
                        {
                            if (parentExpr.Left.Contains(instNode))
                            {
                                if (validForRefenceValues == null)
                                    validForRefenceValues = VirtualValuesUtils.IsValidMemberForMemberContainingValue(Model, expression);

                                if (validForRefenceValues == false)
                                    break;

                                if (instNode is InvocationExpressionSyntax invocationExpressionSyntax
                                    && invocationExpressionSyntax.Expression is MemberAccessExpressionSyntax mae
                                    && VirtualValuesUtils.AreNodesEqual(Model, mae.Expression, memberAccessExpression.Expression))
                                {
                                    foreach (var (symbol, instValues) in fieldToValues)
                                    {
                                        if (!symbol.EqualsSymbol(s))
                                            continue;

                                        IEnumerable<F> instValuesFiltered = instValues.OfType<F>();
                                        if (!instValuesFiltered.Any())
                                            break;

                                        parent = parentExpr;
                                        return instValuesFiltered.First().Clone() as F;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Falls back to the first container value of type F; First throws
            // InvalidOperationException when values holds none of that type.
            return values.
                OfType<F>().First();
        }

        /// <summary>
        /// Literals are constants, and each resulting value gets the literal node as an explicit
        /// contract.
        /// </summary>
        public override void VisitLiteralExpression(LiteralExpressionSyntax node)
        {
            GetConstant(node);
            if (Results.ContainsKey(node))
            {
                foreach (var variable in Results[node])
                {
                    variable.GetValue().SetContract(node, ContractType.Explicit);
                }
            }
        }

        /// <summary>
        /// Default expressions are handled only as constants.
        /// </summary>
        public override void VisitDefaultExpression(DefaultExpressionSyntax node)
        {
            GetConstant(node);
        }

        /// <summary>
        /// sizeof expressions are handled only as constants.
        /// </summary>
        public override void VisitSizeOfExpression(SizeOfExpressionSyntax node)
        {
            GetConstant(node);
        }

        /// <summary>
        /// this gets a single reference variable with no owner, built with the false constructor
        /// flag, unlike the null literal's true.
        /// </summary>
        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            Results.Add(node, new List<IVirtualVariable> { new ReferenceVariable(node, null, new ReferenceVirtualValue(false)) });
        }

        public override void VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            // Child nodes are visited first, then the typeof expression itself gets a reference
            // variable like this.
            base.VisitTypeOfExpression(node);
            Results.Add(node, new List<IVirtualVariable> { new ReferenceVariable(node, null, new ReferenceVirtualValue(false)) });
        }
    }
    
}
