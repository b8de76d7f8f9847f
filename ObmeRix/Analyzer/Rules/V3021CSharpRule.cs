/*
 * Reports a C# block in which two sibling if statements test conditions that make the second test
 * redundant, provided nothing between them can change what the first one tested. VisitBlock passes
 * the block to ApplyRule, which runs SameIfWalkingHelper. The helper applies DefaultSameIfCriteria
 * to the children of the block and, when that finds nothing, to the children of each nested node
 * in turn. The criteria collect the if statements among those children and let HaveSimilarIf pick
 * a pair: identical conditions, a condition whose leading || operands repeat another's, or an
 * IsNullOrWhiteSpace check followed by an IsNullOrEmpty check. The pair is then dropped if a
 * modification, synchronization, jump or volatility check on the first condition and the
 * statements between the ifs fires, and a surviving pair is reported with both if statements as
 * locations.
 */
using IdentifierNameSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.IdentifierNameSyntax;
using InvocationExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax;
using LocalDeclarationStatementSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.LocalDeclarationStatementSyntax;

namespace BelraVex.ObmeRix.Analyzer.Rules {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    using CommonTypes;

    using Core;
    using Core.Annotations;
    using Base;

    using Core.Utils;

    using LocalAssignmentExprSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.AssignmentExpressionSyntax;
    using PrefixUnaryExprSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.PrefixUnaryExpressionSyntax;
    using PostfixUnaryExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.PostfixUnaryExpressionSyntax;
    using ExpressionStatementSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionStatementSyntax;
    using MemberAccessExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax;

    /// <summary>
    /// Holds only constant metadata; each block's analysis is built fresh in ApplyRule, so one
    /// instance can visit any number of blocks.
    /// </summary>
    public sealed class V3021CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitBlockRule {
        public const string errorCode = "V3021";
        public string ErrorCode => errorCode;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public uint CWEId => 561;

        public uint Level { get; } = 1;

        public void VisitBlock (
            SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            BlockSyntax node,
            AnalysisResults results
        ) {
            // Item1 says whether a pair was found; Item2 holds the pair, whose tuples carry the
            // sibling index and the if statement.
            var responce = ApplyRule(model, node);

            if (responce.Item1) {
                // Both if statements are passed as locations, the earlier one (Primary) first.
                results.AppendError(this,
                    new [] { 
                        responce.Item2.Primary.Item2,
                        responce.Item2.Secondary.Item2
                    },
                    AnalyzerResources.V3021Message
                );
            }
        }

        /// <summary>
        /// Records which of the three matching strategies in HaveSimilarIf produced the pair;
        /// DefaultSameIfCriteria gives SpecialInvocationCondition a shorter check path and applies
        /// the constant-false test only to SameCondition.
        /// </summary>
        private enum SimilarResult {
            None,
            SameCondition,
            AbsorbingCondition,
            SpecialInvocationCondition
        }

        /// <summary>
        /// Pair of if statements, each with its index among the siblings that GetIfs scanned; every
        /// match built here puts the earlier if in Primary.
        /// </summary>
        private sealed class SimilarIf {
            internal SimilarIf(Tuple<int, IfStatementSyntax> primary, Tuple<int, IfStatementSyntax> secondary) {
                Primary = primary;
                Secondary = secondary;
            }

            /// <summary>
            /// Shared sentinel for no match, compared against by reference; its Primary and
            /// Secondary are null, so they must not be dereferenced.
            /// </summary>
            internal static SimilarIf Empty { get; } = new SimilarIf(null, null);

            internal Tuple<int, IfStatementSyntax> Primary { get; }
            internal Tuple<int, IfStatementSyntax> Secondary { get; }
        }

        /// <summary>
        /// Carries the model and starting node for one walk; SameIfResult stays null until some
        /// node's children satisfy the criteria.
        /// </summary>
        private sealed class SameIfWalkingHelper : IDisposable {
            private readonly SemanticModelAdapter _model;
            private readonly SyntaxNode _topSyntaxNode;
            /// <summary>
            /// Set by Dispose; Walk refuses to run afterwards, which is the only effect of
            /// disposing.
            /// </summary>
            private bool _isDisposed;
            internal SameIfWalkingHelper (SemanticModelAdapter model, SyntaxNode topSyntaxNode) {
                _model = model;
                _topSyntaxNode = topSyntaxNode;
            }

            /// <summary>
            /// Null when nothing matched; otherwise the latest match the walk found, always with
            /// Item1 true.
            /// </summary>
            public Tuple<bool, SimilarIf> SameIfResult { get; private set; }

