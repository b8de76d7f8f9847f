using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The suppress-file test the report window's suppress commands filter paths with
    /// (ProcessSelectedMessages: paths.Where(errorInfo.ContainesSuppressFilePath, comparer)).
    /// </summary>
    internal static class ErrorInfoSuppressFilesExtensions
    {
        /// <summary>
        /// Whether the suppress file at the path holds the message, as the message base's
        /// inter-project cache records it (the paths of the files loaded that hold it).
        /// </summary>
        public static bool ContainesSuppressFilePath(this ErrorInfo errorInfo, string suppressFilePath, IEqualityComparer<string> comparer)
        {
            return ProcessingEngine.RetiredMessageBase.GetSuppressFilesForMessageFromInterProjectCache(errorInfo).Contains(suppressFilePath, comparer);
        }

        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, IEqualityComparer<T>, bool> predicate, IEqualityComparer<T> comparer)
        {
            return source.Where(item => predicate(item, comparer));
        }
    }
}
