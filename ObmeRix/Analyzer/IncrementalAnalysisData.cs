/*
 * Data types for incremental analysis: a record keyed by a project file name hash that holds
 * ProjectConfiguration entries per platform and configuration pair, an exception naming the
 * project it concerns, and event arguments pairing a project name with an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.Analyzer
{
    public class IncrementalAnalysisData
    {
        /// <summary>
        /// Leaves both properties null; the public constructor starts the list with exactly one
        /// configuration.
        /// </summary>
        private IncrementalAnalysisData() { }

        public IncrementalAnalysisData(string projectFileNameHash, ProjectConfiguration projectConfiguration)
        {
            ProjectFileNameHash = projectFileNameHash;
            ProjectConfigurations = new List<ProjectConfiguration> { projectConfiguration };
        }

        public string ProjectFileNameHash { get; set; }
        public List<ProjectConfiguration> ProjectConfigurations { get; set; }

        /// <summary>
        /// Matches platform and configuration case-insensitively and returns the first match, or
        /// null when there is none.
        /// </summary>
        public ProjectConfiguration GetProjectConfiguration(string platform, string configuration)
        {
            return ProjectConfigurations.FirstOrDefault((ProjectConfiguration conf) =>
                string.Equals(conf.Platform, platform, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(conf.Configuration, configuration, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class IncrementalAnalysisManagerException : Exception
    {
        public IncrementalAnalysisManagerException(string message, string projectName) : base(message)
        {
            ProjectName = projectName;
        }

        public string ProjectName { get; private set; }
    }

    class IncrementalAnalysisProjectProcessingErrorEventArgs : EventArgs
    {
        internal string ErrorMessage { get; }

        internal string ProjectName { get; }

        internal IncrementalAnalysisProjectProcessingErrorEventArgs(string projectName, string errorMessage)
        {
            ProjectName = projectName;
            ErrorMessage = errorMessage;
        }
    }
}
