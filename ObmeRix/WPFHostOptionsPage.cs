/*
 * Provides the base for options pages whose content is a WPF control. The subclass supplies
 * WPFControl, and Filler wraps it in an ElementHost that fills the page. The host is built on the
 * first read of Filler and disposed with the page. On each activation, the WPF control is disabled
 * and dimmed while a settings switcher exists and restored otherwise. The ignore-settings message
 * appears on every activation while a switcher exists.
 */
using System.ComponentModel;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    
    public abstract class WPFHostOptionsPage : OptionsPage
    {
        private readonly object _locker = new object();

        // The WPF host is held in a class of its own, so that the page's fields name no WPF type:
        // Mono, which has no WPF, then loads the page and its settings.
        private sealed class WpfHostHolder { internal ElementHost Host; }
        private WpfHostHolder _wpfHostHolder;
        /// <summary>
        /// Reading gives null until a host has been stored. Writing creates the holder on first
        /// use.
        /// </summary>
        private ElementHost _wpfHost
        {
            get => _wpfHostHolder?.Host;
            set => (_wpfHostHolder ?? (_wpfHostHolder = new WpfHostHolder())).Host = value;
        }

        protected abstract ContentControl WPFControl { get; }

        [Browsable(false)]
        public override System.Windows.Forms.Control Filler
        {
            get
            {
                if (_wpfHost == null) InitializeFiller();
                return _wpfHost;
            }
        }
        
        /// <summary>
        /// Reads WPFControl, so the subclass's control is built here if it does not exist yet.
        /// </summary>
        protected override void CreateFiller()
        {
            _wpfHost = new ElementHost
            {
                Child = WPFControl,
                Dock = DockStyle.Fill
            };
        }

        private bool disposed;
        protected override void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                    return;

                if (disposing)
                {
                    _wpfHost?.Dispose();
                }

                disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Only the state is switched. With a switcher and an enabled control, it becomes disabled
        /// at opacity 0.66. With no switcher and a disabled control, it goes back to enabled at
        /// opacity 1.0. Any other combination is left as it is.
        /// </summary>
        protected override void ChangeDisableStatusOnPageActivate()
        {
            base.ChangeDisableStatusOnPageActivate();
            var autoSwitcher = SettingsManager.Instance.SettingsSwitcher != null;
            if (autoSwitcher && WPFControl.IsEnabled)
            {
                WPFControl.IsEnabled = false;
                WPFControl.Opacity = 0.66;
            }
            else if (!autoSwitcher && !WPFControl.IsEnabled)
            {
                WPFControl.IsEnabled = true;
                WPFControl.Opacity = 1.0;
            }

            if (autoSwitcher)
            {
                ShowIgnoreSettingsMessage();
            }
        }
    }
}
