/*
 * Taint rule for tainted data reaching regular expression calls (CWE 1333). It supplies the
 * message resources, the ReDoSTarget annotation flag that marks a target, and the sanitization
 * kind that clears one. Before an error is appended, CheckExceptionsBeforeAppendError inspects the
 * regex call receiving the tainted argument and returns true unless VulnerableRegexUtils finds
 * unsafe patterns. It stores those patterns in two fields that CreateBasicMessageInfo and
 * FormatMessage later read. As a result, a basic message reflects whichever direct check ran most
 * recently.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using System;
using System.Collections.Generic;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5626CSharpRule : TaintRuleBase, IRuleInfo
    {
        public override string ErrorCode => "V5626";

        public override uint Level => 1;

        public override uint CWEId => 1333;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Text listing the unsafe patterns from the latest direct check; it stays empty until a
        /// check records one.
        /// </summary>
        private string _unsafeRegexesForMessage = String.Empty;

        /// <summary>
        /// Number of unsafe patterns from the latest direct check; it is 0 until then, which
        /// FormatMessage treats as singular.
        /// </summary>
        private int _unsafeRegexesCount;

        /// <summary>
        /// Every finding gets the rule's CWE 1333, whatever the infector or interprocedural data.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, 
            SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }

        protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe,
            IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
            // Adds the SEC-TAINT tag alongside the message, the verbose message and its format
            // data.
            results.AppendError(this, positions, messageInfo.Message, messageInfo.VerboseMessage, level, cwe, 
                messageInfo.VerboseMessageFormat, new[] { "SEC-TAINT" });
        }

        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
        {
            var message = AnalyzerResources.V5626Message;
            // Only the verbose text is adjusted for plural, and the stored pattern list follows
            // the infector as a format argument.
            var messageVerbose = FormatMessage(AnalyzerResources.V5626MessageVerbose);
            return new MessageInfo(message, messageVerbose, infectorStr, _unsafeRegexesForMessage);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString,
            string infectorStr, uint cweId)
        {
            var message = AnalyzerResources.V5626MessageInterprocedural;
            var messageVerbose = AnalyzerResources.V5626MessageInterproceduralVerbose;
            return new MessageInfo(message, messageVerbose, methodKindStr, indexNumberAsString, infectorStr);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString,
            uint cweId)
        {
            var message = AnalyzerResources.V5626MessageInterprocedural;
            var messageVerbose = AnalyzerResources.V5626MessageInterprocedural;
            return new MessageInfo(message, messageVerbose, methodKindStr, indexNumberAsString);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property,
            string infectorStr)
        {
            var message = AnalyzerResources.V5626MessageInterproceduralProperty;
            var messageVerbose = AnalyzerResources.V5626MessageInterproceduralPropertyVerbose;
            return new MessageInfo(message, messageVerbose, infectorStr);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            // Without an infector, only the short property message is given.
            return new MessageInfo(AnalyzerResources.V5626MessageInterproceduralProperty);
        }

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.ParsedByVulnerableRegex;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5626Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return FormatMessage(AnalyzerResources.V5626MessageVariableVerbose);
        }

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            // A method argument is a target when its annotation sets ReDoSTarget; properties use
            // the same flag below.
            return annotation.ReDoSTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.ReDoSTarget;
        }

        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            // Only ReDoS sanitization clears the taint; other sanitization kinds leave the finding
            // in place.
            return annotation.IsSanitized(SanitizationType.ReDos);
        }

        protected override bool CheckExceptionsBeforeAppendError(ExpressionSyntax infector, SyntaxNode infectionSource,
            SemanticModelAdapter model, VisitInfoContainer container, AnalysisResults results,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            // The call whose argument the infector is.
            var node = (infector.Parent as ArgumentSyntax)?.Parent?.Parent;
            var unsafeRegexes = new List<string>();
            if (node is InvocationExpressionSyntax invocationExpr)
            {
                var (interprocNode, prevInterprocNode, count) = interprocInfo;
                // Regex analysis runs only for a direct finding, where all three tuple parts are
                // default. Interprocedural findings go straight to the base checks and leave both
                // fields unchanged.
                if (interprocNode is null && prevInterprocNode is null && count == default)
                {
                    var token = container.Walker.TimeoutAndGlobalCancellationToken;
                    var visitor = VirtualValuesFinder.Create(model, container, invocationExpr, token);
                    var container1 = visitor.GetVirtualValuesContainer(invocationExpr);
                    // Static and instance calls are checked by separate helpers, chosen by
                    // IsStaticInvocation; each one fills unsafeRegexes through its out parameter.
                    var isStatic = VulnerableRegexUtils.IsStaticInvocation(invocationExpr, model);
                    if ((isStatic && !VulnerableRegexUtils.IsUnsafeStaticInvocation(
                        invocationExpr, model, container1, token, out unsafeRegexes))
                            || (!isStatic && !VulnerableRegexUtils.IsUnsafeNotStaticInvocation(
                        invocationExpr, model, container1, token, out unsafeRegexes)))
                    {
                        // A call that the chosen helper doesn't judge unsafe returns true here,
                        // without consulting the base checks.
                        return true;
                    }
                    // A null list, even after an unsafe verdict, also ends the check with true.
                    if (unsafeRegexes is not null)
                    {
                        _unsafeRegexesCount = unsafeRegexes.Count;
                        _unsafeRegexesForMessage = VulnerableRegexUtils.UnsafeRegexesToString(unsafeRegexes);
                    }
                    else
                        return true;
                }
            }

            // Also reached when the infector isn't an argument of an invocation, in which case no
            // regex analysis runs and the fields keep earlier values.
            return base.CheckExceptionsBeforeAppendError(infector, infectionSource, model, container, results, interprocInfo);
        }

        private string FormatMessage(string message)
        {
            // Example: 2 unsafe patterns turn "pattern(s)" into "patterns", while 1 or 0 turn it
            // into "pattern".
            if (_unsafeRegexesCount > 1)
                return message.Replace("pattern(s)", "patterns");
            return message.Replace("pattern(s)", "pattern");
        }
    }
}
