/*
 * Abstract Visual Studio options page that hosts a WPF control for turning individual detectable
 * error codes on or off. The disabled codes live in one string in the shared SettingsManager
 * settings, with each code upper-cased and followed by a space. ChangeInErrors edits that string
 * through SettingsUtils, and CodeIsEnabled searches it. The page's own storage overrides are
 * empty, so changes are saved only when OnApply calls SettingsManager.Save.
 */
using System;
using Microsoft.VisualStudio.Shell;
using System.Windows;
using BelraVex.ObmeRix.UI.OptionsPages;
using BelraVex.ObmeRix.UI;
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public abstract class OptionsPageDetectableErrors : WPFHostOptionsPage
    {
        /// <summary>
        /// Created on first access and then reused, so every read of WPFControl returns the same
        /// control instance.
        /// </summary>
        private UIElement wpfControl;
        protected override UIElement WPFControl
        {
            get
            {
                if (this.wpfControl == null)
                    this.wpfControl = new DetectableErrorsControl(this);

                return this.wpfControl;
            }
        }

        #region Methods
        #region <Unused methods used in *OptionPage.cs>

        public override void SaveSettingsToStorage() 
        {
            // Abstract method implementation.
        }

        public override void LoadSettingsFromStorage()
        {
            // Abstract method implementation.
        }

        public override void SaveSettingsToXml(Microsoft.VisualStudio.Shell.Interop.IVsSettingsWriter writer) // used for import\export settings
        {
            // Abstract method implementation
        }

        public override void LoadSettingsFromXml(Microsoft.VisualStudio.Shell.Interop.IVsSettingsReader reader) // used for import\export settings
        {
            // Abstract method implementation
        }

        #endregion

        /// <summary>
        /// Wrapper function
        /// </summary>
        public void ChangeInErrors(string code, bool enable)
        {
            SettingsUtils.ModifyDetactableErrors(ref SettingsManager.Instance.Settings.DisableDetectableErrors,
                                                    code, enable);
        }

        protected bool CodeIsEnabled(string code)
        {
            // Looks for the upper-cased code plus a trailing space, so "v501" is looked up as
            // "V501 "; the space keeps a shorter code like "V50 " from matching inside "V501 ". A
            // null code throws here.
            return !SettingsManager.Instance.Settings.DisableDetectableErrors.Contains(code.ToUpper() + " ");
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Does nothing and does not call the base implementation.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        protected override void OnApply(PageApplyEventArgs e) // user pressed OK or Apply.
        {
            // While processing is running, Apply writes nothing to storage, though edits made
            // through ChangeInErrors are already in the in-memory settings.
            if (ProcessingStarted.IsRunning)
                return;

            SettingsManager.Instance.Save("");
        }
        #endregion
    }
}
