/*
 * Hosts the analyzer message list: a grid, its toolstrips, quick-filter text boxes, a context menu
 * and a tray notifier, combined in one partial WinForms UserControl. The constructor stores the
 * newest instance in a static field and then builds the parts in a fixed order. The tray notifier
 * comes first, then the toolstrip button sets, then the grid with its controller, columns and cell
 * models, and finally renderers, filters, icons and event handlers. The static Instance getter
 * returns that stored control and asks the plugin to create the window when none exists yet.
 * CurrentState and the settings-driven visibility refresh keep the toolstrips in step with outside
 * state after construction.
 */
using EnvDTE;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.Win32;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.UI.Notification;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Models;
using Environment = System.Environment;
using SD = System.Drawing;

namespace BelraVex.ObmeRix.UI.DynamicErrorList {
    public partial class DynamicErrorListControl : UserControl {
        #region Debug Ctors

        /// <summary>
        /// Holds the control most recently constructed, since each constructor call overwrites it.
        /// It is volatile so that a thread reading Instance sees the latest write.
        /// </summary>
        private static volatile DynamicErrorListControl _instance;
        private static volatile ExecutionDlg _execDlg;

        #endregion Debug Ctors

        /// <summary>
        /// Backing field for CurrentState; it stays null until the setter is first called.
        /// </summary>
        private WindowStatus currentState;

        private const int SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage = 10;

        #region Properties

        /// <summary>
        /// The setter rejects null, subscribes RefreshValues to the new state's StatusChange event
        /// and then calls it once with null event args. The display therefore reflects the state at
        /// once rather than waiting for the next change.
        /// </summary>
        public WindowStatus CurrentState {
            get { return currentState; }
            set {
                if (value == null) throw new ArgumentNullException("value");
                currentState = value;
                currentState.StatusChange += RefreshValues;
                RefreshValues(this, null); // Force refresh status.
            }
        }

        /// <summary>
        /// Exposes the controller that InitializeErrorList creates during construction, so it is
        /// non-null once the constructor has finished.
        /// </summary>
        public PlogController Plog {
            get { return _plogController; }
        }

