/*
 * Holds a path to user annotations together with a PVSRulesConfig config type and an error
 * message; the constructor sets all three, and all stay settable afterwards.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class AnnotationPathAndConfig
	{
		public string PathToUserAnnotations { get; set; }
		public PVSRulesConfig.PVSConfigType TypeConfig { get; set; }
		public string ErrorMessage { get; set; }

		public AnnotationPathAndConfig(string pathToUserAnnotations, PVSRulesConfig.PVSConfigType typeConfig, string errorMessage)
		{
			TypeConfig = typeConfig;
			PathToUserAnnotations = pathToUserAnnotations;
			ErrorMessage = errorMessage;
		}
	}
}
