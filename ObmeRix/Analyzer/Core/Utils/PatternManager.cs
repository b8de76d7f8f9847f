/*
 * Pairs two string sequences position by position into Node objects and searches those pairs for
 * naming inconsistencies. GetDuplicates turns each pair that shares a word into two one-wildcard
 * patterns and groups pairs that produce identical patterns. For each grouped pair it reports
 * other pairs with the same string on one side but a different one on the other, with a fix built
 * from those patterns. ConfusedOrders reports pairs whose sides look swapped with another pair,
 * wholly or by shared words. Both are lazy iterators that re-read the sources through Nodes
 * whenever they need the pairs, so the sequences must be re-enumerable.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public sealed class PatternManager
    {
        /// <summary>
        /// Marks the single replaced part in a pattern; GeneratePattern writes a literal '*', so
        /// the two must stay equal.
        /// </summary>
        public const char SpecificMatchCharacter = '*';
        IEnumerable<string> _first;
        IEnumerable<string> _second;
        public PatternManager(IEnumerable<string> first, IEnumerable<string> second)
        {
            _first = first;
            _second = second;
        }

        public IEnumerable<Node> Nodes
        {
            get
            {
                // Zips by position and stops at the end of the shorter sequence, so surplus items
                // never form a node; each access starts a fresh enumeration of both sources.
                var fe = _first.GetEnumerator();
                var se = _second.GetEnumerator();
                while (fe.MoveNext() && se.MoveNext())
                    yield return new Node(fe.Current, se.Current);
            }
        }


        /// <summary>
        /// Splits source with the AllSymbols option and rebuilds it with each part equal to match
        /// under comparison replaced by '*'. A pattern is returned only when exactly one part
        /// matched; zero or several matches give null. If the parts were get, User, Id and match
        /// were user, the result would be get*Id.
        /// </summary>
        public static string GeneratePattern(string source, string match, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase)
        {
            int count = 0;
            string result = string.Empty;

            foreach (var item in source.SplitStringByStyle(SyntaxNodeUtils.SplitStringByStyleOptions.AllSymbols))
            {
                if (item.Equals(match, comparison))
                {
                    count++;
                    result += '*';
                }
                else
                    result += item;
            }

            if (count != 1)
                return null;

            return result;
        }

        /// <summary>
        /// Returns the span of source covered by the wildcard, using only the lengths of the text
        /// before and after '*', not that text itself. A pattern without exactly one '*' gives
        /// null, as does a source shorter than prefix plus suffix. Pattern get*Id and source
        /// getOrderId give start 3 and length 10 - 3 - 2 = 5, so Order.
        /// </summary>
        string GetMatchFromPattern(string pattern, string source)
        {
            var splitted = pattern.Split(SpecificMatchCharacter);
            if (splitted.Length != 2)
                return null;

            int startIndex = splitted[0].Length;
            int length = source.Length - startIndex - splitted[1].Length;

            if (length < 0 || (startIndex + length) > source.Length)
                return null;

            return source.Substring(startIndex, length);
        }

        /// <summary>
        /// Substitutes match for the wildcard and returns null when pattern has no '*'. With
        /// etalon, the slice of etalon starting at the first '*' index, of length etalon.Length
        /// minus the last '*' index, sets the casing: if match has the slice's length, each
        /// character takes the case of the slice character at the same place. Pattern get* and
        /// etalon getUSER give a slice of 7 - 3 = 4 chars, USER, so match name becomes NAME and the
        /// result is getNAME.
        /// </summary>
        string ReplaceMatchInPattern(string pattern, string match, string etalon = null)
        {
            int etalonStartIndex = pattern.IndexOf(SpecificMatchCharacter);
            if (etalonStartIndex < 0)
                return null;

            var etalonCutted = etalon;

            if (etalonCutted != null)
            {
                int etalonCutCount = etalon.Length - pattern.LastIndexOf(SpecificMatchCharacter);

                // Null when the slice would not fit inside etalon.
                if (etalonCutCount < 0 || etalonStartIndex + etalonCutCount > etalon.Length)
                    return null;

                etalonCutted = etalon.Substring(etalonStartIndex, etalonCutCount);

                if (match.Length == etalonCutted.Length)
                {
                    string newMatch = string.Empty;

                    // Slice characters that are neither upper nor lower case, such as digits,
                    // leave match's character as it is.
                    for (int i = 0; i < etalonCutted.Length; i++)
                    {
                        if (char.IsUpper(etalonCutted[i]))
                            newMatch += char.ToUpper(match[i]);
                        else if (char.IsLower(etalonCutted[i]))
                            newMatch += char.ToLower(match[i]);
                        else
                            newMatch += match[i];
                    }

                    match = newMatch;
                }
            }

            // Replace swaps every '*' in pattern, not just the first.
            return pattern.Replace(SpecificMatchCharacter + string.Empty, match);
        }

        public IEnumerable<DublicatesResult> GetDuplicates(int minPatternMatchs, int minDublicates, MatchSideType matchSide)
        {
            // The count includes the node itself, so a node needs at least minDublicates - 1
            // duplicates. With 3, two are needed; with 1, every grouped node is reported even with
            // none; with 0 or less, Take gets a negative count, returns nothing, and no node is
            // reported.
            minDublicates--;
            PatternContainer patternsFront = new PatternContainer();

            // For each valid pair and each word its sides share, build one pattern per side around
            // that word and group the pair with others yielding the same two patterns; a pair can
            // join several groups.
            foreach (var n in Nodes)
            {
                if (!n.IsValid)
                    continue;

                foreach (var m in n.Matchs)
                {
                    var pattern1 = GeneratePattern(n.First, m, StringComparison.InvariantCultureIgnoreCase);
                    var pattern2 = GeneratePattern(n.Second, m, StringComparison.InvariantCultureIgnoreCase);

                    // Skipped when the word is absent from a side under the AllSymbols split or
                    // occurs there more than once.
                    if (pattern1 == null || pattern2 == null)
                        continue;

                    var ptr = patternsFront.GetPattern(pattern1, pattern2);
                    if (ptr == null)
                        patternsFront.AddPattern(pattern1, pattern2, n);
                    else
                        ptr.nodes.Add(n);
                }
            }

            // Drops groups backed by fewer than minPatternMatchs pairs, so only recurring patterns
            // lead to results.
            patternsFront.Source.RemoveAll(x => x.nodes.Count < minPatternMatchs);

            // A pair sitting in several surviving groups is checked, and possibly reported, once
            // per group.
            foreach (var p in patternsFront.Source)
            {
                var pattern1 = p.pattern1;
                var pattern2 = p.pattern2;

                foreach (var n in p.nodes)
                {
                    if (!n.IsValid)
                        continue;

                    // Duplicates of n are other valid pairs equal to n on the chosen side
                    // (case-sensitive InvariantCulture) but different on the opposite side. The
                    // query stays lazy inside the result, so each enumeration of Dublicates
                    // re-reads Nodes.
                    var dublicates = Nodes.Where((x, subIndex) =>
                    {
                        if (matchSide == MatchSideType.First)
                            return x.IsValid && x.First.Equals(n.First, StringComparison.InvariantCulture) && !x.Second.Equals(n.Second, StringComparison.InvariantCulture);
                        else
                            return x.IsValid && !x.First.Equals(n.First, StringComparison.InvariantCulture) && x.Second.Equals(n.Second, StringComparison.InvariantCulture);

                    }).Select(x =>
                    {
                        var front = matchSide == MatchSideType.First;
                        var frontPattern = front ? pattern1 : pattern2;
                        var backPattern = front ? pattern2 : pattern1;

                        var frontNodeElement = front ? n.First : n.Second;
                        var backNodeElement = front ? x.Second : x.First;

                        // Reads the wildcard part of x's opposite-side string through the
                        // opposite-side pattern and places it into the chosen-side pattern with
                        // n's casing; a result equal to n's own string is no fix. With matchSide
                        // First, pattern2 *Count and x.Second itemCount give item, and pattern1
                        // get* with n.First getUSER gives getITEM.
                        var patternMatch = GetMatchFromPattern(backPattern, backNodeElement);
                        if (patternMatch != null)
                        {
                            var fixedName = ReplaceMatchInPattern(frontPattern, patternMatch, frontNodeElement);
                            if (fixedName != null && !fixedName.Equals(frontNodeElement, StringComparison.InvariantCulture))
                                return new FixedNode(x.First, x.Second, fixedName);
                        }

                        // Pairs with no derivable fix still count as duplicates, with PossibleFix
                        // null.
                        return new FixedNode(x.First, x.Second, null);
                    });

                    DublicatesResult result = new DublicatesResult(n, dublicates);

                    // Take ends the lazy query once enough duplicates are found, so the check need
                    // not scan all of Nodes.
                    if (result.Dublicates.Take(minDublicates).Count() == minDublicates)
                        yield return result;
                }
            }
        }

        public IEnumerable<ConfusedOrdersResult> ConfusedOrders(int minPartCountForFullPatternEquals, int maxDiffPartsCount, MatchSideType matchSide)
        {
            List<string> proced = new List<string>();
            // With matchSide First the lead is Second and the checked side is First; Second swaps
            // them. proced holds leads already reported, so a pair found as confused with an
            // earlier node is not reported again as a starting point; that lookup is
            // case-sensitive, while the other comparisons here ignore case.
            var getLead = new Func<Node, string>(n => matchSide == MatchSideType.First ? n.Second : n.First);
            var getLeadParts = new Func<Node, IEnumerable<string>>(n => matchSide == MatchSideType.First ? n.SecondParts : n.FirstParts);
            var getCheck = new Func<Node, string>(n => matchSide == MatchSideType.First ? n.First : n.Second);
            var getCheckParts = new Func<Node, IEnumerable<string>>(n => matchSide == MatchSideType.First ? n.FirstParts : n.SecondParts);

            foreach (var n in Nodes)
            {
                var lead = getLead(n);
                var check = getCheck(n);

                // Pairs with a null side, an already reported lead, or the same text on both sides
                // ignoring case are not starting points.
                if (lead != null && check != null)
                    if (!proced.Any(x => x.Equals(lead, StringComparison.InvariantCulture)))
                        if (!lead.Equals(check, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Full confusion: x has n's lead as its checked string and n's checked
                            // string as its lead, as with (a, b) against (b, a).
                            var fullConfused = Nodes.Where(x => lead.Equals(getCheck(x), StringComparison.InvariantCultureIgnoreCase) &&
                                                                check.Equals(getLead(x), StringComparison.InvariantCultureIgnoreCase) &&
                                                               !lead.Equals(getLead(x), StringComparison.InvariantCultureIgnoreCase) &&
                                                               !check.Equals(getCheck(x), StringComparison.InvariantCultureIgnoreCase));
                            if (fullConfused.Any())
                            {
                                proced.Add(lead);
                                proced.AddRange(fullConfused.Select(x => getLead(x)));
                                yield return new ConfusedOrdersResult(n, fullConfused);
                            }
                            else
                            {
                                // Tried only when no full swap exists: x must share neither string
                                // with n, and each lead must share more words with the other
                                // pair's checked string than with its own.
                                var partConfused = Nodes.Where(x =>
                                {
                                    if (x.First == null || x.Second == null)
                                        return false;

                                    if (n.First.Equals(x.First, StringComparison.InvariantCultureIgnoreCase) ||
                                        n.Second.Equals(x.Second, StringComparison.InvariantCultureIgnoreCase))
                                        return false;

                                    // Base and x counts measure each pair against itself; nfirst
                                    // and xfirst measure each lead against the other pair's
                                    // checked string. With maxDiffPartsCount 2, base 0, x 1 and
                                    // crosses 2 and 2 pass: 0 < 2, 1 < 2, |1 - 0| < 2, |2 - 2| < 2
                                    // and 2 == 2.
                                    var baseFirstPartsCount = Node.GetMatchs(getLeadParts(n), getCheckParts(n)).Count();
                                    var xFirstPartsCount = Node.GetMatchs(getLeadParts(x), getCheckParts(x)).Count();
                                    var nfirst = Node.GetMatchs(getLeadParts(n), getCheckParts(x));
                                    var xfirst = Node.GetMatchs(getLeadParts(x), getCheckParts(n));
                                    var nfirstPartsCount = nfirst.Count();
                                    var xfirstPartsCount = xfirst.Count();

                                    if (baseFirstPartsCount < nfirstPartsCount && xFirstPartsCount < xfirstPartsCount &&
                                        Math.Abs(xFirstPartsCount - baseFirstPartsCount) < maxDiffPartsCount &&
                                        Math.Abs(xfirstPartsCount - nfirstPartsCount) < maxDiffPartsCount &&
                                        nfirstPartsCount == xfirstPartsCount)
                                    {
                                        var ne = nfirst.GetEnumerator();
                                        var xe = xfirst.GetEnumerator();

                                        // Walks both cross lists side by side to the first
                                        // non-empty differing words whose swap patterns can both
                                        // be built; if the patterns cannot be built it moves to
                                        // the next words, and x is rejected when a list runs out.
                                        while (ne.MoveNext() && xe.MoveNext())
                                        {
                                            if (!string.IsNullOrEmpty(ne.Current) && !string.IsNullOrEmpty(xe.Current))
                                            {
                                                if (!ne.Current.Equals(xe.Current, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    var pattern1 = GeneratePattern(getCheck(n), xe.Current, StringComparison.InvariantCultureIgnoreCase);
                                                    var pattern2 = GeneratePattern(getCheck(x), ne.Current, StringComparison.InvariantCultureIgnoreCase);

                                                    if (pattern1 != null && pattern2 != null)
                                                    {
                                                        // When every side of both pairs has fewer than
                                                        // minPartCountForFullPatternEquals words, buildable
                                                        // patterns suffice; longer names also need equal
                                                        // patterns ignoring case.
                                                        if (n.FirstParts.Count() < minPartCountForFullPatternEquals &&
                                                            n.SecondParts.Count() < minPartCountForFullPatternEquals &&
                                                            x.FirstParts.Count() < minPartCountForFullPatternEquals &&
                                                            x.SecondParts.Count() < minPartCountForFullPatternEquals)
                                                            return true;

                                                        return pattern1.Equals(pattern2, StringComparison.InvariantCultureIgnoreCase);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    return false;
                                });

                                if (partConfused.Any())
                                {
                                    // As in the full case, n's lead and the leads of all matched
                                    // pairs go into proced; Confused stays lazy and re-runs the
                                    // filter when enumerated.
                                    proced.Add(lead);
                                    proced.AddRange(partConfused.Select(x => getLead(x)));
                                    yield return new ConfusedOrdersResult(n, partConfused);
                                }
                            }
                        }
            }
        }
        #region Privates

        /// <summary>
        /// Groups keyed by a pattern pair compared case-sensitively under InvariantCulture, found
        /// by linear scan. AddPattern throws on a key pair already present, so callers look up
        /// first, as GetDuplicates does.
        /// </summary>
        private class PatternContainer
        {
            public List<Pattern> Source { get; private set; } = new List<Pattern>();

            public Pattern GetPattern(string p1, string p2) => Source.FirstOrDefault(x => x.pattern1.Equals(p1, StringComparison.InvariantCulture) && x.pattern2.Equals(p2, StringComparison.InvariantCulture));
            public void AddPattern(string p1, string p2, Node node)
            {
                if (GetPattern(p1, p2) != null)
                    throw new Exception("Pattrn keys already exist!");

                Source.Add(new Pattern(p1, p2, node));
            }
        }


        #endregion

        /// <summary>
        /// One group: the two side patterns and each pair that produced them, starting with the
        /// pair that created it.
        /// </summary>
        public class Pattern
        {
            public string pattern1;
            public string pattern2;
            public List<Node> nodes = new List<Node>();

            public Pattern(string p1, string p2, Node n)
            {
                pattern1 = p1;
                pattern2 = p2;
                nodes.Add(n);
            }
        }

        /// <summary>
        /// A duplicate pair with an optional suggested replacement; PossibleFix is null when none
        /// was derived.
        /// </summary>
        public class FixedNode : Node
        {
            public string PossibleFix { get; private set; }
            public bool HasFix => PossibleFix != null;
            public FixedNode(string first, string second, string fix) : base(first, second) => PossibleFix = fix;
            public override string ToString() => $"[{First ?? "<null>"}, {Second ?? "<null>"}, {PossibleFix ?? "<null>"}]";
        }

        public sealed class DublicatesResult
        {
            public Node Node { get; private set; }
            public IEnumerable<FixedNode> Dublicates { get; private set; }
            public DublicatesResult(Node node, IEnumerable<FixedNode> dublicates)
            {
                Node = node;
                Dublicates = dublicates;
            }

            /// <summary>
            /// Joining Dublicates enumerates, and so re-runs, the lazy duplicate query.
            /// </summary>
            public override string ToString() => $"Node: {Node.ToString() ?? "<null>"}; Dublicates: {{{(Dublicates != null ? string.Join(", ", Dublicates) : "<null>")}}};";
        }

        public sealed class ConfusedOrdersResult
        {
            public Node Node { get; private set; }
            public IEnumerable<Node> Confused { get; private set; }
            public ConfusedOrdersResult(Node node, IEnumerable<Node> confused)
            {
                Node = node;
                Confused = confused;
            }

            public override string ToString() => $"{Node} => {{{string.Join(", ", Confused.Select(x => x.ToString()))}}}";
        }

        public class Node
        {
            public string First { get; private set; }
            public string Second { get; private set; }
            /// <summary>
            /// The part lists and Matchs are recomputed on each access by splitting with the
            /// OnlyWords option.
            /// </summary>
            public IEnumerable<string> FirstParts => First.SplitStringByStyle(SyntaxNodeUtils.SplitStringByStyleOptions.OnlyWords);
            public IEnumerable<string> SecondParts => Second.SplitStringByStyle(SyntaxNodeUtils.SplitStringByStyleOptions.OnlyWords);
            /// <summary>
            /// Keeps each word of First that also occurs in Second ignoring case, in First's order;
            /// a word repeated in First appears repeatedly.
            /// </summary>
            public IEnumerable<string> Matchs => GetMatchs(FirstParts, SecondParts);

            /// <summary>
            /// GetDuplicates skips pairs failing this; ConfusedOrders tests its sides only for
            /// null.
            /// </summary>
            public bool IsValid => !string.IsNullOrWhiteSpace(First) && !string.IsNullOrWhiteSpace(Second);

            public Node(string first, string second)
            {
                First = first;
                Second = second;
            }

            public static IEnumerable<string> GetMatchs(IEnumerable<string> first, IEnumerable<string> second)
            {
                return first.Where(x => second.Any(y => x.Equals(y, StringComparison.InvariantCultureIgnoreCase)));
            }

            /// <summary>
            /// Compares both strings with ordinal ==. The casts to object compare references, so
            /// the null check does not call the overloaded == and recurse; two nulls are equal, one
            /// null is not.
            /// </summary>
            new public static bool Equals(Node n1, Node n2)
            {
                if (((object)n1) != null && ((object)n2) != null)
                    return n1.First == n2.First && n1.Second == n2.Second;

                return (((object)n1) == ((object)n2));
            }
            /// <summary>
            /// An obj that is not a Node becomes null and compares unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(this, obj as Node);
            public override string ToString() => $"[{First ?? "<null>"}, {Second ?? "<null>"}]";
            public override int GetHashCode() => base.GetHashCode();
            public static bool operator ==(Node x, Node y) => Equals(x, y);
            public static bool operator !=(Node x, Node y) => !Equals(x, y);
        }

        /// <summary>
        /// Picks the compared side: in GetDuplicates the side that must be equal, in ConfusedOrders
        /// the checked side, with the other as lead.
        /// </summary>
        public enum MatchSideType
        {
            First,
            Second
        }
    }
}
