using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using CommandLine;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// The arguments the report window's Save As passes (DynamicErrorListControl.RunPlogConverter):
    /// -t Txt|Csv|Html|FullHtml -o folder [-r source tree root] [-m CWE,MISRA,OWASP,AUTOSAR] report.plog
    /// </summary>
    internal class CmdOptions
    {
        [Option('t', "renderTypes", Required = true, Separator = ',', HelpText = "The formats to write, comma-separated: Txt, Csv, Html, FullHtml (index.html and a page a source file).")]
        public IEnumerable<LogRenderType> RenderTypes { get; set; }

        [Option('o', "outputDir", Required = true, HelpText = "The folder to write to: each output is named after the report plus its format's extension (report.plog.txt).")]
        public string OutputDir { get; set; }

        [Option('r', "srcRoot", HelpText = "The source tree root, put in place of the |?| that starts the report's relative paths.")]
        public string SrcRoot { get; set; }

        // One comma-separated value, split here: a sequence option would also take the report path after it.
        [Option('m', "errorCodeMapping", HelpText = "The ids shown beside each warning's code, comma-separated: CWE, and MISRA, OWASP, AUTOSAR (the SAST id).")]
        public string ErrorCodeMappings { get; set; }

        [Value(0, MetaName = "report", Required = true, HelpText = "The report (.plog) to convert.")]
        public string PlogPath { get; set; }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            return Parser.Default.ParseArguments<CmdOptions>(args).MapResult(Convert, errors => 1);
        }

        /// <summary>
        /// Reads the report's warnings into the report table, as the viewer does, and writes one
        /// output per asked format. The exit code is the logger's error code.
        /// </summary>
        private static int Convert(CmdOptions options)
        {
            ILogger logger = new DefaultLogger();
            IEnumerable<ErrorInfoAdapter> errors;
            try
            {
                errors = Utils.GetErrors(options.PlogPath, out _);
            }
            catch (Exception e)
            {
                logger.LogError($"Cannot read the report {options.PlogPath}: {e.Message}");
                return 1;
            }

            var parsedArgs = new ParsedArguments
            {
                RenderInfo = new RenderInfo { SrcRoot = options.SrcRoot ?? "|?|" },
                RenderTypes = new HashSet<LogRenderType>(options.RenderTypes),
                ErrorCodeMappings = new HashSet<ErrorCodeMapping>((options.ErrorCodeMappings ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => (ErrorCodeMapping)Enum.Parse(typeof(ErrorCodeMapping), id, true))),
                OutputNameTemplate = Path.Combine(options.OutputDir, Path.GetFileName(options.PlogPath))
            };
            var factory = new PlogRenderFactory(parsedArgs, errors, logger);
            foreach (var renderType in parsedArgs.RenderTypes)
            {
                try
                {
                    factory.GetRenderService(renderType, (sender, e) => logger.Log("Written: " + e.OutputFile)).Render();
                }
                catch (NotSupportedException e)
                {
                    logger.LogError(e.Message);
                    logger.ErrorCode = 1;
                }
            }
            return logger.ErrorCode;
        }
    }
}
