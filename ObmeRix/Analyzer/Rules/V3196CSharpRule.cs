/*
 * Reports method, destructor, lambda and constructor parameters that are never referenced, when
 * the body uses a similarly named local, field or property of a compatible type instead. Each
 * visitor collects the identifier names from the body and passes them, with the parameter list, to
 * ApplyRule. ApplyRule classifies every identifier with
 * DetermineIdentifierWithParametersSimilarity. A parameter drops out once it is really referenced,
 * and look-alike identifiers are kept for the rest. AreLookLikeNames decides "similar" by
 * splitting names into parts and counting mismatched characters against a 20 percent limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic message for csharp (diagnostic ID - V3196)
    /// </summary>
    public class V3196CSharpRule : ISingleErrorCodeRule,
        IVisitMethodDeclarationRule,
        IVisitDestructorDeclarationRule,
        IVisitParenthesizedLambdaExpressionRule,
        IVisitConstructorDeclarationRule
    {
        public const string errorCode = "V3196";
        public string ErrorCode => errorCode;
        public uint Level => 2;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;


        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            // Overrides are skipped, so a method whose signature comes from a base declaration is
            // never reported here.
            if (!model.TryGetSymbol<IMethodSymbol>(node, out var symbol) || symbol.IsOverride)
                return;

            // An expression-bodied method has a null Body, so the identifier sequence is null and
            // ApplyRule returns without reporting.
            ApplyRule(results, node.ParameterList, node.Body?.DescendantNodes().OfType<IdentifierNameSyntax>(), model);
        }

        public void VisitDestructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, DestructorDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRule(results, node.ParameterList, node.Body?.DescendantNodes().OfType<IdentifierNameSyntax>(), model);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            // Body here may be a block or an expression. DescendantNodes excludes the body node
            // itself, so a lambda whose body is just one identifier yields no identifiers.
            ApplyRule(results, node.ParameterList, node.Body?.DescendantNodes().OfType<IdentifierNameSyntax>(), model);
        }

        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            // Identifiers from the constructor initializer, such as base or this arguments, are
            // merged with the body's. A parameter passed only to the initializer therefore still
            // counts as used.
            List<IdentifierNameSyntax> bodyIdentifiers = new List<IdentifierNameSyntax>();

            if (node.Body != null) bodyIdentifiers.AddRange(node.Body?.DescendantNodes().OfType<IdentifierNameSyntax>());
            if (node.Initializer != null) bodyIdentifiers.AddRange(node.Initializer?.DescendantNodes().OfType<IdentifierNameSyntax>());

            ApplyRule(results, node.ParameterList, bodyIdentifiers, model);
        }

        // Каждая ссылка на параметр по имени должна быть проверена на соответствие типу параметра
        // Во избежание неправильного срабатывания необходимо использовать типы
        // Если ссылка на переменную с именем параметра есть хотя бы в одном месте подходящего типа, имя параметра не подсвечиваем
        private void ApplyRule(AnalysisResults results, ParameterListSyntax parameterList, IEnumerable<IdentifierNameSyntax> bodyIdentifiers, SemanticModelAdapter model)
        {
            // Without parameters or body identifiers there is nothing to compare, so nothing is
            // reported.
            if (parameterList == null)
                return;

            if (bodyIdentifiers == null || !bodyIdentifiers.Any())
                return;

            // Maps each parameter still considered unused to the look-alike identifiers found for
            // it. The keys are distinct syntax nodes, so Add never meets a duplicate.
            Dictionary<ParameterSyntax, List<IdentifierNameSyntax>> parametersWithSimilarIdentifier = new Dictionary<ParameterSyntax, List<IdentifierNameSyntax>>();
            SeparatedSyntaxList<ParameterSyntax> parameters = parameterList.Parameters;

            foreach (ParameterSyntax parameter in parameters)
            {
                parametersWithSimilarIdentifier.Add(parameter, new List<IdentifierNameSyntax>());
            }

            // The order of identifiers does not matter. If a real reference removes a parameter,
            // look-alikes gathered before are discarded with its entry, and later ones fail the
            // ContainsKey check below.
            foreach (IdentifierNameSyntax identifier in bodyIdentifiers)
            {
                SimilarityKind similarity = DetermineIdentifierWithParametersSimilarity(identifier, parameters, model, out ParameterSyntax similarParameter);

                // Если полное соответствие - параметр используется, если только похоже - запоминаем

                if (similarity == SimilarityKind.Parameter)
                    parametersWithSimilarIdentifier.Remove(similarParameter);
                else if (similarity == SimilarityKind.ItLooksLikeParameter)
                {
                    // The key can be missing when the parameter was already removed because a real
                    // reference to it was seen.
                    if (parametersWithSimilarIdentifier.ContainsKey(similarParameter))
                        parametersWithSimilarIdentifier[similarParameter].Add(identifier);
                }
            }

            // Only parameters that are never referenced but have at least one look-alike produce a
            // diagnostic.
            foreach (ParameterSyntax parameter in parametersWithSimilarIdentifier.Keys)
            {
                if (parametersWithSimilarIdentifier[parameter].Count > 0)
                {
                    // The reported nodes are the parameter itself followed by at most three
                    // look-alike identifiers in source order.
                    results.AppendError(this, new List<SyntaxNode>()
                    {
                        parameter
                    }.Concat(parametersWithSimilarIdentifier[parameter].OrderBy(n => n.SpanStart).Take(3)),
                        string.Format(AnalyzerResources.V3196Message)!,
                        string.Format(AnalyzerResources.V3196MessageVerbose, parameter.Identifier.Text)!,
                        verboseMessageTemplate: AnalyzerResources.V3196MessageVerbose);
                }
            }
        }

        /// <summary>
        /// NoSimilarity means ignore the identifier. Parameter means it resolves to a parameter of
        /// the same name. ItLooksLikeParameter means it is a candidate misuse of the parameter
        /// returned through the out argument.
        /// </summary>
        private enum SimilarityKind { NoSimilarity, Parameter, ItLooksLikeParameter }
        /// <summary>
        /// The out parameter is null unless the result is Parameter or ItLooksLikeParameter.
        /// </summary>
        private SimilarityKind DetermineIdentifierWithParametersSimilarity(IdentifierNameSyntax identifier, IEnumerable<ParameterSyntax> parameters, SemanticModelAdapter model,
            out ParameterSyntax similarParameter)
        {
            similarParameter = null;

            var symbol = model.GetSymbol(identifier);

            // Identifiers that resolve to no symbol cannot be classified and are ignored.
            if (symbol == null)
                return SimilarityKind.NoSimilarity;

            foreach (ParameterSyntax parameter in parameters)
            {
                // The verbatim prefix is removed from both names, so @class and class compare
                // equal. Only the name and the symbol kind are checked, so any parameter symbol
                // with this name counts as a use of the listed parameter.
                string cleanedParameterName = parameter.Identifier.Text;
                cleanedParameterName = cleanedParameterName.TrimStart('@');

                string cleanedIdentifierName = identifier.Identifier.Text;
                cleanedIdentifierName = cleanedIdentifierName.TrimStart('@');

                if (cleanedParameterName == cleanedIdentifierName && symbol.Kind == SymbolKind.Parameter)
                {
                    similarParameter = parameter;
                    return SimilarityKind.Parameter;
                }
            }

            // Проверяем оставшиеся случаи
            if (symbol.Kind != SymbolKind.Local && symbol.Kind != SymbolKind.Field
                && symbol.Kind != SymbolKind.Property)
                return SimilarityKind.NoSimilarity;

            // Проверяем, что это не имя в конструкции вида "Name ="
            if (identifier.Parent is NameEqualsSyntax nameSyntax && nameSyntax.Name == identifier)
                return SimilarityKind.NoSimilarity;

            // Проверяем, что это не MemberAccess
            if (identifier.Parent is MemberAccessExpressionSyntax)
                return SimilarityKind.NoSimilarity;


            // Only identifiers of a known type can be compared with parameter types.
            ITypeSymbol expressionType = model.GetTypeSymbol(identifier);
            if (expressionType == null)
                return SimilarityKind.NoSimilarity;

            SyntaxNode expression = identifier.Parent is MemberAccessExpressionSyntax ? identifier.Parent : identifier;
            // True when the identifier is an assignment target or the operand of a prefix or
            // postfix increment or decrement.
            bool isChangeExpression =
                expression.Parent is AssignmentExpressionSyntax assignment && assignment.Left == expression ||
                expression.Parent is PostfixUnaryExpressionSyntax postSyntax && postSyntax.Operand == expression ||
                expression.Parent is PrefixUnaryExpressionSyntax preSyntax && preSyntax.Operand == expression;

            // The first parameter in declaration order that passes every check is returned.
            foreach (ParameterSyntax parameter in parameters)
            {
                // При изменении значения учитываем только ref-параметры
                if (isChangeExpression && model.TryGetSymbol<IParameterSymbol>(parameter, out IParameterSymbol parameterSymbol) && parameterSymbol.RefKind != RefKind.Ref)
                    continue;

                // Parameters whose type cannot be resolved are skipped rather than treated as
                // matches.
                ITypeSymbol parameterType = model.GetTypeSymbol(parameter);

                if (parameterType == null)
                    continue;

                // The parameter's type is checked against the identifier's type with
                // TypeUtils.IsEqualOrBaseType, and the parameter is skipped if the check fails.
                if (!TypeUtils.IsEqualOrBaseType(expressionType, parameterType))
                    continue;

                // The names are compared case-insensitively, in any order of their parts, with
                // numbers handled by GetNameParts, and with at most 20 percent of characters
                // differing.
                bool looksLike = AreLookLikeNames(
                    name1: identifier.Identifier.Text,
                    name2: parameter.Identifier.Text,
                    acceptableDifferencePercentage: 20,
                    ignoreCase: true,
                    ignoreNamePartsOrder: true,
                    ignoreNumbers: true);

                if (!looksLike)
                    continue;

                similarParameter = parameter;
                return SimilarityKind.ItLooksLikeParameter;
            }

            return SimilarityKind.NoSimilarity;
        }

        /// <summary>
        /// The names are split into parts, and each part of the shorter list is paired with a part
        /// of the longer list. The character mismatches of each pair are summed, and the full
        /// length of every unpaired long part is added as errors. The names are similar when errors
        /// divided by the longer joined length is within the allowed percentage.
        /// </summary>
        private bool AreLookLikeNames(string name1, string name2,
            float acceptableDifferencePercentage = 20,
            bool ignoreCase = true,
            bool ignoreNamePartsOrder = true,
            bool ignoreNumbers = true)
        {
            // Counts mismatches position by position, with no realignment, and adds the length
            // difference. For example, "value" and "valeu" give 2, but "abc" and "xabc" give 1
            // plus 3 = 4, because one leading insertion shifts every character.
            int GetCharDifferenceNumber(string str1, string str2, bool ignoreCase)
            {
                if (ignoreCase)
                {
                    str1 = str1.ToLower();
                    str2 = str2.ToLower();
                }

                int charsDifference = System.Math.Abs(str1.Length - str2.Length);

                for (int i = 0; i < System.Math.Min(str1.Length, str2.Length); i++)
                {
                    if (str1[i] != str2[i])
                        charsDifference++;
                }

                return charsDifference;
            }

            // Пытаемся разделить имена на составные части

            if (name1.StartsWith("m_"))
                name1 = name1.Substring(2);

            // The m_ prefix is stripped case-sensitively from either name. The later plural check
            // uses these stripped names.
            if (name2.StartsWith("m_"))
                name2 = name2.Substring(2);

            List<string> nameParts1 = name1.GetNameParts(ignoreNumbers);
            List<string> nameParts2 = name2.GetNameParts(ignoreNumbers);

            // Список с меньшим числом частей считаем коротким
            List<string> shortList = nameParts1.Count < nameParts2.Count ? nameParts1 : nameParts2;
            List<string> longList = (shortList == nameParts1) ? nameParts2 : nameParts1;

            // The percentage denominator is the longer of the two names with their parts joined.
            var maxLength = System.Math.Max(string.Join("", shortList).Length, string.Join("", longList).Length);

            // Количество непохожих символов в именах - это количество ошибок
            float errors = 0;

            if (ignoreNamePartsOrder)
            {
                // Each tuple holds a short-part index, a long-part index and their mismatch count.
                // At most one tuple exists per short index and per long index.
                List<Tuple<int, int, int>> bestDifferences = new List<Tuple<int, int, int>>();
                bool waschange = false;

                do
                {
                    // Passes repeat while any pairing changed, because a pairing replaced in one
                    // pass can leave a short part that must look for a new partner.
                    waschange = false;
                    for (int i = 0; i < shortList.Count; i++)
                    {
                        var shortItem = shortList[i];
                        var bestDifference = bestDifferences.FirstOrDefault(x => x.Item1 == i);

                        for (int j = 0; j < longList.Count; j++)
                        {
                            string longItem = longList[j];
                            Tuple<int, int, int> secondIndexBestDifference = bestDifferences.FirstOrDefault(x => x.Item2 == j);

                            int differenceNumber = GetCharDifferenceNumber(shortItem, longItem, ignoreCase);

                            // A new pairing is made only when it is strictly better than both the
                            // current pairing of this short part and that of this long part. Both
                            // old tuples are then removed, and List.Remove on a null tuple has no
                            // effect.
                            if (secondIndexBestDifference != null && differenceNumber >= secondIndexBestDifference.Item3)
                                continue;

                            if (bestDifference != null && differenceNumber >= bestDifference.Item3)
                                continue;


                            bestDifferences.Remove(bestDifference);
                            bestDifferences.Remove(secondIndexBestDifference);
                            bestDifference = new Tuple<int, int, int>(i, j, differenceNumber);
                            bestDifferences.Add(bestDifference);
                            waschange = true;
                        }
                    }
                } while (waschange);

                // A long part that has no partner counts entirely as errors. For example,
                // "userName" against "name" adds the whole length of the unmatched part.
                errors += bestDifferences.Select(x => x.Item3).Sum();

                for (int i = 0; i < longList.Count; i++)
                {
                    if (!bestDifferences.Any(x => x.Item2 == i))
                        errors += longList[i].Length;
                }
            }
            else
            {
                // Without reordering, parts are paired by index, and the leftover parts of the
                // longer list are added in full.
                for (int i = 0; i < shortList.Count; i++)
                {
                    var shortItem = shortList[i];
                    var longItem = longList[i];

                    var differenceNumber = GetCharDifferenceNumber(shortItem, longItem, ignoreCase);
                    errors += differenceNumber;
                }

                // Части длинного имени, которым нет пары в коротком, целиком считаем ошибками
                for (int i = shortList.Count; i < longList.Count; i++)
                    errors += longList[i].Length;
            }

            // A single differing character is rejected when exactly one of the names ends in "s",
            // so "item" and "items" do not match even though 1/5 is 20 percent. Otherwise, 2
            // errors over a length of 10 gives 20 percent and matches, while 3 errors gives 30
            // percent and does not. If both joined lengths are 0, 0/0 is NaN and the comparison is
            // false.
            if (errors == 1 && name1.EndsWith("s") != name2.EndsWith("s"))
                return false;

            // Осталось посчитать процент отличий
            return (errors / maxLength * 100) <= acceptableDifferencePercentage;
        }


    }
}
