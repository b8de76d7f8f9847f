/*
 * Event data pairing a project name with an error message, both fixed at construction and visible
 * only within this assembly.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    internal class IncrementalAnalysisProjectProcessingErrorEventArgs : EventArgs
    {
        internal string ErrorMessage { get; }
        internal string ProjectName { get; }
        internal IncrementalAnalysisProjectProcessingErrorEventArgs(
            string projectName,
            string errorMessage)
        {
            ProjectName = projectName;
            ErrorMessage = errorMessage;
        }
    }
}
