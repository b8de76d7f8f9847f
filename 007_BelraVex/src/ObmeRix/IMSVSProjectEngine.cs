/*
 * A contract answering yes-or-no questions about EnvDTE projects and project items, such as C++
 * header, source or project checks, plus a call that assigns project item event handlers.
 */
namespace BelraVex.ObmeRix
{
	public interface IMSVSProjectEngine
	{
		void AssignHandlersToProjectItemEvents();
		bool IsCPPHeader(EnvDTE.ProjectItem projectItem);
		bool IsCPPSource(EnvDTE.ProjectItem projectItem);
		bool IsCppNonBuildabaleFile(EnvDTE.ProjectItem projectItem);
		bool IsCompilerRight(EnvDTE.ProjectItem projectItem);
		bool IsCppProject(EnvDTE.Project prj);
		bool IsCLIncludeCppItemType(EnvDTE.ProjectItem projectItem);
	}
}
