/*
 * Reports calls to GetComponent-family methods in the UnityEngine namespace when the requested
 * type is not a UnityEngine.Component. Each visited invocation is resolved to a method symbol and
 * filtered by namespace and name. A generic call is then judged by its first type argument, and a
 * non-generic call with parameters by a typeof first argument. Interfaces are exempt on both
 * paths, but type parameters only on the generic one.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// V3213 The type passed to a GetComponent-like method should derive from UnityEngine.Component.
    /// </summary>
    public class V3213CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;
        public string ErrorCode => "V3213";

        public uint Level => 1;

        public uint CWEId => 628;

        /// <summary>
        /// Matched against the bound method's Name alone, so any UnityEngine method with one of
        /// these names is checked, whatever type declares it.
        /// </summary>
        string[] getComponentArr = new[] { "GetComponent",
                                            "GetComponentInChildren",
                                            "GetComponentInParent",
                                            "TryGetComponent",
                                            "GetComponents",
                                            "GetComponentsInChildren",
                                            "GetComponentsInParent", };

        public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            CheckNotCorrectGetComponentType(model, node, results);
        }


        private void CheckNotCorrectGetComponentType(SemanticModelAdapter model, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // If no method symbol is obtained, nothing is reported.
            if (model.TryGetSymbol(node, out IMethodSymbol methSymbol))



            {
                if (    methSymbol.ContainingNamespace.Name == "UnityEngine"
                     && getComponentArr.Contains(methSymbol.Name))
                {
                    if (methSymbol.TypeArguments.Any())
                    {
                        // Example: GetComponent<Rigidbody>() returns below, GetComponent<string>()
                        // is reported with the generic message, and GetComponent<IFoo>() or
                        // GetComponent<T>() is passed over.
                        ITypeSymbol arg = methSymbol.TypeArguments.First();

                        // Component itself passes as well as its subclasses.
                        if (arg.IsSubclassOf(model, "UnityEngine", "Component"))
                        {
                            return;
                        }
                        if (!(arg.TypeKind.Equals(TypeKind.Interface) ||


                              arg.TypeKind.Equals(TypeKind.TypeParameter)))
                        {


                            results.AppendError(this, node,
                            string.Format(AnalyzerResources.V3213MessageGeneric, methSymbol.Name));
                            return;





                        }
                    }
                    else if (methSymbol.Parameters.Any())
                    {
                        // Non-generic calls without parameters fall through both branches and are
                        // never reported.
                        CheckGetComponentTypeOf(model, node, results, methSymbol);

                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only when it reports. Only a typeof(...) written directly as the first
        /// argument is checked, so a Type held in a variable passes.
        /// </summary>
        bool CheckGetComponentTypeOf(SemanticModelAdapter model, InvocationExpressionSyntax node, AnalysisResults results, IMethodSymbol methSymbol)
        {
                if (node.ArgumentList.Arguments.FirstOrDefault()?.Expression is TypeOfExpressionSyntax expr)
                {
                    // As in the generic path, Component itself passes and interfaces are exempt.
                    if (model.TryGetSymbol(expr.Type, out ITypeSymbol typeSymbol) &&
                        (typeSymbol.TypeKind.Equals(TypeKind.Interface) ||
                         typeSymbol.IsSubclassOf(model, "UnityEngine", "Component")))
                    {
                        return false;
                    }
                    // Reached when the symbol lookup failed or the type is neither an interface
                    // nor a Component subclass, and the subclass test is retried on the type
                    // syntax before reporting. Example: typeof(string) is reported with the
                    // argument message.
                    if (!expr.Type.IsSubclassOf(model, "UnityEngine", "Component"))
                    {
                        results.AppendError(this, node,
                            string.Format(AnalyzerResources.V3213MessageArgument, methSymbol.Name));
                        return true;
                    }
                }
                return false;
        }
    }
}
