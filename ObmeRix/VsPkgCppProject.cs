using System.IO;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Класс для представления C++ проектов
    /// </summary>
    public class VsPkgCppProject : ICppProjectContainingItem {
        private readonly string _projectPath;

        /// <summary>
        /// The project path comes from ObmeRix.AppInstance.GetVCProjectPath, not from the
        /// item itself.
        /// </summary>
        public VsPkgCppProject(EnvDTE.ProjectItem ideSpecificItem) {
			_projectPath = ObmeRix.AppInstance.GetVCProjectPath(ideSpecificItem);
        }

        public VsPkgCppProject(string projectPath) {
			_projectPath = projectPath;
		}		    
		
        public string GetProjectDir() {			
			// FileInfo throws if the path is null, empty or malformed; Directory is null for a
			// root path, so FullName would then throw.
			var projectFile = new FileInfo(_projectPath);
            return projectFile.Directory.FullName;
        }
		
        public string GetProjectPath() {
			return _projectPath;
		}
    }
}
