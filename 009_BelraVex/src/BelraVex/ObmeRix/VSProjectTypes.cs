namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Project-type GUIDs written without braces. Compare against them in that same form.
    /// </summary>
    public class VSProjectTypes
    {
        //guid Для C-проектов
        public const string ICpp = @"EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9";

        //Guid для типа проектов Miscellaneous Files
        public const string MiscFiles = @"66A2671D-8FB5-11D2-AA7E-00C04F688DDE";

        //Guid для типа проектов Solution Items
        public const string SolutionItems = @"66A26720-8FB5-11D2-AA7E-00C04F688DDE";
    }
}
