/*
 * Lets a user pick a folder for a string property through a modal folder browser, returning the
 * chosen path with a trailing separator; one dialog serves every edit until Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelraVex.ObmeRix {
	[ComVisible(false)]
	public sealed class PVSFolderEditor : UITypeEditor, IDisposable {
		private FolderBrowserDialog FolderBrowser;

		public PVSFolderEditor() => FolderBrowser = new FolderBrowserDialog();

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			try {
				// Non-string values, including null, come back unchanged without showing the
				// dialog.
				if (!(value is string currentPath))
					return value;

				var Path = string.Empty;
				if (!string.IsNullOrEmpty(currentPath))
					Path = currentPath;

				FolderBrowser.SelectedPath = Path;

				if (FolderBrowser.ShowDialog() == DialogResult.OK)
					return FolderBrowser.SelectedPath + System.IO.Path.DirectorySeparatorChar.ToString();

				return value;
			} catch (Exception ex) {
				// On any error, the original value is kept.
				Utility.ProcessInternalError(ex);
				return value;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

		public void Dispose() {
			FolderBrowser?.Dispose();
		}
	}
}
