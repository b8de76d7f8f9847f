/*
 * Flags `is` and `as` expressions whose operand already has exactly the type being tested or cast
 * to. VisitBinaryExpression selects two kinds of node: `is` expressions whose right side resolves
 * to a type symbol, and every `as` expression. It then asks ApplyRuleV3051 to compare the
 * fully-qualified type names of both sides. On a match, ApplyRuleV3051 sets the shared level field
 * and a short type name from GetShortTypeName. VisitBinaryExpression uses that name to build the
 * message and picks the message and CWE id for each form.
 */
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    using System;
    using System.Linq;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using BelraVex.ObmeRix.Analyzer.Core;
    using BelraVex.ObmeRix.Analyzer.Core.Utils;
    using BelraVex.ObmeRix.Analyzer.Core.Walkers;
    using BelraVex.ObmeRix.Analyzer.Rules.Base;
    using BelraVex.ObmeRix.CommonTypes;

    public class V3051CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3051";
        /// <summary>
        /// Read through Level; ApplyRuleV3051 resets it to 2 and may raise it before each report,
        /// so it holds the level of the most recent match.
        /// </summary>
        private uint level = 2u;

        private const uint defaultLevel = 2u;
        /// <summary>
        /// The as-form reports CWE 704; the is-form reports 0, which is also what CWEId returns.
        /// </summary>
        private const uint CWEIdIncorrectCast = 704u;
        private const uint CWEIdIncorrectCheck = 0u;


        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => V3051CSharpRule.errorCode;

        public uint Level => this.level;

        public uint CWEId => V3051CSharpRule.CWEIdIncorrectCheck;

        public V3051CSharpRule()
        {
        }

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            // Used only to confirm that the right side of an is names a type; a null symbol or any
            // other kind skips the is-form.
            var rightSymbol = model.GetSymbol(node.Right);

            var isIncorrectIs = node.IsKind(SyntaxKind.IsExpression) && rightSymbol != null &&
                                (rightSymbol.Kind == SymbolKind.NamedType ||
                                 rightSymbol.Kind == SymbolKind.ArrayType ||
                                 rightSymbol.Kind == SymbolKind.DynamicType ||
                                 rightSymbol.Kind == SymbolKind.PointerType ||
                                 rightSymbol.Kind == SymbolKind.TypeParameter);

            // Any as expression qualifies with no symbol check on its right side.
            var isIncorrectAs = node.IsKind(SyntaxKind.AsExpression);


            // ApplyRuleV3051 runs only for qualifying nodes and fills level and checkedTypeName
            // for the code below.
            if ((isIncorrectIs || isIncorrectAs) && this.ApplyRuleV3051(model, node, out var checkedTypeName))
            {
                string message;
                string suppleDetails;
                uint specificCWEId;

                if (isIncorrectIs)
                {
                    specificCWEId = CWEIdIncorrectCheck;
                    message = AnalyzerResources.V3051MessageIs;
                    suppleDetails = string.Format(AnalyzerResources.V3051VerboseMessageIs, checkedTypeName);
                }
                else
                {
                    specificCWEId = CWEIdIncorrectCast;
                    message = AnalyzerResources.V3051MessageAs;
                    suppleDetails = string.Format(AnalyzerResources.V3051VerboseMessageAs, checkedTypeName);
                }

                results.AppendError(this, node, message, suppleDetails, null, specificCWEId);
            }
        }

        private bool ApplyRuleV3051(SemanticModelAdapter model, BinaryExpressionSyntax node,
            out string checkedTypeName)
        {
            // Stays empty only when a type can't be resolved; after that it holds the full
            // right-side name until a match replaces it with the short form.
            checkedTypeName = string.Empty;
            var leftTypeInfo = model.GetTypeSymbol(node.Left);
            var rightTypeInfo = model.GetTypeSymbol(node.Right);

            if (leftTypeInfo == null || rightTypeInfo == null)
            {
                return false;
            }

            var leftTypeName = leftTypeInfo.FullName();
            checkedTypeName = rightTypeInfo.FullName();
            // Names are compared as strings, e.g. for a variable x of type Foo, both x is Foo and
            // x as Foo match.
            if (string.Equals(checkedTypeName, leftTypeName))
            {
                // do not check expressions inside Assert calls
                var parentInvocation = node.UpToKind(SyntaxKind.InvocationExpression) as InvocationExpressionSyntax;
                // Matched by source text, so any invoked expression containing Assert, such as
                // Debug.Assert or Assert.IsTrue, suppresses the report; only the invocation
                // returned by UpToKind is checked.
                if (parentInvocation != null &&
                    parentInvocation.Expression.ToString().Contains("Assert"))
                {
                    return false;
                }

                // Reset on every match so a raise from an earlier node does not carry over.
                level = 2u;

                // A left operand that is itself a cast, e.g. ((Foo)o) is Foo, gets a raised level.
                if (node.Left.IsKind(SyntaxKind.CastExpression)) {
                    SyntaxNodeUtils.IncreaseWarningLevel(ref level);
                }

                // The message shows the short form rather than the full name compared above.
                checkedTypeName = GetShortTypeName(rightTypeInfo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a readable name: array layers become trailing [] pairs, Nullable with one
        /// argument becomes T?, and generics list their arguments recursively, e.g.
        /// List&lt;Foo&gt;[] gives List&lt;Foo&gt;[].
        /// </summary>
        string GetShortTypeName(ITypeSymbol typeSmb)
        {
            if(typeSmb.Kind == SymbolKind.DynamicType)
                return typeSmb.Name;
            // Such as: T[][]
            var sb = new System.Text.StringBuilder();
            // Each pass strips one array layer; for Foo[][] the loop runs twice, leaving typeSmb
            // as Foo and sb as [][].
            for (var array = typeSmb as IArrayTypeSymbol;
                 array != null;
                 array = array.ElementType as IArrayTypeSymbol)
            {
                typeSmb = array.ElementType;
                sb.Append("[]");
            }
            
            if (typeSmb is INamedTypeSymbol namedItem)
            {
                if (typeSmb.Name == "Nullable")
                {
                    if (namedItem.TypeArguments.Length == 1)
                    {
                        // Uses the argument's plain Name, so Nullable<KeyValuePair<A, B>> yields
                        // KeyValuePair? without its own arguments.
                        return namedItem.TypeArguments[0].Name + "?" + sb;
                    }
                }
                // Such as: Class<Foo, Foo2>
                if (namedItem.IsGenericType)
                {
                    var typeArguments = new System.Text.StringBuilder();
                    typeArguments.Append(namedItem.Name + "<");
                    // Arguments are shortened recursively, so nested generics and arrays inside
                    // them get the same treatment.
                    typeArguments.Append(String.Join(", ", namedItem.TypeArguments.Select(argType => GetShortTypeName(argType))));
                    typeArguments.Append(">");
                    typeArguments.Append(sb);
                    return typeArguments.ToString();
                }
            }
            // Every other type falls through to its plain Name followed by any array suffix.
            return typeSmb.Name + sb;
        }
    }
}
