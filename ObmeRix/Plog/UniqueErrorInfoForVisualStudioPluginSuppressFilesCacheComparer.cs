using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Plog
{
    /// <summary>
    /// Matches the warnings of the suppress-files cache of PlogController: two warnings are the same
    /// when their file, line, diagnostic code and message are, whatever projects they belong to.
    /// </summary>
    public sealed class UniqueErrorInfoForVisualStudioPluginSuppressFilesCacheComparer : IEqualityComparer<ErrorInfo>
    {
        public bool Equals(ErrorInfo x, ErrorInfo y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;

            return x.LineNumber == y.LineNumber
                && string.Equals(x.FileName, y.FileName, StringComparison.Ordinal)
                && string.Equals(x.ErrorCode, y.ErrorCode, StringComparison.Ordinal)
                && string.Equals(x.Message, y.Message, StringComparison.Ordinal);
        }

        public int GetHashCode(ErrorInfo obj)
        {
            unchecked
            {
                int hash = obj.LineNumber;
                hash = hash * 31 + (obj.FileName?.GetHashCode() ?? 0);
                hash = hash * 31 + (obj.ErrorCode?.GetHashCode() ?? 0);
                hash = hash * 31 + (obj.Message?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
