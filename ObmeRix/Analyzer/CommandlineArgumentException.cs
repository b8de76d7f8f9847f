/*
 * An exception that carries a command-line error message together with an enum exit code for the
 * caller to return.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    [Serializable]
    class CommandlineArgumentException<TRunState> : Exception where TRunState: struct, Enum, IConvertible
    {
        public TRunState ExitCode { get; }
        public CommandlineArgumentException(string message, TRunState exitCodes) : base(message)
        {
            ExitCode = exitCodes;
        }
    }
}
