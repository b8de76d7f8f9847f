/*
 * Reports an exception class that cannot be reached from other assemblies but derives from a
 * public base type. The report is filed under two aliases, one general and one OWASP.
 * VisitClassDeclaration checks the class symbol step by step, returns at the first condition that
 * fails, and otherwise reports at the line of the class name.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3164CSharpRule : IAliasedRule, IVisitClassDeclarationRule
    {
        public IEnumerable<RuleAlias> RuleAliases { get; } = new RuleAlias[]
        {
            new RuleAlias("V3164", AnalyzerType.General, 3, 544),
            new RuleAlias("V5607", AnalyzerType.OWASP, 3, 544, 
                          AnalysisResults.GetOWASPId(7, 4, 2)),
        };

        public void VisitClassDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ClassDeclarationSyntax classDeclarationNode,
            AnalysisResults results)
        {
            var classSymbol = model.GetTypeSymbol(classDeclarationNode);

            if(classSymbol == null)
            {
                return;
            }

            // Only types that derive from System.Exception are checked.
            if(!classSymbol.IsSubclassOf(model, typeof(Exception)))
            {
                return;
            }

            // Classes that other assemblies can reach are not reported.
            if(TypeUtils.IsAccessibleFromExternalAssemblies(classSymbol))
            {
                return;
            }

            // A missing base type gives null, which also differs from Public, so the method
            // returns.
            if(classSymbol.BaseType?.DeclaredAccessibility != Accessibility.Public)
            {
                return;
            }

            results.AppendError(
                RuleAliases, 
                new int[] { 
                    classDeclarationNode.Identifier.GetLineNumber() 
                },
                AnalyzerResources.V3164Message);
        }
    }
}
