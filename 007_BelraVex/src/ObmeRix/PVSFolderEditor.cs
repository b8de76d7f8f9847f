/*
 * Edits a folder path in a property grid: GetEditStyle asks for a modal editor, and EditValue
 * fills one reused folder dialog with the current path and returns the picked folder. Dispose
 * releases that dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;

namespace BelraVex.ObmeRix
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class PVSFolderEditor : UITypeEditor, IDisposable
	{
		private FolderBrowserDialog folderBrowser;

		public PVSFolderEditor()
		{
			folderBrowser = new FolderBrowserDialog();
		}

		public override object EditValue(
			  ITypeDescriptorContext context
			, IServiceProvider provider
			, object value
		)
		{
			try
			{
				// Non-string values are returned unchanged without opening the dialog; null (a
				// folder not set yet) opens it.
				string oldPath = value as string;
				if (oldPath == null && value != null)
				{
					return value;
				}

				var initialPath = string.Empty;
				if (!string.IsNullOrEmpty(oldPath))
				{
					initialPath = oldPath;
				}

				folderBrowser.SelectedPath = initialPath;
				if (folderBrowser.ShowDialog() == DialogResult.OK)
				{
					// A picked folder gains a trailing separator, so C:\Work returns as C:\Work\
					// on Windows; cancelling keeps the old value.
					return folderBrowser.SelectedPath + Path.DirectorySeparatorChar;
				}
				return value;
			}
			catch (Exception exception)
			{
				// Errors are reported, and the value is returned unedited.
				Utility.ProcessInternalError(exception);
				return value;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public void Dispose()
		{
			if (folderBrowser != null)
				folderBrowser.Dispose();
		}
	}

}