            /// <summary>
            /// Decides for one sibling list whether it holds a reportable pair: HaveSimilarIf
            /// proposes a candidate, and each later check can only veto it by returning
            /// emptyResult.
            /// </summary>
            private static Func<SemanticModelAdapter, SyntaxNode[], Tuple<bool, SimilarIf>> DefaultSameIfCriteria { get; } =
                (model, sourceNodes) => {
                    var finedIfs = GetIfs(sourceNodes);

                    var emptyResult = Tuple.Create(false, SimilarIf.Empty);

                    // Fewer than two if statements cannot form a pair, so HaveSimilarIf is not
                    // run.
                    if (finedIfs.Length < 2) {
                        return emptyResult;
                    }

                    var result = HaveSimilarIf(model, out var similarResult, finedIfs);
                    int firstExpr;
                    int secondExpr;

                    ExpressionSyntax ifExpr;
                    // The IsNullOrWhiteSpace/IsNullOrEmpty pair skips the reachability,
                    // invocation, lock and synchronization filters and is only checked for
                    // modification.
                    if (similarResult == SimilarResult.SpecialInvocationCondition) {
                        firstExpr = result.Primary.Item1;
                        secondExpr = result.Secondary.Item1;

                        // Keeps the length passed to GetRangeSegment from going negative.
                        if (secondExpr < firstExpr)
                            return emptyResult;

                        // This range starts at the primary if itself. For indices 2 and 5 it
                        // covers siblings 2, 3 and 4, so assignments inside the first if's body
                        // also count as modifications.
                        var range = GetRangeSegment(sourceNodes, firstExpr, secondExpr - firstExpr);

                        ifExpr = result.Primary.Item2.Condition;
                        if (IsModifiedConditionVariable(model, ifExpr, range)) {
                            return emptyResult;
                        }

                        return Tuple.Create(true, result);
                    }

                    // An empty result short-circuits before its Primary is read. Identical
                    // conditions that are the constant false are not reported, and neither is a
                    // pair whose first if body can still fall through (see
                    // IsReachableControlFlow).
                    if (
                        result == SimilarIf.Empty ||
                        (similarResult == SimilarResult.SameCondition && IsAlwaysFalseConditionValue(result, model)) ||
                        !IsReachableControlFlow(result, model) 
                    ) {
                        return emptyResult;
                    }

                    // Here the range excludes the primary if. For indices 2 and 5 it is siblings 3
                    // and 4; for adjacent ifs at 2 and 3 it is empty.
                    firstExpr = result.Primary.Item1 + 1;
                    secondExpr = result.Secondary.Item1;

                    if (secondExpr < firstExpr)
                        return emptyResult;

                    ifExpr = result.Primary.Item2.Condition;

                    // Precedence groups this as (invocation condition AND (name contains an
                    // excluded word OR IsImmutableStateMethod returns false)) OR the condition
                    // reads a volatile field. A condition like !list.Any() is unwrapped by
                    // IsInvocationCondition before the name check.
                    if (
                        IsInvocationCondition(ifExpr, out var invokeExpr) &&
                        (InLegacyList(ExcludedInvocations, invokeExpr, model) ||
                        model.IsImmutableStateMethod(invokeExpr) == false) ||
                        HasVolatileParticipant(ifExpr, model)
                    ) {
                        return emptyResult;
                    }

                    var ifRange = GetRangeSegment(sourceNodes, firstExpr, secondExpr - firstExpr);

                    // A lock statement directly among the in-between siblings makes the outer test
                    // fail, so the pair is dropped even when nothing looks modified.
                    bool hasLock = ifRange.OfType<LockStatementSyntax>().Any();
                    // Proceeds when nothing lies between the ifs, or when there is no lock and
                    // IsConditionSymbolsModificated finds no write to any member of the condition.
                    if (ifRange.Count <= 0 || (!hasLock && !IsConditionSymbolsModificated(ifRange, model, ifExpr, EqualityComparer<ISymbol>.Default))) {
                        // Each nested test vetoes the pair on a different way the condition could
                        // change between the ifs: synchronization-like calls, condition parts used
                        // inside a call, calls in the condition that may yield a new value, jumps,
                        // and direct assignments or unary operations.
                        if (!FoundSyncLikeMethodNames(ifRange, model)) {
                            if (!IsPropertyPassToMethod (model, ifExpr, ifRange)
                                && !IsTerminalSymbolPassToMethod (model, ifExpr, ifRange)
                            ) {
                                if (!IsAnyRetNewValMethods(model, ifExpr)) {
                                    if (HaveJumpControlFlowStatements(ifRange)) {
                                        return emptyResult;
                                    }
                                    if (IsModifiedConditionVariable(model, ifExpr, ifRange)) {
                                        return emptyResult;
                                    }

                                    return Tuple.Create(true, result);
                                }
                            }
                        }
                    }

                    return emptyResult;
                };

            /// <summary>
            /// Lower-case fragments matched as substrings of the lower-cased invoked method name,
            /// so Read, ReadLine and TryRead all match.
            /// </summary>
            private static readonly string[] ExcludedInvocations = {
                "read"
            };

            /// <summary>
            /// Only marks the helper as used; Walk checks the flag.
            /// </summary>
            public void Dispose () {
                _isDisposed = true;
            }

            /// <summary>
            /// Resolves the invocation's symbol and lower-cases its name; a null symbol never
            /// matches.
            /// </summary>
            private static bool InLegacyList(string[] excludedInvocations, SyntaxNode invokeExpr,
                SemanticModelAdapter model) {
                var symbol = model.GetSymbol(invokeExpr);
                if (symbol != null) {
                    string invokeName = symbol.Name.ToLower();
                    return 0 <= Array.FindIndex(excludedInvocations, legacyName => invokeName.Contains(legacyName));
                }

                return false;
            }

