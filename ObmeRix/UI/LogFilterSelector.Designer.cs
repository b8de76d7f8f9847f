namespace BelraVex.ObmeRix.UI
{
    partial class LogFilterSelector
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

        private System.Windows.Forms.TableLayoutPanel FilterTableLayoutPanel;
        private System.Windows.Forms.CheckBox FirstLevelCheckBox;
        private System.Windows.Forms.CheckBox SecondLevelCheckBox;
        private System.Windows.Forms.CheckBox ThirdLevelCheckBox;
        private System.Windows.Forms.CheckBox GaCheckBox;
        private System.Windows.Forms.CheckBox OpCheckBox;
        private System.Windows.Forms.CheckBox CheckBox64;
        private System.Windows.Forms.CheckBox CsCheckBox;
        private System.Windows.Forms.CheckBox GaLevel1CheckBox;
        private System.Windows.Forms.CheckBox GaLevel2CheckBox;
        private System.Windows.Forms.CheckBox GaLevel3CheckBox;
        private System.Windows.Forms.CheckBox OpLevel1CheckBox;
        private System.Windows.Forms.CheckBox OpLevel2CheckBox;
        private System.Windows.Forms.CheckBox OpLevel3CheckBox;
        private System.Windows.Forms.CheckBox CheckBox64Level1;
        private System.Windows.Forms.CheckBox CheckBox64Level2;
        private System.Windows.Forms.CheckBox CheckBox64Level3;
        private System.Windows.Forms.CheckBox CsLevel1CheckBox;
        private System.Windows.Forms.CheckBox CsLevel2CheckBox;
        private System.Windows.Forms.CheckBox CsLevel3CheckBox;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.ToolTip toolTipAnalyzers;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.FilterTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.FirstLevelCheckBox = new System.Windows.Forms.CheckBox();
            this.SecondLevelCheckBox = new System.Windows.Forms.CheckBox();
            this.ThirdLevelCheckBox = new System.Windows.Forms.CheckBox();
            this.GaCheckBox = new System.Windows.Forms.CheckBox();
            this.OpCheckBox = new System.Windows.Forms.CheckBox();
            this.CheckBox64 = new System.Windows.Forms.CheckBox();
            this.CsCheckBox = new System.Windows.Forms.CheckBox();
            this.GaLevel1CheckBox = new System.Windows.Forms.CheckBox();
            this.GaLevel2CheckBox = new System.Windows.Forms.CheckBox();
            this.GaLevel3CheckBox = new System.Windows.Forms.CheckBox();
            this.OpLevel1CheckBox = new System.Windows.Forms.CheckBox();
            this.OpLevel2CheckBox = new System.Windows.Forms.CheckBox();
            this.OpLevel3CheckBox = new System.Windows.Forms.CheckBox();
            this.CheckBox64Level1 = new System.Windows.Forms.CheckBox();
            this.CheckBox64Level2 = new System.Windows.Forms.CheckBox();
            this.CheckBox64Level3 = new System.Windows.Forms.CheckBox();
            this.CsLevel1CheckBox = new System.Windows.Forms.CheckBox();
            this.CsLevel2CheckBox = new System.Windows.Forms.CheckBox();
            this.CsLevel3CheckBox = new System.Windows.Forms.CheckBox();
            this.buttonReset = new System.Windows.Forms.Button();
            this.toolTipAnalyzers = new System.Windows.Forms.ToolTip(this.components);
            this.FilterTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // FilterTableLayoutPanel
            // 
            this.FilterTableLayoutPanel.AutoSize = true;
            this.FilterTableLayoutPanel.ColumnCount = 4;
            this.FilterTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.FilterTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.FilterTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.FilterTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.FilterTableLayoutPanel.Controls.Add(this.FirstLevelCheckBox, 1, 0);
            this.FilterTableLayoutPanel.Controls.Add(this.SecondLevelCheckBox, 2, 0);
            this.FilterTableLayoutPanel.Controls.Add(this.ThirdLevelCheckBox, 3, 0);
            this.FilterTableLayoutPanel.Controls.Add(this.GaCheckBox, 0, 1);
            this.FilterTableLayoutPanel.Controls.Add(this.OpCheckBox, 0, 2);
            this.FilterTableLayoutPanel.Controls.Add(this.CheckBox64, 0, 3);
            this.FilterTableLayoutPanel.Controls.Add(this.CsCheckBox, 0, 4);
            this.FilterTableLayoutPanel.Controls.Add(this.GaLevel1CheckBox, 1, 1);
            this.FilterTableLayoutPanel.Controls.Add(this.GaLevel2CheckBox, 2, 1);
            this.FilterTableLayoutPanel.Controls.Add(this.GaLevel3CheckBox, 3, 1);
            this.FilterTableLayoutPanel.Controls.Add(this.OpLevel1CheckBox, 1, 2);
            this.FilterTableLayoutPanel.Controls.Add(this.OpLevel2CheckBox, 2, 2);
            this.FilterTableLayoutPanel.Controls.Add(this.OpLevel3CheckBox, 3, 2);
            this.FilterTableLayoutPanel.Controls.Add(this.CheckBox64Level1, 1, 3);
            this.FilterTableLayoutPanel.Controls.Add(this.CheckBox64Level2, 2, 3);
            this.FilterTableLayoutPanel.Controls.Add(this.CheckBox64Level3, 3, 3);
            this.FilterTableLayoutPanel.Controls.Add(this.CsLevel1CheckBox, 1, 4);
            this.FilterTableLayoutPanel.Controls.Add(this.CsLevel2CheckBox, 2, 4);
            this.FilterTableLayoutPanel.Controls.Add(this.CsLevel3CheckBox, 3, 4);
            this.FilterTableLayoutPanel.Controls.Add(this.buttonReset, 0, 0);
            this.FilterTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FilterTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.FilterTableLayoutPanel.Name = "FilterTableLayoutPanel";
            this.FilterTableLayoutPanel.RowCount = 5;
            this.FilterTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.FilterTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.FilterTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.FilterTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.FilterTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.FilterTableLayoutPanel.Size = new System.Drawing.Size(263, 170);
            this.FilterTableLayoutPanel.TabIndex = 0;

            // 
            // FirstLevelCheckBox
            // 
            this.FirstLevelCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.FirstLevelCheckBox.AutoSize = true;
            this.FirstLevelCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FirstLevelCheckBox.Location = new System.Drawing.Point(68, 3);
            this.FirstLevelCheckBox.Name = "FirstLevelCheckBox";
            this.FirstLevelCheckBox.Size = new System.Drawing.Size(59, 28);
            this.FirstLevelCheckBox.TabIndex = 2;
            this.FirstLevelCheckBox.Text = "High";
            this.FirstLevelCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FirstLevelCheckBox.UseVisualStyleBackColor = true;
            this.FirstLevelCheckBox.CheckedChanged += new System.EventHandler(this.FirstLevelCheckBox_CheckedChanged);

            // 
            // SecondLevelCheckBox
            // 
            this.SecondLevelCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.SecondLevelCheckBox.AutoSize = true;
            this.SecondLevelCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SecondLevelCheckBox.Location = new System.Drawing.Point(133, 3);
            this.SecondLevelCheckBox.Name = "SecondLevelCheckBox";
            this.SecondLevelCheckBox.Size = new System.Drawing.Size(59, 28);
            this.SecondLevelCheckBox.TabIndex = 3;
            this.SecondLevelCheckBox.Text = "Medium";
            this.SecondLevelCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.SecondLevelCheckBox.UseVisualStyleBackColor = true;
            this.SecondLevelCheckBox.CheckedChanged += new System.EventHandler(this.SecondLevelCheckBox_CheckedChanged);

            // 
            // ThirdLevelCheckBox
            // 
            this.ThirdLevelCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.ThirdLevelCheckBox.AutoSize = true;
            this.ThirdLevelCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ThirdLevelCheckBox.Location = new System.Drawing.Point(198, 3);
            this.ThirdLevelCheckBox.Name = "ThirdLevelCheckBox";
            this.ThirdLevelCheckBox.Size = new System.Drawing.Size(62, 28);
            this.ThirdLevelCheckBox.TabIndex = 4;
            this.ThirdLevelCheckBox.Text = "Low";
            this.ThirdLevelCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ThirdLevelCheckBox.UseVisualStyleBackColor = true;
            this.ThirdLevelCheckBox.CheckedChanged += new System.EventHandler(this.ThirdLevelCheckBox_CheckedChanged);

            // 
            // GaCheckBox
            // 
            this.GaCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.GaCheckBox.AutoSize = true;
            this.GaCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GaCheckBox.Location = new System.Drawing.Point(3, 37);
            this.GaCheckBox.Name = "GaCheckBox";
            this.GaCheckBox.Size = new System.Drawing.Size(59, 28);
            this.GaCheckBox.TabIndex = 5;
            this.GaCheckBox.Text = "GA";
            this.GaCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.GaCheckBox.UseVisualStyleBackColor = true;
            this.GaCheckBox.CheckedChanged += new System.EventHandler(this.GaCheckBox_CheckedChanged);

            // 
            // OpCheckBox
            // 
            this.OpCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.OpCheckBox.AutoSize = true;
            this.OpCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OpCheckBox.Location = new System.Drawing.Point(3, 71);
            this.OpCheckBox.Name = "OpCheckBox";
            this.OpCheckBox.Size = new System.Drawing.Size(59, 28);
            this.OpCheckBox.TabIndex = 10;
            this.OpCheckBox.Text = "OP";
            this.OpCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.OpCheckBox.UseVisualStyleBackColor = true;
            this.OpCheckBox.CheckedChanged += new System.EventHandler(this.OpCheckBox_CheckedChanged);

            // 
            // CheckBox64
            // 
            this.CheckBox64.Appearance = System.Windows.Forms.Appearance.Button;
            this.CheckBox64.AutoSize = true;
            this.CheckBox64.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CheckBox64.Location = new System.Drawing.Point(3, 105);
            this.CheckBox64.Name = "CheckBox64";
            this.CheckBox64.Size = new System.Drawing.Size(59, 28);
            this.CheckBox64.TabIndex = 14;
            this.CheckBox64.Text = "64";
            this.CheckBox64.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.CheckBox64.UseVisualStyleBackColor = true;
            this.CheckBox64.CheckedChanged += new System.EventHandler(this.CheckBox64_CheckedChanged);

            // 
            // CsCheckBox
            // 
            this.CsCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.CsCheckBox.AutoSize = true;
            this.CsCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CsCheckBox.Location = new System.Drawing.Point(3, 139);
            this.CsCheckBox.Name = "CsCheckBox";
            this.CsCheckBox.Size = new System.Drawing.Size(59, 28);
            this.CsCheckBox.TabIndex = 18;
            this.CsCheckBox.Text = "CS";
            this.CsCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.CsCheckBox.UseVisualStyleBackColor = true;
            this.CsCheckBox.CheckedChanged += new System.EventHandler(this.CsCheckBox_CheckedChanged);

            // 
            // GaLevel1CheckBox
            // 
            this.GaLevel1CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.GaLevel1CheckBox.AutoSize = true;
            this.GaLevel1CheckBox.Location = new System.Drawing.Point(90, 44);
            this.GaLevel1CheckBox.Name = "GaLevel1CheckBox";
            this.GaLevel1CheckBox.Size = new System.Drawing.Size(15, 14);
            this.GaLevel1CheckBox.TabIndex = 7;
            this.GaLevel1CheckBox.UseVisualStyleBackColor = true;
            this.GaLevel1CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // GaLevel2CheckBox
            // 
            this.GaLevel2CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.GaLevel2CheckBox.AutoSize = true;
            this.GaLevel2CheckBox.Location = new System.Drawing.Point(155, 44);
            this.GaLevel2CheckBox.Name = "GaLevel2CheckBox";
            this.GaLevel2CheckBox.Size = new System.Drawing.Size(15, 14);
            this.GaLevel2CheckBox.TabIndex = 8;
            this.GaLevel2CheckBox.UseVisualStyleBackColor = true;
            this.GaLevel2CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // GaLevel3CheckBox
            // 
            this.GaLevel3CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.GaLevel3CheckBox.AutoSize = true;
            this.GaLevel3CheckBox.Location = new System.Drawing.Point(221, 44);
            this.GaLevel3CheckBox.Name = "GaLevel3CheckBox";
            this.GaLevel3CheckBox.Size = new System.Drawing.Size(15, 14);
            this.GaLevel3CheckBox.TabIndex = 9;
            this.GaLevel3CheckBox.UseVisualStyleBackColor = true;
            this.GaLevel3CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // OpLevel1CheckBox
            // 
            this.OpLevel1CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.OpLevel1CheckBox.AutoSize = true;
            this.OpLevel1CheckBox.Location = new System.Drawing.Point(90, 78);
            this.OpLevel1CheckBox.Name = "OpLevel1CheckBox";
            this.OpLevel1CheckBox.Size = new System.Drawing.Size(15, 14);
            this.OpLevel1CheckBox.TabIndex = 11;
            this.OpLevel1CheckBox.UseVisualStyleBackColor = true;
            this.OpLevel1CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // OpLevel2CheckBox
            // 
            this.OpLevel2CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.OpLevel2CheckBox.AutoSize = true;
            this.OpLevel2CheckBox.Location = new System.Drawing.Point(155, 78);
            this.OpLevel2CheckBox.Name = "OpLevel2CheckBox";
            this.OpLevel2CheckBox.Size = new System.Drawing.Size(15, 14);
            this.OpLevel2CheckBox.TabIndex = 12;
            this.OpLevel2CheckBox.UseVisualStyleBackColor = true;
            this.OpLevel2CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // OpLevel3CheckBox
            // 
            this.OpLevel3CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.OpLevel3CheckBox.AutoSize = true;
            this.OpLevel3CheckBox.Location = new System.Drawing.Point(221, 78);
            this.OpLevel3CheckBox.Name = "OpLevel3CheckBox";
            this.OpLevel3CheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.OpLevel3CheckBox.Size = new System.Drawing.Size(15, 14);
            this.OpLevel3CheckBox.TabIndex = 13;
            this.OpLevel3CheckBox.UseVisualStyleBackColor = true;
            this.OpLevel3CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CheckBox64Level1
            // 
            this.CheckBox64Level1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CheckBox64Level1.AutoSize = true;
            this.CheckBox64Level1.Location = new System.Drawing.Point(90, 112);
            this.CheckBox64Level1.Name = "CheckBox64Level1";
            this.CheckBox64Level1.Size = new System.Drawing.Size(15, 14);
            this.CheckBox64Level1.TabIndex = 15;
            this.CheckBox64Level1.UseVisualStyleBackColor = true;
            this.CheckBox64Level1.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CheckBox64Level2
            // 
            this.CheckBox64Level2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CheckBox64Level2.AutoSize = true;
            this.CheckBox64Level2.Location = new System.Drawing.Point(155, 112);
            this.CheckBox64Level2.Name = "CheckBox64Level2";
            this.CheckBox64Level2.Size = new System.Drawing.Size(15, 14);
            this.CheckBox64Level2.TabIndex = 16;
            this.CheckBox64Level2.UseVisualStyleBackColor = true;
            this.CheckBox64Level2.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CheckBox64Level3
            // 
            this.CheckBox64Level3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CheckBox64Level3.AutoSize = true;
            this.CheckBox64Level3.Location = new System.Drawing.Point(221, 112);
            this.CheckBox64Level3.Name = "CheckBox64Level3";
            this.CheckBox64Level3.Size = new System.Drawing.Size(15, 14);
            this.CheckBox64Level3.TabIndex = 17;
            this.CheckBox64Level3.UseVisualStyleBackColor = true;
            this.CheckBox64Level3.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CsLevel1CheckBox
            // 
            this.CsLevel1CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CsLevel1CheckBox.AutoSize = true;
            this.CsLevel1CheckBox.Location = new System.Drawing.Point(90, 146);
            this.CsLevel1CheckBox.Name = "CsLevel1CheckBox";
            this.CsLevel1CheckBox.Size = new System.Drawing.Size(15, 14);
            this.CsLevel1CheckBox.TabIndex = 19;
            this.CsLevel1CheckBox.UseVisualStyleBackColor = true;
            this.CsLevel1CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CsLevel2CheckBox
            // 
            this.CsLevel2CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CsLevel2CheckBox.AutoSize = true;
            this.CsLevel2CheckBox.Location = new System.Drawing.Point(155, 146);
            this.CsLevel2CheckBox.Name = "CsLevel2CheckBox";
            this.CsLevel2CheckBox.Size = new System.Drawing.Size(15, 14);
            this.CsLevel2CheckBox.TabIndex = 20;
            this.CsLevel2CheckBox.UseVisualStyleBackColor = true;
            this.CsLevel2CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // CsLevel3CheckBox
            // 
            this.CsLevel3CheckBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CsLevel3CheckBox.AutoSize = true;
            this.CsLevel3CheckBox.Location = new System.Drawing.Point(221, 146);
            this.CsLevel3CheckBox.Name = "CsLevel3CheckBox";
            this.CsLevel3CheckBox.Size = new System.Drawing.Size(15, 14);
            this.CsLevel3CheckBox.TabIndex = 21;
            this.CsLevel3CheckBox.UseVisualStyleBackColor = true;
            this.CsLevel3CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // buttonReset
            // 
            this.buttonReset.AutoSize = true;
            this.buttonReset.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonReset.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonReset.Location = new System.Drawing.Point(3, 3);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(59, 28);
            this.buttonReset.TabIndex = 1;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.button1_Click);
            // 
            // LogFilterSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.FilterTableLayoutPanel);
            this.Name = "LogFilterSelector";
            this.Size = new System.Drawing.Size(370, 150);
            this.FilterTableLayoutPanel.ResumeLayout(false);
            this.FilterTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
