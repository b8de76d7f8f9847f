/*
 * Extension helpers for IDictionary: compare two dictionaries entry by entry, insert or merge a
 * value under a key, fetch or lazily create a value, and take a KeyValuePair apart. They keep no
 * state and act only on the dictionaries passed in.
 */
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    internal static class DictionaryExtensions
    {
        public static bool EqualsByContent<TKey, TValue>(
            this IDictionary<TKey, TValue> first,
            IDictionary<TKey, TValue> second,
            IEqualityComparer<TValue> valueComparer)
        {
            // The same reference, including both being null, counts as equal before any null or
            // count check runs.
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            // A null comparer falls back to TValue's default equality, while keys are looked up
            // with second's own key comparer.
            valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;

            // Equal counts plus every key of first being found in second means the key sets match,
            // so only values are left to compare.
            foreach (var kvp in first)
            {
                if (!second.TryGetValue(kvp.Key, out var secondValue))
                {
                    return false;
                }

                if (!valueComparer.Equals(kvp.Value, secondValue))
                {
                    return false;
                }
            }

            return true;
        }

        public static void AddOrUpdate<TKey, TValue>(
            this IDictionary<TKey, TValue> @this,
            TKey key,
            TValue newValue,
            Action<TValue, TValue> valueUpdater)
        {
            if (@this.ContainsKey(key))
            {
                // The stored entry is never replaced: valueUpdater gets (existing, new) and must
                // fold the new value into the existing one itself.
                valueUpdater(@this[key], newValue);
                return;
            }
            @this.Add(key, newValue);
        }

        public static TValue GetOrAdd<TKey, TValue>(
            this IDictionary<TKey, TValue> @this,
            TKey key,
            Func<TKey, TValue> valueFactory)
        {
            if (@this.ContainsKey(key))
            {
                return @this[key];
            }

            // The factory runs only when the key is missing, and its result is both stored and
            // returned.
            var newValue = valueFactory(key);

            @this.Add(key, newValue);

            return newValue;
        }

        /// <summary>
        /// Lets a pair be taken apart in a foreach (the framework holds no such method).
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
