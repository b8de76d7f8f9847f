using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Construction;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The solution's projects and configurations, as MSBuild reads them, for the solution parsers.
    /// </summary>
    public partial class SolutionFile
    {
        private Microsoft.Build.Construction.SolutionFile _solution;

        /// <summary>
        /// The solution's folder, ending with a separator (the SolutionDir property).
        /// </summary>
        public string PathSolutionPath =>
            System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)) + System.IO.Path.DirectorySeparatorChar;

        public string SolutionName => System.IO.Path.GetFileNameWithoutExtension(Path);

        public IReadOnlyList<ProjectInSolution> ProjectsInOrder => _solution.ProjectsInOrder;

        /// <summary>
        /// Reads the solution (an invalid one throws InvalidProjectFileException). The filtered
        /// configuration is the solution's configuration of that name and platform (a blank one
        /// takes the solution's default), or null when the solution has none.
        /// </summary>
        public static SolutionFile GetSolution(string path, string configuration, string platform,
            out SolutionConfigurationInSolution filteredConfiguration)
        {
            var solution = new SolutionFile(path)
            {
                _solution = Microsoft.Build.Construction.SolutionFile.Parse(System.IO.Path.GetFullPath(path))
            };

            configuration = string.IsNullOrWhiteSpace(configuration) ? solution._solution.GetDefaultConfigurationName() : configuration;
            platform = string.IsNullOrWhiteSpace(platform) ? solution._solution.GetDefaultPlatformName() : platform;
            filteredConfiguration = solution._solution.SolutionConfigurations.FirstOrDefault(c =>
                string.Equals(c.ConfigurationName, configuration, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.PlatformName, platform, StringComparison.OrdinalIgnoreCase));
            return solution;
        }
    }
}
