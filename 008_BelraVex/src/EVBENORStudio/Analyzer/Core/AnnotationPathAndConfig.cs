/*
 * Holds three values that describe a user annotations file: its path, the config type it belongs
 * to and an error message. The constructor sets all three, and they stay publicly settable
 * afterwards.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class AnnotationPathAndConfig
    {
        public string PathToUserAnnotations { get; set; }
        public EVBENORRulesConfig.EVBENORConfigType TypeConfig { get; set; }
        public string ErrorMessage { get; set; }
        public AnnotationPathAndConfig(string pathToUserAnnotations, EVBENORRulesConfig.EVBENORConfigType typeConfig, string errorMessage)
        {
            TypeConfig = typeConfig;
            PathToUserAnnotations = pathToUserAnnotations;
            ErrorMessage = errorMessage;
        }
    }
}
