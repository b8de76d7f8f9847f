/*
 * Shows a message with a collapsible, read-only detail text box below it. Both constructors build
 * the controls, call LayoutCalculation to derive a collapsed and an expanded client height from
 * control positions, and start the window collapsed. The More button toggles between those two
 * heights, and the copy button places the detail text on the clipboard from an STA thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelraVex.ObmeRix.UI;

namespace BelraVex.ObmeRix.UI
{
	// A way of showing more complex error messages
	// If you click on "More >>", it extends the window to show a sub-message
	public class MessageBoxEx : Form
	{
		private int InitialHeight;
		private int MoreHeight;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.TextBox MoreMessage;
		private System.Windows.Forms.Button MoreButton;
		public System.Windows.Forms.TextBox Message;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button buttonCopy;

		public MessageBoxEx()
		{
			InitializeComponent();

			LayoutCalculation();
			ClientSize = new Size(this.ClientSize.Width, InitialHeight);
		}

		// To authors of derived classes:
		// call this function at the END of your InitializeComponent override
		// to maintain invariants correctly
		public void LayoutCalculation()
		{
			// With the designer sizes, the collapsed height is the More button's top plus two
			// button heights (52 + 27 * 2 = 106). The expanded height adds the detail box, one
			// button height and the copy button (106 + 334 + 27 + 27 = 494).
			this.InitialHeight = this.MoreButton.Location.Y + this.MoreButton.Size.Height * 2;
			this.MoreHeight = this.InitialHeight + MoreMessage.Height + this.MoreButton.Size.Height + buttonCopy.Height;
		} // LayoutCalculation ()

		public MessageBoxEx(string msg, string moreMsg)
		{
			this.InitializeComponent();

			this.LayoutCalculation();
			this.ClientSize = new Size(this.ClientSize.Width, this.InitialHeight);

			this.Message.Text = msg;
			this.MoreMessage.Text = moreMsg;
		}

		private void More_Click(object sender, EventArgs e)
		{
			// The toggle depends on the height exactly matching one of the two computed values.
			// Any other height, such as one changed by a later layout, throws.
			if (this.ClientSize.Height == this.InitialHeight)
			{
				this.ClientSize = new Size(this.ClientSize.Width, this.MoreHeight);
			}
			else if (this.ClientSize.Height == this.MoreHeight)
			{
				this.ClientSize = new Size(this.ClientSize.Width, this.InitialHeight);
			}
			else
			{
				throw new ObmeRixException("Incorrect window height");
			}
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		// Textbox already set to read only mode, we need to catch "Select All"
		// (Control + A) event
		private void MoreMessage_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				MoreMessage.SelectAll();
			}
		}

		private void buttonCopy_Click(object sender, EventArgs e)
		{
			//should executes in STA, because requers a base window HWND 
			System.Threading.ParameterizedThreadStart action = param =>
			{
				//NOTE: looks like a clipboard should be freed first
				System.Threading.Thread.Sleep(100);
				//NOTE: keep the param in the clipboard, after the app exit
				Clipboard.SetDataObject(param, true, 10, 100);
			};

			string messageText = MoreMessage.Text;

			// Clipboard access needs an STA thread. On an STA thread the copy runs inline;
			// otherwise a dedicated STA thread does it, and Join makes the click wait until it
			// finishes.
			if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
			{
				action.Invoke(messageText);
			}
			else
			{
				var thread = new System.Threading.Thread(action);
				thread.SetApartmentState(System.Threading.ApartmentState.STA);
				thread.Start(messageText);

				while (!thread.IsAlive)
				{
					System.Threading.Thread.Sleep(10);
				}

				thread.Join();
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Components are released only when disposal comes from Dispose, not from
				// finalization.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxEx));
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
			this.Icon = global::Standalone.Resources.Package;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBoxEx";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PVS-Studio";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}	// MessageBoxEx
}
