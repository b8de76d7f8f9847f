/*
 * A thread-safe set built on a ConcurrentDictionary whose keys are the members and whose byte
 * values are never read. Add, Remove and Contains map to TryAdd, TryRemove and TryGetValue, so
 * adding a duplicate returns false and concurrent callers need no lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    public class ConcurentSet<T> : ICollection<T>
    {
        private const byte _stub = 0x00;
        private readonly ConcurrentDictionary<T, byte> _concurentDictionary;

        /// <summary>
        /// The comparer decides membership, e.g. a case-insensitive comparer treats "A" and "a" as
        /// a single item.
        /// </summary>
        public ConcurentSet(IEqualityComparer<T> stringComparer)
        {
            _concurentDictionary = new ConcurrentDictionary<T, byte>(stringComparer);
        }

        public bool Add(T item)
        {
            return _concurentDictionary.TryAdd(item, _stub);
        }

        public void Clear()
        {
            _concurentDictionary.Clear();
        }

        public bool Contains(T item)
        {
            return _concurentDictionary.TryGetValue(item, out var _);
        }

        public bool Remove(T item)
        {
            return _concurentDictionary.TryRemove(item, out var _);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // The array needs room for Count items starting at arrayIndex.
            _concurentDictionary.Keys.CopyTo(array, arrayIndex);
        }
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot of the keys, so changes made during iteration are not seen.
            return _concurentDictionary.Keys.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool AddRange(IEnumerable<T> items)
        {
            bool changed = false;
            foreach (var item in items)
            {
                // The non-short-circuit |= still adds every item; e.g. adding {1, 1, 2} to {2}
                // returns true because 1 was new.
                changed |= Add(item);
            }
            return changed;
        }

        public int Count => _concurentDictionary.Count;

        public bool IsReadOnly => false;

        public void Foreach(Action<T> action)
        {
            foreach (var item in this)
            {
                action(item);
            }
        }
    }
}
