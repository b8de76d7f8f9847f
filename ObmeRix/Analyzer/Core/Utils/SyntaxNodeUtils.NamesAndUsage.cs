/*
 * String and Roslyn syntax helpers for an analyzer that reasons about identifiers and how
 * variables are used. The name helpers lowercase all-uppercase underscore segments, split
 * identifiers by letter case, digits and symbols, and cut a whole word out of an identifier at
 * word boundaries. The semantic helpers work through SemanticModelAdapter. They test an invocation
 * against lists of System.Type values, collect member expressions with GetMemberNodesWalker and
 * filter them by symbol kind, resolve dotted names against visible variables, and line up argument
 * expressions with parameter annotations. UsageAnalysisWalker walks syntax while skipping
 * FirstNode, sends arguments, declarators, assignments and postfix operators to write and read
 * tests, and stops all visiting once it meets LastNode. The flag enums here are tested as subsets,
 * not for equality.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    { 
        /// <summary>
        /// Read by index together with the table below, where each entry is the kind that gives the
        /// same comparison once this operator's operands swap sides. The entries match except the
        /// four ordering comparisons at indices 7 to 10, which mirror: a &lt; b at index 7 pairs
        /// with b &gt; a.
        /// </summary>
        private static SyntaxKind[] operationsTransposition = new SyntaxKind[]
        {
            SyntaxKind.EqualsExpression,
            SyntaxKind.NotEqualsExpression,
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.LogicalOrExpression,
            SyntaxKind.BitwiseAndExpression,
            SyntaxKind.BitwiseOrExpression,
            SyntaxKind.ExclusiveOrExpression,
            SyntaxKind.LessThanExpression,
            SyntaxKind.GreaterThanExpression,
            SyntaxKind.GreaterThanOrEqualExpression,
            SyntaxKind.LessThanOrEqualExpression,
            SyntaxKind.AddExpression,
            SyntaxKind.MultiplyExpression
        };

        /// <summary>
        /// Same order as the table above, with LessThan and GreaterThan exchanged, and
        /// LessThanOrEqual and GreaterThanOrEqual exchanged.
        /// </summary>
        private static SyntaxKind[] revertOperationsTransposition = new SyntaxKind[]
        {
            SyntaxKind.EqualsExpression,
            SyntaxKind.NotEqualsExpression,
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.LogicalOrExpression,
            SyntaxKind.BitwiseAndExpression,
            SyntaxKind.BitwiseOrExpression,
            SyntaxKind.ExclusiveOrExpression,
            SyntaxKind.GreaterThanExpression,
            SyntaxKind.LessThanExpression,
            SyntaxKind.LessThanOrEqualExpression,
            SyntaxKind.GreaterThanOrEqualExpression,
            SyntaxKind.AddExpression,
            SyntaxKind.MultiplyExpression
        };

        /// <summary>
        /// Bare simple names with no namespace or signature; method names and class names are kept
        /// in separate lists.
        /// </summary>
        private static readonly string[] _assertMethodNames = new string[] { "Assert", "Validate", "Validation", "Valid", "Ensure", "Require", "Assume", "True", "False", "Null", "Verify", "Throw" };
        private static readonly string[] _assertClassNames = new string[] { "Debug", "Assert", "Contract", "Requires", "Verify", "Exceptions" };

        /// <summary>
        /// Lowercases each underscore-separated segment that contains no lowercase letter and
        /// leaves mixed-case segments as they are. Example: "__MAX_value_" is trimmed to
        /// "MAX_value"; the segment "MAX_" has no lowercase letter and becomes "max_", while
        /// "value" stays, giving "max_value".
        /// </summary>
        public static string FixUppercaseParts(this string sourceString)
        {
            if (sourceString == null) return string.Empty;

            // Because trimming comes first, a name made only of underscores returns empty at the
            // next check.
            sourceString = sourceString.Trim('_');
            if (sourceString.Length == 0) return sourceString;
            StringBuilder result = new StringBuilder();
            // word collects the current segment together with its closing underscore, so the
            // separators are copied into the result unchanged.
            StringBuilder word = new StringBuilder();
            bool wordHasLowerCaseLetter = false;

            foreach (char ch in sourceString)
            {
                word.Append(ch);

                // An underscore closes the segment. The flag is read before the underscore could
                // affect it, then reset for the next segment.
                if (ch == '_')
                {
                    string s = word.ToString();
                    if (!wordHasLowerCaseLetter) s = s.ToLower();
                    result.Append(s);
                    word.Clear();
                    wordHasLowerCaseLetter = false;
                    continue;
                }

                wordHasLowerCaseLetter = wordHasLowerCaseLetter || char.IsLower(ch);
            }
            // The tail after the last underscore has no closing separator and is flushed by the
            // same rule.
            string str = word.ToString();
            if (!wordHasLowerCaseLetter) str = str.ToLower();

            result.Append(str);
            return result.ToString();
        }

        /// <summary>
        /// Finds subText as a whole word inside an identifier and returns the text around it. It
        /// returns null when no match respects the boundaries, an empty array when the whole source
        /// is the word, one element (the remainder) for a head match, and otherwise [before,
        /// after]. Three searches run in order: all-lowercase at index 0, capitalised anywhere,
        /// then lowercase-first after a digit or underscore.
        /// </summary>
        private static String[] SplitSubWord_internal(string sourceText, string subText)
        {
            if (string.IsNullOrEmpty(sourceText) || string.IsNullOrEmpty(subText)) return null;

            int pos = -1;

            // The first probe uses the fully lowercased word and accepts it only at index 0; a hit
            // anywhere else falls through to the later searches.
            pos = sourceText.IndexOf(subText.ToLower(), 0);
            if (pos == 0)
            {
                int posEnd = subText.Length;
                if (sourceText.Length == subText.Length) return Array.Empty<string>();

                // The prefix counts as a word only if the next character starts a new one: an
                // uppercase letter, an underscore, or a digit after a word that does not end in a
                // digit. Example: "countItems" with "count" gives ["Items"], while "counter" gives
                // null without trying any other position.
                if (
                    (posEnd < sourceText.Length) &&
                    ((char.IsUpper(sourceText[posEnd]) || sourceText[posEnd] == '_') || (!char.IsDigit(subText.Last()) && char.IsDigit(sourceText[posEnd]))))
                    return new String[]
                    {
                        sourceText.Substring(posEnd),
                    };
                else
                    return null;
            }
            pos = -1;

            // The second search looks for the capitalised form, so "count" becomes "Count".
            if (char.IsLower(subText[0])) subText = char.ToUpper(subText[0]) + subText.Substring(1);
            while (true)
            {
                // pos moves forward one before each search so that a rejected hit is skipped; the
                // first pass starts at 0.
                pos++;
                pos = sourceText.IndexOf(subText, pos);

                if (pos == -1)
                {
                    // When the lengths are equal, the only remaining chance is a case-insensitive
                    // whole match. For example, "COUNT" against "count" returns an empty array.
                    if (sourceText.Length != subText.Length) break;

                    if (sourceText.ToLower() != subText.ToLower())
                        return null;

                    return Array.Empty<string>();
                }

                // A hit is rejected when it continues an uppercase run, splits a number, or
                // follows punctuation other than an underscore.
                if (pos>0)
                {
                    if (char.IsUpper(sourceText[pos - 1])) continue;
                    if (char.IsDigit(sourceText[pos]) && char.IsDigit(sourceText[pos - 1])) continue;
                    if (char.IsPunctuation(sourceText[pos - 1]) && (sourceText[pos - 1] != '_')) continue;
                }

                // A hit is also rejected when the next character is lowercase (the hit is only a
                // prefix of a longer word), continues a number, or is punctuation other than an
                // underscore.
                int nextsym = pos + subText.Length;
                if (nextsym < sourceText.Length)
                {
                    if (char.IsLower(sourceText[nextsym])) continue;
                    if (char.IsDigit(sourceText[nextsym-1]) && char.IsDigit(sourceText[nextsym])) continue;
                    if (char.IsPunctuation(sourceText[nextsym]) && (sourceText[nextsym] != '_')) continue;
                }

                break;
            }

            // Example: "itemCountTotal" with "count" matches "Count" at 4 and returns ["item",
            // "Total"]. A match at the end gives an empty second part, and an underscore before
            // the match stays in the first part.
            if (pos != -1)
                return new String[]
                {
                    sourceText.Substring(0,pos), sourceText.Substring(pos+subText.Length)
                };

            // A word that starts with a digit or an underscore is not uppercase here, so it gets
            // no third search.
            if (!char.IsUpper(subText[0])) return null;

            subText = char.ToLower(subText[0]) + subText.Substring(1);

            pos = -1;
            while (true)
            {
                pos++;
                pos = sourceText.IndexOf(subText, pos);

                if (pos == -1) return null;

                // In the lowercase-first search the hit must sit at the start or right after a
                // digit or underscore, but not between two digits. Examples: "item_count" gives
                // ["item_", ""] and "v2count" gives ["v2", ""].
                if (pos>0)
                {
                    if (char.IsDigit(sourceText[pos]) && char.IsDigit(sourceText[pos - 1])) continue;
                    if (!char.IsDigit(sourceText[pos - 1]) && (sourceText[pos - 1] != '_')) continue;
                }
                int nextsym = pos + subText.Length;
                if (nextsym < sourceText.Length)
                {
                    if (char.IsLower(sourceText[nextsym])) continue;
                    if (char.IsDigit(sourceText[nextsym-1]) && char.IsDigit(sourceText[nextsym])) continue;
                    if (char.IsPunctuation(sourceText[nextsym]) && (sourceText[nextsym] != '_')) continue;
                }

                break;
            }

            return new String[]
            {
                sourceText.Substring(0,pos), sourceText.Substring(pos+subText.Length)
            };
        }

        /// <summary>
        /// Returns one of three values. It is null when the adapter resolves no symbol for the call
        /// or no type for the invoked expression. It is true when that type equals one of
        /// typesToCheck under TypeUtils.AreTypesEqual, and false otherwise, including for a null
        /// array.
        /// </summary>
        public static bool? IsCallerTypeAnyOf(this InvocationExpressionSyntax node, SemanticModelAdapter model, Type[] typesToCheck)
        {
            ISymbol methodSymbol = model.GetSymbol(node);
            ITypeSymbol methodTypeSymbol = model.GetTypeSymbol(node?.Expression);
            if (methodSymbol == null || methodTypeSymbol == null) return null;
            return typesToCheck?.Any(type => { return TypeUtils.AreTypesEqual(methodTypeSymbol, type); }) ?? false;
        }

        /// <summary>
        /// Uses the same three-valued pattern as the caller-type check, but each pair must match
        /// both the type and the method name; the name comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool? IsCalleeMethodAnyOf(this InvocationExpressionSyntax node, SemanticModelAdapter model, (Type type, String name)[] methodsToCheck)
        {
            ISymbol methodSymbol = model.GetSymbol(node);
            ITypeSymbol methodTypeSymbol = model.GetTypeSymbol(node?.Expression);
            if (methodSymbol == null || methodTypeSymbol == null) return null;
            return methodsToCheck?.Any(metodInfo =>
            {
                return TypeUtils.AreTypesEqual(methodTypeSymbol, metodInfo.type) && String.Equals(methodSymbol.Name, metodInfo.name);
            }) ?? false;
        }

        /// <summary>
        /// Walks node with GetMemberNodesWalker, then filters the collected expressions by the
        /// member-kind flags in findMemberOptions. When all AllMembers bits are set, every
        /// collected expression is returned.
        /// </summary>
        public static ImmutableArray<ExpressionSyntax> GetMemberNodes(this SemanticModelAdapter model, SyntaxNode node,
                                                                      FindMemberOptions findMemberOptions = FindMemberOptions.AllMembers,
                                                                      Func<SyntaxNode, bool> descendIntoChildren = null)
        {
            // When no AllMembers bit is set, all of them are added, so passing only a flag outside
            // that group still searches every kind.
            findMemberOptions |= (findMemberOptions & FindMemberOptions.AllMembers) != 0 ? 0 : FindMemberOptions.AllMembers;
            // When all Self bits are set, the walker gets null instead of node as its second
            // argument.
            GetMemberNodesWalker walker = new GetMemberNodesWalker(model, findMemberOptions.AreEqual(FindMemberOptions.Self) ? null : node, findMemberOptions, descendIntoChildren);
            walker.Visit(node);

            return walker.Expressions
                        .Where(e =>
                        {
                            if (findMemberOptions.AreEqual(FindMemberOptions.AllMembers)) return true;
                            // The kind comes from the symbol of the expression that
                            // GetUpperDescendantByAccess returns; expressions with no resolvable
                            // symbol are dropped.
                            ExpressionSyntax memberNode = e.GetUpperDescendantByAccess() as ExpressionSyntax;
                            ISymbol memberSymbol = model.GetSymbol(memberNode);
                            if (memberSymbol == null) return false;

                            // Each symbol kind is kept only when its flag is set, and any other
                            // kind, such as a type, is dropped. Example: Field|Local keeps uses of
                            // fields and locals and drops property reads.
                            switch (memberSymbol.Kind)
                            {
                                case SymbolKind.Field:
                                    return findMemberOptions.AreEqual(FindMemberOptions.Field);
                                case SymbolKind.Property:
                                    return findMemberOptions.AreEqual(FindMemberOptions.Property);
                                case SymbolKind.Method:
                                    return findMemberOptions.AreEqual(FindMemberOptions.Method);
                                case SymbolKind.Parameter:
                                    return findMemberOptions.AreEqual(FindMemberOptions.Parameter);
                                case SymbolKind.Local:
                                    return findMemberOptions.AreEqual(FindMemberOptions.Local);
                            }
                            return false;
                        })
                        .ToImmutableArray();
        }

        /// <summary>
        /// Subset test rather than equality: it is true when every bit of husk is set in source. So
        /// Field|Local tested against Field is true, and a husk of zero is always true.
        /// </summary>
        private static bool AreEqual(this FindMemberOptions source, FindMemberOptions husk)
        {
            return (source & husk) == husk;
        }

        /// <summary>
        /// The same subset test, applied to comparison options.
        /// </summary>
        private static bool AreEqual(this NodesComparrisonOptions source, NodesComparrisonOptions husk)
        {
            return (source & husk) == husk;
        }

        /// <summary>
        /// Yields the pieces of name, split where the character class changes and where an
        /// uppercase letter follows a non-uppercase one. A class is kept only if its Only flag is
        /// set. Otherwise it ends the current piece and is dropped, unless its AppendIgnored flag
        /// glues it onto that piece. Null, empty or whitespace input yields nothing.
        /// </summary>
        public static IEnumerable<string> SplitStringByStyle(this string name, SplitStringByStyleOptions options = SplitStringByStyleOptions.OnlyWords)
        {
            if (String.IsNullOrWhiteSpace(name))
                yield break;

            string word = string.Empty;
            foreach (char c in name)
            {
                // Example with OnlyLetters: "item2Count" yields "item" and "Count". With
                // AppendIgnoredNumbers added, the digit joins the word and the pieces are "item2"
                // and "Count".
                if (char.IsNumber(c))
                {
                    if (!options.HasFlag(SplitStringByStyleOptions.OnlyNumbers) &&
                        options.HasFlag(SplitStringByStyleOptions.AppendIgnoredNumbers))
                    {
                        word += c;
                        continue;
                    }

                    if (!String.IsNullOrEmpty(word) && !char.IsNumber(word.Last()))
                    {
                        yield return word;
                        word = string.Empty;
                    }

                    if (options.HasFlag(SplitStringByStyleOptions.OnlyNumbers))
                        word += c;

                    continue;
                }

                if (char.IsLetter(c))
                {
                    if (!options.HasFlag(SplitStringByStyleOptions.OnlyLetters) &&
                         options.HasFlag(SplitStringByStyleOptions.AppendIgnoredLetters))
                    {
                        word += c;
                        continue;
                    }

                    if (!String.IsNullOrEmpty(word) && !char.IsLetter(word.Last()))
                    {
                        yield return word;
                        word = string.Empty;
                    }

                    // A lowercase letter never starts a piece by itself, so a run of capitals
                    // followed by lowercase stays together. With OnlyLetters, "HTMLParser" is one
                    // piece, while "getItem" splits into "get" and "Item".
                    if (char.IsLower(c))
                    {
                        if (options.HasFlag(SplitStringByStyleOptions.OnlyLetters))
                            word += c;

                        continue;
                    }

                    // A letter that is not lowercase ends any piece that does not already end in
                    // uppercase; this produces the camelCase break.
                    if (!String.IsNullOrEmpty(word) && !char.IsUpper(word.Last()))
                    {
                        yield return word;
                        word = string.Empty;
                    }

                    if (char.IsUpper(c) && options.HasFlag(SplitStringByStyleOptions.OnlyLetters))
                        word += c;

                    continue;
                }

                // Any other character ends the piece. With OnlySpecSymbols each symbol starts its
                // own piece, so "a__b" yields "_" and "_" separately.
                if (!options.HasFlag(SplitStringByStyleOptions.OnlySpecSymbols) &&
                     options.HasFlag(SplitStringByStyleOptions.AppendIgnoredSpecSymbols))
                {
                    word += c;
                    continue;
                }

                if (!string.IsNullOrEmpty(word))
                    yield return word;

                word = string.Empty;
                if (options.HasFlag(SplitStringByStyleOptions.OnlySpecSymbols))
                    word += c;
            }
            // Flushes the last piece.
            if (!String.IsNullOrEmpty(word))
                yield return word;
        }

        /// <summary>Method find member hierarchically through yours visibility area</summary>
        public static Microsoft.CodeAnalysis.ISymbol FindVariableInCurrentViewArea(SemanticModelAdapter model, VisitInfo visitInfo, string name)
        {
            Microsoft.CodeAnalysis.ISymbol result = null;
            // Both '.' and '?' separate parts, and empty parts are removed, so "a?.b.c" becomes
            // ["a", "b", "c"].
            string[] members = name.Split(new[] { '.', '?' }, StringSplitOptions.RemoveEmptyEntries);

            if (!members.Any()) return null;

            for (int i = 0; i < members.Length; i++)
            {
                var member = members[i];

                if (i == 0)
                {
                    // The first part is matched by exact name among the symbols of the visible
                    // variables. A local or parameter wins over another kind with the same name;
                    // otherwise the first match in VisibleVariables order is used.
                    var variables = visitInfo
                                   .VisibleVariables
                                   .Select(x => model.GetSymbol(x))
                                   .Where(x => x != null && x.Name.Equals(member, StringComparison.InvariantCulture));

                    result = variables.Any() ? variables.FirstOrDefault(x =>
                                       x.IsKindEqual(Microsoft.CodeAnalysis.SymbolKind.Local,
                                                     Microsoft.CodeAnalysis.SymbolKind.Parameter)) ?? variables.First() : null;
                    if (result == null) return null;
                    continue;
                }
                // Each later part must be a public member with that name on the type that
                // GetTypeSymbol gives for the previous result; any miss returns null.
                result = result
                                    .GetTypeSymbol()
                                   .GetMembers()
                                   .Where(x => x.DeclaredAccessibility == Accessibility.Public)
                                   .FirstOrDefault(x => x.Name.Equals(member, StringComparison.InvariantCulture));
                if (result == null) return null;

            }
            // The result is the symbol of the last part, for example the property for
            // "order.Total".
            return result;
        }

        /// <summary>Get list of expression of arguments for method invocation, object creation </summary>
        public static List<ExpressionSyntax> GetArgumentExpressions(this ExpressionSyntax invocationNode, SemanticModelAdapter model, bool addCallerArgForExtensionMethods = true)
        {
            // Collects the values passed to the callee. For an assignment to a property, the only
            // value is the right-hand side.
            List<ExpressionSyntax> exprs = new List<ExpressionSyntax>();

            // add right expression for property
            if (invocationNode is AssignmentExpressionSyntax assignment && model.GetSymbol(assignment.Left) is IPropertySymbol)
            {
                exprs.Add(assignment.Right);
            }
            else
            {
                ArgumentListSyntax argList = null;
                if (invocationNode is InvocationExpressionSyntax invokeExpr)
                {
                    argList = invokeExpr.ArgumentList;
                    // For a call to an extension method written in reduced form, such as
                    // list.Take(2), the receiver is added first so the list lines up with the
                    // method's declared parameters.
                    if (invokeExpr.Expression is MemberAccessExpressionSyntax memberAccessExpr
                        && model.GetSymbol(invocationNode) is IMethodSymbol methodSymbol
                        && methodSymbol.MethodKind == MethodKind.ReducedExtension
                        && addCallerArgForExtensionMethods)
                    {
                        exprs.Add(memberAccessExpr.Expression);
                    }
                }
                else if (invocationNode is ObjectCreationExpressionSyntax objCreationExpr)
                {
                    // An object creation written without parentheses, such as new T { }, has no
                    // argument list and adds nothing.
                    argList = objCreationExpr.ArgumentList;
                }

                // Arguments are taken in written order, so named arguments keep their source
                // position. Any other node kind gives an empty list.
                var argExprs = argList?.Arguments.Select(arg => arg.Expression);
                if (argExprs != null)
                {
                    exprs.AddRange(argExprs);
                }
            }
            return exprs;
        }

        /// <summary>
        /// Returns the indices of expressions from <paramref name="argsExprsList"/> which have annotations
        /// satisfying <paramref name="argAnnotationPredicate"/></br>
        /// <paramref name="firstParamIndex"/> is a out param which contains the index of the first param argument,
        /// and also determines if method has params or not.
        /// </summary>
        public static List<int> GetAnnotatedArgsIndices(
                        this List<ExpressionSyntax> argsExprsList,
                        List<CSharpMethodArgumentAnnotation> argAnnotations,
                        Predicate<CSharpMethodArgumentAnnotation> argAnnotationPredicate,
                        out int? firstParamIndex)
        {
            firstParamIndex = null;

            var indices = new List<int>();

            // Only positions covered by both lists are checked; extra annotations beyond the
            // argument count are ignored.
            int count = Math.Min(argAnnotations.Count, argsExprsList.Count);
            for (int i = 0; i < count; i++)
            {
                if (argAnnotationPredicate(argAnnotations[i]))
                {
                    // A matching params annotation claims every remaining argument and ends the
                    // scan. Example: with four arguments and annotations [x, params], both
                    // matching, the result is [0, 1, 2, 3] with firstParamIndex 1. If the params
                    // annotation does not match, firstParamIndex stays null.
                    if (argAnnotations[i].Params)
                    {
                        indices.AddRange(Enumerable.Range(i, argsExprsList.Count - i));
                        firstParamIndex = i;
                        break;
                    }

                    indices.Add(i);
                }
            }

            return indices;
        }

        /// <summary>
        /// True when either node is of type T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool brc<T>(SyntaxNode lhs, SyntaxNode rhs) where T : SyntaxNode
        {
            return lhs is T || rhs is T;
        }

        /// <summary>
        /// True when either kind equals targetKind.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool brd(SyntaxKind lhsKind, SyntaxKind rhsKind, SyntaxKind targetKind)
        {
            return lhsKind == targetKind || rhsKind == targetKind;
        }

        /// <summary>
        /// One fixed combination of four comparison flags, built once and shared by every caller.
        /// </summary>
        private static NodesComparrisonOptions compareOptionsChangedVars =     NodesComparrisonOptions.CompareEnumsByValue 
                                                                    | NodesComparrisonOptions.IgnoreLogicalNot
                                                                    | NodesComparrisonOptions.IgnorePrefix
                                                                    | NodesComparrisonOptions.IgnorePostfix;

        private partial class UsageAnalysisWalker : CSharpSyntaxWalker
        {
            /// <summary>
            /// IsChangedValue starts false and MaybeTrue starts true before any walk.
            /// </summary>
            public bool IsChangedValue { get; private set; } = false;
            public Boolean MaybeTrue { get; private set; } = true;
            private SemanticModelAdapter Model { get; }
            private SyntaxNode FirstNode { get; }
            private SyntaxNode LastNode { get; }
            private SyntaxNode MainNode { get; }
            /// <summary>
            /// Computed once in the constructor, and true only when MainNode is an expression that
            /// passes IsMemberThisClass.
            /// </summary>
            private Boolean IsMemberThisClass { get; }
            private List<SyntaxNode> KeyNodes { get; }
            /// <summary>
            /// IsFindLastNode records that LastNode was reached; IsExit then blocks every further
            /// visit.
            /// </summary>
            public Boolean IsFindLastNode { get; private set; }
            private Boolean IsExit { get; set; } = false;
            private UsageAnalysisOptions Options { get; }

            public UsageAnalysisWalker(SemanticModelAdapter model, SyntaxNode main, SyntaxNode firstNode, SyntaxNode lastNode, List<SyntaxNode> keyNodes, UsageAnalysisOptions options)
            {
                Model = model;
                MainNode = main;
                IsMemberThisClass = (MainNode as ExpressionSyntax)?.IsMemberThisClass(Model, false) == true;
                FirstNode = firstNode;
                LastNode = lastNode;
                KeyNodes = keyNodes;
                Options = options;
                IsChangedValue = false;
            }

            public override void Visit(SyntaxNode node)
            {
                // Once LastNode has been met nothing more is visited, and FirstNode is skipped
                // together with its whole subtree.
                if (IsExit) return;
                if (FirstNode == node) return;
                // LastNode itself is normally not visited. A declarator is exempt when
                // IncludingLastLine is off, so that VisitVariableDeclarator can still inspect its
                // initializer before ending the walk.
                if (!(node is VariableDeclaratorSyntax && !AreEqualFlags(UsageAnalysisOptions.IncludingLastLine)) && CheckLastNode(node)) return;
                base.Visit(node);
            }

            /// <summary>
            /// Marks the end of the walk when node is LastNode; callers return at once when this
            /// gives true.
            /// </summary>
            Boolean CheckLastNode(SyntaxNode node)
            {
                if (LastNode == node)
                {
                    IsExit = true;
                    IsFindLastNode = true;
                    return true;
                }
                return false;
            }

            public override void VisitArgument(ArgumentSyntax node)
            {
                var type = Model.GetTypeSymbol(node.Expression);
                // An argument counts as a possible write when it is passed by ref or out, or when
                // its type is a reference type other than string. In-arguments, value types,
                // strings and unresolved types are treated as reads.
                if (node.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword) ||
                    node.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword) ||
                    (type != null && type.IsReferenceType && type.FullName() != typeof(String).FullName))
                {
                    // Checking LastNode first means an argument that is itself the end point ends
                    // the walk without being tested.
                    if (CheckLastNode(node.Expression)) return;
                    if (TestWrite(node.Expression, true)) return;
                }
                else
                {
                    if (CheckLastNode(node.Expression)) return;
                    if (TestRead(node.Expression)) return;
                }

                // Children are visited only when the write or read test did not return true.
                base.VisitArgument(node);
            }

            public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
            {
                // When the declaration is the end point and IncludingLastLine is off, only a
                // resolved initializer of non-standard type is tested as a write, and that result
                // is ignored. The walk then ends without visiting the declarator's children.
                if (!AreEqualFlags(UsageAnalysisOptions.IncludingLastLine) &&
                    LastNode == node)
                {
                    if (node.Initializer?.Value != null)
                    {
                        var typeSym = Model.GetTypeSymbol(node.Initializer.Value);
                        if (typeSym != null && !typeSym.IsStandartType())
                        {
                            TestWrite(node.Initializer.Value, false);
                        }
                    }
                    CheckLastNode(node);
                    return;
                }
                base.VisitVariableDeclarator(node);
            }

            public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
            {
                // An assignment to the end point itself ends the walk without counting as a write.
                if (LastNode == node.Left)
                {
                    IsExit = true;
                    IsFindLastNode = true;
                    return;
                }
                // Otherwise the left side is tested as a write before any children are visited.
                if (TestWrite(node.Left, false)) return;

                if (!AreEqualFlags(UsageAnalysisOptions.IncludingLastLine) &&
                    LastNode == node)
                {
                    if(Model.GetTypeSymbol(node.Right)?.IsStandartType() != true)
                    {
                        if (TestWrite(node.Right, false)) return;
                    }
                    
                }
                base.VisitAssignmentExpression(node);
            }

            public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
            {
                // Member access, element access and plain names share one handler; a true result
                // stops descent, so the inner parts are not visited on their own.
                if (VisitIdentifierNameOrMemberAccessExpression(node))
                {
                    return;
                }
                base.VisitMemberAccessExpression(node);
            }

            public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
            {
                if (VisitIdentifierNameOrMemberAccessExpression(node))
                {
                    return;
                }
                base.VisitElementAccessExpression(node);
            }

            public override void VisitIdentifierName(IdentifierNameSyntax node)
            {
                if (VisitIdentifierNameOrMemberAccessExpression(node))
                {
                    return;
                }
                base.VisitIdentifierName(node);
            }

            public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
            {
                // Only postfix operations test their operand as a write, with the same flag that
                // ref and out arguments pass; a true result skips the operand's children.
                if (node.IsPostfixOperation() && TestWrite(node.Operand, true)) return;
                base.VisitPostfixUnaryExpression(node);
            }
        }
    }
}
