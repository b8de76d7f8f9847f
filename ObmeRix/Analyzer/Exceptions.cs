/*
 * Two types for reporting incremental analysis problems: an exception that stops processing, and
 * event data for problems that let it continue, both carrying the project's name.
 */
namespace BelraVex.ObmeRix.Analyzer
{
    using System;

    public class IncrementalAnalysisManagerException : Exception
    {
        public string ProjectName { get; private set; }

        public IncrementalAnalysisManagerException(string message, string projectName) : base(message)
        {
            ProjectName = projectName;
        }
    }

    internal class IncrementalAnalysisProjectProcessingErrorEventArgs : EventArgs
    {
        internal string ErrorMessage { get; }

        internal string ProjectName { get; }

        internal IncrementalAnalysisProjectProcessingErrorEventArgs(string projectName, string errorMessage)
        {
            this.ProjectName = projectName;
            this.ErrorMessage = errorMessage;
        }
    }
}
