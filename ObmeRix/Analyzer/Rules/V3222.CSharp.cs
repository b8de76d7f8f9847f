/*
 * Reports an inline `new` expression passed straight into another constructor when the outer
 * constructor's annotation marks that argument as a possible resource leak and the inner type is a
 * System- or Microsoft-namespace type implementing System.IDisposable. Both the explicit and the
 * target-typed creation visitors hand their node to ProcessObjectCreationExpression. That method
 * walks the annotated arguments and passes each flagged argument's expression to CheckArguments,
 * which filters it and appends the error.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using SemanticModelAdapter = BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3222CSharpRule : ISingleErrorCodeRule, IVisitObjectCreationExpressionRule, IVisitImplicitObjectCreationExpressionRule
    {
        public string ErrorCode => "V3222";
        public uint Level => 3;
        public uint CWEId => 772;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
                                                  ImplicitObjectCreationExpressionSyntax node,
                                                  AnalysisResults results)
        {
            ProcessObjectCreationExpression(model, visitInfo, node, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            ProcessObjectCreationExpression(model, visitInfo, node, results);
        }

        public void ProcessObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            BaseObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            // Creations inside code marked as a unit test are never reported.
            if (node.IsInsideUnitTestMarked(model))
                return;

            // With no annotation for the constructor, no argument can be flagged, so the whole
            // node is skipped.
            var annotation = model.GetObjectCreationAnnotation(node, true);
            if (annotation == null)
                return;

            foreach (var argAnnotation in annotation.Arguments)
            {
                if (!argAnnotation.PossibleResourceLeak)
                    continue;
                // ArgumentIndex selects the argument by position in the outer creation's argument
                // list. If that argument is not itself a `new` expression, the `as` cast yields
                // null and CheckArguments returns at once.
                CheckArguments(model, node.ArgumentList.Arguments[argAnnotation.ArgumentIndex].Expression as BaseObjectCreationExpressionSyntax, node, results);
            }
        }
        
        private bool ImplementsIDipsosable(SemanticModelAdapter model, SyntaxNode identifierType)
        {
            var typeInfo = model.GetTypeSymbol(identifierType);
            if (typeInfo == null)
            {
                return false;
            }

            // AllInterfaces includes interfaces inherited through base types, so a subclass of a
            // disposable type also matches.
            return typeInfo.AllInterfaces.Any(someInterf => someInterf.Name == "IDisposable" &&
                                                            someInterf.ContainingNamespace.Name == "System");
        }

        public void CheckArguments(SemanticModelAdapter model, BaseObjectCreationExpressionSyntax objectCreation, BaseObjectCreationExpressionSyntax mainObject, AnalysisResults results)
        {
            if (objectCreation == null)
                return;
            var typeInfo = model.GetTypeSymbol(objectCreation);
            var nameSpace = typeInfo?.ContainingNamespace?.GetCachedSymbolString();
            if (nameSpace == null)
                return;
            // The namespace test is a plain prefix match on the namespace string, so nested
            // namespaces such as System.IO pass.
            if (!nameSpace.StartsWith("System") && !nameSpace.StartsWith("Microsoft"))
                return;
            if (!ImplementsIDipsosable(model, objectCreation))
                return;
            // For a flagged `new StreamReader(new FileStream(...))`, the verbose message is
            // formatted with "FileStream" and then "StreamReader", and the error is placed on the
            // inner creation.
            results.AppendError(this, objectCreation, AnalyzerResources.V3222Message,
                string.Format(AnalyzerResources.V3222MessageVerbose,
                    model.GetTypeSymbol(objectCreation)?.Name,
                    model.GetTypeSymbol(mainObject)?.Name), verboseMessageTemplate: AnalyzerResources.V3222MessageVerbose, sastMetrics: new[] { "SEC-LEAKS" });
        }
    }
}
