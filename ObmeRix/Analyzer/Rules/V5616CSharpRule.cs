/*
 * Taint rule for untrusted data reaching process launching, built on TaintRuleBase. The class
 * supplies message texts, tells which annotated arguments and properties are targets, and says
 * which values count as sanitized. GetCWEId picks the CWE number from where the tainted value
 * lands. A value in the arguments slot gets 88, one in the file-name slot gets 78, and anything
 * else falls back to 77. It checks, in turn, a direct Process.Start argument, an assignment to an
 * Arguments or FileName property, and a ProcessStartInfo constructor argument reached by climbing
 * out of the previous infector's enclosing expression.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5616CSharpRule : TaintRuleBase, ISingleErrorCodeRule, ISASTRuleInfo
    {
        public override string ErrorCode => "V5616";

        public override uint Level => 2;

        public override uint CWEId => CommandInjectionCommonCWE;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cwe)
        {
            // Argument injection has its own short and verbose texts; every other CWE takes its
            // short text from GetDefaultMessage and shares the general verbose text.
            if (cwe == ArgumentInjectionCWEId)
                return new MessageInfo(AnalyzerResources.V5616MessageArgumentInjection,
                    AnalyzerResources.V5616MessageArgumentInjectionVerbose,
                    infectorStr);

            return new MessageInfo(GetDefaultMessage(cwe),
                AnalyzerResources.V5616MessageVerbose,
                infectorStr);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cwe)
        {
            return new MessageInfo(AnalyzerResources.V5616MessageInterprocedural,
                AnalyzerResources.V5616MessageInterproceduralVerbose,
                methodKindStr, indexNumberAsString, infectorStr);
        }

        /// <summary>
        /// Both texts use the same interprocedural resource, and no infector is formatted in, only
        /// the method kind and index.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr,
                                                                                       string indexNumberAsString,
                                                                                       uint cwe)
        {
            return new MessageInfo(AnalyzerResources.V5616MessageInterprocedural,
                AnalyzerResources.V5616MessageInterprocedural,
                methodKindStr, indexNumberAsString);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new MessageInfo(AnalyzerResources.V5616MessageInterproceduralProperty,
                AnalyzerResources.V5616MessageInterproceduralPropertyVerbose,
                infectorStr);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            // Only the short text is given, with no format arguments.
            return new MessageInfo(AnalyzerResources.V5616MessageInterproceduralProperty);
        }

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.CommandInjectionTarget;
        }

        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode, SyntaxNode, int) interprocInfo = default((SyntaxNode, SyntaxNode, int)),
            ExpressionSyntax previousInfector = null
        )
        {
            // Applies only outside interprocedural cases, where the tuple is default. For
            // `Process.Start("cmd", tainted)` the parameter is "arguments", giving 88, and for
            // `Process.Start(tainted)` it is "fileName", giving 78. Any other parameter name gives
            // 77, but "startInfo" falls through to the checks below.
            if (interprocInfo == default((SyntaxNode, SyntaxNode, int))
                && infector.Parent is ArgumentSyntax infectorArgument
                && TryRetreiveParameterNameForArgument(typeof(Process), "Start", infectorArgument, model, out var argumentName))
            {
                if (argumentName != "startInfo")
                {
                    if (argumentName == "arguments")
                        return ArgumentInjectionCWEId;

                    if (argumentName == "fileName")
                        return NotArgumentInjectionCWEId;

                    return CommandInjectionCommonCWE;
                }
            }

            // For example `psi.Arguments = tainted` yields 88 and `psi.FileName = tainted` yields
            // 78.
            if (interprocInfo == default((SyntaxNode, SyntaxNode, int))
                && IsInfectorAssignedToKnownProperty(model, infector, out var cwe))

                return cwe.Value;

            // With no previous infector there is no expression to climb from, so the general CWE
            // is used.
            if (previousInfector is null)
                return CommandInjectionCommonCWE;

            var newInfector = previousInfector as SyntaxNode;
            var lastParent = newInfector.Parent;

            if (lastParent is null)
                return CommandInjectionCommonCWE;

            // Climbs while the node is an operand of `+`, sits inside an interpolated string, or
            // is the receiver of a member access or call. For `new ProcessStartInfo("cmd", "/c " +
            // input)` it climbs from `input` to the `+` expression, whose parent is the argument.
            // For `$"{input}"` it climbs through the interpolation to the string, and for
            // `input.Trim()` through the member access to the invocation.
            while (lastParent.IsKind(SyntaxKind.AddExpression)
                || lastParent.IsKind(SyntaxKind.Interpolation)
                || lastParent.IsKind(SyntaxKind.InterpolatedStringExpression)
                || (lastParent as MemberAccessExpressionSyntax)?.Expression == newInfector
                || (lastParent as InvocationExpressionSyntax)?.Expression == newInfector)
            {

                newInfector = lastParent;
                lastParent = lastParent.Parent;

                // Reaching the root without a stopping point means no known target, so the general
                // CWE is returned.
                if (lastParent is null)
                    return CommandInjectionCommonCWE;
            }

            // Catches assignments of the whole built-up expression, such as `psi.FileName = dir +
            // input`.
            if (IsInfectorAssignedToKnownProperty(model, newInfector, out cwe))
                return cwe.Value;

            // ".ctor" is the Roslyn method name for constructors, so this matches arguments of
            // `new ProcessStartInfo(fileName, arguments)`; any other parameter falls through to
            // 77.
            if (newInfector.Parent is ArgumentSyntax argument
                && TryRetreiveParameterNameForArgument(typeof(ProcessStartInfo), ".ctor", argument, model, out argumentName))
            {
                if (argumentName == "fileName")
                    return NotArgumentInjectionCWEId;

                if (argumentName == "arguments")
                    return ArgumentInjectionCWEId;
            }

            return CommandInjectionCommonCWE;
        }

        /// <summary>
        /// Resolves the call or object creation that owns the argument list. It requires the call
        /// to be the named method on the given type, then maps the argument to a parameter by its
        /// position. Positions past the end of the parameter list, or any other method, yield false
        /// with a null name.
        /// </summary>
        bool TryRetreiveParameterNameForArgument(Type type, string methodName, ArgumentSyntax argument, SemanticModelAdapter model, out string parameterName)
        {
            if (argument.Parent is ArgumentListSyntax arguments
                && model.TryGetSymbol(arguments.Parent, out IMethodSymbol method)
                && TypeUtils.AreTypesEqual(method.ContainingType, type)
                && method.Name == methodName)
            {
                var index = arguments.Arguments.IndexOf(argument);

                if (index >= 0
                    && index < method.Parameters.Length)
                {
                    parameterName = method.Parameters[index].Name;
                    return true;
                }
            }

            parameterName = null;
            return false;
        }

        bool IsInfectorAssignedToKnownProperty(SemanticModelAdapter model, SyntaxNode infector, out uint? cwe)
        {
            cwe = null;

            // The infector must be the right side of the assignment and the left side must resolve
            // to a property. Only the property name is compared; the declaring type is not
            // checked.
            if (infector.Parent is AssignmentExpressionSyntax assignment
                && assignment.Right == infector
                && model.TryGetSymbol(assignment.Left, out IPropertySymbol property))
            {
                if (property.Name == "Arguments")
                    cwe = ArgumentInjectionCWEId;
                else if (property.Name == "FileName")
                    cwe = NotArgumentInjectionCWEId;
            }

            // True only when the property was Arguments or FileName and so set a CWE.
            return cwe != null;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            if (cweId == ArgumentInjectionCWEId)
                return AnalyzerResources.V5616MessageArgumentInjection;

            return AnalyzerResources.V5616Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            if (cweId == ArgumentInjectionCWEId)
                return AnalyzerResources.V5616MessageArgumentInjectionVariableVerbose;

            return AnalyzerResources.V5616MessageVariableVerbose;
        }

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            return annotation.CommandInjectionTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.CommandInjectionTarget;
        }

        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            // A value counts as sanitized only when its annotation is marked sanitized for the
            // Unspecified sanitization type.
            return annotation.IsSanitized(SanitizationType.Unspecified);
        }

        protected override SyntaxNode[] GetNodesArrayForPositions(ExpressionSyntax infector, SyntaxNode infectionSource, ExpressionSyntax previousInfector = null)
        {
            // The infector comes first and the infection source last, with the previous infector
            // placed between them when there is one.
            return previousInfector is null ? new SyntaxNode[2] { infector, infectionSource }
                                            : new SyntaxNode[3] { infector, previousInfector, infectionSource };
        }

        protected override SyntaxNode[] GetNodesArrayForPositionsInterprocedural(ExpressionSyntax infector, SyntaxNode interprocSite, SyntaxNode infectionSource, ExpressionSyntax previousInfector = null)
        {
            // Same order as the non-interprocedural form, with the call site inserted just before
            // the infection source.
            return previousInfector is null ? new SyntaxNode[3] { infector, interprocSite, infectionSource }
                                            : new SyntaxNode[4] { infector, previousInfector, interprocSite, infectionSource };
        }

        public IEnumerable<string> SASTIds { get; } = new[] { AnalysisResults.GetOWASPId(5, 3, 8) };

        /// <summary>
        /// 77 is the fallback for any target that is not recognised as the argument or file-name
        /// slot.
        /// </summary>
        private const uint CommandInjectionCommonCWE = 77;
        /// <summary>
        /// Used when tainted data lands in a process's arguments.
        /// </summary>
        private const uint ArgumentInjectionCWEId = 88;
        /// <summary>
        /// Used when tainted data selects the program to run, through a fileName parameter or a
        /// FileName property.
        /// </summary>
        private const uint NotArgumentInjectionCWEId = 78;
    }
}