            /// <summary>
            /// The constant is recognized through its text: bool.TryParse accepts the "False" that
            /// a false constant prints, while a non-bool constant fails to parse and counts as not
            /// false.
            /// </summary>
            private static bool IsAlwaysFalseConditionValue(SimilarIf sameIf, SemanticModelAdapter model) {
                var conditonExpr = sameIf.Primary.Item2.Condition;

                var constValue = model.GetConstantValue(conditonExpr);
                return constValue.HasValue && constValue.Value != null && bool.TryParse(constValue.Value.ToString(), out var constBoolValue) && !constBoolValue;
            }

            /// <summary>
            /// A null criteria falls back to DefaultSameIfCriteria; the result is read afterwards
            /// from SameIfResult.
            /// </summary>
            internal void Walk(Func<SemanticModelAdapter, SyntaxNode[], Tuple<bool, SimilarIf>> sameIfCriteria = null) {
                if (_isDisposed) {
                    throw new ObjectDisposedException("SameIfWalkingHelper");
                }

                if (sameIfCriteria == null) {
                    sameIfCriteria = DefaultSameIfCriteria;
                }

                InternalWalk(_model, _topSyntaxNode, sameIfCriteria);
            }

            /// <summary>
            /// Tests a node's children as one sibling list and recurses into each child only when
            /// that list does not match, so a matching list hides matches nested inside it.
            /// Recursion covers every node kind, expressions included. Siblings are still visited
            /// after a match deeper down, so a later match replaces an earlier one in SameIfResult.
            /// </summary>
            private void InternalWalk(SemanticModelAdapter model, SyntaxNode blockSyntaxNode,
                Func<SemanticModelAdapter, SyntaxNode[], Tuple<bool, SimilarIf>> sameIfCriteria) {
                var declarationNodes = blockSyntaxNode.ChildNodes().ToArray();

                var result = sameIfCriteria(model, declarationNodes);
                if (result.Item1)
                {
                    SameIfResult = result;
                    return;
                }

                foreach (var node in declarationNodes) {
                    InternalWalk(model, node, sameIfCriteria);
                }
            }
        }

        /// <summary>
        /// Returns (false, SimilarIf.Empty) instead of null when nothing is found, so VisitBlock
        /// can read Item1 directly.
        /// </summary>
        private static Tuple<bool, SimilarIf> ApplyRule ( SemanticModelAdapter model, SyntaxNode block ) {
            // Only a null block reaches this branch.
            if ( block?.DescendantNodes() == null ) {
                return Tuple.Create( false, SimilarIf.Empty );
            }
            Tuple<bool, SimilarIf> result;
            using (var sameIfHelper = new SameIfWalkingHelper(model, block)) {
                sameIfHelper.Walk ();
                result = sameIfHelper.SameIfResult;
            }

            if (result == null || !result.Item1)
            {
                return Tuple.Create(false, SimilarIf.Empty);
            }
            return result;
        }

        /// <summary>
        /// Returns true when a statement between the ifs calls, through member access, a method
        /// whose lower-cased name starts with a listed prefix, e.g. Monitor.Enter, handle.WaitOne
        /// or Environment.FailFast. Only expression statements directly in the range are searched,
        /// plus those directly inside the block of a try statement in the range; statements inside
        /// an if, a catch or a finally are not.
        /// </summary>
        private static bool FoundSyncLikeMethodNames (IEnumerable<SyntaxNode> ifRange, SemanticModelAdapter model) {
            if (ifRange == null) {
                return false;
            }
            var nodeRange = ifRange as SyntaxNode[] ?? ifRange.ToArray ();

            IEnumerable<SyntaxNode> flatNodes =
                nodeRange.OfType<ExpressionStatementSyntax>()
                //used when program in 'try' block
                .Concat(nodeRange.OfType<TryStatementSyntax>().SelectMany(syntax => syntax.ChildNodes()).OfType<BlockSyntax>().SelectMany(syntax => syntax.ChildNodes()).OfType<ExpressionStatementSyntax>())
                .SelectMany(expressionStatementSyntax => expressionStatementSyntax.DescendantNodes())
                .OfType<MemberAccessExpressionSyntax>()
                .SelectMany(memberAccessExpressionSyntax => memberAccessExpressionSyntax.ChildNodes());

            // Only identifiers that are direct children of a member access are resolved, i.e. the
            // name and a simple receiver, so an unqualified Enter() call is not seen.
            return flatNodes
                .OfType<IdentifierNameSyntax>()
                .Select(model.GetSymbol)
                .Where(symbol => symbol?.Kind == SymbolKind.Method)
                .Select(symbol => symbol.Name.ToLower())
                .Any(methodName => SpecialFlowControlMethodNames.Any(methodName.StartsWith));
        }

        /// <summary>
        /// Matched as prefixes, so "wait" also covers WaitOne and "enter" covers EnterWriteLock.
        /// </summary>
        private static readonly string[] SpecialFlowControlMethodNames =
            { "enter", "tryenter", "wait", "abort", "exit", "failfast" };

        /// <summary>
        /// True when either a plain identifier or a member access from the condition is written in
        /// the range.
        /// </summary>
        private static bool IsModifiedConditionVariable(
            SemanticModelAdapter model, SyntaxNode condition,
            IEnumerable<SyntaxNode> nodeRange) {
            return IsTerminalSymbolModified(model, condition, nodeRange)
                || IsPropertyModificationFound(model, condition, nodeRange);
        }

