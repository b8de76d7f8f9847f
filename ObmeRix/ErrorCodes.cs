namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The codes the project parsers give the warnings they append about a whole project.
    /// </summary>
    internal static class ErrorCodes
    {
        /// <summary>
        /// The number a warning that has no place in a file carries.
        /// </summary>
        public const int NoErrorCode = 0;

        public static class Warnings
        {
            public const string WorkingOnly_V010 = "V010";
        }
    }
}
