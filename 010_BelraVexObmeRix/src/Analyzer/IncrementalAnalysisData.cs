/*
 * Records, under a hashed project file name, the file list kept for each platform and
 * configuration pair, and looks up the entry for a requested pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.Analyzer
{
    public class IncrementalAnalysisData
    {
        public string ProjectFileNameHash { get; set; }
        public List<ProjectConfiguration> ProjectConfigurations { get; set; }

        private IncrementalAnalysisData()
        {
            // Parameterless constructor required for serialization
        }

        public IncrementalAnalysisData(
            string projectFileNameHash, 
            ProjectConfiguration projectConfiguration)
        {
            ProjectFileNameHash = projectFileNameHash;
            // A new record starts with exactly one configuration entry, the one it was built from.
            ProjectConfigurations = new List<ProjectConfiguration>() { projectConfiguration };
        }

        public ProjectConfiguration GetProjectConfiguration(string platform, string configuration)
        {
            // Both parts must match, ignoring case with ordinal rules, so x64/Debug finds an entry
            // stored as X64/debug.
            Func<ProjectConfiguration, bool> search =
                conf => String.Equals(conf.Platform, platform, StringComparison.OrdinalIgnoreCase)
                        && String.Equals(conf.Configuration, configuration, StringComparison.OrdinalIgnoreCase);

            // Yields the first match in list order, or null when no entry matches.
            return ProjectConfigurations.FirstOrDefault(search);
        }
    }
}
