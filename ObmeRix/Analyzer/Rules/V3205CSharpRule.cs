/*
 * Reports `new` expressions, explicit or target-typed, whose created type is or derives from a
 * Unity type that must be made through a factory method. Both visitor entry points share
 * ApplyRule, which resolves the created type and tests it against each key of the lookup table.
 * AppendError reads the matching entry to build the messages.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Generic;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3205CSharpRule : ISingleErrorCodeRule, IVisitObjectCreationExpressionRule, IVisitImplicitObjectCreationExpressionRule
    {
        /// <summary>
        /// Keyed by the full base type name; the value holds the short name shown in the message
        /// and the method to suggest instead.
        /// </summary>
        private Dictionary<string, (string, string)> _targetTypeAndCreationMethodNames =
            new()
            {
                { "UnityEngine.MonoBehaviour", ("MonoBehaviour", "GameObject.AddComponent") },
                { "UnityEngine.ScriptableObject", ("ScriptableObject", "ScriptableObject.CreateInstance") },
            };

        public string ErrorCode => "V3205";
        public uint Level => 1;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.Cpp;

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule(model, node, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule(model, node, results);
        }

        private void ApplyRule(SemanticModelAdapter model, BaseObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            var nodeTypeSymbol = model.GetTypeSymbol(node);
            if (nodeTypeSymbol == null)
                return;

            // The loop breaks on the first matching key, so each creation expression yields at
            // most one error.
            foreach (var typeName in _targetTypeAndCreationMethodNames.Keys)
            {
                if (TypeUtils.IsEqualOrBaseType(typeName, nodeTypeSymbol))
                {
                    AppendError(node, typeName, nodeTypeSymbol.Name, results);

                    break;
                }
            }
        }

        private void AppendError(BaseObjectCreationExpressionSyntax node, string baseTypeFullName, string typeName, AnalysisResults results)
        {
            (string targetTypeName, string creationMethodName) = _targetTypeAndCreationMethodNames[baseTypeFullName];

            // The verbose message names the concrete type being created, while the main message
            // names the base type from the table. Both are filled into the same template.
            var shortMessage = string.Format(AnalyzerResources.V3205Message, typeName, creationMethodName);
            var fullMessage = string.Format(AnalyzerResources.V3205Message, targetTypeName, creationMethodName);

            results.AppendError(
                ruleInfo: this,
                node: node,
                message: fullMessage,
                verboseMessage: shortMessage,
                verboseMessageTemplate: AnalyzerResources.V3205Message
            );
        }
    }
}
