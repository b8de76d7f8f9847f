/*
 * Provides the common base for the options pages. A subclass builds its content control in
 * CreateFiller and returns it from Filler, which DialogPage shows through Window. While a
 * processing run is active, the content is disabled every time it becomes visible. Activation
 * reloads the ignored settings, then raises PreviewOpenPage. Closing raises PreviewClosePage and,
 * when no run is active, reloads settings and refreshes the error list. PropertyGridOptionsPage
 * shows the page's own properties in a PropertyGrid. When a settings switcher exists, it makes
 * properties marked with DisableSettingsPropertyEditAttribute read-only.
 */
using System;
using System.ComponentModel;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.CheckableMessageBox;

namespace BelraVex.ObmeRix
{
    public abstract class OptionsPage : DialogPage
    {
        /// <summary>
        /// This lock belongs only to this class. Subclasses hold their own locks, so each level's
        /// Dispose is serialized separately.
        /// </summary>
        private readonly object _locker = new object();

        public event OnOpenPageEventHandler PreviewOpenPage;
        public event OnClosePageEventHandler PreviewClosePage;

        [Browsable(false)]
        public abstract Control Filler { get; }

        [Browsable(false)]
        protected override IWin32Window Window
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")] 
            get
            {
                return Filler;
            }
        }

        #region Filler

        protected abstract void CreateFiller();

        /// <summary>
        /// CreateFiller must assign the field that Filler returns before Filler is read again here.
        /// The subclass getters call InitializeFiller whenever that field is null, so a
        /// CreateFiller that left it null would recurse without end.
        /// </summary>
        protected void InitializeFiller()
        {
            CreateFiller();
            Filler.VisibleChanged += filler_VisibleChanged;
        }

        /// <summary>
        /// Runs on both show and hide, so the content is disabled whenever a processing run is
        /// active at that moment.
        /// </summary>
        void filler_VisibleChanged(object sender, EventArgs e)
        {
            var filler = sender as Control;
            if (filler != null) 
                filler.Enabled = !ProcessingStarted.IsRunning;
        }
        #endregion
        #region Other
        public override string ToString()
        {
            return GetPageName();
        }

        protected abstract string GetPageName();

        private bool disposed;
        /// <summary>
        /// The flag is checked and set under the lock, so repeated or concurrent calls reach
        /// base.Dispose only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                    return;

