using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;

namespace BelraVex.ObmeRix.UI.About
{
    internal partial class AboutBox : SystemDefaultStyleForm
    {
        public AboutBox()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which sets the designer's placeholder title and
            // label texts that these lines replace.
            this.Text = String.Format("About {0}", AssemblyTitle);
            this.labelProductName.Text = AssemblyDescription;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
            this.labelCopyright.Text = AssemblyCopyright;
        }

        #region Методы доступа к атрибутам сборки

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
                // Reached when there is no title attribute or its title is empty; the file name of
                // the assembly's code base, without extension, is used instead.
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                if (ver.Build > 0)
                {
                    return ver.Major.ToString() + "." + ver.Minor.ToString("00") + "." + ver.Build.ToString();
                }
                else
                {
                    return ver.Major.ToString() + "." + ver.Minor.ToString("00");
                }
            }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // With no matching attribute the getter returns an empty string rather than
                // failing, so the label is left blank; the getters below follow the same rule.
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
        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Every close request is cancelled and the form is hidden instead, which keeps the
            // form and its controls alive so the same instance can be shown again later.
            e.Cancel = true;
            this.Hide();
        }

        private void labelVersion_Click(object sender, EventArgs e)
        {

        }

        private void linkLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any exception from starting the process is discarded, so a failed launch leaves the
            // dialog as it was.
            try { System.Diagnostics.Process.Start("https://product-site.example/"); }
            catch (Exception) { }
        }

        private void AboutBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The designer enables KeyPreview on the form, so Escape reaches this handler even
            // when a child control has focus.
            if (e.KeyCode == Keys.Escape) this.Hide();
        }


    }
}
