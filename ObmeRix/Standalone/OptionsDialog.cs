using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// The viewer's options over SettingsManager's settings: the pages StandaloneTool opens (Don't
	/// Check Files, Registration) in a list, the chosen one beside it. OK takes the pages' values into
	/// the settings and writes them (Settings.xml); Cancel leaves the settings as they were.
	/// The plug-in's option pages are Visual Studio dialog pages, which need its shell (WPF, ole32),
	/// so the viewer has its own pages over the same settings, with the same rules.
	/// </summary>
	public class OptionsDialog : Form
	{
		/// <summary>
		/// The dialog StandaloneTool made; its registration page is opened from the licence messages.
		/// </summary>
		public static OptionsDialog instance;

		readonly ListBox pagesList = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false };
		readonly Panel pageHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
		readonly Panel dontCheckFilesPage = new Panel { Dock = DockStyle.Fill, Text = "Don't Check Files" };
		readonly Panel registrationPage = new Panel { Dock = DockStyle.Fill, Text = "Registration" };
		readonly TextBox fileMasks = new TextBox { Name = "fileMasks", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Width = 500, Height = 150, Top = 22 };
		readonly TextBox pathMasks = new TextBox { Name = "pathMasks", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Width = 500, Height = 150, Top = 200 };
		readonly TextBox userName = new TextBox { Name = "userName", Width = 380, Left = 100, Top = 4 };
		readonly TextBox licenseKey = new TextBox { Name = "licenseKey", Width = 380, Left = 100, Top = 32 };

		public OptionsDialog()
		{
			instance = this;
			Text = "Options";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(720, 440);

			dontCheckFilesPage.Controls.AddRange(new Control[] {
				new Label { Text = "File name masks (one a line), e.g. *_generated.cpp:", AutoSize = true, Top = 4 }, fileMasks,
				new Label { Text = "Path masks (one a line), e.g. *\\thirdparty\\*:", AutoSize = true, Top = 182 }, pathMasks });
			registrationPage.Controls.AddRange(new Control[] {
				new Label { Text = "Name:", AutoSize = true, Top = 7 }, userName,
				new Label { Text = "License key:", AutoSize = true, Top = 35 }, licenseKey });

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK" };
			ok.Click += ok_Click;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = cancel;

			pagesList.DisplayMember = "Text";
			pagesList.Items.Add(dontCheckFilesPage);
			pagesList.Items.Add(registrationPage);
			pagesList.SelectedIndexChanged += (sender, e) => ShowSelectedPage();
			pagesList.SelectedIndex = 0;

			Controls.Add(pageHost);
			Controls.Add(pagesList);
			Controls.Add(buttons);
		}

		public void ShowDontCheckFilesPage()
		{
			pagesList.SelectedItem = dontCheckFilesPage;
		}

		public void ShowRegistrationPage()
		{
			pagesList.SelectedItem = registrationPage;
		}

		void ShowSelectedPage()
		{
			pageHost.Controls.Clear();
			var page = pagesList.SelectedItem as Control;
			if (page != null)
				pageHost.Controls.Add(page);
		}

		/// <summary>
		/// Each time the dialog opens, the pages show the settings as they are.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			var settings = SettingsManager.Instance.Settings;
			fileMasks.Lines = settings.FileMasks ?? new string[0];
			pathMasks.Lines = settings.PathMasks ?? new string[0];
			userName.Text = settings.UserName;
			licenseKey.Text = settings.SerialNumber;
		}

		void ok_Click(object sender, EventArgs e)
		{
			try
			{
				var settings = SettingsManager.Instance.Settings;
				// As the plug-in's page keeps them: only the file-name part of a file mask, and no
				// empty masks; a mask that names only folders is dropped with a notice.
				var masks = fileMasks.Lines.Where(mask => !string.IsNullOrWhiteSpace(mask)).Select(mask => mask.Trim()).ToList();
				var fileNames = masks.Select(Path.GetFileName).Where(name => !string.IsNullOrEmpty(name)).ToArray();
				if (fileNames.Length < masks.Count)
					Utility.InformationMessage(Resources.FileMasksContainsDirs);
				settings.FileMasks = fileNames;
				settings.PathMasks = pathMasks.Lines.Where(mask => !string.IsNullOrWhiteSpace(mask)).Select(mask => mask.Trim()).ToArray();
				settings.UserName = userName.Text.ExtendedTrim();
				settings.SerialNumber = licenseKey.Text.ExtendedTrim();

				SettingsManager.Instance.Save("");
				DialogResult = DialogResult.OK;
			}
			catch (ArgumentException)
			{
				Utility.ErrorMessage(Resources.IncorrectPathChars, EnvironmentUtils.GetAppName());
			}
			catch (Exception ex)
			{
				Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
			}
		}
	}
}
