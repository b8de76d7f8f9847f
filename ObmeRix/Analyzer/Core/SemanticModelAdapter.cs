/*
 * Wraps one Roslyn SemanticModel for a single syntax tree and layers caches over the symbol,
 * constant, control-flow and variable-value queries the analyzer makes. Most node-based queries
 * first compare the node's SyntaxTree with the wrapped model's tree. A node from another tree is
 * routed to the adapter that the shared SemanticModelCachesContainer returns for that tree, and
 * gets a null or default result when there is none. Per-adapter dictionaries hold results tied to
 * this adapter. The container holds state shared with other adapters: control-flow results,
 * annotation lookups, loop containers, invocation results and an intern table for virtual values.
 * Most caches are filled with TryAdd or GetOrAdd, so the first value stored for a key wins and
 * later writes are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Diagnostics;
using Microsoft.CodeAnalysis.Options;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using System.Numerics;
using System.Diagnostics.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public sealed partial class SemanticModelAdapter
    {
        #region Пресобание

        private CancellationToken _cancellationToken;
        private SemanticModel _model;
        private const string ModelErrorCode = "V053";
        private const int ModelErrorLevel = 3;

        #endregion
        /// <summary>
        /// Будет хранить в себе то, что было инициализировано для ОСНОВНОГО семантического объекта.
        /// </summary>
        private readonly SemanticModelCachesContainer _cachesContainer;

        /// <summary>
        /// Filled lazily by UsingDirectives on first read; null means the directives have not been
        /// collected yet.
        /// </summary>
        private List<UsingDirectiveSyntax> usingDirectives = null;
        /// <summary>
        /// Per-node symbol cache. The flag is true when the stored symbol is only the first
        /// candidate, which may be null, rather than a resolved symbol. This lets GetSymbol honour
        /// allowCandidates without asking the model again.
        /// </summary>
        private ConcurrentDictionary<SyntaxNode, ValueTuple<ISymbol, bool>> _cacheSymbols 
            = new ConcurrentDictionary<SyntaxNode, ValueTuple<ISymbol, bool>>();

        private ConcurrentDictionary<SyntaxNode, ITypeSymbol> _cacheTypeSymbols 
            = new ConcurrentDictionary<SyntaxNode, ITypeSymbol>();

        /// <summary>
        /// Keyed by the containing member body. Each list comes from one
        /// VariableValueInfo.ParseFunction run and pairs a node with two infos;
        /// ChooseOrCreateValueInfo decides which of the two is returned.
        /// </summary>
        private ConcurrentDictionary<SyntaxNode, List<Tuple<SyntaxNode, VariableValueInfo, VariableValueInfo>>> _variableValueInfoCache
            = new ConcurrentDictionary<SyntaxNode, List<Tuple<SyntaxNode, VariableValueInfo, VariableValueInfo>>>();

        /// <summary>
        /// Stores misses too: a node with no constant is kept as an empty Optional, so later calls
        /// skip the model.
        /// </summary>
        private ConcurrentDictionary<SyntaxNode, Optional<object>> _constantsCache
            = new ConcurrentDictionary<SyntaxNode, Optional<object>>();

        /// <summary>
        /// Intern table using the values' own equality. Containers used as cache keys are interned
        /// here so that equal containers share instances.
        /// </summary>
        private ConcurrentDictionary<IVirtualValue, IVirtualValue> VirtualValuesInternTable { get; } 
            = new ConcurrentDictionary<IVirtualValue, IVirtualValue>();

        /// <summary>
        /// Second intern table whose comparer uses PreciseEquals for equality; it is handed to each
        /// new InvocationCacheItem.
        /// </summary>
        private ConcurrentDictionary<IVirtualValue, IVirtualValue> VirtualValuesInternTableForInvocationCacheItems { get; } 
            = new ConcurrentDictionary<IVirtualValue, IVirtualValue>(
                new GenericEqualityComparer<IVirtualValue>((x, y) => x.PreciseEquals(y), (x) => x.GetHashCode()));

        /// <summary>
        /// Base-type lists per type, matched with SymbolEqualityComparer.Default so equal symbols
        /// share one entry.
        /// </summary>
        private ConcurrentDictionary<ITypeSymbol, List<ITypeSymbol>> dictionaryBaseType 
            = new ConcurrentDictionary<ITypeSymbol, List<ITypeSymbol>>(SymbolEqualityComparer.Default);

        private Document CurrentDocument { get; }

        /// <summary>
        /// Evaluated result of an expression under a set of virtual values; a null result is stored
        /// and returned like any other value.
        /// </summary>
        public ConcurrentDictionary<ValueTuple<ExpressionSyntax, VirtualValuesContainer>, bool?> EvaluatedExpressions { get; private set; }
            = new ConcurrentDictionary<ValueTuple<ExpressionSyntax, VirtualValuesContainer>, bool?>(EvaluatedExpressionsCacheComparer.Instance);

        /// <summary>
        /// Cache of whether two nodes denote the same variable, keyed by the comparison options and
        /// the ordered node pair.
        /// </summary>
        public ConcurrentDictionary<ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode>, bool> SameVariableNodes { get; private set; }
            = new ConcurrentDictionary<ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode>, bool>(SameVariableNodesCacheComparer.Instance);

        /// <summary>
        /// Compares keys by option value and node identity, so two distinct node objects with the
        /// same text are different keys.
        /// </summary>
        private class SameVariableNodesCacheComparer : IEqualityComparer<ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode>>
        {
            public static SameVariableNodesCacheComparer Instance { get; } = new SameVariableNodesCacheComparer();
            private SameVariableNodesCacheComparer() { }
            public bool Equals(ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode> lhs, ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode> rhs) =>
                lhs.Item1 == rhs.Item1 && ReferenceEquals(lhs.Item2, rhs.Item2) && ReferenceEquals(lhs.Item3, rhs.Item3);
            /// <summary>
            /// The XOR is symmetric in the two nodes, so (opts, a, b) and (opts, b, a) share a
            /// bucket. Equals still tells them apart because it compares each position separately.
            /// </summary>
            public int GetHashCode(ValueTuple<NodesComparrisonOptions, SyntaxNode, SyntaxNode> obj) =>
                (int)obj.Item1 ^ obj.Item2.GetHashCode() ^ obj.Item3.GetHashCode();
        }
        /// <summary>
        /// Matches the expression by reference and the container with ==, which is reference
        /// equality unless VirtualValuesContainer overloads the operator.
        /// </summary>
        private class EvaluatedExpressionsCacheComparer : IEqualityComparer<ValueTuple<ExpressionSyntax, VirtualValuesContainer>>
        {
            public static readonly EvaluatedExpressionsCacheComparer Instance = new EvaluatedExpressionsCacheComparer();
            private EvaluatedExpressionsCacheComparer() { }

            public bool Equals(ValueTuple<ExpressionSyntax, VirtualValuesContainer> x, ValueTuple<ExpressionSyntax, VirtualValuesContainer> y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && x.Item2 == y.Item2;
            }

            public int GetHashCode(ValueTuple<ExpressionSyntax, VirtualValuesContainer> obj)
            {
                return obj.Item1.GetHashCode() ^ obj.Item2.GetHashCode();
            }
        }

        /// <summary>
        /// Argument annotation results per expression and interned container; each value is a deep
        /// copy made when the entry is added.
        /// </summary>
        private ConcurrentDictionary<ValueTuple<ExpressionSyntax, VirtualValuesContainer>, Dictionary<SyntaxNode, List<IVirtualVariable>>> ArgumentAnnotations { get; }
            = new ConcurrentDictionary<ValueTuple<ExpressionSyntax, VirtualValuesContainer>, Dictionary<SyntaxNode, List<IVirtualVariable>>>(EvaluatedExpressionsCacheComparer.Instance);

        /// <summary>
        /// Target framework information, copied from the shared container at construction.
        /// </summary>
        public TargetFrameworkInfo TFInfo { get; }

        #region WrappedSemanticModel

        /// <summary>
        /// The adapter keeps references to the model and the container. The same container serves
        /// adapters for other trees, which is how cross-tree requests get resolved.
        /// </summary>
        public SemanticModelAdapter(SemanticModel model, Document currentDocument, SemanticModelCachesContainer cachesContainer, CancellationToken cancellationToken = default(CancellationToken))
        {
            _model = model;
            CurrentDocument = currentDocument;
            _cachesContainer = cachesContainer;
            TFInfo = cachesContainer.TFInfo;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Empties the evaluated-expression, same-variable and intern tables of this adapter. The
        /// symbol, constant, value-info and argument-annotation caches, and everything in the
        /// shared container, stay as they are.
        /// </summary>
        public void ClearCaches()
        {
            EvaluatedExpressions.Clear();
            SameVariableNodes.Clear();
            VirtualValuesInternTable.Clear();
        }

        /// <summary>
        /// The members in this region that take no node forward straight to the wrapped model, so
        /// positions and spans are read against this adapter's own tree.
        /// </summary>
        public Compilation Compilation { get { return _model.Compilation; } }

        public bool IgnoresAccessibility { get { return _model.IgnoresAccessibility; } }

        public bool IsSpeculativeSemanticModel { get { return _model.IsSpeculativeSemanticModel; } }

        public string Language { get { return _model.Language; } }

        public int OriginalPositionForSpeculation { get { return _model.OriginalPositionForSpeculation; } }

        public SemanticModel ParentModel { get { return _model.ParentModel; } }

        public SyntaxTree SyntaxTree { get { return _model.SyntaxTree; } }

        /// <summary>
        /// Returns an empty Optional for non-expression nodes and for nodes whose tree has no
        /// adapter, and neither case is cached. Every other result, empty or not, is cached per
        /// node, so the token matters only on the first lookup.
        /// </summary>
        public Optional<object> GetConstantValue(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!(node is ExpressionSyntax))
            {
                return default(Optional<object>);
            }

            if (_constantsCache.TryGetValue(node, out Optional<object> cachedValue))
            {
                return cachedValue;
            }

            SemanticModel model = GetModel(node);
            if (model == null)
            {
                return default(Optional<object>);
            }

            var result = model.GetConstantValue(node, cancellationToken);

            // nameof(own_method) gets constant value but it is actually not constant
            if (result.Value is string value && value.Length == 0)
            {
                // The result is cleared only when the callee is a bare identifier whose text is
                // nameof; every other constant is kept as the model gave it.
                if (node is InvocationExpressionSyntax invocationExpressionSyntax
                    && invocationExpressionSyntax.Expression is IdentifierNameSyntax identifierNameSyntax
                    && identifierNameSyntax.Identifier.ValueText == "nameof")
                {
                    result = default(Optional<object>);
                }
            }

            _constantsCache.TryAdd(node, result);
            return result;
        }

        public ImmutableArray<Diagnostic> GetDeclarationDiagnostics(TextSpan? span = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _model.GetDeclarationDiagnostics(span, cancellationToken);
        }

        public ImmutableArray<Diagnostic> GetDiagnostics(TextSpan? span = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _model.GetDiagnostics(span, cancellationToken);
        }

        public ISymbol GetEnclosingSymbol(int position, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _model.GetEnclosingSymbol(position, cancellationToken);
        }

        public ImmutableArray<Diagnostic> GetMethodBodyDiagnostics(TextSpan? span = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _model.GetMethodBodyDiagnostics(span, cancellationToken);
        }

        /// <summary>
        /// Routes the node to the model of its own tree; a tree without an adapter yields a default
        /// PreprocessingSymbolInfo.
        /// </summary>
        [Obsolete("Используйте метод " + nameof(GetSymbol))]
        public PreprocessingSymbolInfo GetPreprocessingSymbolInfo(SyntaxNode nameSyntax)
        {
            return GetModel(nameSyntax)?.GetPreprocessingSymbolInfo(nameSyntax) ?? default(PreprocessingSymbolInfo);
        }

        public ImmutableArray<Diagnostic> GetSyntaxDiagnostics(TextSpan? span = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _model.GetSyntaxDiagnostics(span, cancellationToken);
        }

        public bool IsAccessible(int position, ISymbol symbol)
        {
            return _model.IsAccessible(position, symbol);
        }

        public bool IsEventUsableAsField(int position, IEventSymbol eventSymbol)
        {
            return _model.IsEventUsableAsField(position, eventSymbol);
        }

        public ImmutableArray<ISymbol> LookupBaseMembers(int position, string name = null)
        {
            return _model.LookupBaseMembers(position, name);
        }

        public ImmutableArray<ISymbol> LookupLabels(int position, string name = null)
        {
            return _model.LookupLabels(position, name);
        }

        public ImmutableArray<ISymbol> LookupNamespacesAndTypes(int position, INamespaceOrTypeSymbol container = null, string name = null)
        {
            return _model.LookupNamespacesAndTypes(position, container, name);
        }

        public ImmutableArray<ISymbol> LookupStaticMembers(int position, INamespaceOrTypeSymbol container = null, string name = null)
        {
            return _model.LookupStaticMembers(position, container, name);
        }

        public ImmutableArray<ISymbol> LookupSymbols(int position, INamespaceOrTypeSymbol container = null, string name = null, bool includeReducedExtensionMethods = false)
        {
            return _model.LookupSymbols(position, container, name, includeReducedExtensionMethods);
        }

        #endregion

        /// <summary>
        /// Also accepts an expression inside a statement by climbing to its nearest statement
        /// ancestor; a node with no such ancestor yields null.
        /// </summary>
        public ControlFlowAnalysis AnalyzeControlFlow(SyntaxNode statement)
        {
            if (!(statement is StatementSyntax))
            {
                // It may be exit point which is expression, so we need to find its statement
                statement = statement.Ancestors().FirstOrDefault(anc => anc is StatementSyntax);
                if (statement == null)
                {
                    return null;
                }
            }

            // A statement from another tree is handed to that tree's adapter, which applies its
            // own caching, or yields null if no adapter exists.
            if (!CheckModel(statement, out SemanticModelAdapter model))
            {
                return model?.AnalyzeControlFlow(statement);
            }

            // Results are cached in the shared container, so every adapter using the same
            // container reuses them.
            if (_cachesContainer.ControlFlowAnalysisResults.TryGetValue(statement, out ControlFlowAnalysis result))
            {
                return result;
            }

            result = _model.AnalyzeControlFlow(statement);
            _cachesContainer.ControlFlowAnalysisResults.TryAdd(statement, result);

            return result;
        }

        /// <summary>
        /// Unlike the single-statement overload, this one neither climbs to a statement nor caches;
        /// it only picks the model for the first statement's tree.
        /// </summary>
        public ControlFlowAnalysis AnalyzeControlFlow(SyntaxNode firstStatement, SyntaxNode lastStatement)
        {
            var model = GetModel(firstStatement);
            if (model == null)
            {
                return null;
            }

            return model.AnalyzeControlFlow(firstStatement, lastStatement);
        }

        /// <summary>
        /// Not cached: each call runs data-flow analysis again on the model of the node's tree, or
        /// returns null when that tree has no adapter.
        /// </summary>
        public DataFlowAnalysis AnalyzeDataFlow(SyntaxNode statementOrExpression)
        {
            var model = GetModel(statementOrExpression);
            if (model == null)
            {
                return null;
            }

            return model.AnalyzeDataFlow(statementOrExpression);
        }

        public DataFlowAnalysis AnalyzeDataFlow(SyntaxNode firstStatement, SyntaxNode lastStatement)
        {
            var model = GetModel(firstStatement);
            if (model == null)
            {
                return null;
            }

            return model.AnalyzeDataFlow(firstStatement, lastStatement);
        }

        public IAliasSymbol GetAliasInfo(SyntaxNode nameSyntax, CancellationToken cancellationToken = default(CancellationToken))
        {
            var model = GetModel(nameSyntax);
            if (model == null)
            {
                return null;
            }

            return model.GetAliasInfo(nameSyntax, cancellationToken);
        }

        /// <summary>
        /// Not cached and without fallbacks; returns null when no adapter serves the node's tree.
        /// </summary>
        [Obsolete("Используйте метод " + nameof(GetSymbol))]
        public ISymbol GetDeclaredSymbol(SyntaxNode declaration, CancellationToken cancellationToken = default(CancellationToken))
        {
            SemanticModel mdl = GetModel(declaration);
            if (mdl == null)
            {
                return null;
            }

            return mdl.GetDeclaredSymbol(declaration, cancellationToken);
        }

        /// <summary>
        /// A tree without an adapter yields default(ImmutableArray), whose IsDefault is true;
        /// enumerating it throws, so callers must check IsDefault first.
        /// </summary>
        public ImmutableArray<ISymbol> GetMemberGroup(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken))
        {
            var model = GetModel(node);
            if (model == null)
            {
                return default(ImmutableArray<ISymbol>);
            }

            return model.GetMemberGroup(node, cancellationToken);
        }

        public IAliasSymbol GetSpeculativeAliasInfo(int position, SyntaxNode nameSyntax, SpeculativeBindingOption bindingOption)
        {
            var model = GetModel(nameSyntax);
            if (model == null)
            {
                return null;
            }

            return model.GetSpeculativeAliasInfo(position, nameSyntax, bindingOption);
        }

        public SymbolInfo GetSpeculativeSymbolInfo(int position, SyntaxNode expression, SpeculativeBindingOption bindingOption)
        {
            var model = GetModel(expression);
            if (model == null)
            {
                return default(SymbolInfo);
            }

            return model.GetSpeculativeSymbolInfo(position, expression, bindingOption);
        }

        public TypeInfo GetSpeculativeTypeInfo(int position, SyntaxNode expression, SpeculativeBindingOption bindingOption)
        {
            var model = GetModel(expression);
            if (model == null)
            {
                return default(TypeInfo);
            }

            return model.GetSpeculativeTypeInfo(position, expression, bindingOption);
        }

        /// <summary>
        /// Plain pass-through to the node's model with no cache and no declared-symbol fallback; an
        /// empty SymbolInfo is returned when the tree has no adapter.
        /// </summary>
        [Obsolete("Используйте метод " + nameof(GetSymbol))]
        public SymbolInfo GetSymbolInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken))
        {
            var model = GetModel(node);
            if (model == null)
            {
                return default(SymbolInfo);
            }

            return model.GetSymbolInfo(node, cancellationToken);
        }

        /// <summary>
        /// Plain pass-through with no cache; an empty TypeInfo is returned when the tree has no
        /// adapter.
        /// </summary>
        [Obsolete("Используйте метод " + nameof(GetTypeSymbol))]
        public TypeInfo GetTypeInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken))
        {
            SemanticModel mdl = GetModel(node);
            if (mdl == null)
            {
                return default(TypeInfo);
            }

            return mdl.GetTypeInfo(node, cancellationToken);
        }

        /// <summary>
        /// Candidates are allowed, so an ambiguous or inaccessible reference still yields its first
        /// candidate symbol.
        /// </summary>
        public ISymbol GetSymbol(SyntaxNode node) => GetSymbol(node, allowCandidates: true);

        /// <summary>
        /// Returns false both when no symbol is found and when the symbol found is not a T.
        /// </summary>
        public bool TryGetSymbol<T>(SyntaxNode node, out T symbol)
            where T : class, ISymbol
        {
            symbol = GetSymbol(node) as T;
            return symbol != null;
        }

        /// <summary>
        /// On a cache miss it tries SymbolInfo.Symbol, then the declared symbol, then the
        /// preprocessing symbol. The first non-null result is cached as resolved.
        /// </summary>
        public ISymbol GetSymbol(SyntaxNode node, bool allowCandidates)
        {
            if (node == null)
            {
                return null;
            }

            // Kinds listed in IsSenselessSymbolRequest return null before any model call or
            // caching.
            if (IsSenselessSymbolRequest(node))
            {
                return null;
            }

            // A node from another tree is answered by that tree's adapter, whose caches then hold
            // the result.
            if (!CheckModel(node, out SemanticModelAdapter model))
            {
                if (model == null)
                {
                    return null;
                }

                return model.GetSymbol(node);
            }

            ISymbol symbol = null;
            try
            {
                if (!_cacheSymbols.TryGetValue(node, out var value))
                {
                    var symbolInfo = _model.GetSymbolInfo(node);
                    symbol = symbolInfo.Symbol;

                    if (symbol == null)
                    {
                        symbol = _model.GetDeclaredSymbol(node);
                    }
                    if (symbol == null)
                    {
                        symbol = _model.GetPreprocessingSymbolInfo(node).Symbol;
                    }
                    if (symbol != null)
                    {
                        _ = _cacheSymbols.TryAdd(node, (symbol, false));
                        return symbol;
                    }

                    // With no resolved symbol, the first candidate is cached with its flag set.
                    // When there are no candidates this stores null, so later calls for the node
                    // also return null without querying the model.
                    var candidate = symbolInfo.CandidateSymbols.FirstOrDefault();

                    _ = _cacheSymbols.TryAdd(node, (candidate, true));

                    return allowCandidates ? candidate : null;
                }
                else
                {
                    // Example: a cached (candidate, true) entry gives the candidate when
                    // allowCandidates is true and null when it is false. A (symbol, false) entry
                    // is returned either way.
                    return !allowCandidates && value.Item2 ? null : value.Item1;
                }
            }
            catch (NullReferenceException ex) when (string.Equals(ex.Source, "Microsoft.CodeAnalysis.CSharp") == true)
            {
                return null;
            }
            catch (ArgumentException)
            {
                System.Diagnostics.Debug.WriteLine("GetSymbol exception");
                return null;
            }
        }

        /// <summary>
        /// Node kinds for which a type query has no answer; foreach statements are exempt from the
        /// statement rule.
        /// </summary>
        private static bool IsSenselessTypeSymbolRequest(SyntaxNode node)
        {
            return node.IsKind(SyntaxKind.NullLiteralExpression) ||
                    node is StatementSyntax && !node.IsKind(SyntaxKind.ForEachStatement) ||
                    node is BlockSyntax ||
                    node is CompilationUnitSyntax ||
                    node is NamespaceDeclarationSyntax ||
                    node is ArgumentListSyntax ||
                    node is InitializerExpressionSyntax ||
                    node is BracketedArgumentListSyntax ||
                    node is ElseClauseSyntax ||
                    node is VariableDeclarationSyntax ||
                    node is EqualsValueClauseSyntax ||
                    node is SwitchSectionSyntax ||
                    node is CatchClauseSyntax ||
                    node is TypeArgumentListSyntax;
        }

        /// <summary>
        /// Node kinds that never reach the model for a symbol. Among statements, only foreach and
        /// local function statements are let through, since those declare symbols.
        /// </summary>
        private static bool IsSenselessSymbolRequest(SyntaxNode node)
        {
            return node.IsKind(SyntaxKind.DefaultLiteralExpression) ||
                    node.IsKind(SyntaxKind.SimpleAssignmentExpression) ||
                    node.IsKind(SyntaxKind.Argument) ||
                    node is IdentifierNameSyntax inSyntax && inSyntax.Identifier.IsKind(SyntaxKind.NameOfKeyword) ||
                    node is StatementSyntax && !node.IsKind(SyntaxKind.ForEachStatement) && !node.IsKind(SyntaxKind.LocalFunctionStatement) ||
                    node is AwaitExpressionSyntax ||
                    node is InterpolationSyntax ||
                    node is InterpolationFormatClauseSyntax ||
                    node is InterpolationAlignmentClauseSyntax ||
                    node is InterpolatedStringTextSyntax ||
                    node is InterpolatedStringContentSyntax ||
                    node is InterpolatedStringExpressionSyntax ||
                    node is ArgumentListSyntax ||
                    node is LiteralExpressionSyntax ||
                    node is VariableDeclarationSyntax ||
                    node is BlockSyntax ||
                    node is EqualsValueClauseSyntax ||
                    node is BracketedArgumentListSyntax ||
                    node is ElseClauseSyntax ||
                    node is TypeArgumentListSyntax ||
                    node is NameColonSyntax ||
                    node is FieldDeclarationSyntax ||
                    node is SwitchSectionSyntax ||
                    node is ConditionalExpressionSyntax ||
                    node is ParameterListSyntax ||
                    node is ArrayRankSpecifierSyntax ||
                    node is InitializerExpressionSyntax ||
                    node is TypeOfExpressionSyntax ||
                    node is ArrayCreationExpressionSyntax ||
                    node is OmittedArraySizeExpressionSyntax ||
                    node is CatchClauseSyntax ||
                    node is EventFieldDeclarationSyntax ||
                    node is SizeOfExpressionSyntax ||
                    node is FinallyClauseSyntax ||
                    node is CompilationUnitSyntax ||
                    node is OmittedTypeArgumentSyntax ||
                    node is AccessorListSyntax ||
                    node is ImplicitArrayCreationExpressionSyntax ||
                    node is StackAllocArrayCreationExpressionSyntax ||
                    node is QueryBodySyntax ||
                    node is QueryExpressionSyntax ||
                    node is BracketedParameterListSyntax ||
                    node is NameEqualsSyntax ||
                    node is AttributeListSyntax ||
                    node is WhereClauseSyntax;
        }

        public VariableValueInfo GetVariableValueInfo(
            SyntaxNode node,
            bool includeLastAssignment = false)
        {
            SyntaxNode memberBody = node.GetContainingMemberBodyOrNull();
            if (memberBody == null)
            {
                return new VariableValueInfo(this, node);
            }
            if (memberBody.GetEndingLineNumber() - memberBody.GetLineNumber() > 250)
            {
                return new VariableValueInfo(this, node);
            }
            if (!IsValidForNode(memberBody))
            {
                return new VariableValueInfo(this, node);
            }

            // The body is parsed once and the list is reused for every node in it. GetOrAdd may
            // still run the parser more than once if threads race, but only one list is kept.
            var infos = _variableValueInfoCache.GetOrAdd(
                memberBody,
                mb => VariableValueInfo.ParseFunction(this, mb));

            // Picks the entry recorded for this exact node; a node without an entry gives null,
            // which ChooseOrCreateValueInfo turns into a fresh info.
            var value =
                infos
                    .FirstOrDefault(dvi => dvi.Item1 == node);

            return ChooseOrCreateValueInfo(node, value, includeLastAssignment);
        }

        /// <summary>
        /// Same guards as GetVariableValueInfo, but returns an empty list instead of a fallback
        /// info.
        /// </summary>
        public IEnumerable<VariableValueInfo> GetAllVariableValueInfos(
            SyntaxNode node,
            bool includeLastAssignment = false)
        {
            SyntaxNode memberBody = node.GetContainingMemberBodyOrNull();
            if (memberBody == null)
            {
                return new List<VariableValueInfo>();
            }
            if (memberBody.GetEndingLineNumber() - memberBody.GetLineNumber() > 250)
            {
                return new List<VariableValueInfo>();
            }
            if (!IsValidForNode(memberBody))
            {
                return new List<VariableValueInfo>();
            }

            var infos = _variableValueInfoCache.GetOrAdd(memberBody, mb => VariableValueInfo.ParseFunction(this, mb));

            // Matches every entry that refers to the same variable as node under
            // CompareByValueAlways, not just the node itself. The query is deferred, so the
            // comparisons run again each time the result is enumerated.
            var value = infos.Where(
                                x => SyntaxNodeUtils.AreNodesTheSameVariable(
                                    this,
                                    x.Item1,
                                    node,
                                    NodesComparrisonOptions.CompareByValueAlways))
                             .Select(x => ChooseOrCreateValueInfo(node, x, includeLastAssignment));

            return value;
        }

        /// <summary>
        /// Example: with includeLastAssignment true and Item2 set, Item2 is returned. With
        /// includeLastAssignment false, or with Item2 null, Item3 is used. If Item3 is also null,
        /// or source is null, a fresh info built from node is returned.
        /// </summary>
        private VariableValueInfo ChooseOrCreateValueInfo(SyntaxNode node, Tuple<SyntaxNode, VariableValueInfo, VariableValueInfo> source, bool includeLastAssignment)
        {
            VariableValueInfo value = new VariableValueInfo(this, node);
            if (source != null)
            {
                if (source.Item2 != null && includeLastAssignment)
                {
                    value = source.Item2;
                }
                else if (source.Item3 != null)
                {
                    value = source.Item3;
                }
            }

            return value;
        }

        /// <summary>
        /// Collects every using directive in the tree, including those inside namespace
        /// declarations, and keeps the list for later reads.
        /// </summary>
        public List<UsingDirectiveSyntax> UsingDirectives
        {
            get
            {
                if (usingDirectives == null) // Предположим, что один обработчик - один поток. Можно использовать блокировку.
                {
                    usingDirectives = this.SyntaxTree.GetRoot().DescendantNodes().OfType<UsingDirectiveSyntax>().ToList();
                }

                return usingDirectives;
            }
        }

        /// <summary>
        /// Two-stage lookup: the owner type selects a list of candidate annotations, then the
        /// signature picks one. Both stages are memoised in the shared container, keyed by type
        /// symbol and by method symbol.
        /// </summary>
        public CSharpMethodAnnotation GetMethodAnnotation(InvocationExpressionSyntax node)
        {
            if (node == null)
                return null;

            var symbolMetodKey = node.GetOwnerTypeSymbol(this);
            if (symbolMetodKey == null)
                return null;

            // The per-type list is filtered against the first node seen for that type and reused
            // for later nodes of the same type. The member-access overload shares this dictionary.
            var methods = _cachesContainer.TypeSymbolToMethodAnnotations.GetOrAdd(symbolMetodKey, _ =>
            {
                return MethodAnnotations
                        .Where(method => method.EqualsOwnerMethod(this, node))
                        .ToList();
            });

            //Если это вызов локального либо внешнего метода, то список annotation у нас будет пуст.
            if (!(GetSymbol(node) is IMethodSymbol methodSymbol))
            {
                // With no method symbol, the signature is matched with a null symbol and the
                // result is not cached.
                return methods.FirstOrDefault(method => method.EqualsSigantureMethod(this, node, null));
            }

            // A null result is cached too, so a method without an annotation is not searched
            // again.
            return _cachesContainer.MethodSymbolToMethodAnnotation.GetOrAdd(
                methodSymbol,
                methodSymbolKey => methods.FirstOrDefault(method => method.EqualsSigantureMethod(this, node, methodSymbol)));
        }

        public CSharpMethodAnnotation GetMethodAnnotation(MemberAccessExpressionSyntax node)
        {
            if (node == null)
                return null;

            // Here the owner type is the type of the expression left of the dot, not the result of
            // the owner-type helper used for invocations.
            var symbolMetodKey = GetTypeSymbol(node.Expression);

            if (symbolMetodKey == null)
                return null;

            var methods = _cachesContainer.TypeSymbolToMethodAnnotations.GetOrAdd(symbolMetodKey, _ =>
            {
                return MethodAnnotations
                        .Where(method => method.EqualsOwnerMethod(this, node))
                        .ToList();
            });

            //Если это вызов локального либо внешнего метода, то список annotation у нас будет пуст.
            if (!(GetSymbol(node) is ISymbol methodSymbol))
            {
                return methods.FirstOrDefault(method => method.EqualsSigantureMethod(this, node));
            }

            // The key is whatever symbol the member access resolves to, which may be a non-method
            // symbol, and it shares the dictionary filled by the invocation overload.
            return _cachesContainer.MethodSymbolToMethodAnnotation.GetOrAdd(
                methodSymbol,
                methodSymbolKey =>
                    methods.FirstOrDefault(method => method.EqualsSigantureMethod(this, node)));
        }

        public bool CheckMethodAnnotation(InvocationExpressionSyntax node, Func<CSharpMethodAnnotation, bool> checkMethod)
        {
            return CheckMethodAnnotation(node, checkMethod, out _);
        }

        public bool CheckMethodAnnotation(MemberAccessExpressionSyntax node, Func<CSharpMethodAnnotation, bool> checkMethod)
        {
            return CheckMethodAnnotation(node, checkMethod, out _);
        }

        public bool CheckMethodAnnotation(InvocationExpressionSyntax node, Func<CSharpMethodAnnotation, bool> checkMethod, out CSharpMethodAnnotation annotation)
        {
            annotation = GetMethodAnnotation(node);

            return annotation != null && checkMethod(annotation);
        }

        public bool CheckMethodAnnotation(MemberAccessExpressionSyntax node, Func<CSharpMethodAnnotation, bool> checkMethod, out CSharpMethodAnnotation annotation)
        {
            annotation = GetMethodAnnotation(node);

            return annotation != null && checkMethod(annotation);
        }


        public CSharpObjectCreationAnnotation GetObjectCreationAnnotation(ObjectCreationExpressionSyntax node)
        {
            return GetObjectCreationAnnotation(node as SyntaxNode);
        }

        public CSharpObjectCreationAnnotation GetObjectCreationAnnotation(AttributeSyntax node)
        {
            return GetObjectCreationAnnotation(node as SyntaxNode);
        }

        /// <summary>
        /// Object creations and attributes share this path, keyed by the type of the node itself.
        /// The per-type candidate list is cached in the shared container, while the final signature
        /// match runs on every call.
        /// </summary>
        private CSharpObjectCreationAnnotation GetObjectCreationAnnotation(SyntaxNode node)
        {
            if (node == null)
                return null;

            var symbolMetodKey = GetTypeSymbol(node);

            if (symbolMetodKey == null)
                return null;

            var methods = _cachesContainer.MethodSymbolToObjectCreationAnnotation.GetOrAdd(symbolMetodKey, _ =>
            {
                return ObjectCreationAnnotations
                        .Where(objectCreation => objectCreation.EqualsOwnerObjectCreation(this, node))
                        .ToList();
            });

            return methods.FirstOrDefault(objectCreation => objectCreation.EqualsSigantureObjectCreation(this, node));
        }

        public bool CheckObjectCreationAnnotation(ObjectCreationExpressionSyntax node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation)
        {
            return CheckObjectCreationAnnotation(node as SyntaxNode, checkObjectCreation);
        }

        public bool CheckObjectCreationAnnotation(AttributeSyntax node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation)
        {
            return CheckObjectCreationAnnotation(node as SyntaxNode, checkObjectCreation);
        }

        private bool CheckObjectCreationAnnotation(SyntaxNode node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation)
        {
            return CheckObjectCreationAnnotation(node, checkObjectCreation, out _);
        }

        public bool CheckObjectCreationAnnotation(ObjectCreationExpressionSyntax node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation, out CSharpObjectCreationAnnotation annotation)
        {
            return CheckObjectCreationAnnotation(node as SyntaxNode, checkObjectCreation, out annotation);
        }

        public bool CheckObjectCreationAnnotation(AttributeSyntax node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation, out CSharpObjectCreationAnnotation annotation)
        {
            return CheckObjectCreationAnnotation(node as SyntaxNode, checkObjectCreation, out annotation);
        }

        /// <summary>
        /// The check delegate runs only when an annotation is found; otherwise the result is false.
        /// </summary>
        private bool CheckObjectCreationAnnotation(SyntaxNode node, Func<CSharpObjectCreationAnnotation, bool> checkObjectCreation, out CSharpObjectCreationAnnotation annotation)
        {
            annotation = GetObjectCreationAnnotation(node);

            return annotation != null && checkObjectCreation(annotation);
        }

        /// <summary>
        /// Candidates for the containing type are sorted in descending InfoFullnessComparer order,
        /// so the first one that matches the property is the most complete one.
        /// </summary>
        public CSharpPropertyAnnotation GetPropertyAnnotation(IPropertySymbol propertySymbol)
        {
            var symbolMethodKey = propertySymbol?.ContainingType;
            if (symbolMethodKey == null)
                return null;

            var properties = _cachesContainer.TypeSymbolToPropertyAnnotations.GetOrAdd(symbolMethodKey, _ =>
            {
                return PropertyAnnotations
                    .Where(property => property.EqualsOwnerProperty(this, propertySymbol))
                    .OrderByDescending(prop => prop, CSharpPropertyAnnotation.InfoFullnessComparer)
                    .ToList();
            });

            // The choice per property symbol is cached, including null when nothing matches.
            return _cachesContainer.PropertySymbolToPropertyAnnotation.GetOrAdd(propertySymbol, propertySymbolKey =>
            {
                foreach (var property in properties)
                {
                    if (property.EqualsAnnotationProperty(this, propertySymbol))
                        return property;
                }

                return null;
            });
        }

        public bool CheckPropertyAnnotation(IPropertySymbol propertySymbol, Func<CSharpPropertyAnnotation, bool> checkProperty)
        {
            var annotation = GetPropertyAnnotation(propertySymbol);

            return annotation != null && checkProperty(annotation);
        }


        /// <summary>
        /// The returned list is the cached instance shared with later callers, so it must not be
        /// modified. A null type gives a new empty list that is not cached.
        /// </summary>
        public List<ITypeSymbol> GetBaseTypesAndSelf(ITypeSymbol typeSymbol)
        {
            if (typeSymbol == null)
                return new List<ITypeSymbol>();

            // ContainsKey and the indexer are two lookups; this dictionary is only ever added to
            // here, so the second lookup finds the same list.
            if (dictionaryBaseType.ContainsKey(typeSymbol))
                return dictionaryBaseType[typeSymbol];

            var result = new List<ITypeSymbol>();
            GetAllTypeSymbols(result, typeSymbol);
            // If another thread stored a list first, TryAdd keeps that list, while this call still
            // returns the copy it built.
            _ = dictionaryBaseType.TryAdd(typeSymbol, result);
            return result;
        }

        /// <summary>
        /// True when the node is in this tree or the container has an adapter for the node's tree.
        /// </summary>
        internal bool IsValidForNode(SyntaxNode node)
        {
            bool fine = CheckModel(node, out var modelAnalyzer);
            return fine || modelAnalyzer != null;
        }

        /// <summary>
        /// Null when the node's tree has no adapter.
        /// </summary>
        private Document GetDocument(SyntaxNode node)
        {
            CheckModel(node, out var model);
            return model?.CurrentDocument;
        }

        /// <summary>
        /// Trees are compared by reference. A foreign tree with no registered adapter yields null,
        /// which the wrappers above turn into null or default results.
        /// </summary>
        public SemanticModel GetModel(SyntaxNode node)
        {
            if (_model.SyntaxTree != node.SyntaxTree)
            {
                return _cachesContainer.GetModel(node.SyntaxTree)?._model;
            }
            return _model;
        }

        public SemanticModelAdapter GetModelAdapter(SyntaxNode node)
        {
            if (_model.SyntaxTree != node.SyntaxTree)
            {
                return _cachesContainer.GetModel(node.SyntaxTree);
            }
            return this;
        }

        /// <summary>
        /// Returns true only for this adapter's own tree. False with a non-null model means another
        /// adapter must answer; false with null means no adapter can.
        /// </summary>
        private bool CheckModel(SyntaxNode node, out SemanticModelAdapter model)
        {
            if (_model.SyntaxTree != node.SyntaxTree)
            {
                model = _cachesContainer.GetModel(node.SyntaxTree);
                return false;
            }

            model = this;
            return true;
        }


        public bool GetArgumentAnnotationsFromCache(ExpressionSyntax expression, VirtualValuesContainer container, out Dictionary<SyntaxNode, List<IVirtualVariable>> result)
        {
            return ArgumentAnnotations.TryGetValue((expression, container), out result);
        }

        /// <summary>
        /// Cache will not hold this container separately, because it is already holded within VirtualValuesInternTable
        /// It just needs to be interned to with current Adapter and future ones
        /// </summary>
        public void AddArgumenAnnotataionsToCache(ExpressionSyntax expression, VirtualValuesContainer container, Dictionary<SyntaxNode, List<IVirtualVariable>> annotations)
        {
            // We do not need exact ref to the annotations as they are not to be changed in future
            ArgumentAnnotations.GetOrAdd((expression, container.GetInternedContainer(VirtualValuesInternTable, false)), annotations
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Select(variable => variable.Clone()).ToList()));
        }

        /// <summary>
        /// The lookup drops default values from the container, matching AddEvaluatedExpression,
        /// which stores under a container interned with skipDefaultValues set to true.
        /// </summary>
        public bool GetEvaluatedExpression(ExpressionSyntax expression, VirtualValuesContainer container, out bool? result)
        {
            return EvaluatedExpressions.TryGetValue((expression, container.GetContainerWithoutDefaultValues()), out result);
        }

        /// <summary>
        /// GetOrAdd keeps the first value stored for an equal key; later values for that key are
        /// ignored.
        /// </summary>
        public void AddEvaluatedExpression(ExpressionSyntax expression, VirtualValuesContainer container, bool? value)
        {
            _ = EvaluatedExpressions.GetOrAdd((expression, container.GetInternedContainer(VirtualValuesInternTable, skipDefaultValues: true)), value);
        }

        /// <summary>
        /// The key is the loop statement, the parent values and the incrementor flag.
        /// </summary>
        public bool GetLoopContainer(StatementSyntax loopStatement, IList<IVirtualValue> parentValues, bool isInsideIncrementor, out VirtualValuesContainer container)
        {
            return _cachesContainer.LoopContainers.TryGetValue((loopStatement, parentValues, isInsideIncrementor), out container);
        }

        /// <summary>
        /// Will create new key and save it, so we can use old clone-to-parameters instead of new ones
        /// </summary>
        public void AddLoopContainer(StatementSyntax loopStatement, IList<IVirtualValue> parentValues, bool isInsideIncrementor, VirtualValuesContainer container)
        {
            // Each parent value is cloned and interned in the shared table, so the stored key
            // holds one canonical instance per equal value. Null parent values become an empty
            // list.
            var parentValuesClone = parentValues?.SelectOrNull(parVal =>
            {
                var clone = parVal.Clone();
                return _cachesContainer.VirtualValuesInternTable.GetOrAdd(clone, clone);
            })?.ToList() ?? new List<IVirtualValue>();
            // The container is interned against the same shared table; a key that is already
            // present keeps its first container.
            _cachesContainer.LoopContainers.GetOrAdd((loopStatement, parentValuesClone, isInsideIncrementor), container.GetInternedContainer(_cachesContainer.VirtualValuesInternTable, false));
        }

        /// <summary>
        /// A null symbol is a miss, with cachedValue left null.
        /// </summary>
        public bool GetVirtualValuesFromCache(ISymbol symbol, out InvocationCacheItem cachedValue)
        {
            cachedValue = null;
            return symbol != null && _cachesContainer.InvocationVirtualValues.TryGetValue(symbol, out cachedValue);
        }

        public void AddVirtualValuesToCache(ISymbol symbol, IList<IVirtualValue> argumentValues, MemberContainingValue thisValue, ConcurrentBag<InvocationResults> cachedValue)
        {
            if (symbol == null)
            {
                return;
            }
            // Arguments are cloned with Clone(true), so later changes to the caller's values do
            // not reach the cache; null arguments become an empty list.
            var argCopy = argumentValues.SelectOrNull(x => x.Clone(true)) ?? new List<IVirtualValue>();
            // The first call for a symbol creates an InvocationCacheItem. Later calls append their
            // results to the existing item through AddResultForValues and keep that item in place.
            _ = _cachesContainer.InvocationVirtualValues.AddOrUpdate(symbol, new InvocationCacheItem(argCopy, thisValue, cachedValue, VirtualValuesInternTableForInvocationCacheItems), (key, oldValue) => { _ = oldValue?.AddResultForValues(argCopy, thisValue, cachedValue); return oldValue; });
        }

        /// <summary>
        /// The return value says whether an entry exists; the state itself may be null and is
        /// returned as such.
        /// </summary>
        public bool GetCachedImmutableState(ISymbol invocationSymbol, out bool? invocationState)
        {
            invocationState = default;
            if (invocationSymbol != null && _cachesContainer.InvocationToImmutableState.TryGetValue(invocationSymbol, out bool? result))
            {
                invocationState = result;
                return true;
            }
            return false;
        }

        public void SetCachedImmutableState(ISymbol invocationSymbol, bool? value)
        {
            if (invocationSymbol != null)
            {
                // TryAdd keeps the first state recorded for a symbol.
                _ = _cachesContainer.InvocationToImmutableState.TryAdd(invocationSymbol, value);
            }
        }

        /// <summary>
        /// Returns null when either node is null or no entry exists; (a, b) and (b, a) are separate
        /// entries.
        /// </summary>
        public bool? GetCachedAreNodesTheSameVariable(SyntaxNode node1, SyntaxNode node2, NodesComparrisonOptions options)
        {
            if (node1 == null || node2 == null || !SameVariableNodes.TryGetValue((options, node1, node2), out var result))
            {
                return default;
            }
            return result;
        }

        public void SetCachedAreNodesTheSameVariable(SyntaxNode node1, SyntaxNode node2, NodesComparrisonOptions options, bool value)
        {
            if (node1 == null || node2 == null)
            {
                return;
            }
            // The first value stored for a key wins.
            _ = SameVariableNodes.TryAdd((options, node1, node2), value);
        }

        public Stack<InvocationStackItem> GetInvocationEvaluationStackForCurrentThread()
        {
            return _cachesContainer.GetInvocationEvaluationStackForCurrentThread();
        }

        /// <summary>
        /// Does nothing if any argument is null; the first argument list stored for a pair is kept.
        /// </summary>
        public void SetChachedCollectedRefArguments(ExpressionSyntax fullExpression, ExpressionSyntax targetExpression, IEnumerable<ArgumentSyntax> collectedArguments)
        {
            if (fullExpression == null || targetExpression == null || collectedArguments == null)
            {
                return;
            }

            _ = _cachesContainer.CollectedRefArguments.TryAdd((fullExpression, targetExpression), collectedArguments);
        }

        /// <summary>
        /// Null means either a miss or a null input.
        /// </summary>
        public IEnumerable<ArgumentSyntax> GetChachedCollectedRefArguments(ExpressionSyntax fullExpression, ExpressionSyntax targetExpression)
        {
            if (fullExpression == null || targetExpression == null || !_cachesContainer.CollectedRefArguments.TryGetValue((fullExpression, targetExpression), out var result))
            {
                return null;
            }
            return result;
        }
    }
}
