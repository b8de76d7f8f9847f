/*
 * Searches an exception's inner exceptions for a given type: one helper follows the single
 * InnerException chain recursively, and the other scans an AggregateException's direct inner list.
 */
using System;
using System.Linq;

namespace BelraVex.ObmeRix
{
    internal static class ExceptionExtensions
    {
        internal static bool AnyOfInnerExceptions<T>(this Exception e)
        {
            var innerException = e?.InnerException;

            // Only inner exceptions are tested, never e itself, and the recursion stops at the
            // first null InnerException.
            return innerException != null && 
                (innerException is T || innerException.AnyOfInnerExceptions<T>());
        }

        internal static T FirstInnerException<T>(this AggregateException e, Func<T, bool> predicate)
            where T : Exception => e.InnerExceptions?.OfType<T>().FirstOrDefault(predicate);
    }
}
