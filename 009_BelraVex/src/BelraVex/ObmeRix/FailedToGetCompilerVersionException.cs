/*
 * Thrown by GetCompilerVersion when no usable version comes from a compiler's output.
 */
using System;

namespace BelraVex.ObmeRix
{
    public class FailedToGetCompilerVersionException : Exception
    {
        public FailedToGetCompilerVersionException( string message ) : base( message ) { }
    }
}
