/*
 * Describes one platform and configuration pair with its files; for XML serialization, both names
 * are written as attributes and the file list as a child element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.Analyzer
{
    public class ProjectConfiguration
    {
        [XmlAttribute("Configuration")]
        public string Configuration { get; set; }

        [XmlAttribute("Platform")]
        public string Platform { get; set; }

        public List<string> Files { get; set; }

        private ProjectConfiguration()
        {
            // Parameterless constructor required for serialization
        }

        public ProjectConfiguration(
            string platform,
            string configuration,
            List<string> files)
        {
            Platform = platform;
            Configuration = configuration;
            // The caller's list reference is stored directly, so later changes to that list show
            // here.
            Files = files;
        }
    }
}
