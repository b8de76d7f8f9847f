namespace BelraVex.ObmeRix.Core.VirtualValues
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using BelraVex.ObmeRix.Analyzer.Core;
    using BelraVex.ObmeRix.Analyzer.Core.Utils;
    using BelraVex.ObmeRix.Analyzer.Core.Walkers;

    /// <summary>
    /// A per-walker memo of the virtual values computed for full-expression DataFlow queries.
    /// Only queries on containers visited by the owning walker are cached, and the entries
    /// are dropped when the outermost rules scope of that walker ends. The current cache is
    /// thread-static.
    /// </summary>
    public sealed class DataFlowQueryCache
    {
        public enum ValueKind : byte
        {
            Reference = 0,
            Integer = 1,
            String = 2,
            Boolean = 3
        }

        /// <summary>
        /// Disabled with EVBENOR_DATAFLOW_CACHE=0.
        /// </summary>
        public static bool Enabled { get; } =
            Environment.GetEnvironmentVariable("EVBENOR_DATAFLOW_CACHE") != "0";

        /// <summary>
        /// Re-computes cached results and logs every divergence to `EVBENOR_DATAFLOW_CACHE_STATS`.
        /// <para>Limitation of this diagnostic mode: a hit is replaced by the fresh value, but
        /// the divergence is only logged — it reveals cacheable queries whose results were
        /// seen to differ at least once within one run.</para>
        /// </summary>
        private static bool VerifyMode { get; } =
            Environment.GetEnvironmentVariable("EVBENOR_DATAFLOW_CACHE_VERIFY") == "1";

        private static string StatsPath { get; } =
            Environment.GetEnvironmentVariable("EVBENOR_DATAFLOW_CACHE_STATS");

        private static long _requests;
        private static long _hits;
        private static long _mismatches;
        private static readonly object _logLock = new object();

        static DataFlowQueryCache()
        {
            if (!string.IsNullOrEmpty(StatsPath))
            {
                // The totals are written once at process exit, and only when a stats path is set.
                AppDomain.CurrentDomain.ProcessExit += (_, __) =>
                    WriteLog($"requests={_requests} hits={_hits} mismatches={_mismatches}");
            }
        }

        private readonly CSharpRulesWalker _owner;
        private readonly Dictionary<Key, IVirtualValue> _values = new Dictionary<Key, IVirtualValue>();
        /// <summary>
        /// Counts nested EnterRulesScope calls, so entries are cleared only when the outermost
        /// scope ends.
        /// </summary>
        private int _scopeDepth;

        public DataFlowQueryCache(CSharpRulesWalker owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Each thread has its own current cache, so no locking is needed around _values.
        /// </summary>
        [ThreadStatic]
        private static DataFlowQueryCache _current;

        // ------------------------------------------------------------------
        // scope management
        // ------------------------------------------------------------------

        public RulesScope EnterRulesScope()
        {
            var previous = _current;
            _current = this;
            _scopeDepth++;
            return new RulesScope(this, previous);
        }

        /// <summary>
        /// A walker other than the owner must not read or fill this cache. The entries are kept and
        /// become visible again when the scope is disposed; the default scope does nothing.
        /// </summary>
        public static SuspendScope SuspendForForeignWalker(CSharpRulesWalker walker)
        {
            var current = _current;
            if (current == null || ReferenceEquals(current._owner, walker))
                return default;

            _current = null;
            return new SuspendScope(current, clearOnResume: false);
        }

        /// <summary>
        /// Suspends caching entirely. The pending entries are dropped now and again
        /// when the suspension ends.
        /// </summary>
        public static SuspendScope SuspendCurrent()
        {
            var current = _current;
            if (current == null)
                return default;

            // Entries are dropped both now and on resume, so nothing computed before or during the
            // suspension survives it.
            current._values.Clear();
            _current = null;
            return new SuspendScope(current, clearOnResume: true);
        }

        /// <summary>
        /// Clears the pending values of the current cache.
        /// </summary>
        public static void InvalidateCurrent()
        {
            _current?._values.Clear();
        }

        // ------------------------------------------------------------------
        // lookup
        // ------------------------------------------------------------------

        private bool IsOwnContainer(VirtualValuesContainer container)
        {
            // A container belongs to this cache when any of its parent visit infos points to the
            // owning walker.
            var info = container.ParentVisitInfos;
            for (int i = 0; i < info.Count; i++)
                if (ReferenceEquals(info[i].ParentContainer?.Walker, _owner))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns a memoized value for the manager's full-expression queries, or the
        /// freshly computed one, which is then stored unless the analysis was cancelled.
        /// </summary>
        public static T GetOrCompute<T, TState>(
            VirtualValuesContainer container,
            ExpressionSyntax expression,
            ValueKind kind,
            bool analyzeFullExpression,
            bool descendOutOfInvocation,
            bool descendOutOfAssignment,
            bool skipCast,
            CancellationToken cancellationToken,
            TState state,
            Func<TState, T> compute)
            where T : class, IVirtualValue
        {
            var cache = _current;
            // Partial-expression queries, null arguments and foreign containers are computed
            // directly and never stored.
            if (cache == null || !analyzeFullExpression || container == null || expression == null || !cache.IsOwnContainer(container))
                return compute(state);

            // The kind occupies the low bits (0 to 3) and the options use 16, 32 and 64, so no two
            // combinations collide. Example: Integer with skipCast gives 1 | 64 = 65.
            int flags = (byte)kind
                        | (descendOutOfInvocation ? 16 : 0)
                        | (descendOutOfAssignment ? 32 : 0)
                        | (skipCast ? 64 : 0);

            var key = new Key(container, expression, flags);
            // The counters are updated only when stats logging is configured.
            if (StatsPath != null)
                Interlocked.Increment(ref _requests);

            if (cache._values.TryGetValue(key, out var cached))
            {
                if (StatsPath != null)
                    Interlocked.Increment(ref _hits);

                if (!VerifyMode)
                    return (T)cached;

                var fresh = compute(state);
                // Separate computations can hand back the same object, so report only
                // if the cached copy and the fresh one actually diverge.
                if (!ReferenceEquals(fresh, cached) && !fresh.PreciseEquals(cached))
                {
                    Interlocked.Increment(ref _mismatches);
                    WriteLog($"MISMATCH {kind} {expression.SyntaxTree?.FilePath}({expression.GetLineNumber()}) " +
                             $"'{expression}': cached='{cached}' fresh='{fresh}'");
                }

                // In verify mode the fresh value replaces the cached one, so each later hit is
                // compared against the newest result.
                cache._values[key] = fresh;
                return fresh;
            }

            var value = compute(state);
            // Results from a cancelled run may be incomplete, so they are not stored; null results
            // are not stored either.
            if (!cancellationToken.IsCancellationRequested && value != null)
                cache._values[key] = value;

            return value;
        }

        private static void WriteLog(string message)
        {
            if (string.IsNullOrEmpty(StatsPath))
                return;

            lock (_logLock)
            {
                // Only IOException is swallowed; other exceptions, such as access errors, still
                // propagate.
                try
                {
                    File.AppendAllText(StatsPath, message + Environment.NewLine);
                }
                catch (IOException)
                {
                    // Diagnostic output is best-effort; never fail an analysis over it.
                }
            }
        }

        /// <summary>
        /// Containers and expressions are compared by reference, so equal-looking nodes from
        /// another tree never share an entry.
        /// </summary>
        private readonly struct Key : IEquatable<Key>
        {
            private readonly VirtualValuesContainer _container;
            private readonly ExpressionSyntax _expression;
            private readonly int _flags;

            public Key(VirtualValuesContainer container, ExpressionSyntax expression, int flags)
            {
                _container = container;
                _expression = expression;
                _flags = flags;
            }

            public bool Equals(Key other)
                => ReferenceEquals(_container, other._container)
                   && ReferenceEquals(_expression, other._expression)
                   && _flags == other._flags;

            public override bool Equals(object obj)
                => obj is Key key && Equals(key);

            /// <summary>
            /// RuntimeHelpers.GetHashCode gives identity hashes, which match the reference
            /// comparison in Equals.
            /// </summary>
            public override int GetHashCode()
                => unchecked((RuntimeHelpers.GetHashCode(_container) * 397 ^ RuntimeHelpers.GetHashCode(_expression)) * 31 + _flags);
        }

        public readonly struct RulesScope : IDisposable
        {
            private readonly DataFlowQueryCache _cache;
            private readonly DataFlowQueryCache _previous;

            public RulesScope(DataFlowQueryCache cache, DataFlowQueryCache previous)
            {
                _cache = cache;
                _previous = previous;
            }

            public void Dispose()
            {
                // A default scope holds no cache, so disposing it does nothing.
                if (_cache == null)
                    return;

                var cache = _cache;
                if (--cache._scopeDepth == 0)
                    cache._values.Clear();

                // The previous cache is restored even when entries remain, which lets scopes of
                // different walkers nest.
                _current = _previous;
            }
        }

        public readonly struct SuspendScope : IDisposable
        {
            private readonly DataFlowQueryCache _suspended;
            private readonly bool _clearOnResume;

            public SuspendScope(DataFlowQueryCache suspended, bool clearOnResume)
            {
                _suspended = suspended;
                _clearOnResume = clearOnResume;
            }

            public void Dispose()
            {
                if (_suspended == null)
                    return;

                if (_clearOnResume)
                    _suspended._values.Clear();

                _current = _suspended;
            }
        }
    }
}
