/*
 * Extends a Roslyn syntax walker so that each node kind shown is handed to CommonVisit along with
 * three things: the rule interface type for that kind, a lambda that calls the matching method on
 * a rule, and a lambda that continues the default walk into child nodes. The rule call always
 * receives the shared Model and Result plus the visit info CommonVisit supplies. Variable
 * declarators, while loops and yield statements also pass a before hook and an after hook that
 * call into VirtualValuesProcessor. The class also keeps a static table of diagnostic codes,
 * matches a report location by file and line, and on disposal releases a timeout timer and pops
 * _currentThreadWalkers.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
    {
        /// <summary>
        /// Static table keyed by a diagnostic code; each value pairs a flag with a list of other
        /// codes. V3080 and V3156 are the only entries whose flag is true. Lists can name codes
        /// that are keys themselves, so links chain: V3156 lists V3080, whose entry lists V3093 and
        /// V3125. The collection initializer calls Add for each entry, so a repeated key throws
        /// while the type is being initialized.
        /// </summary>
        private static readonly Dictionary<string, (bool, List<string>)> _duplicateCodesMap
            = new Dictionary<string, (bool, List<string>)>
            {
                { "V3001", (false, new List<string> { "V3022", "V3063", "V3109", "V3155", "V3158" }) },
                { "V3003", (false, new List<string> { "V3092" })},
                { "V3005", (false, new List<string> { "V3137" }) },
                { "V3008", (false, new List<string> { "V3137" }) },
                { "V3011", (false, new List<string> { "V3022" }) },
                { "V3017", (false, new List<string> { "V3063" }) },
                { "V3021", (false, new List<string> { "V3029" }) },
                { "V3022", (false, new List<string> { "V3029", "V3063", "V3123", "V3153" }) },
                { "V3023", (false, new List<string> { "V3063" }) },
                { "V3027", (false, new List<string> { "V3063", "V3095", "V3125" }) },
                { "V3030", (false, new List<string> { "V3022" }) },
                { "V3031", (false, new List<string> { "V3063" }) },
                { "V3034", (false, new List<string> { "V3055" }) },
                { "V3042", (false, new List<string> { "V3095", "V3125" })},
                { "V3076", (false, new List<string> { "V3022" })},
                { "V3056", (false, new List<string> { "V3086" })},
                { "V3080", (true, new List<string> { "V3093", "V3125"})},
                { "V3092", (false, new List<string> { "V3063" })},
                { "V3105", (false, new List<string> { "V3042" })},
                { "V3109", (false, new List<string> { "V3022" })},
                { "V3113", (false, new List<string>{ "V3116" })},
                { "V3116", (false, new List<string>{ "V3022" })},
                { "V3120", (false, new List<string>{ "V3022" })},
                { "V3122", (false, new List<string>{ "V3022" }) },
                { "V3118", (false, new List<string>{ "V3022", "V3063" }) },
                { "V3133", (false, new List<string>{ "V3107" }) },
                { "V3146", (false, new List<string>{ "V3149" }) },
                { "V3064", (false, new List<string>{ "V3151","V3152" }) },
                { "V3156", (true, new List<string>{ "V3080" }) },
                { "V3041", (false, new List<string>{ "V3157", "V3158" }) },
                { "V3157", (false, new List<string>{ "V3155" }) },
                { "V3158", (false, new List<string>{ "V3155" }) },
                { "V3170", (false, new List<string>{ "V3022" }) }
            };

        /// <summary>
        /// Matches on file path and line number only, so two reports on the same line but in
        /// different columns both match.
        /// </summary>
        internal static bool IsLocationForReportSpecified(ErrorInfo errorInfo, SourceFilePosition position)
        {
            // The path comparison uses the option from EnvironmentUtils, so whether case matters
            // depends on the platform that option is built for.
            return string.Equals(position.FilePath, errorInfo.FileName, EnvironmentUtils.OSDependentPathComparisonOption)
                   && errorInfo.LineNumber == position.LineNumber;
        }

        /// <summary>
        /// The before hook only tells VirtualValuesProcessor a declarator is starting and returns a
        /// pair of nulls, so no container is handed on. The after hook ignores the containers
        /// argument it receives.
        /// </summary>
        public override void VisitVariableDeclarator(Microsoft.CodeAnalysis.CSharp.Syntax.VariableDeclaratorSyntax node) {
            CommonVisit(typeof(IVisitVariableDeclaratorRule), node, (rule, visitInfo) => ((IVisitVariableDeclaratorRule)rule).VisitVariableDeclarator(Model, visitInfo, node, Result), () => base.VisitVariableDeclarator(node), () => { VirtualValuesProcessor.BeforeProcessVariableDeclarator(node); return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null); }, containers => VirtualValuesProcessor.AfterProcessVariableDeclarator(node));
        }

        /// <summary>
        /// Node kinds with no virtual-value handling, like this one and the XML kinds below, pass
        /// only the rule lambda and the base-walk lambda.
        /// </summary>
        public override void VisitWarningDirectiveTrivia(Microsoft.CodeAnalysis.CSharp.Syntax.WarningDirectiveTriviaSyntax node) {
            CommonVisit(typeof(IVisitWarningDirectiveTriviaRule), node, (rule, visitInfo) => ((IVisitWarningDirectiveTriviaRule)rule).VisitWarningDirectiveTrivia(Model, visitInfo, node, Result), () => base.VisitWarningDirectiveTrivia(node));
        }

        public override void VisitWhereClause(Microsoft.CodeAnalysis.CSharp.Syntax.WhereClauseSyntax node) {
            CommonVisit(typeof(IVisitWhereClauseRule), node, (rule, visitInfo) => ((IVisitWhereClauseRule)rule).VisitWhereClause(Model, visitInfo, node, Result), () => base.VisitWhereClause(node));
        }

        public override void VisitWhileStatement(Microsoft.CodeAnalysis.CSharp.Syntax.WhileStatementSyntax node) {
            // Shared by both hooks through closure capture. The before hook fills it through the
            // out parameter, and the after hook reads the same variable. If the after hook runs
            // without the before hook having run first, it passes null to AfterProcessWhile.
            VirtualValuesContainer whileContainer = null;
            // The before hook returns the while container as the first tuple item and null for the
            // list, so the same container reaches CommonVisit and the after hook by separate
            // routes.
            CommonVisit(typeof(IVisitWhileStatementRule), node, (rule, visitInfo) => ((IVisitWhileStatementRule)rule).VisitWhileStatement(Model, visitInfo, node, Result), () => base.VisitWhileStatement(node), () => { VirtualValuesProcessor.BeforeProcessWhile(node, out whileContainer); return Tuple.Create(whileContainer, (List<VirtualValuesContainer>)null); }, containers => VirtualValuesProcessor.AfterProcessWhile(node, whileContainer));
        }

        public override void VisitXmlCDataSection(Microsoft.CodeAnalysis.CSharp.Syntax.XmlCDataSectionSyntax node) {
            CommonVisit(typeof(IVisitXmlCDataSectionRule), node, (rule, visitInfo) => ((IVisitXmlCDataSectionRule)rule).VisitXmlCDataSection(Model, visitInfo, node, Result), () => base.VisitXmlCDataSection(node));
        }

        public override void VisitXmlComment(Microsoft.CodeAnalysis.CSharp.Syntax.XmlCommentSyntax node) {
            CommonVisit(typeof(IVisitXmlCommentRule), node, (rule, visitInfo) => ((IVisitXmlCommentRule)rule).VisitXmlComment(Model, visitInfo, node, Result), () => base.VisitXmlComment(node));
        }

        public override void VisitXmlCrefAttribute(Microsoft.CodeAnalysis.CSharp.Syntax.XmlCrefAttributeSyntax node) {
            CommonVisit(typeof(IVisitXmlCrefAttributeRule), node, (rule, visitInfo) => ((IVisitXmlCrefAttributeRule)rule).VisitXmlCrefAttribute(Model, visitInfo, node, Result), () => base.VisitXmlCrefAttribute(node));
        }

        public override void VisitXmlElement(Microsoft.CodeAnalysis.CSharp.Syntax.XmlElementSyntax node) {
            CommonVisit(typeof(IVisitXmlElementRule), node, (rule, visitInfo) => ((IVisitXmlElementRule)rule).VisitXmlElement(Model, visitInfo, node, Result), () => base.VisitXmlElement(node));
        }

        public override void VisitXmlElementEndTag(Microsoft.CodeAnalysis.CSharp.Syntax.XmlElementEndTagSyntax node) {
            CommonVisit(typeof(IVisitXmlElementEndTagRule), node, (rule, visitInfo) => ((IVisitXmlElementEndTagRule)rule).VisitXmlElementEndTag(Model, visitInfo, node, Result), () => base.VisitXmlElementEndTag(node));
        }

        public override void VisitXmlElementStartTag(Microsoft.CodeAnalysis.CSharp.Syntax.XmlElementStartTagSyntax node) {
            CommonVisit(typeof(IVisitXmlElementStartTagRule), node, (rule, visitInfo) => ((IVisitXmlElementStartTagRule)rule).VisitXmlElementStartTag(Model, visitInfo, node, Result), () => base.VisitXmlElementStartTag(node));
        }

        public override void VisitXmlEmptyElement(Microsoft.CodeAnalysis.CSharp.Syntax.XmlEmptyElementSyntax node) {
            CommonVisit(typeof(IVisitXmlEmptyElementRule), node, (rule, visitInfo) => ((IVisitXmlEmptyElementRule)rule).VisitXmlEmptyElement(Model, visitInfo, node, Result), () => base.VisitXmlEmptyElement(node));
        }

        public override void VisitXmlName(Microsoft.CodeAnalysis.CSharp.Syntax.XmlNameSyntax node) {
            CommonVisit(typeof(IVisitXmlNameRule), node, (rule, visitInfo) => ((IVisitXmlNameRule)rule).VisitXmlName(Model, visitInfo, node, Result), () => base.VisitXmlName(node));
        }

        public override void VisitXmlNameAttribute(Microsoft.CodeAnalysis.CSharp.Syntax.XmlNameAttributeSyntax node) {
            CommonVisit(typeof(IVisitXmlNameAttributeRule), node, (rule, visitInfo) => ((IVisitXmlNameAttributeRule)rule).VisitXmlNameAttribute(Model, visitInfo, node, Result), () => base.VisitXmlNameAttribute(node));
        }

        public override void VisitXmlPrefix(Microsoft.CodeAnalysis.CSharp.Syntax.XmlPrefixSyntax node) {
            CommonVisit(typeof(IVisitXmlPrefixRule), node, (rule, visitInfo) => ((IVisitXmlPrefixRule)rule).VisitXmlPrefix(Model, visitInfo, node, Result), () => base.VisitXmlPrefix(node));
        }

        public override void VisitXmlProcessingInstruction(Microsoft.CodeAnalysis.CSharp.Syntax.XmlProcessingInstructionSyntax node) {
            CommonVisit(typeof(IVisitXmlProcessingInstructionRule), node, (rule, visitInfo) => ((IVisitXmlProcessingInstructionRule)rule).VisitXmlProcessingInstruction(Model, visitInfo, node, Result), () => base.VisitXmlProcessingInstruction(node));
        }

        public override void VisitXmlText(Microsoft.CodeAnalysis.CSharp.Syntax.XmlTextSyntax node) {
            CommonVisit(typeof(IVisitXmlTextRule), node, (rule, visitInfo) => ((IVisitXmlTextRule)rule).VisitXmlText(Model, visitInfo, node, Result), () => base.VisitXmlText(node));
        }

        public override void VisitXmlTextAttribute(Microsoft.CodeAnalysis.CSharp.Syntax.XmlTextAttributeSyntax node) {
            CommonVisit(typeof(IVisitXmlTextAttributeRule), node, (rule, visitInfo) => ((IVisitXmlTextAttributeRule)rule).VisitXmlTextAttribute(Model, visitInfo, node, Result), () => base.VisitXmlTextAttribute(node));
        }

        public override void VisitYieldStatement(Microsoft.CodeAnalysis.CSharp.Syntax.YieldStatementSyntax node) {
            // The before hook does no processing and returns a pair of nulls. Only
            // AfterProcessYieldStatement touches VirtualValuesProcessor for a yield.
            CommonVisit(typeof(IVisitYieldStatementRule), node, (rule, visitInfo) => ((IVisitYieldStatementRule)rule).VisitYieldStatement(Model, visitInfo, node, Result), () => base.VisitYieldStatement(node), () => Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null), containers => VirtualValuesProcessor.AfterProcessYieldStatement(node));
        }

        /// <summary>
        /// Public disposal. It releases resources through Dispose(bool), removes an entry from the
        /// per-thread walker stack, and then suppresses the finalizer.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            // Pop removes whatever walker is on top of the stack. It runs on every call, outside
            // the _disposed check in Dispose(bool), so each extra call to Dispose pops one more
            // entry.
            _currentThreadWalkers.Pop();
            // Skipping finalization here means the finalizer runs only for walkers that never
            // reach this line.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls do nothing, so the timer is disposed at most once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            // The timer is released only on the disposing path. The null check covers walkers that
            // never created one.
            if (disposing)
            {
                if (_timeoutTimer != null)
                    _timeoutTimer.Dispose();
            }
            // The flag is set even when disposing is false, so a later call with true returns
            // early and leaves the timer alone.
            _disposed = true;
        }

        /// <summary>
        /// Passes true, just as Dispose does, so the finalizer may also dispose the timer. It does
        /// not pop _currentThreadWalkers.
        /// </summary>
        ~CSharpRulesWalker()
        {
            Dispose(true);
        }
    }
}
