using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// What the renderers are asked to do: the formats, the level and code filters, the settings
    /// file and the names of the output.
    /// </summary>
    public class ParsedArguments
    {
        public RenderInfo RenderInfo { get; set; }
        public ISet<LogRenderType> RenderTypes { get; set; }
        public ISet<ErrorCodeMapping> ErrorCodeMappings { get; set; }
        public IDictionary<AnalyzerType, ISet<uint>> LevelMap { get; set; }
        public IList<string> DisabledErrorCodes { get; set; }
        public string SettingsPath { get; set; }
        public string OutputNameTemplate { get; set; }
    }
}
