/*
 * Reports code that puts a UnityEngine object into a System WeakReference, either by passing it to
 * a WeakReference constructor (explicit or target-typed new) or by calling SetTarget on one. Each
 * of the three visitor entry points forwards its node to one of two checks, and no state is kept
 * between calls. Both checks pick the target argument, require that its symbol and type resolve,
 * and then report one V3208 error on the whole creation or call node when the Unity object test
 * succeeds.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.Utils;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3208CSharpRule : ISingleErrorCodeRule,
        IVisitObjectCreationExpressionRule,
        IVisitInvocationExpressionRule,
        IVisitImplicitObjectCreationExpressionRule
    {
        public string ErrorCode => "V3208";

        public uint Level => 1;

        public uint CWEId => 686u;

        public AnalyzerType AnalyzerType => AnalyzerType.Unity;

        public void VisitObjectCreationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            FindUnityObjWeakRefCreation(model, node, results);
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            FindUnityObjWeakRefCreation(model, node, results);
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            FindUnityObjWeakRefInvocationSet(model, node, results);
        }

        private void FindUnityObjWeakRefCreation(SemanticModelAdapter model, BaseObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            var typeSymbol = model.GetTypeSymbol(node);
            // Only simple names are compared, so any type named WeakReference whose innermost
            // namespace is named System passes, whether generic or not.
            if (typeSymbol?.Name != "WeakReference" || typeSymbol?.ContainingNamespace?.Name != "System")
            {
                return;
            }

            // A null result, for example from a construction with no arguments, means there is no
            // object argument to check, and the creation is ignored.
            var argument = WeakRefArgumentObjectExpression(node.ArgumentList.Arguments, model);
            if (argument == null)
            {
                return;
            }

            var objName = model.GetSymbol(argument)?.Name;
            var objFullName = model.GetTypeSymbol(argument)?.FullName();
            // An argument whose symbol or type cannot be resolved is skipped before the Unity
            // check.
            if (objName == null || objFullName == null)
            {
                return;
            }

            if (UnityUtils.IsUnityEngineObject(argument, model))
            {
                results.AppendError(this, node, AnalyzerResources.V3208Message);
            }
        }

        /// <summary>
        /// Returns the expression passed as the tracked object, or null when there are no arguments
        /// or no named argument qualifies.
        /// </summary>
        private ExpressionSyntax WeakRefArgumentObjectExpression(
            SeparatedSyntaxList<ArgumentSyntax> WeakRefArrguments,
            SemanticModelAdapter model
        )
        {
            if (WeakRefArrguments.Count == 0)
            {
                return null;
            }

            ExpressionSyntax objArgument = null;
            // A positional first argument is taken as the target, because both constructors take
            // the object first; for new WeakReference(go, true) this returns go.
            if (WeakRefArrguments.First().NameColon == null)
            {
                objArgument = WeakRefArrguments.First().Expression;
                return objArgument;
            }

            //WeakReference(object target),WeakReference(object target, bool trackResurrection)
            foreach (var argument in WeakRefArrguments)
            {
                // With named arguments the order may differ, so the loop stops at the first named
                // argument whose NameColon expression resolves to a type with the full name of
                // System.Object.
                if (argument.NameColon != null && model.GetTypeSymbol(argument.NameColon.Expression).FullName() == typeof(object).FullName)
                {
                    objArgument = argument.Expression;
                    break;
                }
            }

            return objArgument;
        }

        private void FindUnityObjWeakRefInvocationSet(SemanticModelAdapter model, InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            if (!model.TryGetSymbol(node, out IMethodSymbol methodSymbol))
            {
                return;
            }

            // Only SetTarget on a type named WeakReference in a namespace named System passes,
            // again by simple names.
            if (methodSymbol.ContainingType.Name != "WeakReference" || 
                methodSymbol.ContainingNamespace.Name != "System" || 
                methodSymbol.Name != "SetTarget")
            {
                return;
            }

            var argument = node.ArgumentList.Arguments.FirstOrDefault()?.Expression;
            // On this path the Unity object test runs before the symbol and type checks, but all
            // three conditions must still hold before an error is reported.
            if (!UnityUtils.IsUnityEngineObject(argument, model))
            {
                return;
            }

            var objName = model.GetSymbol(argument)?.Name;
            var objFullName = model.GetTypeSymbol(argument)?.FullName();
            if (objName == null || objFullName == null)
            {
                return;
            }

            results.AppendError(this, node, AnalyzerResources.V3208Message);
        }
    }
}
