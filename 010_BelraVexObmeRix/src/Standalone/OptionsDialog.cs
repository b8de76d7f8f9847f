using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// The viewer's options: the option pages it opens (Don't Check Files, Registration) in a list, the
	/// chosen page's own control beside it. OK writes the settings (Settings.xml); Cancel or closing
	/// reloads them, dropping what was changed, as the pages do when Visual Studio closes them.
	/// </summary>
	public class OptionsDialog : Form
	{
		/// <summary>
		/// The dialog StandaloneTool made; its registration page is opened from the licence messages.
		/// </summary>
		public static OptionsDialog instance;

		readonly OptionsPage dontCheckFilesPage = CreatePage(NewDontCheckFilesPage);
		readonly OptionsPage registrationPage = CreatePage(NewRegistrationPage);
		readonly ListBox pagesList = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false };
		readonly Panel pageHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(6) };
		bool applied;

		public OptionsDialog()
		{
			instance = this;
			Text = "Options";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(720, 480);

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK" };
			ok.Click += ok_Click;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = cancel;

			if (dontCheckFilesPage != null)
				pagesList.Items.Add(dontCheckFilesPage);
			if (registrationPage != null)
				pagesList.Items.Add(registrationPage);
			pagesList.SelectedIndexChanged += (sender, e) => ShowSelectedPage();

			Controls.Add(pageHost);
			Controls.Add(pagesList);
			Controls.Add(buttons);
		}

		/// <summary>
		/// The option pages are Visual Studio dialog pages (the Don't Check Files page also shows a WPF
		/// control): where there is neither (Mono) a page does not load or construct, and the dialog
		/// goes without it.
		/// </summary>
		static OptionsPage CreatePage(Func<OptionsPage> create)
		{
			try
			{
				return create();
			}
			catch (Exception ex) when (ex is TypeLoadException || ex is DllNotFoundException)
			{
				return null;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static OptionsPage NewDontCheckFilesPage() => new OptionsPageDontCheckFiles();

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static OptionsPage NewRegistrationPage() => new OptionsPageRegistration();

		public OptionsPage SelectedPage
		{
			get { return pagesList.SelectedItem as OptionsPage; }
		}

		public void ShowDontCheckFilesPage()
		{
			pagesList.SelectedItem = dontCheckFilesPage;
		}

		public void ShowRegistrationPage()
		{
			pagesList.SelectedItem = registrationPage;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			applied = false;
			if (pagesList.SelectedIndex < 0)
				pagesList.SelectedIndex = 0;
			ShowSelectedPage();
		}

		void ShowSelectedPage()
		{
			if (!Visible || SelectedPage == null)
				return;
			pageHost.Controls.Clear();
			var filler = SelectedPage.Filler;
			filler.Dock = DockStyle.Fill;
			pageHost.Controls.Add(filler);
		}

		void ok_Click(object sender, EventArgs e)
		{
			try
			{
				SettingsManager.Instance.Save("");
				applied = true;
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Utility.ErrorMessage(ex.Message, CommonTypes.EnvironmentUtils.GetAppName());
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			pageHost.Controls.Clear();
			if (!applied)
				SettingsManager.Instance.Load("");
		}
	}
}
