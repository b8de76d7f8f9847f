/*
 * Lets a user pick a folder through a modal dialog when a string value is edited, as a
 * UITypeEditor in a PropertyGrid. EditValue seeds the dialog with the current path and returns the
 * chosen folder with a trailing separator. Dispose releases the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace BelraVex.ObmeRix
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class EVBENORFolderEditor : UITypeEditor, IDisposable
    {
        /// <summary>
        /// One dialog is created per editor and reused across edits until Dispose.
        /// </summary>
        private FolderBrowserDialog FolderBrowser;

        public EVBENORFolderEditor()
        {
            FolderBrowser = new FolderBrowserDialog();
        }

        public override object EditValue(ITypeDescriptorContext context,
                                          IServiceProvider provider,
                                          object value)
        {
            try
            {
                // Only string values are edited, null (a folder not set yet) among them; any other
                // type is handed back unchanged without opening the dialog.
                string path = value as string;
                if (path == null && value != null)
                {
                    return value;
                }

                string startPath = string.Empty;
                if (!string.IsNullOrEmpty(path))
                {
                    startPath = path;
                }

                // A null or empty value opens the dialog with no preselected folder.
                FolderBrowser.SelectedPath = startPath;
                if (FolderBrowser.ShowDialog() == DialogResult.OK)
                {
                    // The trailing separator is appended, so choosing C:\Data yields C:\Data\.
                    return FolderBrowser.SelectedPath + Path.DirectorySeparatorChar;
                }

                // On cancel the original value is kept.
                return value;
            }
            catch (Exception e)
            {
                // Any error leaves the edited value unchanged after being reported.
                Utility.ProcessInternalError(e);
                return value;
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the host offer a button that opens EditValue rather than a drop-down.
            return UITypeEditorEditStyle.Modal;
        }

        public void Dispose()
        {
            if (FolderBrowser != null)
                FolderBrowser.Dispose();
        }
    }
}
