/*
 * String constants that each begin with the CommonTestMarker text, followed by a dash, a number
 * from 1 to 10 and a trailing space, one per named operation.
 */
namespace BelraVex.ObmeRix {

    public class TestMarkers {
        /// <summary>
        /// Every other constant starts with this prefix, so a search for it alone matches any of
        /// them.
        /// </summary>
        public const string CommonTestMarker = "#D118DD8#";
        public const string EnumHierarchyItemsFlat = "#D118DD8#-1 ";
        public const string WalkSolutionFolders = "#D118DD8#-2 ";
        public const string NormalizePath = "#D118DD8#-3 ";
        public const string GenerateCompilerCommandLine = "#D118DD8#-4 ";
        public const string ProcessAnalyzerOutput = "#D118DD8#-5 ";
        public const string SplitDirectoriesOrFiles = "#D118DD8#-6 ";
        public const string NeedExcludeFileByFileAndDirMasks = "#D118DD8#-7 ";
        public const string VCToolsetIsSupported = "#D118DD8#-8 ";
        public const string ProcessFiles = "#D118DD8#-9 ";
        public const string TransformCommandLine_VCPPtoCLan = "#D118DD8#-10 ";
    }

}
