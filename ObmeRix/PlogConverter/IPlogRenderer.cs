/*
 * Contract for a log renderer that exposes its extension, errors and code mappings, renders to an
 * optional stream and raises RenderComplete. ErrorCodeMapping lists the standards that error codes
 * can be mapped to.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelraVex.PlogConverter
{
    public interface IPlogRenderer
    {
        string LogExtension { get; }
        RenderInfo RenderInfo { get; }
        IEnumerable<ErrorInfoAdapter> Errors { get; }
        IEnumerable<ErrorCodeMapping> ErrorCodeMappings { get; }
        void Render(Stream writer = null);
        event EventHandler<RenderCompleteEventArgs> RenderComplete;
    }

    public enum ErrorCodeMapping
    {
        CWE,
        MISRA,
        OWASP,
        AUTOSAR
    }
}
