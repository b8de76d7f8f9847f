/*
 * Serializable exception that pairs a message with an AnalysisRunState value, exposed as ExitCode.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    [Serializable]
    internal class CommandlineArgumentException : Exception
    {
        public CommandlineArgumentException(string message, AnalysisRunState exitCodes)
            : base(message)
        {
            ExitCode = exitCodes;
        }

        public AnalysisRunState ExitCode { get; }
    }
}
