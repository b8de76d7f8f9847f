/*
 * Holds three project-type GUIDs as uppercase strings without braces, under readable constant
 * names.
 */
namespace BelraVex.ObmeRix
{
    public class VSProjectTypes
    {
        public const string ICpp = "EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9";
        public const string MiscFiles = "66A2671D-8FB5-11D2-AA7E-00C04F688DDE";
        public const string SolutionItems = "66A26720-8FB5-11D2-AA7E-00C04F688DDE";
    }
}
