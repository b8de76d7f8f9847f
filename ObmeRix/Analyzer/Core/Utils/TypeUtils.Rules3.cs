using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class TypeUtils
    {
        /// <summary>
        /// SpecialType.None, for a user type or no known type, gives false.
        /// </summary>
        public static bool IsStringType(this SpecialType specialType)
        {
            return specialType == SpecialType.System_String;
        }

        public static bool IsBooleanType(this SpecialType specialType)
        {
            return specialType == SpecialType.System_Boolean;
        }
    }
}
