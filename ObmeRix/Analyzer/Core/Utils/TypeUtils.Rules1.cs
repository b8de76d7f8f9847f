using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class TypeUtils
    {
        /// <summary>
        /// Check that type is string type; a missing SpecialType is not.
        /// </summary>
        public static bool IsStringType(SpecialType? specialType)
        {
            return specialType.HasValue && IsStringType(specialType.Value);
        }
    }
}
