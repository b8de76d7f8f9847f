namespace BelraVex.PlogConverter
{
    /// <summary>
    /// How a report is rendered: SrcRoot replaces the source root placeholder "|?|" of the paths;
    /// NoHelp asks for no links to the diagnostics' documentation (this renderer makes none).
    /// </summary>
    public class RenderInfo
    {
        public string SrcRoot { get; set; }
        public bool NoHelp { get; set; }
    }
}
