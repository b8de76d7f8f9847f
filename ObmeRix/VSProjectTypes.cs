/*
 * Uppercase GUID strings without braces, one per constant; an exact string comparison against
 * braced or lowercase forms would not match them.
 */
namespace BelraVex.ObmeRix {

    public class VSProjectTypes {
        public const string VCpp = "8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942";
        public const string VSc = "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC";
        public const string VScCore = "9A19103F-16F7-4668-BE54-9A1E7A4F7556";
        public const string SolFolder = "2150E333-8FDC-42A3-9474-1A3956D46DE8";
        public const string ICpp = "EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9";
        public const string MiscFiles = "66A2671D-8FB5-11D2-AA7E-00C04F688DDE";
		public const string SolutionItems = "66A26720-8FB5-11D2-AA7E-00C04F688DDE";
	}

}
