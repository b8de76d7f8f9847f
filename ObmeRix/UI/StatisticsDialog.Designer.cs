using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI
{
    partial class StatisticsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatisticsDialog));
            this.labelDescription = new System.Windows.Forms.Label();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.StatFilterGroupBox = new System.Windows.Forms.GroupBox();
            this.filterSettings_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.StatFilterControl = new BelraVex.ObmeRix.UI.LogFilterSelector();
            this.checkBoxSuppressed = new System.Windows.Forms.CheckBox();
            this.filterDateControls_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.labelFrom = new System.Windows.Forms.Label();
            this.toDatePicker = new System.Windows.Forms.DateTimePicker();
            this.labelTo = new System.Windows.Forms.Label();
            this.fromDatePicker = new System.Windows.Forms.DateTimePicker();
            this.listBoxProjects = new System.Windows.Forms.ListBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.toolTipProjects = new System.Windows.Forms.ToolTip(this.components);
            this.main_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.content_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.filters_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttons_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.StatFilterGroupBox.SuspendLayout();
            this.filterSettings_tableLayoutPanel.SuspendLayout();
            this.filterDateControls_tableLayoutPanel.SuspendLayout();
            this.main_tableLayoutPanel.SuspendLayout();
            this.content_tableLayoutPanel.SuspendLayout();
            this.filters_tableLayoutPanel.SuspendLayout();
            this.buttons_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelDescription.Location = new System.Drawing.Point(3, 253);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(373, 78);
            this.labelDescription.TabIndex = 1;
            this.labelDescription.Text = resources.GetString("labelDescription.Text");
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonOpen
            // 
            this.buttonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOpen.Location = new System.Drawing.Point(392, 5);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(86, 24);
            this.buttonOpen.TabIndex = 3;
            this.buttonOpen.Text = "Show in Excel";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClear.Location = new System.Drawing.Point(3, 5);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(126, 24);
            this.buttonClear.TabIndex = 5;
            this.buttonClear.Text = "Clear Statistical Data";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // StatFilterGroupBox
            // 
            this.StatFilterGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.StatFilterGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StatFilterGroupBox.Controls.Add(this.filterSettings_tableLayoutPanel);
            this.StatFilterGroupBox.Location = new System.Drawing.Point(3, 3);
            this.StatFilterGroupBox.Name = "StatFilterGroupBox";
            this.StatFilterGroupBox.Size = new System.Drawing.Size(373, 234);
            this.StatFilterGroupBox.TabIndex = 2;
            this.StatFilterGroupBox.TabStop = false;
            this.StatFilterGroupBox.Text = "Analyzer Messages Filter";
            // 
            // filterSettings_tableLayoutPanel
            // 
            this.filterSettings_tableLayoutPanel.AutoSize = true;
            this.filterSettings_tableLayoutPanel.ColumnCount = 1;
            this.filterSettings_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.filterSettings_tableLayoutPanel.Controls.Add(this.StatFilterControl, 0, 0);
            this.filterSettings_tableLayoutPanel.Controls.Add(this.checkBoxSuppressed, 0, 1);
            this.filterSettings_tableLayoutPanel.Controls.Add(this.filterDateControls_tableLayoutPanel, 0, 2);
            this.filterSettings_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.filterSettings_tableLayoutPanel.Location = new System.Drawing.Point(3, 18);
            this.filterSettings_tableLayoutPanel.Name = "filterSettings_tableLayoutPanel";
            this.filterSettings_tableLayoutPanel.RowCount = 3;
            this.filterSettings_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.filterSettings_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.filterSettings_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.filterSettings_tableLayoutPanel.Size = new System.Drawing.Size(367, 213);
            this.filterSettings_tableLayoutPanel.TabIndex = 11;
            // 
            // StatFilterControl
            // 
            this.StatFilterControl.AutoSize = true;
            this.StatFilterControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StatFilterControl.CsLevel1 = false;
            this.StatFilterControl.CsLevel2 = false;
            this.StatFilterControl.CsLevel3 = false;
            this.StatFilterControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatFilterControl.GaLevel1 = false;
            this.StatFilterControl.GaLevel2 = false;
            this.StatFilterControl.GaLevel3 = false;
            this.StatFilterControl.FilterState = new BelraVex.ObmeRix.CommonTypes.SerializableDictionary<EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType, System.Collections.Generic.List<uint>>();
            this.StatFilterControl.Location = new System.Drawing.Point(3, 3);
            this.StatFilterControl.Name = "StatFilterControl";
            this.StatFilterControl.OpLevel1 = false;
            this.StatFilterControl.OpLevel2 = false;
            this.StatFilterControl.OpLevel3 = false;
            this.StatFilterControl.Size = new System.Drawing.Size(361, 150);
            this.StatFilterControl.TabIndex = 1;
            this.StatFilterControl.X64Level1 = false;
            this.StatFilterControl.X64Level2 = false;
            this.StatFilterControl.X64Level3 = false;
            // 
            // checkBoxSuppressed
            // 
            this.checkBoxSuppressed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxSuppressed.AutoSize = true;
            this.checkBoxSuppressed.Location = new System.Drawing.Point(6, 159);
            this.checkBoxSuppressed.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.checkBoxSuppressed.Name = "checkBoxSuppressed";
            this.checkBoxSuppressed.Size = new System.Drawing.Size(180, 17);
            this.checkBoxSuppressed.TabIndex = 10;
            this.checkBoxSuppressed.Text = "Include Suppressed Messages";
            this.checkBoxSuppressed.UseVisualStyleBackColor = true;
            this.checkBoxSuppressed.CheckedChanged += new System.EventHandler(this.checkBoxSuppressed_CheckedChanged);
            // 
            // filterDateControls_tableLayoutPanel
            // 
            this.filterDateControls_tableLayoutPanel.AutoSize = true;
            this.filterDateControls_tableLayoutPanel.ColumnCount = 4;
            this.filterDateControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12F));
            this.filterDateControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.filterDateControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 8F));
            this.filterDateControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.filterDateControls_tableLayoutPanel.Controls.Add(this.labelFrom, 0, 0);
            this.filterDateControls_tableLayoutPanel.Controls.Add(this.toDatePicker, 3, 0);
            this.filterDateControls_tableLayoutPanel.Controls.Add(this.labelTo, 2, 0);
            this.filterDateControls_tableLayoutPanel.Controls.Add(this.fromDatePicker, 1, 0);
            this.filterDateControls_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.filterDateControls_tableLayoutPanel.Location = new System.Drawing.Point(3, 182);
            this.filterDateControls_tableLayoutPanel.Name = "filterDateControls_tableLayoutPanel";
            this.filterDateControls_tableLayoutPanel.RowCount = 1;
            this.filterDateControls_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.filterDateControls_tableLayoutPanel.Size = new System.Drawing.Size(361, 28);
            this.filterDateControls_tableLayoutPanel.TabIndex = 11;
            // 
            // labelFrom
            // 
            this.labelFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelFrom.Location = new System.Drawing.Point(3, 0);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(37, 28);
            this.labelFrom.TabIndex = 8;
            this.labelFrom.Text = "From:";
            this.labelFrom.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toDatePicker
            // 
            this.toDatePicker.CustomFormat = "d MMM yyyy";
            this.toDatePicker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.toDatePicker.Location = new System.Drawing.Point(218, 3);
            this.toDatePicker.Name = "toDatePicker";
            this.toDatePicker.Size = new System.Drawing.Size(140, 22);
            this.toDatePicker.TabIndex = 3;
            // 
            // labelTo
            // 
            this.labelTo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTo.Location = new System.Drawing.Point(190, 0);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(22, 28);
            this.labelTo.TabIndex = 9;
            this.labelTo.Text = "To:";
            this.labelTo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fromDatePicker
            // 
            this.fromDatePicker.CustomFormat = "d MMM yyyy";
            this.fromDatePicker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fromDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.fromDatePicker.Location = new System.Drawing.Point(46, 3);
            this.fromDatePicker.Name = "fromDatePicker";
            this.fromDatePicker.Size = new System.Drawing.Size(138, 22);
            this.fromDatePicker.TabIndex = 2;
            // 
            // listBoxProjects
            // 
            this.listBoxProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxProjects.FormattingEnabled = true;
            this.listBoxProjects.Location = new System.Drawing.Point(3, 3);
            this.listBoxProjects.Name = "listBoxProjects";
            this.listBoxProjects.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxProjects.Size = new System.Drawing.Size(182, 331);
            this.listBoxProjects.TabIndex = 0;
            this.listBoxProjects.SelectedIndexChanged += new System.EventHandler(this.listBoxProjects_SelectedIndexChanged);
            this.listBoxProjects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxProjects_KeyDown);
            this.listBoxProjects.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBoxProjects_MouseDoubleClick);
            this.listBoxProjects.MouseHover += new System.EventHandler(this.listBoxProjects_MouseHover);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.AutoSize = true;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(484, 5);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(86, 24);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.button1_Click);
            // 
            // main_tableLayoutPanel
            // 
            this.main_tableLayoutPanel.AutoSize = true;
            this.main_tableLayoutPanel.ColumnCount = 1;
            this.main_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.main_tableLayoutPanel.Controls.Add(this.content_tableLayoutPanel, 0, 0);
            this.main_tableLayoutPanel.Controls.Add(this.buttons_tableLayoutPanel, 0, 1);
            this.main_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.main_tableLayoutPanel.Name = "main_tableLayoutPanel";
            this.main_tableLayoutPanel.RowCount = 2;
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.Size = new System.Drawing.Size(579, 381);
            this.main_tableLayoutPanel.TabIndex = 6;
            // 
            // content_tableLayoutPanel
            // 
            this.content_tableLayoutPanel.ColumnCount = 2;
            this.content_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.content_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.content_tableLayoutPanel.Controls.Add(this.listBoxProjects, 0, 0);
            this.content_tableLayoutPanel.Controls.Add(this.filters_tableLayoutPanel, 1, 0);
            this.content_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.content_tableLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.content_tableLayoutPanel.Name = "content_tableLayoutPanel";
            this.content_tableLayoutPanel.RowCount = 1;
            this.content_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.content_tableLayoutPanel.Size = new System.Drawing.Size(573, 337);
            this.content_tableLayoutPanel.TabIndex = 8;
            // 
            // filters_tableLayoutPanel
            // 
            this.filters_tableLayoutPanel.ColumnCount = 1;
            this.filters_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.filters_tableLayoutPanel.Controls.Add(this.StatFilterGroupBox, 0, 0);
            this.filters_tableLayoutPanel.Controls.Add(this.labelDescription, 0, 1);
            this.filters_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.filters_tableLayoutPanel.Location = new System.Drawing.Point(191, 3);
            this.filters_tableLayoutPanel.Name = "filters_tableLayoutPanel";
            this.filters_tableLayoutPanel.RowCount = 2;
            this.filters_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.filters_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.filters_tableLayoutPanel.Size = new System.Drawing.Size(379, 331);
            this.filters_tableLayoutPanel.TabIndex = 7;
            // 
            // buttons_tableLayoutPanel
            // 
            this.buttons_tableLayoutPanel.ColumnCount = 3;
            this.buttons_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.buttons_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.buttons_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.buttons_tableLayoutPanel.Controls.Add(this.buttonClear, 0, 0);
            this.buttons_tableLayoutPanel.Controls.Add(this.buttonOpen, 1, 0);
            this.buttons_tableLayoutPanel.Controls.Add(this.buttonClose, 2, 0);
            this.buttons_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttons_tableLayoutPanel.Location = new System.Drawing.Point(3, 346);
            this.buttons_tableLayoutPanel.Name = "buttons_tableLayoutPanel";
            this.buttons_tableLayoutPanel.RowCount = 1;
            this.buttons_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.buttons_tableLayoutPanel.Size = new System.Drawing.Size(573, 32);
            this.buttons_tableLayoutPanel.TabIndex = 7;
            // 
            // StatisticsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(579, 381);
            this.Controls.Add(this.main_tableLayoutPanel);
            this.Icon = BelraVex.ObmeRix.Resources.Package;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(595, 420);
            this.Name = "StatisticsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Analysis Statistics";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StatisticsDialog_FormClosed);
            this.Shown += new System.EventHandler(this.StatisticsDialog_Shown);
            this.StatFilterGroupBox.ResumeLayout(false);
            this.StatFilterGroupBox.PerformLayout();
            this.filterSettings_tableLayoutPanel.ResumeLayout(false);
            this.filterSettings_tableLayoutPanel.PerformLayout();
            this.filterDateControls_tableLayoutPanel.ResumeLayout(false);
            this.main_tableLayoutPanel.ResumeLayout(false);
            this.content_tableLayoutPanel.ResumeLayout(false);
            this.filters_tableLayoutPanel.ResumeLayout(false);
            this.filters_tableLayoutPanel.PerformLayout();
            this.buttons_tableLayoutPanel.ResumeLayout(false);
            this.buttons_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.GroupBox StatFilterGroupBox;
        private LogFilterSelector StatFilterControl;
        private System.Windows.Forms.ListBox listBoxProjects;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.DateTimePicker fromDatePicker;
        private System.Windows.Forms.DateTimePicker toDatePicker;
        private System.Windows.Forms.Label labelFrom;
        private System.Windows.Forms.Label labelTo;
        private System.Windows.Forms.ToolTip toolTipProjects;
        private System.Windows.Forms.CheckBox checkBoxSuppressed;
        private System.Windows.Forms.TableLayoutPanel main_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel content_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel filters_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel buttons_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel filterSettings_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel filterDateControls_tableLayoutPanel;
    }
}
