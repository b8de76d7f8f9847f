/*
 * Event data carrying one error message, set at construction and exposed read-only to handlers.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    public class ErrorEncounteredEventArgs : EventArgs 
    {
        private readonly string _errorMessage;

        public ErrorEncounteredEventArgs(string message)
        {
            _errorMessage = message;
        }

        public string ErrorMessage => _errorMessage;
    }
}
