using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Equality and hashing are both delegated; the two functions must agree, or hash-based
    /// collections will miss equal items.
    /// </summary>
    internal class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        Func<T, T, bool> _equalsPredicate;
        Func<T, int> _hashCodePredicate;

        internal GenericEqualityComparer(Func<T, T, bool> equalsPredicate, Func<T, int> hashCodePredicate)
        {
            _equalsPredicate = equalsPredicate;
            _hashCodePredicate = hashCodePredicate;
        }

        public bool Equals(T x, T y) => _equalsPredicate(x, y);

        public int GetHashCode(T obj) => _hashCodePredicate(obj);
    }

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Returns null both for a null source and when no item matches, so callers must check for
        /// null rather than for an empty list.
        /// </summary>
        public static List<T>? WhereOrNull<T>(this List<T>? source, Func<T, bool> predicate)
        {
            if (source == null)
            {
                return null;
            }
            List<T>? builder = null;
            foreach(T item in source)
            {
                if (predicate(item))
                {
                    builder ??= new List<T>();
                    builder.Add(item);
                }
            }

            return builder;
        }

        /// <summary>
        /// A null source returns null despite the name; only a non-null source with no match yields
        /// an empty sequence.
        /// </summary>
        public static IEnumerable<T> WhereOrEmpty<T>(this IEnumerable<T>? source, Func<T, bool> predicate)
        {
            if (source == null)
            {
                return null;
            }

            List<T>? builder = null;
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    builder ??= new List<T>();
                    builder.Add(item);
                }
            }

            return builder ?? Enumerable.Empty<T>();
        }

        public static List<TResult>? SelectOrNull<TSource, TResult>(this IEnumerable<TSource>? source, Func<TSource, TResult> selector)
        {
            // An empty source returns null, not an empty list.
            if (source == null || !source.Any())
            {
                return null;
            }
            List<TResult>? result = new List<TResult>();
            foreach (var item in source)
            {
                var processedItem = selector(item);
                result.Add(processedItem);
            }
            return result;
        }

        public static List<TResult>? SelectOrNull<TSource, TResult>(this List<TSource> source, Func<TSource, TResult> selector)
        {
            if (source == null || !source.Any())
            {
                return null;
            }
            List<TResult>? result = new List<TResult>();
            foreach (var item in source)
            {
                var processedItem = selector(item);
                result.Add(processedItem);
            }
            return result;
        }

        /// <summary>
        /// The cast uses the implicit conversion, so the backing list is iterated directly without
        /// a copy.
        /// </summary>
        public static List<TResult>? WhereAndSelectOrNull<TSource, TResult>(this ListEnumerable<TSource> source, Func<TSource, bool> predicate, Func<TSource, TResult> selector)
            => WhereAndSelectOrNull((List<TSource>)source, predicate, selector);

        public static List<TResult>? WhereAndSelectOrNull<TSource, TResult>(this List<TSource> source, Func<TSource, bool> predicate, Func<TSource, TResult> selector)
        {
            if (source == null)
            {
                return null;
            }
            List<TResult>? builder = null;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    builder ??= new List<TResult>();
                    TResult res = selector(item);
                    builder.Add(res);
                }
            }
            return builder;
        }


        /// <summary>
        /// These overloads enumerate through List&lt;T&gt;.Enumerator, a struct, so LINQ's
        /// interface-based path and its boxing are avoided.
        /// </summary>
        public static T? FirstOrDefault<T>(this ListEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            foreach (var element in source)
            {
                return element;
            }
            // For value types this returns the type's default, e.g. 0 for int, which cannot be
            // told apart from a real first element equal to it.
            return default(T); // default(T) can be null due to T is generic type
        }

        public static T? FirstOrDefault<T>(this ListEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (var element in source)
            {
                if (predicate(element))
                {
                    return element;
                }
            }
            return default(T);
        }

        public static bool Any<TSource>(this ListEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            foreach (TSource element in source)
            {
                return true;
            }
            return false;
        }

        public static bool Any<TSource>(this ListEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (TSource element in source)
            {
                if (predicate(element))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the count of the certain type is more than 'number'.
        /// </summary>
        /// <typeparam name="BaseType">Is the base type</typeparam>
        /// <typeparam name="DerivedType">Is the derived type, if element is of DerivedType then count++.</typeparam>
        /// <param name="list">Is the list</param>
        /// <param name="number">The compare value</param>
        public static bool CountOfTypeGreaterThan<BaseType, DerivedType>(this List<BaseType> list,
                                                                         int number)
                                                                         where DerivedType : BaseType
        {
            // Iteration stops as soon as the count passes number, so with number 2 it returns
            // after the third matching item.
            int i = 0;
            foreach (var item in list)
            {
                if (item is DerivedType)
                {
                    i++;
                    // The count is greater than {number}
                    if (i > number)
                    {
                        return true;
                    }
                }
            }
            // The count is not greater than {number}
            return false;
        }

        /// <summary>
        /// Checks if the count of the certain type is more than 'number'.
        /// </summary>
        /// <typeparam name="DerivedType">The derived type, if element is of DerivedType then count++</typeparam>
        /// <param name="enumerable">The enumerable</param>
        /// <param name="number">The compare value</param>
        public static bool CountOfTypeGreaterThan<DerivedType>(this IEnumerable enumerable, int number)
        {
            int i = 0;
            foreach(var item in enumerable)
            {
                if (item is DerivedType)
                {
                    i++;
                    // The count is greater than {number}
                    if (i > number)
                    {
                        return true;
                    }
                }
            }
            // The count is not greater than {number}
            return false;
        }

        /// <summary>
        /// Checks if count is greater then number.
        /// </summary>
        /// <returns>Returns true if the count of the enumerable type has more &lt;number&gt; elements, otherwise returns false.</returns>
        public static bool CountGreaterThan(this IEnumerable enumerable, int number)
        {
            // A negative number returns true for any non-empty sequence; only the first number + 1
            // items are read.
            int i = 0;
            foreach (var item in enumerable)
            {
                i++;
                // The count is greater than {number}
                if (i > number)
                {
                    return true;
                }
            }
            // The count is not greater than {number}
            return false;
        }

        /// <summary>
        /// Checks if count is equal to number.
        /// </summary>
        /// <returns>Returns true if the count of the enumerable type is equal to <paramref name="number"/> elements, otherwise returns false.</returns>
        public static bool CountEqualTo(this IEnumerable enumerable, int number)
        {
            int i = 0;
            foreach (var item in enumerable)
            {
                i++;
                // The count isn't equal to {number}
                if (i > number)
                {
                    return false;
                }
            }
            // The count is not greater than {number}
            return i == number;
        }
    }

    /// <summary>
    /// Wraps a List&lt;T&gt; so that foreach binds to the struct enumerator; a null backing list
    /// makes every member throw.
    /// </summary>
    public class ListEnumerable<T> : IEnumerable<T>
    {
        private readonly List<T> _backingList;

        public int Count => _backingList.Count;

        public ListEnumerable(List<T> backingList)
        {
            _backingList = backingList;
        }

        public List<T>.Enumerator GetEnumerator() => _backingList.GetEnumerator();

        /// <summary>
        /// The struct enumerator is boxed when reached through the interfaces.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => (IEnumerator<T>)_backingList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => (IEnumerator)_backingList.GetEnumerator();

        public override string ToString() => "Count = " + _backingList.Count.ToString();

        public static implicit operator List<T>(ListEnumerable<T> d) => d._backingList;
    }
}
