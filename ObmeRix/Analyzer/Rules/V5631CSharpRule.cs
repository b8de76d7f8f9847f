/*
 * Reports taint-flow warnings where influenced data reaches a method argument annotated as a
 * format string (CWE 134), using the taint machinery of TaintRuleBase plus these overrides for
 * messages, CWE and sanitization. Each warning is appended once per enabled alias, V5631 and
 * V3232. Before appending, CheckExceptionsBeforeAppendError returns true at once for taint
 * starting at a parameter. Otherwise it compares the number of arguments after the tainted one
 * with the distinct placeholder indexes found in every known value of the tainted string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using System.Numerics;
using Microsoft.CodeAnalysis.FlowAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5631CSharpRule : TaintRuleBase, IAliasedRule
    {
        #region IRule implementation
        /// <summary>
        /// CWE 134 is shared by both aliases and returned from both CWEId and GetCWEId.
        /// </summary>
        private static uint Cwe => 134;

        /// <summary>
        /// ErrorCode, Level and AnalyzerType are taken from the first entry RuleAliases yields.
        /// </summary>
        public override string ErrorCode => RuleAliases.First().ErrorCode;

        public override uint Level => RuleAliases.First().Level;

        public override uint CWEId => Cwe;

        public override EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => RuleAliases.First().AnalyzerType;

        /// <summary>
        /// Two aliases, each at level 2 and CWE 134: V5631 under the ObmeRix analyzer type with an
        /// OWASP id, and V3232 under the C# analyzer type.
        /// </summary>
        public IEnumerable<RuleAlias> RuleAliases { get; } = new RuleAliases(
                (1, new RuleAlias(
                    "V5631",
                    EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.ObmeRix,
                    2,
                    Cwe,
                    AnalysisResults.GetOWASPId(1, 3, 10))),
                (2, new RuleAlias(
                    "V3232",
                    EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.CSharp,
                    2,
                    Cwe)
                )
        );
        #endregion

        /// <summary>
        /// The warning is reported under each enabled alias.
        /// </summary>
        protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe,
            IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
            // Disabled aliases are skipped, so nothing is appended when neither is enabled; the
            // level and CWE arguments are passed through unchanged with each alias.
            foreach (var alias in RuleAliases.Where(alias => alias.IsEnabled))
                results.AppendError(alias, positions, messageInfo.Message, messageInfo.VerboseMessage, level, cwe,
                    messageInfo.VerboseMessageFormat);
        }

        /// <summary>
        /// Returns true for parameter sources; otherwise finds the enclosing argument list, counts
        /// the arguments after the one holding the infector, and returns true only if that count is
        /// exact and matches the placeholder count of every known string value.
        /// </summary>
        protected override bool CheckExceptionsBeforeAppendError(
            ExpressionSyntax infector,
            SyntaxNode infectionSource,
            SemanticModelAdapter model,
            VisitInfoContainer container,
            AnalysisResults results,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            // No restrictions for entry points.
            if (infectionSource is ParameterSyntax)
                return true;

            // Let's analyze a call to String.Format.
            var argList = infector.UpTo<ArgumentListSyntax>();
            // An infector that is not inside any argument list gives false.
            if (argList is null)
                return false;

            // found stays true from the first argument containing the infector onward;
            // argCanBeFormat is true only while the previous argument was that one.
            bool argCanBeFormat = false;
            bool found = false;
            int argToInsertCountMin = 0;
            int argToInsertCountMax = 0;

            for (int i = 0; i < argList.Arguments.Count; i++)
            {
                var nextExpr = argList.Arguments[i].Expression;
                if (found)
                {
                    // A collection passed as the only argument after the tainted one, as in
                    // string.Format(s, items), supplies the count from its virtual value instead
                    // of counting as one argument.
                    if (i == argList.Arguments.Count - 1 && argCanBeFormat)
                    {
                        var nextType = model.GetTypeSymbol(nextExpr);
                        if (nextType?.AllInterfaces.Any
                            (i => TypeSymbolExtensions.FullName(i).StartsWith("System.Collections.Generic.IEnumerable<")) == true)
                        {
                            var virtualValue = model.GetReferenceVirtualValue(container, nextExpr);
                            // Bounds are clamped to 0 through int.MaxValue before the cast; a list
                            // known to hold 2 to 3 items gives min 2 and max 3, which differ and
                            // lead to false.
                            argToInsertCountMin = (int)BigInteger.Max(virtualValue.Count.GetMinBound(), 0);
                            argToInsertCountMax = (int)BigInteger.Min(virtualValue.Count.GetMaxBound(), int.MaxValue);
                            break;
                        }
                    }
                    // Each ordinary argument after the infector adds one, so string.Format(s, a,
                    // b) gives min = max = 2.
                    argToInsertCountMin++;
                    argToInsertCountMax++;

                    argCanBeFormat = false;
                }
                else
                {
                    if (nextExpr.Contains(infector))
                    {
                        found = true;
                        argCanBeFormat = true;
                    }
                    else
                    {
                        argCanBeFormat = false;
                    }
                }
            }

            // Only an exact count is compared; when no argument contains the infector both counts
            // stay 0.
            if (argToInsertCountMin == argToInsertCountMax)
            {
                var strVertualValue = model.GetStringVirtualValue(container, infector);
                // When no string values are known for the infector, the method falls through to
                // false.
                if (strVertualValue.Values.Any())
                {

                    if (strVertualValue.Values.All(formatStr =>
                    {
                        // Matches placeholders such as {0} or {1,5:N2} and captures the numeric
                        // index.
                        var matchCollection = Regex.Matches(formatStr, @"({(?!{)|({{)+?(?!{))(?<index>\d+?)(\s|[,\d])*?([:][,\+\-\sa-zA-Z\d]*?)?(}(?!})|(}})+?(?!}))");
                        int maxPlaceholderIndex = 0;
                        HashSet<string> matchValues = new HashSet<string>();
                        foreach (Match match in matchCollection)
                            matchValues.Add(match.Groups["index"].Value);

                        // Distinct index strings are counted, so "{0} {1} {0}" gives 2 and matches
                        // two following arguments.
                        maxPlaceholderIndex += matchValues.Count;
                        return maxPlaceholderIndex == argToInsertCountMin;
                    }))
                    {
                        return true;
                    }
                }
            }

            // Any other case, including unequal bounds or a mismatching string, returns false.
            return false;

        }

        /// <summary>
        /// The infector text is the single argument for the message templates.
        /// </summary>
        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId) =>
                new MessageInfo(AnalyzerResources.V5631Message, AnalyzerResources.V5631MessageVerbose,
                    new object[] { infectorStr });

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr,
            string indexNumberAsString, string infectorStr, uint cweId) =>
                new MessageInfo(AnalyzerResources.V5631MessageInterprocedural,
                AnalyzerResources.V5631MessageInterproceduralVerbose, new[] { methodKindStr, indexNumberAsString, infectorStr });

        /// <summary>
        /// The interprocedural text serves as both the message and the verbose message.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cweId) =>
            new MessageInfo(AnalyzerResources.V5631MessageInterprocedural,
                AnalyzerResources.V5631MessageInterprocedural,
                new[] { methodKindStr, indexNumberAsString });

        /// <summary>
        /// The property verbose text is used for both the message and the verbose message.
        /// </summary>
        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr) =>
            new MessageInfo(AnalyzerResources.V5631MessagePropertyVerbose,
                AnalyzerResources.V5631MessagePropertyVerbose, new[] { infectorStr });

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property) =>
            new MessageInfo(AnalyzerResources.V5631Message,
                Array.Empty<object>());

        /// <summary>
        /// Marks the sink kind this rule tracks as FormatPattern.
        /// </summary>
        protected override UtilizationEventType GetAttackTargetUtilizationEventType() => UtilizationEventType.FormatPattern;

        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default,
            ExpressionSyntax previousInfector = null) =>
            Cwe;

        protected override string GetDefaultMessage(uint cweId) => AnalyzerResources.V5631Message;

        protected override string GetFormatMessageForVariable(uint cweId) => AnalyzerResources.V5631MessageVariableVerbose;

        /// <summary>
        /// Gets true, if the argument is a attack target.
        /// </summary>
        protected override bool IsArgAttackTarget(
            CSharpMethodArgumentAnnotation annotation) => annotation.Format;

        /// <summary>
        /// Gets true, if the property is a attack target.
        /// </summary>
        protected override bool IsPropertyAttackTarget(
            CSharpPropertyAnnotation annotation) => false;

        /// <summary>
        /// A value counts as sanitized only if its annotation covers FormatStringInjection.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation) =>
            annotation.IsSanitized(SanitizationType.FormatStringInjection);
    }
}
