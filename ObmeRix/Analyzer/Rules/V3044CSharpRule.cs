/*
 * Reports properties of a class accepted by IsDependencyProperty with "DependencyObject" when the
 * property type and metadata type expressions that FindDependencyPropertyMethods extracts for them
 * differ. The two are compared by value through CheckNodesSimilarity, and each mismatch is
 * reported on both their lines together with their normalized texts.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3044CSharpRule :
        DependencyPropertyCSharpRuleBase,
        ISingleErrorCodeRule,
        IVisitClassDeclarationRule
    {
        public const string errorCode = "V3044";
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 1;
        public uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            if (!IsDependencyProperty(model, node, "DependencyObject"))
            {
                return;
            }

            // Only properties declared directly in this class are scanned; each is skipped when
            // its registration isn't found or either type expression is missing.
            foreach (PropertyDeclarationSyntax propertyDeclaration in node.ChildNodes().OfType<PropertyDeclarationSyntax>().ToList())
            {
                ExpressionSyntax propertyTypeNode = null;
                ExpressionSyntax metadataTypeNode = null;

                if (!FindDependencyPropertyMethods(model, propertyDeclaration, ref propertyTypeNode, ref metadataTypeNode))
                {
                    continue;
                }

                if (propertyTypeNode == null || metadataTypeNode == null)
                {
                    continue;
                }

                // Expressions that CheckNodesSimilarity judges alike under CompareByValueAlways
                // produce no error.
                if (SyntaxNodeUtils.CheckNodesSimilarity(model, propertyTypeNode, metadataTypeNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    continue;
                }

                // One error per mismatching property, listing the property type's line first and
                // the metadata type's line second.
                results.AppendError(
                    this,
                    new List<int>()
                    {
                        propertyTypeNode.GetLineNumber(),
                        metadataTypeNode.GetLineNumber()
                    },
                    string.Format(AnalyzerResources.V3044Message),
                    string.Format(
                        AnalyzerResources.V3044VerboseMessage,
                        propertyTypeNode.GetNormalizedText(),
                        metadataTypeNode.GetNormalizedText()));
            }
        }
    }
}
