/*
 * Warns about a non-sealed class that passes the base rule's ISerializable check and whose
 * GetObjectData is neither virtual nor override. The visitor loads the base rule's type state at
 * level 3; ApplyRuleV3104 then picks the implicit GetObjectData, or the explicit one when no
 * implicit one exists. It requires that method's declaration to do more than throw. Reported lines
 * are the class name and, when declared in the same file, the method name.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3104CSharpRule : SerializationCSharpBaseRule, IVisitClassDeclarationRule
    {
        private const uint RuleLevel = 3;
        public override string ErrorCode
        {
            get { return "V3104"; }
        }

        public override uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            ApplySerializationRule(model, node, results);
        }

        private void ApplySerializationRule(SemanticModelAdapter model, TypeDeclarationSyntax node, AnalysisResults results)
        {
            if (!TryGetBaseInfo(model, node, RuleLevel))
                return;

            List<int> errLines;
            if (ApplyRuleV3104(model, node, out errLines))
                results.AppendError(
                    this,
                    errLines,
                    AnalyzerResources.V3104Message,
                    string.Format(AnalyzerResources.V3104VerboseMessage, node.Identifier.ValueText),
                    null,
                    null,
                    ""
                );
        }

        private bool ApplyRuleV3104(SemanticModelAdapter model, TypeDeclarationSyntax node, out List<int> errLines)
        {
            errLines = null;

            if (typeSmb.IsSealed)
                return false;

            if (!ImplementISerializable(false))
                return false;

            var methodSmbs = typeMembers.OfType<IMethodSymbol>();

            // A non-virtual implicit GetObjectData takes precedence; the explicit implementation
            // is used only when no member is named GetObjectData.
            var methodSmb = methodSmbs.FirstOrDefault(ms => Equals(ms.Name, "GetObjectData"));
            var explicitMethodSmb = methodSmbs.FirstOrDefault(ms => Equals(ms.Name, GetObjectDataUtils.ExplicitGetObjectDataName));

            if (methodSmb != null)
            {
                if (methodSmb.IsVirtual || methodSmb.IsOverride)
                    return false;
            }

            if (!TryGetMethodDecl(methodSmb ?? explicitMethodSmb, out MethodDeclarationSyntax methodDecl))
                return false;

            // When both lines are in one file, Reverse puts the method line first: a class at 10
            // and a method at 25 gives [25, 10].
            errLines = new List<int>() { node.Identifier.GetLineNumber() };
            if (Equals(methodDecl.SyntaxTree.FilePath, node.SyntaxTree.FilePath))
            {
                errLines.Add(methodDecl.Identifier.GetLineNumber());
                errLines.Reverse();
            }
            return true;
        }

        /// <summary>
        /// A declaration whose body is only a throw statement is not reported.
        /// </summary>
        private static bool TryGetMethodDecl(IMethodSymbol methodSmb, out MethodDeclarationSyntax methodDecl)
        {
            methodDecl = SerializationUtils.GetNodeDeclaration(methodSmb) as MethodDeclarationSyntax;
            if (methodDecl == null)
                return false;

            return !methodDecl.IsOnlyThrowStatementAtBody();
        }
    }
}
