using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Renders the warnings as one HTML page: a table captioned MESSAGES with a row per warning,
    /// or "No Messages Generated" when there is none. BlameNotifier puts these pages together
    /// and replaces their caption.
    /// </summary>
    public class HtmlPlogRenderer : PlogRendererBase
    {
        public HtmlPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
            : base(renderInfo, errors, errorCodeMappings, outputNameTemplate)
        {
        }

        public override string LogExtension => ".html";

        protected override void Write(TextWriter writer)
        {
            // The whole page is built in memory and handed to the writer in one call, so the
            // writer never receives a partial table.
            writer.Write(RenderPage());
        }

        /// <summary>The head of a page and its body's start: the doctype, the title and the style.</summary>
        protected static StringBuilder Page(string title)
        {
            // Only the title is encoded. The rest is fixed markup in XHTML form, which is why
            // empty elements such as meta stay self-closed.
            return new StringBuilder()
                .AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">")
                .AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">")
                .AppendLine("<head>")
                .AppendLine("<title>" + WebUtility.HtmlEncode(title) + "</title>")
                .AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\"/>")
                .AppendLine("<style type=\"text/css\">")
                .AppendLine("td { padding: 0 6px; vertical-align: top; }")
                .AppendLine("caption { text-align:left; }")
                .AppendLine("</style>")
                .AppendLine("</head>")
                .AppendLine("<body>");
        }

        private string RenderPage()
        {
            var page = Page("Messages");

            // Materialized once, so the empty check and the row loop read the same warnings
            // without enumerating Errors twice.
            var errors = Errors.ToList();
            // With no warnings the page gets a heading instead of a table, and the body and html
            // tags are still closed.
            if (errors.Count == 0)
                return page.AppendLine("<h3>No Messages Generated</h3>").Append("</body></html>").ToString();

            page.AppendLine("<table style=\"width: 100%; font: 12pt normal Century Gothic;\" >")
                .AppendLine("<caption align=\"left\" style=\"font-weight: bold;background: #fff;color: #000;border: none !important;\">MESSAGES</caption>")
                .Append("<tr style=\"background: black; color: white;\"><th>Project</th><th>File</th><th>Line</th><th>Code</th>")
                .Append(ShowCwe ? "<th>CWE</th>" : string.Empty)
                .Append(ShowSast ? "<th>SAST</th>" : string.Empty)
                .AppendLine("<th>Message</th></tr>");

            foreach (var error in errors)
            {
                var info = error.ErrorInfo;
                var fileName = FileNameOf(info);
                page.Append("<tr>")
                    .Append(Cell(info.ProjectNames == null ? string.Empty : string.Join(", ", info.ProjectNames)))
                    .Append(FileAndLineCells(info, fileName))
                    .Append(Cell(info.ErrorCode))
                    .Append(ShowCwe ? Cell(info.ToCWEString()) : string.Empty)
                    .Append(ShowSast ? Cell(info.SastId) : string.Empty)
                    .Append(Cell(info.Message))
                    .AppendLine("</tr>");
            }

            return page.AppendLine("</table></body></html>").ToString();
        }

        /// <summary>The warning's File and Line cells.</summary>
        protected virtual string FileAndLineCells(ErrorInfo info, string fileName)
        {
            // Overrides must return exactly two cells to match the File and Line headers. A line
            // number of zero or less leaves the Line cell empty.
            return Cell(fileName) + Cell(info.LineNumber > 0 ? info.LineNumber.ToString() : string.Empty);
        }

        protected static string Cell(string text)
        {
            // Null text gives an empty cell. All text is encoded, so the message a<b is written as
            // a&lt;b.
            return "<td>" + WebUtility.HtmlEncode(text ?? string.Empty) + "</td>";
        }
    }
}
