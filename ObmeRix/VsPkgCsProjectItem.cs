/*
 * Describes a C# source file together with its containing project, exposing the file name, project
 * path and project directory from one object.
 */
using EnvDTE;
using System.IO;
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// C# project item.
    /// </summary>
    public class VsPkgCsProjectItem : ICsSourceFileItem
    {
        private readonly string _sourceFileName;
        private readonly string _projectPath;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="csProjectItem">VS entity representing the source file.</param>
        public VsPkgCsProjectItem(ProjectItem csProjectItem)
        {
			_sourceFileName = Application.GetSourceFilename(csProjectItem);
			// The project path is read through the item's containing project, so this constructor
			// expects an item that belongs to a project.
			_projectPath = csProjectItem.ContainingProject.FullName;
        }

		public VsPkgCsProjectItem(string sourceFileName, string projectPath)
		{
			_sourceFileName = sourceFileName;
			_projectPath = projectPath;
		}

        public string GetProjectDir() {
			var dirPath = Path.GetDirectoryName(_projectPath);
            return dirPath;
		}
		
		public string GetProjectPath() {
			return _projectPath;
		}

		public string GetSourceFileName()
		{
			return _sourceFileName;
		}
    }
}
