/*
 * Hosts a WPF keyword-filtering control as an options page and exposes the keyword list as the
 * Filters property over Settings.Filters. The control is created on first request and is told when
 * the page is deactivated. OnApply saves the shared settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell.Interop;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.OptionsPages.KeywordMessageFiltering;

namespace BelraVex.ObmeRix
{
    [Guid("3ef67034-f4b4-4cd5-ac1e-20ae4df4523d")]
    public class OptionsPageMessageSuppression : WPFHostOptionsPage
    {
        // The WPF control is held in a class of its own, so that the page's fields name no WPF type:
        // Mono, which has no WPF, then loads the page and its settings.
        private sealed class WpfControlHolder { internal KeywordMessageFilteringControl Control; }
        private WpfControlHolder _wpfControlHolder;
        private KeywordMessageFilteringControl _wpfControl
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
                    // Created on first access and reused afterwards, with the page passed in so
                    // the control can work with it.
                    _wpfControl = new KeywordMessageFilteringControl(this);
                }

                return _wpfControl;
            }
        }

        [Description(@"To exclude analyzer warnings containing specific words or phrases from the analyzer report, add those words or phrases to the keyword message filter.")]
        [DefaultValue("")]
        public string[] Filters
        {
            get
            {
                return SettingsManager.Instance.Settings.Filters;
            }
            set
            {
                // Copies entries in order into a new array, dropping null and empty ones;
                // whitespace-only and duplicate entries are kept. For example, {"a", "", null, "
                // "} is stored as {"a", " "}.
                try
                {
                    var filtersAsList = new List<string>();
                    for (int i = 0; i < value.Length; i++)
                    {
                        string filter = value[i];
                        if (!string.IsNullOrEmpty(filter))
                            filtersAsList.Add(filter);
                    }
                    SettingsManager.Instance.Settings.Filters = filtersAsList.ToArray();
                }
                catch (Exception ex)
                {
                    // Any exception, including one raised at value.Length when the array is null,
                    // is shown as an error message and leaves the stored filters unchanged.
                    Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
                }
            }
        }

        protected override string GetPageName() => @"Keyword Message Filtering";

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

        protected override void OnDeactivate(CancelEventArgs e)
        {
            // Deactivation is handled by the hosted control, which this page creates through
            // WPFControl.
            _wpfControl.ProcessPageDeactivation();
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            // Apply writes every shared setting at once, to the default settings file.
            SettingsManager.Instance.Save();
        }
    }
}
