using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using BelraVex.ObmeRix.Common;
using BelraVex.ObmeRix.Common.SaferTrace;
using BelraVex.ObmeRix.Options;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using BelraVex.ObmeRix.VSPackage;
using SourceGrid;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  /// <summary>
  /// Dynamic Error List control.
  /// </summary>
  public partial class DynamicErrorListControl : UserControl
  {
    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStripButton toolStripButton_NextMsg;
    /// <summary>
    /// All three certainty buttons start checked and share toolStrip_LevelButton_Click.
    /// </summary>
    private ToolStripMessageLevelButton toolstrip_L1Warnings;
    private ToolStripMessageLevelButton toolstrip_L2Warnings;
    private ToolStripMessageLevelButton toolstrip_L3Warnings;
    private System.Windows.Forms.ToolStripButton toolStripButton_PrevMsg;

    /// <summary>
    /// Controls are added grid first and AdditionalActionsToolStrip last, so the toolbars stack
    /// top-down from AdditionalActions and the grid fills the rest; changing the add order reorders
    /// the docked strips.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.EVBENORContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.removeFalseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.removeFromRetiredMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
      this.AddToUndetectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.hideAllMessagesFromToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.openAnalyzedSourceFilesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripMenuItem_Columns = new System.Windows.Forms.ToolStripMenuItem();
      this.showFullPathFileItem = new System.Windows.Forms.ToolStripMenuItem();
      this.iDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.projectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.markSelecledMessagesAsImportantToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.addTODOItemToTaskListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.navigateToIDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.EVBENORErrorList = new BelraVex.ObmeRix.EVBENORDataGrid();
      this.FiltersToolStrip = new BelraVex.ObmeRix.UI.DynamicErrorList.EVBENORToolStrip();
      this.toolStripButton_ClearFilters = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_Projects = new CustomToolStripTextBox(Properties.Resources.FilterProjects);
      this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_Files = new CustomToolStripTextBox(Properties.Resources.FilterFiles);
      this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_Messages = new CustomToolStripTextBox(Properties.Resources.FilterMessages);
      this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_CWE = new CustomToolStripTextBox(Properties.Resources.FilterCWE);
      this.toolStripSeparator18 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_SAST = new CustomToolStripTextBox(Properties.Resources.FilterSAST);
      this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
      this.QF_Codes = new CustomToolStripTextBox(Properties.Resources.FilterCodes);
      this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
      this.EVBENORToolStrip = new BelraVex.ObmeRix.UI.DynamicErrorList.EVBENORToolStrip();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonAdditionalActions = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStrip_Errors = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButton_PrevMsg = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_NextMsg = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
      this.toolstrip_L1Warnings = new BelraVex.ObmeRix.UI.DynamicErrorList.ToolStripMessageLevelButton();
      this.toolstrip_L2Warnings = new BelraVex.ObmeRix.UI.DynamicErrorList.ToolStripMessageLevelButton();
      this.toolstrip_L3Warnings = new BelraVex.ObmeRix.UI.DynamicErrorList.ToolStripMessageLevelButton();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButton_Gen = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_OP = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_64 = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_CS = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_MISRA = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_AUTOSAR = new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_OWASP = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripLabelFalseAlarms = new System.Windows.Forms.ToolStripLabel();
      this.toolStripSeparator_FalseAlarms = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButton_Filters = new System.Windows.Forms.ToolStripButton();
      this.AdditionalActionsToolStrip = new BelraVex.ObmeRix.UI.DynamicErrorList.EVBENORToolStrip();
      this.toolStripButtonFA = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparatorSuppressStart = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonSuppressAll = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonShowSuppressMessages = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonShowBestWarnings = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparatorSuppressEnd = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonHide = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonDontCheckFiles = new System.Windows.Forms.ToolStripDropDownButton();
      this.toolStripButtonOpenAnalyzedSourceFiles = new System.Windows.Forms.ToolStripDropDownButton();
      this.cWEIDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sASTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.EVBENORContextMenuStrip.SuspendLayout();
      this.FiltersToolStrip.SuspendLayout();
      this.EVBENORToolStrip.SuspendLayout();
      this.AdditionalActionsToolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // EVBENORContextMenuStrip
      // 
      this.EVBENORContextMenuStrip.ImageScalingSize = new System.Drawing.Size(18, 18);
      this.EVBENORContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem,
            this.removeFalseToolStripMenuItem,
            this.toolStripSeparator16,
            this.addSelectedMessagesToSuppressionBaseToolStripMenuItem,
            this.removeFromRetiredMessagesToolStripMenuItem,
            this.toolStripSeparator8,
            this.AddToUndetectMenuItem,
            this.hideAllMessagesFromToolStripMenuItem,
            this.openAnalyzedSourceFilesMenuItem,
            this.toolStripSeparator7,
            this.toolStripMenuItem_Columns,
            this.showFullPathFileItem,
            this.toolStripSeparator5,
            this.copyToolStripMenuItem,
            this.markSelecledMessagesAsImportantToolStripMenuItem,
            this.addTODOItemToTaskListToolStripMenuItem,
            this.navigateToIDToolStripMenuItem});
      this.EVBENORContextMenuStrip.Name = "EVBENORContextMenuStrip";
      this.EVBENORContextMenuStrip.Size = new System.Drawing.Size(394, 341);
      this.EVBENORContextMenuStrip.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.EVBENORContextMenuStrip_Closed);
      this.EVBENORContextMenuStrip.Opened += new System.EventHandler(this.EVBENORContextMenuStrip_Opened);
      // 
      // markSelectedErrorsAsFalseAlarmsToolStripMenuItem
      // 
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_FalseAlarms;
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Name = "markSelectedErrorsAsFalseAlarmsToolStripMenuItem";
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Text = "Mark selected messages as False Alarms";
      this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Click += new System.EventHandler(this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem_Click);
      // 
      // removeFalseToolStripMenuItem
      // 
      this.removeFalseToolStripMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_FalseAlarmsRemove;
      this.removeFalseToolStripMenuItem.Name = "removeFalseToolStripMenuItem";
      this.removeFalseToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.removeFalseToolStripMenuItem.Text = "Remove False Alarm marks from selected messages";
      this.removeFalseToolStripMenuItem.Click += new System.EventHandler(this.removeFalseToolStripMenuItem_Click);
      // 
      // toolStripSeparator16
      // 
      this.toolStripSeparator16.Name = "toolStripSeparator16";
      this.toolStripSeparator16.Size = new System.Drawing.Size(390, 6);
      // 
      // addSelectedMessagesToSuppressionBaseToolStripMenuItem
      // 
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_suppression;
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Name = "addSelectedMessagesToSuppressionBaseToolStripMenuItem";
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Text = "Add selected messages to suppression file";
      this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Click += new System.EventHandler(this.addSelectedMessagesToSuppressionBaseToolStripMenuItem_Click);
      // 
      // removeFromRetiredMessagesToolStripMenuItem
      // 
      this.removeFromRetiredMessagesToolStripMenuItem.Name = "removeFromRetiredMessagesToolStripMenuItem";
      this.removeFromRetiredMessagesToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.removeFromRetiredMessagesToolStripMenuItem.Text = "Un-suppress selected messages";
      this.removeFromRetiredMessagesToolStripMenuItem.Click += new System.EventHandler(this.removeFromRetiredMessagesToolStripMenuItem_Click);
      // 
      // toolStripSeparator8
      // 
      this.toolStripSeparator8.Name = "toolStripSeparator8";
      this.toolStripSeparator8.Size = new System.Drawing.Size(390, 6);
      this.toolStripSeparator8.Visible = false;
      // 
      // AddToUndetectMenuItem
      // 
      this.AddToUndetectMenuItem.Name = "AddToUndetectMenuItem";
      this.AddToUndetectMenuItem.Size = new System.Drawing.Size(393, 24);
      this.AddToUndetectMenuItem.Text = "Hide all {0} errors";
      this.AddToUndetectMenuItem.Visible = false;
      this.AddToUndetectMenuItem.Click += new System.EventHandler(this.AddToUndetectMenuItem_Click);
      // 
      // hideAllMessagesFromToolStripMenuItem
      // 
      this.hideAllMessagesFromToolStripMenuItem.Name = "hideAllMessagesFromToolStripMenuItem";
      this.hideAllMessagesFromToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.hideAllMessagesFromToolStripMenuItem.Text = "Don't check files and hide all messages from...";
      this.hideAllMessagesFromToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.HideAllMessagesFromToolStripMenuItem_DropDownItemClicked);
      // 
      // openAnalyzedSourceFilesMenuItem
      // 
      this.openAnalyzedSourceFilesMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.icoSourceFile;
      this.openAnalyzedSourceFilesMenuItem.Name = "openAnalyzedSourceFilesMenuItem";
      this.openAnalyzedSourceFilesMenuItem.Size = new System.Drawing.Size(393, 24);
      this.openAnalyzedSourceFilesMenuItem.Text = "Analyzed source file(s)";
      this.openAnalyzedSourceFilesMenuItem.ToolTipText = "Source files that were analyzed to generate selected message";
      this.openAnalyzedSourceFilesMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.openAnalyzedSourceFilesMenuItem_DropDownItemClicked);
      // 
      // toolStripSeparator7
      // 
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.Size = new System.Drawing.Size(390, 6);
      // 
      // toolStripMenuItem_Columns
      // 
      this.toolStripMenuItem_Columns.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.iDToolStripMenuItem,
            this.projectsToolStripMenuItem,
            this.cWEIDToolStripMenuItem,
            this.sASTToolStripMenuItem});
      this.toolStripMenuItem_Columns.Name = "toolStripMenuItem_Columns";
      this.toolStripMenuItem_Columns.Size = new System.Drawing.Size(393, 24);
      this.toolStripMenuItem_Columns.Text = "Show Columns";
      // 
      // showFullPathFileItem
      // 
      this.showFullPathFileItem.Name = "showFullPathFileItem";
      this.showFullPathFileItem.Size = new System.Drawing.Size(393, 24);
      this.showFullPathFileItem.Text = "Show full path to file";
      this.showFullPathFileItem.Click += new System.EventHandler(this.ShowFullPathToFile);
      // 
      // iDToolStripMenuItem
      // 
      this.iDToolStripMenuItem.Name = "iDToolStripMenuItem";
      this.iDToolStripMenuItem.Size = new System.Drawing.Size(169, 24);
      this.iDToolStripMenuItem.Text = "Default Order";
      this.iDToolStripMenuItem.Click += new System.EventHandler(this.SetColumnVisibilityHandler);
      // 
      // projectsToolStripMenuItem
      // 
      this.projectsToolStripMenuItem.Name = "projectsToolStripMenuItem";
      this.projectsToolStripMenuItem.Size = new System.Drawing.Size(169, 24);
      this.projectsToolStripMenuItem.Text = "Project";
      this.projectsToolStripMenuItem.Click += new System.EventHandler(this.SetColumnVisibilityHandler);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(390, 6);
      // 
      // copyToolStripMenuItem
      // 
      this.copyToolStripMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_Copy;
      this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
      this.copyToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + C";
      this.copyToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.copyToolStripMenuItem.Text = "Copy selected messages to clipboard";
      this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
      // 
      // markSelecledMessagesAsImportantToolStripMenuItem
      // 
      this.markSelecledMessagesAsImportantToolStripMenuItem.Image = global::BelraVex.ObmeRix.Properties.Resources.placeholder;
      this.markSelecledMessagesAsImportantToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.markSelecledMessagesAsImportantToolStripMenuItem.Name = "markSelecledMessagesAsImportantToolStripMenuItem";
      this.markSelecledMessagesAsImportantToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.markSelecledMessagesAsImportantToolStripMenuItem.Text = "Mark selecled messages as Important";
      this.markSelecledMessagesAsImportantToolStripMenuItem.Click += new System.EventHandler(this.markSelecledMessagesAsImportantToolStripMenuItem_Click);
      // 
      // addTODOItemToTaskListToolStripMenuItem
      // 
      this.addTODOItemToTaskListToolStripMenuItem.Name = "addTODOItemToTaskListToolStripMenuItem";
      this.addTODOItemToTaskListToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.addTODOItemToTaskListToolStripMenuItem.Text = "Add TODO comments for selected messages";
      this.addTODOItemToTaskListToolStripMenuItem.Visible = false;
      this.addTODOItemToTaskListToolStripMenuItem.Click += new System.EventHandler(this.addTODOItemToTaskListToolStripMenuItem_Click);
      // 
      // navigateToIDToolStripMenuItem
      // 
      this.navigateToIDToolStripMenuItem.Name = "navigateToIDToolStripMenuItem";
      this.navigateToIDToolStripMenuItem.Size = new System.Drawing.Size(393, 24);
      this.navigateToIDToolStripMenuItem.Text = "Navigate to ID...";
      this.navigateToIDToolStripMenuItem.Click += new System.EventHandler(this.navigateToIDToolStripMenuItem_Click);
      // 
      // EVBENORErrorList
      // 
      this.EVBENORErrorList.AutoSize = true;
      this.EVBENORErrorList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.EVBENORErrorList.ClipboardMode = SourceGrid.ClipboardMode.Copy;
      this.EVBENORErrorList.DeleteQuestionMessage = "Are you sure to delete all the selected rows?";
      this.EVBENORErrorList.Dock = System.Windows.Forms.DockStyle.Fill;
      this.EVBENORErrorList.EnableSort = false;
      this.EVBENORErrorList.FixedRows = 1;
      this.EVBENORErrorList.Location = new System.Drawing.Point(0, 89);
      this.EVBENORErrorList.Name = "EVBENORErrorList";
      this.EVBENORErrorList.SelectionMode = SourceGrid.GridSelectionMode.Row;
      this.EVBENORErrorList.Size = new System.Drawing.Size(1107, 211);
      this.EVBENORErrorList.TabIndex = 4;
      this.EVBENORErrorList.TabStop = false;
      this.EVBENORErrorList.ToolTipText = "";
      this.EVBENORErrorList.Paint += new System.Windows.Forms.PaintEventHandler(this.DynamicErrorList_Paint);
      this.EVBENORErrorList.MouseClick += new System.Windows.Forms.MouseEventHandler(this.EVBENORErrorList_MouseClick);
      this.EVBENORErrorList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.EVBENORErrorList_MouseDoubleClick);
      // 
      // FiltersToolStrip
      // 
      this.FiltersToolStrip.BackColor = System.Drawing.SystemColors.Control;
      this.FiltersToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.FiltersToolStrip.ImageScalingSize = new System.Drawing.Size(18, 18);
      this.FiltersToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_ClearFilters,
            this.toolStripSeparator11,
            this.QF_Files,
            this.toolStripSeparator15,
            this.QF_Projects,
            this.toolStripSeparator13,
            this.QF_Messages,
            this.toolStripSeparator18,
            this.QF_SAST,
            this.toolStripSeparator17,
            this.QF_CWE,
            this.toolStripSeparator12,
            this.QF_Codes,
            this.toolStripSeparator14});
      this.FiltersToolStrip.Location = new System.Drawing.Point(0, 63);
      this.FiltersToolStrip.Name = "FiltersToolStrip";
      this.FiltersToolStrip.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.FiltersToolStrip.Size = new System.Drawing.Size(1107, 26);
      this.FiltersToolStrip.TabIndex = 2;
      this.FiltersToolStrip.TabStop = true;
      this.FiltersToolStrip.Text = "Quick Filters";
      // 
      // toolStripButton_ClearFilters
      // 
      this.toolStripButton_ClearFilters.Font = new System.Drawing.Font("Segoe UI", 9.163636F, System.Drawing.FontStyle.Underline);
      this.toolStripButton_ClearFilters.Image = global::BelraVex.ObmeRix.Properties.Resources.icon_clear;
      this.toolStripButton_ClearFilters.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton_ClearFilters.Name = "toolStripButton_ClearFilters";
      this.toolStripButton_ClearFilters.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.toolStripButton_ClearFilters.Size = new System.Drawing.Size(62, 23);
      this.toolStripButton_ClearFilters.Text = "Clear";
      this.toolStripButton_ClearFilters.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
      this.toolStripButton_ClearFilters.ToolTipText = "Clear all filters";
      this.toolStripButton_ClearFilters.Click += new System.EventHandler(this.toolStripButton_FiltersApply_Click);
      // 
      // toolStripSeparator11
      // 
      this.toolStripSeparator11.Name = "toolStripSeparator11";
      this.toolStripSeparator11.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_Projects
      // 
      this.QF_Projects.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_Projects.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_Projects.Name = "QF_Projects";
      this.QF_Projects.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_Projects.Size = new System.Drawing.Size(150, 26);
      this.QF_Projects.Text = "Filter Projects";
      this.QF_Projects.Leave += new System.EventHandler(this.QF_Projects_Leave);
      this.QF_Projects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_Projects_KeyDown);
      this.QF_Projects.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_Projects_KeyPress);
      // 
      // toolStripSeparator15
      // 
      this.toolStripSeparator15.Name = "toolStripSeparator15";
      this.toolStripSeparator15.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_Files
      // 
      this.QF_Files.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_Files.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_Files.Name = "QF_Files";
      this.QF_Files.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_Files.Size = new System.Drawing.Size(150, 26);
      this.QF_Files.Text = "Filter Files";
      this.QF_Files.Leave += new System.EventHandler(this.QF_Files_Leave);
      this.QF_Files.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_Files_KeyDown);
      this.QF_Files.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_Files_KeyPress);
      // 
      // toolStripSeparator13
      // 
      this.toolStripSeparator13.Name = "toolStripSeparator13";
      this.toolStripSeparator13.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_Messages
      // 
      this.QF_Messages.BackColor = System.Drawing.SystemColors.Window;
      this.QF_Messages.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_Messages.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_Messages.Name = "QF_Messages";
      this.QF_Messages.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_Messages.Size = new System.Drawing.Size(150, 26);
      this.QF_Messages.Text = "Filter Messages";
      this.QF_Messages.Leave += new System.EventHandler(this.QF_Messages_Leave);
      this.QF_Messages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_Messages_KeyDown);
      this.QF_Messages.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_Messages_KeyPress);
      // 
      // toolStripSeparator17
      // 
      this.toolStripSeparator17.Name = "toolStripSeparator17";
      this.toolStripSeparator17.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_CWE
      // 
      this.QF_CWE.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_CWE.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_CWE.Name = "QF_CWE";
      this.QF_CWE.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_CWE.Size = new System.Drawing.Size(150, 26);
      this.QF_CWE.Text = "Filter CWE";
      this.QF_CWE.Leave += new System.EventHandler(this.QF_CWE_Leave);
      this.QF_CWE.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_CWE_KeyDown);
      this.QF_CWE.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_CWE_KeyPress);
      // 
      // toolStripSeparator18
      // 
      this.toolStripSeparator18.Name = "toolStripSeparator18";
      this.toolStripSeparator18.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_SAST
      // 
      this.QF_SAST.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_SAST.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_SAST.Name = "QF_SAST";
      this.QF_SAST.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_SAST.Size = new System.Drawing.Size(150, 26);
      this.QF_SAST.Text = Properties.Resources.FilterSAST;
      this.QF_SAST.Leave += new System.EventHandler(this.QF_SAST_Leave);
      this.QF_SAST.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_SAST_KeyDown);
      this.QF_SAST.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_SAST_KeyPress);
      // 
      // toolStripSeparator12
      // 
      this.toolStripSeparator12.Name = "toolStripSeparator12";
      this.toolStripSeparator12.Size = new System.Drawing.Size(6, 26);
      // 
      // QF_Codes
      // 
      this.QF_Codes.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.QF_Codes.ForeColor = System.Drawing.SystemColors.GrayText;
      this.QF_Codes.Name = "QF_Codes";
      this.QF_Codes.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.QF_Codes.Size = new System.Drawing.Size(150, 26);
      this.QF_Codes.Text = "Filter Codes";
      this.QF_Codes.Leave += new System.EventHandler(this.QF_Codes_Leave);
      this.QF_Codes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.QF_Codes_KeyDown);
      this.QF_Codes.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.QF_Codes_KeyPress);
      // 
      // toolStripSeparator14
      // 
      this.toolStripSeparator14.Name = "toolStripSeparator14";
      this.toolStripSeparator14.Size = new System.Drawing.Size(6, 26);
      // 
      // EVBENORToolStrip
      // 
      this.EVBENORToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.EVBENORToolStrip.ImageScalingSize = new System.Drawing.Size(22, 22);
      this.EVBENORToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator4,
            this.toolStripButtonAdditionalActions,
            this.toolStripSeparator3,
            this.ToolStrip_Errors,
            this.toolStripSeparator1,
            this.toolStripButton_PrevMsg,
            this.toolStripButton_NextMsg,
            this.toolStripSeparator10,
            this.toolstrip_L1Warnings,
            this.toolstrip_L2Warnings,
            this.toolstrip_L3Warnings,
            this.toolStripSeparator2,
            this.toolStripButton_Gen,
            this.toolStripButton_OP,
            this.toolStripButton_64,
            this.toolStripButton_CS,
            this.toolStripButton_MISRA,
            this.toolStripButton_AUTOSAR,
            this.toolStripButton_OWASP,
            this.toolStripSeparator6,
            this.toolStripLabelFalseAlarms,
            this.toolStripSeparator_FalseAlarms,
            this.toolStripButton_Filters});
      this.EVBENORToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
      this.EVBENORToolStrip.Location = new System.Drawing.Point(0, 28);
      this.EVBENORToolStrip.Name = "EVBENORToolStrip";
      this.EVBENORToolStrip.Size = new System.Drawing.Size(1107, 35);
      this.EVBENORToolStrip.TabIndex = 0;
      this.EVBENORToolStrip.TabStop = true;
      this.EVBENORToolStrip.Text = "EVBENOR-Studio";
      this.EVBENORToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.EVBENORToolStrip_ItemClicked);
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripButtonAdditionalActions
      // 
      this.toolStripButtonAdditionalActions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonAdditionalActions.Image = global::BelraVex.ObmeRix.Properties.Resources.placeholder;
      this.toolStripButtonAdditionalActions.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonAdditionalActions.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
      this.toolStripButtonAdditionalActions.Name = "toolStripButtonAdditionalActions";
      this.toolStripButtonAdditionalActions.Size = new System.Drawing.Size(26, 29);
      this.toolStripButtonAdditionalActions.Text = "toolStripButtonAdditionalActions";
      this.toolStripButtonAdditionalActions.ToolTipText = "Additional Actions";
      this.toolStripButtonAdditionalActions.Click += new System.EventHandler(this.toolStripButtonAdditionalActions_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 35);
      // 
      // ToolStrip_Errors
      // 
      this.ToolStrip_Errors.AutoToolTip = false;
      this.ToolStrip_Errors.Checked = true;
      this.ToolStrip_Errors.CheckState = System.Windows.Forms.CheckState.Checked;
      this.ToolStrip_Errors.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.ToolStrip_Errors.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.ToolStrip_Errors.Name = "ToolStrip_Errors";
      this.ToolStrip_Errors.Size = new System.Drawing.Size(54, 29);
      this.ToolStrip_Errors.Text = "Fails: 0";
      this.ToolStrip_Errors.ToolTipText = "Failures during analysis";
      this.ToolStrip_Errors.Click += new System.EventHandler(this.ToolStrip_Errors_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripButton_PrevMsg
      // 
      this.toolStripButton_PrevMsg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton_PrevMsg.Image = global::BelraVex.ObmeRix.Properties.Resources.placeholder;
      this.toolStripButton_PrevMsg.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton_PrevMsg.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
      this.toolStripButton_PrevMsg.Name = "toolStripButton_PrevMsg";
      this.toolStripButton_PrevMsg.Size = new System.Drawing.Size(26, 29);
      this.toolStripButton_PrevMsg.Text = "PreviousMessage";
      this.toolStripButton_PrevMsg.ToolTipText = "Go to Previous Message";
      this.toolStripButton_PrevMsg.Click += new System.EventHandler(this.toolStripButton_PrevMsg_Click);
      // 
      // toolStripButton_NextMsg
      // 
      this.toolStripButton_NextMsg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton_NextMsg.Image = global::BelraVex.ObmeRix.Properties.Resources.placeholder;
      this.toolStripButton_NextMsg.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton_NextMsg.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
      this.toolStripButton_NextMsg.Name = "toolStripButton_NextMsg";
      this.toolStripButton_NextMsg.Size = new System.Drawing.Size(26, 29);
      this.toolStripButton_NextMsg.Text = "NextMessage";
      this.toolStripButton_NextMsg.ToolTipText = "Go to Next Message";
      this.toolStripButton_NextMsg.Click += new System.EventHandler(this.toolStripButton_NextMsg_Click);
      // 
      // toolStripSeparator10
      // 
      this.toolStripSeparator10.Name = "toolStripSeparator10";
      this.toolStripSeparator10.Size = new System.Drawing.Size(6, 35);
      // 
      // toolstrip_L1Warnings
      // 
      this.toolstrip_L1Warnings.BarColor = System.Drawing.Color.Red;
      this.toolstrip_L1Warnings.Checked = true;
      this.toolstrip_L1Warnings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
      this.toolstrip_L1Warnings.Name = "toolstrip_L1Warnings";
      this.toolstrip_L1Warnings.Size = new System.Drawing.Size(66, 29);
      this.toolstrip_L1Warnings.Text = "High: 0";
      this.toolstrip_L1Warnings.ToolTipText = "Level 1 Warnings (High Certainty)";
      this.toolstrip_L1Warnings.Click += new System.EventHandler(this.toolStrip_LevelButton_Click);
      // 
      // toolstrip_L2Warnings
      // 
      this.toolstrip_L2Warnings.BarColor = System.Drawing.Color.Orange;
      this.toolstrip_L2Warnings.Checked = true;
      this.toolstrip_L2Warnings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
      this.toolstrip_L2Warnings.Name = "toolstrip_L2Warnings";
      this.toolstrip_L2Warnings.Size = new System.Drawing.Size(88, 29);
      this.toolstrip_L2Warnings.Text = "Medium: 0";
      this.toolstrip_L2Warnings.ToolTipText = "Level 2 Warnings (Medium Certainty)";
      this.toolstrip_L2Warnings.Click += new System.EventHandler(this.toolStrip_LevelButton_Click);
      // 
      // toolstrip_L3Warnings
      // 
      this.toolstrip_L3Warnings.BarColor = System.Drawing.Color.Yellow;
      this.toolstrip_L3Warnings.Checked = true;
      this.toolstrip_L3Warnings.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
      this.toolstrip_L3Warnings.Name = "toolstrip_L3Warnings";
      this.toolstrip_L3Warnings.Size = new System.Drawing.Size(62, 29);
      this.toolstrip_L3Warnings.Text = "Low: 0";
      this.toolstrip_L3Warnings.ToolTipText = "Level 3 Warnings (Low Certainty)";
      this.toolstrip_L3Warnings.Click += new System.EventHandler(this.toolStrip_LevelButton_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripButton_Gen
      // 
      this.toolStripButton_Gen.Checked = true;
      this.toolStripButton_Gen.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_Gen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_Gen.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_Gen.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_Gen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButton_Gen.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_Gen.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_Gen.Name = "toolStripButton_Gen";
      this.toolStripButton_Gen.Size = new System.Drawing.Size(65, 29);
      this.toolStripButton_Gen.Text = "General";
      this.toolStripButton_Gen.ToolTipText = "Show General Analysis results";
      this.toolStripButton_Gen.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_Gen.Click += new System.EventHandler(this.toolStripButton_Gen_Click);
      this.toolStripButton_Gen.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_OP
      // 
      this.toolStripButton_OP.Checked = true;
      this.toolStripButton_OP.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_OP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_OP.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_OP.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_OP.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButton_OP.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_OP.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_OP.Name = "toolStripButton_OP";
      this.toolStripButton_OP.Size = new System.Drawing.Size(100, 29);
      this.toolStripButton_OP.Text = "Optimization";
      this.toolStripButton_OP.ToolTipText = "Show Optimization analysis results";
      this.toolStripButton_OP.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_OP.Click += new System.EventHandler(this.toolStripButton_OP_Click);
      this.toolStripButton_OP.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_64
      // 
      this.toolStripButton_64.Checked = true;
      this.toolStripButton_64.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_64.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_64.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_64.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_64.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButton_64.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_64.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_64.Name = "toolStripButton_64";
      this.toolStripButton_64.Size = new System.Drawing.Size(53, 29);
      this.toolStripButton_64.Text = "64-bit";
      this.toolStripButton_64.ToolTipText = "Show 64-bit analysis results";
      this.toolStripButton_64.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_64.Click += new System.EventHandler(this.toolStripButton_64_Click);
      this.toolStripButton_64.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_CS
      // 
      this.toolStripButton_CS.Checked = true;
      this.toolStripButton_CS.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_CS.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_CS.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_CS.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_CS.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_CS.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_CS.Name = "toolStripButton_CS";
      this.toolStripButton_CS.Size = new System.Drawing.Size(63, 29);
      this.toolStripButton_CS.Text = "Custom";
      this.toolStripButton_CS.ToolTipText = "Show Customers\' Specific analysis results";
      this.toolStripButton_CS.Visible = false;
      this.toolStripButton_CS.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_CS.Click += new System.EventHandler(this.toolStripButton_CS_Click);
      this.toolStripButton_CS.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_MISRA
      // 
      this.toolStripButton_MISRA.Checked = true;
      this.toolStripButton_MISRA.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_MISRA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_MISRA.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_MISRA.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_MISRA.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_MISRA.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_MISRA.Name = "toolStripButton_MISRA";
      this.toolStripButton_MISRA.Size = new System.Drawing.Size(63, 29);
      this.toolStripButton_MISRA.Text = "MISRA";
      this.toolStripButton_MISRA.ToolTipText = "Show MISRA analysis results";
      this.toolStripButton_MISRA.Visible = false;
      this.toolStripButton_MISRA.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_MISRA.Click += new System.EventHandler(this.toolStripButton_MISRA_Click);
      this.toolStripButton_MISRA.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_AUTOSAR
      // 
      this.toolStripButton_AUTOSAR.Checked = true;
      this.toolStripButton_AUTOSAR.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_AUTOSAR.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_AUTOSAR.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_AUTOSAR.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_AUTOSAR.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_AUTOSAR.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_AUTOSAR.Name = "toolStripButton_AUTOSAR";
      this.toolStripButton_AUTOSAR.Size = new System.Drawing.Size(63, 29);
      this.toolStripButton_AUTOSAR.Text = "AUTOSAR";
      this.toolStripButton_AUTOSAR.ToolTipText = "Show AUTOSAR analysis results";
      this.toolStripButton_AUTOSAR.Visible = false;
      this.toolStripButton_AUTOSAR.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_AUTOSAR.Click += new System.EventHandler(this.toolStripButton_AUTOSAR_Click);
      this.toolStripButton_AUTOSAR.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripButton_OWASP
      // 
      this.toolStripButton_OWASP.Checked = true;
      this.toolStripButton_OWASP.CheckState = System.Windows.Forms.CheckState.Checked;
      this.toolStripButton_OWASP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripButton_OWASP.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
      this.toolStripButton_OWASP.ForeColor = System.Drawing.SystemColors.ControlText;
      this.toolStripButton_OWASP.ImageTransparentColor = System.Drawing.Color.White;
      this.toolStripButton_OWASP.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.toolStripButton_OWASP.Name = "toolStripButton_OWASP";
      this.toolStripButton_OWASP.Size = new System.Drawing.Size(63, 29);
      this.toolStripButton_OWASP.Text = "OWASP";
      this.toolStripButton_OWASP.ToolTipText = "Show OWASP analysis results";
      this.toolStripButton_OWASP.Visible = false;
      this.toolStripButton_OWASP.CheckedChanged += new System.EventHandler(this.toolStripGroupButtonCheckedChanged);
      this.toolStripButton_OWASP.Click += new System.EventHandler(this.toolStripButton_OWASP_Click);
      this.toolStripButton_OWASP.EnabledChanged += new System.EventHandler(this.toolStripButtonGroupEnabledChanged);
      // 
      // toolStripSeparator6
      // 
      this.toolStripSeparator6.Name = "toolStripSeparator6";
      this.toolStripSeparator6.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripLabelFalseAlarms
      // 
      this.toolStripLabelFalseAlarms.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
      this.toolStripLabelFalseAlarms.Name = "toolStripLabelFalseAlarms";
      this.toolStripLabelFalseAlarms.Size = new System.Drawing.Size(35, 29);
      this.toolStripLabelFalseAlarms.Text = "FA:0";
      this.toolStripLabelFalseAlarms.ToolTipText = "Number of messages marked as \'False Alarms\'";
      this.toolStripLabelFalseAlarms.Visible = false;
      // 
      // toolStripSeparator_FalseAlarms
      // 
      this.toolStripSeparator_FalseAlarms.Name = "toolStripSeparator_FalseAlarms";
      this.toolStripSeparator_FalseAlarms.Size = new System.Drawing.Size(6, 35);
      this.toolStripSeparator_FalseAlarms.Visible = false;
      // 
      // toolStripButton_Filters
      // 
      this.toolStripButton_Filters.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButton_Filters.Image = global::BelraVex.ObmeRix.Properties.Resources.placeholder;
      this.toolStripButton_Filters.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButton_Filters.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
      this.toolStripButton_Filters.Name = "toolStripButton_Filters";
      this.toolStripButton_Filters.Size = new System.Drawing.Size(26, 29);
      this.toolStripButton_Filters.Text = "Quick Filters";
      this.toolStripButton_Filters.Click += new System.EventHandler(this.toolStripButton_Filters_Click);
      // 
      // AdditionalActionsToolStrip
      // 
      this.AdditionalActionsToolStrip.BackColor = System.Drawing.SystemColors.Control;
      this.AdditionalActionsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.AdditionalActionsToolStrip.ImageScalingSize = new System.Drawing.Size(18, 18);
      this.AdditionalActionsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonFA,
            this.toolStripSeparatorSuppressStart,
            this.toolStripButtonSuppressAll,
            this.toolStripButtonShowSuppressMessages,
            this.toolStripSeparatorSuppressEnd,
            this.toolStripButtonShowBestWarnings,
            this.toolStripButtonHide,
            this.toolStripButtonDontCheckFiles,
            this.toolStripButtonOpenAnalyzedSourceFiles});
      this.AdditionalActionsToolStrip.Location = new System.Drawing.Point(0, 0);
      this.AdditionalActionsToolStrip.Name = "AdditionalActionsToolStrip";
      this.AdditionalActionsToolStrip.Size = new System.Drawing.Size(1107, 28);
      this.AdditionalActionsToolStrip.TabIndex = 1;
      this.AdditionalActionsToolStrip.TabStop = true;
      // 
      // toolStripButtonFA
      // 
      this.toolStripButtonFA.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_FalseAlarms;
      this.toolStripButtonFA.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonFA.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonFA.Name = "toolStripButtonFA";
      this.toolStripButtonFA.Size = new System.Drawing.Size(162, 23);
      this.toolStripButtonFA.Text = "Mark As False Alarms";
      this.toolStripButtonFA.ToolTipText = "Mark selected messages as False Alarms";
      this.toolStripButtonFA.Click += new System.EventHandler(this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem_Click);
      // 
      // toolStripSeparatorSuppressStart
      // 
      this.toolStripSeparatorSuppressStart.Name = "toolStripSeparatorSuppressStart";
      this.toolStripSeparatorSuppressStart.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripButtonSuppressAll
      // 
      this.toolStripButtonSuppressAll.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_suppression;
      this.toolStripButtonSuppressAll.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonSuppressAll.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonSuppressAll.Name = "toolStripButtonSuppressAll";
      this.toolStripButtonSuppressAll.Size = new System.Drawing.Size(184, 23);
      this.toolStripButtonSuppressAll.Text = "Suppress All Messages";
      this.toolStripButtonSuppressAll.ToolTipText = "Add all messages to suppression files";
      this.toolStripButtonSuppressAll.Click += new System.EventHandler(this.AddAllMessagesToSuppresionBase);
      // 
      // toolStripButtonShowBestWarnings
      // 
      this.toolStripButtonShowBestWarnings.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonShowBestWarnings.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonShowBestWarnings.Name = "toolStripButtonShowBestWarnings";
      this.toolStripButtonShowBestWarnings.Size = new System.Drawing.Size(184, 23);
      this.toolStripButtonShowBestWarnings.Text = Properties.Resources.ButtonShowBestWarnings;
      this.toolStripButtonShowBestWarnings.ToolTipText = "Show the most interesting warnings among those found by the analyzer";
      this.toolStripButtonShowBestWarnings.Click += new System.EventHandler(this.ShowBestWarnings);
      this.toolStripButtonShowBestWarnings.Checked = false;
      this.toolStripButtonShowBestWarnings.Enabled = false;
      // 
      // toolStripButtonShowSuppressMessages
      // 
      this.toolStripButtonShowSuppressMessages.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonShowSuppressMessages.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonShowSuppressMessages.Name = "toolStripButtonShowRetiredMessages";
      this.toolStripButtonShowSuppressMessages.Size = new System.Drawing.Size(184, 23);
      this.toolStripButtonShowSuppressMessages.Text = Properties.Resources.ButtonShowSuppressMessagesText;
      this.toolStripButtonShowSuppressMessages.ToolTipText = "Show/Hide Suppressed Messages in EVBENOR-Studio Output Window";
      this.toolStripButtonShowSuppressMessages.Click += new System.EventHandler(this.ShowHideSuppressMessages);
      // 
      // toolStripSeparatorSuppressEnd
      // 
      this.toolStripSeparatorSuppressEnd.Name = "toolStripSeparatorSuppressEnd";
      this.toolStripSeparatorSuppressEnd.Size = new System.Drawing.Size(6, 35);
      // 
      // toolStripButtonHide
      // 
      this.toolStripButtonHide.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_hide;
      this.toolStripButtonHide.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonHide.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonHide.Name = "toolStripButtonHide";
      this.toolStripButtonHide.Size = new System.Drawing.Size(59, 23);
      this.toolStripButtonHide.Text = "Hide";
      this.toolStripButtonHide.ToolTipText = "Hide all errors of selected type";
      this.toolStripButtonHide.Click += new System.EventHandler(this.AddToUndetectMenuItem_Click);
      // 
      // toolStripButtonDontCheckFiles
      // 
      this.toolStripButtonDontCheckFiles.Image = global::BelraVex.ObmeRix.Properties.Resources.Icon_DontCHeckFiles;
      this.toolStripButtonDontCheckFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonDontCheckFiles.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
      this.toolStripButtonDontCheckFiles.Name = "toolStripButtonDontCheckFiles";
      this.toolStripButtonDontCheckFiles.Size = new System.Drawing.Size(182, 23);
      this.toolStripButtonDontCheckFiles.Text = "Don\'t Check Files From";
      this.toolStripButtonDontCheckFiles.ToolTipText = "Don\'t check files and hide all messages from...";
      this.toolStripButtonDontCheckFiles.DropDownClosed += new System.EventHandler(this.toolStripButtonDontCheckFiles_DropDownClosed);
      this.toolStripButtonDontCheckFiles.DropDownOpening += new System.EventHandler(this.toolStripButtonDontCheckFiles_DropDownOpening);
      this.toolStripButtonDontCheckFiles.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.HideAllMessagesFromToolStripMenuItem_DropDownItemClicked);
      // 
      // toolStripButtonOpenAnalyzedSourceFiles
      // 
      this.toolStripButtonOpenAnalyzedSourceFiles.Enabled = false;
      this.toolStripButtonOpenAnalyzedSourceFiles.Image = global::BelraVex.ObmeRix.Properties.Resources.icoSourceFile;
      this.toolStripButtonOpenAnalyzedSourceFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonOpenAnalyzedSourceFiles.Name = "toolStripButtonOpenAnalyzedSourceFiles";
      this.toolStripButtonOpenAnalyzedSourceFiles.Size = new System.Drawing.Size(179, 25);
      this.toolStripButtonOpenAnalyzedSourceFiles.Text = "Analyzed Source File(s)";
      this.toolStripButtonOpenAnalyzedSourceFiles.ToolTipText = "Source files that were analyzed to generate selected message";
      this.toolStripButtonOpenAnalyzedSourceFiles.DropDownClosed += new System.EventHandler(this.toolStripButtonOpenAnalyzedSourceFiles_DropDownClosed);
      this.toolStripButtonOpenAnalyzedSourceFiles.DropDownOpening += new System.EventHandler(this.toolStripButtonOpenAnalyzedSourceFiles_DropDownOpening);
      this.toolStripButtonOpenAnalyzedSourceFiles.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripButtonOpenAnalyzedSourceFiles_DropDownItemClicked);
      // 
      // cWEIDToolStripMenuItem
      // 
      this.cWEIDToolStripMenuItem.Name = "cWEIDToolStripMenuItem";
      this.cWEIDToolStripMenuItem.Size = new System.Drawing.Size(169, 24);
      this.cWEIDToolStripMenuItem.Text = "CWE";
      this.cWEIDToolStripMenuItem.Click += new System.EventHandler(this.SetColumnVisibilityHandler);
      // 
      // sASTToolStripMenuItem
      // 
      this.sASTToolStripMenuItem.Name = "sASTToolStripMenuItem";
      this.sASTToolStripMenuItem.Size = new System.Drawing.Size(169, 24);
      this.sASTToolStripMenuItem.Text = "SAST";
      this.sASTToolStripMenuItem.Click += new System.EventHandler(this.SetColumnVisibilityHandler);
      // 
      // DynamicErrorListControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(110F, 110F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.AutoSize = true;
      this.ContextMenuStrip = this.EVBENORContextMenuStrip;
      this.Controls.Add(this.EVBENORErrorList);
      this.Controls.Add(this.FiltersToolStrip);
      this.Controls.Add(this.EVBENORToolStrip);
      this.Controls.Add(this.AdditionalActionsToolStrip);
      this.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
      this.Name = "DynamicErrorListControl";
      this.Size = new System.Drawing.Size(1107, 300);
      this.EVBENORContextMenuStrip.ResumeLayout(false);
      this.FiltersToolStrip.ResumeLayout(false);
      this.FiltersToolStrip.PerformLayout();
      this.EVBENORToolStrip.ResumeLayout(false);
      this.EVBENORToolStrip.PerformLayout();
      this.AdditionalActionsToolStrip.ResumeLayout(false);
      this.AdditionalActionsToolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }


}
