/*
 * Wraps DTE queries for the current selection, the active projects and a document's project.
 * Document lookups return null unless the containing project's kind is supported by Application.
 * Failures and empty selections give null, sometimes after a warning message.
 */
using System;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;


namespace BelraVex.ObmeRix
{
  public static class LightweightLoad
  {

    #region Public types

    /// <summary>
    /// This pairs the two references taken from one selected item.
    /// </summary>
    public class ProjectData
    {
      public Project Project;
      public ProjectItem ProjectItem;

      public ProjectData( Project project,  ProjectItem projectItem)
      {
        Project = project;
        ProjectItem = projectItem;
      }
    }

    #endregion  

    #region Public static methods and data

    public static IList<ProjectData> GetSelectedItems()
    {
      var result = new List<ProjectData>();
      // Both references are copied as DTE reports them, without filtering or null checks.
      foreach (SelectedItem item in ObmeRix.DTE.SelectedItems)
        result.Add(new ProjectData(item.Project, item.ProjectItem));
      return result;
    }

    #endregion


    #region Public static methods

    public static Project GetProjectForDocument( Document document)
    {
      if (document == null)
        return null;

      // The project is returned only when the item and its containing project both exist and the
      // project kind is supported; every other case gives null.
      if ( document.ProjectItem != null && document.ProjectItem.ContainingProject != null && Application.IsProjectKindSupported(document.ProjectItem.ContainingProject.Kind))
        return document.ProjectItem.ContainingProject;

      return null;
    }


    public static ProjectItem GetProjectItemForDocument(Document document)
    {
      if (document == null)
        return null;

      // This applies the same filter as GetProjectForDocument but returns the item instead of the
      // project.
      if (document.ProjectItem != null && document.ProjectItem.ContainingProject != null && Application.IsProjectKindSupported(document.ProjectItem.ContainingProject.Kind))
        return document.ProjectItem;

      return null;
    }

    public static Project GetFirstSelectedProject()
    {
      Array projects = null;
      try
      {
        // Reading the active projects can throw, and that case is reported with the same warning
        // as having no project selected.
        projects = (Array)ObmeRix.DTE.ActiveSolutionProjects;
      }
      catch (Exception)
      {
        // error if no project selected - ide does not support such case for executing tools
        Utility.WarningMessage(Resources.ProjectNotSelected);
        return null;
      }

      if (projects.Length == 0)
      {
        // With no active project, a solution whose Projects collection has exactly two entries
        // yields the entry at index 1. DTE collections are 1-based, so that is the first entry.
        if (ObmeRix.DTE.Solution.Projects.Count == 2)
          return ObmeRix.DTE.Solution.Projects.Item(1);
        else
        {
          Utility.WarningMessage(Resources.ProjectNotSelected);
          return null;
        }
      }

      return (Project)projects.GetValue(0);
    }

    public static ProjectItem GetFirstSelectedProjectItem()
    {
      var itemsSelected = ObmeRix.DTE.SelectedItems;
      if (itemsSelected.Count == 0)
        return null;
      // Index 1 is the first item, because DTE collections are 1-based.
      var firstSelectedItem = itemsSelected.Item(1);
      if (firstSelectedItem == null)
        return null;
      return firstSelectedItem.ProjectItem;
    }

    #endregion
  }
}
