/*
 * Flags MonoBehaviour Invoke and coroutine calls whose first argument is a string literal naming
 * the method. The call must resolve to a method declared on UnityEngine.MonoBehaviour with a
 * listed name, and its arguments are then mapped to parameters. A literal first argument is
 * reported at the literal itself, with a confidence set by whether its text names any visible
 * symbol.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis.Operations;
using Microsoft.CodeAnalysis.Text;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// V3215 It is incorrect to use string literals to specify the name of a method being called within this MonoBehaviour context, since it may be subject to change in the future. Use nameof() to specify the name of the method.
    /// </summary>
    internal class V3215CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;
        public string ErrorCode => "V3215";

        public uint Level => 3;

        public uint CWEId => 1106; //CWE-1106: Insufficient Use of Symbolic Constants.

        string[] _methodsArr = new[] { "Invoke", "InvokeRepeating", "CancelInvoke", "StartCoroutine", "StopCoroutine" };

        public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            CheckInvokeAndCoroutineOnStringLiteral(model, node, results);
        }

        private void CheckInvokeAndCoroutineOnStringLiteral(SemanticModelAdapter model, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // The full name of the containing type must match exactly, so a same-named method
            // declared on a derived type does not qualify.
            if (     model.TryGetSymbol(node, out IMethodSymbol sym)
                 && sym is IMethodSymbol methodSym
                 && methodSym.ContainingType.FullName() == "UnityEngine.MonoBehaviour"
                 && _methodsArr.Contains(methodSym.Name))
            {


                // When the mapping fails, nothing is reported.
                if (SyntaxNodeUtils.TryGetArgumentParametersMapping(model, node, node.ArgumentList, out var args, out _))
                {
                    // A constant, a concatenation or an interpolated string is not a literal node
                    // and passes unreported.
                    if (args.FirstOrDefault().Item2 is LiteralExpressionSyntax literalNode)
                    {
                        string literalValue = literalNode.Token.ValueText;
                        uint confidence = 3;


                        // Lookup is by name at the literal's start, with no container. Example:
                        // Invoke("Respawn") in a class declaring Respawn keeps confidence 3, while
                        // a misspelling that matches nothing drops to 1.
                        if (!model.LookupSymbols(literalNode.Span.Start, null, literalValue).Any())
                        {
                            confidence = 1;
                        }

                        results.AppendError(this, literalNode,
                                    string.Format(AnalyzerResources.V3215Message, methodSym.Name),
                                    string.Format(AnalyzerResources.V3215MessageVerbose,
                                                                          literalNode.Token.ValueText,
                                                                          methodSym.Name),
                                    confidence, verboseMessageTemplate: AnalyzerResources.V3215MessageVerbose);
                    }
                }
            }
        }
    }
}
