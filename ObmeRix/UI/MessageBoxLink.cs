/*
 * Shows a message in a LinkLabel with one clickable span, an information icon and an OK button
 * that closes the form. The three-argument constructor finds the span as the first occurrence of a
 * word in the message and forwards its start and length to the main constructor. The main
 * constructor builds the controls in InitializeComponent before it fills the label, adds the link
 * range and wires the click to Process.Start with the url.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    public class MessageBoxLink : SystemDefaultStyleForm
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanelButton;
        private Button buttonOk;
        private TableLayoutPanel tableLayoutGlobal;
        private LinkLabel linkLabelInformation;
        private TableLayoutPanel tableLayoutPanelContent;
        private PictureBox pictureBoxIcon;
        private TableLayoutPanel tableLayoutPanelIcon;

        /// <summary>
        /// Only the first occurrence of urlWord becomes the link. IndexOf gives its start index and
        /// urlWord.Length gives the link length.
        /// </summary>
        public MessageBoxLink(string message, string url, string urlWord) 
            : this(message, url, message.IndexOf(urlWord), urlWord.Length)
        {}

        public MessageBoxLink(string message, string url = "", int urlStartPosiotion = 0, int urlLenght = 0)
        {
            InitializeComponent();
            linkLabelInformation.Text = message;
            linkLabelInformation.Links.Add(urlStartPosiotion, urlLenght);
            // The closure captures url. Process.Start hands it to the shell, which opens it with
            // the default handler for that kind of address.
            linkLabelInformation.LinkClicked += delegate { Process.Start(url); };
            // PictureBox needs an Image, so the icon handle is converted to a Bitmap.
            pictureBoxIcon.Image = Bitmap.FromHicon(Resources.Information.Handle);
        }

        private void buttonOk_Click(object sender, EventArgs e) 
            => Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended until every nested table is filled. The global table stacks a
        /// 12-pixel spacer row, a stretching content row and a 40-pixel button row.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxLink));
            tableLayoutPanelButton = new TableLayoutPanel();
            buttonOk = new Button();
            tableLayoutGlobal = new TableLayoutPanel();
            tableLayoutPanelContent = new TableLayoutPanel();
            linkLabelInformation = new LinkLabel();
            tableLayoutPanelIcon = new TableLayoutPanel();
            pictureBoxIcon = new PictureBox();
            tableLayoutPanelButton.SuspendLayout();
            tableLayoutGlobal.SuspendLayout();
            tableLayoutPanelContent.SuspendLayout();
            tableLayoutPanelIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).BeginInit();
            SuspendLayout();
            // 
            // tableLayoutPanelButton
            // 
            tableLayoutPanelButton.AutoSize = true;
            tableLayoutPanelButton.BackColor = SystemColors.Control;
            tableLayoutPanelButton.ColumnCount = 3;
            tableLayoutPanelButton.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 259F));
            tableLayoutPanelButton.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 92F));
            tableLayoutPanelButton.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 16F));
            tableLayoutPanelButton.Controls.Add(buttonOk, 1, 0);
            tableLayoutPanelButton.Dock = DockStyle.Fill;
            tableLayoutPanelButton.Location = new Point(0, 93);
            tableLayoutPanelButton.Margin = new Padding(0);
            tableLayoutPanelButton.Name = "tableLayoutPanelButton";
            tableLayoutPanelButton.RowCount = 1;
            tableLayoutPanelButton.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanelButton.Size = new Size(367, 40);
            tableLayoutPanelButton.TabIndex = 3;
            // 
            // buttonOk
            // 
            buttonOk.Dock = DockStyle.Fill;
            buttonOk.Location = new Point(262, 7);
            buttonOk.Margin = new Padding(3, 7, 3, 7);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(86, 26);
            buttonOk.TabIndex = 0;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // 
            // tableLayoutGlobal
            // 
            tableLayoutGlobal.AutoSize = true;
            tableLayoutGlobal.BackColor = SystemColors.ControlLightLight;
            tableLayoutGlobal.ColumnCount = 1;
            tableLayoutGlobal.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutGlobal.Controls.Add(tableLayoutPanelButton, 0, 2);
            tableLayoutGlobal.Controls.Add(tableLayoutPanelContent, 0, 1);
            tableLayoutGlobal.Dock = DockStyle.Fill;
            tableLayoutGlobal.Location = new Point(0, 0);
            tableLayoutGlobal.Name = "tableLayoutGlobal";
            tableLayoutGlobal.RowCount = 3;
            tableLayoutGlobal.RowStyles.Add(new RowStyle(SizeType.Absolute, 12F));
            tableLayoutGlobal.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutGlobal.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            tableLayoutGlobal.Size = new Size(367, 133);
            tableLayoutGlobal.TabIndex = 5;
            // 
            // tableLayoutPanelContent
            // 
            tableLayoutPanelContent.AutoSize = true;
            tableLayoutPanelContent.ColumnCount = 4;
            tableLayoutPanelContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 8F));
            tableLayoutPanelContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 47F));
            tableLayoutPanelContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 292F));
            tableLayoutPanelContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 14F));
            tableLayoutPanelContent.Controls.Add(linkLabelInformation, 2, 0);
            tableLayoutPanelContent.Controls.Add(tableLayoutPanelIcon, 1, 0);
            tableLayoutPanelContent.Dock = DockStyle.Fill;
            tableLayoutPanelContent.Location = new Point(3, 15);
            tableLayoutPanelContent.Name = "tableLayoutPanelContent";
            tableLayoutPanelContent.RowCount = 1;
            tableLayoutPanelContent.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanelContent.Size = new Size(361, 75);
            tableLayoutPanelContent.TabIndex = 5;
            // 
            // linkLabelInformation
            // 
            linkLabelInformation.AutoSize = true;
            linkLabelInformation.Dock = DockStyle.Fill;
            linkLabelInformation.Location = new Point(58, 0);
            linkLabelInformation.Name = "linkLabelInformation";
            linkLabelInformation.Size = new Size(286, 75);
            linkLabelInformation.TabIndex = 4;
            linkLabelInformation.TabStop = true;
            linkLabelInformation.Text = "Here LinkLabel";
            // 
            // tableLayoutPanelIcon
            // 
            tableLayoutPanelIcon.AutoSize = true;
            tableLayoutPanelIcon.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 41F));
            tableLayoutPanelIcon.Controls.Add(pictureBoxIcon, 0, 0);
            tableLayoutPanelIcon.Dock = DockStyle.Fill;
            tableLayoutPanelIcon.Location = new Point(11, 3);
            tableLayoutPanelIcon.Name = "tableLayoutPanelIcon";
            tableLayoutPanelIcon.RowCount = 2;
            tableLayoutPanelIcon.RowStyles.Add(new RowStyle(SizeType.Absolute, 46F));
            tableLayoutPanelIcon.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
            tableLayoutPanelIcon.Size = new Size(41, 69);
            tableLayoutPanelIcon.TabIndex = 6;
            // 
            // pictureBoxIcon
            // 
            pictureBoxIcon.Dock = DockStyle.Fill;
            pictureBoxIcon.Location = new Point(3, 3);
            pictureBoxIcon.Name = "pictureBoxIcon";
            pictureBoxIcon.Size = new Size(35, 40);
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxIcon.TabIndex = 5;
            pictureBoxIcon.TabStop = false;
            // 
            // MessageBoxLink
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true;
            ClientSize = new Size(367, 133);
            Controls.Add(tableLayoutGlobal);
            Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageBoxLink";
            StartPosition = FormStartPosition.CenterParent;
            Text = "EVBENOR-Studio";
            tableLayoutPanelButton.ResumeLayout(false);
            tableLayoutGlobal.ResumeLayout(false);
            tableLayoutGlobal.PerformLayout();
            tableLayoutPanelContent.ResumeLayout(false);
            tableLayoutPanelContent.PerformLayout();
            tableLayoutPanelIcon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
