using System;

namespace BelraVex.ObmeRix.UI.About
{
	internal partial class AboutBox : SystemDefaultStyleForm
	{
		/// <summary>
		/// Never assigned in InitializeComponent, so the null check in Dispose skips it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// true if managed resources should be disposed; otherwise, false.
		/// </param>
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
		void InitializeComponent()
		{
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.bottomControls_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.okButton = new System.Windows.Forms.Button();
			this.linkLicense = new System.Windows.Forms.LinkLabel();
			this.labels_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.labelProductName = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.aboutPictureBox = new System.Windows.Forms.PictureBox();
			this.tableLayoutPanel.SuspendLayout();
			this.bottomControls_tableLayoutPanel.SuspendLayout();
			this.labels_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.aboutPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AutoSize = true;
			this.tableLayoutPanel.ColumnCount = 1;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add(this.bottomControls_tableLayoutPanel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.labels_tableLayoutPanel, 0, 0);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(9, 9);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.Size = new System.Drawing.Size(327, 312);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// bottomControls_tableLayoutPanel
			// 
			this.bottomControls_tableLayoutPanel.AutoSize = true;
			this.bottomControls_tableLayoutPanel.ColumnCount = 2;
			this.bottomControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.bottomControls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.bottomControls_tableLayoutPanel.Controls.Add(this.okButton, 1, 0);
			this.bottomControls_tableLayoutPanel.Controls.Add(this.linkLicense, 0, 0);
			this.bottomControls_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bottomControls_tableLayoutPanel.Location = new System.Drawing.Point(3, 280);
			this.bottomControls_tableLayoutPanel.Name = "bottomControls_tableLayoutPanel";
			this.bottomControls_tableLayoutPanel.RowCount = 1;
			this.bottomControls_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.bottomControls_tableLayoutPanel.Size = new System.Drawing.Size(321, 29);
			this.bottomControls_tableLayoutPanel.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okButton.Location = new System.Drawing.Point(230, 3);
			this.okButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(88, 26);
			this.okButton.TabIndex = 24;
			this.okButton.Text = "&OK";
			// 
			// linkLicense
			// 
			this.linkLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.linkLicense.AutoSize = true;
			this.linkLicense.Location = new System.Drawing.Point(132, 0);
			this.linkLicense.Name = "linkLicense";
			this.linkLicense.Size = new System.Drawing.Size(92, 29);
			this.linkLicense.TabIndex = 26;
			this.linkLicense.TabStop = true;
			this.linkLicense.Text = "code-analyzer.example";
			this.linkLicense.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLicense_LinkClicked);
			// 
			// labels_tableLayoutPanel
			// 
			this.labels_tableLayoutPanel.AutoSize = true;
			this.labels_tableLayoutPanel.ColumnCount = 1;
			this.labels_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.labels_tableLayoutPanel.Controls.Add(this.labelProductName, 0, 1);
			this.labels_tableLayoutPanel.Controls.Add(this.labelCopyright, 0, 3);
			this.labels_tableLayoutPanel.Controls.Add(this.labelVersion, 0, 2);
			this.labels_tableLayoutPanel.Controls.Add(this.aboutPictureBox, 0, 0);
			this.labels_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labels_tableLayoutPanel.Location = new System.Drawing.Point(3, 3);
			this.labels_tableLayoutPanel.Name = "labels_tableLayoutPanel";
			this.labels_tableLayoutPanel.RowCount = 4;
			this.labels_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.labels_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.labels_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.labels_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.labels_tableLayoutPanel.Size = new System.Drawing.Size(321, 271);
			this.labels_tableLayoutPanel.TabIndex = 1;
			// 
			// labelProductName
			// 
			this.labelProductName.AutoSize = true;
			this.labelProductName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelProductName.Location = new System.Drawing.Point(3, 223);
			this.labelProductName.Margin = new System.Windows.Forms.Padding(3);
			this.labelProductName.Name = "labelProductName";
			this.labelProductName.Size = new System.Drawing.Size(315, 13);
			this.labelProductName.TabIndex = 19;
			this.labelProductName.Text = "Product Name";
			this.labelProductName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelCopyright
			// 
			this.labelCopyright.AutoSize = true;
			this.labelCopyright.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelCopyright.Location = new System.Drawing.Point(3, 255);
			this.labelCopyright.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.labelCopyright.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(315, 13);
			this.labelCopyright.TabIndex = 21;
			this.labelCopyright.Text = "Copyright";
			this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelVersion.Location = new System.Drawing.Point(3, 239);
			this.labelVersion.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(315, 13);
			this.labelVersion.TabIndex = 0;
			this.labelVersion.Text = "Version";
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelVersion.Click += new System.EventHandler(this.labelVersion_Click);
			// 
			// aboutPictureBox
			// 
			this.aboutPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.aboutPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.aboutPictureBox.Image = BelraVex.ObmeRix.Resources.about_unicorn;
			this.aboutPictureBox.Location = new System.Drawing.Point(3, 3);
			this.aboutPictureBox.Name = "aboutPictureBox";
			this.aboutPictureBox.Size = new System.Drawing.Size(315, 214);
			this.aboutPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.aboutPictureBox.TabIndex = 25;
			this.aboutPictureBox.TabStop = false;
			// 
			// AboutBox
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(345, 330);
			this.Controls.Add(this.tableLayoutPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.Padding = new System.Windows.Forms.Padding(9);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About C and C++ Compiler Monitoring UI";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AboutBox_KeyDown);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.bottomControls_tableLayoutPanel.ResumeLayout(false);
			this.bottomControls_tableLayoutPanel.PerformLayout();
			this.labels_tableLayoutPanel.ResumeLayout(false);
			this.labels_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.aboutPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Label labelProductName;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelCopyright;
		/// <summary>
		/// It is also the AcceptButton, so pressing Enter acts like clicking it.
		/// </summary>
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.PictureBox aboutPictureBox;
		private System.Windows.Forms.LinkLabel linkLicense;
		private System.Windows.Forms.TableLayoutPanel bottomControls_tableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel labels_tableLayoutPanel;
	}
}
