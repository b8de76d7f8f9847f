/*
 * Answers the questions the virtual-value analysis asks about a syntax node: whether a member can
 * carry a tracked value, whether two nodes name the same variable, which tracked variable matches
 * a node, and what boolean, integer, string or reference value an expression holds. Variable
 * matching rests on AreNodesEqual, which caches its answers in the semantic model adapter. Boolean
 * values come from a constant, a fresh evaluation of the enclosing full expression, or a lookup in
 * the container. The GetOrCreate methods register a new variable in the container when none is
 * found, so later lookups share the same value object.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// Accepts instance fields, non-virtual properties declared once whose accessors all lack a
        /// body (auto-properties), and member accesses on a System.Tuple receiver (e.g. t.Item1,
        /// since Name carries no arity). memberSymbol is assigned before any check, so callers get
        /// it even when false is returned. An unresolved symbol skips the field and property checks
        /// and can pass only through the Tuple check.
        /// </summary>
        public static bool IsValidMemberForMemberContainingValue(SemanticModelAdapter model,
            SyntaxNode memberNode,
            out ISymbol? memberSymbol)
        {
            memberSymbol = model.GetSymbol(memberNode);

            // Count special cases are rejected before the symbol is inspected.
            if (VirtualValuesCountHelper.IsSpecialCountCase(model, memberNode))
                return false;

            // Static members are rejected even when they are fields.
            if (memberSymbol?.IsStatic == true)
                return false;

            if (memberSymbol?.Kind == SymbolKind.Field)
                return true;

            if (memberSymbol?.Kind == SymbolKind.Property
                && !memberSymbol.IsVirtual
                && memberSymbol.DeclaringSyntaxReferences.Length == 1
                && memberSymbol.DeclaringSyntaxReferences.First().GetSyntax()
                    is PropertyDeclarationSyntax propertyDeclaration
                && propertyDeclaration.AccessorList?.Accessors.Any() == true
                && propertyDeclaration.AccessorList.Accessors.All(acc => acc.Body is null && acc.ExpressionBody is null))
            {
                return true;
            }

            if (memberNode is MemberAccessExpressionSyntax memberAccess
                && model.GetTypeSymbol(memberAccess.Expression) is { } accessExpressionType
                && accessExpressionType.Name == "Tuple"
                && accessExpressionType.ContainingNamespace?.Name == "System")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up from a member or element binding (the ".b" in "a?.b") to the outermost
        /// conditional access that holds it, so both sides are compared as whole chains. On the way
        /// it records in comparisonStopNode where the original node ended: the name accessed right
        /// after it, or the WhenNotNull part when the node sits in a conditional access's receiver.
        /// Example: for ".b" in "a?.b.c", the parent ".b.c" sets the stop node to "c", then
        /// "a?.b.c" is returned. Any other node, or a binding with no enclosing conditional access,
        /// is returned unchanged.
        /// </summary>
        private static SyntaxNode ExpandBindingExpression(SyntaxNode node, out SyntaxNode? comparisonStopNode)
        {
            comparisonStopNode = null;

            if (node.Kind() is SyntaxKind.MemberBindingExpression
                or SyntaxKind.ElementBindingExpression)
            {
                var cur = node;

                for (var parent = node.Parent; parent is not null;
                    cur = parent, parent = cur.Parent)
                {
                    if (parent is ConditionalAccessExpressionSyntax conditionalAccessExpression)
                    {
                        if (conditionalAccessExpression.WhenNotNull == cur)
                        {
                            // A conditional access nested in another is only the inner link of a
                            // longer chain, so climbing continues.
                            if (conditionalAccessExpression.Parent is not ConditionalAccessExpressionSyntax)
                            {
                                return conditionalAccessExpression;
                            }
                        }
                        else
                        {
                            // ??= keeps the first, innermost stop node found.
                            comparisonStopNode ??= conditionalAccessExpression.WhenNotNull;
                        }
                    }
                    else if (parent is MemberAccessExpressionSyntax
                    {
                        Expression: var expression,
                        Name: var name
                    } && comparisonStopNode is null && expression == cur)
                    {
                        comparisonStopNode = name;
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Tells whether two nodes denote the same variable. Null on either side gives false. A
        /// cached answer is used first. Otherwise parentheses and casts are stripped and binding
        /// expressions are expanded to their full chains. Each recorded stop node is passed with
        /// the SkipNodeInConditionalAccessComparrison annotation, and the comparison runs with
        /// volatile differences ignored.
        /// </summary>
        public static bool AreNodesEqual(SemanticModelAdapter model, SyntaxNode? node1, SyntaxNode? node2)
        {
            if (node1 is null || node2 is null)
            {
                return false;
            }

            var nodesComparrisonOptions = SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile |
                                          SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess;
            if (model.GetCachedAreNodesTheSameVariable(node1, node2, nodesComparrisonOptions) is { } newCondition)
            {
                return newCondition;
            }

            node1 = node1.SkipParenthesizeAndCast<SyntaxNode>();
            node2 = node2.SkipParenthesizeAndCast<SyntaxNode>();

            var expandedNode1 = ExpandBindingExpression(node1, out var comparisonStopNode1);
            var expandedNode2 = ExpandBindingExpression(node2, out var comparisonStopNode2);

            var comparisonStopNodes1 = comparisonStopNode1 is not null
                ? new Dictionary<SyntaxNode, SyntaxNodeUtils.NodeComparisonAnnotation>
                {
                    { comparisonStopNode1, SyntaxNodeUtils.NodeComparisonAnnotation.SkipNodeInConditionalAccessComparrison }
                }
                : null;

            var comparisonStopNodes2 = comparisonStopNode2 is not null
                ? new Dictionary<SyntaxNode, SyntaxNodeUtils.NodeComparisonAnnotation>
                {
                    { comparisonStopNode2, SyntaxNodeUtils.NodeComparisonAnnotation.SkipNodeInConditionalAccessComparrison }
                }
                : null;

            var result = SyntaxNodeUtils.AreNodesTheSameVariable(
                model,
                expandedNode1,
                expandedNode2,
                out var isNeedReturnResult,
                nodesComparrisonOptions,
                comparisonStopNodes1,
                comparisonStopNodes2,
                appendResultToCache: false);

            // The result is cached only when the comparison did not flag it as one to return
            // without caching. It is stored under the nodes with parentheses and casts stripped.
            if (!isNeedReturnResult)
            {
                model.SetCachedAreNodesTheSameVariable(node1, node2, nodesComparrisonOptions, result);
            }

            return result;
        }

        /// <summary>
        /// Unlike AreNodesEqual, which asks whether two nodes are the same variable, this compares
        /// expressions by value: enum members, constants and literals count as equal when their
        /// values are.
        /// </summary>
        public static bool CompareExpressions(this SemanticModelAdapter model, ExpressionSyntax expression1, ExpressionSyntax expression2)
        {
            return SyntaxNodeUtils.CompareExpressions(
                model,
                expression1,
                expression2,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess);
        }

        /// <summary>
        /// First looks for a variable with the same hash, an equal node and the same runtime type.
        /// If none is found, it searches container.AllVariables by node and type alone, so a
        /// variable whose hash differs can still match.
        /// </summary>
        public static IVirtualVariable? FindVirtualVariable(SemanticModelAdapter model, VirtualValuesContainer container,
            IVirtualVariable patternVariable)
        {
            foreach (var variable in container)
            {
                if (variable.GetHash() == patternVariable.GetHash() && 
                    AreNodesEqual(model, variable.GetNode()!, patternVariable.GetNode()!) &&
                    variable.GetType() == patternVariable.GetType())
                {
                    return variable;
                }
            }

            return FindVirtualVariable(model, container.AllVariables, patternVariable.GetNode(), patternVariable.GetType());
        }

        /// <summary>
        /// Same two-pass search over a list: first hash, node and type, then node and type only.
        /// The second pass rescans the same list.
        /// </summary>
        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, List<T> virtualVariables, T patternVariable)
            where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if (variable.GetHash() == patternVariable.GetHash() && 
                    AreNodesEqual(model, variable.GetNode()!, patternVariable.GetNode()!) &&
                    variable.GetType() == patternVariable.GetType())
                {
                    return variable;
                }
            }

            return FindVirtualVariable(model, virtualVariables, patternVariable.GetNode(), patternVariable.GetType());
        }

        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, IEnumerable<T> virtualVariables, T patternVariable)
            where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if (variable.GetHash() == patternVariable.GetHash() &&
                    AreNodesEqual(model, variable.GetNode()!, patternVariable.GetNode()!) &&
                    variable.GetType() == patternVariable.GetType())
                {
                    return variable;
                }
            }

            return FindVirtualVariable(model, virtualVariables, patternVariable.GetNode(), patternVariable.GetType());
        }

        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, ListEnumerable<T> virtualVariables, T patternVariable)
            where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if (variable.GetHash() == patternVariable.GetHash() &&
                    AreNodesEqual(model, variable.GetNode()!, patternVariable.GetNode()!) &&
                    variable.GetType() == patternVariable.GetType())
                {
                    return variable;
                }
            }

            return FindVirtualVariable(model, virtualVariables, patternVariable.GetNode(), patternVariable.GetType());
        }

        /// <summary>
        /// Returns the first variable whose node equals node, optionally restricted to an exact
        /// runtime type; a derived type does not match. Gives null when nothing matches.
        /// </summary>
        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, List<T> virtualVariables, SyntaxNode? node,
            Type? variableType = null)
            where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if ((variableType == null || variableType == variable.GetType()) && AreNodesEqual(model, variable.GetNode()!, node!))
                {
                    return variable;
                }
            }

            return default;
        }

        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, IEnumerable<T> virtualVariables, SyntaxNode? node,
            Type? variableType = null) where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if ((variableType == null || variableType == variable.GetType()) && AreNodesEqual(model, variable.GetNode()!, node!))
                {
                    return variable;
                }
            }

            return default;
        }

        public static T? FindVirtualVariable<T>(SemanticModelAdapter model, ListEnumerable<T> virtualVariables, SyntaxNode? node,
            Type? variableType = null) where T : class, IVirtualVariable
        {
            foreach (var variable in virtualVariables)
            {
                if ((variableType == null || variableType == variable.GetType()) && AreNodesEqual(model, variable.GetNode()!, node!))
                {
                    return variable;
                }
            }

            return default;
        }

        /// <summary>
        /// Unlike FindVirtualVariable, this collects every variable whose node equals node, in list
        /// order. It returns an empty list when none match.
        /// </summary>
        public static List<IVirtualVariable> FindVirtualVariables(SemanticModelAdapter model, ListEnumerable<IVirtualVariable> virtualVariables,
            SyntaxNode node)
        {
            var newVariables = new List<IVirtualVariable>();
            foreach (var variable in virtualVariables)
            {
                if (AreNodesEqual(model, variable.GetNode()!, node))
                {
                    newVariables.Add(variable);
                }
            }

            return newVariables;
        }


        public static List<IVirtualVariable> FindVirtualVariables(SemanticModelAdapter model, List<IVirtualVariable> virtualVariables,
            SyntaxNode node)
        {
            var newVariables = new List<IVirtualVariable>();
            foreach (var variable in virtualVariables)
            {
                if (AreNodesEqual(model, variable.GetNode()!, node))
                {
                    newVariables.Add(variable);
                }
            }

            return newVariables;
        }

        /// <summary>
        /// The values an argument of a call has at that call, with the annotations they carry
        /// (what the callee and earlier calls recorded on them). The values are evaluated anew on
        /// each call, so no interprocedural cache is read whether or not it is to be ignored.
        /// </summary>
        public static IReadOnlyCollection<IVirtualValue> GetAnnotatedValuesFromArgument(SemanticModelAdapter model,
            VirtualValuesContainer container, ExpressionSyntax invocation, ExpressionSyntax argument,
            CancellationToken cancellationToken, bool ignoreInterproceduralCaches = false)
        {
            // An argument without a resolvable type, or a null container, gives an empty
            // collection.
            var type = model.GetTypeSymbol(argument);
            if (type is null || container is null)
                return Array.Empty<IVirtualValue>();

            return GetVirtualValues(model, container, argument, type, true, cancellationToken);
        }

        /// <summary>
        /// One value is produced per category the type falls into, in the order boolean, integer,
        /// string, reference. A type can fall into more than one: string is also a reference type,
        /// so it yields a string value and a reference value, hence the capacity of 2. Types in
        /// none of the categories give an empty collection.
        /// </summary>
        public static IReadOnlyCollection<IVirtualValue> GetVirtualValues(SemanticModelAdapter model, VirtualValuesContainer container,
            ExpressionSyntax expression, ITypeSymbol type, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default, bool descendOutOfInvocation = true,
            bool descendOutOfAssignment = true)
        {
            var typeSpecial = type.GetSpecialType();

            var isBooleanType = typeSpecial is SpecialType.System_Boolean;
            var isStringType = typeSpecial is SpecialType.System_String;
            var isIntegerType = typeSpecial.IsIntegerType();
            var isReferenceType = type.IsReferenceTypeOrNullable();

            if (isBooleanType || isStringType || isIntegerType || isReferenceType)
            {
                var virtualValues = new List<IVirtualValue>(2);

                if (isBooleanType)
                {
                    virtualValues.Add(GetBooleanVirtualValue(model, container, expression, analyzeFullExpression,
                        cancellationToken, descendOutOfInvocation,
                        descendOutOfAssignment));
                }

                if (isIntegerType)
                {
                    virtualValues.Add(GetIntegerVirtualValue(model, container, expression, analyzeFullExpression,
                        cancellationToken, descendOutOfInvocation,
                        descendOutOfAssignment));
                }

                if (isStringType)
                {
                    virtualValues.Add(GetStringVirtualValue(model, container, expression, analyzeFullExpression,
                        cancellationToken, descendOutOfInvocation,
                        descendOutOfAssignment));
                }

                if (isReferenceType)
                {
                    virtualValues.Add(GetReferenceVirtualValue(model, container, expression, analyzeFullExpression,
                        cancellationToken, descendOutOfInvocation,
                        descendOutOfAssignment));
                }

                return virtualValues;
            }

            return Array.Empty<IVirtualValue>();
        }

        /// <summary>
        /// Dispatches on the exact requested type. Any other T, including a subclass of the four
        /// value types, gets the factory's default value. descendOutOfAssignment is not passed, so
        /// the callees use their default of true.
        /// </summary>
        public static T GetVirtualValue<T>(SemanticModelAdapter model, VirtualValuesContainer container,
            ExpressionSyntax expression, bool analyzeFullExpression = true,
            CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true) where T : class, IVirtualValue
        {
            var type = typeof(T);

            if (type == typeof(IntegerVirtualValue))
            {
                return GetIntegerVirtualValue(model, container, expression, analyzeFullExpression, cancellationToken,
                    descendOutOfInvocation) as T;
            }

            if (type == typeof(StringVirtualValue))
            {
                return GetStringVirtualValue(model, container, expression, analyzeFullExpression, cancellationToken,
                    descendOutOfInvocation) as T;
            }

            if (type == typeof(BooleanVirtualValue))
            {
                return GetBooleanVirtualValue(model, container, expression, analyzeFullExpression, cancellationToken,
                    descendOutOfInvocation) as T;
            }

            if (type == typeof(ReferenceVirtualValue))
            {
                return GetReferenceVirtualValue(model, container, expression, analyzeFullExpression, cancellationToken,
                    descendOutOfInvocation) as T;
            }

            return VirtualValuesFactory.CreateDefaultVirtualValue<T>(expression, model);
        }

        /// <summary>
        /// Builds one tracked variable per category of the node's type, each sharing the value
        /// object that GetOrCreate found or registered in the container. The reference check here
        /// uses IsReferenceType, so a string node yields both a StringVariable and a
        /// ReferenceVariable.
        /// </summary>
        public static List<IVirtualVariable> GetOrCreateVirtualVariables(SemanticModelAdapter model, SyntaxNode node,
            VirtualValuesContainer container, CancellationToken cancellationToken)
        {
            var type = model.GetTypeSymbol(node);
            var typeSpecial = type.GetSpecialType();
            var owner = node.GetOwner();
            var virtualVariables = new List<IVirtualVariable>();

            if (typeSpecial is SpecialType.System_Boolean)
            {
                var booleanValue = GetOrCreateBooleanVirtualValue(model, container, node, cancellationToken);
                virtualVariables.Add(new BooleanVariable(node, owner, booleanValue));
            }

            if (typeSpecial.IsIntegerType())
            {
                var integerValue = GetOrCreateIntegerVirtualValue(model, container, node, cancellationToken);
                virtualVariables.Add(new IntegerVariable(node, owner, integerValue));
            }

            if (typeSpecial is SpecialType.System_String)
            {
                var stringValue = GetOrCreateStringVirtualValue(model, container, node, cancellationToken);
                virtualVariables.Add(new StringVariable(node, owner, stringValue));
            }

            if (type?.IsReferenceType == true)
            {
                var referenceValue = GetOrCreateReferenceVirtualValue(model, container, node, cancellationToken);
                virtualVariables.Add(new ReferenceVariable(node, owner, referenceValue));
            }

            return virtualVariables;
        }

        /// <summary>
        /// Returns null when no boolean value can be established. That happens for a null constant,
        /// a constant whose type is not bool, or a variable that neither evaluation nor lookup
        /// finds. When a variable is found, its own value object is returned, so resets below
        /// change the shared value in place.
        /// </summary>
        private static BooleanVirtualValue? GetBooleanVirtualValueOrNull(SemanticModelAdapter model,
            VirtualValuesContainer container,
            ExpressionSyntax expression, bool analyzeFullExpression = true, CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var constant = model.GetConstantValue(expression);
            if (constant.HasValue)
            {
                if (constant.Value == null)
                {
                    return null;
                }

                var type = model.GetTypeSymbol(expression);
                if (type.GetSpecialType() is SpecialType.System_Boolean)
                {
                    return new BooleanVirtualValue((bool)constant.Value, expression);
                }
            }
            else
            {
                BooleanVariable? booleanVariable = null;

                ExpressionSyntax? analysingExpression = null;

                // Full-expression mode evaluates the enclosing statement-level expression anew,
                // stopping at this expression. The evaluator gets two merge callbacks that combine
                // the incoming value into the target's value with & and with |.
                if (analyzeFullExpression)
                {
                    analysingExpression = expression.GetFullExpression(
                        descendOutOfInvocation: descendOutOfInvocation,
                        descendOutOfAssignment: descendOutOfAssignment
                    );

                    if (analysingExpression is not null)
                    {
                        var valuesEvaluator =
                            new VirtualValuesEvaluator(model, analysingExpression, expression, container, cancellationToken);
                        booleanVariable = valuesEvaluator.GetStopNodeVariable<BooleanVariable>(
                            (from, to) => to.Value.CopyFrom(from.Value & to.Value),
                            (from, to) => to.Value.CopyFrom(from.Value | to.Value)
                        );
                    }
                }
                else
                {
                    // Without full-expression analysis the value is only looked up among the
                    // container's boolean variables.
                    booleanVariable = FindVirtualVariable(model, container.BooleanVariables, expression);
                }

                if (booleanVariable is not null)
                {
                    // The full expression is still needed for the by-ref reset. When it was not
                    // computed above, it is taken here with both descend flags set to true,
                    // whatever the caller passed.
                    analysingExpression ??= expression.GetFullExpression(
                        descendOutOfInvocation: true,
                        descendOutOfAssignment: true
                    );

                    // A volatile expression cannot keep a known value, so it is reset to its
                    // default. Otherwise the value is reset where the expression is passed as a
                    // ref or out argument in the full expression.
                    if (expression.IsVolatile(model))
                    {
                        booleanVariable.Value.ResetToDefault();
                    }
                    else if (analysingExpression is not null)
                    {
                        ResetByRefOutArguments(model, analysingExpression, expression, booleanVariable);
                    }

                    return booleanVariable.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the container for the expression from the walker's visit information. The
        /// walker's timeout and global cancellation token is used for building the finder. The
        /// boolean evaluation then runs with the default token.
        /// </summary>
        public static BooleanVirtualValue GetBooleanVirtualValue(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, bool analyzeFullExpression = true)
        {
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, expression,
                visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken);
            var virtualValuesContainer = virtualValuesFinder.GetVirtualValuesContainer(expression);
            var result = GetBooleanVirtualValue(model, virtualValuesContainer,
                expression, analyzeFullExpression);
            return result;
        }

        /// <summary>
        /// Never returns null. When nothing is known, a new default BooleanVirtualValue is
        /// returned, and it is not registered in the container.
        /// </summary>
        public static BooleanVirtualValue GetBooleanVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
            ExpressionSyntax expression, bool analyzeFullExpression = true, CancellationToken cancellationToken = default,
            bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var booleanValue = GetBooleanVirtualValueOrNull(model, container, expression, analyzeFullExpression,
                cancellationToken, descendOutOfInvocation, descendOutOfAssignment);

            booleanValue ??= new BooleanVirtualValue();

            return booleanValue;
        }

        /// <summary>
        /// Only expressions and variable declarators are accepted; any other node kind throws
        /// NotSupportedException.
        /// </summary>
        public static BooleanVirtualValue GetOrCreateBooleanVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
            SyntaxNode node, CancellationToken cancellationToken = default)
        {
            if (node is ExpressionSyntax expr)
            {
                return GetOrCreateBooleanVirtualValue(model, container, expr, cancellationToken);
            }

            if (node is VariableDeclaratorSyntax declarator)
            {
                return GetOrCreateBooleanVirtualValue(model, container, declarator);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The lookup skips full-expression analysis, so only a constant or an existing container
        /// variable is found. Otherwise a new variable is registered with the expression's owner. A
        /// bool constant returns a fresh value without registering anything.
        /// </summary>
        public static BooleanVirtualValue GetOrCreateBooleanVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
            ExpressionSyntax expression, CancellationToken cancellationToken = default)
        {
            var booleanValue = GetBooleanVirtualValueOrNull(model, container, expression,
                analyzeFullExpression: false, cancellationToken: cancellationToken);
            booleanValue ??= CreateBooleanVirtualValue(model, container, expression, expression.GetOwner());

            return booleanValue;
        }

        /// <summary>
        /// A declarator has no owning expression, so a newly created variable gets a null owner.
        /// </summary>
        public static BooleanVirtualValue
            GetOrCreateBooleanVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
                VariableDeclaratorSyntax declarator)
        {
            var variable = FindVirtualVariable(model, container.BooleanVariables, declarator);
            var booleanValue = variable?.Value;
            booleanValue ??= CreateBooleanVirtualValue(model, container, declarator, null);

            return booleanValue;
        }

        /// <summary>
        /// The returned value object is the one held by the registered variable. Later updates made
        /// through the container are therefore seen by the caller.
        /// </summary>
        private static BooleanVirtualValue CreateBooleanVirtualValue(SemanticModelAdapter model, VirtualValuesContainer container,
            SyntaxNode node, ExpressionSyntax? owner)
        {
            var booleanValue = new BooleanVirtualValue();
            container.AddBooleanVariable(new BooleanVariable(node, owner, booleanValue));

            return booleanValue;
        }
    }
}
