/*
 * Code-behind for a WPF window that gathers options for compiler monitoring and then either starts
 * live monitoring or analyzes a saved dump through the supplied CLMonitoringUIClient. Three path
 * boxes (suppress file, filter config and dump file) are filled by an OpenFileDialog from a button
 * or the Return key. Each box is checked for an existing file when it loses focus, and again on
 * Start. The dump box decides the mode: empty starts monitoring, and non-empty runs
 * AnalyzeFromDump on a background thread; both hide the window. While the client is in any state
 * other than NotRunning, the window refuses to close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;

namespace BelraVex.ObmeRix.UI
{
    public partial class ClMonitoringWPFDialog : Window
    {
        #region Fields
        /// <summary>
        /// Win32 ShowWindow command for showing a window minimized, passed to ShowWindowAsync for
        /// the host window.
        /// </summary>
        private const int SwShowMinimized = 2;

        private CLMonitoringUIClient _monitoringClient;
        #endregion

        #region Ctor
        public ClMonitoringWPFDialog(CLMonitoringUIClient monitoringclient)
        {
            InitializeComponent();
            _monitoringClient = monitoringclient;

            // Prefills the box with the first suppress file registered for the no-project name, or
            // leaves it null when there is none.
            suppressFilePathTextBox.Text = StandaloneTool.instance.GetSuppressFilePathsForProject(BelraVex.ObmeRix.Resources.NoProjectNameID).FirstOrDefault();
            pvsconfigFilePathTextBox.Text = StandaloneTool.instance.GetEvbenorConfigPath();

            var preprocessors = new StringBuilder();
            // Each enum value that carries a Description attribute adds one bulleted line to the
            // description text; values without one are left out.
            foreach (CLMonitoringPreprocessor monitoringValue in Enum.GetValues(typeof(CLMonitoringPreprocessor)))
            {
                var descriptionAttr = monitoringValue.GetAttributes<DescriptionAttribute, CLMonitoringPreprocessor>();
                if (descriptionAttr.Any())
                {
                    preprocessors.Append(Environment.NewLine)
                                 .Append("    • ")
                                 .Append(descriptionAttr.First().Description);
                }
            }
            mainDescriptionTextBlock.Text = ResourcesIndependent.MonitoringDescription + preprocessors.ToString();
            suppressFileDescriptionTextBlock.Text = ResourcesIndependent.MonitoringOptionsSuppressFileDescription;
            pvsconfigFileDescriptionTextBlock.Text = ResourcesIndependent.MonitoringOptionsPVSConfigFileDescription;
            dumpFileDescriptionTextBlock.Text = ResourcesIndependent.MonitoringOptionsDumpFileDescription;
            wrapCompilersDescriptionTextBlock.Text = ResourcesIndependent.MonitoringOptionsWrapCompilersDescription;

            // The window icon is converted from the package's Win32 icon handle at its native
            // size.
            Icon = Imaging.CreateBitmapSourceFromHIcon(BelraVex.ObmeRix.Resources.Package.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            new ControlStyleUtils.WPFFontSettings().SetFontSettingsForWindow(this);
            startButton.Content = ResourcesIndependent.ButtonContentStartMonitoring;
        }
        #endregion

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on the Start button rather than on the first path box.
            startButton.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while the client is monitoring or analyzing, and this includes
            // Escape.
            if (_monitoringClient.CurrentStatus != MonitoringStatus.NotRunning)
            {
                e.Cancel = true;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through Close, so Window_Closing can still cancel it.
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // An invalid license closes the dialog instead of starting anything.
            if (Utility.IsLicenseInvalid())
            {
                Close();
                return;
            }

            // Repeats the focus-loss checks; on the first bad path, PathIsValid shows the warning
            // and focus moves to that box.
            if (!PathIsValid(suppressFilePathTextBox.Text))
            {
                suppressFilePathTextBox.Focus();
                return;
            }
            if (!PathIsValid(pvsconfigFilePathTextBox.Text))
            {
                pvsconfigFilePathTextBox.Focus();
                return;
            }

            // Wrapping compilers during live monitoring needs an administrator; when a dump file
            // is set the check is skipped, and IsElevated shows its own warning when it fails.
            if (!string.IsNullOrEmpty(wrapCompilersTextBox.Text) && String.IsNullOrEmpty(dumpFilePathTextBox.Text) && !IsElevated())
            {
                wrapCompilersTextBox.Focus();
                return;
            }

            // An empty dump path means live monitoring; any other text is treated as a dump to
            // analyze.
            if (String.IsNullOrEmpty(dumpFilePathTextBox.Text))
            {
                StartMonitoring();
            }
            else
            {
                AnalyzeFromDump();
            }
        }

        private bool PathIsValid(string path)
        {
            // An empty path counts as valid, so leaving a box empty is allowed; only a non-empty
            // path to a missing file fails, after a warning is shown.
            if (!string.IsNullOrEmpty(path) && !File.Exists(path))
            {
                Utility.WarningMessage(ResourcesIndependent.FileNotExists, this);
                return false;
            }
            return true;
        }

        private bool IsElevated()
        {
            // Checks whether the current Windows identity is in the built-in Administrators role.
            var isElevated = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (!isElevated)
                Utility.WarningMessage(ResourcesIndependent.ElevatedPrivilegesRequired, this);
            return isElevated;
        }

        private void suppressFilePathTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!PathIsValid(suppressFilePathTextBox.Text))
            {
                // Marking the preview event handled keeps keyboard focus in the box until the path
                // is fixed or cleared.
                e.Handled = true;
            }
        }

        private void pvsconfigFilePathTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!PathIsValid(pvsconfigFilePathTextBox.Text))
            {
                e.Handled = true;
            }
        }

        private void dumpFilePathTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!PathIsValid(dumpFilePathTextBox.Text))
            {
                e.Handled = true;
            }
        }

        private void dumpFilePathTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The button label follows the mode that Start will pick.
            startButton.Content = String.IsNullOrWhiteSpace(dumpFilePathTextBox.Text) ?
                ResourcesIndependent.ButtonContentStartMonitoring :
                ResourcesIndependent.ButtonContentAnalyzeDump;
        }

        private void suppressFilePathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return opens the file dialog for this box instead of the default key handling.
            if (e.Key == Key.Return)
            {
                suppressFileButtonClick();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void pvsconfigFilePathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                pvsconfigFileButtonClick();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void dumpFilePathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                dumpFileButtonClick();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void suppressFileButton_Click(object sender, RoutedEventArgs e)
        {
            suppressFileButtonClick();
        }

        private void pvsconfigFileButton_Click(object sender, RoutedEventArgs e)
        {
            pvsconfigFileButtonClick();
        }

        private void dumpFileButton_Click(object sender, RoutedEventArgs e)
        {
            dumpFileButtonClick();
        }
        #endregion

        #region Methods
        private void suppressFileButtonClick()
        {
            try
            {
                var openDialog = new System.Windows.Forms.OpenFileDialog();
                // The older .suppress and newer .suppress.json extensions are offered as separate
                // filters, and .suppress is appended when the user types a name without an
                // extension.
                var oldSuppressFileExtension = ".suppress";
                var newSuppressFileExtension = ".suppress.json";
                openDialog.DefaultExt = oldSuppressFileExtension;
                openDialog.Filter = $"Suppression files (*{oldSuppressFileExtension})|*{oldSuppressFileExtension}|" +
                                    $"Suppression files (*{newSuppressFileExtension})|*{newSuppressFileExtension}";
                openDialog.AddExtension = true;
                // The WinForms dialog is shown with this WPF window, wrapped, as its owner; the
                // box is updated only when the user confirms with OK.
                if (openDialog.ShowDialog(new NativeWindowWrapper(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    suppressFilePathTextBox.Text = openDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                // Any failure while showing the dialog is reported as an error message instead of
                // propagating.
                Utility.ErrorMessage(ex.Message, this);
            }
        }

        private void pvsconfigFileButtonClick()
        {
            try
            {
                var openDialog = new System.Windows.Forms.OpenFileDialog();
                var pvsconfigFileExtension = ".pvsconfig";
                openDialog.DefaultExt = pvsconfigFileExtension;
                openDialog.Filter = $"PVS-Studio Filters File (*{pvsconfigFileExtension})|*{pvsconfigFileExtension}";
                openDialog.AddExtension = true;
                if (openDialog.ShowDialog(new NativeWindowWrapper(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    pvsconfigFilePathTextBox.Text = openDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, this);
            }
        }

        private void dumpFileButtonClick()
        {
            try
            {
                var openDialog = new System.Windows.Forms.OpenFileDialog();
                openDialog.DefaultExt = ".gz";
                // Dumps are accepted as .gz, .zip or .xml files, with .gz as the default
                // extension.
                openDialog.Filter = "Dump Files (*.gz;*.zip;*.xml)|*.gz;*.zip;*.xml";
                openDialog.AddExtension = true;
                if (openDialog.ShowDialog(new NativeWindowWrapper(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    dumpFilePathTextBox.Text = openDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, this);
            }
        }

        private void StartMonitoring()
        {
            try
            {
                // Does nothing when monitoring or analysis is already running.
                if (_monitoringClient.CurrentStatus == MonitoringStatus.NotRunning)
                {
                    // The button is disabled before starting so that a second click cannot start
                    // twice; it is re-enabled only when StartMonitoring reports failure.
                    startButton.IsEnabled = false;
                    if (_monitoringClient.StartMonitoring(suppressFilePathTextBox.Text,
                                                          pvsconfigFilePathTextBox.Text,
                                                          wrapCompilersTextBox.Text))
                    {
                        Hide();
                        // After a successful start, the dialog is hidden rather than closed, and
                        // the host window is minimized asynchronously.
                        NativeMethods.ShowWindowAsync(ProcessingEngine.PluginInstance.GetParent().Handle, SwShowMinimized);
                    }
                    else
                    {
                        startButton.IsEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                Utility.ErrorMessage(e.Message, this);
            }
        }

        private void AnalyzeFromDump()
        {
            // The texts are read here on the UI thread, because WPF controls may only be accessed
            // from the thread that owns them, and the analysis runs on a new thread.
            var suppressFile = suppressFilePathTextBox.Text;
            var pvsconfigFile = pvsconfigFilePathTextBox.Text;
            var dumpFile = dumpFilePathTextBox.Text;
            try
            {
                if (_monitoringClient.CurrentStatus == MonitoringStatus.NotRunning)
                {
                    // The window is hidden first; the analysis then runs on a separate thread so
                    // the UI stays responsive, and this method returns at once.
                    Hide();
                    new System.Threading.Thread(() =>
                    {
                        _monitoringClient.AnalyzeFromDump(suppressFile,
                                                          pvsconfigFile,
                                                          dumpFile);
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, this);
            }
        }
        #endregion
    }
}
