/*
 * Shows an options page, hosted in WPF, where users exclude files from analysis by file-name masks
 * and by path masks. Both properties read and write SettingsManager.Instance.Settings directly.
 * File masks are cut down to their file-name part, and entries with only a directory are dropped
 * with a single information message. Path masks only lose their empty entries. The same cleanup
 * runs again when the page is left or applied. An invalid-character ArgumentException there
 * cancels the action, and Apply saves through SettingsManager. The page's storage and XML
 * overrides do nothing, so its values go only through SettingsManager.
 */
using System;
using Microsoft.VisualStudio.Shell;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.OptionsPages;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    [Guid(GuidList.guidPageDontCheckFiles)]
    public class OptionsPageDontCheckFiles : WPFHostOptionsPage
    {
        // The WPF control is held in a class of its own, so that the page's fields name no WPF type:
        // Mono, which has no WPF, then loads the page and its settings.
        private sealed class WpfControlHolder { internal DontCheckFilesControl Control; }
        private WpfControlHolder _wpfControlHolder;
        /// <summary>
        /// Reading gives null until a control has been stored. Writing creates the holder on first
        /// use.
        /// </summary>
        private DontCheckFilesControl _wpfControl
        {
            get => _wpfControlHolder?.Control;
            set => (_wpfControlHolder ?? (_wpfControlHolder = new WpfControlHolder())).Control = value;
        }

        /// <summary>
        /// Built once and given this page, so the control can read and write the mask properties.
        /// </summary>
        protected override System.Windows.Controls.ContentControl WPFControl
        {
            get
            {
                if (_wpfControl == null)
                    _wpfControl = new DontCheckFilesControl(this);

                return _wpfControl;
            }
        }

        #region PropertyGrid properties

        [Description("You may specify filemasks (for files) to exclude some files from analysis. The analyzer will not process files meeting the mask's criteria.")]        
        [DefaultValue("")]
        [DontCheckFilesOptions(false, DontCheckFilesOptionsAttribute.TypeData.FileName)]
        public string[] FileNameMasks
        { 
            get 
            {
                return SettingsManager.Instance.Settings.FileMasks;
            }
            // The list is stored only after every entry is processed, so any exception leaves the
            // old masks unchanged. For example, "C:\src\*.tmp" becomes "*.tmp", while "C:\src\"
            // has an empty file name and is dropped. The directory message appears once per call,
            // however many such entries there are.
            set 
            {
                try
                {
                    List<string> fileMasksList = new List<string> ();
                    bool showWarning = false;

                    for (var i = 0; i <= value.Length - 1; i++)
                    {
                        string filemask = Path.GetFileName(value[i]);
                        if (string.IsNullOrEmpty(filemask))
                        {
                            if (!showWarning)
                            {
                                Utility.InformationMessage(Resources.FileMasksContainsDirs);
                            }
                            
                            showWarning = true;
                        }
                        else
                        {
                            fileMasksList.Add(filemask);
                        }
                    }

                    SettingsManager.Instance.Settings.FileMasks = fileMasksList.ToArray();
                }
                catch (ArgumentException ex)
                {
                    Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
                }
                catch (Exception ex)
                {
                    Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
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
            // Path masks are kept as typed and only null or empty entries are removed. For
            // example, {"", "obj"} is stored as {"obj"}.
            set 
            {
                try
                {
                    List<string> pathMasksList = new  List<string> ();
                    for (var i = 0; i <= value.Length - 1; i++)
                    {
                        string pathMask = value[i];
                        if (!string.IsNullOrEmpty(pathMask))
                        {
                            pathMasksList.Add(pathMask);
                        }
                    }

                    SettingsManager.Instance.Settings.PathMasks = pathMasksList.ToArray();
                }
                catch (Exception ex)
                {
                    Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
                }
            }
        }

        #endregion

        #region Save & Load

        /// <summary>
        /// These overrides do nothing, so DialogPage's own persistence is bypassed. The values live
        /// in SettingsManager and are saved in OnApply.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
            // don't need here
        }

        public override void LoadSettingsFromStorage()
        {
            // don't need here
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
            
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
            
        }

        #endregion

        #region Other

        /// <summary>
        /// Does the same cleanup as the two setters, but also skips null or empty file masks before
        /// calling Path.GetFileName. An exception in the first loop stops the method before either
        /// array is replaced.
        /// </summary>
        private void CheckFileMaskCorrectness()
        {
            List<string> fileMaskList = new List<string>();
            bool showWarning = false;

            foreach (string dirtyFileMask in SettingsManager.Instance.Settings.FileMasks)
            {
                if (!string.IsNullOrEmpty(dirtyFileMask))
                {
                    string filemask = Path.GetFileName(dirtyFileMask);
                    if (string.IsNullOrEmpty(filemask))
                    {
                        if (!showWarning)
                        {
                            Utility.InformationMessage(Resources.FileMasksContainsDirs);
                        }

                        showWarning = true;
                    }
                    else
                    {
                        fileMaskList.Add(filemask);
                    }
                }
            }

            SettingsManager.Instance.Settings.FileMasks = fileMaskList.ToArray();

            var pathMasksList = new List<string> ();
            foreach (var dirtyPathMask in SettingsManager.Instance.Settings.PathMasks)
            {
                if (!string.IsNullOrEmpty(dirtyPathMask))
                {
                    pathMasksList.Add(dirtyPathMask);
                }
            }
            
            SettingsManager.Instance.Settings.PathMasks = pathMasksList.ToArray();
        }

        protected override string GetPageName()
        {
            return "Don't Check Files";
        }

        /// <summary>
        /// On an invalid-character error, Cancel is set and passed to the base class so the page
        /// stays open. Other errors are only shown.
        /// </summary>
        protected override void OnDeactivate(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                CheckFileMaskCorrectness();
            }
            catch (ArgumentException ex)
            {
                Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
                e.Cancel = true;
                base.OnDeactivate(e);
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
            }
        }

        /// <summary>
        /// Settings are saved only after the cleanup succeeds. An invalid-character error cancels
        /// the apply. Other errors are shown and the apply is not cancelled.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {
            try
            {
                CheckFileMaskCorrectness();
                SettingsManager.Instance.Save("");
            }
            catch (ArgumentException ex)
            {
                Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
                e.ApplyBehavior = ApplyKind.Cancel;
                base.OnApply(e);
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
            }
        }

        #endregion
    }
}
