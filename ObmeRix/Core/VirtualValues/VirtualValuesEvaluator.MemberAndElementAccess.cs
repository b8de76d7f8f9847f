/*
 * Computes virtual values and taint for member access, element access and conditional access
 * (`?.`) while walking C# syntax, storing the variables found for each node in the shared
 * `Results` map. `TransferTaintAnnotationIfNecessary` reads property, method and object-creation
 * annotations and adds taint sources or sanitization flags to the `ReferenceVirtualValue`s of the
 * affected nodes. Two more helpers add origin annotations: one for the `Target` of a
 * `WeakReference`, one for properties marked as returning sensitive data. The visitors evaluate a
 * node's children before reading their results. The conditional-access visitor pushes a cloned
 * container in which the receiver is non-null for the `WhenNotNull` branch, then pops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        /// <summary>
        /// Works from the node's symbol: properties, then methods (object creation or invocation
        /// through a member access), then element accesses with no symbol. When `virtualVariables`
        /// is null, values already in `Results` are changed in place. When it is supplied, clones
        /// are changed and appended to it, so the recorded values stay as they were.
        /// </summary>
        private void TransferTaintAnnotationIfNecessary(ExpressionSyntax node,
            List<IVirtualVariable> virtualVariables = null)
        {
            // Sanitizes only the first reference value recorded for `expr`, and does nothing if
            // `expr` has no entry in `results`.
            void SanitizeTaintAnnotation(Dictionary<SyntaxNode, List<IVirtualVariable>> results, ExpressionSyntax expr,
                List<IVirtualVariable> cm, SanitizationType sanitizationType)
            {
                if (results.ContainsKey(expr))
                    foreach (var variable in results[expr])
                    {
                        // Cloning keeps the recorded variable unchanged when the caller gathers
                        // results into its own list.
                        var finalVariable = cm == null ? variable : variable.Clone();
                        if (finalVariable.GetValue() is ReferenceVirtualValue referenceVirtualValue)
                        {
                            referenceVirtualValue.SanitizeTaintInfo(sanitizationType);
                            if (cm == null) break;
                            cm.Add(finalVariable);
                            return;
                        }
                    }
            }

            // Handles three cases. If `expr` already has results, it taints the first non-dummy
            // reference value. If the caller's list is non-empty, it taints every reference value
            // in it and records that list. Otherwise it makes a fresh reference value, but only
            // for reference or nullable types.
            void SetTaintAnnotation(SemanticModelAdapter model, Dictionary<SyntaxNode, List<IVirtualVariable>> results, ExpressionSyntax expr, SyntaxNode taintSource,
                SanitizationType sanitizationType, List<IVirtualVariable> ex, bool initialInfection)
            {
                var exprType = model.GetTypeSymbol(expr);
                // Without type information nothing is recorded, so untyped expressions never get a
                // synthetic tainted value.
                if (exprType == null)
                {
                    return;
                }
                if (results.ContainsKey(expr))
                    foreach (var variable in results[expr])
                    {
                        if (variable is DummyVariable) continue;
                        var finalVariable = ex == null ? variable : variable.Clone();
                        if (finalVariable.GetValue() is ReferenceVirtualValue referenceVirtualValue)
                        {
                            // A new data source first removes existing `TaintedObject` origins, so
                            // the value carries this source rather than an earlier one.
                            if (initialInfection) referenceVirtualValue.RemoveAnnotations<OriginType>(OriginType.TaintedObject);
                            referenceVirtualValue.AppendTaintAnnotation(taintSource, sanitizationType);
                            if (ex == null) break;
                            ex.Add(finalVariable);
                            return;
                        }
                    }
                else if (ex?.Count > 0)
                {
                    var add = false;
                    foreach (var value in ex)
                        if (value.GetValue() is ReferenceVirtualValue referenceVirtualValue)
                        {
                            if (initialInfection) referenceVirtualValue.RemoveAnnotations<OriginType>(OriginType.TaintedObject);
                            referenceVirtualValue.AppendTaintAnnotation(taintSource, sanitizationType);
                            add = true;
                        }

                    // The list is recorded for `expr` only if at least one of its variables was a
                    // reference value and received the taint.
                    if (add) results.Add(expr, ex);
                }
                else
                {
                    // An empty non-null `ex` is reused here. For value types nothing is added, and
                    // an empty list is never recorded.
                    var list = ex ?? new List<IVirtualVariable>();
                    if (exprType.IsReferenceTypeOrNullable())
                    {
                        var rvv = new ReferenceVirtualValue(NullState.Unknown, expr);
                        rvv.AppendTaintAnnotation(taintSource, sanitizationType);
                        list.Add(new ReferenceVariable(expr, null, rvv));
                    }

                    if (list.Count != 0)
                        results.Add(expr, list);
                }
            }

            var symbol = Model.GetSymbol(node);
            if (symbol is IPropertySymbol propertySymbol)
            {
                var annotation = Model.GetPropertyAnnotation(propertySymbol);
                if (annotation == null) return;
                if (annotation.TaintedDataSource)
                {
                    // A property marked as a data source is its own taint source, with no
                    // sanitization.
                    SetTaintAnnotation(Model, Results, node, node, SanitizationType.None, virtualVariables, true);
                }
                else if (annotation.ObjectDependentTaintedStatus)
                {
                    // The property takes the taint of its receiver. For `a.B` or `a[i]`, the
                    // source and sanitization found for `a` are copied onto the whole access.
                    var taintSourceNode = node switch
                    {
                        ElementAccessExpressionSyntax elementAccess => elementAccess.Expression,
                        MemberAccessExpressionSyntax memberAccess => memberAccess.Expression,
                        _ => null
                    };
                    if (taintSourceNode != null && TransferTaintAnnotation(Results, taintSourceNode, out var taintSource,
                            out var sType))
                        SetTaintAnnotation(Model, Results, node, taintSource, sType, virtualVariables, false);
                }
            }

            else if (symbol is IMethodSymbol)
            {
                var objCreateExpr = node as ObjectCreationExpressionSyntax;
                var invocationExpression = node as InvocationExpressionSyntax;
                // A plain call such as `M(x)` has no `MemberAccessExpressionSyntax`, so it stops
                // at the next check. Only object creations and calls like `obj.M(x)` go on.
                if (objCreateExpr == null && invocationExpression == null) return;
                var memberAccess = invocationExpression?.Expression as MemberAccessExpressionSyntax;
                if (objCreateExpr == null && memberAccess == null) return;

                // If any collection or object initializer expression is tainted, the created
                // object gets that expression's taint, e.g. `new List<string> { tainted }`.
                var initializer = objCreateExpr?.Initializer?.Expressions ??
                                  Enumerable.Empty<ExpressionSyntax>();
                foreach (var expression in initializer)
                    if (TransferTaintAnnotation(Model, Results, expression, out var taintSource, out var sType))
                        SetTaintAnnotation(Model, Results, objCreateExpr as ExpressionSyntax, taintSource, sType,
                            virtualVariables, false);

                var objectCreationAnnotation = Model.GetObjectCreationAnnotation(objCreateExpr);
                var methodAnnotation = Model.GetMethodAnnotation(invocationExpression);
                // Without an annotation for the constructor or the method, argument and
                // return-value rules cannot apply.
                if (objectCreationAnnotation == null && methodAnnotation == null) return;

                // A validation method called on a receiver, such as `input.Check()`, marks the
                // receiver with `Unspecified` sanitization.
                if (memberAccess != null && methodAnnotation?.IsUnspecifiedValidation == true)
                    SanitizeTaintAnnotation(Results, memberAccess.Expression, virtualVariables, SanitizationType.Unspecified);

                var argumentList = (objCreateExpr != null ? objCreateExpr.ArgumentList : null) ??
                                   invocationExpression?.ArgumentList;
                var arguments = objectCreationAnnotation?.Arguments ?? methodAnnotation?.Arguments;
                if (argumentList != null && arguments != null)
                    for (var i = 0; i < argumentList.Arguments.Count; ++i)
                    {
                        // Arguments match annotations by position. With three annotations where
                        // the last is `Params`, a call with five arguments uses that last
                        // annotation for arguments 3 and 4. If the last one is not `Params`, the
                        // extra arguments get no annotation.
                        CSharpMethodArgumentAnnotation argumentInfo = null;
                        if (i < arguments.Count)
                            argumentInfo = arguments[i];
                        else
                        {
                            var last = arguments.LastOrDefault();
                            if (last?.Params == true)
                                argumentInfo = last;
                        }

                        var expr = argumentList.Arguments[i].Expression;
                        // An argument whose taint depends on the object takes the receiver's
                        // source and sanitization, before its own taint is checked.
                        if (argumentInfo?.TaintStateDependsOnObject == true &&
                            invocationExpression?.Expression is MemberAccessExpressionSyntax invokedMemberAccess &&
                            TransferTaintAnnotation(Results, invokedMemberAccess.Expression, out var nodeSource, out var st))
                            SetTaintAnnotation(Model, Results, expr, nodeSource, st, virtualVariables, false);

                        // The rest of the loop runs only for arguments that carry taint.
                        if (!TransferTaintAnnotation(Results, expr, out var sourceNode, out var sanitizationType))
                            continue;

                        if (argumentInfo != null)
                        {
                            // Builds the validation flags. For example, SQLI and XSS validation
                            // give `SQLI | XSS`. These are merged with the argument's existing
                            // sanitization and applied to it, and `continue` then skips the
                            // infector and return-value rules for this argument.
                            var san = SanitizationType.None;
                            if (argumentInfo.SQLITaintValidation)
                                san |= SanitizationType.SQLI;
                            if (argumentInfo.XSSITaintValidation)
                                san |= SanitizationType.XSS;
                            if (argumentInfo.PathTraversalValidation)
                                san |= SanitizationType.PathTraversal;
                            if (argumentInfo.SSRFValidation)
                                san |= SanitizationType.SSRF;
                            if (argumentInfo.LDAPTaintValidation)
                                san |= SanitizationType.LDAPI;
                            if (argumentInfo.OpenRedirectValidation)
                                san |= SanitizationType.OpenRedirect;
                            if (argumentInfo.ConfigurationAttackValidation)
                                san |= SanitizationType.ConfigurationAttack;
                            if (argumentInfo.UnspecifiedValidation)
                                san |= SanitizationType.Unspecified;
                            if (san != SanitizationType.None)
                            {
                                sanitizationType |= san;
                                SanitizeTaintAnnotation(Results, expr, virtualVariables, sanitizationType);
                                continue;
                            }

                            // Infector flags copy the argument's source to the created object, the
                            // receiver, or the call's result.
                            if (objCreateExpr != null && argumentInfo.ObjectCreationInfector)
                                SetTaintAnnotation(Model, Results, objCreateExpr, sourceNode, sanitizationType,
                                    virtualVariables, false);

                            if (memberAccess?.Expression != null && argumentInfo.ObjectInfector)
                                SetTaintAnnotation(Model, Results, memberAccess.Expression, sourceNode, sanitizationType,
                                    virtualVariables, false);

                            if (invocationExpression != null && argumentInfo.ReturnValueInfector)
                                SetTaintAnnotation(Model, Results, invocationExpression, sourceNode, sanitizationType,
                                    virtualVariables, false);
                        }

                        // This also runs when the argument has no annotation, but never for a
                        // sanitized argument, since that case used `continue` above. Any tainted
                        // argument then taints the return value.
                        if (methodAnnotation != null && methodAnnotation.ReturnValue?.ArgsDependentTaintStatus == true)
                            SetTaintAnnotation(Model, Results, invocationExpression, sourceNode, sanitizationType, virtualVariables, false);
                    }

                // A constructor marked as a data source makes the creation expression a taint
                // source.
                if (objectCreationAnnotation != null && objectCreationAnnotation.TaintedDataSource)
                    SetTaintAnnotation(Model, Results, objCreateExpr, node, SanitizationType.None, virtualVariables, false);

                if (invocationExpression != null)
                {
                    // A return value that depends on the object takes the receiver's taint.
                    // Otherwise a data-source return value starts new taint, replacing any earlier
                    // `TaintedObject` origins.
                    if (memberAccess?.Expression != null && methodAnnotation != null &&
                        methodAnnotation.ReturnValue?.ObjectDependentTaintedStatus == true)
                    {
                        if (TransferTaintAnnotation(Results,
                                memberAccess.Expression, out var taintSource, out var sanitizationType))
                            SetTaintAnnotation(Model, Results, invocationExpression, taintSource, sanitizationType,
                                virtualVariables, false);
                    }

                    else if (methodAnnotation != null && methodAnnotation.ReturnValue?.TaintedDataSource == true)
                        SetTaintAnnotation(Model, Results, invocationExpression, node, SanitizationType.None,
                            virtualVariables, true);
                }
            }
            else if (symbol == null && node is ElementAccessExpressionSyntax elementAccess)
            {
                // An element access with no symbol takes its taint from the indexed expression.
                if (TransferTaintAnnotation(Results, elementAccess.Expression, out var sourceNode, out var sanitizationType))
                    SetTaintAnnotation(Model, Results, elementAccess, sourceNode, sanitizationType, virtualVariables, false);
            }
        }

        /// <summary>
        /// Handles only `.Target` on an expression whose type has the `WeakReference` full name,
        /// and only if no result is known to be null. It records a fresh unknown-null value with a
        /// `WeakReferenceTarget` origin. It builds a new list, so the caller's `results` list is
        /// never changed.
        /// </summary>
        private void CheckWeakReference(MemberAccessExpressionSyntax node, List<IVirtualVariable> results)
        {
            if (node.Name.Identifier.Text != "Target")
                return;

            if (results.OfType<ReferenceVariable>().Any(var => var.Value.IsNull == true))
                return;

            if (Model.GetTypeSymbol(node.Expression)?.FullName() != typeof(WeakReference).FullName)
                return;

            results = new List<IVirtualVariable>();
            var rvv = new ReferenceVirtualValue(NullState.Unknown, node);
            rvv.AppendOrigin(node, OriginType.WeakReferenceTarget);
            var referenceVariable = new ReferenceVariable(node, null, rvv);
            results.Add(referenceVariable);

            // An existing entry for the node is kept, and the new list is then dropped.
            if (!Results.ContainsKey(node))
                Results.Add(node, results);
        }

        /// <summary>
        /// Uses the same three cases as `SetTaintAnnotation`, but adds a `SensitiveData` origin
        /// instead of taint. On existing results only the first reference value is marked. In the
        /// caller's list every reference value is marked.
        /// </summary>
        private void HandleSensitiveDataAnnotationOnMemberAccess(MemberAccessExpressionSyntax expr,
                                                List<IVirtualVariable> virtualVariables)
        {
            // Only properties can qualify. Methods, fields and locals always return false.
            bool HasReturnsSensitiveDataAnnotation(SemanticModelAdapter model, ExpressionSyntax i)
            {
                if (model.GetSymbol(i) is IPropertySymbol propSymbol)
                {
                    var propAnnot = model.GetPropertyAnnotation(propSymbol);
                    return propAnnot != null && propAnnot.ReturnsPossibleSensitiveData;
                }

                return false;
            }
            
            if (!HasReturnsSensitiveDataAnnotation(Model, expr)) return;

            // Without type information nothing is marked, and no synthetic value is recorded.
            var exprType = Model.GetTypeSymbol(expr);

            if (exprType == null)
            {
                return;
            }

            if (Results.ContainsKey(expr))
            {
                foreach (var variable in Results[expr])
                {
                    if (variable.GetValue() is ReferenceVirtualValue referenceVirtualValue)
                    {
                        referenceVirtualValue.AppendOrigin(expr, OriginType.SensitiveData);
                        return;
                    }
                }
            }
            else if (virtualVariables.Count > 0)
            {
                foreach (var value in virtualVariables)
                {
                    if (value.GetValue() is ReferenceVirtualValue referenceVirtualValue)
                    {
                        referenceVirtualValue.AppendOrigin(expr, OriginType.SensitiveData);
                        if (!Results.ContainsKey(expr))
                            Results.Add(expr, virtualVariables);
                    }
                }
            }
            else if (exprType.IsReferenceTypeOrNullable())
            {
                var referenceVirtualValue = new ReferenceVirtualValue(NullState.Unknown, expr);
                referenceVirtualValue.AppendOrigin(expr, OriginType.SensitiveData);
                virtualVariables.Add(new ReferenceVariable(expr, null, referenceVirtualValue));
                // Here the caller's empty list is filled and recorded, so the caller and `Results`
                // share it.
                Results.Add(expr, virtualVariables);
            }

        }


        /// <summary>
        /// Only the binding part (`.Name` in `a?.Name`) is evaluated here. The receiver is handled
        /// by `VisitConditionalAccessExpression`, inside the container it pushed.
        /// </summary>
        public override void VisitMemberBindingExpression(MemberBindingExpressionSyntax node)
        {
            if (GetConstant(node)) return;
            CheckStopNode(node, false);
            Results.Add(node, GetVirtualVariables(node, true, true, false));
        }

        /// <summary>
        /// Children are visited first so that the indexed expression has results before taint is
        /// transferred. The taint step may already record this node, so the default variables are
        /// added only when it has no entry.
        /// </summary>
        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            if (GetConstant(node)) return;
            base.VisitElementAccessExpression(node);
            TransferTaintAnnotationIfNecessary(node);
            CheckStopNode(node, true);

            if (!Results.ContainsKey(node))
                Results.Add(node, GetVirtualVariables(node, true, true, false));
        }

        /// <summary>
        /// Handles the `[i]` in `a?[i]` in the same way as the member binding.
        /// </summary>
        public override void VisitElementBindingExpression(ElementBindingExpressionSyntax node)
        {
            if (GetConstant(node)) return;
            CheckStopNode(node, false);
            Results.Add(node, GetVirtualVariables(node, true, true, false));
        }

        /// <summary>
        /// The receiver is evaluated in the current container. The clone then treats it as non-null
        /// for the `WhenNotNull` branch only, and popping the clone keeps that assumption out of
        /// the code that follows.
        /// </summary>
        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            if (GetConstant(node)) return;

            node.Expression.Accept(this);

            var virtualValueContainer = Container.Clone(false);

            var leftHandVar =
                VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, virtualValueContainer.ReferenceVariables,
                    node.Expression);
            // If the receiver already has a variable, null is excluded from its value. Otherwise a
            // new reference variable for the receiver is added to the clone.
            if (leftHandVar != null)
            {
                leftHandVar.Value.ExcludeConstant(null, ContractType.Explicit);
            }
            else
            {
                virtualValueContainer.AddReferenceVariable(new ReferenceVariable(node.Expression,
                    VirtualValuesUtils.GetOwner(node.Expression), new ReferenceVirtualValue(false)));
            }

            Containers.Push(virtualValueContainer);

            node.WhenNotNull.Accept(this);

            Containers.Pop();

            var result = new List<IVirtualVariable>(2);

            if (Results.ContainsKey(node.Expression))
            {
                foreach (var variable in Results[node.Expression])
                {
                    if (variable is ReferenceVariable referenceVariable)
                    {
                        // Each receiver reference is combined (`&`) with a `NullCondition` value
                        // whose null state is unknown, and the count is copied from it. A receiver
                        // variable that is not a reference is replaced by a fresh reference
                        // variable.
                        var varValue = new ReferenceVirtualValue(VirtualState.NullCondition, NullState.Unknown);
                        varValue.Count.CopyFrom(referenceVariable.Value.Count);
                        result.Add(new ReferenceVariable(referenceVariable.Node, referenceVariable.Owner,
                            referenceVariable.Value & varValue, referenceVariable.IsConstant));
                    }
                    else
                        result.Add(new ReferenceVariable(node.Expression, VirtualValuesUtils.GetOwner(node.Expression),
                            new ReferenceVirtualValue()));
                }
            }

            if (Results.ContainsKey(node.WhenNotNull))
            {
                var contracts = Results[node.WhenNotNull];
                // `IsNull != false` holds when the first reference is known null or of unknown
                // nullness, and when there is no reference at all. In those cases the branch
                // results are reset to default, because the whole expression may yield null. Only
                // a receiver proven non-null keeps them.
                if (result.OfType<ReferenceVariable>().FirstOrDefault()?.Value.IsNull != false)
                {
                    // when Null
                    foreach (var contract in contracts)
                    {
                        contract.GetValue().ResetToDefault(true);
                    }
                }

                result.AddRange(contracts);
            }

            // A dummy variable makes sure the node always gets an entry in `Results`.
            if (result.Count == 0)
                result.Add(new DummyVariable(node, null, new DummyVirtualValue()));
            CheckStopNode(node, false);
            Results.Add(node, result);
        }
    }
}
