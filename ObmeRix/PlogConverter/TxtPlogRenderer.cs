using System.Collections.Generic;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Renders the warnings as plain text, a line per warning:
    /// "file(line): code level N CWE-x SAST: message", the CWE and SAST ids as the mappings ask.
    /// </summary>
    public class TxtPlogRenderer : PlogRendererBase
    {
        public TxtPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
            : base(renderInfo, errors, errorCodeMappings, outputNameTemplate)
        {
        }

        public override string LogExtension => ".txt";

        protected override void WriteError(TextWriter writer, ErrorInfo info, string fileName)
        {
            var ids = (ShowCwe && !string.IsNullOrEmpty(info.ToCWEString()) ? " " + info.ToCWEString() : string.Empty)
                + (ShowSast && !string.IsNullOrEmpty(info.SastId) ? " " + info.SastId : string.Empty);
            writer.WriteLine($"{fileName}({info.LineNumber}): {info.ErrorCode} level {info.Level}{ids}: {info.Message}");
        }
    }
}
