/*
 * Reports V3149 warnings where a reference that may be null after an `as` cast is used. The
 * reference may be the receiver of a member or element access, a method or constructor argument,
 * or a value assigned to a property, where the value analysis records a dereference. The visitor
 * entry points send receivers to ApplyRule3149 and arguments or assigned values to CheckArguments.
 * Both ask IsExcludes for a severity: above 3 means no warning, 3 is the rule level, and 2 marks a
 * value whose type info says it is not, or possibly not, of the cast type. Each reported node is
 * stored in TargetNodes, and ApplyRule3149 checks that list before reporting, so the same variable
 * is reported once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3149CSharpRule : ISingleErrorCodeRule,
                                   IVisitMemberAccessExpressionRule,
                                   IVisitAssignmentExpressionRule,
                                   IVisitElementAccessExpressionRule,
                                   IVisitInvocationExpressionRule,
                                   IVisitObjectCreationExpressionRule
    {
        public const string errorCode = "V3149";
        public string        ErrorCode    => errorCode;

        /// <summary>
        /// Length limit for the variable text in the verbose message; GetMaxName shortens any text
        /// of 30 or more letters.
        /// </summary>
        private const int MaxLettersForSite = 30;
        /// <summary>
        /// Nodes already reported by this instance. ApplyRule3149 skips an expression that matches
        /// any entry, compared by value after stripping parentheses, casts and `as`. CheckArguments
        /// adds entries without checking the list.
        /// </summary>
        private List<SyntaxNode> TargetNodes { get; } = new List<SyntaxNode>();

        /// <summary>
        /// Also the severity IsExcludes returns for an ordinary hit.
        /// </summary>
        public uint Level        => 3;
        public uint CWEId        => 476;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitAssignmentExpression(SemanticModelAdapter model,
                                              VisitInfo            visitInfo,
                                              AssignmentExpressionSyntax node,
                                              AnalysisResults results)
        {
            // Only assignments to properties are checked, since the setter is where the analysis
            // can record a dereference of the assigned value.
            var symbol = model.GetSymbol(node.Left);

            if (symbol?.Kind != SymbolKind.Property)
                return;

            // The argument number -1 selects the property wording in CheckArguments, and node.Left
            // takes the place of the invocation, so its text appears in the detail.
            CheckArguments(model, visitInfo, node.Right, node.Left, -1);

        }

        public void VisitInvocationExpression(SemanticModelAdapter model,
                                              VisitInfo            visitInfo,
                                              InvocationExpressionSyntax node,
                                              AnalysisResults results)
        {
            if (node.ArgumentList is null)
                return;

            for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
            {
                // Argument numbers are 1-based, so index 0 is reported as argument 1.
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i+1);
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model,
                                                  VisitInfo            visitInfo,
                                                  ObjectCreationExpressionSyntax node,
                                                  AnalysisResults results)
        {
            if (node.ArgumentList is null)
                return;

            for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
            {
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i+1);
            }
        }

        public void VisitElementAccessExpression(SemanticModelAdapter model,
                                                 VisitInfo            visitInfo,
                                                 ElementAccessExpressionSyntax node,
                                                 AnalysisResults results)
        {
            // In a[i] the indexed expression a is the reference being dereferenced.
            ApplyRule3149(model, visitInfo, node.Expression, results);
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model,
                                                VisitInfo            visitInfo,
                                                MemberAccessExpressionSyntax node,
                                                AnalysisResults results)
        {
            ReferenceVirtualValue nodeValue;
            // Extension-method calls are not reported when IsExtesion says so; the out value is
            // not used here.
            if (NullDerefRuleBase.IsExtesion(model, visitInfo, node, out nodeValue))
                return;

            // A receiver written directly as (x as T).M() is left alone.
            if (node.Expression.SkipParenthesize().Kind() == SyntaxKind.AsExpression)
                return;

            ApplyRule3149(model, visitInfo, node.Expression, results);
        }

        /// <summary>
        /// Returns 4 for no error, or the severity of the first AsCast annotation that passes every
        /// filter in the loop. The out parameter gets that annotation so callers can point at the
        /// cast site.
        /// </summary>
        private uint IsExcludes(SemanticModelAdapter model, ExpressionSyntax expression, ReferenceVirtualValue virtualValue, out VariableAnnotation<OriginType> asCastAnt)
        {
            uint result = 4;

            var antV = virtualValue.FindAnnotations<OriginType>(OriginType.AsCast);
            asCastAnt = null;

            // Only values the analysis considers null or potentially null can lead to a warning.
            if (!virtualValue.isNullOrPotentialNull)
                return result;

            if (expression.IsInsideUnitTestMarked(model))
                return result;

            if (NullDerefRuleBase.CheckConnectedVariablesException(virtualValue, expression))
                return result;

            var skipped = expression.SkipParenthesize();

            // Each filter below ends with continue. The first annotation that gets past all of
            // them reaches a return, so later annotations are never examined.
            foreach (var a in antV)
            {
                if (!(a is VariableAnnotation<OriginType> ant))
                    continue;

                if (!(ant.ValueAtSite is ReferenceVirtualValue v))
                    continue;

                // A value that is null or potentially null at the cast site and is in the Set
                // state is skipped.
                if (v.isNullOrPotentialNull)
                {
                    if (v.State == VirtualState.Set)
                        continue;
                }

                if (!(ant.Site is BinaryExpressionSyntax parentBinary))
                {
                    continue;
                }

                // The cast that is itself the dereferenced expression is skipped.
                if (parentBinary == skipped)
                {
                    continue;
                }

                var rightSymbol = model.GetTypeSymbol(parentBinary.Right);

                if (rightSymbol?.IsReferenceType != true)
                {
                    continue;
                }

                var leftSymbol = model.GetTypeSymbol(parentBinary.Left);

                if (leftSymbol is null)
                {
                    continue;
                }

                // For a cast such as obj.Get() as T, the annotation is skipped when obj's type
                // equals T.
                var leftStatement = parentBinary.Left.SkipParenthesize() as InvocationExpressionSyntax;

                if (!(leftStatement is null))
                {
                    var access = leftStatement.Expression as MemberAccessExpressionSyntax;
                    if (!(access is null))
                    {
                        var accessType = model.GetTypeSymbol(access.Expression);
                        if (accessType.EqualsSymbol(rightSymbol))
                            continue;
                    }
                }

                var parentMethod = model.GetSymbol(parentBinary.Left) as IMethodSymbol;

                // A virtual or override method whose value at the cast site is definitely null is
                // skipped.
                if (parentMethod is not null)
                {
                    if ((parentMethod.IsVirtual || parentMethod.IsOverride) &&
                        v.ValueNullState == NullState.Null)
                    {
                        continue;
                    }
                }

                // Generic type parameters on either side make the cast result unknowable here, so
                // they are skipped.
                if (leftSymbol.Kind == SymbolKind.TypeParameter ||
                    rightSymbol.Kind == SymbolKind.TypeParameter)
                {
                    continue;
                }

                // A typeof of the target type inside the attributes of the enclosing class
                // suppresses the warning.
                var functionKind = expression.FirstAncestorOrSelf<ClassDeclarationSyntax>()?
                                             .AttributeLists
                                             .Any(x => CheckTypeOfExpression(model, x, rightSymbol)) == true;

                if (functionKind)
                {
                    continue;
                }

                // The same applies when typeof of the target type appears inside the cast operand.
                if (CheckTypeOfExpression(model, parentBinary.Left, rightSymbol))
                {
                    continue;
                }

                // Types that share a base class or interface are not reported.
                if (TypeUtils.IsBaseClassOrInterfaceIntersect(leftSymbol, rightSymbol))
                {
                    continue;
                }

                var typeInfo = virtualValue.GetTypeInfo(rightSymbol);

                // Casts from object are skipped.
                if (leftSymbol.FullName() == typeof(object).FullName)
                {
                    continue;
                }

                // Finds the nearest property, method, constructor, delegate or local function that
                // contains the cast, passed through UpToDeclaration.
                var comparison = SyntaxNodeUtils.UpToDeclaration(parentBinary.FirstAncestorOrSelf(x => x.Kind() is SyntaxKind.PropertyDeclaration or SyntaxKind.MethodDeclaration or SyntaxKind.ConstructorDeclaration 
                        or SyntaxKind.DelegateDeclaration or SyntaxKind.LocalFunctionStatement, x => true));

                // Set before the final checks. Every return below 4 comes after this line, so a
                // caller that gets 3 or less always has a non-null asCastAnt.
                asCastAnt = ant;

                var invokedComparisonSymbol = model.GetSymbol(comparison);
                var invokedCurrentSymbol = model.GetSymbol(expression);

                // If the dereferenced expression resolves to the same method or property that
                // contains the cast, no error is reported.
                if (invokedComparisonSymbol is IMethodSymbol comparisonMethod &&
                    invokedCurrentSymbol is IMethodSymbol currentMethod)
                {
                    if (SyntaxNodeUtils.EqualMethodSymbol(comparisonMethod, currentMethod))
                        return result;
                }

                if (invokedComparisonSymbol is IPropertySymbol comparisonProperty &&
                    invokedCurrentSymbol is IPropertySymbol currentProperty)
                {
                    if (SyntaxNodeUtils.EqualPropertySymbol(comparisonProperty, currentProperty))
                        return result;
                }

                // NotType or PossibleNot lowers the severity to 2; any other type info gives
                // Level, which is 3.
                if (typeInfo == ObjectTypeInfo.NotType ||
                    typeInfo == ObjectTypeInfo.PossibleNot)
                    return 2;

                return Level;
            }

            return result;
        }

        private void ApplyRule3149(SemanticModelAdapter model,
                                   VisitInfo            visitInfo,
                                   ExpressionSyntax     expression,
                                   AnalysisResults      results)
        {
            // Gets the virtual value of the dereferenced receiver from the enclosing container's
            // analysis state.
            var variable = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression);

            VariableAnnotation<OriginType> asCastAnt;
            var level = IsExcludes(model, expression, variable, out asCastAnt);

            // No error
            if (level > 3)
                return;

            // An expression that is the same variable, by value, as a node already reported is not
            // reported again.
            if (TargetNodes.Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, x.SkipParenthesizeCastAndAs(), expression, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)))
                return;

            // Values marked as coming from a default null value are not reported by this rule.
            if (variable.ContainsAnnotation(OriginType.DefaultNullValue))
                return;

            // The node is recorded before the error is appended, so later visits of the same
            // variable stop at the duplicate check.
            TargetNodes.Add(expression);

            var message       = string.Format(AnalyzerResources.V3149Message);
            var messageDetail = string.Format(AnalyzerResources.V3149MessageVerbose, GetMaxName(expression, MaxLettersForSite));
            // Positions cover the dereferenced expression and the cast site; asCastAnt is non-null
            // because level is at most 3.
            var positions     = AnalysisResults.GetPositionsOfNodes(expression, asCastAnt.Site);
            results.AppendError(this, positions, message, messageDetail, level);
        }

        private void CheckArguments(SemanticModelAdapter model,
                                    VisitInfo visitInfo,
                                    ExpressionSyntax argument,
                                    ExpressionSyntax invocation,
                                    int argNum)
        {
            // Builds a finder scoped to the call and gets the argument's annotated values. The
            // first reference value is taken; any others are ignored.
            var valueFinder    = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            var nullRefVariant = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, valueFinder.GetVirtualValuesContainer(invocation), invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                                            .OfType<ReferenceVirtualValue>()
                                            .FirstOrDefault();

            // Only a dereference annotation tied to this argument counts; without one, the call is
            // not known to dereference the value.
            var derefAnt = nullRefVariant?.FindAnnotation(UtilizationEventType.Dereference, argument);

            if (derefAnt is null)
                return;

            VariableAnnotation<OriginType> asCastAnt;
            // The whole invocation is passed as the expression, so the same-symbol check in
            // IsExcludes compares the called member, not the argument.
            var level = IsExcludes(model, invocation, nullRefVariant, out asCastAnt);

            if (level > 3)
                return;

            TargetNodes.Add(argument);

            string message;
            string messageDetail;
            // A negative number only comes from VisitAssignmentExpression.
            if (argNum < 0)
            {
                message       = string.Format(AnalyzerResources.V3149MessageProp);
                messageDetail = string.Format(AnalyzerResources.V3149MessagePropVerbose, invocation.GetNormalizedText());
            }
            else
            {
                var ordinal = EnvironmentUtils.GetOrdinal((ulong)argNum);
                message       = string.Format(AnalyzerResources.V3149MessageMethod, ordinal);
                messageDetail = string.Format(AnalyzerResources.V3149MessageMethodVerbose, ordinal, argument.GetNormalizedText());
            }

            // Appends to visitInfo.Results and marks the argument, the dereference site and the
            // cast site.
            visitInfo.Results.AppendError(this, AnalysisResults.GetPositionsOfNodes(argument, derefAnt.Site, asCastAnt.Site), message, messageDetail, level);
        }

        /// <summary>
        /// Shortens long text by recursion. If a.b.c.VeryLongPropertyName is 30 letters or more,
        /// the member name is tried next. For a call, the callee expression is tried. Text that
        /// still fits nowhere is returned whole.
        /// </summary>
        private string GetMaxName(SyntaxNode node, int maxLetters = MaxLettersForSite)
        {
            // Parentheses, casts and `as` are stripped before measuring, but the type checks below
            // use the node as passed.
            var nodeText = node.SkipParenthesizeCastAndAs().GetNormalizedText();
            if (nodeText.Length < maxLetters)
                return nodeText;

            if (node is MemberAccessExpressionSyntax m)
                return GetMaxName(m.Name, maxLetters);

            if (node is InvocationExpressionSyntax i)
                return GetMaxName(i.Expression, maxLetters);

            return nodeText;
        }

        /// <summary>
        /// Returns true if any typeof under source names castTo. Only descendants are scanned, so a
        /// source that is itself a typeof expression does not match.
        /// </summary>
        private bool CheckTypeOfExpression(SemanticModelAdapter model, SyntaxNode source, ITypeSymbol castTo)
        {
            foreach (var initializer in source.DescendantNodes())
            {
                if (initializer is not TypeOfExpressionSyntax typeOfExpression)
                    continue;

                if (model.GetTypeSymbol(typeOfExpression.Type).EqualsSymbol(castTo))
                    return true;
            }

            return false;
        }
    }
}