        /// <summary>
        /// Compares resolved symbols, so a local and a field with the same name are told apart. A
        /// write is an assignment, compound ones such as += included, whose target is a bare
        /// identifier, or an identifier operand of a unary expression accepted by IsPrefixOperation
        /// or IsPostfixOperation. For condition count &gt; 0, a count = 0; in the range gives true.
        /// </summary>
        private static bool IsTerminalSymbolModified(
            SemanticModelAdapter model,
            SyntaxNode condition,
            IEnumerable<SyntaxNode> nodeRange) {
            var symbolComparer = EqualityComparer<ISymbol>.Default;
            var conditionSymbols = new HashSet<ISymbol>(
                condition.DescendantNodes().OfType<IdentifierNameSyntax>().Select(model.GetSymbol),
                symbolComparer);
            var descendantNodes = nodeRange.SelectMany(node => node.DescendantNodes()).ToArray();
            var internalModificationSymbols = new HashSet<ISymbol>(
                descendantNodes.OfType<LocalAssignmentExprSyntax>()
                .Select(syntax => syntax.Left).OfType<IdentifierNameSyntax>()
                .Select(model.GetSymbol)
                .Concat(
                    descendantNodes.OfType<PrefixUnaryExprSyntax>().Where(prefix => prefix.IsPrefixOperation())
                    .Select(prefix => prefix.Operand).OfType<IdentifierNameSyntax>().Select(model.GetSymbol)
                ).Concat(
                    descendantNodes.OfType<PostfixUnaryExpressionSyntax>().Where(postfix => postfix.IsPostfixOperation())
                    .Select(postfix => postfix.Operand).OfType<IdentifierNameSyntax>().Select(model.GetSymbol)
                )
                , symbolComparer);

            // A call in the range to a method annotated with IsExternalModification counts as a
            // modification, whichever symbols the condition uses.
            if (descendantNodes.OfType<InvocationExpressionSyntax>().Any(invExpr =>
                        model.CheckMethodAnnotation(invExpr, annotation => annotation.IsExternalModification)
                    )) {
                return true;
            }

            var isModificationFound = false;
            foreach (var symbol in conditionSymbols) {
                isModificationFound = internalModificationSymbols.Contains(symbol);
                if (isModificationFound) break;
            }

            return isModificationFound;
        }

        /// <summary>
        /// Treats expressions as equal when SyntaxNodeUtils.CompareExpressions accepts them under
        /// CompareByValueAlways. The hash comes from the source text, so HashSet lookups reach
        /// Equals only among expressions whose text gives the same hash code.
        /// </summary>
        private sealed class ExpressionEqualityComparerImpl : IEqualityComparer<ExpressionSyntax> {
            private readonly SemanticModelAdapter _model;
            public ExpressionEqualityComparerImpl ( SemanticModelAdapter model ) {
                _model = model;
            }
            public bool Equals ( ExpressionSyntax expr1, ExpressionSyntax expr2 ) {
                return SyntaxNodeUtils.CompareExpressions ( _model, expr1, expr2, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways );
            }
            public Int32 GetHashCode ( ExpressionSyntax exprObj ) {
                return exprObj.ToString().GetHashCode();
            }
        }
        
        /// <summary>
        /// Works on member accesses such as obj.Count. It first treats the condition as changed,
        /// without looking at the range, when any of its member accesses resolves to a property
        /// that TypeUtils.IsTrivialProperty does not call trivial.
        /// </summary>
        private static bool IsPropertyModificationFound(
            SemanticModelAdapter model,
            SyntaxNode condition,
            IEnumerable<SyntaxNode> nodeRange
            ) {
            var nodesComparer = new ExpressionEqualityComparerImpl(model);
            var conditionSymbols = new HashSet<MemberAccessExpressionSyntax>(
                condition.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>(), nodesComparer);
            if ( conditionSymbols.Any ( p => {
                IPropertySymbol propertySymbol;
                if ( model.TryGetSymbol ( p, out propertySymbol ) ) {
                    var isTrivialProperty = TypeUtils.IsTrivialProperty ( model, propertySymbol, false );
                    return isTrivialProperty == false;
                }
                return false;
            } ) ) {
                return true;
            }
            // Then collects member-access targets of assignments and of accepted unary operations
            // in the range; for condition obj.Count > 0, a statement obj.Count = 0; gives true.
            var descendantNodes = nodeRange.SelectMany(node => node.DescendantNodes()).ToArray();
            var internalModificationSymbols = new HashSet<ExpressionSyntax>(
                descendantNodes.OfType<LocalAssignmentExprSyntax>()
                .Select(syntax => syntax.Left).OfType<MemberAccessExpressionSyntax>()
                .Concat(
                    descendantNodes.OfType<PrefixUnaryExprSyntax>().Where(prefix => prefix.IsPrefixOperation())
                    .Select(prefix => prefix.Operand).OfType<MemberAccessExpressionSyntax>()
                ).Concat(
                    descendantNodes.OfType<PostfixUnaryExpressionSyntax>().Where(postfix => postfix.IsPostfixOperation())
                    .Select(postfix => postfix.Operand).OfType<MemberAccessExpressionSyntax>()
                ), nodesComparer
            );

            var isModificationFound = false;
            foreach (var symbol in conditionSymbols) {
                isModificationFound = internalModificationSymbols.Contains(symbol);
                if ( isModificationFound ) break;
            }
            return isModificationFound;
        }

