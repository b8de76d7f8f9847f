/*
 * Declares the exit status flag sets for the credentials and analysis modes, and the interface
 * that resolves a .NET project's reference paths. Each nonzero member is one bit, so several
 * outcomes combine with bitwise OR into one code, and Success is the code with no bit set. Each
 * member's Description attribute holds the readable text for that status. The two enums share bits
 * 2 (GeneralException) and 4 (IncorrectArguments), but bit 1 means bad license info in one and a
 * file crash in the other. A code must therefore be read against the enum of the mode that
 * produced it.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Exit status flags for credentials mode. 1 &gt;&gt; 0 equals 1, so values are distinct bits
    /// that can be combined. Success (0) means no bit is set.
    /// </summary>
    [System.Serializable]
    [System.FlagsAttribute]
    public enum CredentialsRunState
    {
        /// <summary>
        /// Because Success is 0, HasFlag(Success) is true for every value, so test for success with
        /// == instead.
        /// </summary>
        [System.ComponentModel.Description("License information was successfully updated;")]
        Success = 0,

        [System.ComponentModel.Description("Entered license information is not valid;")]
        IncorrectLicenseInfo = 1 >> 0,

        [System.ComponentModel.Description("General (nonspecific) error in the analyzer's operation, a possible handled exception. Usually, this means an error inside the analyzer and is followed by a stack trace. If you encounter this error, please help us improve the analyzer by sending it to us;")]
        GeneralException = 1 << 1,

        /// <summary>
        /// Equals 4, so bad license info together with bad arguments gives 1 | 4 = 5.
        /// </summary>
        [System.ComponentModel.Description("Some of the command line arguments passed to the tool were incorrect;")]
        IncorrectArguments = 1 << 2,
    }

    /// <summary>
    /// Analysis exit status as combinable bit flags. For example, issues found plus a near license
    /// expiry gives 256 | 1024 = 1280.
    /// </summary>
    [System.Serializable]
    [System.FlagsAttribute]
    public enum AnalysisRunState
    {
        /// <summary>
        /// Zero here means no failure bit and no informational bit, so compare with == rather than
        /// testing a bit.
        /// </summary>
        [System.ComponentModel.Description("Analysis was successfully completed, no issues were found in the source code;")]
        Success = 0,

        /// <summary>
        /// 1 &gt;&gt; 0 evaluates to 1, the lowest bit.
        /// </summary>
        [System.ComponentModel.Description("Error (crash) during analysis of some source file(s);")]
        FilesFail = 1 >> 0,

        [System.ComponentModel.Description("General (nonspecific) error in the analyzer's operation, a possible handled exception. Usually, this means an error inside the analyzer and is followed by a stack trace. If you encounter this error, please help us improve the analyzer by sending it to us;")]
        GeneralException = 1 << 1,

        [System.ComponentModel.Description("Some of the command line arguments passed to the tool were incorrect;")]
        IncorrectArguments = 1 << 2,

        /// <summary>
        /// Equals 8; the failure bits that follow double each time, up to 128 for IncorrectLicense.
        /// </summary>
        [System.ComponentModel.Description("Specified project, solution, output log or analyzer settings file were not found;")]
        FileNotFound = 1 << 3,

        [System.ComponentModel.Description("Specified configuration and (or) platform were either not found in a solution file, or does not contain any projects/files to analyze;")]
        IncorrectConfiguration = 1 << 4,

        [System.ComponentModel.Description("Solution file or project is not supported or contains errors;")]
        InvalidSolutionOrProject = 1 << 5,

        [System.ComponentModel.Description("Incorrect extension of analyzed project or solution;")]
        IncorrectExtension = 1 << 6,

        [System.ComponentModel.Description("Incorrect or out-of-date analyzer license;")]
        IncorrectLicense = 1 << 7,

        /// <summary>
        /// Equals 256 and marks found issues rather than a failure; with FilesFail it gives 257.
        /// </summary>
        [System.ComponentModel.Description("Some issues were found in the source code;")]
        AnalysisDiff = 1 << 8,

        [System.ComponentModel.Description("Some issues were encountered while performing message suppression;")]
        SuppressionError = 1 << 9,

        /// <summary>
        /// An informational bit that can accompany an otherwise successful run.
        /// </summary>
        [System.ComponentModel.Description("Indicates that analyzer license will expire in less than a month. This is an information exit status, you can ignore it and continue using the analyzer with the current license;")]
        LicenseRenewal = 1 << 10,

        [System.ComponentModel.Description("The report was filtered by the suppress files and written;")]
        FilteredSuccess = 1 << 11,

        /// <summary>
        /// The highest bit, 4096, so all thirteen flags together give 8191.
        /// </summary>
        [System.ComponentModel.Description("The report's messages were written to the suppress files (suppress-only mode);")]
        SuppressOnly = 1 << 12,
    }

    /// <summary>
    /// Returns the reference paths for a .NET project.
    /// </summary>
    internal interface IReferencesResolver
    {
        /// <summary>
        /// The result is an IEnumerable, so a lazy implementation could redo its work each time a
        /// caller enumerates it.
        /// </summary>
        IEnumerable<string> ResolveReferences(DotNetProjectBox pBox);
    }
}
