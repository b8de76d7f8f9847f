using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Renders the warnings into the output folder: index.html, the HTML renderer's table with each
    /// warning's file and line a link to its line on the page of that file (sources/N.html, a page a
    /// file), where the lines are numbered and each warned line is followed by its codes and messages.
    /// </summary>
    public class FullHtmlPlogRenderer : HtmlPlogRenderer
    {
        private const string SourcesFolder = "sources";
        private readonly string _outputDir;
        private readonly Dictionary<string, string> _pages = new Dictionary<string, string>();

        public FullHtmlPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
            : base(renderInfo, errors, errorCodeMappings, Path.Combine(OutputDirOf(outputNameTemplate), "index"))
        {
            _outputDir = OutputDirOf(outputNameTemplate);
            // The folder and its sources subfolder, before Render creates index.html in it.
            Directory.CreateDirectory(Path.Combine(_outputDir, SourcesFolder));
        }

        /// <summary>The folder of the output name template: the folder the converter is given.</summary>
        private static string OutputDirOf(string outputNameTemplate)
        {
            return Path.GetDirectoryName(Path.GetFullPath(string.IsNullOrEmpty(outputNameTemplate) ? "report" : outputNameTemplate));
        }

        protected override void Write(TextWriter writer)
        {
            foreach (var file in Errors.Select(error => FileNameOf(error.ErrorInfo)).Where(file => !string.IsNullOrEmpty(file)).Distinct())
                _pages[file] = SourcesFolder + "/" + (_pages.Count + 1) + ".html";

            base.Write(writer);

            foreach (var page in _pages)
                File.WriteAllText(Path.Combine(_outputDir, page.Value), SourcePage(page.Key), Encoding);
        }

        protected override string FileAndLineCells(ErrorInfo info, string fileName)
        {
            if (fileName == null || !_pages.TryGetValue(fileName, out var page))
                return base.FileAndLineCells(info, fileName);

            string link = "<td><a href=\"" + page + "#L" + info.LineNumber + "\">";
            return link + WebUtility.HtmlEncode(fileName) + "</a></td>"
                + link + (info.LineNumber > 0 ? info.LineNumber.ToString() : string.Empty) + "</a></td>";
        }

        /// <summary>The file's lines, numbered, each warned line followed by its warnings; or that it cannot be read.</summary>
        private string SourcePage(string file)
        {
            var page = Page(file).AppendLine("<h3>" + WebUtility.HtmlEncode(file) + "</h3>");
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch (Exception e)
            {
                return page.AppendLine("<p>The file cannot be read: " + WebUtility.HtmlEncode(e.Message) + "</p>").Append("</body></html>").ToString();
            }

            var warnings = Errors.Select(error => error.ErrorInfo).Where(info => FileNameOf(info) == file).ToLookup(info => info.LineNumber);
            int width = lines.Length.ToString().Length;
            page.AppendLine("<pre>");
            for (int line = 1; line <= lines.Length; line++)
            {
                page.Append("<a id=\"L" + line + "\"></a>" + line.ToString().PadLeft(width) + "  ").AppendLine(WebUtility.HtmlEncode(lines[line - 1]));
                foreach (var info in warnings[line])
                    page.AppendLine("<b>" + new string(' ', width) + "  " + WebUtility.HtmlEncode(info.ErrorCode + ": " + info.Message) + "</b>");
            }

            return page.AppendLine("</pre>").Append("</body></html>").ToString();
        }
    }
}