        /// <summary>
        /// A null answer from IsReturnsNewValueMethod counts like true, so a call the utility
        /// cannot classify makes the pair unreportable.
        /// </summary>
        private static bool IsAnyRetNewValMethods ( SemanticModelAdapter model, SyntaxNode condition ) {
            return condition.DescendantNodesAndSelf ()
                .OfType<InvocationExpressionSyntax> ()
                .Any ( ie => {
                    bool? isRet = SyntaxNodeUtils.IsReturnsNewValueMethod ( model, ie );
                    return (isRet != false);
                } );
        }

        /// <summary>
        /// Looks only at expression statements directly in the range, and at member accesses
        /// anywhere inside their invocations, the callee included. For condition a.B &gt; 0, both
        /// Use(a.B); and a.B.Clear(); give true. Condition members come from DescendantNodes, which
        /// excludes the condition node itself.
        /// </summary>
        private static bool IsPropertyPassToMethod (
            SemanticModelAdapter model,
            SyntaxNode condition,
            IEnumerable<SyntaxNode> nodeRange ) {
            var nodesComparer = new ExpressionEqualityComparerImpl ( model );
            var conditionsMemberSymbols = new HashSet<ExpressionSyntax> (
                condition.DescendantNodes ().OfType<MemberAccessExpressionSyntax> (),
                nodesComparer );

            var invokeArgMemberSymbols = new HashSet<ExpressionSyntax> (
                nodeRange
                    .OfType<ExpressionStatementSyntax> ()
                    .SelectMany ( syntax => syntax.DescendantNodes () )
                    .OfType<InvocationExpressionSyntax> ()
                    .SelectMany ( syntax => syntax.DescendantNodesAndSelf () )
                    .OfType<MemberAccessExpressionSyntax> (),
                nodesComparer );

            bool symbolsIntersect = false;
            foreach (var condMemberName in conditionsMemberSymbols) {
                symbolsIntersect = invokeArgMemberSymbols.Contains(condMemberName);
                if (symbolsIntersect) {
                    break;
                }
            }
            return symbolsIntersect;
        }
        /// <summary>
        /// Same scan with resolved identifier symbols: for condition x &gt; 0 the statement
        /// Reset(x); gives true, and so does x.Clear(); because the receiver identifier sits inside
        /// the invocation.
        /// </summary>
        private static bool IsTerminalSymbolPassToMethod (
            SemanticModelAdapter model,
            SyntaxNode condition,
            IEnumerable<SyntaxNode> nodeRange
            ) {
            var symbolComparer = EqualityComparer<ISymbol>.Default;
            var conditionSymbols = new HashSet<ISymbol>(
                condition.DescendantNodes ().OfType<IdentifierNameSyntax> ().Select ( model.GetSymbol ),
                symbolComparer );
            var invokeArgSymbols = new HashSet<ISymbol>(
                nodeRange
                    .OfType<ExpressionStatementSyntax> ()
                    .SelectMany ( syntax => syntax.DescendantNodes () )
                    .OfType<InvocationExpressionSyntax> ()
                    .SelectMany ( syntax => syntax.DescendantNodesAndSelf () )
                    .OfType<IdentifierNameSyntax> ().Select ( model.GetSymbol ),
                symbolComparer );

            var symbolsIntersect = false;
            foreach ( var sym in conditionSymbols ) {
                symbolsIntersect = invokeArgSymbols.Contains ( sym );
                if ( symbolsIntersect ) {
                    break;
                }
            }
            return symbolsIntersect;
        }

        /// <summary>
        /// Wraps the array without copying. The third argument is a count, not an end index, and
        /// may be zero, which gives an empty list. Callers pass indices from the same array with
        /// the second at or after the first, so first plus count stays within its length.
        /// </summary>
        private static IList<SyntaxNode> GetRangeSegment ( SyntaxNode[] syntaxNodes, int first, int offset ) {
            IList<SyntaxNode> newRange = new ArraySegment<SyntaxNode>(syntaxNodes, first, offset);
            return newRange;
        }

        /// <summary>
        /// Returns false when the end point of the first if's body is reachable, and otherwise true
        /// only when every exit point is a return statement. For a body { return; } the end is
        /// unreachable and its one exit is a return, so the pair stays; for { break; } the exit is
        /// not a return, so the pair is dropped. A null analysis lets the pair through.
        /// </summary>
        private static bool IsReachableControlFlow ( SimilarIf similarIf, SemanticModelAdapter model ) {
            StatementSyntax curStamentSyn = similarIf.Primary.Item2.Statement;
            var controlFlowAnalysis = model.AnalyzeControlFlow(curStamentSyn);
            if (controlFlowAnalysis == null) {
                return true;
            }
            if (controlFlowAnalysis.EndPointIsReachable) {
                return false;
            }

            return (controlFlowAnalysis.ExitPoints.Length == controlFlowAnalysis.ReturnStatements.Length);
        }

