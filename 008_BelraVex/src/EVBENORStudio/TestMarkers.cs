/*
 * Defines string constants that each join one shared marker prefix with a distinct numeric suffix
 * and a trailing space, one per named operation; being const, each value is fixed at compile time
 * in any code that uses it.
 */
using System.Linq.Expressions;
using System.ServiceModel.Configuration;


namespace BelraVex.ObmeRix
{
    public class TestMarkers
    {
        public const string CommonTestMarker = "#D118DD8#";

        /// <summary>
        /// Because each marker ends in a space, "-1 " is not a prefix of "-10 ", so the ten markers
        /// stay distinct under prefix matching.
        /// </summary>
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
