namespace BelraVex.ObmeRix.UI
{
    partial class MessageBoxEx
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.TextBox MoreMessage;
        private System.Windows.Forms.Button MoreButton;
        public System.Windows.Forms.TextBox Message;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button buttonCopy;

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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxEx));
            this.CloseButton = new System.Windows.Forms.Button();
            this.MoreMessage = new System.Windows.Forms.TextBox();
            this.MoreButton = new System.Windows.Forms.Button();
            this.Message = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonCopy = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(418, 52);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 27);
            this.CloseButton.TabIndex = 8;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // MoreMessage
            // 
            this.MoreMessage.Location = new System.Drawing.Point(12, 108);
            this.MoreMessage.Multiline = true;
            this.MoreMessage.Name = "MoreMessage";
            this.MoreMessage.ReadOnly = true;
            this.MoreMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.MoreMessage.Size = new System.Drawing.Size(481, 334);
            this.MoreMessage.TabIndex = 9;
            this.MoreMessage.WordWrap = false;
            this.MoreMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MoreMessage_KeyDown);
            // 
            // MoreButton
            // 
            this.MoreButton.Location = new System.Drawing.Point(315, 52);
            this.MoreButton.Name = "MoreButton";
            this.MoreButton.Size = new System.Drawing.Size(75, 27);
            this.MoreButton.TabIndex = 7;
            this.MoreButton.Text = "More >>";
            this.MoreButton.UseVisualStyleBackColor = true;
            this.MoreButton.Click += new System.EventHandler(this.More_Click);
            // 
            // Message
            // 
            this.Message.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Message.Location = new System.Drawing.Point(69, 6);
            this.Message.Multiline = true;
            this.Message.Name = "Message";
            this.Message.ReadOnly = true;
            this.Message.Size = new System.Drawing.Size(424, 32);
            this.Message.TabIndex = 6;
            this.Message.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(12, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // buttonCopy
            // 
            this.buttonCopy.Location = new System.Drawing.Point(374, 448);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(119, 27);
            this.buttonCopy.TabIndex = 10;
            this.buttonCopy.Text = "Copy to Clipboard";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // MessageBoxEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(110F, 110F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(505, 483);
            this.Controls.Add(this.buttonCopy);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.MoreMessage);
            this.Controls.Add(this.MoreButton);
            this.Controls.Add(this.Message);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = Resources.Package;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxEx";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EVBENOR-Studio";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