        /// <summary>
        /// Checks only the siblings themselves and, for await, their direct children (as in the
        /// statement await task;), not statements nested inside blocks. Any goto, break, continue,
        /// throw, return, switch or other listed kind vetoes the pair; an empty range returns
        /// false.
        /// </summary>
        private static bool HaveJumpControlFlowStatements ( IEnumerable<SyntaxNode> rangeSiblingNodes ) {
            var nodeRange = rangeSiblingNodes as SyntaxNode[] ?? rangeSiblingNodes.ToArray ();
            if ( nodeRange.Length == 0 ) {
                return false;
            }
            if ( nodeRange.OfType<GotoStatementSyntax>().Any() || nodeRange.OfType<BreakStatementSyntax>().Any()
                || nodeRange.OfType<ContinueStatementSyntax>().Any()
                || nodeRange.SelectMany(node => node.ChildNodes()).OfType<AwaitExpressionSyntax>().Any()
                || nodeRange.OfType<DefaultExpressionSyntax>().Any() || nodeRange.OfType<ThrowStatementSyntax>().Any()
                || nodeRange.OfType<CaseSwitchLabelSyntax>().Any() || nodeRange.OfType<SwitchStatementSyntax>().Any() ) {
                return true;
            }

            return nodeRange.OfType<ReturnStatementSyntax>().Any();
        }

        /// <summary>
        /// Returns the first pair in index order whose conditions satisfy the predicate. The
        /// earlier if is fixed and each later one is tried before moving on, so with ifs A, B and C
        /// where only B and C match, the result is (B, C). Fewer than two ifs, or any if without a
        /// condition, gives Empty.
        /// </summary>
        private static SimilarIf FindSameIf(
            SemanticModelAdapter model,
            Func<SemanticModelAdapter, ExpressionSyntax, ExpressionSyntax, bool> compareExprPredicate,
            params Tuple<int, IfStatementSyntax>[] indexIfTuples) {
            if (indexIfTuples == null || indexIfTuples.Length <= 1 || indexIfTuples.Any(ifTuple => ifTuple.Item2?.Condition == null))
            {
                return SimilarIf.Empty;
            }

            // With exactly two ifs only that one pair exists; the loop below would give the same
            // answer.
            if (indexIfTuples.Length == 2)
            {
                var primaryIf = indexIfTuples[0].Item2;
                var secondaryIf = indexIfTuples[1].Item2;
                if (!compareExprPredicate(model, primaryIf.Condition, secondaryIf.Condition))
                {
                    return SimilarIf.Empty;
                }
                return new SimilarIf(indexIfTuples[0], indexIfTuples[1]);
            }

            for (int indexFirstIf = 0; indexFirstIf < indexIfTuples.Length - 1; indexFirstIf++) {
                for (int indexSecondIf = indexFirstIf + 1; indexSecondIf < indexIfTuples.Length; indexSecondIf++) {
                    var secondaryIf = indexIfTuples[indexSecondIf].Item2;
                    if (compareExprPredicate(model, indexIfTuples[indexFirstIf].Item2.Condition, secondaryIf.Condition)) {
                        return new SimilarIf(indexIfTuples[indexFirstIf], indexIfTuples[indexSecondIf]);
                    }
                }
            }
            return SimilarIf.Empty;
        }

        /// <summary>
        /// Finds an earlier if whose condition, split at ||, begins with all operands of a later
        /// if's condition and has more of them. For if (a || b || c) followed by if (a || b), the
        /// first has 3 operands and 2 tokens and the second has 2 and 1. a and b compare equal by
        /// position, so (0, 1) is returned with hasTrapped true. The reverse order is not matched,
        /// because the earlier if must be the longer one. Returns (-1, -1) when nothing matches.
        /// </summary>
        private static Tuple<int, int> FindSimilarIf(
            SemanticModelAdapter model, out bool hasTrapped, params Tuple<int, IfStatementSyntax>[] ifNodes) {
            var ifInfos = new ConditionEntity[ifNodes.Length];

            for (int index = 0; index < ifNodes.Length; index++) {
                ifInfos[index] = new ConditionEntity(ifNodes[index].Item2.Condition);
            }


            var primaryIndex = -1;
            var secondaryIndex = -1;
            var captured = false;
            for (int curInd = 0; curInd < ifInfos.Length - 1 && !captured; curInd++) {
                var curCondEntity = ifInfos[curInd];
                var curConditionElements = curCondEntity.ConditionElements;
                var curLogicalTokens = curCondEntity.LogicalTokens;
                for (int subInd = curInd + 1; subInd < ifInfos.Length; subInd++) {
                    var subCondEntity = ifInfos[subInd];
                    var subConditionElements = subCondEntity.ConditionElements;
                    var subLogicalTokens = subCondEntity.LogicalTokens;

                    // The earlier condition needs strictly more || tokens than the later one.
                    if ( curLogicalTokens.Length <= subLogicalTokens.Length ) {
                        continue;
                    }

                    bool insideReady = true;
                    //one if contains all logical operation with others if
                    for (int tokenIndex = 0; tokenIndex < subLogicalTokens.Length; tokenIndex++) {
                        var curLogicalToken = curLogicalTokens[tokenIndex];
                        var subLogicalToken = subLogicalTokens[tokenIndex];
                        if (curLogicalToken.Kind() != subLogicalToken.Kind()) {
                            insideReady = false;
                            break;
                        }
                    }

                    // It also needs strictly more operands.
                    if (!insideReady || curConditionElements.Length <= subConditionElements.Length) {
                        continue;
                    }

                    var trapedReady = true;

                    // Operands are compared by position with CompareByValueAlways; an operand that
                    // is not an expression stops the match.
                    for ( int elemIndex = 0; elemIndex < subConditionElements.Length; elemIndex++ ) {
                        var curCondElem = curConditionElements[elemIndex] as ExpressionSyntax;
                        var subCondElem = subConditionElements[elemIndex] as ExpressionSyntax;
                        if ( curCondElem == null || subCondElem == null ) {
                            trapedReady = false;
                            break;
                        }
                        if ( SyntaxNodeUtils.CompareExpressions ( model, curCondElem, subCondElem, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways ) == false ) {
                            trapedReady = false;
                            break;
                        }
                    }
                    if (trapedReady) {
                        primaryIndex = curInd;
                        secondaryIndex = subInd;

                        // captured also ends the outer loop, so the first pair in index order
                        // wins.
                        captured = true;
                        break;
                    }
                }
            }

            hasTrapped = captured;
            return Tuple.Create(primaryIndex, secondaryIndex);
        }

