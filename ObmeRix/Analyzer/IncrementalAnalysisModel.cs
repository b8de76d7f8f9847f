/*
 * Data saved between incremental runs. One IncrementalAnalysisData per project is keyed by a hash
 * of the project's file name and holds ProjectConfiguration entries, each a platform and
 * configuration with the files chosen for it. XmlSerializer writes platform and configuration as
 * attributes.
 */
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer
{
    public class ProjectConfiguration
    {
        [System.Xml.Serialization.XmlAttribute("Configuration")]
        public string Configuration { get; set; }

        [System.Xml.Serialization.XmlAttribute("Platform")]
        public string Platform { get; set; }

        public System.Collections.Generic.List<string> Files { get; set; }

        private ProjectConfiguration()
        {
        }

        public ProjectConfiguration(string platform, string configuration, System.Collections.Generic.List<string> files)
        {
            this.Platform = platform;
            this.Configuration = configuration;
            this.Files = files;
        }
    }

    public class IncrementalAnalysisData
    {
        public string ProjectFileNameHash { get; set; }

        public System.Collections.Generic.List<ProjectConfiguration> ProjectConfigurations { get; set; }

        private IncrementalAnalysisData()
        {
        }

        public IncrementalAnalysisData(string projectFileNameHash, ProjectConfiguration projectConfiguration)
        {
            this.ProjectFileNameHash = projectFileNameHash;
            this.ProjectConfigurations = new System.Collections.Generic.List<ProjectConfiguration> { projectConfiguration };
        }

        /// <summary>
        /// Returns the first entry whose platform and configuration both match ignoring case, or
        /// null; for example x64/Release finds a saved X64/release, and two null values also match.
        /// </summary>
        public ProjectConfiguration GetProjectConfiguration(string platform, string configuration)
        {
            return this.ProjectConfigurations.FirstOrDefault(conf => string.Equals(conf.Platform, platform, System.StringComparison.OrdinalIgnoreCase) && string.Equals(conf.Configuration, configuration, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
