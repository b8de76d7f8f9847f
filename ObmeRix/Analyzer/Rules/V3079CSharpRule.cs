/*
 * Reports instance fields that carry the ThreadStatic attribute. For each field declaration, the
 * visitor checks that no static modifier is present and that some attribute resolves to
 * System.ThreadStaticAttribute, then appends one error per declared variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules {
    public class V3079CSharpRule : ISingleErrorCodeRule, IVisitFieldDeclarationRule {

        public const string errorCode = "V3079";
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        private uint level = 2;
        public uint Level => level;
        public uint CWEId => 0;

        private const uint defaultLevel = 2;

        /// <summary>
        /// Taken once from the runtime type, so the comparison uses the namespace-qualified
        /// System.ThreadStaticAttribute rather than the short form written in source.
        /// </summary>
        private static readonly string ThreadStaticAttributeName = typeof(ThreadStaticAttribute).FullName;

        public void VisitFieldDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, FieldDeclarationSyntax node, AnalysisResults results) {
            // errNodes stays null whenever false is returned, so it is read only inside this
            // branch; [ThreadStatic] int a, b; yields two errors, one naming a and one naming b.
            if (ApplyRuleV3079(model, node, out var errNodes)) {
                foreach (var err in errNodes) {
                    results.AppendError(
                        this,
                        node: err,
                        AnalyzerResources.V3079Message,
                        string.Format(AnalyzerResources.V3079VerboseMessage, err.Identifier.ValueText)
                    );
                }
            }
        }

        bool ApplyRuleV3079(SemanticModelAdapter model, FieldDeclarationSyntax node, out List<VariableDeclaratorSyntax> errNodes) {
            errNodes = null;

            // True when static is present; such fields leave here and are not reported.
            var noStaticField = node.Modifiers.Any(p => p.IsKind(SyntaxKind.StaticKeyword));
            if (noStaticField) return false;

            var nondefaultInitialization = IsAttributeApplyForFieldDeclaration(model, node, ThreadStaticAttributeName);
            if (!nondefaultInitialization) return false;

            errNodes = node.Declaration.Variables.ToList();
            return true;
        }

        bool IsAttributeApplyForFieldDeclaration(SemanticModelAdapter model, FieldDeclarationSyntax node, string attributeFullName) {
            // An attribute whose type cannot be resolved gives null, which never equals the
            // expected name, so it is skipped.
            return node.AttributeLists.Any(p => p.Attributes.Any(s =>
                        object.Equals(model.GetTypeSymbol(s)?.FullName(), attributeFullName)
                    ));
        }
    }
}
