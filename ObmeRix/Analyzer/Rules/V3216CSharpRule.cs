/*
 * Reports null checks (`?.`, `??`, `??=`, `is null`, `is not null`, and `x is T` where T is the
 * static type of x) applied to Unity object fields that the inspector can show. The checks only
 * apply in code that imports a Unity namespace and sits in classes that derive from MonoBehaviour
 * or ScriptableObject. Using directives set a flag, and each class visit pushes a per-class flag
 * that is popped after the class is visited. Each expression visitor extracts the checked operand
 * and passes it to ApplyRule. ApplyRule reports only when no assignment to the field is found and
 * its null state is unknown from virtual values.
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
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.RulesUtils;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Holds state across visits, so the flag from using directives must already be set when the
    /// visitor reaches class declarations.
    /// </summary>
    public class V3216CSharpRule : ISingleErrorCodeRule, IVisitUsingDirectiveRule,
        IVisitConditionalAccessExpressionRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule,
        IVisitIsPatternExpressionRule, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3216";

        public string ErrorCode => errorCode;
        public uint Level => 2;
        public uint CWEId => 754;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// Once set to true by any Unity using directive, nothing shown here sets it back to false.
        /// </summary>
        private bool _isUnityCode = false;
        /// <summary>
        /// A field whose type is, or derives from, one of these full names is never reported.
        /// </summary>
        private string[] _exceptionTypes = { "UnityEngine.MonoBehaviour", "UnityEngine.ScriptableObject"};
        /// <summary>
        /// Seeded with one false entry (a bool[1] holds a default false), so outside any pushed
        /// class Peek returns false and ApplyRule exits early.
        /// </summary>
        private Stack<bool> _classFieldsCanBeDisplayedInInspector = new Stack<bool>(new bool[1]);

        public void VisitUsingDirective(SemanticModelAdapter model, VisitInfo visitInfo, UsingDirectiveSyntax node, AnalysisResults results)
        {
            // The flag is already set after the first Unity namespace, so later directives skip
            // the symbol lookup.
            if (!_isUnityCode
                && model.TryGetSymbol(node.Name, out INamespaceSymbol ns)
                && ns.IsUnityNamespace())
            {
                _isUnityCode = true;
            }
        }

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            // Outside Unity code nothing is pushed, which matches the missing pop handler, so the
            // stack stays balanced.
            if (_isUnityCode == false
                || !model.TryGetSymbol(node, out INamedTypeSymbol classSymbol))
            {
                return;
            }

            // Classes that are neither a MonoBehaviour nor a ScriptableObject push false, which
            // hides their inner fields from ApplyRule even inside a Unity class.
            if (TypeUtils.IsEqualOrBaseType("UnityEngine.MonoBehaviour", classSymbol)
                || TypeUtils.IsEqualOrBaseType("UnityEngine.ScriptableObject", classSymbol))
            {
                _classFieldsCanBeDisplayedInInspector.Push(true);
            }
            else
            {
                _classFieldsCanBeDisplayedInInspector.Push(false);
            }

            // The handler restores the outer class's flag once the visitor signals that this
            // node's visit is finished.
            visitInfo.AfterNodeVisit += AfterNodeVisit;

            void AfterNodeVisit(object sender, AfterBlockVisitEventArgs e)
            {
                // Unsubscribes first, so each push is matched by exactly one pop.
                visitInfo.AfterNodeVisit -= AfterNodeVisit;
                _classFieldsCanBeDisplayedInInspector.Pop();
            }
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            // Only `??=` is relevant here; plain `=` and other compound assignments are ignored.
            if (!node.IsKind(SyntaxKind.CoalesceAssignmentExpression))
            {
                return;
            }

            var checkedNode = node.Left.SkipParenthesizeCastAndAs();

            ApplyRule(node, checkedNode, model, visitInfo, results);
        }

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (node.IsKind(SyntaxKind.CoalesceExpression))
            {
                var checkedNode = node.Left.SkipParenthesizeCastAndAs();

                ApplyRule(node, checkedNode, model, visitInfo, results);
            }
            else if (node.IsKind(SyntaxKind.IsExpression))
            {
                // For `x is T`, the test only acts as a null check when T equals the static type
                // of x, so other type tests are skipped.
                var leftTypeSymbol = model.GetTypeSymbol(node.Left);
                var rightTypeSymbol = model.GetTypeSymbol(node.Right);

                if (leftTypeSymbol == rightTypeSymbol)
                {
                    var checkedNode = node.Left.SkipParenthesizeCastAndAs();

                    ApplyRule(node, checkedNode, model, visitInfo, results);
                }
            }
        }

        public void VisitConditionalAccessExpression(SemanticModelAdapter model,
                                                     VisitInfo visitInfo,
                                                     ConditionalAccessExpressionSyntax node,
                                                     AnalysisResults results)
        {
            // For `a?.b` the checked operand is `a`.
            var checkedNode = node.Expression.SkipParenthesizeCastAndAs();

            ApplyRule(node, checkedNode, model, visitInfo, results);
        }

        public void VisitIsPatternExpression(SemanticModelAdapter model,
                                             VisitInfo visitInfo,
                                             IsPatternExpressionSyntax node,
                                             AnalysisResults results)
        {
            var pattern = node.Pattern;

            // is not pattern
            if (pattern is UnaryPatternSyntax unaryPattern
                && unaryPattern.IsKind(SyntaxKind.NotPattern))
            {
                pattern = unaryPattern.Pattern;
            }

            // Only the constant pattern `null` counts; type or property patterns are ignored.
            if (pattern is ConstantPatternSyntax constPattern
                && constPattern.Expression.IsKind(SyntaxKind.NullLiteralExpression))
            {
                var checkedNode = node.Expression.SkipParenthesizeCastAndAs();

                ApplyRule(node, checkedNode, model, visitInfo, results);
            }
        }

        /// <summary>
        /// checkNode is the whole null-checking expression, used for position and reporting;
        /// checkedNode is the operand being tested for null.
        /// </summary>
        private void ApplyRule(
            ExpressionSyntax checkNode,
            ExpressionSyntax checkedNode,
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AnalysisResults results)
        {
            if (!_isUnityCode
                || _classFieldsCanBeDisplayedInInspector.Peek() == false)
            {
                return;
            }

            // skip conditional access
            while (checkedNode is ConditionalAccessExpressionSyntax conditionalAccess)
            {
                // For a nested operand such as `a?.b`, the loop descends to the `.b` binding, so
                // the checked field is the last one in the chain.
                checkedNode = conditionalAccess.WhenNotNull;
            }

            // Only fields are reported; properties, locals and method results end here.
            if (!model.TryGetSymbol(checkedNode, out IFieldSymbol fieldSymbol))
            {
                return;
            }

            // The field's type must be a Unity object, and it must not be a MonoBehaviour or
            // ScriptableObject subtype.
            if (!fieldSymbol.Type.IsUnityEngineObject()
                || fieldSymbol.Type.GetAllBaseTypesAndSelf().Any(t => _exceptionTypes.Contains(t.FullName())))
            {
                return;
            }

            // field can't be displayed in the inspector
            if (!CanBeDisplayedInInspector(checkedNode, model))
            {
                return;
            }

            // the field may not be initialized but later we can find a position in
            // which it is initialized, for example in Unity messages or in this class methods
            var containingDeclaration = checkedNode.GetInfoOfContainingDeclaration(model);

            // Skips when the containing declaration records a potential reassignment of this field
            // that ends before the null check starts, because the field may have been set there.
            if (containingDeclaration.ChangePositionsOfDependencies.ContainsKey(fieldSymbol)
                && containingDeclaration.ChangePositionsOfDependencies[fieldSymbol]
                           .Any(item => (item.Item3 & ValueChangeFlags.PotentialReassignment) != 0
                                   && item.Item1.Span.End < checkNode.Span.Start))
            {
                return;
            }

            // searching for initialization in other methods
            var callers = CallersFindingUtils.GetCallers(checkedNode, model);

            // Walks each reference to the field returned by CallersFindingUtils.GetCallers and
            // looks for a write to it anywhere.
            foreach (var caller in callers)
            {
                var callerNode = caller.GetSyntax();

                // Skips the reference that is the checked operand itself.
                if (checkedNode.Contains(callerNode))
                {
                    continue;
                }

                var memberAccessNode = callerNode;
                var expression = callerNode;

                // Climbs from the reference through its parents while they are expressions. It
                // moves through a member access only when the reference is that access's Name (as
                // in `this.field`), not its receiver.
                while (expression is ExpressionSyntax)
                {
                    if (memberAccessNode is MemberAccessExpressionSyntax memberAccess
                        && memberAccess.Name != expression)
                    {
                        break;
                    }

                    // A conditional access means the field is only read here, so the walk ends.
                    if (memberAccessNode is ConditionalAccessExpressionSyntax)
                    {
                        break;
                    }

                    // A plain `field = value` (or `this.field = value`) anywhere counts as
                    // initialization, so the method returns without reporting; `??=` and other
                    // compound forms do not count.
                    if (memberAccessNode is AssignmentExpressionSyntax assignment
                        && assignment.IsKind(SyntaxKind.SimpleAssignmentExpression)
                        && assignment.Left == expression)
                    {
                        return;
                    }

                    if (memberAccessNode is ArgumentSyntax argumentSyntax)
                    {
                        var argType = argumentSyntax.RefKindKeyword;

                        // An argument with a ref, out or in keyword may be written by the callee,
                        // so it also counts as initialization. A missing or None keyword means a
                        // by-value argument.
                        if (!argType.IsMissing && !argType.IsKind(SyntaxKind.None))
                        {
                            return;
                        }
                    }

                    // After an ArgumentSyntax is reached the loop stops, because an argument is
                    // not an ExpressionSyntax.
                    expression = memberAccessNode;
                    memberAccessNode = memberAccessNode.Parent;
                }
            }

            // Looks up the tracked reference value of the operand within the current container.
            var refVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(
                model,
                visitInfo.ParentContainer,
                checkedNode
            );

            // null state of the field is known
            var checkResult = refVirtualValue?.IsNull is not null;

            // IsNull being either true or false means the analysis already knows the outcome, so
            // only an unknown state is reported.
            if (checkResult)
            {
                return;
            }

            // field may be null
            var nodeName = checkNode.Kind() switch
            {
                SyntaxKind.ConditionalAccessExpression => "?.",
                SyntaxKind.CoalesceAssignmentExpression => "??=",
                SyntaxKind.CoalesceExpression => "??",
                _ => "is", // IsPattern
            };
            // The message names the operator; the verbose message also names the field, as in
            // field "target" with "??".
            var fieldName = fieldSymbol.Name;
            var message = string.Format(AnalyzerResources.V3216Message, nodeName);
            var verboseMessage = string.Format(AnalyzerResources.V3216MessageVerbose, fieldName, nodeName);

            results.AppendError(this,
                checkNode,
                message,
                verboseMessage,
                verboseMessageTemplate: AnalyzerResources.V3216MessageVerbose
                );

            return;

            // Walks the access chain from the checked field outward. For `a.b.c`, c must be
            // inspector-visible, b must be a Component or a [Serializable] type and visible, and a
            // is then checked the same way.
            bool CanBeDisplayedInInspector(ExpressionSyntax expression, SemanticModelAdapter model)
            {
                var operand = expression;
                // The queue holds enclosing conditional accesses, nearest first, so member
                // bindings such as `.c` in `a?.c` can be resolved to their receiver `a`.
                var conditionalExpressions =
                    new Queue<ConditionalAccessExpressionSyntax>(
                        expression.Ancestors().OfType<ConditionalAccessExpressionSyntax>());

                while (true)
                {
                    // Each link of the chain must resolve to a field; a root such as a local,
                    // parameter or call makes the result false.
                    if (!model.TryGetSymbol(operand, out IFieldSymbol fieldSymbol))
                    {
                        return false;
                    }

                    // static
                    if (fieldSymbol.IsStatic)
                    {
                        return false;
                    }

                    // out of this solution
                    if (fieldSymbol.DeclaringSyntaxReferences.Length == 0)
                    {
                        return false;
                    }

                    // Type checks apply only to outer fields in the chain, not to the checked
                    // field itself.
                    if (operand != expression)
                    {
                        // in components
                        if (fieldSymbol.Type is not null)
                        {
                            // Unity components
                            if (TypeUtils.IsEqualOrBaseType("UnityEngine.Component", fieldSymbol.Type))
                            {
                                // Reaching a Component stops the walk with true, because fields
                                // further out no longer affect visibility.
                                break;
                            }

                            // this type has the serializable attribute
                            if (!fieldSymbol.Type.GetAttributes().
                                Any(atr => atr.AttributeClass.FullName() == "System.SerializableAttribute"))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // in the inspector
                    var attributes = fieldSymbol.GetAttributes();
                    // Visible only if public or marked SerializeField, and not marked
                    // HideInInspector.
                    if ((fieldSymbol.DeclaredAccessibility is not Accessibility.Public
                        && !attributes.Any(atr => atr.AttributeClass.FullName() == "UnityEngine.SerializeField"))
                        || attributes.Any(atr => atr.AttributeClass.FullName() == "UnityEngine.HideInInspector"))
                    {
                        return false;
                    }

                    if (operand is MemberBindingExpressionSyntax)
                    {
                        ExpressionSyntax exprToCheck = null;
                        var found = false;

                        // Dequeues conditional accesses until one whose receiver differs from the
                        // current operand. An empty queue means the chain ended, so the walk stops
                        // with true.
                        do
                        {
                            if (!conditionalExpressions.Any())
                            {
                                found = true;
                                break;
                            }

                            exprToCheck = conditionalExpressions.Dequeue().Expression.SkipParenthesizeCastAndAs();
                        }
                        while (exprToCheck == operand);

                        if (found)
                        {
                            break;
                        }

                        operand = exprToCheck;

                        continue;
                    }

                    // An identifier or any other non-member-access operand ends the chain
                    // successfully.
                    if (operand is not MemberAccessExpressionSyntax memberAccessExpression)
                    {
                        break;
                    }

                    // Moves one step outward, from `a.b` to `a`, ignoring parentheses, casts and
                    // `as`.
                    operand = memberAccessExpression.Expression.SkipParenthesizeCastAndAs();
                }

                return true;
            }
        }
    }
}
