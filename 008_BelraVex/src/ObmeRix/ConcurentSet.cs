/*
 * Keeps a thread-safe set by storing each item as a key of a ConcurrentDictionary whose values
 * carry no meaning. Each set operation maps to one dictionary call, and which items count as
 * duplicates follows the comparer given at construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    public class ConcurentSet<T> : ICollection<T>
    {
        /// <summary>
        /// Every key gets this same value; only the keys matter.
        /// </summary>
        private const byte _stub = 0;

        public ConcurentSet(IEqualityComparer<T> stringComparer)
        {
            _concurentDictionary = new ConcurrentDictionary<T, byte>(stringComparer);
        }

        public int Count => _concurentDictionary.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// Returns false, leaving the set unchanged, when an equal item is already present.
        /// </summary>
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
            return _concurentDictionary.TryGetValue(item, out _);
        }

        public bool Remove(T item)
        {
            return _concurentDictionary.TryRemove(item, out _);
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _concurentDictionary.Keys.CopyTo(array, arrayIndex);
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return _concurentDictionary.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// True when at least one item was new: adding {a, b} to a set holding a gives true, and an
        /// empty sequence gives false.
        /// </summary>
        public bool AddRange(IEnumerable<T> items)
        {
            var flag = false;

            foreach (var item in items)
            {
                flag |= Add(item);
            }

            return flag;
        }

        public void Foreach(Action<T> action)
        {
            foreach (var item in this) action(item);
        }

        private readonly ConcurrentDictionary<T, byte> _concurentDictionary;
    }
}
