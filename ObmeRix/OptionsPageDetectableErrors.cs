/*
 * Hosts a WPF DetectableErrorsControl as an options page whose enable and disable choices are kept
 * in Settings.DisableDetectableErrors. The control is created on first request and is given the
 * page. ChangeInErrors updates the stored value through SettingsUtils, and CodeIsEnabled looks
 * codes up in it. OnApply saves unless processing is running.
 */
using System;
using System.ComponentModel;

using Microsoft.VisualStudio.Shell.Interop;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.OptionsPages;

namespace BelraVex.ObmeRix
{
    public abstract class OptionsPageDetectableErrors : WPFHostOptionsPage
    {
        // The WPF control is held in a class of its own, so that the page's fields name no WPF type:
        // Mono, which has no WPF, then loads the page and its settings.
        private sealed class WpfControlHolder { internal DetectableErrorsControl Control; }
        private WpfControlHolder _wpfControlHolder;
        private DetectableErrorsControl _wpfControl
        {
            get => _wpfControlHolder?.Control;
            set => (_wpfControlHolder ?? (_wpfControlHolder = new WpfControlHolder())).Control = value;
        }

        protected override System.Windows.Controls.ContentControl WPFControl
        {
            get
            {
                if (_wpfControl == null)
                {
                    // Created on first access and reused afterwards; the page passes itself so the
                    // control can reach public members such as ChangeInErrors.
                    _wpfControl = new DetectableErrorsControl(this);
                }

                return _wpfControl;
            }
        }

        public override void SaveSettingsToStorage()
        {
        }

        public override void LoadSettingsFromStorage()
        {
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
        }

        public void ChangeInErrors(string code, bool enable)
        {
            // The value is copied into a local because a property cannot be passed by ref, and it
            // is written back after SettingsUtils modifies it.
            var disableErrors = SettingsManager.Instance.Settings.DisableDetectableErrors;
            SettingsUtils.ModifyDetactableErrors(ref disableErrors, code, enable);
            SettingsManager.Instance.Settings.DisableDetectableErrors = disableErrors;
        }

        protected bool CodeIsEnabled(string code)
        {
            // Looks for the upper-cased code plus a trailing space, so "v501" is sought as "V501
            // ". The trailing space keeps "V50 " from matching inside "V501 ".
            return !SettingsManager.Instance.Settings.DisableDetectableErrors.Contains(code.ToUpper() + " ");
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            // While processing is running, Apply saves nothing, and changes stay only in the
            // in-memory settings.
            if (ProcessingStarted.IsRunning)
                return;

            SettingsManager.Instance.Save();
        }
    }
}
