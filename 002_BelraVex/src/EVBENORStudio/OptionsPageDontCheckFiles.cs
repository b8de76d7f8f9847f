/*
 * Edits two lists of exclusion masks, one of file names and one of directory paths, through a WPF
 * control hosted by the base page. Each setter filters its input before storing it in
 * SettingsManager.Instance.Settings. File masks are reduced to their file-name part and dropped
 * when they name only a directory, and both lists drop patterns that SettingsUtils rejects, with
 * each kind of message shown at most once per pass. The same filtering runs again over the stored
 * values on deactivate and on apply. An ArgumentException, which Path.GetFileName can raise for
 * invalid path characters, cancels deactivation or apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.OptionsPages;

namespace BelraVex.ObmeRix
{
  /// <summary>
  /// This marks a mask property with the kind of data it holds, a file name or a path, and with
  /// whether a browse button should be visible for it.
  /// </summary>
  internal sealed class DontCheckFilesOptionsAttribute : Attribute
  {
    public enum TypeData { FileName, Path };

    public TypeData TypeDataProperty
    { get; private set; }
    public Visibility VisibilityButtonExplorer
    { get; private set; }
    public DontCheckFilesOptionsAttribute(bool isVisibility, TypeData typeDataProperty)
    {
      TypeDataProperty = typeDataProperty;
      // Collapsed, rather than Hidden, takes the button out of the layout entirely when it is not
      // wanted.
      VisibilityButtonExplorer = isVisibility ? Visibility.Visible : Visibility.Collapsed;
    }
  }

  [Guid(GuidList.guidPageDontCheckFiles)]
  public class OptionsPageDontCheckFiles : WPFHostOptionsPage
  {
    #region Wpf control management
    private UIElement _wpfControl = null;

    protected override UIElement WPFControl
    {
      get
      {
        // The control is created on first read and then reused, so the base page's host always
        // wraps the same instance.
        if (_wpfControl == null)
          _wpfControl = new DontCheckFilesControl(this);

        return _wpfControl;
      }
    }
    #endregion



    #region Properties

    [Description("You may specify filemasks (for files) to exclude some files from analysis. The analyzer will not process files meeting the mask's criteria.")]
    [DefaultValue("")]
    [DontCheckFilesOptions(false, DontCheckFilesOptionsAttribute.TypeData.FileName)]
    public string[] FileNameMasks
    {
      get
      {
        return SettingsManager.Instance.Settings.FileMasks;
      }
      set
      {
        // When anything throws, the assignment to the settings never runs, so the previously
        // stored masks are kept. A null array also ends up in the general catch.
        try
        {
          List<string> listValue = new List<string>();
          bool isSetPath = false;
          bool isSetWildcard = false;
          for (int i = 0; i < value.Length; i++)
          {
            // Only the file-name part is kept. For example, "C:\src\*.cpp" becomes "*.cpp", while
            // "C:\src\" yields an empty string and is treated as a directory entry.
            string tempValue = Path.GetFileName(value[i]);
            if (String.IsNullOrEmpty(tempValue))
            {
              // The flag makes the directory message appear once per assignment, however many
              // entries are affected.
              if (!isSetPath)
                Utility.InformationMessage(Resources.FileMasksContainsDirs);
              isSetPath = true;
              continue;
            }
            // Unsupported patterns are skipped rather than stored, with one message per
            // assignment.
            if (!SettingsUtils.IsMaskPatternSupported(tempValue))
            {
              if (!isSetWildcard)
                Utility.InformationMessage(Resources.WildcardNotSupported);
              isSetWildcard = true;
              continue;
            }
            listValue.Add(tempValue);
          }
          SettingsManager.Instance.Settings.FileMasks = listValue.ToArray();
        }
        catch (ArgumentException)
        {
          // In this catch, the ArgumentException comes from Path.GetFileName meeting invalid path
          // characters.
          Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
        }
        catch (Exception exception)
        {
          Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
        }
      }
    }


    [Description("You may specify filemasks (for directories) to exclude some files from analysis. The analyzer will not process files meeting the mask's criteria.")]
    [DontCheckFilesOptions(true, DontCheckFilesOptionsAttribute.TypeData.Path)]
    public string[] PathMasks
    {
      get
      {
        return SettingsManager.Instance.Settings.PathMasks;
      }
      set
      {
        try
        {
          List<string> listValue = new List<string>();
          bool isSetWildcard = false;
          for (int i = 0; i < value.Length; i++)
          {
            // Path masks are kept whole; only empty entries and unsupported patterns are dropped.
            var tempValue = value[i];
            if (String.IsNullOrEmpty(tempValue))
              continue;
            if (!SettingsUtils.IsMaskPatternSupported(tempValue))
            {
              if (!isSetWildcard)
                Utility.InformationMessage(Resources.WildcardNotSupported);
              isSetWildcard = true;
              continue;
            }
            listValue.Add(tempValue);
          }
          SettingsManager.Instance.Settings.PathMasks = listValue.ToArray();
        }
        catch (Exception exception)
        {
          Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
        }
      }
    }



    public override void SaveSettingsToStorage()
    {}
    public override void LoadSettingsFromStorage()
    {}
    public override void SaveSettingsToXml(IVsSettingsWriter writer)
    {}
    public override void LoadSettingsFromXml(IVsSettingsReader reader)
    {}

    /// <summary>
    /// This re-applies the setters' filtering to the values already stored and overwrites both
    /// arrays with the result. One isSetWildcard flag serves both loops, so the wildcard message is
    /// shown at most once per call.
    /// </summary>
    private void CheckFileMaskCorrectness()
    {
      var       listFileValue = new List<string>();
      bool      isSetPath     = false;
      bool      isSetWildcard = false;

      // Unlike the setter, this loop skips empty entries before splitting off the file name.
      foreach (string filemask in SettingsManager.Instance.Settings.FileMasks)
      {
        if (String.IsNullOrEmpty(filemask))
          continue;
        string tempValue = Path.GetFileName(filemask);
        if (String.IsNullOrEmpty(tempValue))
        {
          if (!isSetPath)
            Utility.InformationMessage(Resources.FileMasksContainsDirs);
          isSetPath = true;
          continue;
        }
        if (!SettingsUtils.IsMaskPatternSupported(tempValue))
        {
          if (!isSetWildcard)
            Utility.InformationMessage(Resources.WildcardNotSupported);
          isSetWildcard = true;
          continue;
        }
        listFileValue.Add(tempValue);
      }
      SettingsManager.Instance.Settings.FileMasks = listFileValue.ToArray();


      var       listPathValue = new List<string>();
      foreach (string pathmask in SettingsManager.Instance.Settings.PathMasks)
      {
        if (String.IsNullOrEmpty(pathmask))
          continue;
        if (!SettingsUtils.IsMaskPatternSupported(pathmask))
        {
          if (!isSetWildcard)
            Utility.InformationMessage(Resources.WildcardNotSupported);
          isSetWildcard = true;
          continue;
        }
        listPathValue.Add(pathmask);
      }
      SettingsManager.Instance.Settings.PathMasks = listPathValue.ToArray();
    }

    protected override string GetPageName()
    {
      return "Don't Check Files";
    }

    /// <summary>
    /// An ArgumentException cancels deactivation, so the page stays open for correction. Other
    /// exceptions are only reported, and the page is left anyway.
    /// </summary>
    protected override void OnDeactivate(System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        CheckFileMaskCorrectness();
      }
      catch (ArgumentException)
      {
        Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
        e.Cancel = true;
        base.OnDeactivate(e);
      }
      catch (Exception exception)
      {
        Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
      }
    }

    /// <summary>
    /// Validation runs before the save, so a failing check skips saving the DontCheckFiles target.
    /// An ArgumentException also cancels the apply.
    /// </summary>
    protected override void OnApply(DialogPage.PageApplyEventArgs e)
    {
      try
      {
        CheckFileMaskCorrectness();
        SettingsManager.Instance.Save(target: SettingsManager.SettingTarget.DontCheckFiles);
      }
      catch (ArgumentException)
      {
        Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
        e.ApplyBehavior = DialogPage.ApplyKind.Cancel;
        base.OnApply(e);
      }
      catch (Exception exception)
      {
        Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
      }
    }
    #endregion
  }
}
