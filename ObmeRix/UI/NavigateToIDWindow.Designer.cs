namespace BelraVex.ObmeRix.UI
{
    partial class NavigateToIDWindow
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip_ID;
        private System.Windows.Forms.Label label_main;
        private System.Windows.Forms.TextBox textBox_ID;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.TableLayoutPanel main_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel controls_tableLayoutPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip_ID = new System.Windows.Forms.ToolTip(this.components);
            this.label_main = new System.Windows.Forms.Label();
            this.textBox_ID = new System.Windows.Forms.TextBox();
            this.button_cancel = new System.Windows.Forms.Button();
            this.button_ok = new System.Windows.Forms.Button();
            this.main_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.controls_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.main_tableLayoutPanel.SuspendLayout();
            this.controls_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTip_ID
            // 
            this.toolTip_ID.AutomaticDelay = 300;
            this.toolTip_ID.AutoPopDelay = 300;
            this.toolTip_ID.InitialDelay = 300;
            this.toolTip_ID.ReshowDelay = 60;
            this.toolTip_ID.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Error;
            // 
            // label_main
            // 
            this.label_main.AutoSize = true;
            this.label_main.Location = new System.Drawing.Point(4, 4);
            this.label_main.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.label_main.Name = "label_main";
            this.label_main.Size = new System.Drawing.Size(103, 13);
            this.label_main.TabIndex = 0;
            this.label_main.Text = "ID of the Message:";
            // 
            // textBox_ID
            // 
            this.textBox_ID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_ID.Location = new System.Drawing.Point(4, 21);
            this.textBox_ID.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.textBox_ID.Name = "textBox_ID";
            this.textBox_ID.Size = new System.Drawing.Size(220, 22);
            this.textBox_ID.TabIndex = 4;
            this.textBox_ID.TextChanged += new System.EventHandler(this.textBox_ID_TextChanged);
            this.textBox_ID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_ID_KeyPress);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_cancel.Location = new System.Drawing.Point(131, 4);
            this.button_cancel.Margin = new System.Windows.Forms.Padding(2, 4, 0, 2);
            this.button_cancel.MaximumSize = new System.Drawing.Size(86, 24);
            this.button_cancel.MinimumSize = new System.Drawing.Size(86, 24);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(86, 24);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // button_ok
            // 
            this.button_ok.Dock = System.Windows.Forms.DockStyle.Right;
            this.button_ok.Enabled = false;
            this.button_ok.Location = new System.Drawing.Point(41, 4);
            this.button_ok.Margin = new System.Windows.Forms.Padding(2, 4, 2, 2);
            this.button_ok.MaximumSize = new System.Drawing.Size(86, 24);
            this.button_ok.MinimumSize = new System.Drawing.Size(86, 24);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(86, 24);
            this.button_ok.TabIndex = 2;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // main_tableLayoutPanel
            // 
            this.main_tableLayoutPanel.AutoSize = true;
            this.main_tableLayoutPanel.ColumnCount = 1;
            this.main_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.main_tableLayoutPanel.Controls.Add(this.label_main, 0, 0);
            this.main_tableLayoutPanel.Controls.Add(this.textBox_ID, 0, 1);
            this.main_tableLayoutPanel.Controls.Add(this.controls_tableLayoutPanel, 0, 2);
            this.main_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.main_tableLayoutPanel.Name = "main_tableLayoutPanel";
            this.main_tableLayoutPanel.Padding = new System.Windows.Forms.Padding(4);
            this.main_tableLayoutPanel.RowCount = 3;
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.main_tableLayoutPanel.Size = new System.Drawing.Size(228, 83);
            this.main_tableLayoutPanel.TabIndex = 5;
            // 
            // controls_tableLayoutPanel
            // 
            this.controls_tableLayoutPanel.AutoSize = true;
            this.controls_tableLayoutPanel.ColumnCount = 2;
            this.controls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.controls_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.controls_tableLayoutPanel.Controls.Add(this.button_cancel, 1, 0);
            this.controls_tableLayoutPanel.Controls.Add(this.button_ok, 0, 0);
            this.controls_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controls_tableLayoutPanel.Location = new System.Drawing.Point(7, 48);
            this.controls_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.controls_tableLayoutPanel.Name = "controls_tableLayoutPanel";
            this.controls_tableLayoutPanel.RowCount = 1;
            this.controls_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.controls_tableLayoutPanel.Size = new System.Drawing.Size(217, 30);
            this.controls_tableLayoutPanel.TabIndex = 5;
            // 
            // NavigateToIDWindow
            // 
            this.AcceptButton = this.button_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(228, 83);
            this.ControlBox = false;
            this.Controls.Add(this.main_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "NavigateToIDWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Navigate to ID";
            this.Shown += new System.EventHandler(this.NavigateToIDWindow_Shown);
            this.Move += new System.EventHandler(this.NavigateToIDWindow_Move);
            this.main_tableLayoutPanel.ResumeLayout(false);
            this.main_tableLayoutPanel.PerformLayout();
            this.controls_tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
