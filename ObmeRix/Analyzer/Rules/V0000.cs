/*
 * Defines a placeholder rule with error code V0000 that declares the rule interfaces but reports
 * nothing. It is marked with the DisableRule attribute, an empty marker that is declared here and
 * can only be applied to classes.
 */
using System;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    [ DisableRule]
    public class V0000CSharpRule : ISingleErrorCodeRule,
                                   IVisitVariableDeclaratorRule
    {
        public const string errorCode = "V0000";

        public AnalyzerType AnalyzerType => AnalyzerType.Unknown;

        public string ErrorCode => errorCode;

        public uint Level => 1;

        public uint CWEId => 0;

        /// <summary>
        /// The body is empty, so visiting a variable declarator never appends to results.
        /// </summary>
        public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisableRuleAttribute : Attribute
    {
    }
}
