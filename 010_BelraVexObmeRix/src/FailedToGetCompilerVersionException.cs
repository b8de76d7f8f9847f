/*
 * Exception that carries only a message, handed to the base Exception.
 */
using System;

namespace BelraVex.ObmeRix
{
    public class FailedToGetCompilerVersionException : Exception
    {
        public FailedToGetCompilerVersionException(string message) : base(message)
        {
        }
    }
}
