/*
 * Holds a C# project's file path and derives the project directory from it; the path comes from
 * the IDE project's FullName or from a string supplied by the caller.
 */
using System.IO;
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// C# project.
    /// </summary>
    public class VsPkgCsProject : ICsProjectContainingItem
    {
        private readonly string _projectPath;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="project">VS project item.</param>
        public VsPkgCsProject(EnvDTE.Project project)
        {
            _projectPath = project.FullName;
        }

        public VsPkgCsProject(string projectPath)
        {
            _projectPath = projectPath;
        }

        public string GetProjectDir()
        {
			// Path.GetDirectoryName drops the last segment, so C:\src\App\App.csproj gives
			// C:\src\App; a null path gives null.
			var dirPath = Path.GetDirectoryName(_projectPath);
			return dirPath;
        }
				
		public string GetProjectPath()
		{
			return _projectPath;
		}
    }
}
