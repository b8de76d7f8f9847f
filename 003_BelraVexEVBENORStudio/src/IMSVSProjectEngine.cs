using EnvDTE;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Interface for working with Microsoft VisualStudio projects.
	/// </summary>
	public interface IMSVSProjectEngine
	{
		/// <summary>
		/// Foreach the elements of projects, establishing a connection with events of changing project.
		/// </summary>
		void AssignHandlersToProjectItemEvents();

		/// <summary>
		/// Define whether the project file contains cpp-header or not. 
		/// </summary>
		bool IsCPPHeader(ProjectItem projectItem);

		/// <summary>
		/// Checks if element is cpp file
		/// </summary>
		bool IsCPPSource(ProjectItem projectItem);
		/// <summary>
		/// Checks whether an item is a C++ file that does not take part in the build.
		/// </summary>
		bool IsCppNonBuildabaleFile(ProjectItem projectItem);
		bool IsCompilerRight(ProjectItem projectItem);

		/// <summary>
		/// Checkes if item of project is Cpp Project.
		/// </summary>
		bool IsCppProject(Project prj);
		bool IsCLIncludeCppItemType(ProjectItem projectItem);
	}
}
