using System;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Raised by a renderer when it has written its report; OutputFile is null when it wrote to a
    /// stream it was handed.
    /// </summary>
    public class RenderCompleteEventArgs : EventArgs
    {
        public RenderCompleteEventArgs(string outputFile)
        {
            OutputFile = outputFile;
        }

        public string OutputFile { get; }
    }
}
