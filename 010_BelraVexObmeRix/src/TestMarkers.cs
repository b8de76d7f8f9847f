/*
 * Defines string constants that all begin with CommonTestMarker, followed by a hyphen, a number
 * from 1 to 10 and a trailing space, so each value is distinct yet shares one searchable prefix.
 */
namespace BelraVex.ObmeRix
{
    public class TestMarkers
    {
        /// <summary>
        /// The prefix every marker below is built from; changing it changes all ten values.
        /// </summary>
        public const string CommonTestMarker = "#D118DD8#";
        public const string EnumHierarchyItemsFlat = CommonTestMarker + "-1 ";
        public const string WalkSolutionFolders = CommonTestMarker + "-2 ";
        public const string NormalizePath = CommonTestMarker + "-3 ";
        public const string GenerateCompilerCommandLine = CommonTestMarker + "-4 ";
        public const string ProcessAnalyzerOutput = CommonTestMarker + "-5 ";
        public const string SplitDirectoriesOrFiles = CommonTestMarker + "-6 ";
        public const string NeedExcludeFileByFileAndDirMasks = CommonTestMarker + "-7 ";
        public const string VCToolsetIsSupported = CommonTestMarker + "-8 ";
        public const string ProcessFiles = CommonTestMarker + "-9 ";
        public const string TransformCommandLine_VCPPtoCLan = CommonTestMarker + "-10 ";
    }
}
