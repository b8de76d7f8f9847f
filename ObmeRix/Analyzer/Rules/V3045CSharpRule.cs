/*
 * Reports properties of a class accepted by IsDependencyProperty with "DependencyObject" when the
 * name passed as the first argument of the registration that FindDependencyPropertyMethods finds
 * differs from the property's own identifier. The name must have a constant string value, and each
 * mismatch is reported on the lines of the name argument and of the identifier.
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
    public class V3045CSharpRule :
        DependencyPropertyCSharpRuleBase,
        ISingleErrorCodeRule,
        IVisitClassDeclarationRule
    {
        public const string errorCode = "V3045";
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

            foreach (PropertyDeclarationSyntax propertyDeclaration in node.ChildNodes().OfType<PropertyDeclarationSyntax>().ToList())
            {
                // The two type expressions are discarded; only the registration's argument list is
                // used here.
                if (!FindDependencyPropertyMethods(model, propertyDeclaration, out ExpressionSyntax _, out ExpressionSyntax _, out var arguments))
                {
                    continue;
                }

                ExpressionSyntax nameExpression = arguments.Value[0].Expression.SkipParenthesize();
                if (nameExpression == null)
                {
                    continue;
                }

                // A constant that is not a string becomes null through the as cast, and such names
                // and blank ones are skipped, so only names with a string constant value are
                // compared.
                string nameValue = model.GetConstantValue(nameExpression).Value as string;

                if (string.IsNullOrWhiteSpace(nameValue))
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(propertyDeclaration?.Identifier.Text))
                {
                    continue;
                }

                // The comparison is ordinal and case-sensitive: a name "title" on a property Title
                // is reported.
                if (nameValue == propertyDeclaration.Identifier.Text)
                {
                    continue;
                }

                // The name argument's line comes first, then the identifier's.
                results.AppendError(
                    this,
                    new List<int>()
                    {
                        nameExpression.GetLineNumber(),
                        propertyDeclaration.Identifier.GetLineNumber()
                    },
                    string.Format(AnalyzerResources.V3045Message),
                    string.Format(
                        AnalyzerResources.V3045VerboseMessage,
                        nameValue,
                        propertyDeclaration.Identifier.Text));
            }
        }
    }
}
