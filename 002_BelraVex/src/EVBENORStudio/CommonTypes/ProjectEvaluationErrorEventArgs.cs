/*
 * Carries the target path, error message and optional exception for one failed or noisy project or
 * solution evaluation, sent through ErrorOnProjectEvaluation.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class ProjectEvaluationErrorEventArgs : EventArgs
    {
        public string TargetPath { get; private set; }
        public string ErrorMessage { get; private set; }
        public Exception Exception { get; private set; }

        public ProjectEvaluationErrorEventArgs(string targetPath, string errorMessage, Exception exception = null)
        {
            TargetPath = targetPath;
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }
}
