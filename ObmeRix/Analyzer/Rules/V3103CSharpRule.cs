/*
 * Warns when a serialization constructor of a type that passes the base rule's ISerializable
 * checks has an access level other than the one suggested for that type. ApplyRuleV3103 first
 * fills the base rule's shared state (typeSmb, typeMembers, IncludeBaseTypes) through
 * TryGetBaseInfo, then runs checks that read that state. The accessibility check then adjusts the
 * inherited level before CreateMessages builds the texts from the declared accessibility and
 * whether the type is sealed.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3103CSharpRule : SerializationCSharpBaseRule, IVisitConstructorDeclarationRule
    {
        private const string PrivateName = "private";
        private const string ProtectedName = "protected";

        public override string ErrorCode
        {
            get { return "V3103"; }
        }

        public override uint CWEId => 0;

        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            ApplySerializationRule(model, node, results);
        }

        private void ApplySerializationRule(SemanticModelAdapter model, ConstructorDeclarationSyntax node,
            AnalysisResults results)
        {
            string message, verboseMessage;
            int errLineNumber;

            if (ApplyRuleV3103(model, node, out errLineNumber, out message, out verboseMessage))
                results.AppendError(this,
                    new[] { errLineNumber },
                    message,
                    verboseMessage,
                    null,
                    null,
                    "");
        }

        private bool ApplyRuleV3103(
            SemanticModelAdapter model,
            ConstructorDeclarationSyntax node,
            out int errLineNumber,
            out string message,
            out string verboseMessage
        )
        {
            // These are what callers see on every early false return.
            errLineNumber = -1;
            message = verboseMessage = string.Empty;

            var ctorSmb = model.GetSymbol(node) as IMethodSymbol;
            if (ctorSmb == null || !ctorSmb.IsSerializationConstructor())
                return false;

            // TryGetBaseInfo must succeed before the following checks, which read the type symbol,
            // members and IncludeBaseTypes that it stores.
            var typeNode = node.UpToKind(SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration) as TypeDeclarationSyntax;
            if (!TryGetBaseInfo(model, typeNode, 1))
                return false;

            if (!ImplementISerializable(IncludeBaseTypes))
                return false;
            // The type's constructors must pass the public-constructor check, and abstract types
            // are skipped.
            if (!SerializationMembersUtils.AreImplementedPublicConstructors(model, SerializationMembersUtils.GetCtors(typeMembers)))
                return false;
            if (typeSmb.IsAbstract)
                return false;

            if (!IsStrangeConstructorAccessability(ctorSmb))
                return false;

            int? lineNumber = SerializationUtils.GetNodeDeclaration(ctorSmb)?.GetLineNumber();
            if (!lineNumber.HasValue)
                return false;

            errLineNumber = lineNumber.Value;

            return CreateMessages(typeSmb.IsSealed, ctorSmb.DeclaredAccessibility, node.Identifier.ValueText, out message,
                out verboseMessage);
        }

        /// <summary>
        /// Decides whether the accessibility is reportable and sets the base level as a side
        /// effect. Public and internal give level 3. Private is not reported in a sealed type; in
        /// an unsealed type it is reported, and level drops to 2 only when base types are not
        /// included. Protected and every other accessibility are not reported.
        /// </summary>
        private bool IsStrangeConstructorAccessability(IMethodSymbol ctorSmb)
        {
            switch (ctorSmb.DeclaredAccessibility)
            {
                case Accessibility.Public:
                case Accessibility.Internal:
                    level = 3;
                    return true;
                case Accessibility.Private:
                    if (typeSmb.IsSealed)
                        return false;

                    if (!IncludeBaseTypes)
                        level = 2;

                    return true;
            }

            return false;
        }


        /// <summary>
        /// Example: a public constructor in a sealed type gives accessText "public" and
        /// recommendation "private"; an internal one in an unsealed type gives "internal" and
        /// "protected". Returns true only when the formatted message is non-empty.
        /// </summary>
        private static bool CreateMessages(bool isSealed, Accessibility access, string typeName, out string message,
            out string verboseMessage)
        {
            message = string.Empty;
            verboseMessage = string.Empty;

            if (access == Accessibility.Private)
            {
                message = AnalyzerResources.V3103PrivateAccessMessage;
                verboseMessage = string.Format(AnalyzerResources.V3103PrivateAccessVerboseMessage, typeName);
            }
            else
            {
                var accessText = access.ToString().ToLower();
                var recommendedText = isSealed ? PrivateName : ProtectedName;

                message = string.Format(AnalyzerResources.V3103PublicAccessMessage, accessText, recommendedText);
                verboseMessage = string.Format(AnalyzerResources.V3103PublicAccessVerboseMessage,
                    typeName, accessText, recommendedText);
            }

            return !string.IsNullOrEmpty(message);
        }
    }
}
