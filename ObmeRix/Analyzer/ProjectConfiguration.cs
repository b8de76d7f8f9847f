/*
 * Describes one platform and configuration pair of a project together with its file list, shaped
 * for XML serialization: the two names become attributes and Files becomes child content.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.Analyzer
{
    public class ProjectConfiguration
    {
        ProjectConfiguration() { }

        public ProjectConfiguration(string platform, string configuration, List<string> files)
        {
            Platform = platform;
            Configuration = configuration;
            Files = files;
        }

        [XmlAttribute("Configuration")]
        public string Configuration { get; set; }
        [XmlAttribute("Platform")]
        public string Platform { get; set; }
        public List<string> Files { get; set; }
    }
}
