using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.CheckableMessageBox
{
    public partial class YesNoMessageBoxWithCheckBox
    {
        private System.ComponentModel.IContainer components = null;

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
            components = new System.ComponentModel.Container();
            tableLayoutPanelMain = new TableLayoutPanel();
            panelControls = new Panel();
            buttonYes = new Button();
            checkBoxMarkCreatedSuppressFilesAsPrimary = new CheckBox();
            buttonNo = new Button();
            panelMessage = new Panel();
            pictureBoxIcon = new PictureBox();
            labelNotificationMessage = new Label();
            toolTipCheckBox = new ToolTip(components);
            tableLayoutPanelMain.SuspendLayout();
            panelControls.SuspendLayout();
            panelMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).BeginInit();
            SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            tableLayoutPanelMain.AutoScroll = true;
            tableLayoutPanelMain.AutoSize = true;
            tableLayoutPanelMain.ColumnCount = 1;
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.Controls.Add(panelControls, 0, 1);
            tableLayoutPanelMain.Controls.Add(panelMessage, 0, 0);
            tableLayoutPanelMain.Dock = DockStyle.Fill;
            tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            tableLayoutPanelMain.RowCount = 2;
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanelMain.Size = new System.Drawing.Size(464, 117);
            tableLayoutPanelMain.TabIndex = 0;
            // 
            // panelControls
            // 
            panelControls.AutoScroll = true;
            panelControls.AutoSize = true;
            panelControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panelControls.BackColor = SystemColors.Control;
            panelControls.Controls.Add(buttonYes);
            panelControls.Controls.Add(checkBoxMarkCreatedSuppressFilesAsPrimary);
            panelControls.Controls.Add(buttonNo);
            panelControls.Dock = DockStyle.Fill;
            panelControls.Location = new System.Drawing.Point(0, 82);
            panelControls.Margin = new Padding(0);
            panelControls.Name = "panelControls";
            panelControls.Size = new System.Drawing.Size(464, 35);
            panelControls.TabIndex = 1;
            // 
            // buttonYes
            // 
            buttonYes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonYes.Location = new System.Drawing.Point(274, 6);
            buttonYes.Name = "buttonYes";
            buttonYes.Size = new System.Drawing.Size(86, 24);
            buttonYes.TabIndex = 2;
            buttonYes.Text = "Yes";
            buttonYes.UseVisualStyleBackColor = true;
            buttonYes.Click += buttonYes_Click;
            // 
            // checkBoxMarkCreatedSuppressFilesAsPrimary
            // 
            checkBoxMarkCreatedSuppressFilesAsPrimary.AutoSize = true;
            checkBoxMarkCreatedSuppressFilesAsPrimary.Location = new System.Drawing.Point(13, 11);
            checkBoxMarkCreatedSuppressFilesAsPrimary.Name = "checkBoxMarkCreatedSuppressFilesAsPrimary";
            checkBoxMarkCreatedSuppressFilesAsPrimary.Size = new System.Drawing.Size(251, 17);
            checkBoxMarkCreatedSuppressFilesAsPrimary.TabIndex = 1;
            checkBoxMarkCreatedSuppressFilesAsPrimary.Text = "Mark all generated suppress files as primary";
            checkBoxMarkCreatedSuppressFilesAsPrimary.UseVisualStyleBackColor = true;
            checkBoxMarkCreatedSuppressFilesAsPrimary.MouseEnter += checkBoxDontShow_MouseEnter;
            checkBoxMarkCreatedSuppressFilesAsPrimary.MouseLeave += checkBoxDontShow_MouseLeave;
            // 
            // buttonNo
            // 
            buttonNo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonNo.Location = new System.Drawing.Point(366, 6);
            buttonNo.Name = "buttonNo";
            buttonNo.Size = new System.Drawing.Size(86, 24);
            buttonNo.TabIndex = 0;
            buttonNo.Text = "No";
            buttonNo.UseVisualStyleBackColor = true;
            buttonNo.Click += buttonNo_Click;
            // 
            // panelMessage
            // 
            panelMessage.AutoSize = true;
            panelMessage.Controls.Add(pictureBoxIcon);
            panelMessage.Controls.Add(labelNotificationMessage);
            panelMessage.Dock = DockStyle.Fill;
            panelMessage.Location = new System.Drawing.Point(0, 0);
            panelMessage.Margin = new Padding(0, 0, 0, 10);
            panelMessage.MinimumSize = new System.Drawing.Size(370, 82);
            panelMessage.Name = "panelMessage";
            panelMessage.Size = new System.Drawing.Size(464, 82);
            panelMessage.TabIndex = 0;
            // 
            // pictureBoxIcon
            // 
            pictureBoxIcon.Location = new System.Drawing.Point(13, 26);
            pictureBoxIcon.Margin = new Padding(0, 0, 7, 0);
            pictureBoxIcon.Name = "pictureBoxIcon";
            pictureBoxIcon.Padding = new Padding(3, 3, 0, 0);
            pictureBoxIcon.Size = new System.Drawing.Size(36, 36);
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxIcon.TabIndex = 1;
            pictureBoxIcon.TabStop = false;
            // 
            // labelNotificationMessage
            // 
            labelNotificationMessage.AutoSize = true;
            labelNotificationMessage.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelNotificationMessage.Location = new System.Drawing.Point(58, 26);
            labelNotificationMessage.Margin = new Padding(0, 0, 13, 26);
            labelNotificationMessage.Name = "labelNotificationMessage";
            labelNotificationMessage.Size = new System.Drawing.Size(119, 15);
            labelNotificationMessage.TabIndex = 1;
            labelNotificationMessage.Text = "Notification message";
            // 
            // YesNoMessageBoxWithCheckBox
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            AutoSize = true;
            BackColor = SystemColors.ControlLightLight;
            ClientSize = new System.Drawing.Size(464, 117);
            Controls.Add(tableLayoutPanelMain);
            Font = new System.Drawing.Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Resources.Package;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(370, 117);
            Name = "YesNoMessageBoxWithCheckBox";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "EVBENOR-Studio";
            tableLayoutPanelMain.ResumeLayout(false);
            tableLayoutPanelMain.PerformLayout();
            panelControls.ResumeLayout(false);
            panelControls.PerformLayout();
            panelMessage.ResumeLayout(false);
            panelMessage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        private TableLayoutPanel tableLayoutPanelMain;

        private Panel panelControls;

        private Label labelNotificationMessage;

        private PictureBox pictureBoxIcon;

        private Button buttonNo;
        private Panel panelMessage;
        private Button buttonYes;

        private CheckBox checkBoxMarkCreatedSuppressFilesAsPrimary;
        private ToolTip toolTipCheckBox;

        #endregion
    }
}
