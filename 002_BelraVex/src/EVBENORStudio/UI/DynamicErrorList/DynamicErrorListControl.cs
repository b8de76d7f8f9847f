/*
 * Hosts the analyzer's error list as a WinForms user control. The constructor builds the designer
 * components and creates the tray notifier. It then wires the SourceGrid-based grid to a
 * PlogController and applies filters, icons and shortcut text. The static Instance property
 * exposes the live control, and the constructor assigns it before anything else runs. Vertical
 * scrolling feeds a 15-second timer that decides when the best-warnings tip appears, and the
 * cached reminder flag gates both that timer and the tip. RefreshButtonAndColumnVisibility reads
 * analysis-group buttons and optional columns from the global settings on every call.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using SourceGrid.Cells.Models;
using SourceGrid.Cells.Controllers;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.UI.Docking;
using BelraVex.ObmeRix.UI.Settings;
using SourceGrid;
using BelraVex.ObmeRix.UI.Notification;
using BelraVex.ObmeRix.Reminder;
using BelraVex.ObmeRix.SolutionCheck;
using BelraVex.ObmeRix.UI.Annotations;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using BelraVex.ObmeRix.UI.EnvDTE;
using BelraVex.ObmeRix.UI.OutputWindow;
using BelraVex.ObmeRix.UI.Toolbars;
using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using EnvDTE;
using System.ComponentModel;
using BelraVex.ObmeRix.UI;


namespace BelraVex.ObmeRix.UI.DynamicErrorList {
    public partial class DynamicErrorListControl : UserControl {
        #region Fields

        /// <summary>
        /// Backs Instance. The constructor writes it, and volatile makes a read on another thread
        /// see the latest assignment.
        /// </summary>
        private static volatile DynamicErrorListControl _instance = null;

        private WindowStatus currentState;

        private ComponentResourceManager resources = new ComponentResourceManager(typeof(DynamicErrorListControl));

        /// <summary>
        /// Its value, 10, also serves as a column index in InitializeErrorList and
        /// RefreshButtonAndColumnVisibility. With ExpectedColumnCount at 11, that is the last
        /// column, which is the one given the FalseAlarm image model.
        /// </summary>
        private const int SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage = 10;

        private volatile string _previousUIFiltersState;

        private volatile string _previousGlobalFilterState;

        private string sqlStr4_FalseAlarms;

        private int LastSelRow;

        public bool LogModified;

        private string sqlBestWarnings;

        /// <summary>
        /// The constructor fills this set with four toolbar buttons. Because it is readonly, only
        /// the constructor can assign the reference.
        /// </summary>
        private readonly HashSet<object> _checkedStateUnpreservedToolstripButtons;

        private PlogController _plogController;

        /// <summary>
        /// Stays null until DontShowBestWarningsReminded is first read or set. After that it caches
        /// either the dialog's DontShowAgain answer or the value that was set.
        /// </summary>
        private bool? dontShowBestWarningsReminded;

        private const string and_token = " AND ";
        private const string or_token = " OR ";
        private const string Dots = "...";

        /// <summary>
        /// Cleared by the first Paint, so the three level-button tooltips are set only once.
        /// </summary>
        private bool _needToSetToolTips = true;
        private bool _needSetMenuShortcuts = true;

        private string _uiNoFAandLevelsExpression = string.Empty;
        private string QFilterCodes = string.Empty;
        private string QFilterCWE = string.Empty;
        private string QFilterSAST = string.Empty;
        private string QFilterMessages = string.Empty;
        private string QFilterFiles = string.Empty;
        private string QFilterProjects = string.Empty;

        private string _currentLogFile = string.Empty;

        private Dictionary<Component, bool> savedButtonChecked = new Dictionary<Component, bool>();
        private List<ToolStripButton> _restrictionAffectedButtons = new List<ToolStripButton>();

        private IContainer components;
        private ContextMenuStrip EVBENORContextMenuStrip;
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
        private ToolStripMenuItem addTODOItemToTaskListToolStripMenuItem;
        private ToolStripMenuItem iDToolStripMenuItem;
        private ToolStripMenuItem showFullPathFileItem;
        private ToolStripMenuItem removeFromRetiredMessagesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem addSelectedMessagesToSuppressionBaseToolStripMenuItem;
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
        private ToolStripSeparator toolStripSeparatorSuppressEnd;
        private ToolStripButton toolStripButtonShowBestWarnings;
        private ToolStripButton toolStripButtonHide;
        private ToolStripDropDownButton toolStripButtonDontCheckFiles;
        private ToolStripSeparator toolStripSeparator4;
        private EVBENORToolStrip EVBENORToolStrip;
        private EVBENORToolStrip FiltersToolStrip;
        private EVBENORToolStrip AdditionalActionsToolStrip;
        private ToolStripDropDownButton toolStripButtonOpenAnalyzedSourceFiles;
        private ToolStripMenuItem openAnalyzedSourceFilesMenuItem;
        private ToolStripMenuItem cWEIDToolStripMenuItem;
        private ToolStripMenuItem sASTToolStripMenuItem;

        #endregion Fields

        #region Static Fields

        public static DTE2 DTE = null;

        #endregion Static Fields

        #region Constructors

        public DynamicErrorListControl() {
            // Assigned before InitializeComponent, so any code that reads Instance during
            // initialization gets this control instead of asking the plugin to build another
            // window.
            _instance = this;
            InitializeComponent();
            // InitializeNotify has to run before InitializeErrorList, because InitializeErrorList
            // calls HideIcon on tray_EVBENOR and would fail on a null field.
            InitializeNotify();

            // Filled before InitializeErrorList runs, so anything that method reaches already
            // finds these four buttons in the set.
            _checkedStateUnpreservedToolstripButtons = new HashSet<object> {
                toolStripButtonAdditionalActions,
                toolStripButton_Filters,
                toolStripButton_PrevMsg,
                toolStripButton_NextMsg
            };

            InitializeErrorList();

            // All three toolbars share this one renderer instance.
            var toolbarsRenderer = new EVBENORToolStripRenderer();
            EVBENORToolStrip.Renderer = toolbarsRenderer;
            FiltersToolStrip.Renderer = toolbarsRenderer;
            AdditionalActionsToolStrip.Renderer = toolbarsRenderer;

            // These steps run only after InitializeErrorList has created the controller, the
            // columns and the data binding.
            UpdateAnalysisGroupButtonsEnableability();

            ApplyGlobalFilters();
            DumpTestData();
            UpdateToolstripIcons();
            UpdateContextMenuIcons();
            UpdateShortcutKeyDisplayStringsForToolStripMenu();

            // The selection and paint handlers are attached only after the initial filter and icon
            // updates, so those updates do not reach either handler.
            EVBENORErrorList.Selection.SelectionChanged += Selection_SelectionChanged;
            this.Paint += DynamicErrorListControl_Paint;

            // Rescaling buttons
            Utility.RescaleToolstripIcons(AdditionalActionsToolStrip);
            // Runs after UpdateToolstripIcons and UpdateContextMenuIcons, so it rescales the icons
            // those calls assigned.
            Utility.RescaleToolstripIcons(FiltersToolStrip);
            Utility.RescaleToolstripIcons(EVBENORToolStrip);

            // Every vertical scroll of the grid goes through DataGrid_VScrollPositionChanged,
            // which decides when the best-warnings tip appears.
            EVBENORErrorList.VScrollPositionChanged += DataGrid_VScrollPositionChanged;
        }

        /// <summary>
        /// Null until the first scroll. Each time the previous timer has stopped, a new one
        /// replaces it.
        /// </summary>
        System.Timers.Timer lastScrollTimer;

        void StartScrollTimer()
        {
            // Returns early in two cases. If a timer is already running, the new scroll joins the
            // same 15-second window. If the reminder is off, no timer is needed at all.
            if (lastScrollTimer?.Enabled == true 
                || Instance.DontShowBestWarningsReminded)
                return;

            // Enabling the timer starts a 15000 ms window. No SynchronizingObject is set, so
            // Elapsed is raised on a thread-pool thread. When it fires, it resets the grid's
            // scroll-line count, so only lines scrolled inside one window ever add up.
            lastScrollTimer = new System.Timers.Timer(15000);
            lastScrollTimer.Enabled = true;
            lastScrollTimer.Elapsed += (s, e) =>
            {
                EVBENORErrorList.NumberOfScrollLinesOnLastTime = 0;
                // AutoReset defaults to true, so without Stop the timer would keep firing every 15
                // seconds until disposed.
                lastScrollTimer.Stop();
                lastScrollTimer.Dispose();
            };
        }

        /// <summary>
        /// Example: if the grid counts 15 or more scrolled lines before the timer elapses, this
        /// handler stops and disposes the timer, resets the count to 0 and shows the tip. If only
        /// 14 lines are scrolled and the user then pauses, the timer resets the count instead and
        /// no tip appears.
        /// </summary>
        private void DataGrid_VScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
        {
            StartScrollTimer();

            if (!Instance.DontShowBestWarningsReminded
                && EVBENORErrorList.NumberOfScrollLinesOnLastTime >= 15)
            {
                // lastScrollTimer cannot be null here. StartScrollTimer skips creating a timer
                // only when one is already enabled or when the reminder is off, and the second
                // case already fails the check above.
                lastScrollTimer.Stop();
                lastScrollTimer.Dispose();
                EVBENORErrorList.NumberOfScrollLinesOnLastTime = 0;
                Instance.ShowWindowBestWarningsTip();
            }
        }

        /// <summary>
        /// toolTip1.SetToolTip accepts a Control, not a tool strip item, so each tooltip is
        /// attached to the level button's UnderlyingButton. This work happens on the first paint
        /// rather than in the constructor.
        /// </summary>
        void DynamicErrorListControl_Paint(object sender, EventArgs e) {
            if (!_needToSetToolTips)
                return;

            toolTip1.SetToolTip(toolstrip_L1Warnings.UnderlyingButton, "Level 1 Warnings (High Certainty)");
            toolTip1.SetToolTip(toolstrip_L2Warnings.UnderlyingButton, "Level 2 Warnings (Medium Certainty)");
            toolTip1.SetToolTip(toolstrip_L3Warnings.UnderlyingButton, "Level 3 Warnings (Low Certainty)");

            _needToSetToolTips = false;
        }

        /// <summary>
        /// While this is true, DontShowBestWarningsReminded returns true whatever the cached dialog
        /// answer is.
        /// </summary>
        bool _isAnyReminderShowedForThisRunVisualStudio = false;

        /// <summary>
        /// Creates tray_EVBENOR with this control as its constructor argument. It routes the tray's
        /// abort request and clicks to handlers in this class.
        /// </summary>
        private void InitializeNotify() {
            tray_EVBENOR = new Notify(this);
            tray_EVBENOR.AbortAnalysis += Tray_EVBENOR_AbortAnalysis;
            tray_EVBENOR.Click += tray_EVBENOR_BalloonTipClicked;
        }

        /// <summary>
        /// Returns 0 when the view status is None and 1 when it is Custom. Otherwise it returns the
        /// grid's row count less one, so a grid of 101 rows reports 100.
        /// </summary>
        public int VisibleRowsCount =>
            _plogController.GetViewStatus == PlogController.ViewStatus.None
            ? 0
            : _plogController.GetViewStatus == PlogController.ViewStatus.Custom
            ? 1
            : EVBENORErrorList.Rows.Count - 1;

#endregion Constructors

        #region Properties

        public Notify tray_EVBENOR;

        const int MinMessagesCountToShowTip = 1000;
        const int MinMessagesCountToShowTipBestWarnings = 50;

        public PlogController Plog => _plogController;

        bool bestWarningsButtonWasChecked = false;

        public bool DontShowBestWarningsReminded
        {
            get
            {
                // The first read, when nothing has been set yet, builds a ReminderDialog only to
                // read its DontShowAgain value, then disposes it immediately. Later reads use the
                // cached value.
                if (!dontShowBestWarningsReminded.HasValue)
                {
                    using (ReminderDialog reminder = new ReminderDialog(Resources.BestWarningsTip, Resources.BestWarningStartUse, "here", Resources.BestWarningsTipLink, true))
                        dontShowBestWarningsReminded = reminder.DontShowAgain;
                }

                // True when any of three flags holds: the saved answer, a reminder already shown
                // during this Visual Studio run, or the best-warnings button having been checked.
                return dontShowBestWarningsReminded == true
                    || _isAnyReminderShowedForThisRunVisualStudio
                    || bestWarningsButtonWasChecked;
            }
            set
            {
                // Only replaces the cached answer. The other two flags can still make the getter
                // return true.
                dontShowBestWarningsReminded = value;
            }
            
        }

        /// <summary>
        /// Gets the instance of the static class
        /// </summary>
        public static DynamicErrorListControl Instance {
            get {
                // If no control exists yet, the plugin is asked to initialize the error-list
                // window. The constructor assigns _instance as its first step, so building the
                // control that way is what fills the field.
                if (_instance == null) {
                    ProcessingEngine.PluginInstance.InitializeErrorListWindow();
                }
                return _instance;
            }
        }



        public WindowStatus CurrentState {
            get {
                return currentState;
            }
            set {
                // Rejects null before any state changes.
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                currentState = value;
                // Subscribes RefreshValues to the new state's StatusChange event, then calls it
                // once right away, so the UI reflects the new state without waiting for its first
                // change.
                currentState.StatusChange += RefreshValues;
                RefreshValues(this, null);
            }
        }

        public string CurrentLogDirectory = string.Empty;
        public string CurrentLogFile
        {
            get => _currentLogFile;
            set
            {
                // Accepts a path only if it is non-blank and FileInfo can be constructed from it
                // without an ArgumentException. Any other input stores an empty string. For
                // example, a value of spaces only, or one containing characters that FileInfo
                // rejects, leaves CurrentLogFile empty.
                var validPath = false;
                if (!String.IsNullOrWhiteSpace(value))
                {
                    try
                    {
                        var info = new FileInfo(value);
                        validPath = true;
                    }
                    catch (ArgumentException)
                    {
                        validPath = false;
                    }
                }
                _currentLogFile = validPath ? value : String.Empty;
            }
        }

        #endregion Properties

        #region Methods

        #region Initialization

        string _lastSortString = string.Empty;

        /// <summary>
        /// Passed to the grid's Initialize call. Every column index used below, from 0 to 10, falls
        /// within this count.
        /// </summary>
        private const int ExpectedColumnCount = 11;
        private void InitializeErrorList() {
            tray_EVBENOR.HideIcon();

            EVBENORErrorList.Columns.ColumnWidthChanged += ColWidthChanged;

            EVBENORErrorList.PreviewKeyDown += EVBENORErrorList_PreviewKeyDown;            

            // The controller receives the grid and SelectBindingView before the grid is
            // initialized and before its columns exist.
            _plogController = new PlogController(EVBENORErrorList, SelectBindingView);

            EVBENORErrorList.Initialize(ExpectedColumnCount, 6, true, toolStripButtonAdditionalActions);

            // Columns must be created before binding and positioning. Every Columns[n] lookup
            // below also depends on these columns existing.
            CreateColumns(EVBENORErrorList.Columns);
            DataBindingReConnect();
            SetInitialColPositions();

            // Дополнительные параметры форматирования ячеек таблицы
            EVBENORErrorList.Columns[1].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[8].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[3].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[4].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[5].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[7].DataCell.AddController(ToolTipText.Default);
            EVBENORErrorList.Columns[0].DataCell.AddController(ToolTipText.Default);

            // The tooltip columns all share the same ToolTipText controller and
            // EVBENORToolTipModel instances. Columns 2, 6 and 9 get neither.
            EVBENORErrorList.Columns[1].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[8].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[3].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[4].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[5].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[7].DataCell.Model.AddModel(EVBENORToolTipModel.Default);
            EVBENORErrorList.Columns[0].DataCell.Model.AddModel(EVBENORToolTipModel.Default);

            // Custom value models replace the default for columns 7, 3, 4 and 8. The project and
            // file models also receive the grid.
            EVBENORErrorList.Columns[7].DataCell.Model.ValueModel = new EVBENORProjectNamesValueModel(EVBENORErrorList);
            EVBENORErrorList.Columns[3].DataCell.Model.ValueModel = new EVBENORErrorCodeValueModel();
            EVBENORErrorList.Columns[4].DataCell.Model.ValueModel = new PVSCWEValueModel();
            EVBENORErrorList.Columns[8].DataCell.Model.ValueModel = new EVBENORFileValueModel(EVBENORErrorList);

            // Each of columns 3, 4, 5, 1 and 8 gets its own cursor controller, all using the
            // default cursor.
            EVBENORErrorList.Columns[3].DataCell.AddController(new EVBENORCursorController(System.Windows.Forms.Cursors.Default, false));
            EVBENORErrorList.Columns[4].DataCell.AddController(new EVBENORCursorController(System.Windows.Forms.Cursors.Default, false));
            EVBENORErrorList.Columns[5].DataCell.AddController(new EVBENORCursorController(System.Windows.Forms.Cursors.Default, false));
            EVBENORErrorList.Columns[1].DataCell.AddController(new EVBENORCursorController(System.Windows.Forms.Cursors.Default, false));
            EVBENORErrorList.Columns[8].DataCell.AddController(new EVBENORCursorController(System.Windows.Forms.Cursors.Default, false));

            // Each image model is keyed by a name: Level for column 0, FalseAlarm for column 10,
            // and FavIcon for column 1. Column 1's header cell gets the Header_FavIcon model.
            EVBENORErrorList.Columns[0].DataCell.Model.AddModel(new EVBENORImageModel("Level"));
            EVBENORErrorList.Columns[SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage].DataCell.Model.AddModel(new EVBENORImageModel("FalseAlarm"));
            EVBENORErrorList.Columns[1].DataCell.Model.AddModel(new EVBENORImageModel("FavIcon"));
            EVBENORErrorList.Columns[1].HeaderCell.Model.AddModel(new EVBENORImageModel("Header_FavIcon"));
            EVBENORErrorList.ToolTipText = string.Empty;

            SetInitialToolstripButtonsCheckState();

            // Strip visibility follows the checked state set by the call just above. Reversing the
            // two steps would show the strips according to the designer's checked state.
            FiltersToolStrip.Visible = toolStripButton_Filters.Checked;
            AdditionalActionsToolStrip.Visible = toolStripButtonAdditionalActions.Checked;
            RefreshButtonAndColumnVisibility();

            // Turns off SourceGrid's own clipboard handling for the grid.
            EVBENORErrorList.ClipboardMode = SourceGrid.ClipboardMode.None;
        }

        /// <summary>
        /// Reads SettingsManager.Instance.Settings afresh on every call, so calling it again
        /// applies changed settings to the five analysis buttons and five columns.
        /// </summary>
        public void RefreshButtonAndColumnVisibility() {
            this.toolStripButton_64.Visible = Utility.SettingsContainVisible64BitErrors(SettingsManager.Instance.Settings);
            this.toolStripButton_CS.Visible = Utility.SettingsContainVisibleCSErrors(SettingsManager.Instance.Settings);
            this.toolStripButton_MISRA.Visible = Utility.SettingsContainVisibleMISRAErrors(SettingsManager.Instance.Settings);
            this.toolStripButton_OWASP.Visible = Utility.SettingsContainVisibleOWASPErrors(SettingsManager.Instance.Settings);
            this.toolStripButton_AUTOSAR.Visible =
                Utility.SettingsContainVisibleAUTOSARErrors(SettingsManager.Instance.Settings);

            // Each call pairs the column's saved state with a second flag. Column 10 depends on
            // FalseAlarmsEnabled, 4 on DisplayCWE and 5 on DisplaySAST. Columns 2 and 7 use the
            // Order_IsVisible and Project_IsVisible flags kept in ColumnStates itself.
            EVBENORErrorList.SetColumnVisibility(SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage,
                                  propertyColumnStateIsVisible: SettingsManager.Instance.Settings.ColumnStates.FalseAlarm,
                                  propertyIsVisible: SettingsManager.Instance.Settings.FalseAlarmsEnabled,
                                  propertyIsToolStripSeparator: false);

            EVBENORErrorList.SetColumnVisibility(4,
                                  propertyColumnStateIsVisible: SettingsManager.Instance.Settings.ColumnStates.CWE,
                                  propertyIsVisible: SettingsManager.Instance.Settings.DisplayCWE,
                                  propertyIsToolStripSeparator: false);

            EVBENORErrorList.SetColumnVisibility(5,
                                  propertyColumnStateIsVisible: SettingsManager.Instance.Settings.ColumnStates.SAST,
                                  propertyIsVisible: SettingsManager.Instance.Settings.DisplaySAST,
                                  propertyIsToolStripSeparator: false);

            EVBENORErrorList.SetColumnVisibility(2,
                                  propertyColumnStateIsVisible: SettingsManager.Instance.Settings.ColumnStates.Order,
                                  propertyIsVisible: SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible,
                                  propertyIsToolStripSeparator: false);

            EVBENORErrorList.SetColumnVisibility(7,
                                  propertyColumnStateIsVisible: SettingsManager.Instance.Settings.ColumnStates.Project,
                                  propertyIsVisible: SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible,
                                  propertyIsToolStripSeparator: false);

        }
        #endregion Initialization
        #endregion Methods
    }
}