        /// <summary>
        /// Splits a condition at its || operators into operands (ConditionElements) and collects
        /// every || token it contains, including those nested inside parentheses (LogicalTokens).
        /// For (a || b) || c this gives two operands, the parenthesized (a || b) and c, but two
        /// tokens.
        /// </summary>
        private sealed class ConditionEntity {
            public ConditionEntity (SyntaxNode condition) {
                // The pre-order walk descends only into || nodes and then drops them, so operands
                // keep source order: a || b || c parses as (a || b) || c and yields a, b, c.
                ConditionElements =
                    condition.DescendantNodesAndSelf(node => StopNodeFunction(node), false).Where(node => !StopNodeFunction(node))
                    .ToArray();

                LogicalTokens =
                    condition.DescendantTokens().Where(token => StopTokenFunction(token))
                    .ToArray();
            }

            private static readonly Func<SyntaxNode, bool> StopNodeFunction = node => node.IsKind(SyntaxKind.LogicalOrExpression);

            private static readonly Func<SyntaxToken, bool> StopTokenFunction =
                token => token.IsKind(SyntaxKind.BarBarToken);

            public SyntaxNode[] ConditionElements { get; }
            public SyntaxToken[] LogicalTokens { get; }
        }

        /// <summary>
        /// Finds the first if whose whole condition is a call X.IsNullOrWhiteSpace(...), then the
        /// first later if whose condition is a call X.IsNullOrEmpty(...). It captures them when the
        /// identifier texts in both conditions, minus the method names, form equal sets.
        /// string.IsNullOrWhiteSpace(name) followed by string.IsNullOrEmpty(name) gives {name}
        /// twice and is captured; a negated call such as !string.IsNullOrEmpty(name) is not an
        /// invocation and is not looked at.
        /// </summary>
        private static Tuple<int, int> FindSpecialCase (out bool captured, params Tuple<int, IfStatementSyntax>[] ifNodes) {
            int primaryInd = -1;
            int secondaryInd = -1;

            for (int index = 0; index < ifNodes.Length; index++) {
                var member = (ifNodes[index].Item2.Condition as InvocationExpressionSyntax)
                    ?.Expression as MemberAccessExpressionSyntax;
                if (string.Equals(member?.Name?.Identifier.ValueText, "IsNullOrWhiteSpace"))
                {
                    primaryInd = index;
                    break;
                }
            }

            // A match at the last position leaves no later if to pair with.
            if (primaryInd != -1 && primaryInd < ifNodes.Length - 1) {
                for (int index = primaryInd + 1; index < ifNodes.Length; index++) {
                    var member = (ifNodes[index].Item2.Condition as InvocationExpressionSyntax)
                        ?.Expression as MemberAccessExpressionSyntax;
                    if (string.Equals(member?.Name?.Identifier.ValueText, "IsNullOrEmpty"))
                    {
                        secondaryInd = index;
                        break;
                    }
                }

                captured = secondaryInd != -1;
                if (captured) {
                    var primary = ifNodes[primaryInd];
                    var secondary = ifNodes[secondaryInd];
                    var primarySymbols = new HashSet<String>(
                        primary.Item2.Condition.DescendantNodes().OfType<IdentifierNameSyntax>()
                            .Select(syntax => syntax.Identifier.ToString())
                            .Where(identName => identName != "IsNullOrWhiteSpace"),
                        EqualityComparer<string>.Default
                    );
                    var secondarySymbols = new HashSet<String>(
                        secondary.Item2.Condition.DescendantNodes().OfType<IdentifierNameSyntax>()
                            .Select(syntax => syntax.Identifier.ToString())
                            .Where(identName => identName != "IsNullOrEmpty"),
                           EqualityComparer<string>.Default);

                    // Compared by identifier text, not by symbol.
                    captured = primarySymbols.SetEquals(secondarySymbols);
                }
                return Tuple.Create(primaryInd, secondaryInd);
            }

            captured = false;
            return Tuple.Create(primaryInd, secondaryInd);
        }

        /// <summary>
        /// Keeps each if's index among all siblings, not among the ifs, so the indices work
        /// directly with GetRangeSegment on the same array. For [declaration, if, call, if] it
        /// returns (1, if) and (3, if).
        /// </summary>
        private static Tuple<int, IfStatementSyntax>[] GetIfs (IEnumerable<SyntaxNode> sourceNodes) {
            return sourceNodes
                .Select((nodeValue, nodeIndex) => Tuple.Create(nodeIndex, nodeValue))
                .Select(nodeTuple => new { nodeTuple, ifStatementSyntax = nodeTuple.Item2 as IfStatementSyntax })
                .Where(item => item.ifStatementSyntax != null)
                .Select(item => Tuple.Create(item.nodeTuple.Item1, item.ifStatementSyntax))
                .ToArray();
        }

