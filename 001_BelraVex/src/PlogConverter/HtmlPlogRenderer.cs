using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Renders the warnings as one HTML page: a table captioned MESSAGES with a row per warning,
    /// or "No Messages Generated" when there is none. BlameNotifier puts these pages together
    /// and replaces their caption.
    /// </summary>
    public class HtmlPlogRenderer : IPlogRenderer
    {
        private const string SrcRootPlaceholder = "|?|";
        private readonly string _outputNameTemplate;

        public HtmlPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
        {
            RenderInfo = renderInfo;
            Errors = errors;
            ErrorCodeMappings = errorCodeMappings ?? Enumerable.Empty<ErrorCodeMapping>();
            _outputNameTemplate = outputNameTemplate;
        }

        public string LogExtension => ".html";
        public RenderInfo RenderInfo { get; }
        public IEnumerable<ErrorInfoAdapter> Errors { get; }
        public IEnumerable<ErrorCodeMapping> ErrorCodeMappings { get; }
        public event EventHandler<RenderCompleteEventArgs> RenderComplete;

        /// <summary>
        /// Writes the page to the stream, or without one to the file the output name template
        /// names (template + ".html").
        /// </summary>
        public void Render(Stream writer = null)
        {
            string outputFile = writer == null ? (string.IsNullOrEmpty(_outputNameTemplate) ? "report" : _outputNameTemplate) + LogExtension : null;
            using (var stream = writer ?? File.Create(outputFile))
            using (var html = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                html.Write(RenderPage());
            }

            RenderComplete?.Invoke(this, new RenderCompleteEventArgs(outputFile));
        }

        private string RenderPage()
        {
            var page = new StringBuilder()
                .AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">")
                .AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">")
                .AppendLine("<head>")
                .AppendLine("<title>Messages</title>")
                .AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\"/>")
                .AppendLine("<style type=\"text/css\">")
                .AppendLine("td { padding: 0 6px; vertical-align: top; }")
                .AppendLine("caption { text-align:left; }")
                .AppendLine("</style>")
                .AppendLine("</head>")
                .AppendLine("<body>");

            var errors = Errors.ToList();
            if (errors.Count == 0)
                return page.AppendLine("<h3>No Messages Generated</h3>").Append("</body></html>").ToString();

            // CWE ids have a column of their own; the MISRA, OWASP and AUTOSAR ids are the SAST id.
            var showCwe = ErrorCodeMappings.Contains(ErrorCodeMapping.CWE);
            var showSast = ErrorCodeMappings.Any(mapping => mapping != ErrorCodeMapping.CWE);
            page.AppendLine("<table style=\"width: 100%; font: 12pt normal Century Gothic;\" >")
                .AppendLine("<caption align=\"left\" style=\"font-weight: bold;background: #fff;color: #000;border: none !important;\">MESSAGES</caption>")
                .Append("<tr style=\"background: black; color: white;\"><th>Project</th><th>File</th><th>Line</th><th>Code</th>")
                .Append(showCwe ? "<th>CWE</th>" : string.Empty)
                .Append(showSast ? "<th>SAST</th>" : string.Empty)
                .AppendLine("<th>Message</th></tr>");

            foreach (var error in errors)
            {
                var info = error.ErrorInfo;
                var fileName = info.FileName?.Replace(SrcRootPlaceholder, RenderInfo?.SrcRoot ?? SrcRootPlaceholder);
                page.Append("<tr>")
                    .Append(Cell(info.ProjectNames == null ? string.Empty : string.Join(", ", info.ProjectNames)))
                    .Append(Cell(fileName))
                    .Append(Cell(info.LineNumber > 0 ? info.LineNumber.ToString() : string.Empty))
                    .Append(Cell(info.ErrorCode))
                    .Append(showCwe ? Cell(info.ToCWEString()) : string.Empty)
                    .Append(showSast ? Cell(info.SastId) : string.Empty)
                    .Append(Cell(info.Message))
                    .AppendLine("</tr>");
            }

            return page.AppendLine("</table></body></html>").ToString();
        }

        private static string Cell(string text)
        {
            return "<td>" + WebUtility.HtmlEncode(text ?? string.Empty) + "</td>";
        }
    }
}
