/*
 * Flags double literals whose digits look like a hand-typed copy of a common Math constant or
 * expression, and names that expression in the message. VisitLiteralExpression asks ApplyRuleV3026
 * for a match and reports the literal text alongside the matched expression. Literals inside large
 * array initializers are ignored through IsInBigArray.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3026CSharpRule : ISingleErrorCodeRule, IVisitLiteralExpressionRule
    {
        public const string errorCode = "V3026";
        private const uint defaultLevel = 3;
        private uint level = V3026CSharpRule.defaultLevel;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => V3026CSharpRule.errorCode;

        /// <summary>
        /// Pairs an expression's text with its decimal digits. Entries are tried in order, and the
        /// first whose digits start with the literal's trimmed text wins.
        /// </summary>
        private readonly KeyValuePair<string, string>[] constsTable = {
            new KeyValuePair<string, string>("Math.PI", "3.1415926535897931"),
            new KeyValuePair<string, string>("Math.PI * 2", "6.2831853071795862"),
            new KeyValuePair<string, string>("Math.E", "2.7182818284590451"),
            new KeyValuePair<string, string>("Math.Log(Math.E, 2)", "1.4426950408889634"),
            new KeyValuePair<string, string>("Math.Log10(Math.E)", "0.43429448190325182"),
            new KeyValuePair<string, string>("Math.Log(2)", "0.69314718055994529"),
            new KeyValuePair<string, string>("Math.Log(10)", "2.3025850929940459"),
            new KeyValuePair<string, string>("Math.PI / 2", "1.5707963267948966"),
            new KeyValuePair<string, string>("Math.PI / 4", "0.78539816339744828"),
            new KeyValuePair<string, string>("1 / Math.PI", "0.31830988618379069"),
            new KeyValuePair<string, string>("2 / Math.PI", "0.63661977236758138"),
            new KeyValuePair<string, string>("2 / Math.Sqrt(Math.PI)", "1.1283791670955126"),
            new KeyValuePair<string, string>("Math.Sqrt(2)", "1.4142135623730952"),
            new KeyValuePair<string, string>("Math.Sqrt(0.5)", "0.70710678118654757"),
        };

        /// <summary>
        /// Initializers holding at least this many expressions are skipped.
        /// </summary>
        private readonly uint big_array_size = 10;
        /// <summary>
        /// These bounds apply to the literal text after any leading zero is added, counting a type
        /// suffix letter.
        /// </summary>
        private const uint MIN_STR_LEN = 6;
        private const uint MAX_STR_LEN = 15;

        public uint Level => level;
        public uint CWEId => 0;

        public void VisitLiteralExpression(SemanticModelAdapter model, VisitInfo visitInfo, LiteralExpressionSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3026(model, node, out string mathOperationOrConstant))
            {
                results.AppendError(this, node,
                    string.Format(AnalyzerResources.V3026Message, node.GetNormalizedText(), mathOperationOrConstant));
            }
        }

        private bool ApplyRuleV3026(SemanticModelAdapter model, LiteralExpressionSyntax node, out string mathOperationOrConstant)
        {
            mathOperationOrConstant = string.Empty;
            var type = model.GetTypeSymbol(node);

            if (type is null)
            {
                return false;
            }

            // Only literals typed as double are checked, so float and decimal literals never
            // match.
            if (!string.Equals(type.FullName(), typeof(double).FullName)) { return false; }
            string str = node.ToString();
            // A leading dot gets a zero so ".7854" can be compared as "0.7854".
            if (str.First() == '.') { str = String.Concat('0', str); }
            if (str.Length < MIN_STR_LEN || str.Length > MAX_STR_LEN) { return false; }
            if (IsInBigArray(node, big_array_size)) { return false; }
            // The last digit is dropped, along with a trailing suffix letter such as 'd', so a
            // rounded final digit still matches. For "1.5708" the cut text "1.570" prefixes the
            // Math.PI / 2 entry, and "3.14159d" is cut to "3.1415" and matches Math.PI.
            int adjusted_length = Char.IsLetter(str.Last()) ? (str.Length - 2) : (str.Length - 1);
            string cut_str = str.Substring(0, adjusted_length);
            foreach (var pair in constsTable)
            {
                if (pair.Value.StartsWith(cut_str))
                {
                    mathOperationOrConstant = pair.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Climbs from the literal, or from its unary sign, through each enclosing array
        /// initializer. An element of a nested initializer is therefore skipped if any level holds
        /// size or more expressions.
        /// </summary>
        private bool IsInBigArray(LiteralExpressionSyntax literal, uint size)
        {
            SyntaxNode currentNode = literal;

            if (literal.Parent.IsKind(SyntaxKind.UnaryMinusExpression) || literal.Parent.IsKind(SyntaxKind.UnaryPlusExpression))
            {
                currentNode = literal.Parent;
            }

            while (currentNode.Parent.IsKind(SyntaxKind.ArrayInitializerExpression))
            {
                if ((currentNode.Parent as InitializerExpressionSyntax).Expressions.Count >= size) { return true; }
                currentNode = currentNode.Parent;
            }

            return false;
        }
    }
}
