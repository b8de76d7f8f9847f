/*
 * A tool window pane that hosts the dynamic error list control and connects it to a dedicated
 * Output window pane. The constructor publishes the instance through the static
 * ObmeRix.EVBENORErrorList_pane. Window creates the control lazily through CreateControl.
 * OnToolWindowCreated sets the caption, then wraps the Output pane in a WindowStatus and hands it
 * both to the frame as its view helper and to the control. A static flag, set once the Output pane
 * exists, is shared by every instance of this class. After it is set, later instances get no
 * control and skip OnToolWindowCreated entirely.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix
{
    [Guid("CF7341E6-9713-4309-bea6-cdb743e1804d")]
    [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
    public class DynamicWindowPane : ToolWindowPane
    {
        /// <summary>
        /// This flag is static, so it is shared across all instances. OutputWindowPane sets it the
        /// first time a pane is obtained, and it is never cleared.
        /// </summary>
        private static volatile bool _paneAlreadyInitialized;

        public DynamicWindowPane() : base(null)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for class {0}.", this.GetType().Name));
            this.BitmapResourceID = 300;
            this.BitmapIndex = 6;
            ObmeRix.EVBENORErrorList_pane = this;
        }

        /// <summary>
        /// Returns null once the flag is set, and the Lazy field then caches that null for its
        /// instance. Creating the control also attaches the package's error-list event handlers, so
        /// this must run at most once per control.
        /// </summary>
        private static DynamicErrorListControl CreateControl()
        {
            if (_paneAlreadyInitialized)
            {
                return null;
            }

            var control = new DynamicErrorListControl();
            ObmeRix.Package.AssignDynamicErrorListEvents();

            return control;
        }

        public override IWin32Window Window
        {
            get { return control.Value; }
        }

        /// <summary>
        /// With the default Lazy mode, CreateControl runs at most once per pane instance, even if
        /// several threads read Window at the same time.
        /// </summary>
        private System.Lazy<DynamicErrorListControl> control = new System.Lazy<DynamicErrorListControl>(CreateControl);

        private volatile IVsOutputWindowPane outputWindowPane; 

        public string NominalCaption;

        /// <summary>
        /// Order matters here. control.Value is read before OutputWindowPane sets the static flag,
        /// so the first pane still gets a real control.
        /// </summary>
        public override void OnToolWindowCreated()
        {
            if (_paneAlreadyInitialized)
            {
                return;
            }

            base.OnToolWindowCreated();

            var _control = control.Value;
            var _p = (ObmeRix)this.Package;
            // The caption comes from the package's resource string "@110". NominalCaption keeps it
            // so it is still available after Caption changes.
            NominalCaption = _p.GetResourceString("@110");
            Caption = NominalCaption;

            var status = new WindowStatus(OutputWindowPane);

            // ThrowOnFailure turns a failing HRESULT from SetProperty into an exception, which
            // stops the status object from reaching the control.
            ErrorHandler.ThrowOnFailure(
                ((IVsWindowFrame)this.Frame).SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, status)
            );

            DynamicErrorListControl.Instance.CurrentState = status;
        }

        /// <summary>
        /// Built on first use. FTW_fForceCreate makes sure the Output tool window exists. A pane
        /// with a fixed GUID is then created, titled with the application name, initially hidden
        /// and not cleared with the solution, and read back with GetPane.
        /// </summary>
        private IVsOutputWindowPane OutputWindowPane
        {
            get
            {
                if (outputWindowPane == null)
                {
                    var uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
                    var rguidEnumOfEditors = new Guid(EnvDTE.Constants.vsWindowKindOutput);
                    IVsWindowFrame ppWindowFrame;
                    ErrorHandler.ThrowOnFailure(uiShell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fForceCreate, ref rguidEnumOfEditors, out ppWindowFrame));
                    
                    var outputService = (IVsOutputWindow)GetService(typeof(SVsOutputWindow));
                    var paneGuid = new Guid("{4A6F1229-02E5-4a56-97F6-C618FF626190}");
                    var pvsstudio = (ObmeRix)this.Package; 
                    string paneTitle = EnvironmentUtils.GetAppName();
                    ErrorHandler.ThrowOnFailure(outputService.CreatePane(ref paneGuid, paneTitle, 0, 0));
                    IVsOutputWindowPane pane;
                    ErrorHandler.ThrowOnFailure(outputService.GetPane(ref paneGuid, out pane));

                    outputWindowPane = pane;

                    // The shared flag is only set when GetPane actually returned a pane.
                    if (outputWindowPane != null)
                    {
                        _paneAlreadyInitialized = true;
                    }
                }

                return outputWindowPane;
            }
        } 
    }
}
