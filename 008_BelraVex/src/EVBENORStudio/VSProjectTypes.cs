namespace BelraVex.ObmeRix
{
    public class VSProjectTypes
    {
        // https://docs.microsoft.com/en-us/visualstudio/extensibility/internals/project-kind-guid
        // See http://www.mztools.com/articles/2008/MZ2008017.aspx

        // C++ project type. You get it from the Project.Kind property.
        public const string ICpp = "EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9"; 
        /// <summary>
        /// Kind GUIDs are kept without braces, so they have to be compared in that form.
        /// </summary>
        public const string MiscFiles = "66A2671D-8FB5-11D2-AA7E-00C04F688DDE";
        // VS 2013 project file inlcudes this 'Project Type'
        public const string SolutionItems = "66A26720-8FB5-11D2-AA7E-00C04F688DDE";
    }
}
