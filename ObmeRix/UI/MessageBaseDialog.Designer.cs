using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI
{
    public class MessageBaseDialog : SystemDefaultStyleForm
    {
        private BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl EVBENOROutputWindow;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox listBoxProjects;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.CheckBox checkBoxToggle;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelSuppressError;
        private System.Windows.Forms.TableLayoutPanel main_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel suppressionGroupBoxContent_tableLayoutPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSuppressButtons;
        private System.Windows.Forms.Button ButtonSuppressFiltered;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelBottom;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSuppressButtonLabels;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCheckbox;

        public MessageBaseDialog(BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl parent)
        {
            EVBENOROutputWindow = parent;
            InitializeComponent();
            checkBoxToggle.Checked = !EVBENOROutputWindow.Plog.RetiredMessagesAreSeparated;
            labelSuppressError.Font = ControlStyleUtils.CreateFont(new ControlStyleUtils.FontSettings { Style = System.Drawing.FontStyle.Bold });
            RefreshSuppressedMessagesCheckBox();
            checkBoxToggle.CheckedChanged += new System.EventHandler(this.checkBoxToggle_CheckedChanged);
            listBoxProjects.DisplayMember = "SuppressFileLocation";
            listBoxProjects.ValueMember = "SuppressFileLocation";
            labelSuppressError.Visible = ProcessingEngine.Instance.SuppressMessagesHaveErrors;
        }

        #region Background threads

        private void RefreshProjectsList()
        {
            try
            {
                listBoxProjects.Items.Clear();
                ProgressDialog progressDialog = new ProgressDialog(0, Resources.RetiredProjectsRefreshing, "projects", false);
                var allRetiredMessages = new List<SuppressFilePath>();
                var isSucceeded = progressDialog.PerformProgressAction(
                    (dialog, param) =>
                    {
                        var allSuppressionFilePaths = ProcessingEngine.PluginInstance.GetSuppressPaths();
                        foreach (var filePath in allSuppressionFilePaths)
                        {
                            dialog.PerformProgress(1);
                            var messageBase = ProcessingEngine.RetiredMessageBase;
                            //File can be lost or removed by anyone in any time.
                            //Check it before running ContainsProject.
                            var suppressFileLocation = filePath.SuppressFileLocation;
                            if (File.Exists(suppressFileLocation))
                            {
                                if (messageBase.ContainsProject(suppressFileLocation))
                                {
                                    allRetiredMessages.Add(filePath);
                                }
                            }

                            if (dialog.CancelRequested)
                                return false;
                        }

                        return true;
                    }, null, this);

                if (!isSucceeded)
                    Close();

                listBoxProjects.Invoke(new Action(() =>
                    allRetiredMessages.Distinct().ToList().ForEach(suppressFilePath => listBoxProjects.Items.Add(suppressFilePath))));

                this.buttonRemove.Enabled = listBoxProjects.Items.Count > 0;
            }
            catch (Suppression.MessageBaseException e)
            {
                Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());
            }
        }

        private void RefreshSuppressedMessagesCheckBox()
        {
            int retiredMessages = EVBENOROutputWindow.Plog.RetiredMessagesCount;
            if (EVBENOROutputWindow.Plog.RetiredMessagesAreSeparated && retiredMessages == 0)
            {
                checkBoxToggle.Visible = false;
            }
            else
            {
                checkBoxToggle.Visible = true;
                checkBoxToggle.Text = string.Format(Resources.SuppressedMessagesEnableText, retiredMessages);
            }
        }

        #endregion

        #region Handlers
        private void checkBoxToggle_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                ProgressDialog progressDialog = new ProgressDialog(0, Resources.RetireShowInOutput, "messages", false);
                progressDialog.PerformUninterruptableProgressAction(
                    EVBENOROutputWindow.EnableRetiredMessagesInErrorList, checkBoxToggle.Checked, this);

                EVBENOROutputWindow.RefreshErrorList();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void MessageBaseDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            using (new WaitCursor())
            {
                EVBENOROutputWindow.RefreshErrorList();
                EVBENOROutputWindow.DumpTestData();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ButtonSuppressFiltered_Click(object sender, EventArgs e)
        {
            try
            {
                bool hasSpecialDiagnosticWithoutPositions;
                IList<KeyValuePair<string, ErrorInfo>> sortedRows = null;
                using (new WaitCursor())
                {
                    sortedRows = EVBENOROutputWindow.Plog.GetSortedNonRetiredMessages(out hasSpecialDiagnosticWithoutPositions, true);
                }
                SuppressMessages(sortedRows, Resources.RetireFiltered, hasSpecialDiagnosticWithoutPositions);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void SuppressMessages(IList<KeyValuePair<string, ErrorInfo>> sortedRows, string questionMessage, bool hasSpecialDiagnosticWithoutPositions)
        {
            if (!EVBENOROutputWindow.NeedAddRowsToSuppressMessage(sortedRows, questionMessage, hasSpecialDiagnosticWithoutPositions, out bool markAllSuppressFilesAsPrimary))
            {
                return;
            }

            {
                var progressDialog = new ProgressDialog(sortedRows.Count, Resources.RetireProgress, "messages");
                progressDialog.PerformProgressAction(EVBENOROutputWindow.AddMessagesToBase, new object[] { sortedRows, markAllSuppressFilesAsPrimary }, this);
            }
            ProcessingEngine.RetiredMessageBase.SaveAllProjects();

            {
                ProgressDialog pd = new ProgressDialog(EVBENOROutputWindow.ComputeNumberOfRetiredRows(), Resources.RetiredUpdatingUI, "messages");
                var errorsListBoxInSuppressFiles = false;

                ProgressDialog.UninterruptableProgressAction progressAction = (_) =>
                {
                    EVBENOROutputWindow.UpdateRetiredInPlog(
                        sortedRows
                        .Select(sortedMessage => sortedMessage.Value)
                        .Where(message => message.IsRetired),
                        out errorsListBoxInSuppressFiles);
                };

                pd.PerformUninterruptableProgressAction(progressAction, null, this);

                if (errorsListBoxInSuppressFiles)
                {
                    Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());
                }
            }

            using (new WaitCursor())
            {
                RefreshSuppressedMessagesCheckBox();
                EVBENOROutputWindow.RefreshErrorList();
                RefreshProjectsList();
            }

            ProcessingEngine.Instance.ResetIgnoreRiteredBaseErrorsFlag();

            Utility.InformationMessage(hasSpecialDiagnosticWithoutPositions ? Resources.SomeAnalyzerWarningsCannotBeSuppressed : Resources.SuppressAllFinished);
        }

        private void buttonSuppressAll_Click(object sender, EventArgs e)
        {
            try
            {
                bool hasSpecialDiagnosticWithoutPositions;
                IList<KeyValuePair<string, ErrorInfo>> sortedRows = null;
                using (new WaitCursor())
                {
                    sortedRows = EVBENOROutputWindow.Plog.GetSortedNonRetiredMessages(out hasSpecialDiagnosticWithoutPositions, false);
                }
                
                SuppressMessages(sortedRows, Resources.RetireAll, hasSpecialDiagnosticWithoutPositions);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void SelectAllProjectItems()
        {
            listBoxProjects.BeginUpdate();
            for (int i = 0; i < listBoxProjects.Items.Count; i++)
            {
                listBoxProjects.SetSelected(i, true);
            }
            listBoxProjects.EndUpdate();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (listBoxProjects.SelectedItems.Count == 0)
                {
                    Utility.InformationMessage(Resources.RetireNoProjectsSelected);
                    return;
                }

                if (Utility.QuestionMessage(Resources.RetireClean) == DialogResult.No)
                    return;
                var progresDialog = new ProgressDialog(listBoxProjects.SelectedItems.Count, Resources.RetireProjectRemoving, "suppress files");

                var pathList = new List<SuppressFilePath>();
                var selectedItems = new List<SuppressFilePath>();
                foreach (SuppressFilePath filePath in listBoxProjects.Items)
                {
                    pathList.Add(filePath);
                }
                foreach (SuppressFilePath filePath in listBoxProjects.SelectedItems)
                {
                    selectedItems.Add(filePath);
                }
                List<Tuple<SuppressFilePath, bool>> projectPathsAndRemove = pathList.Select(item => new Tuple<SuppressFilePath, bool>(item, selectedItems.Contains(item))).ToList();
                progresDialog.PerformProgressAction(EVBENOROutputWindow.RemoveMessagesForSelectedProjects, projectPathsAndRemove, this);

                using (new WaitCursor())
                {

                    ProcessingEngine.RetiredMessageBase.SaveAllProjects();
                    RefreshProjectsList();
                    EVBENOROutputWindow.RefreshErrorList();
                    RefreshSuppressedMessagesCheckBox();
                }

                ProcessingEngine.Instance.ResetIgnoreRiteredBaseErrorsFlag();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void listBoxProjects_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                if (e.KeyCode == Keys.A)
                {
                    SelectAllProjectItems();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.C)
                {
                    if (listBoxProjects.SelectedItems.Count > 0)
                    {
                        try
                        {
                            var yesSet = listBoxProjects.SelectedItems.OfType<SuppressFilePath>().Select(sfp => sfp.SuppressFileLocation);
                            var s = string.Join(Environment.NewLine, yesSet);
                            if (!string.IsNullOrWhiteSpace(s))
                                Clipboard.SetDataObject(s, true, 10, 100);
                        }
                        catch (ExternalException ex)
                        {
                            if (ex.Message.ToLower().Contains("clipboard operation"))
                            {
                                Utility.ErrorMessage(Resources.ClipboardFail, EnvironmentUtils.GetAppName());
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
        }

        private void MessageBaseDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    RefreshProjectsList();
                }
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBaseDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.suppressionGroupBoxContent_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.listBoxProjects = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanelCheckbox = new System.Windows.Forms.TableLayoutPanel();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.checkBoxToggle = new System.Windows.Forms.CheckBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.tableLayoutPanelBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelSuppressButtonLabels = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.labelSuppressError = new System.Windows.Forms.Label();
            this.tableLayoutPanelSuppressButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.ButtonSuppressFiltered = new System.Windows.Forms.Button();
            this.main_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1.SuspendLayout();
            this.suppressionGroupBoxContent_tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanelCheckbox.SuspendLayout();
            this.tableLayoutPanelBottom.SuspendLayout();
            this.tableLayoutPanelSuppressButtonLabels.SuspendLayout();
            this.tableLayoutPanelSuppressButtons.SuspendLayout();
            this.main_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(684, 51);
            this.label1.TabIndex = 0;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.suppressionGroupBoxContent_tableLayoutPanel);
            this.groupBox1.Location = new System.Drawing.Point(11, 68);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(682, 427);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Active suppress files";
            // 
            // suppressionGroupBoxContent_tableLayoutPanel
            // 
            this.suppressionGroupBoxContent_tableLayoutPanel.ColumnCount = 1;
            this.suppressionGroupBoxContent_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.suppressionGroupBoxContent_tableLayoutPanel.Controls.Add(this.listBoxProjects, 0, 1);
            this.suppressionGroupBoxContent_tableLayoutPanel.Controls.Add(this.label2, 0, 0);
            this.suppressionGroupBoxContent_tableLayoutPanel.Controls.Add(this.tableLayoutPanelCheckbox, 0, 2);
            this.suppressionGroupBoxContent_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.suppressionGroupBoxContent_tableLayoutPanel.Location = new System.Drawing.Point(3, 20);
            this.suppressionGroupBoxContent_tableLayoutPanel.Name = "suppressionGroupBoxContent_tableLayoutPanel";
            this.suppressionGroupBoxContent_tableLayoutPanel.RowCount = 3;
            this.suppressionGroupBoxContent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.suppressionGroupBoxContent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.suppressionGroupBoxContent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.suppressionGroupBoxContent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.suppressionGroupBoxContent_tableLayoutPanel.Size = new System.Drawing.Size(676, 404);
            this.suppressionGroupBoxContent_tableLayoutPanel.TabIndex = 3;
            // 
            // listBoxProjects
            // 
            this.listBoxProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxProjects.FormattingEnabled = true;
            this.listBoxProjects.HorizontalScrollbar = true;
            this.listBoxProjects.ItemHeight = 17;
            this.listBoxProjects.Location = new System.Drawing.Point(3, 42);
            this.listBoxProjects.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.listBoxProjects.Name = "listBoxProjects";
            this.listBoxProjects.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxProjects.Size = new System.Drawing.Size(670, 318);
            this.listBoxProjects.TabIndex = 1;
            this.listBoxProjects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxProjects_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.label2.Size = new System.Drawing.Size(676, 39);
            this.label2.TabIndex = 2;
            this.label2.Text = "Suppress files are generated besides the corresponding project files. Alternative" +
    "ly, you can add suppress files to projects via the \'Add|Existing Item...\' menu c" +
    "ommand as non-compilable\\text items.";
            // 
            // tableLayoutPanelCheckbox
            // 
            this.tableLayoutPanelCheckbox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelCheckbox.ColumnCount = 2;
            this.tableLayoutPanelCheckbox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelCheckbox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelCheckbox.Controls.Add(this.buttonRemove, 1, 0);
            this.tableLayoutPanelCheckbox.Controls.Add(this.checkBoxToggle, 0, 0);
            this.tableLayoutPanelCheckbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelCheckbox.Location = new System.Drawing.Point(0, 360);
            this.tableLayoutPanelCheckbox.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelCheckbox.Name = "tableLayoutPanelCheckbox";
            this.tableLayoutPanelCheckbox.RowCount = 1;
            this.tableLayoutPanelCheckbox.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelCheckbox.Size = new System.Drawing.Size(676, 44);
            this.tableLayoutPanelCheckbox.TabIndex = 3;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonRemove.Location = new System.Drawing.Point(479, 5);
            this.buttonRemove.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(195, 33);
            this.buttonRemove.TabIndex = 2;
            this.buttonRemove.Text = "Un-suppress from Selected";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // checkBoxToggle
            // 
            this.checkBoxToggle.AutoSize = true;
            this.checkBoxToggle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxToggle.Location = new System.Drawing.Point(3, 3);
            this.checkBoxToggle.Name = "checkBoxToggle";
            this.checkBoxToggle.Size = new System.Drawing.Size(401, 38);
            this.checkBoxToggle.TabIndex = 3;
            this.checkBoxToggle.Text = "Display {0} Suppressed Messages in EVBENOR-Studio Output Window";
            this.checkBoxToggle.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(585, 3);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(99, 33);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // tableLayoutPanelBottom
            // 
            this.tableLayoutPanelBottom.AutoSize = true;
            this.tableLayoutPanelBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelBottom.ColumnCount = 1;
            this.tableLayoutPanelBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelBottom.Controls.Add(this.tableLayoutPanelSuppressButtonLabels, 0, 0);
            this.tableLayoutPanelBottom.Controls.Add(this.tableLayoutPanelSuppressButtons, 0, 1);
            this.tableLayoutPanelBottom.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelBottom.Location = new System.Drawing.Point(10, 502);
            this.tableLayoutPanelBottom.Name = "tableLayoutPanelBottom";
            this.tableLayoutPanelBottom.RowCount = 2;
            this.tableLayoutPanelBottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelBottom.Size = new System.Drawing.Size(684, 96);
            this.tableLayoutPanelBottom.TabIndex = 4;
            // 
            // tableLayoutPanelSuppressButtonLabels
            // 
            this.tableLayoutPanelSuppressButtonLabels.AutoSize = true;
            this.tableLayoutPanelSuppressButtonLabels.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelSuppressButtonLabels.ColumnCount = 2;
            this.tableLayoutPanelSuppressButtonLabels.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSuppressButtonLabels.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelSuppressButtonLabels.Controls.Add(this.label3, 0, 0);
            this.tableLayoutPanelSuppressButtonLabels.Controls.Add(this.labelSuppressError, 1, 0);
            this.tableLayoutPanelSuppressButtonLabels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSuppressButtonLabels.Location = new System.Drawing.Point(0, 3);
            this.tableLayoutPanelSuppressButtonLabels.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.tableLayoutPanelSuppressButtonLabels.Name = "tableLayoutPanelSuppressButtonLabels";
            this.tableLayoutPanelSuppressButtonLabels.RowCount = 1;
            this.tableLayoutPanelSuppressButtonLabels.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSuppressButtonLabels.Size = new System.Drawing.Size(684, 51);
            this.tableLayoutPanelSuppressButtonLabels.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(397, 51);
            this.label3.TabIndex = 6;
            this.label3.Text = "You can suppress messages visible in EVBENOR-Studio Output Window (Suppress Filtered)" +
    " or all messages generated during last analysis (Suppress All).";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelSuppressError
            // 
            this.labelSuppressError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSuppressError.ForeColor = System.Drawing.Color.Red;
            this.labelSuppressError.Location = new System.Drawing.Point(400, 0);
            this.labelSuppressError.Name = "labelSuppressError";
            this.labelSuppressError.Size = new System.Drawing.Size(281, 51);
            this.labelSuppressError.TabIndex = 5;
            this.labelSuppressError.Text = "Issues were encountered in some suppress files. Check \'Fails\' in EVBENOR-Studio outpu" +
    "t.";
            this.labelSuppressError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tableLayoutPanelSuppressButtons
            // 
            this.tableLayoutPanelSuppressButtons.AutoSize = true;
            this.tableLayoutPanelSuppressButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelSuppressButtons.ColumnCount = 3;
            this.tableLayoutPanelSuppressButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelSuppressButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelSuppressButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSuppressButtons.Controls.Add(this.buttonClose, 2, 0);
            this.tableLayoutPanelSuppressButtons.Controls.Add(this.buttonAdd, 0, 0);
            this.tableLayoutPanelSuppressButtons.Controls.Add(this.ButtonSuppressFiltered, 1, 0);
            this.tableLayoutPanelSuppressButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSuppressButtons.Location = new System.Drawing.Point(0, 57);
            this.tableLayoutPanelSuppressButtons.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelSuppressButtons.Name = "tableLayoutPanelSuppressButtons";
            this.tableLayoutPanelSuppressButtons.RowCount = 1;
            this.tableLayoutPanelSuppressButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSuppressButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 39F));
            this.tableLayoutPanelSuppressButtons.Size = new System.Drawing.Size(684, 39);
            this.tableLayoutPanelSuppressButtons.TabIndex = 3;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonAdd.Location = new System.Drawing.Point(0, 3);
            this.buttonAdd.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(135, 33);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "Suppress All";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonSuppressAll_Click);
            // 
            // ButtonSuppressFiltered
            // 
            this.ButtonSuppressFiltered.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.ButtonSuppressFiltered.Location = new System.Drawing.Point(141, 3);
            this.ButtonSuppressFiltered.Name = "ButtonSuppressFiltered";
            this.ButtonSuppressFiltered.Size = new System.Drawing.Size(135, 33);
            this.ButtonSuppressFiltered.TabIndex = 3;
            this.ButtonSuppressFiltered.Text = "Suppress Filtered";
            this.ButtonSuppressFiltered.UseVisualStyleBackColor = true;
            this.ButtonSuppressFiltered.Click += new System.EventHandler(this.ButtonSuppressFiltered_Click);
            // 
            // main_tableLayoutPanel
            // 
            this.main_tableLayoutPanel.ColumnCount = 1;
            this.main_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.main_tableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.main_tableLayoutPanel.Controls.Add(this.groupBox1, 0, 1);
            this.main_tableLayoutPanel.Controls.Add(this.tableLayoutPanelBottom, 0, 2);
            this.main_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.main_tableLayoutPanel.Name = "main_tableLayoutPanel";
            this.main_tableLayoutPanel.Padding = new System.Windows.Forms.Padding(7);
            this.main_tableLayoutPanel.RowCount = 3;
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.main_tableLayoutPanel.Size = new System.Drawing.Size(704, 608);
            this.main_tableLayoutPanel.TabIndex = 6;
            // 
            // MessageBaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(110F, 110F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(704, 608);
            this.Controls.Add(this.main_tableLayoutPanel);
            this.Icon = global::BelraVex.ObmeRix.UI.Resources.Package;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(719, 647);
            this.Name = "MessageBaseDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Suppress Analyzer Messages";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MessageBaseDialog_FormClosed);
            this.Shown += new System.EventHandler(this.MessageBaseDialog_Shown);
            this.groupBox1.ResumeLayout(false);
            this.suppressionGroupBoxContent_tableLayoutPanel.ResumeLayout(false);
            this.suppressionGroupBoxContent_tableLayoutPanel.PerformLayout();
            this.tableLayoutPanelCheckbox.ResumeLayout(false);
            this.tableLayoutPanelCheckbox.PerformLayout();
            this.tableLayoutPanelBottom.ResumeLayout(false);
            this.tableLayoutPanelBottom.PerformLayout();
            this.tableLayoutPanelSuppressButtonLabels.ResumeLayout(false);
            this.tableLayoutPanelSuppressButtonLabels.PerformLayout();
            this.tableLayoutPanelSuppressButtons.ResumeLayout(false);
            this.main_tableLayoutPanel.ResumeLayout(false);
            this.main_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
