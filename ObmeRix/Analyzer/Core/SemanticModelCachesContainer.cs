/*
 * Keeps the per-project caches for a Roslyn-based analysis. It holds a lazily built syntax tree
 * and semantic model pair for each file path, symbol-keyed annotation maps, loop and invocation
 * result caches, and an intern table for virtual values. The constructor fills the model map, and
 * InitDependentCaches may be called once afterwards so GetModel can fall back to other projects'
 * containers. Callers bracket each unit of analysis with IncrementPendingAnalysisUnitsCount and
 * DecrementPendingAnalysisUnitsCount. The decrement clears the adapter caches for one file, or for
 * every file once the count drops to zero. The invocation evaluation stack is static and
 * thread-local, so containers share it while threads never do.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FlowAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public partial class SemanticModelCachesContainer
	{
		private readonly Compilation _compilation;

		/// <summary>
		/// Count of analysis units still running; it changes only through Interlocked, and its
		/// value after a decrement decides how much adapter cache gets dropped.
		/// </summary>
		private volatile int _pendingAnalysisUnitsCount;

		/// <summary>
		/// Keyed by document file path; each Lazy builds its tree and adapter on first Value access
		/// and yields (null, null) if the file is gone by then.
		/// </summary>
		private readonly Dictionary<string, Lazy<(SyntaxTree tree, SemanticModelAdapter semanticModel)>> _modelsMap;

		/// <summary>
		/// Stays null until InitDependentCaches runs; GetModel searches these only when a tree is
		/// not found in this project.
		/// </summary>
		private Dictionary<string, Lazy<SemanticModelCachesContainer>> _dependentProjectCaches;

		public ConcurrentDictionary<SyntaxNode, ControlFlowAnalysis> ControlFlowAnalysisResults { get; private set; }

		public ConcurrentDictionary<ITypeSymbol, List<CSharpMethodAnnotation>> TypeSymbolToMethodAnnotations { get; private set; }

		public ConcurrentDictionary<ISymbol, CSharpMethodAnnotation> MethodSymbolToMethodAnnotation { get; private set; }

		public ConcurrentDictionary<ITypeSymbol, List<CSharpObjectCreationAnnotation>> MethodSymbolToObjectCreationAnnotation { get; private set; }

		public ConcurrentDictionary<ITypeSymbol, List<CSharpPropertyAnnotation>> TypeSymbolToPropertyAnnotations { get; private set; }

		public ConcurrentDictionary<ISymbol, CSharpPropertyAnnotation> PropertySymbolToPropertyAnnotation { get; private set; }

		/// <summary>
		/// The key is the loop statement, the incoming virtual values and a flag, compared through
		/// LoopVirtualValuesCacheComparer rather than default tuple equality.
		/// </summary>
		public ConcurrentDictionary<(StatementSyntax, IList<IVirtualValue>, bool), VirtualValuesContainer> LoopContainers { get; private set; }

		public ConcurrentDictionary<ISymbol, InvocationCacheItem> InvocationVirtualValues { get; private set; }

		public ConcurrentDictionary<ISymbol, bool?> InvocationToImmutableState { get; private set; }

		public ConcurrentDictionary<(ExpressionSyntax, ExpressionSyntax), IEnumerable<ArgumentSyntax>> CollectedRefArguments { get; private set; }

		/// <summary>
		/// Static and thread-local: every container used on one thread sees the same stack, created
		/// empty on that thread's first access.
		/// </summary>
		private static ThreadLocal<Stack<InvocationStackItem>> InvocationEvaluationStack { get; set; }

		public TargetFrameworkInfo TFInfo { get; }

		/// <summary>
		/// Maps a value to a canonical instance equal to it under PreciseEquals; lookups use the
		/// value's own GetHashCode, so values that PreciseEquals each other must hash alike to
		/// meet.
		/// </summary>
		public ConcurrentDictionary<IVirtualValue, IVirtualValue> VirtualValuesInternTable { get; } = new ConcurrentDictionary<IVirtualValue, IVirtualValue>(
			new GenericEqualityComparer<IVirtualValue>(
				(x, y) => x.PreciseEquals(y),
				(x) => x.GetHashCode() 
			)
		);

		/// <summary>
		/// This form leaves the compilation and TFInfo null and the model map empty, so GetModel
		/// can only find trees through dependent caches.
		/// </summary>
		public SemanticModelCachesContainer()
		{
			Initialize();
			_modelsMap = new Dictionary<string, Lazy<(SyntaxTree tree, SemanticModelAdapter semanticModel)>>();
		}

		public SemanticModelCachesContainer(
			Compilation compilation,
			IEnumerable<Document> compilableDocuments,
			CancellationToken cancellationToken,
			TargetFrameworkInfo tfInfo = null
		)
		{
			Initialize();
			_compilation = compilation;
			_modelsMap = FillModelsMap(compilableDocuments, cancellationToken);
			TFInfo = tfInfo;
		}

		private void Initialize()
		{
			// Symbol-keyed maps use SymbolEqualityComparer.Default so equal symbols obtained
			// separately share one entry; the syntax-keyed maps at the end use the default
			// comparer.
			TypeSymbolToMethodAnnotations = new ConcurrentDictionary<ITypeSymbol, List<CSharpMethodAnnotation>>(
				SymbolEqualityComparer.Default
			);
			MethodSymbolToObjectCreationAnnotation = new ConcurrentDictionary<ITypeSymbol, List<CSharpObjectCreationAnnotation>>(
				SymbolEqualityComparer.Default
			);
			MethodSymbolToMethodAnnotation = new ConcurrentDictionary<ISymbol, CSharpMethodAnnotation>(
				SymbolEqualityComparer.Default
			);
			TypeSymbolToPropertyAnnotations = new ConcurrentDictionary<ITypeSymbol, List<CSharpPropertyAnnotation>>(
				SymbolEqualityComparer.Default
			);
			PropertySymbolToPropertyAnnotation = new ConcurrentDictionary<ISymbol, CSharpPropertyAnnotation>(
				SymbolEqualityComparer.Default
			);
			LoopContainers = new ConcurrentDictionary<(StatementSyntax, IList<IVirtualValue>, bool), VirtualValuesContainer>(
				LoopVirtualValuesCacheComparer.Instance
			);
			InvocationVirtualValues = new ConcurrentDictionary<ISymbol, InvocationCacheItem>(
				SymbolEqualityComparer.Default
			);
			InvocationToImmutableState = new ConcurrentDictionary<ISymbol, bool?>(SymbolEqualityComparer.Default);
			CollectedRefArguments = new ConcurrentDictionary<(ExpressionSyntax, ExpressionSyntax), IEnumerable<ArgumentSyntax>>();
			ControlFlowAnalysisResults = new ConcurrentDictionary<SyntaxNode, ControlFlowAnalysis>();
		}

		static SemanticModelCachesContainer()
		{
			InvocationEvaluationStack = new ThreadLocal<Stack<InvocationStackItem>>(() =>
				new Stack<InvocationStackItem>()
			);
		}

		public void InitDependentCaches(Dictionary<string, Lazy<SemanticModelCachesContainer>> dependentProjectCaches)
		{
			// A second call throws instead of replacing the dependent set GetModel may already be
			// searching.
			if (_dependentProjectCaches != null)
				throw new ArgumentException("Dependent caches were already initialized.");

			_dependentProjectCaches = dependentProjectCaches;
		}

		public void IncrementPendingAnalysisUnitsCount()
		{
			Interlocked.Increment(ref _pendingAnalysisUnitsCount);
		}

		public void DecrementPendingAnalysisUnitsCount(string filePath)
		{
			// At zero or below, every file's adapter caches are cleared, and reading Value builds
			// any model not yet created; otherwise only the finished file is cleared, e.g. going
			// from 3 to 2 for a.cs clears just a.cs.
			Interlocked.Decrement(ref _pendingAnalysisUnitsCount);
			if (_pendingAnalysisUnitsCount <= 0)
			{
				foreach (var modelPair in _modelsMap.Values)
				{
					modelPair.Value.semanticModel?.ClearCaches();
				}
			}
			else if (_modelsMap.ContainsKey(filePath))
			{
				_modelsMap[filePath].Value.semanticModel?.ClearCaches();
			}
		}

		private Dictionary<string, Lazy<(SyntaxTree tree, SemanticModelAdapter semanticModel)>> FillModelsMap(
			IEnumerable<Document> filteredProjectDocuments,
			CancellationToken cancellationToken
		)
		{
			var modelsMap = new Dictionary<string, Lazy<(SyntaxTree tree, SemanticModelAdapter semanticModel)>>();
			foreach (var doc in filteredProjectDocuments)
			{
				// Documents with no file on disk are skipped, and a repeated path keeps only its
				// first document.
				var isFileExists = File.Exists(doc.FilePath);
				if (isFileExists && !modelsMap.ContainsKey(doc.FilePath))
				{
					var modelAdapterLazy =
						new Lazy<(SyntaxTree tree, SemanticModelAdapter semanticModel)>(() =>
					{
						// Checked again because the file can disappear between filling the map and
						// first access.
						if (!File.Exists(doc.FilePath))
							return (null, null);

						// Blocks on the asynchronous tree fetch; the adapter receives this
						// container and the cancellation token.
						var tree = doc.GetSyntaxTreeAsync().Result;
						return (tree, new SemanticModelAdapter(_compilation.GetSemanticModel(tree), doc, this, cancellationToken));
					});
					modelsMap.Add(doc.FilePath, modelAdapterLazy);
				}
			}

			return modelsMap;
		}

		public SemanticModelAdapter GetModel(SyntaxTree tree, bool checkCurrentProjectOnly = false)
		{
			// A hit needs the very same tree instance, not just the path, so a tree with this path
			// from another compilation goes on to the dependent search.
			if (_modelsMap.ContainsKey(tree.FilePath) && ReferenceEquals(_modelsMap[tree.FilePath].Value.tree, tree))
				return _modelsMap[tree.FilePath].Value.semanticModel;
			if (!checkCurrentProjectOnly && _dependentProjectCaches != null) 
			{
				foreach (var keyValue in _dependentProjectCaches)
				{
					// Dependents are asked with checkCurrentProjectOnly true, so the search goes
					// one level deep and does not recurse through their dependents; the first
					// non-null model wins.
					var model = keyValue.Value.Value?.GetModel(tree, true);
					if (model != null)
						return model;
				}
			}

			return null;
		}

		/// <summary>
		/// Looks up by path alone, with no tree identity check and no dependent search.
		/// </summary>
		public SemanticModelAdapter GetModelForCurrentProject(string filePath)
		{
			if (_modelsMap.ContainsKey(filePath))
				return _modelsMap[filePath].Value.semanticModel;

			return null;
		}

		public Stack<InvocationStackItem> GetInvocationEvaluationStackForCurrentThread()
		{
			return InvocationEvaluationStack.Value;
		}

		/// <summary>
		/// Two keys match when their statement is the same node by reference, their flags agree,
		/// their lists have equal length, and each position is Equals or holds a DummyVirtualValue
		/// on both sides.
		/// </summary>
		private class LoopVirtualValuesCacheComparer : IEqualityComparer<(StatementSyntax, IList<IVirtualValue>, bool)>
		{
			private LoopVirtualValuesCacheComparer() { }

			public bool Equals((StatementSyntax, IList<IVirtualValue>, bool) x, (StatementSyntax, IList<IVirtualValue>, bool) y)
			{
				if (!ReferenceEquals(x.Item1, y.Item1) || x.Item3 != y.Item3)
					return false;

				if (x.Item2.Count != y.Item2.Count)
					return false;

				for (var i = 0; i < x.Item2.Count; i++)
				{
					var xVv = x.Item2[i];
					var yVv = y.Item2[i];

					if (xVv is DummyVirtualValue && yVv is DummyVirtualValue)
						continue;

					if (!xVv.Equals(yVv))
						return false;
				}

				return true;
			}

			public int GetHashCode((StatementSyntax, IList<IVirtualValue>, bool) obj)
			{
				// Folds only the values list with XOR, leaving out the statement and the flag; int
				// GetHashCode returns the int itself, so hashes 5 and 3 give 0^5=5, then 5^3=6,
				// and an empty list hashes to 0.
				return obj.Item2.Aggregate(0, (accum, next) => accum.GetHashCode() ^ next.GetHashCode());
			}

			public static LoopVirtualValuesCacheComparer Instance = new LoopVirtualValuesCacheComparer();
		}
	}

	/// <summary>
	/// One frame of invocation evaluation: the method being invoked, the symbols leading to the
	/// current invocation, and the full recursion chain.
	/// </summary>
	public class InvocationStackItem
	{
		public ISymbol InvokingMethod;
		public Stack<ISymbol> StackToCurrentInvocation;
		public List<ISymbol> FullRecursionStack;

		public InvocationStackItem(ISymbol invokingMethod, Stack<ISymbol> stackToCurrentMethod, List<ISymbol> fullRecursionStack)
		{
			InvokingMethod = invokingMethod;
			StackToCurrentInvocation = stackToCurrentMethod;
			FullRecursionStack = fullRecursionStack;
		}

		public override string ToString()
		{
			return InvokingMethod.Name;
		}
	}
}