        /// <summary>
        /// Tries three strategies in order and returns the first hit: identical conditions under a
        /// broad set of by-value comparison options, then the || operand prefix of FindSimilarIf,
        /// then the IsNullOrWhiteSpace/IsNullOrEmpty pair. similarResult names the strategy that
        /// matched; otherwise it is None and Empty is returned.
        /// </summary>
        private static SimilarIf HaveSimilarIf (
            SemanticModelAdapter model, out SimilarResult similarResult, params Tuple<int, IfStatementSyntax>[] ifNodes) {
            var sameIf = FindSameIf(model,
                (modelAdapter, firstExpr, secondExpr) => SyntaxNodeUtils.CompareExpressions(modelAdapter, firstExpr, secondExpr,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue
                    | SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue
                    | SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue
                    | SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue
                    | SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest
                    | SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile),
                ifNodes);
            if (sameIf != SimilarIf.Empty) {
                similarResult = SimilarResult.SameCondition;
                return sameIf;
            }

            var absorbingIndexes = FindSimilarIf(model, out var hasTrapped, ifNodes);
            if (hasTrapped) {
                similarResult = SimilarResult.AbsorbingCondition;
                return new SimilarIf(ifNodes[absorbingIndexes.Item1], ifNodes[absorbingIndexes.Item2]);
            }

            var specialIndexes = FindSpecialCase(out var captured, ifNodes);
            similarResult = captured ? SimilarResult.SpecialInvocationCondition : SimilarResult.None;
            if (!captured) {
                return SimilarIf.Empty;
            }
            return new SimilarIf(ifNodes[specialIndexes.Item1], ifNodes[specialIndexes.Item2]);
        }

        /// <summary>
        /// Accepts a condition that is an invocation, or a logical not whose operand is an
        /// invocation after SkipParenthesize. Both Check() and !Check() yield the call; other
        /// shapes, such as a || b or x.Prop, return false with a null invokeExpr.
        /// </summary>
        private static bool IsInvocationCondition (ExpressionSyntax anExpression, out InvocationExpressionSyntax invokeExpr) {
            InvocationExpressionSyntax internalExpr = anExpression as InvocationExpressionSyntax;
            if ( internalExpr != null ) {
                invokeExpr = internalExpr;
                return true;
            }

            var prefixUnaryExpr = anExpression as PrefixUnaryExprSyntax;
            if ( prefixUnaryExpr?.Kind () != SyntaxKind.LogicalNotExpression) {
                invokeExpr = null;
                return false;
            }
            // A prefix unary node's only child node is its operand, because the ! is a token, so
            // this list has one entry.
            var expList = prefixUnaryExpr
                .ChildNodes ()
                .Select ( node => node.SkipParenthesize () )
                .ToArray ();
            if ( expList.Length == 1 ) {
                var unaryExpr = expList [ 0 ] as InvocationExpressionSyntax;
                if ( unaryExpr != null ) {
                    invokeExpr = unaryExpr;
                    return true;
                }
                invokeExpr = null;
                return false;
            }
            invokeExpr = null;
            return false;
        }
        /// <summary>
        /// Resolves every descendant node of the condition and returns true if any resolves to a
        /// volatile field; the non-special path in DefaultSameIfCriteria drops such pairs.
        /// </summary>
        private static bool HasVolatileParticipant ( SyntaxNode anExpression, SemanticModelAdapter model ) {
            IEnumerable<ISymbol> modelanExpression =
                anExpression.DescendantNodes ().ToArray ().Select ( model.GetSymbol );

            var fieldSymbols = modelanExpression.OfType<IFieldSymbol> ();
            return fieldSymbols.Any ( fieldSymbol => fieldSymbol.IsVolatile );
        }
        /// <summary>
        /// Gets the condition's member nodes from SyntaxNodeUtils.GetMemberNodes, with the
        /// condition itself included. It asks AnalyzeUsageValueInBlock about writes to each member
        /// in each sibling of the range. Any answer other than true counts as a modification, so
        /// the result is false only when every member in every sibling gets true.
        /// </summary>
        private static bool IsConditionSymbolsModificated (
            IList<SyntaxNode> ifRange, SemanticModelAdapter model,
            SyntaxNode sameIfExpr,
            IEqualityComparer<ISymbol> comparer) {

            List<ExpressionSyntax> ifExprs = SyntaxNodeUtils.GetMemberNodes (
                model, sameIfExpr, SyntaxNodeUtils.FindMemberOptions.Self | SyntaxNodeUtils.FindMemberOptions.AlwaysParseArguments)
                .ToList ();

            return ifRange.Any ( block => ifExprs.Any ( a => {
                var res = model.AnalyzeUsageValueInBlock (
                    a, block,
                    SyntaxNodeUtils.UsageAnalysisOptions.WriteValue
                        | SyntaxNodeUtils.UsageAnalysisOptions.IsNullImmutableEquivalentFalse
                        | SyntaxNodeUtils.UsageAnalysisOptions.UsageVariableValueInfo);
                return res != true;
            } ) );
        }
    }
}
