/*
 * Keeps one process-wide cursor that cycles through the source positions of a single list row, so
 * repeated requests for the same row step through its positions in turn and wrap around. A row is
 * identified by an integer hash; asking for a different row, or calling Reset, discards the
 * cursor, and the next request starts over.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    internal sealed class CyclicNavigationHistory
    {
        private static readonly CyclicNavigationHistory History = new CyclicNavigationHistory();
        private CyclicNavigationHistory() { }
        internal static CyclicNavigationHistory Instance { get { return History; } }

        /// <summary>
        /// Must stay non-readonly: HistoryPoint is a mutable struct, and a readonly field would be
        /// copied on each access, losing CyclicalPosition's advance.
        /// </summary>
        private HistoryPoint _historyPoint = HistoryPoint.Empty;

        /// <summary>
        /// For a new row the cursor starts at currentPosition's index, or 0 if it is not found, and
        /// the list is captured then; later calls for the same hash reuse that list. Example: three
        /// positions with the current one at index 1 return indexes 1, 2, 0, 1 on successive calls.
        /// </summary>
        internal SourceFilePosition GetNextPosition(int rowHash, SourceFilePosition currentPosition, SourceFilePositions positions)
        {
            if (_historyPoint == HistoryPoint.Empty ||
                _historyPoint.RowHash != rowHash)
            {
                var positionIndex = positions.IndexOf(currentPosition);
                var lastIndex = (positionIndex < 0) ? 0 : positionIndex;
                _historyPoint = new HistoryPoint(rowHash, positions, lastIndex);
            }

            return _historyPoint.CyclicalPosition;
        }

        internal void Reset()
        {
            _historyPoint = HistoryPoint.Empty;
        }

        /// <summary>
        /// Returns -1, the hash of Empty, after Reset or before any navigation.
        /// </summary>
        public int LastSelectedHashCode { get { return _historyPoint.RowHash; } }
        
        public readonly int[] StopKeys = new[] { 33, 34, 35, 36, 38, 40 };

        struct HistoryPoint: IEquatable<HistoryPoint>
        {
            private static readonly HistoryPoint DegeneratePoint
                = new HistoryPoint(-1, null, 0);

            private readonly int _rowHash;
            private readonly SourceFilePositions _positions;
            private int _lastNavigationIndex;

            public static HistoryPoint Empty { get { return DegeneratePoint; } }

            internal HistoryPoint(int rowHash,
                SourceFilePositions positions,
                int lastNavigationIndex)
            {
                _rowHash = rowHash;
                _positions = positions;
                _lastNavigationIndex = lastNavigationIndex;
            }

            internal SourceFilePosition CyclicalPosition
            {
                get
                {
                    var index = _lastNavigationIndex;
                    _lastNavigationIndex = (_lastNavigationIndex == _positions.Count - 1) ? 0 : _lastNavigationIndex + 1;
                    return _positions[index];
                }
            }

            public int RowHash
            {
                get { return _rowHash; }
            }

            /// <summary>
            /// Equality looks only at the row hash, which is how GetNextPosition tells whether the
            /// same row is asked for again.
            /// </summary>
            public bool Equals(HistoryPoint other)
            {
                return _rowHash == other._rowHash;
            }

            public override bool Equals(object obj)
            {
                return obj != null && (obj is HistoryPoint && Equals((HistoryPoint) obj));
            }

            public override int GetHashCode()
            {
                return _rowHash;
            }

            public static bool operator ==(HistoryPoint left, HistoryPoint right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(HistoryPoint left, HistoryPoint right)
            {
                return !left.Equals(right);
            }
        }
    }
}
