using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.CodeDom.Compiler;

namespace BelraVex.ObmeRix.UI.About
{
    internal partial class AboutBox
	{
		public AboutBox() {
			InitializeComponent();
			this.Text = String.Format("About {0}", AssemblyTitle);
			this.labelProductName.Text = AssemblyDescription;
			this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
			this.labelCopyright.Text = AssemblyCopyright;
		}

		public string AssemblyTitle
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
					if (titleAttribute.Title != "")
					{
						return titleAttribute.Title;
					}
				}
				// With no title attribute or an empty title, the assembly file name without its
				// extension is used.
				return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
			}
		}

		public string AssemblyVersion
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
				// The informational version must parse as a Version or this throws; without the
				// attribute it is 0.0. Minor is padded to two digits, and the build is shown only
				// when positive: '7.4.2' gives '7.04.2', while '7.4' and '7.4.0' give '7.04'.
				Version version =
					(attributes.Length == 0)
						? new Version(0, 0)
						: new Version(((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion);

				if (version.Build > 0)
				{
					return version.Major.ToString() + "." + version.Minor.ToString("00") + "." + version.Build.ToString();
				}
				else
				{
					return version.Major.ToString() + "." + version.Minor.ToString("00");
				}
			}
		}

		public string AssemblyDescription
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				// A missing attribute gives an empty string, here and in the getters below.
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

		public string AssemblyProduct
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		public string AssemblyCopyright
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		public string AssemblyCompany
		{
			get
			{
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (attributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// Cancelling the close and hiding the form keeps the instance alive, so it can be
			// shown again.
			e.Cancel = true;
			this.Hide();
		}

		private void labelVersion_Click(object sender, EventArgs e)
		{

		}

		private void linkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Any failure to open the link is ignored, so the dialog stays usable.
			try
			{
				System.Diagnostics.Process.Start(@"https://code-analyzer.example/");
			}
			catch (Exception) { }
		}

		private void AboutBox_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview is on, so Escape reaches the form even while a child control has focus.
			if (e.KeyCode == Keys.Escape)
			{
				this.Hide();
			}
		}
	}
}
