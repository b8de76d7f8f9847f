/*
 * An exception that signals invalid project configuration with a message.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    public class InvalidProjectConfigurationException : Exception
    {
        public InvalidProjectConfigurationException(string message) : base(message)
        {
        }
    }
}
