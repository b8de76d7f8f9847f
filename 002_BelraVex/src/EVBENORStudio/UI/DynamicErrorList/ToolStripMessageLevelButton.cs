using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	/// <summary>
	/// Class that represents button, which has different colors for its parts
	/// to display it on toolstrip
	/// </summary>
	public class ToolStripMessageLevelButton : ToolStripControlHost
	{
		private readonly MessageLevelButton _button;

		public ToolStripMessageLevelButton()
			: this(new MessageLevelButton())
		{ }

		/// <summary>
		/// The public constructor creates the button and passes it here, so the field and the
		/// hosted control are the same instance.
		/// </summary>
		private ToolStripMessageLevelButton(MessageLevelButton button)
			: base(button)
		{
			_button = button;
			_button.BeforeButtonClick += _button_Click;
			_button.Enter += _button_GotFocus;
		}

		/// <summary>
		/// Focus entering the hosted button is handed back to the owning tool strip, when there is
		/// one.
		/// </summary>
		private void _button_GotFocus(object sender, EventArgs e)
		{
			if (Owner != null)
			{
				Owner.Focus();
			}
		}

		private void _button_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		protected override void OnClick(EventArgs e)
		{
            // The owning EVBENORToolStrip receives the click as an item click before the regular
            // Click event is raised.
            if (Owner != null && Owner is EVBENORToolStrip)
			{
				((EVBENORToolStrip)Owner).HandleItemClick(new ToolStripItemClickedEventArgs(this));
			}
            
            base.OnClick(e);
		}

		public void UpdateColorTheme()
		{
			_button.UpdateColorTheme();
		}

		public Color BarColor
		{
			get
			{
				// The back colour of the coloured part of the button, which the grid's level bars
				// also read.
				return _button.ColorFiller.BackColor;
			}
			set
			{
				_button.ColorFiller.BackColor = value;
			}
		}

		public override string Text
		{
			set => _button.ButtonFiller.Text = value;
            get => _button.ButtonFiller.Text;
        }

		public bool Checked
		{
			set => _button.Checked = value;
            get => _button.Checked;
        }

		public Button UnderlyingButton => _button.ButtonFiller;
	}
}