                base.Dispose(disposing);
                disposed = true;
            }
        }

        /// <summary>
        /// The disable status is refreshed before the open handlers and the base class run, so they
        /// see the current state.
        /// </summary>
        protected override void OnActivate(CancelEventArgs e)
        {
            ChangeDisableStatusOnPageActivate();
            PreviewOpenPage?.Invoke(this, e);

            base.OnActivate(e);
        }

        /// <summary>
        /// Close handlers are raised first. The reload and refresh steps are skipped entirely while
        /// processing runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            PreviewClosePage?.Invoke(this, e);
            if (ProcessingStarted.IsRunning == false)
            {
                SettingsManager.Instance.Load("");
                ProcessingEngine.PluginInstance.UpdateIncrementalAnalysisMenuItem(false);
                if (UI.DynamicErrorList.DynamicErrorListControl.Instance != null)
                {
                    UI.DynamicErrorList.DynamicErrorListControl.Instance.RefreshToolstripButtonsState();
                    UI.DynamicErrorList.DynamicErrorListControl.Instance.RefreshErrorList(); 
                    UI.DynamicErrorList.DynamicErrorListControl.Instance.DumpTestData();
                    // The extra Refresh happens only when the file column is set to show full
                    // paths.
                    if (SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath)
                    {
                        UI.DynamicErrorList.DynamicErrorListControl.Instance.Refresh();
                    }
                }
            }
        }

        protected virtual void ChangeDisableStatusOnPageActivate()
        {
            SettingsManager.Instance.LoadIgnoredSettings();
        }

        /// <summary>
        /// The message box is disposed as soon as ShowDialogIfNecessary returns.
        /// </summary>
        protected void ShowIgnoreSettingsMessage()
        {
            using (var cmbox = new CheckableMessageBox(Resources.IgnoreSettingsMessage, ""))
            {
                cmbox.ShowDialogIfNecessary();
            }
        }

        #endregion
    }

    /// <summary>
    /// At most one per property. A property is affected only when the name given here equals the
    /// property's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DisableSettingsPropertyEditAttribute : Attribute
    {
        public DisableSettingsPropertyEditAttribute(string applicationSettingsFiledName)
        {
            ApplicationSettingsFiledName = applicationSettingsFiledName;
        }

        public string ApplicationSettingsFiledName { get; }
    }

    public abstract class PropertyGridOptionsPage : OptionsPage
    {
        private readonly object _locker = new object();

        #region Properties

        [Browsable(false)]
        public uint Mode { get; }

        /// <summary>
        /// Created on the first read through InitializeFiller, which also hooks the visibility
        /// handler. Later reads return the same control.
        /// </summary>
        [Browsable(false)]
        public override Control Filler
        {
            get
            {
                if(_userCtrl == null)
                    InitializeFiller();
                return _userCtrl;
            }
        }

        /// <summary>
        /// Read-only mode follows whether a settings switcher exists. The message is shown only
        /// when the switcher exists and at least one property is marked.
        /// </summary>
        protected override void ChangeDisableStatusOnPageActivate()
        {
            base.ChangeDisableStatusOnPageActivate();
            var autoSwitcher = SettingsManager.Instance.SettingsSwitcher != null;
            DisableFilteredProperties = autoSwitcher;
            if(autoSwitcher && PropertiesForDisableOrEnableEditing.Any())
                ShowIgnoreSettingsMessage();
        }

        /// <summary>
        /// The query is lazy and re-runs on each enumeration. For example, a property Foo marked
        /// [DisableSettingsPropertyEdit("Foo")] is included, while one marked with "Bar" is left
        /// out.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<PropertyDescriptor> PropertiesForDisableOrEnableEditing
            =>  TypeDescriptor.GetProperties(this.GetType()).Cast<PropertyDescriptor>()
                    .Where(pd=>pd.Attributes.OfType<DisableSettingsPropertyEditAttribute>().Any())
                    .Where(pd => ((DisableSettingsPropertyEditAttribute) pd.Attributes[typeof(DisableSettingsPropertyEditAttribute)])
                        .ApplicationSettingsFiledName.Equals(pd.Name));
        

        private UserControl _userCtrl;
        private bool _disableFilteredProperties;

        [RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public bool DisableFilteredProperties
        {
            get => _disableFilteredProperties;
            // The private isReadOnly field of each matching descriptor's ReadOnlyAttribute is
            // changed through reflection. The null-conditional calls skip a null attribute or a
            // missing field without error. RefreshProperties.All makes the grid re-read every
            // property after the change.
            set
            {
                foreach (PropertyDescriptor descriptor
                    in PropertiesForDisableOrEnableEditing)
                {
                    var att = (ReadOnlyAttribute) descriptor.Attributes[typeof(ReadOnlyAttribute)];
                    att?.GetType()
                        .GetField("isReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        ?.SetValue(att, value);
                }
                _disableFilteredProperties = value;
            }
        }
        #endregion
        #region Filler

        /// <summary>
        /// The grid's SelectedObject is the page itself, so it lists this page's browsable
        /// properties by category, with no toolbar. It is wrapped in a UserControl that fills the
        /// page.
        /// </summary>
        protected override void CreateFiller()
        {
            var p = new PropertyGrid
            {
                PropertySort = PropertySort.Categorized,
                ToolbarVisible = false,
                SelectedObject = this,
                Dock = DockStyle.Fill
            };

            _userCtrl = new UserControl
            {
                Controls = {p},
                Dock = DockStyle.Fill
            };
        }

        private bool disposed;
        /// <summary>
        /// The host control, and the grid inside it, are disposed only on an explicit dispose. The
        /// base class's own guarded Dispose then runs under its separate lock.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                    return;

                if (disposing)
                {
                    _userCtrl?.Dispose();
                }

                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
