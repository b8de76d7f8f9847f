/*
 * Keeps a linear history of items with a cursor that starts at -1 for empty, much like back and
 * forward navigation. PushNew drops every item after the cursor and then appends, and the two move
 * methods step the cursor back and forth. Every change of the cursor goes through CurrentPosition,
 * so PositionChanged fires once per push or move.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Standalone {
    public class DisplaceableQueue<T> {
        int _currentPosition = -1;
        private int CurrentPosition { get { return _currentPosition; } set {
            _currentPosition = value;
            OnPositionChanged();
        }}

        readonly List<T> _positions = new List<T>();

        public event PositionChangedEventHandler PositionChanged;
        void OnPositionChanged() {
            PositionChangedEventHandler handler = PositionChanged;
            if (handler != null)
                handler(this, new PositionChangedEventArgs(CurrentPosition));
        }

        public T GetCurrent() {
            if (CurrentPosition >= 0)
                return _positions[CurrentPosition];
            return default(T);
        }

        public void PushNew(T position) {
            // Truncates the forward tail first. For example, items [a,b,c] with the cursor at 0
            // become [a], so the new item lands right after the current one at index 1.
            if (CurrentPosition < _positions.Count - 1)
                _positions.RemoveRange(CurrentPosition + 1, _positions.Count - CurrentPosition - 1);

            _positions.Add(position);
            CurrentPosition++;
        }

        
        public bool IsLastItem { get { return CurrentPosition == _positions.Count - 1; } }
        /// <summary>
        /// Also true when empty, since the cursor is then -1.
        /// </summary>
        public bool IsFirstItem { get { return CurrentPosition <= 0; } }

        /// <summary>
        /// Moves only when an item exists after the cursor; otherwise the cursor stays put and
        /// default(T) is returned.
        /// </summary>
        public T MoveToNextItem(int step = 1) {
            if (CurrentPosition < _positions.Count - 1) {
                CurrentPosition += step;
                return _positions[CurrentPosition];
            }

            return default(T);
        }
        public T MoveToPrevItem(int step = 1) {
            if (CurrentPosition > 0) {
                CurrentPosition -= step;
                return _positions[CurrentPosition];
            }

            return default(T);
        }
        
        public List<T> GetRemainingItems() {
            if (CurrentPosition >= 0 && !IsLastItem)
                return _positions.GetRange(CurrentPosition + 1, _positions.Count - CurrentPosition - 1);
            return new List<T>();
        }
        /// <summary>
        /// Returns the items before the cursor, oldest first. With the cursor at 2 this is items 0
        /// and 1.
        /// </summary>
        public List<T> GetPreviousItems() {
            if (!IsFirstItem)
                return _positions.GetRange(0, CurrentPosition);
            return new List<T>();
        }
    }
}