        /// <summary>
        /// If no control has been constructed yet, this asks the plugin to initialize the error
        /// list window and then returns _instance. The result is still null if that call did not
        /// construct a control.
        /// </summary>
        public static DynamicErrorListControl Instance {
            get {
                if (_instance == null) {
                    ProcessingEngine.PluginInstance.InitializeErrorListWindow();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The setter keeps a value only if it is not null or whitespace and the FileInfo
        /// constructor accepts it without an ArgumentException. The FileInfo is created purely as a
        /// check and is thrown away, and the file does not have to exist. For example, "   " is
        /// stored as an empty string, while a well-formed path to a file that is not there is kept.
        /// Exceptions other than ArgumentException from that constructor are not caught.
        /// </summary>
        public string CurrentLogFile {
            get { return _currentLogFile; }
            set {
                bool isValidPath = false;
                if (!string.IsNullOrWhiteSpace(value)) {
                    try {
                        new FileInfo(value);
                        isValidPath = true;
                    } catch (ArgumentException) {
                        isValidPath = false;
                    }
                }
                _currentLogFile = isValidPath ? value : string.Empty;
            }
        }

        #endregion


        #region Constructor

        public DynamicErrorListControl() {
            // The field is assigned before any initialisation, so Instance already returns this
            // object while the rest of the constructor is still running.
            _instance = this;
            InitializeComponent();
            // This must run before InitializeErrorList, which calls HideIcon on the tray notifier
            // created here.
            InitializeNotify();
            InitializeQuickFilterToolTips();

            InitializeCustomHelp();

            // Toolstrip buttons are split into a set whose checked state is not preserved and two
            // sets, ordinary and message-level, whose checked state is. All three sets are built
            // before InitializeErrorList runs its initial check-state setup.
            _checkedStateUnpreservedToolstripButtons = new HashSet<Object> {
                toolStripButtonAdditionalActions, toolStripButton_Filters, toolStripButton_PrevMsg,
                toolStripButton_NextMsg, toolStripButtonShowBestWarnings, toolStripButton_Help
            };

            _checkedStatePreservedToolstripButtons = new HashSet<ToolStripButton> {ToolStrip_Errors,
                toolStripButton_Gen, toolStripButton_OP, toolStripButton_64,
                toolStripButton_CS, toolStripButton_MISRA, toolStripButton_AUTOSAR, toolStripButton_OWASP};

            _checkedStatePreservedToolstripMLButtons = new HashSet<ToolStripMessageLevelButton> {
                toolstrip_L1Warnings, toolstrip_L2Warnings, toolstrip_L3Warnings
            };

            // Creates the grid controller, columns, cell models and button states that the steps
            // below depend on.
            InitializeErrorList();

            // A single renderer instance is shared by all three toolstrips.
            EVBENORToolStripRenderer renderer = new EVBENORToolStripRenderer();
            PVSToolStrip.Renderer = renderer;
            FiltersToolStrip.Renderer = renderer;
            AdditionalActionsToolStrip.Renderer = renderer;

            EVBENORContextMenuRenderer contextMenuRenderer = new EVBENORContextMenuRenderer();
            PVSContextMenuStrip.Renderer = contextMenuRenderer;

            // Enablement and global filters are applied only after the grid and its controller
            // exist.
            UpdateAnalysisGroupButtonsEnableability();
            ApplyGlobalFilters();
            DumpTestData();


            UpdateToolstripIcons();
            UpdateContextMenuIcons();

            UpdateShortcutKeyDisplayStringsForToolStripMenu();

            // Selection changes are wired only after the grid has been initialised and filled.
            PVSErrorList.Selection.SelectionChanged += Selection_SelectionChanged;

            // On the first paint this handler sets the level-button tooltips, and then it clears
            // its own flag.
            Paint += DynamicErrorListControl_Paint;

            Utility.RescaleToolstripIcons(AdditionalActionsToolStrip);
            Utility.RescaleToolstripIcons(FiltersToolStrip);
            Utility.RescaleToolstripIcons(PVSToolStrip);

            PVSErrorList.VScrollPositionChanged += DataGrid_VScrollPositionChanged;

            // Records the screen the control starts on; the Resize and display-settings handlers
            // below are attached alongside it.
            initialScreen = Screen.FromControl(this);

            Resize += ScreenChanging;
            SystemEvents.DisplaySettingsChanging += DpiChanging;

            Paint += RestoreDynamicErrorListDisplay;
        }

        /// <summary>
        /// Starts a single-shot 15-second timer. A call made while a previous timer is still
        /// enabled does nothing. When the timer elapses, it resets the grid's last-scroll line
        /// count to 0 and then stops and disposes itself. Because Stop clears Enabled, the next
        /// call after that creates a fresh timer. Elapsed runs on a thread-pool thread, because no
        /// SynchronizingObject is set.
        /// </summary>
        private void StartScrollTimer() {
            if (lastScrollTimer?.Enabled == true) return;

            lastScrollTimer = new System.Timers.Timer(15000);
            lastScrollTimer.Enabled = true;
            lastScrollTimer.Elapsed += delegate(Object o, System.Timers.ElapsedEventArgs e) {
                PVSErrorList.NumberOfScrollLinesOnLastTime = 0;

                lastScrollTimer.Stop();
                lastScrollTimer.Dispose();
            };
        }

        private void DataGrid_VScrollPositionChanged(Object sender, ScrollPositionChangedEventArgs e) {
        }


        /// <summary>
        /// Tooltips go on each button's UnderlyingButton, not on the toolstrip item itself. The
        /// _needToSetToolTips guard makes this work happen only once, on the first paint after
        /// construction.
        /// </summary>
        private void DynamicErrorListControl_Paint(Object sender, EventArgs e) {
            if (!_needToSetToolTips) return;
            toolTip1.SetToolTip(toolstrip_L1Warnings.UnderlyingButton, "Level 1 Warnings (High Certainty)");
            toolTip1.SetToolTip(toolstrip_L2Warnings.UnderlyingButton, "Level 2 Warnings (Medium Certainty)");
            toolTip1.SetToolTip(toolstrip_L3Warnings.UnderlyingButton, "Level 3 Warnings (Low Certainty)");
            toolTip1.SetToolTip(toolStripButtonShowBestWarnings.UnderlyingButton,
                                "Show the most interesting warnings among those found by the analyzer");
            _needToSetToolTips = false;
        }

        /// <summary>
        /// Creates the tray notifier and routes its abort request and click events to this control.
        /// </summary>
        private void InitializeNotify() {
            tray_EVBENOR = new Notify(this);
            tray_EVBENOR.AbortAnalysis += Tray_EVBENOR_AbortAnalysis;
            tray_EVBENOR.Click += tray_EVBENOR_BalloonTipClicked;
        }

        /// <summary>
        /// The help button text always comes from CustomResources. The tooltip is replaced only
        /// when the resource is non-empty, otherwise the existing tooltip is kept.
        /// </summary>
        private void InitializeCustomHelp() {
            toolStripButton_Help.Text = CustomResources.Get("HelpText");

            string toolTip = CustomResources.Get("HelpToolTip");
            if (!string.IsNullOrEmpty(toolTip)) {
                toolStripButton_Help.ToolTipText = toolTip;
            }
        }

        /// <summary>
        /// Each quick-filter tooltip is built from the box's current Text, a newline and the shared
        /// inverted-filters hint.
        /// </summary>
        private void InitializeQuickFilterToolTips() {
            var filters = new List<CustomToolStripTextBox> {
                QF_Codes, QF_CWE, QF_SAST, QF_Messages, QF_Projects, QF_Files
            };

            foreach (CustomToolStripTextBox filter in filters) {
                filter.ToolTipText = filter.Text + "\n" + Resources.InvertedFiltersToolTip;
            }
        }

        /// <summary>
        /// Returns 0 for an Empty view and 1 for a Custom view. Otherwise it returns one less than
        /// the grid's row count, so a grid holding 51 rows gives 50.
        /// </summary>
        public int VisibleRowsCount {
            get {
                if (_plogController.GetViewStatus == PlogController.ViewStatus.Empty) return 0;
                if (_plogController.GetViewStatus == PlogController.ViewStatus.Custom) return 1;
                return PVSErrorList.Rows.Count - 1;
            }
        }

        /// <summary>
        /// The controller is created with the grid before the grid's Initialize call. Columns are
        /// then created before data binding, and binding comes before the initial column positions
        /// are set. Cell controllers and models are added only after all of that.
        /// </summary>
        private void InitializeErrorList() {
            tray_EVBENOR.HideIcon();
            PVSErrorList.Columns.ColumnWidthChanged += ColWidthChanged;
            PVSErrorList.PreviewKeyDown += EVBENORErrorList_PreviewKeyDown;
            _plogController = new PlogController(PVSErrorList, SelectBindingView);
            PVSErrorList.Initialize(ExpectedColumnCount, 6, true, toolStripButtonAdditionalActions);
            CreateColumns();
            DataBindingReConnect();
            SetInitialColPositions();

            // These column indices get both a tooltip controller and a tooltip model. All
            // controllers are added in one pass, then all models in a second pass.
            int[] toolTipColumns = {1, 8, 3, 4, 5, 10, 7, 0};
            foreach (int column in toolTipColumns) {
                PVSErrorList.Columns[column].DataCell.AddController(SourceGrid.Cells.Controllers.ToolTipText.Default);
            }
            foreach (int column in toolTipColumns) {
                PVSErrorList.Columns[column].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            }

            // Columns 7, 3, 4 and 8 get custom value models, which replace how those cells obtain
            // their displayed values.
            PVSErrorList.Columns[7].DataCell.Model.ValueModel = new EVBENORProjectNamesValueModel(PVSErrorList);
            PVSErrorList.Columns[3].DataCell.Model.ValueModel = new EVBENORErrorCodeValueModel();
            PVSErrorList.Columns[4].DataCell.Model.ValueModel = new PVSCWEValueModel();
            PVSErrorList.Columns[8].DataCell.Model.ValueModel = new EVBENORFileValueModel(PVSErrorList);

            // These columns get a cursor controller that uses the default cursor.
            int[] cursorColumns = {3, 4, 5, 1, 8};
            foreach (int column in cursorColumns) {
                PVSErrorList.Columns[column].DataCell.AddController(new EVBENORCursorController(Cursors.Default, false));
            }

            // Image models are attached to the data cells of columns 0, 10 and 1, and to the
            // header cell of column 1.
            PVSErrorList.Columns[0].DataCell.Model.AddModel(new EVBENORImageModel("Level"));
            PVSErrorList.Columns[10].DataCell.Model.AddModel(new EVBENORImageModel("FalseAlarm"));
            PVSErrorList.Columns[1].DataCell.Model.AddModel(new EVBENORImageModel("FavIcon"));
            PVSErrorList.Columns[1].HeaderCell.Model.AddModel(new EVBENORImageModel("Header_FavIcon"));
            PVSErrorList.ToolTipText = string.Empty;

            SetInitialToolstripButtonsCheckState();
            // The filter and additional-action toolstrips take their visibility from their toggle
            // buttons, which were set by the call just above.
            FiltersToolStrip.Visible = toolStripButton_Filters.Checked;
            AdditionalActionsToolStrip.Visible = toolStripButtonAdditionalActions.Checked;
            PVSToolStrip.Click += StripToolOnClick;
            PVSToolStrip.MouseLeave += EndDrag;
            RefreshButtonAndColumnVisibility();
            PVSErrorList.ClipboardMode = ClipboardMode.None;

            // The registry value name is the MD5 of the button's Name under the user-level path.
            // Registry.GetValue returns null when the key is missing and false when only the value
            // is missing. Any stored value that is not a boxed bool becomes null through the as
            // cast.
            isBlinkStripButtonBestWarning =
                 Registry.GetValue(EnvironmentUtils.GetUserLevelRegistryPath(), toolStripButtonShowBestWarnings.Name.GetMD5(), false) as bool?;
            // The color theme is rescanned before UpdateColorTheme, so the update works from the
            // current theme.
            ColorThemeManager.Manager.RescanColorTheme();
            UpdateColorTheme();
        }

        /// <summary>
        /// Re-reads the current settings to show or hide each analyzer-group button and the
        /// best-warnings button. It then sets the visibility of columns 10, 4, 5, 2 and 7 from each
        /// column's stored state and a related settings flag.
        /// </summary>
        public void RefreshButtonAndColumnVisibility() {
            var settings = SettingsManager.Instance.Settings;
            toolStripButton_64.Visible = Utility.SettingsContainVisible64BitErrors(settings);
            toolStripButton_CS.Visible = Utility.SettingsContainVisibleCSErrors(settings);
            toolStripButton_MISRA.Visible = Utility.SettingsContainVisibleMISRAErrors(settings);
            toolStripButton_OWASP.Visible = Utility.SettingsContainVisibleOWASPErrors(settings);
            toolStripButton_AUTOSAR.Visible = Utility.SettingsContainVisibleAUTOSARErrors(settings);
            toolStripButtonShowBestWarnings.Visible = settings.ShowBestWarningsButton;

            PVSErrorList.SetColumnVisibility(10, settings.ColumnStates.FalseAlarm, settings.FalseAlarmsEnabled, false);
            PVSErrorList.SetColumnVisibility(4, settings.ColumnStates.CWE, settings.DisplayCWE, false);
            PVSErrorList.SetColumnVisibility(5, settings.ColumnStates.SAST, settings.DisplaySAST, false);
            PVSErrorList.SetColumnVisibility(2, settings.ColumnStates.Order, settings.ColumnStates.Order_IsVisible, false);
            PVSErrorList.SetColumnVisibility(7, settings.ColumnStates.Project, settings.ColumnStates.Project_IsVisible, false);
        }

        #endregion

        #region Fields

        #region Quick filters

        private string _uiNoFAandLevelsExpression = string.Empty;
        private string QFilterCodes = string.Empty;
        private string QFilterCWE = string.Empty;
        private string QFilterSAST = string.Empty;
        private string QFilterMessages = string.Empty;
        private string QFilterFiles = string.Empty;
        private string QFilterProjects = string.Empty;

        private const int MinMessagesCountToShowTipBestWarnings = 10;

        #endregion

        #region Persistence

        /// <summary>
        /// A public field that code outside this class can set directly.
        /// </summary>
        public string CurrentLogDirectory = string.Empty;
        private string _currentLogFile = string.Empty;
        private string sqlDisplayedSuppressFilesFilter = string.Empty;
        /// <summary>
        /// Maps toolstrip components to a saved checked state.
        /// </summary>
        private Dictionary<System.ComponentModel.Component, bool> savedButtonChecked = new Dictionary<System.ComponentModel.Component, bool>();
        private List<ToolStripButton> _restrictionAffectedButtons = new List<ToolStripButton>();

        /// <summary>
        /// Keys are compared with the OS-dependent path comparer rather than plain string equality.
        /// </summary>
        private readonly Dictionary<string, bool> toolStripButtonOpenDisplayedSuppressFiles_ActualItmes =
            new Dictionary<string, bool>(EnvironmentUtils.OSDependentPathComparer);

        #endregion

        #region Other members

        /// <summary>
        /// These are volatile so that reads from other threads see the latest stored filter state.
        /// </summary>
        private volatile String _previousUIFiltersState;
        private volatile String _previousGlobalFilterState;

        /// <summary>
        /// A static field, so it is shared by every instance of the control.
        /// </summary>
        public static DTE2 DTE;
        private String sqlStr4_FalseAlarms;
        private Int32 LastSelRow;
        public Boolean LogModified;
        private String sqlBestWarnings;
        private readonly HashSet<Object> _checkedStateUnpreservedToolstripButtons;
        private readonly HashSet<ToolStripButton> _checkedStatePreservedToolstripButtons;
        private readonly HashSet<ToolStripMessageLevelButton> _checkedStatePreservedToolstripMLButtons;

        #endregion


        /// <summary>
        /// Nullable because InitializeErrorList overwrites it with a registry read that can yield
        /// null.
        /// </summary>
        private bool? isBlinkStripButtonBestWarning = false;
        private String _lastSortString = String.Empty;
        private ComponentResourceManager resources = new ComponentResourceManager(typeof(DynamicErrorListControl));
        /// <summary>
        /// The column count passed to the grid's Initialize; the column indices used above run from
        /// 0 to 10.
        /// </summary>
        private int ExpectedColumnCount = 11;

        public Notify tray_EVBENOR;
        private Boolean _needToSetToolTips = true;
        private Boolean _needSetMenuShortcuts = true;
        private PlogController _plogController;
        private Boolean _isAnyReminderShowedForThisRunVisualStudio = false;
        /// <summary>
        /// Unlike MinMessagesCountToShowTipBestWarnings (10), this threshold is 1000.
        /// </summary>
        private const int MinMessagesCountToShowTip = 1000;
        const int _maxSuppressOrUnsuppressMessagesCount = 1000;

        private System.Timers.Timer lastScrollTimer;

        // ReSharper disable InconsistentNaming
        private const String and_token = " AND ";
        /// <summary>
        /// Both tokens are padded with spaces so they can be concatenated straight between
        /// expression parts.
        /// </summary>
        private const String or_token = " OR ";
        // ReSharper restore InconsistentNaming

        private Int32 clickCount = 0;
        private const String Dots = "...";

        /// <summary>
        /// These flags are volatile so that changes made from display-change handlers are seen on
        /// other threads.
        /// </summary>
        private volatile Boolean isPaintDisabled = false;
        private volatile Boolean isDpiChanged = false;
        /// <summary>
        /// Set once in the constructor from the screen the control is on at that time.
        /// </summary>
        private Screen initialScreen;
        #endregion

        #region Designer fields

        private IContainer components;
        private ContextMenuStrip EVBENORContextMenuStrip;
        /// <summary>
        /// An expression-bodied alias, so PVSContextMenuStrip and EVBENORContextMenuStrip are
        /// always the same object. The same pattern links PVSErrorList and PVSToolStrip to their
        /// designer fields.
        /// </summary>
        private ContextMenuStrip PVSContextMenuStrip => EVBENORContextMenuStrip;
        private ToolStripMenuItem markSelectedErrorsAsFalseAlarmsToolStripMenuItem;
        private ToolStripMenuItem removeFalseToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem toolStripMenuItem_Columns;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem projectsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem AddToUndetectMenuItem;
        private ToolStripMenuItem navigateToIDToolStripMenuItem;
        private ToolStripMenuItem hideAllMessagesFromToolStripMenuItem;
        private ToolTip toolTip1;
        private ToolTip toolTipBW;
        private ToolStripMenuItem addTODOItemToTaskListToolStripMenuItem;
        private ToolStripMenuItem iDToolStripMenuItem;
        private ToolStripMenuItem showFullPathFileItem;
        private ToolStripMenuItem removeFromRetiredMessagesToolStripMenuItem;
        private ToolStripMenuItem moveSelectedMessageToSuppressFilesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem addSelectedMessagesToSuppressionBaseToolStripMenuItem;
        private ToolStripMenuItem addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem;
        private ToolStripMenuItem moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton ToolStrip_Errors;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        public ToolStripButton toolStripButton_Gen;
        public ToolStripButton toolStripButton_OP;
        public ToolStripButton toolStripButton_64;
        public ToolStripButton toolStripButton_CS;
        public ToolStripButton toolStripButton_MISRA;
        public ToolStripButton toolStripButton_AUTOSAR;
        public ToolStripButton toolStripButton_OWASP;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator_FalseAlarms;
        private ToolStripButton toolStripButton_Filters;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton toolStripButton_PrevMsg;
        private ToolStripButton toolStripButton_NextMsg;
        private ToolStripButton toolStripButton_ClearFilters;
        private ToolStripSeparator toolStripSeparator11;
        private CustomToolStripTextBox QF_Projects;
        private ToolStripSeparator toolStripSeparator15;
        private CustomToolStripTextBox QF_Files;
        private ToolStripSeparator toolStripSeparator13;
        private CustomToolStripTextBox QF_Messages;
        private ToolStripSeparator toolStripSeparator12;
        private CustomToolStripTextBox QF_CWE;
        private ToolStripSeparator toolStripSeparator17;
        private CustomToolStripTextBox QF_SAST;
        private ToolStripSeparator toolStripSeparator18;
        private CustomToolStripTextBox QF_Codes;
        private ToolStripSeparator toolStripSeparator14;
        private EVBENORDataGrid EVBENORErrorList;
        private EVBENORDataGrid PVSErrorList => EVBENORErrorList;
        private ToolStripLabel toolStripLabelFalseAlarms;
        private ToolStripMenuItem markSelecledMessagesAsImportantToolStripMenuItem;
        public ToolStripMessageLevelButton toolstrip_L1Warnings;
        public ToolStripMessageLevelButton toolstrip_L2Warnings;
        public ToolStripMessageLevelButton toolstrip_L3Warnings;
        private ToolStripButton toolStripButtonAdditionalActions;
        private ToolStripButton toolStripButtonFA;
        private ToolStripSeparator toolStripSeparatorSuppressStart;
        private ToolStripButton toolStripButtonSuppressAll;
        private ToolStripButton toolStripButtonShowSuppressMessages;
        private ToolStripDropDownButton toolStripButtonOpenDisplayedSuppressFiles;
        private ToolStripSeparator toolStripSeparatorAfterFalseAlarms;
        private ToolStripMessageLevelButton toolStripButtonShowBestWarnings;
        private ToolStripDropDownButton toolStripButtonDontCheckFiles;
        private ToolStripSeparator toolStripSeparator4;
        private EVBENORToolStrip EVBENORToolStrip;
        private EVBENORToolStrip PVSToolStrip => EVBENORToolStrip;
        private EVBENORToolStrip FiltersToolStrip;
        private EVBENORToolStrip AdditionalActionsToolStrip;
        private ToolStripDropDownButton toolStripButtonOpenAnalyzedSourceFiles;
        private ToolStripMenuItem openAnalyzedSourceFilesMenuItem;
        private ToolStripMenuItem cWEIDToolStripMenuItem;
        private ToolStripMenuItem sASTToolStripMenuItem;
        public ToolStripButton toolRevealProgress;
        public ToolStripButton toolPauseResumeAnalysis;
        public ToolStripButton toolStopAnalysis;
        private ToolStripButton toolStripButton_Help;
        private ToolStripButton toolStripButtonReloadReport;

        #endregion
    }
}
