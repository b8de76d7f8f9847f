using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    public static class LightweightLoad
    {
        public class ProjectData
        {
            public EnvDTE.Project Project;
            public EnvDTE.ProjectItem ProjectItem;

            public ProjectData(EnvDTE.Project project, EnvDTE.ProjectItem projectItem)
            {
                Project = project;
                ProjectItem = projectItem;
            }
        }

        public static IList<ProjectData> GetSelectedItems()
        {
            var list = new List<ProjectData>();
            // Entries may have a null Project or ProjectItem, depending on what is selected, e.g.
            // a solution node.
            foreach (EnvDTE.SelectedItem item in PVSStudio.DTE.SelectedItems)
            {
                list.Add(new ProjectData(item.Project, item.ProjectItem));
            }
            return list;
        }

        /// <summary>
        /// Returns a project for a given open document
        /// </summary>
        public static EnvDTE.Project GetProjectForDocument(EnvDTE.Document document)
        {
            if (document == null)
                return null;

            // The chain checks whether ContainingProject is null.
            if (document.ProjectItem != null && document.ProjectItem.ContainingProject != null &&
                Application.IsProjectKindSupported(document.ProjectItem.ContainingProject.Kind))
                return document.ProjectItem.ContainingProject;

            return null;
        }

        /// <summary>
        /// Returns a project item for the given open document
        /// </summary>
        public static EnvDTE.ProjectItem GetProjectItemForDocument(EnvDTE.Document document)
        {
            if (document == null)
                return null;

            if (document.ProjectItem != null && document.ProjectItem.ContainingProject != null &&
                Application.IsProjectKindSupported(document.ProjectItem.ContainingProject.Kind))
                return document.ProjectItem;

            return null;
        }

        /// <summary>
        /// Returns a first selected project, or, if only one project is loaded,
        /// loaded project. If no project was selected or above conditions are not applied, shows a warning and returns null.
        /// </summary>
        public static EnvDTE.Project GetFirstSelectedProject()
        {
            object[] selectedProjects = null;

            try
            {
                // The cast or the property access can throw when nothing is selected, and that is
                // reported as no project selected.
                selectedProjects = (object[])PVSStudio.DTE.ActiveSolutionProjects;
            }
            catch ( Exception )
            {
                Utility.WarningMessage(Resources.ProjectNotSelected);
                return null;
            }

            if (selectedProjects.Length == 0)
            {
                // A count of 2 is treated as the single-loaded-project case and returns the item
                // at index 1. DTE collections are 1-based.
                if (PVSStudio.DTE.Solution.Projects.Count == 2)
                    return (EnvDTE.Project)PVSStudio.DTE.Solution.Projects.Item(1);
                else
                {
                    Utility.WarningMessage(Resources.ProjectNotSelected);
                    return null;
                }
            }
            else
            {
                return (EnvDTE.Project)selectedProjects[0];
            }
        }

        /// <summary>
        /// Returns a first selected project item, or, if can't be got, null.
        /// </summary>
        public static EnvDTE.ProjectItem GetFirstSelectedProjectItem()
        {
            EnvDTE.SelectedItems selectedItems = PVSStudio.DTE.SelectedItems;
            if (selectedItems.Count == 0)
                return null;
            EnvDTE.SelectedItem selectedItem = selectedItems.Item(1);
            if (selectedItem == null)
                return null;
            return selectedItem.ProjectItem;
        }
    }
}
