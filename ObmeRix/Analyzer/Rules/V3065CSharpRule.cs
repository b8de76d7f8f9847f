/*
 * Reports parameters of a method, parenthesized lambda or anonymous method that the body never
 * references, but only when a used parameter of the same type with a matching name is referenced
 * more than once. This singles out a likely mix-up between similar parameters rather than every
 * unused one. Each visitor passes its parameter list and body to ApplyRuleV3065, which runs the
 * check and appends one error per suspect parameter. Names match either when they differ only in a
 * final character that is a digit in the used name, or when they share a remainder after swapping
 * one word of a fixed group such as Start/End.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3065CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule, IVisitParenthesizedLambdaExpressionRule, IVisitAnonymousMethodExpressionRule
    {
        public const string errorCode = "V3065";
        private const uint defaultLevel = 2;
        uint level = 2u;

        /// <summary>
        /// Groups of words that name related values. An unused parameter whose name contains one
        /// word of a group is compared with used parameters named by another word of the same
        /// group, and the groups are tried in order until one gives a match.
        /// </summary>
        private static readonly string[][] InterestedNames =
            {
                new[] {"A", "B", "C"},
                new[] {"X", "Y", "Z"},
                new[] {"Row", "Column"},
                new[] {"Top", "Bottom"},
                new[] {"First", "Last"},
                new[] {"Start", "End"},
                new[] {"Left", "Right", "Up", "Down"},
                new[] {"Width", "Height", "Depth"},
                new[] {"Min", "Max"},
                new[] {"High", "Low"},
                new[] {"First", "Second", "Third"},
                new[] {"From", "To"},
                new[] {"Lower", "Upper"}
            };

        /// <summary>
        /// Number of trailing characters AreStrsEqExceptSmb leaves out of the name comparison; with
        /// 1, x1 and x2 match.
        /// </summary>
        private readonly ushort ExceptedSymbolsCount = 1;

        public AnalyzerType AnalyzerType
        {
            get
            {
                return AnalyzerType.General;
            }
        }

        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public uint Level
        {
            get
            {
                return level;
            }
        }
        public uint CWEId
        {
            get
            {
                return 0;
            }
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3065(model, node.ParameterList.Parameters.ToList(), node.Body, results);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            ApplyRuleV3065(model, node.ParameterList.Parameters.ToList(), node.Body, results);
        }

        public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousMethodExpressionSyntax node,
            AnalysisResults results)
        {
            // An anonymous method written as delegate { } has no parameter list, so null is passed
            // and ApplyRuleV3065_Impl reports nothing.
            ApplyRuleV3065(model, node.ParameterList?.Parameters.ToList(), node.Body, results);
        }

        public void ApplyRuleV3065(
            SemanticModelAdapter model,
            List<ParameterSyntax> parameters,
            SyntaxNode body,
            AnalysisResults results)
        {
            List< ParameterSyntax> unusedParams;
            // Only parameters that are both unused and paired with a suitable used parameter come
            // back in unusedParams, each giving one error.
            if (ApplyRuleV3065_Impl(model, parameters, body, out unusedParams))
            {
                foreach(var param in unusedParams)
                {
                    results.AppendError(
                        this,
                        param,
                        AnalyzerResources.V3065Message,
                        string.Format(AnalyzerResources.V3065VerboseMessage, param.Identifier.ValueText)
                    );
                }
            }
        }

        private bool ApplyRuleV3065_Impl(
            SemanticModelAdapter model,
            List<ParameterSyntax> parameters,
            SyntaxNode body,
            out List<ParameterSyntax> unusedParams)
        {
            unusedParams = new List<ParameterSyntax>();

            // With fewer than two parameters there is no other parameter to confuse an unused one
            // with.
            if ( body == null || parameters == null || parameters.Count <= 1)
            {
                return false;
            }

            // One entry per identifier occurrence, so how often a parameter's symbol appears in
            // this list is how often the body references it.
            var identifiersSymbols = body.DescendantNodesAndSelf()
                    .OfType<IdentifierNameSyntax>()
                    .Select(model.GetSymbol)
                    .ToList();

            // Each tuple holds the parameter's name, its type symbol and its own symbol, in that
            // order.
            var paramsTuple = parameters
                .Select(p => CreateStrTypeSmbTuple(model, p))
                .ToList();

            var usedParamsTuples = paramsTuple                
                .Where(p => identifiersSymbols.Contains(p.Item3))
                .ToList();

            var notUsedParamsTuples = paramsTuple
                .Except(usedParamsTuples)
                .ToList();

            foreach (var notUsedParam in notUsedParamsTuples)
            {
                if (IsInterestingCombination(notUsedParam, usedParamsTuples, identifiersSymbols))
                {
                    // Maps the name back to its syntax node; parameter names are unique within one
                    // list, so First finds the right one.
                    unusedParams.Add(GetParamByStr(notUsedParam.Item1, parameters));
                }
            }

            return unusedParams.Count != 0;
        }

        private ParameterSyntax GetParamByStr( string paramName, List<ParameterSyntax> parameters)
        {
            return parameters.First(p => string.Equals(p.Identifier.ValueText, paramName));
        }

        private Tuple<string, ITypeSymbol, ISymbol> CreateStrTypeSmbTuple(SemanticModelAdapter model, ParameterSyntax param)
        {
            return Tuple.Create(param.Identifier.ValueText, model.GetTypeSymbol(param), model.GetSymbol(param));
        }

        private bool IsInterestingCombination(
            Tuple<string, ITypeSymbol, ISymbol> unusedTuple,
            List<Tuple<string, ITypeSymbol, ISymbol>> usedTuples,
            List<ISymbol> identifiersSymbols)
        {
            // Built in two passes, first by near-identical names and then by each word group, and
            // cleared before each group is tried.
            var usedTuplesSameName = new List<Tuple<string, ITypeSymbol, ISymbol>>(usedTuples.Count);

            usedTuplesSameName.AddRange(
                usedTuples
                .Where(p => AreStrsEqExceptSmb(p.Item1, unusedTuple.Item1, ExceptedSymbolsCount))
            );

            // First pass: some used parameter's name matches apart from a trailing digit, at least
            // one such parameter is referenced more than once, and every one of them has the
            // unused parameter's type.
            if (
                usedTuplesSameName.Count > 0
                && !AreParamsUsedOnce(usedTuplesSameName, identifiersSymbols)
                && usedTuplesSameName.TrueForAll(p => unusedTuple.Item2.EqualsSymbol(p.Item2))
            )
            {
                return true;
            }

            
            foreach (var interestedWords in InterestedNames)
            {
                usedTuplesSameName.Clear();

                var interestedName = interestedWords
                    .FirstOrDefault(nc => unusedTuple.Item1.SearchSubWord(nc, true) );

                if (interestedName != null)
                {
                    // The list also holds the unused tuple itself; its symbol never occurs in
                    // identifiersSymbols, so it cannot make AreParamsUsedOnce false, and its type
                    // always matches itself.
                    usedTuplesSameName.AddRange(CreateInterestedTuple(interestedWords, interestedName, unusedTuple, usedTuples));

                    if (!AreParamsUsedOnce(usedTuplesSameName, identifiersSymbols))
                    {
                        if (usedTuplesSameName.TrueForAll(p => p.Item2.EqualsSymbol(unusedTuple.Item2)))
                        {
                            return true;
                        }
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Example: str1 "x1", str2 "x2": equal length 2, ind = 1, tail "1" has a digit, prefixes
        /// "x" and "x" agree, so true. Names of one character or less never match.
        /// </summary>
        private static bool AreStrsEqExceptSmb(string str1, string str2, ushort exceptedSymbols)
        {
            if (str1.Length != str2.Length)
            {
                return false;
            }

            if (str1.Length <= exceptedSymbols)
            {
                return false;
            }
            
            var ind = str1.Length - exceptedSymbols;
            var sub = str1.Substring(ind);
            // Only the tail of str1, the used parameter's name, is checked for a digit; str2's
            // last character can be anything.
            var isAllDigitSub= sub.Any(char.IsDigit);
            
            if (isAllDigitSub == false)
            {
                return false;
            }

            return string.Equals(str1.Substring(0, ind), str2.Substring(0, ind));
        }

        private static bool AreParamsUsedOnce(List<Tuple<string, ITypeSymbol, ISymbol>> usedParamsTuples, List<ISymbol> identifiersSymbols)
        {
            // True when no parameter in the list is referenced more than once; callers need it
            // false, meaning at least one is referenced repeatedly.
            return usedParamsTuples.TrueForAll(p => identifiersSymbols.Count(s => p.Item3.EqualsSymbol(s)) <= 1);
        }


        private List<Tuple<string, ITypeSymbol, ISymbol>> CreateInterestedTuple(
            string[] interestedNames,
            string unusedStr,
            Tuple<string, ITypeSymbol, ISymbol> unusedTuple,
            List<Tuple<string, ITypeSymbol, ISymbol>> usedTuples)
        {
            var resultTuples = new List<Tuple<string, ITypeSymbol, ISymbol>>(usedTuples.Count) { unusedTuple };

            // The other words of the group, uppercased so that comparisons ignore case.
            var upIterestedNames = interestedNames.Where(p => !object.Equals(p, unusedStr)).Select(p => p.ToUpper()).ToList();

            string unusedStrWithoutKey = GetStrWithoutKeywordInUpCase(unusedTuple.Item1.ToUpper(), unusedStr.ToUpper());

            foreach (var usedTuple in usedTuples)
            {   
                string usedVarUp = usedTuple.Item1.ToUpper();

                foreach (var interestStr in upIterestedNames)
                {
                    // Example with unusedStr "Start", unused name startIndex and used name
                    // endIndex: STARTINDEX without START is INDEX, ENDINDEX without END is INDEX,
                    // so endIndex is added. A used name that is exactly another group word, such
                    // as end, is added as well.
                    if (string.Equals(interestStr, usedVarUp) || string.Equals(unusedStrWithoutKey, GetStrWithoutKeywordInUpCase(usedVarUp, interestStr)))
                    {
                        resultTuples.Add(usedTuple);
                        // A used parameter is added at most once even if several group words match
                        // it.
                        break;
                    }
                }
            }

            return resultTuples;
        }

        string GetStrWithoutKeywordInUpCase(
            string srcStrUp,
            string keywordUp)
        {
            // Only the first occurrence of the keyword is removed.
            int pos = srcStrUp.IndexOf(keywordUp);

            if (pos == -1)
            {
                // Null when the keyword is absent, so the name is not reduced to a remainder.
                return null;
            }

            return srcStrUp.Remove(pos, keywordUp.Length);
        }
    }
}
