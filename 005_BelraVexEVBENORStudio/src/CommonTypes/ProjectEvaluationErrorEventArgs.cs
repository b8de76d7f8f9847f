/*
 * Carries a failing target path, an error message and an optional exception to evaluation error
 * handlers.
 */
using System;
namespace BelraVex.ObmeRix.CommonTypes
{
    public class ProjectEvaluationErrorEventArgs : EventArgs
    {
        public string TargetPath { get; private set; }
        public string ErrorMessage { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// The exception defaults to null when omitted, and private setters keep all three values
        /// fixed after construction.
        /// </summary>
        public ProjectEvaluationErrorEventArgs(string targetPath, string errorMessage, Exception exception = null)
        {
            TargetPath = targetPath;
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }
}
