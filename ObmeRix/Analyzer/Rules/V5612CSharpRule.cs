/*
 * Reports integer TLS protocol values that share bits with any of four deprecated SSL/TLS flags,
 * on method calls, object creations and plain property assignments. When the call, constructor or
 * property has an annotation, the arguments it marks as weak-TLS targets are tested directly.
 * Otherwise virtual-value analysis looks for an argument value annotated as later used as a TLS
 * protocol, and reports both the argument and that use site. Every path uses
 * FindDeprecatedProtocolsInValue for the bit test and GetInvocationArgs to line arguments up with
 * parameter positions.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5612CSharpRule: ISingleErrorCodeRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V5612";
        public uint Level => 2;
        public uint CWEId => 326;
        public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Keys are bit masks tested with bitwise AND, not exact values, so a value that shares any
        /// bit with a key counts as that protocol.
        /// </summary>
        private readonly Dictionary<int, string> _deprecatedValues = new Dictionary<int, string>
        {
            [12] = "SSL 2.0",
            [48] = "SSL 3.0",
            [192] = "TLS 1.0",
            [768] = "TLS 1.1"
        };

        /// <summary>
        /// Annotated methods are checked locally by parameter position; unannotated ones rely on
        /// virtual-value annotations recorded for the argument values.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            var methodAnnotation = model.GetMethodAnnotation(node);
            if (methodAnnotation != null)
            {
                ApplyRuleLibMethodInvocation(node, methodAnnotation.Arguments, model, visitInfo, results);
            }
            else
            {
                ApplyRuleInterprocedural(node, model, visitInfo, results);
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            var objectCreationAnnotation = model.GetObjectCreationAnnotation(node);
            if (objectCreationAnnotation != null)
            {
                ApplyRuleLibMethodInvocation(node, objectCreationAnnotation.Arguments, model, visitInfo, results);
            }
            else
            {
                ApplyRuleInterprocedural(node, model, visitInfo, results);
            }
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            // Compound forms such as |= are skipped, so only a plain = assignment is checked.
            if (!node.IsKind(SyntaxKind.SimpleAssignmentExpression))
                return;

            // Fields and locals fail this lookup and are ignored.
            if (!model.TryGetSymbol(node.Left, out IPropertySymbol symbol))
                return;

            var propertyAnnotation = model.GetPropertyAnnotation(symbol);
            if (propertyAnnotation != null && propertyAnnotation.WeakTLSTarget)
            {
                AppendErrorIfValueIsDeprecated(node.Right, model, visitInfo, results);
                return;
            }

            // Only properties declared in the analyzed source take the interprocedural path, so an
            // unannotated property from a referenced assembly is not reported.
            if (symbol.DeclaringSyntaxReferences.Length > 0)
            {
                ApplyRuleInterprocedural(node, model, visitInfo, results);
            }
        }

        private void ApplyRuleInterprocedural(ExpressionSyntax invocation, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            // An expression kind that GetInvocationArgs does not handle yields an empty list, so
            // the virtual-value search never starts for it.
            var invocationArgs = GetInvocationArgs(invocation, model);
            if (invocationArgs.Count == 0)
            {
                return;
            }
            var valuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(invocation);
            for (int i = 0; i < invocationArgs.Count; i++)
            {
                var invocationArg = invocationArgs[i];

                // Only the first integer value among the argument's annotated values is examined;
                // its UsedAsTLSProtocol annotation, if any, carries the value seen where it was
                // used and the syntax of that use.
                var valueAtSite = VirtualValuesUtils
                    .GetAnnotatedValuesFromArgument(model, valuesContainer, invocation, invocationArg,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<IntegerVirtualValue>()
                    .FirstOrDefault()?.FindAnnotation<UtilizationEventType>(UtilizationEventType.UsedAsTLSProtocol);

                // Skips arguments with no integer value, no such annotation, or a non-integer
                // value at the use site.
                if (!(valueAtSite?.ValueAtSite is IntegerVirtualValue protocolValue))
                {
                    continue;
                }


                var deprecatedProtocols = FindDeprecatedProtocolsInValue(protocolValue);
                if (deprecatedProtocols.Count == 0)
                {
                    continue;
                }

                var protocols = string.Join(", ", deprecatedProtocols);
                // A property assignment has one argument, the right side, so this message names no
                // position.
                if (invocation is AssignmentExpressionSyntax assignment)
                {
                    results.AppendError(this,
                        new[] { invocationArg, valueAtSite.Site },
                        string.Format(AnalyzerResources.V5612MessageInterproceduralProperty, protocols),
                        string.Format(AnalyzerResources.V5612MessageInterproceduralPropertyVerbose, invocationArg.GetNormalizedText(), protocols),
                        verboseMessageTemplate: AnalyzerResources.V5612MessageInterproceduralPropertyVerbose);
                }
                else
                {
                    // Positions are one-based; for a reduced extension call the receiver is
                    // argument 1 because GetInvocationArgs puts it first.
                    var argIndex = SyntaxNodeUtils.GetIndexNumberAsString(i + 1);
                    results.AppendError(this,
                        new[] { invocationArg, valueAtSite.Site },
                        string.Format(AnalyzerResources.V5612MessageInterprocedural, argIndex, protocols),
                        string.Format(AnalyzerResources.V5612MessageInterproceduralVerbose, argIndex,
                            invocationArg.GetNormalizedText(), protocols),
                        verboseMessageTemplate: AnalyzerResources.V5612MessageInterproceduralVerbose);
                }
            }
        }

        /// <summary>
        /// Each parameter annotation flagged WeakTLSTarget is matched by its index to the argument
        /// list from GetInvocationArgs and checked by AppendErrorIfValueIsDeprecated; a null
        /// annotation list checks nothing.
        /// </summary>
        private void ApplyRuleLibMethodInvocation(ExpressionSyntax invocationNode, List<CSharpMethodArgumentAnnotation> argsAnnotations, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            if (argsAnnotations == null)
            {
                return;
            }

            var invocationArgs = GetInvocationArgs(invocationNode, model);

            // For example, annotations [plain, weak, plain, weak] yield indexes 1 and 3.
            foreach (var protocolArgMethdIndex in argsAnnotations.Select((argAnnotation, index) => argAnnotation.WeakTLSTarget ? (int?)index : null).Where(index => index.HasValue).Select(index => index.Value))
            {
                // Returns rather than continuing, so once one flagged index is past the end of the
                // argument list, no later flagged index is checked either.
                if (protocolArgMethdIndex >= invocationArgs.Count)
                {
                    // Happens when the parameter in declared as params array
                    // In this case, there is no much we can do, because we don't know the actual number of parameters 
                    // (unless we can retreive this information from a virtual value
                    return;
                }

                var protocolArg = invocationArgs[protocolArgMethdIndex];
                AppendErrorIfValueIsDeprecated(protocolArg, model, visitInfo, results);
            }
        }

        /// <summary>
        /// Only a value known to be one exact integer is tested; a range of possibilities gives an
        /// empty list, as does a bound outside int. Example: 60 shares bits with keys 12 and 48, so
        /// SSL 2.0 and SSL 3.0 are both returned, while 3072 shares none and zero shares none.
        /// </summary>
        private IReadOnlyList<string> FindDeprecatedProtocolsInValue(IntegerVirtualValue value)
        {
            if (!value.IsSingleValue)
                return System.Array.Empty<string>();

            var intProt = value.GetMinBound();
            if (intProt < int.MinValue || intProt > int.MaxValue)
                return System.Array.Empty<string>();
            var intProtInt = (int)intProt;

            var foundDeprecated = new List<string>();
            foreach (var protEntry in _deprecatedValues)
            {
                if ((intProtInt & protEntry.Key) != 0)
                {
                    foundDeprecated.Add(protEntry.Value);
                }
            }

            return foundDeprecated;
        }

        /// <summary>
        /// Used where the target is known to take a protocol value, so the expression's own integer
        /// value is tested and the error is placed on that expression with an empty verbose
        /// message.
        /// </summary>
        private void AppendErrorIfValueIsDeprecated(ExpressionSyntax exprToCheck, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            var value = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, exprToCheck);

            var deprecatedProtocols = FindDeprecatedProtocolsInValue(value);
            if (deprecatedProtocols.Count > 0)
            {
                var protocols = string.Join(", ", deprecatedProtocols);
                results.AppendError(this,
                    exprToCheck,
                    string.Format(AnalyzerResources.V5612Message, protocols),
                    "");
            }
        }

        /// <summary>
        /// Builds the argument expressions in parameter order: a property assignment gives just its
        /// right side, an invocation its written arguments, an object creation its constructor
        /// arguments, and any other node an empty list.
        /// </summary>
        private static List<ExpressionSyntax> GetInvocationArgs(ExpressionSyntax invocationNode, SemanticModelAdapter model)
        {
            var args = new List<ExpressionSyntax>();
            if (invocationNode is AssignmentExpressionSyntax propertyAssignment && model.GetSymbol(propertyAssignment.Left) is IPropertySymbol)
            {
                args.Add(propertyAssignment.Right);
            }
            else
            {
                BaseArgumentListSyntax argList = null;
                if (invocationNode is InvocationExpressionSyntax inv)
                {
                    argList = inv.ArgumentList;
                    // An extension method called as x.M(a) binds x to its first parameter, so x is
                    // added ahead of the written arguments to keep annotation indexes aligned.
                    if (inv.Expression is MemberAccessExpressionSyntax memberAccess && model.GetSymbol(invocationNode) is IMethodSymbol method && method.MethodKind == MethodKind.ReducedExtension)
                    {
                        args.Add(memberAccess.Expression);
                    }
                }
                else if (invocationNode is ObjectCreationExpressionSyntax objCreation)
                {
                    argList = objCreation.ArgumentList;
                }

                // An object creation written with only an initializer, such as new T { ... }, has
                // no argument list, which leaves argList null.
                var manualArgs = argList?.Arguments.Select(arg => arg.Expression);
                if (manualArgs != null)
                {
                    args.AddRange(manualArgs);
                }
            }
            return args;
        }
    }
}
