/*
 * Reports code that reads a property of an object, calls a method on it, or passes it as an
 * argument after that object may already have been disposed. The analyzer's walker calls each
 * Visit method for its kind of node. Each check asks VirtualValuesUtils for the tracked reference
 * value of the target object and reports a problem when that value carries a PotentiallyDisposed
 * event, has no NotDisposed origin and is not already marked UsedAfterDispose. For arguments to
 * constructors, calls and property setters, the check also looks at the value as seen by the
 * callee, to find a use after dispose inside it. A shared counter goes up on entering foreach and
 * try statements and comes back down after their visit. While it is above zero, the constructor,
 * assignment and property checks are skipped, but invocations are still checked.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.VirtualValues;
using PVSCore = BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <inheritdoc />
    /// <summary>
    /// A using object is used after it has been disposed.
    /// This diagnostic triggers when the object has already been disposed by the time it is accessed.
    /// </summary>
    public class V3178CSharpRule : ISingleErrorCodeRule, IVisitObjectCreationExpressionRule, IVisitAssignmentExpressionRule,
        IVisitConditionalAccessExpressionRule, IVisitInvocationExpressionRule, IVisitMemberAccessExpressionRule, IVisitForEachStatementRule, IVisitTryStatementRule
    {
        /// <summary>
        /// Number of enclosing foreach and try statements that the walker is currently inside. Each
        /// such statement increments it on visit and registers an AfterNodeVisit handler that
        /// decrements it, so it returns to zero after the outermost statement's subtree has been
        /// visited.
        /// </summary>
        private int _nestingLevel;

        public string ErrorCode => "V3178";

        public uint Level => 1;

        /// <summary>
        /// CWE identifier attached to every diagnostic this rule emits, together with Level.
        /// </summary>
        public uint CWEId => 672;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            // Inside a foreach or try body, constructor arguments are not checked at all.
            if (_nestingLevel != 0)
                return;

            // A creation written only with an initializer, such as new T { }, has no argument
            // list, so it is skipped instead of dereferenced.
            if (node.ArgumentList != null)
                CheckArguments(model, visitInfo.ParentContainer, node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), node, visitInfo, results);
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (_nestingLevel != 0)
                return;

            // Only assignments to properties whose declarations exist in source are checked. The
            // right-hand side is treated as the single argument at position 1, so CheckArguments
            // can see whether the setter uses it after dispose.
            if (model.GetSymbol(node.Left) is { Kind: SymbolKind.Property } symbol && symbol.DeclaringSyntaxReferences.Any())
            {
                CheckArguments(model, visitInfo.ParentContainer, new List<ExpressionSyntax>{node.Right}, node, visitInfo, results);
            }
        }

        public void VisitConditionalAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ConditionalAccessExpressionSyntax node, AnalysisResults results)
        {
            if (_nestingLevel != 0)
                return;

            // Handles the null-conditional form a?.P. CheckProperty splits it into the target a
            // and the accessed member.
            CheckProperty(model, visitInfo, node, results);
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            // There is no nesting check here, so calls inside foreach and try are still examined.
            // When the call itself is reported as made on a possibly disposed receiver, the
            // argument check is skipped, so the same call is not reported twice.
            if (CheckInvocationExpression(model, visitInfo, node, results))
                return;
            CheckArguments(model, visitInfo.ParentContainer, node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), node, visitInfo, results);
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            if (_nestingLevel != 0)
                return;

            // Handles the plain form a.P. When the name is a method rather than a property,
            // CheckProperty ignores it and leaves it to the invocation check.
            CheckProperty(model, visitInfo, node, results);
        }

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            ForEachStatementSyntax node, AnalysisResults results)
        {
            // Raised before the children are visited. The handler lowers it after this statement's
            // whole subtree has been visited, so nested foreach/try statements stack correctly.
            _nestingLevel++;
            visitInfo.AfterNodeVisit += (sender, e) => _nestingLevel--;
        }

        public void VisitTryStatement(SemanticModelAdapter model, VisitInfo visitInfo, TryStatementSyntax node, AnalysisResults results)
        {
            _nestingLevel++;
            visitInfo.AfterNodeVisit += (sender, e) => _nestingLevel--;
        }

        private void CheckProperty(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node,
            AnalysisResults results)
        {
            // Only member-access and conditional-access expressions yield a target/property pair;
            // any other node is ignored.
            if (!TryGetTargetObjectAndProperty(node, out var targetObject, out var property))
                return;

            // The member must resolve to a property, not a method or field, and the target's type
            // must pass IsClassForDisposeStateCheck.
            if (model.GetSymbol(property) is not IPropertySymbol propertySymbol || !TypeUtils.IsClassForDisposeStateCheck(model.GetTypeSymbol(targetObject)))
                return;

            var annotation = model.GetPropertyAnnotation(propertySymbol);
            if (annotation != null)
            {
                // Properties annotated as usable after dispose, or as reporting the caller's
                // disposed state, are never reported.
                if (annotation.CanBeUsedAfterDispose || annotation.TrueIfCallerDisposed)
                    return;
            }

            
            // The last reference value recorded for the target object at this point in the
            // containing body.
            var lastVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer,
                targetObject, true);
            // This is the firing condition shared with the invocation and argument checks: may be
            // disposed, not known to be undisposed, and not already marked as used after dispose.
            if (!lastVirtualValue.ContainsAnnotation(OriginType.NotDisposed)
                && !lastVirtualValue.ContainsAnnotation(UtilizationEventType.UsedAfterDispose)
                && lastVirtualValue.ContainsAnnotation(UtilizationEventType.PotentiallyDisposed))
            {
                CreateStringMessageForProperty(targetObject, property, out var targetObjectStr, out var propertyStr);
                var value = lastVirtualValue.FindAnnotation<UtilizationEventType>(UtilizationEventType.PotentiallyDisposed);
                // Without a recorded dispose site there is no second location for the diagnostic,
                // so nothing is reported.
                if(value?.Site == null)
                    return;
                // The diagnostic points at the property name and at the place where the object may
                // have been disposed.
                results.AppendError(
                    this,
                    new List<SyntaxNode> {property, value.Site},
                    string.Format(AnalyzerResources.V3178MessageProperty),
                    string.Format(
                        AnalyzerResources.V3178MessageVerboseProperty,
                        propertyStr,
                        targetObjectStr
                    ),
                    Level,
                    CWEId, "",
                    new[] {"SEC-MEMORY"}
                );
            }
        }

        private bool CheckInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax invocation, AnalysisResults results)
        {
            // Receiver of the call. A null result means no receiver was found, and the caller then
            // goes on to check the arguments.
            var possibleIdentifierName = SyntaxNodeUtils.GetCaller(invocation);
            if (possibleIdentifierName == null)
                return false;

            if (!TypeUtils.IsClassForDisposeStateCheck(model.GetTypeSymbol(possibleIdentifierName)))
                return false;

            var interestingValue =
                VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, possibleIdentifierName,
                    true);
            // Calls annotated as allowed after dispose, or as disposing methods themselves, are
            // not reported. Returning false still lets their arguments be checked.
            var methodAnnotation = model.GetMethodAnnotation(invocation, true);
            if (methodAnnotation != null)
            {
                if (methodAnnotation.CanBeUsedAfterDispose || methodAnnotation.Disposing)
                {
                    return false;
                }
            }

            if (!interestingValue.ContainsAnnotation(UtilizationEventType.UsedAfterDispose) &&
                !interestingValue.ContainsAnnotation(OriginType.NotDisposed) &&
                interestingValue.ContainsAnnotation(UtilizationEventType.PotentiallyDisposed))
            {
                CreateStringMessageForMethod(invocation, out string targetObjectStr, out var methodName);
                var value =
                    interestingValue.FindAnnotation<UtilizationEventType>(UtilizationEventType.PotentiallyDisposed);
                if(value?.Site == null)
                    return false;

                // check that it is not in catch clause block => skip
                if (_nestingLevel != 0 && value.Site.UpTo<TryStatementSyntax>() != null &&
                    value.Site.UpTo<TryStatementSyntax>() == invocation.UpTo<TryStatementSyntax>() &&
                    value.Site.UpTo<TryStatementSyntax>().Contains(invocation.UpTo<CatchClauseSyntax>()))
                {
                    // Inside a try, the report is suppressed when the dispose site and the call
                    // share the same nearest try statement and that try contains the call's catch
                    // clause, as in try { r.Dispose(); } catch { r.Close(); }. Returning false
                    // lets the arguments still be checked.
                    return false;
                }

                results.AppendError(
                    this,
                    new List<SyntaxNode> {possibleIdentifierName, value.Site},
                    string.Format(AnalyzerResources.V3178MessageMethod),
                    string.Format(
                        AnalyzerResources.V3178MessageVerboseMethod,
                        methodName,
                        targetObjectStr
                    ),
                    Level,
                    CWEId, AnalyzerResources.V3178MessageVerboseMethod,
                    new[] {"SEC-MEMORY"}
                );
                // True tells VisitInvocationExpression not to check this call's arguments.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares two views of each qualifying argument: the value as the callee sees it, found
        /// through the virtual values container at the call node, and the caller's current
        /// reference value. A report is made when the caller's object may be disposed and the
        /// callee marks that argument as used after dispose.
        /// </summary>
        private void CheckArguments(SemanticModelAdapter model, VisitInfoContainer viContainer, List<ExpressionSyntax> arguments, ExpressionSyntax node, VisitInfo visitInfo, AnalysisResults results)
        {
            if (!arguments.Any())
                return;

            // Built once per call node and shared by every argument of that call.
            var virtualValuesContainer = VirtualValuesFinder.Create(model, viContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(node);

            uint position = 0u;
            foreach (var argument in arguments)
            {
                // Position is 1-based and increases before any skip, so an argument keeps its real
                // place in the list. For example, the third argument gets 3 even when the first
                // two are skipped, and that number is passed to GetOrdinal for the message.
                ++position;
                if (!TypeUtils.IsClassForDisposeStateCheck(model.GetTypeSymbol(argument)))
                    continue;

                // Only the first reference value from the callee's side is considered; an argument
                // with none is skipped.
                var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, virtualValuesContainer, node, argument,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<ReferenceVirtualValue>()
                    .FirstOrDefault();
                if(value == null)
                    continue;

                var value2 = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, argument, true);

                if (value2.ContainsAnnotation(UtilizationEventType.PotentiallyDisposed)
                    && !value2.ContainsAnnotation(UtilizationEventType.UsedAfterDispose)
                    && !value2.ContainsAnnotation(OriginType.NotDisposed)
                    && value.ContainsAnnotation(UtilizationEventType.UsedAfterDispose))
                {
                    // Looks up the use-after-dispose event tied to this particular argument. Its
                    // Site is the access inside the callee.
                    var methodValue = value.FindAnnotation<UtilizationEventType>(UtilizationEventType.UsedAfterDispose,
                        argument);
                    // Taken from the callee-side value, not from value2; its Site becomes the
                    // third location of the diagnostic.
                    var potentiallyDisposedValue = value.FindAnnotation<UtilizationEventType>(UtilizationEventType.PotentiallyDisposed);
                    // This returns rather than continuing, so any later arguments of the same call
                    // are not examined.
                    if(potentiallyDisposedValue?.Site == null || methodValue?.Site == null)
                        return;
                    CreateStringMessageForInterprocedural(node, argument, methodValue.Site, position,
                        out var message, out var verboseMessage);
                    // The locations are the argument at the call, the access inside the callee,
                    // and the possible dispose site.
                    results.AppendError(
                        this,
                        new List<SyntaxNode> {argument, methodValue.Site, potentiallyDisposedValue.Site},
                        message,
                        verboseMessage,
                        Level,
                        CWEId, "",
                        new[] {"SEC-MEMORY"}
                    );
                }
            }
        }


        /// <summary>
        /// For a.b.P, the property is the name P and the target is a.b. For a?.P, the property is
        /// the when-not-null part with nested conditional accesses skipped, here .P, and the target
        /// is a.
        /// </summary>
        private bool TryGetTargetObjectAndProperty(
            SyntaxNode expression,
            out ExpressionSyntax targetObject,
            out SyntaxNode property)
        {
            if (expression is MemberAccessExpressionSyntax node)
            {
                property = node.Name;
                targetObject = node.Expression;
                return true;
            }

            if (expression is ConditionalAccessExpressionSyntax conditionalAccessNode)
            {
                property = conditionalAccessNode.GetWhenNotNullSkippingConditionalAccess();
                targetObject = conditionalAccessNode.Expression;
                return true;
            }

            targetObject = null;
            property = null;
            return false;
        }

        /// <summary>
        /// With a null target, only the property text without its leading dot is produced.
        /// Otherwise the method climbs to the outermost access chain, cuts the property text's
        /// length off its end and trims trailing '.', '?' and '!'. For example, with a?.P the chain
        /// text is "a?.P" and the property is "P" (1 character). That leaves "a?.", which is
        /// trimmed to "a".
        /// </summary>
        private void CreateStringMessageForProperty(SyntaxNode targetObject, SyntaxNode property, out string targetObjectStr, out string propertyStr)
        {
            if (targetObject == null)
            {
                propertyStr = property.ToString().TrimStart('.');
                targetObjectStr = string.Empty;
                return;
            }

            var parent = targetObject;
            while (parent.Parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                parent = parent.Parent;
            propertyStr = property.ToString().TrimStart('.');
            targetObjectStr = parent.ToString();
            targetObjectStr = targetObjectStr.Substring(0, targetObjectStr.Length - propertyStr.Length)
                .TrimEnd('.', '?', '!');
        }

        /// <summary>
        /// Climbs from the call through the enclosing member and conditional accesses, then takes
        /// the text before the first "name(" match, or before "name&lt;" for generic calls. For
        /// example, in a?.Read() the invocation is the when-not-null part; the chain text is
        /// "a?.Read()", "Read(" starts at index 3, and "a?." is trimmed to "a".
        /// </summary>
        private void CreateStringMessageForMethod(InvocationExpressionSyntax node, out string targetObjectStr, out string methodName)
        {
            var parent = (SyntaxNode) node;
            while (parent.Parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                parent = parent.Parent;
            methodName = node.Expression.GetTokenName().ToString();
            int propertyIndex = parent.ToString().IndexOf(methodName + "(");
            if (propertyIndex < 0)
                propertyIndex = parent.ToString().IndexOf(methodName + "<");
            targetObjectStr = parent.ToString().Substring(0, propertyIndex).TrimEnd('.', '?', '!');
        }

        /// <summary>
        /// Chooses the message pair by two things: the kind of call that received the argument
        /// (invocation, constructor or property assignment) and the shape of the access inside the
        /// callee (a method call or a property access). That access is found by climbing from its
        /// site to the outermost access chain.
        /// </summary>
        private void CreateStringMessageForInterprocedural(ExpressionSyntax node, SyntaxNode arg,
            SyntaxNode accessAfterDisposedNode, uint position, out string message, out string verboseMessage)
        {
            // These empty defaults are what is returned when the access shape matches neither a
            // call nor a property access.
            message = string.Empty;
            verboseMessage = string.Empty;
            var parent = accessAfterDisposedNode;
            while (parent.Parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                parent = parent.Parent;
            if (node is InvocationExpressionSyntax)
            {
                if (parent is InvocationExpressionSyntax parentInvocation)
                {
                    CreateStringMessageForMethod(parentInvocation, out string targetObjectStr, out var methodName);
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocMethodAndConstructorForMethod, "method",
                        PVSCore.EnvironmentUtils.GetOrdinal(position));
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocMethodAndConstructorForMethod,
                        methodName,
                        targetObjectStr, "method", PVSCore.EnvironmentUtils.GetOrdinal(position), arg.ToString());
                }
                else if (parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                {
                    TryGetTargetObjectAndProperty(parent, out var targetObject, out var property);
                    CreateStringMessageForProperty(targetObject, property, out string targetObjectStr, out var propertyStr);
                    
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocMethodAndConstructorForProperty, "method",
                        PVSCore.EnvironmentUtils.GetOrdinal(position));
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocMethodAndConstructorForProperty,
                        propertyStr,
                        targetObjectStr, "method", PVSCore.EnvironmentUtils.GetOrdinal(position), arg.ToString());
                }
            }
            else if (node is ObjectCreationExpressionSyntax)
            {
                if (parent is InvocationExpressionSyntax parentInvocation)
                {
                    CreateStringMessageForMethod(parentInvocation, out string targetObjectStr, out var methodName);
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocMethodAndConstructorForMethod, "constructor",
                        PVSCore.EnvironmentUtils.GetOrdinal(position));
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocMethodAndConstructorForMethod,
                        methodName,
                        targetObjectStr, "constructor", PVSCore.EnvironmentUtils.GetOrdinal(position), arg.ToString());
                }
                else if (parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                {
                    TryGetTargetObjectAndProperty(parent, out var targetObject, out var property);
                    CreateStringMessageForProperty(targetObject, property, out string targetObjectStr, out var propertyStr);
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocMethodAndConstructorForProperty, "constructor",
                        PVSCore.EnvironmentUtils.GetOrdinal(position));
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocMethodAndConstructorForProperty,
                        propertyStr,
                        targetObjectStr, "constructor", PVSCore.EnvironmentUtils.GetOrdinal(position), arg.ToString());
                }
            }
            else if (node is AssignmentExpressionSyntax)
            {
                // A property setter receives only one value, so these messages carry no ordinal
                // position. Only the invoked method's name and the argument text go into the
                // verbose text.
                if (parent is InvocationExpressionSyntax invocation)
                {
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocPropertyForMethod
                    );
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocPropertyForMethod,
                        invocation.Expression.GetTokenName().ToString(),
                        arg.ToString());
                }
                else if (parent is MemberAccessExpressionSyntax or ConditionalAccessExpressionSyntax)
                {
                    TryGetTargetObjectAndProperty(parent, out var targetObject, out var property);
                    // A null target makes the helper return only the property name, because the
                    // object that owns the property inside the setter is not part of this message.
                    CreateStringMessageForProperty(null, property, out _, out var propertyStr);
                    message = string.Format(
                        AnalyzerResources.V3178MessageInterprocPropertyForProperty
                    );
                    verboseMessage = string.Format(
                        AnalyzerResources.V3178MessageVerboseInterprocPropertyForProperty,
                        propertyStr,
                        arg.ToString());
                }
            }
        }
    }
}
