namespace BelraVex.ObmeRix.UI
{
  partial class ExecutionDlg
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label label_elapsed;
    private System.Windows.Forms.Label label_remaining;
    private System.Windows.Forms.Label label_files;
    private System.Windows.Forms.Label label_files_c;
    private System.Windows.Forms.Label label_elps_c;
    private System.Windows.Forms.Label label_rem_c;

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

    private void InitializeComponent()
    {
			this.components = new System.ComponentModel.Container();
			this.stopAnalysis = new System.Windows.Forms.Button();
			this.pauseAnalysis = new System.Windows.Forms.Button();
			this.label_elapsed = new System.Windows.Forms.Label();
			this.label_remaining = new System.Windows.Forms.Label();
			this.label_files = new System.Windows.Forms.Label();
			this.label_files_c = new System.Windows.Forms.Label();
			this.label_elps_c = new System.Windows.Forms.Label();
			this.label_rem_c = new System.Windows.Forms.Label();
			this.buttonTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.dontCloseCheckBox = new System.Windows.Forms.CheckBox();
			this.PinButton = new System.Windows.Forms.CheckBox();
			this.groupBoxDetails = new System.Windows.Forms.GroupBox();
			this.buttonHideToGrid = new System.Windows.Forms.Button();
			this.buttonMinimize = new System.Windows.Forms.Button();
			this.textProgressTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.label_stateInfo_c = new System.Windows.Forms.Label();
			this.label_stateInfo = new System.Windows.Forms.Label();
			this.timer_elapsed = new System.Windows.Forms.Timer(this.components);
			this.toolTipPin = new System.Windows.Forms.ToolTip(this.components);
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.buttonTableLayoutPanel.SuspendLayout();
			this.groupBoxDetails.SuspendLayout();
			this.textProgressTableLayoutPanel.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.mainTableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// stopAnalysis
			// 
			this.stopAnalysis.AutoSize = true;
			this.stopAnalysis.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.stopAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stopAnalysis.Location = new System.Drawing.Point(146, 29);
			this.stopAnalysis.Margin = new System.Windows.Forms.Padding(3, 3, 6, 6);
			this.stopAnalysis.MaximumSize = new System.Drawing.Size(0, 26);
			this.stopAnalysis.MinimumSize = new System.Drawing.Size(0, 26);
			this.stopAnalysis.Name = "stopAnalysis";
			this.stopAnalysis.Size = new System.Drawing.Size(81, 26);
			this.stopAnalysis.TabIndex = 2;
			this.stopAnalysis.Text = "Stop";
			this.stopAnalysis.UseVisualStyleBackColor = true;
			this.stopAnalysis.Click += new System.EventHandler(this.stopAnalysis_Click);
			// 
			// pauseAnalysis
			// 
			this.pauseAnalysis.AutoSize = true;
			this.pauseAnalysis.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pauseAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pauseAnalysis.Location = new System.Drawing.Point(6, 29);
			this.pauseAnalysis.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
			this.pauseAnalysis.MaximumSize = new System.Drawing.Size(0, 26);
			this.pauseAnalysis.MinimumSize = new System.Drawing.Size(0, 26);
			this.pauseAnalysis.Name = "pauseAnalysis";
			this.pauseAnalysis.Size = new System.Drawing.Size(81, 26);
			this.pauseAnalysis.TabIndex = 1;
			this.pauseAnalysis.Text = "Pause";
			this.pauseAnalysis.UseVisualStyleBackColor = true;
			this.pauseAnalysis.Click += new System.EventHandler(this.pauseAnalysis_Click);
			// 
			// label_elapsed
			// 
			this.label_elapsed.AutoSize = true;
			this.label_elapsed.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_elapsed.Location = new System.Drawing.Point(3, 42);
			this.label_elapsed.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_elapsed.Name = "label_elapsed";
			this.label_elapsed.Size = new System.Drawing.Size(140, 21);
			this.label_elapsed.TabIndex = 3;
			this.label_elapsed.Text = "Time elapsed:";
			this.label_elapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_elapsed.MouseDown += ExecutionDlg_MouseDown;
			// 
			// label_remaining
			// 
			this.label_remaining.AutoSize = true;
			this.label_remaining.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_remaining.Location = new System.Drawing.Point(3, 63);
			this.label_remaining.MaximumSize = new System.Drawing.Size(140, 0);
			this.label_remaining.MinimumSize = new System.Drawing.Size(140, 21);
			this.label_remaining.Name = "label_remaining";
			this.label_remaining.Size = new System.Drawing.Size(140, 21);
			this.label_remaining.TabIndex = 4;
			this.label_remaining.Text = "Estimated time remaining:";
			this.label_remaining.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_remaining.MouseDown += ExecutionDlg_MouseDown;
			// 
			// label_files
			// 
			this.label_files.AutoSize = true;
			this.label_files.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_files.Location = new System.Drawing.Point(3, 21);
			this.label_files.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_files.Name = "label_files";
			this.label_files.Size = new System.Drawing.Size(140, 21);
			this.label_files.TabIndex = 5;
			this.label_files.Text = "Files processed:";
			this.label_files.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_files.MouseDown += ExecutionDlg_MouseDown;
			// 
			// label_files_c
			// 
			this.label_files_c.AutoSize = true;
			this.label_files_c.Dock = System.Windows.Forms.DockStyle.Right;
			this.label_files_c.Location = new System.Drawing.Point(200, 21);
			this.label_files_c.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_files_c.Name = "label_files_c";
			this.label_files_c.Size = new System.Drawing.Size(23, 21);
			this.label_files_c.TabIndex = 6;
			this.label_files_c.Text = "0/0";
			this.label_files_c.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label_files_c.MouseDown += ExecutionDlg_MouseDown;
			// 
			// label_elps_c
			// 
			this.label_elps_c.AutoSize = true;
			this.label_elps_c.Dock = System.Windows.Forms.DockStyle.Right;
			this.label_elps_c.Location = new System.Drawing.Point(180, 42);
			this.label_elps_c.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_elps_c.Name = "label_elps_c";
			this.label_elps_c.Size = new System.Drawing.Size(43, 21);
			this.label_elps_c.TabIndex = 7;
			this.label_elps_c.Text = "0:00:00";
			this.label_elps_c.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label_elps_c.MouseDown += ExecutionDlg_MouseDown;
			// 
			// label_rem_c
			// 
			this.label_rem_c.AutoSize = true;
			this.label_rem_c.Dock = System.Windows.Forms.DockStyle.Right;
			this.label_rem_c.Location = new System.Drawing.Point(180, 63);
			this.label_rem_c.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_rem_c.Name = "label_rem_c";
			this.label_rem_c.Size = new System.Drawing.Size(43, 21);
			this.label_rem_c.TabIndex = 8;
			this.label_rem_c.Text = "0:00:00";
			this.label_rem_c.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label_rem_c.MouseDown += ExecutionDlg_MouseDown;
			// 
			// buttonTableLayoutPanel
			// 
			this.buttonTableLayoutPanel.AutoSize = true;
			this.buttonTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonTableLayoutPanel.ColumnCount = 3;
			this.buttonTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 38.62661F));
			this.buttonTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.74678F));
			this.buttonTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 38F));
			this.buttonTableLayoutPanel.Controls.Add(this.dontCloseCheckBox, 0, 0);
			this.buttonTableLayoutPanel.Controls.Add(this.pauseAnalysis, 0, 1);
			this.buttonTableLayoutPanel.Controls.Add(this.stopAnalysis, 2, 1);
			this.buttonTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonTableLayoutPanel.ImeMode = System.Windows.Forms.ImeMode.Off;
			this.buttonTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.buttonTableLayoutPanel.Name = "buttonTableLayoutPanel";
			this.buttonTableLayoutPanel.RowCount = 2;
			this.buttonTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.buttonTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.buttonTableLayoutPanel.Size = new System.Drawing.Size(233, 59);
			this.buttonTableLayoutPanel.TabIndex = 13;
			this.buttonTableLayoutPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.buttonTableLayoutPanel_Paint);
			this.buttonTableLayoutPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// dontCloseCheckBox
			// 
			this.dontCloseCheckBox.AutoSize = true;
			this.buttonTableLayoutPanel.SetColumnSpan(this.dontCloseCheckBox, 3);
			this.dontCloseCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dontCloseCheckBox.Location = new System.Drawing.Point(6, 6);
			this.dontCloseCheckBox.Margin = new System.Windows.Forms.Padding(6, 6, 6, 3);
			this.dontCloseCheckBox.Name = "dontCloseCheckBox";
			this.dontCloseCheckBox.Size = new System.Drawing.Size(221, 17);
			this.dontCloseCheckBox.TabIndex = 3;
			this.dontCloseCheckBox.Text = "Don't close this window after analysis";
			this.dontCloseCheckBox.UseVisualStyleBackColor = true;
			this.dontCloseCheckBox.CheckedChanged += new System.EventHandler(this.DontCloseCheckBox_CheckedChanged);
			// 
			// PinButton
			// 
			this.PinButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.PinButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.PinButton.BackgroundImage = global::BelraVex.ObmeRix.UI.Resources.pin;
			this.PinButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.PinButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.PinButton.Location = new System.Drawing.Point(207, -1);
			this.PinButton.Name = "PinButton";
			this.PinButton.Size = new System.Drawing.Size(21, 21);
			this.PinButton.TabIndex = 9;
			this.PinButton.UseVisualStyleBackColor = true;
			this.PinButton.CheckedChanged += new System.EventHandler(this.PinButton_CheckedChanged);
			// 
			// groupBoxDetails
			// 
			this.groupBoxDetails.AutoSize = true;
			this.groupBoxDetails.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupBoxDetails.Controls.Add(this.buttonHideToGrid);
			this.groupBoxDetails.Controls.Add(this.buttonMinimize);
			this.groupBoxDetails.Controls.Add(this.PinButton);
			this.groupBoxDetails.Controls.Add(this.textProgressTableLayoutPanel);
			this.groupBoxDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxDetails.Location = new System.Drawing.Point(11, 14);
			this.groupBoxDetails.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
			this.groupBoxDetails.MaximumSize = new System.Drawing.Size(240, 107);
			this.groupBoxDetails.Name = "groupBoxDetails";
			this.groupBoxDetails.Padding = new System.Windows.Forms.Padding(4, 8, 4, 4);
			this.groupBoxDetails.Size = new System.Drawing.Size(233, 107);
			this.groupBoxDetails.TabIndex = 10;
			this.groupBoxDetails.TabStop = false;
			this.groupBoxDetails.Text = "Analysis Details";
			this.groupBoxDetails.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// buttonHideToGrid
			// 
			this.buttonHideToGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonHideToGrid.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonHideToGrid.BackgroundImage = global::BelraVex.ObmeRix.UI.Resources.Icon_hide;
			this.buttonHideToGrid.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.buttonHideToGrid.Location = new System.Drawing.Point(165, -1);
			this.buttonHideToGrid.Name = "buttonHideToGrid";
			this.buttonHideToGrid.Size = new System.Drawing.Size(21, 21);
			this.buttonHideToGrid.TabIndex = 15;
			this.buttonHideToGrid.UseVisualStyleBackColor = true;
			this.buttonHideToGrid.Click += new System.EventHandler(this.buttonHideToGrid_Click);
			// 
			// buttonMinimize
			// 
			this.buttonMinimize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonMinimize.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonMinimize.BackgroundImage = global::BelraVex.ObmeRix.UI.Resources.minimize;
			this.buttonMinimize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.buttonMinimize.Location = new System.Drawing.Point(186, -1);
			this.buttonMinimize.Name = "buttonMinimize";
			this.buttonMinimize.Size = new System.Drawing.Size(21, 21);
			this.buttonMinimize.TabIndex = 10;
			this.buttonMinimize.UseVisualStyleBackColor = true;
			this.buttonMinimize.Click += new System.EventHandler(this.buttonMinimize_Click);
			// 
			// textProgressTableLayoutPanel
			// 
			this.textProgressTableLayoutPanel.AutoSize = true;
			this.textProgressTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.textProgressTableLayoutPanel.ColumnCount = 2;
			this.textProgressTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.textProgressTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.textProgressTableLayoutPanel.Controls.Add(this.label_elapsed, 0, 2);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_remaining, 0, 3);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_elps_c, 1, 2);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_files, 0, 1);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_stateInfo_c, 1, 0);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_rem_c, 1, 3);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_files_c, 1, 1);
			this.textProgressTableLayoutPanel.Controls.Add(this.label_stateInfo, 0, 0);
			this.textProgressTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textProgressTableLayoutPanel.Location = new System.Drawing.Point(4, 23);
			this.textProgressTableLayoutPanel.Name = "textProgressTableLayoutPanel";
			this.textProgressTableLayoutPanel.RowCount = 4;
			this.textProgressTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.textProgressTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.textProgressTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.textProgressTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.textProgressTableLayoutPanel.Size = new System.Drawing.Size(225, 80);
			this.textProgressTableLayoutPanel.TabIndex = 13;
			this.textProgressTableLayoutPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// label_stateInfo_c
			// 
			this.label_stateInfo_c.AutoSize = true;
			this.label_stateInfo_c.Dock = System.Windows.Forms.DockStyle.Right;
			this.label_stateInfo_c.Location = new System.Drawing.Point(149, 0);
			this.label_stateInfo_c.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_stateInfo_c.Name = "label_stateInfo_c";
			this.label_stateInfo_c.Size = new System.Drawing.Size(74, 21);
			this.label_stateInfo_c.TabIndex = 12;
			this.label_stateInfo_c.Text = "Intermodular";
			this.label_stateInfo_c.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_stateInfo_c.Visible = false;
			// 
			// label_stateInfo
			// 
			this.label_stateInfo.AutoSize = true;
			this.label_stateInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label_stateInfo.Location = new System.Drawing.Point(3, 0);
			this.label_stateInfo.MinimumSize = new System.Drawing.Size(0, 21);
			this.label_stateInfo.Name = "label_stateInfo";
			this.label_stateInfo.Size = new System.Drawing.Size(140, 21);
			this.label_stateInfo.TabIndex = 11;
			this.label_stateInfo.Text = "Stage:";
			this.label_stateInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label_stateInfo.Visible = false;
			this.label_stateInfo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// timer_elapsed
			// 
			this.timer_elapsed.Interval = 1000;
			this.timer_elapsed.Tick += new System.EventHandler(this.timer_elapsed_Tick);
			// 
			// buttonPanel
			// 
			this.buttonPanel.AutoSize = true;
			this.buttonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonPanel.Controls.Add(this.buttonTableLayoutPanel);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonPanel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonPanel.Location = new System.Drawing.Point(11, 153);
			this.buttonPanel.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
			this.buttonPanel.MaximumSize = new System.Drawing.Size(240, 59);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(233, 59);
			this.buttonPanel.TabIndex = 13;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar.Location = new System.Drawing.Point(11, 127);
			this.progressBar.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(233, 20);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 0;
			this.progressBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// mainTableLayoutPanel
			// 
			this.mainTableLayoutPanel.AutoSize = true;
			this.mainTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.mainTableLayoutPanel.ColumnCount = 1;
			this.mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.mainTableLayoutPanel.Controls.Add(this.groupBoxDetails, 0, 0);
			this.mainTableLayoutPanel.Controls.Add(this.buttonPanel, 0, 2);
			this.mainTableLayoutPanel.Controls.Add(this.progressBar, 0, 1);
			this.mainTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
			this.mainTableLayoutPanel.Padding = new System.Windows.Forms.Padding(3, 11, 3, 3);
			this.mainTableLayoutPanel.RowCount = 3;
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainTableLayoutPanel.Size = new System.Drawing.Size(255, 223);
			this.mainTableLayoutPanel.TabIndex = 14;
			this.mainTableLayoutPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExecutionDlg_MouseDown);
			// 
			// ExecutionDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(255, 223);
			this.ControlBox = false;
			this.Controls.Add(this.mainTableLayoutPanel);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = global::BelraVex.ObmeRix.UI.Resources.Package;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExecutionDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Analysis...";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExecutionDlg_FormClosing);
			this.buttonTableLayoutPanel.ResumeLayout(false);
			this.buttonTableLayoutPanel.PerformLayout();
			this.groupBoxDetails.ResumeLayout(false);
			this.groupBoxDetails.PerformLayout();
			this.textProgressTableLayoutPanel.ResumeLayout(false);
			this.textProgressTableLayoutPanel.PerformLayout();
			this.buttonPanel.ResumeLayout(false);
			this.buttonPanel.PerformLayout();
			this.mainTableLayoutPanel.ResumeLayout(false);
			this.mainTableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private delegate void InvokeDelegate();
		public System.Windows.Forms.Button stopAnalysis;
		public System.Windows.Forms.Button pauseAnalysis;
		private System.Windows.Forms.GroupBox groupBoxDetails;
		private System.Windows.Forms.Timer timer_elapsed;
		private System.Windows.Forms.CheckBox PinButton;
		private System.Windows.Forms.ToolTip toolTipPin;
		private System.Windows.Forms.Button buttonMinimize;
		private System.Windows.Forms.CheckBox dontCloseCheckBox;
		private System.Windows.Forms.TableLayoutPanel textProgressTableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel buttonTableLayoutPanel;
		public System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.TableLayoutPanel mainTableLayoutPanel;
		private System.Windows.Forms.Label label_stateInfo_c;
		private System.Windows.Forms.Label label_stateInfo;

		#region Native methods

		public const int WM_NCLBUTTONDOWN = 0xA1;
		public const int HT_CAPTION = 0x2;

		#endregion

		public System.Windows.Forms.Button buttonHideToGrid;
	}
}
