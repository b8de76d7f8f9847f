/*
 * Declares predicates that classify EnvDTE projects and project items for C++ handling, plus a
 * method that attaches handlers to project item events; implementations decide the exact criteria.
 */
using System.Windows.Forms;
using EnvDTE;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Classifies EnvDTE project items for C++ handling.
    /// </summary>
    public interface IMSVSProjectEngine
    {
        void AssignHandlersToProjectItemEvents();

	    bool IsCPPHeader(ProjectItem projectItem);

        bool IsCPPSource(ProjectItem projectItem);

        bool IsCppNonBuildabaleFile(ProjectItem projectItem);

        bool IsCompilerRight(ProjectItem projectItem);

        bool IsCppProject(Project prj);

        bool IsCLIncludeCppItemType(ProjectItem projectItem);
    }
}
