/*
 * Reports V3094 on a class or struct declaration when a chain of serialization checks all pass.
 * Both visit methods forward to ApplySerializationRule. It first lets the inherited TryGetBaseInfo
 * prepare state for the node, then asks ApplyRuleV3094 whether to append one error at the type's
 * identifier line. ApplyRuleV3094 reads the inherited typeMembers and typeSmb, so it must run only
 * after TryGetBaseInfo has succeeded for the same node.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

using SyntaxNodeExtensions = BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3094CSharpRule : SerializationCSharpBaseRule, IVisitStructDeclarationRule, IVisitClassDeclarationRule
    {
        public override string ErrorCode
                => "V3094";

        /// <summary>
        /// default makes the CWE identifier 0.
        /// </summary>
        public override uint CWEId
                => default;

        #region Implementation of IVisitClassDeclarationRule and IVisitStructDeclarationRule

        public void VisitClassDeclaration(
                SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node
              , AnalysisResults results)
        {
            ApplySerializationRule(model, node, results);
        }

        public void VisitStructDeclaration(
                SemanticModelAdapter model, VisitInfo visitInfo, StructDeclarationSyntax node
              , AnalysisResults results)
        {
            ApplySerializationRule(model, node, results);
        }

        #endregion

        void ApplySerializationRule(SemanticModelAdapter model, TypeDeclarationSyntax node, AnalysisResults results)
        {
            // The third argument goes to the inherited TryGetBaseInfo; when that returns false the
            // type is skipped without a report.
            if (!TryGetBaseInfo(model, node, 1))
                return;

            // The error is placed on the line of the type's identifier, and the verbose message is
            // formatted with the identifier's text.
            if (ApplyRuleV3094(model, node))
                results.AppendError(this, new[] { node.Identifier.GetLineNumber() }
                                        , AnalyzerResources.V3094Message
                                        , string.Format(AnalyzerResources.V3094VerboseMessage, node.Identifier.ValueText)
                                        , null, null, "");
        }

        bool ApplyRuleV3094(SemanticModelAdapter model, TypeDeclarationSyntax node)
        {
            // Types that fail the serialization interface check, with base types included as
            // IncludeBaseTypes decides, are never reported.
            if (!ImplementISerializable(IncludeBaseTypes))
                return false;

            // typeMembers and typeSmb are inherited state, read here only after TryGetBaseInfo has
            // succeeded.
            List<IMethodSymbol>? ctors = SerializationMembersUtils.GetCtors(typeMembers);
            if (!SerializationMembersUtils.AreImplementedPublicConstructors(model, ctors))
                return false;

            // Abstract types are exempt even when every other condition holds.
            if (typeSmb!.IsAbstract)
                return false;

            // A report needs both that no constructor is a serialization constructor and that
            // IsTypeDeclImplementISerializable accepts the declaration; the && skips the costlier
            // declaration check whenever such a constructor exists.
            return !ctors.Any(SerializationUtils.IsSerializationConstructor)
                   &&
                   IsTypeDeclImplementISerializable(model, node); // here to filter in the last turn
        }
    }
}
