/*
 * Exception that carries a project name alongside its message; the name is set only at
 * construction.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    public class IncrementalAnalysisManagerException : Exception
    {
        public string ProjectName { get; private set; }

        public IncrementalAnalysisManagerException(string message, string projectName)
            : base(message)
        {
            ProjectName = projectName;
        }
    }
}
