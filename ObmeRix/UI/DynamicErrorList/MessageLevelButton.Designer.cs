namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  partial class MessageLevelButton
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

    private void InitializeComponent()
    {
      this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.ColorFiller = new System.Windows.Forms.Panel();
      this.ButtonFiller = new System.Windows.Forms.Button();
      this.tableLayoutPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableLayoutPanel
      // 
      this.tableLayoutPanel.AutoSize = true;
      this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel.ColumnCount = 2;
      this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
      this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel.Controls.Add(this.ColorFiller, 0, 0);
      this.tableLayoutPanel.Controls.Add(this.ButtonFiller, 1, 0);
      this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
      this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
      this.tableLayoutPanel.Name = "tableLayoutPanel";
      this.tableLayoutPanel.RowCount = 1;
      this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel.Size = new System.Drawing.Size(92, 29);
      this.tableLayoutPanel.TabIndex = 0;
      // 
      // ColorFiller
      // 
      this.ColorFiller.AutoSize = true;
      this.ColorFiller.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.ColorFiller.BackColor = System.Drawing.Color.White;
      this.ColorFiller.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ColorFiller.Location = new System.Drawing.Point(0, 0);
      this.ColorFiller.Margin = new System.Windows.Forms.Padding(0);
      this.ColorFiller.Name = "ColorFiller";
      this.ColorFiller.Size = new System.Drawing.Size(3, 29);
      this.ColorFiller.TabIndex = 1;
      // 
      // ButtonFiller
      // 
      this.ButtonFiller.AutoSize = true;
      this.ButtonFiller.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.ButtonFiller.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ButtonFiller.FlatAppearance.BorderSize = 0;
      this.ButtonFiller.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.ButtonFiller.Font = new System.Drawing.Font("Segoe UI", 9.163636F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.ButtonFiller.Location = new System.Drawing.Point(3, 0);
      this.ButtonFiller.Margin = new System.Windows.Forms.Padding(0);
      this.ButtonFiller.Name = "ButtonFiller";
      this.ButtonFiller.Size = new System.Drawing.Size(89, 29);
      this.ButtonFiller.TabIndex = 2;
      this.ButtonFiller.Text = "Button Text";
      this.ButtonFiller.UseVisualStyleBackColor = true;
      this.ButtonFiller.Click += new System.EventHandler(this.buttonFiller_Click);
      this.ButtonFiller.Paint += new System.Windows.Forms.PaintEventHandler(this.ButtonFiller_Paint);
      this.ButtonFiller.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonFiller_MouseDown);
      // 
      // MessageLevelButton
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.tableLayoutPanel);
      this.Name = "MessageLevelButton";
      this.Size = new System.Drawing.Size(92, 29);
      this.Load += new System.EventHandler(this.MessageLevelButton_Load);
      this.tableLayoutPanel.ResumeLayout(false);
      this.tableLayoutPanel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    public System.Windows.Forms.Panel ColorFiller;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
    public System.Windows.Forms.Button ButtonFiller;
  }
}
