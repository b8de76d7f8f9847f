/*
 * Pairs a C++ source file name with its containing project path, taken either from an IDE project
 * item or given directly as strings.
 */
using EnvDTE;
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix
{
    public class VSPkgCppProjectItem : VsPkgCppProject, ICppSourceFileItem
    {
        private readonly string _sourceFileName;

        public VSPkgCppProjectItem(ProjectItem item)
            : base(item)
        {
            // The base constructor has already resolved the project path; the file name is looked
            // up separately from the same item.
            _sourceFileName = Application.GetSourceFilename(item);
        }

        public VSPkgCppProjectItem(string sourceFileName, string projectPath)
            : base(projectPath)
        {
            _sourceFileName = sourceFileName;
        }
	
		public string GetSourceFileName() {
			return _sourceFileName;
		}
    }
}
