using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Renders the warnings as CSV for Excel: a header, then a row per warning with its file, line,
    /// code, level and message, and the CWE and SAST ids as the mappings ask.
    /// </summary>
    public class CsvPlogRenderer : PlogRendererBase
    {
        public CsvPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
            : base(renderInfo, errors, errorCodeMappings, outputNameTemplate)
        {
        }

        public override string LogExtension => ".csv";

        /// <summary>UTF-8 with its byte order mark, which Excel reads it by.</summary>
        protected override Encoding Encoding => new UTF8Encoding(true);

        protected override void WriteHeader(TextWriter writer)
        {
            writer.WriteLine("File,Line,Code,Level,Message" + (ShowCwe ? ",CWE" : string.Empty) + (ShowSast ? ",SAST" : string.Empty));
        }

        protected override void WriteError(TextWriter writer, ErrorInfo info, string fileName)
        {
            var fields = new List<string> { fileName, info.LineNumber.ToString(), info.ErrorCode, info.Level.ToString(), info.Message };
            if (ShowCwe)
                fields.Add(info.ToCWEString());
            if (ShowSast)
                fields.Add(info.SastId);
            writer.WriteLine(string.Join(",", fields.Select(Field)));
        }

        /// <summary>
        /// A field in quotes, its quotes doubled, where it holds a comma, a quote or a line break.
        /// </summary>
        private static string Field(string text)
        {
            text = text ?? string.Empty;
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
