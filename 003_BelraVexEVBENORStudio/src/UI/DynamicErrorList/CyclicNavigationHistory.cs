/*
 * A single shared instance remembers one row, identified by an integer hash, together with that
 * row's list of source positions and a cursor into it. Repeated requests for the same row walk the
 * list and wrap back to the start. A request for a different hash, or the first one after Reset,
 * rebuilds the cursor at the current position's index. The cursor lives in a mutable struct held
 * in a non-readonly field, so reading the position advances the stored state in place.
 */
using BelraVex.ObmeRix.CommonTypes;
using System;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    internal sealed class CyclicNavigationHistory
    {
        // нажатие кнопок [Home], [End], [PageUp], [PageDown], [UpArrow], [DownArrow]
        // оборвут цикл, закольцованной серии переходов
        public readonly int[] StopKeys = { 33, 34, 35, 36, 38, 40 };

        /// <summary>
        /// Begins as Empty, so the first GetNextPosition call always builds a fresh point.
        /// </summary>
        private HistoryPoint _historyPoint = HistoryPoint.Empty;

        /// <summary>
        /// With the constructor private, the static field below is the only object and Instance
        /// always returns it.
        /// </summary>
        private CyclicNavigationHistory()
        { }

        private static readonly CyclicNavigationHistory History = new CyclicNavigationHistory();

        internal static CyclicNavigationHistory Instance
        {
            get { return History; }
        }

        /// <summary>
        /// Example: positions [A, B, C] with current B gives start index 1, so calls with the same
        /// hash return B, C, A, B in turn. A current position missing from the list starts the
        /// cycle at A.
        /// </summary>
        internal SourceFilePosition GetNextPosition(int rowHash, SourceFilePosition currentPosition,
                                                    SourceFilePositions positions)
        {
            // HistoryPoint equality compares only row hashes, so a row hash of -1 also matches
            // Empty. Every call for that hash rebuilds the point and returns the starting
            // position.
            if (_historyPoint == HistoryPoint.Empty || _historyPoint.RowHash != rowHash)
            {
                var firstIndex = positions.IndexOf(currentPosition);

                var index = firstIndex < 0 ? 0 : firstIndex;
                _historyPoint = new HistoryPoint(rowHash, positions, index);
            }

            // This works only because _historyPoint is a writable field: the getter's index change
            // lands in the field itself, and a readonly field or a copied local would never
            // advance.
            return _historyPoint.CyclicalPosition;
        }

        /// <summary>
        /// The next call rebuilds the cycle even for the same row, restarting at the current
        /// position.
        /// </summary>
        internal void Reset()
        {
            _historyPoint = HistoryPoint.Empty;
        }

        /// <summary>
        /// Reads -1 before any navigation and after Reset.
        /// </summary>
        public int LastSelectedHashCode
        {
            get { return _historyPoint.RowHash; }
        }

        private struct HistoryPoint : IEquatable<HistoryPoint>
        {
            private readonly int _rowHash;
            private readonly SourceFilePositions _positions;

            /// <summary>
            /// Index of the position to hand out next, and the only field that changes after
            /// construction.
            /// </summary>
            private int _lastNavigationIndex;

            internal HistoryPoint(int rowHash, SourceFilePositions positions, int lastNavigationIndex)
            {
                _rowHash = rowHash;
                _positions = positions;
                _lastNavigationIndex = lastNavigationIndex;
            }

            /// <summary>
            /// Has hash -1 and no position list. GetNextPosition always replaces it before reading
            /// a position, so its null list is never indexed there.
            /// </summary>
            private static readonly HistoryPoint DegeneratePoint = new HistoryPoint(-1, null, 0);

            public static HistoryPoint Empty
            {
                get
                {
                    return DegeneratePoint;
                }
            }

            /// <summary>
            /// Returns the stored index, then advances it, wrapping from Count - 1 to 0. With three
            /// positions the returned indexes run 0, 1, 2, 0.
            /// </summary>
            internal SourceFilePosition CyclicalPosition
            {
                get
                {
                    var currentIndex = _lastNavigationIndex;
                    _lastNavigationIndex = _lastNavigationIndex == _positions.Count - 1
                                               ? 0
                                               : _lastNavigationIndex + 1;
                    return _positions[currentIndex];
                }
            }

            public int RowHash
            {
                get { return _rowHash; }
            }

            /// <summary>
            /// Identity is the row hash alone; the position list and cursor are ignored.
            /// </summary>
            public bool Equals(HistoryPoint other)
            {
                return _rowHash == other._rowHash;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                    return false;
                return obj is HistoryPoint && Equals((HistoryPoint)obj);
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
