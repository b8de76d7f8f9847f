using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// What the renderers share: the report written to the stream they are handed or to the file the
    /// output name template names (template + extension), by default a header and a warning a line,
    /// with the source root put in place of the "|?|" placeholder of the paths.
    /// </summary>
    public abstract class PlogRendererBase : IPlogRenderer
    {
        private const string SrcRootPlaceholder = "|?|";
        private readonly string _outputNameTemplate;

        protected PlogRendererBase(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings, string outputNameTemplate)
        {
            RenderInfo = renderInfo;
            Errors = errors;
            ErrorCodeMappings = errorCodeMappings ?? Enumerable.Empty<ErrorCodeMapping>();
            _outputNameTemplate = outputNameTemplate;
        }

        public abstract string LogExtension { get; }
        public RenderInfo RenderInfo { get; }
        public IEnumerable<ErrorInfoAdapter> Errors { get; }
        public IEnumerable<ErrorCodeMapping> ErrorCodeMappings { get; }
        public event EventHandler<RenderCompleteEventArgs> RenderComplete;

        /// <summary>CWE ids are shown for the CWE mapping; the MISRA, OWASP and AUTOSAR ids are the SAST id.</summary>
        protected bool ShowCwe => ErrorCodeMappings.Contains(ErrorCodeMapping.CWE);
        protected bool ShowSast => ErrorCodeMappings.Any(mapping => mapping != ErrorCodeMapping.CWE);

        protected virtual Encoding Encoding => new UTF8Encoding(false);

        public void Render(Stream writer = null)
        {
            string outputFile = writer == null ? (string.IsNullOrEmpty(_outputNameTemplate) ? "report" : _outputNameTemplate) + LogExtension : null;
            using (var stream = writer ?? File.Create(outputFile))
            using (var text = new StreamWriter(stream, Encoding))
            {
                Write(text);
            }

            RenderComplete?.Invoke(this, new RenderCompleteEventArgs(outputFile));
        }

        protected virtual void Write(TextWriter writer)
        {
            WriteHeader(writer);
            foreach (var error in Errors)
                WriteError(writer, error.ErrorInfo, FileNameOf(error.ErrorInfo));
        }

        /// <summary>The warning's file, the source root in place of the placeholder.</summary>
        protected string FileNameOf(ErrorInfo info)
        {
            return info.FileName?.Replace(SrcRootPlaceholder, RenderInfo?.SrcRoot ?? SrcRootPlaceholder);
        }

        protected virtual void WriteHeader(TextWriter writer)
        {
        }

        protected virtual void WriteError(TextWriter writer, ErrorInfo info, string fileName)
        {
        }
    }
}
