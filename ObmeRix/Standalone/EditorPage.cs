/*
 * Loads a file into a ScintillaNET Editor in a tab, tracks unsaved changes and writes the text
 * back. The Filename setter does the loading: it may prompt to save, picks the lexer by extension,
 * follows header-marked pointer files and records the detected encoding for Save. Scintilla's
 * save-point events feed Modified, whose flips raise ModifiedChanged, which adds or removes the
 * '*' on the tab title. SaveError, set by each save, lets OnClosing cancel a close whose save
 * failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using ScintillaNET;
using BelraVex.ObmeRix.UI;

namespace BelraVex.ObmeRix.Standalone
{
    public class EditorPage : DocumentBase
    {
        /// <summary>
        /// Matched case-insensitively against FileInfo.Extension, which includes the dot: "Main.CS"
        /// gives ".CS", which matches ".cs" and selects the Cpp lexer.
        /// </summary>
        private string[] _cLike_Extensions = new string[]
        {
            ".cpp",
            ".c",
            ".cxx",
            ".hxx",
            ".h",
            ".hpp",
            ".cc",
            ".cs",
            ".java"
        };
        private static Icon CSrcIcon = IconHelper.MakeIcon(Standalone.ResourcesIndependent.text_x_c__src);

        string filename;
        Editor editor;
		public delegate void FilenameChangedHandler(object sender,ValueChangedEventArgs<string> e);
		public event FilenameChangedHandler FilenameChanged;
		public event EventHandler ModifiedChanged;
        public bool SaveError { get; set; }
        public bool AlreadyShownSaveDialog { get; set; }
        bool modified;
        public bool Modified
        {
            get { return modified; }
            set
            {
                // Compared before assigning so ModifiedChanged fires only on a real flip;
                // OnModifiedChanged adds or strips one title character per call, so extra events
                // would change the title wrongly.
                bool changed = modified != value;
                modified = value;
                EventHandler handler = ModifiedChanged;
                if (changed && handler != null)
                {
                    handler(this,EventArgs.Empty);
                }
            }
        }

        public string Filename
        {
            get { return filename; }
            set
            {
                // With unsaved changes the user is asked first; Cancel keeps the current file, and
                // Yes saves it before the new file replaces the text.
                if (Modified && SaveRequest() == DialogResult.Cancel)
                {
                    return;
                }

                FileInfo fi = new FileInfo(value);

                if (_cLike_Extensions.Contains(fi.Extension,StringComparer.OrdinalIgnoreCase))
                {
                    this.editor.LexerLanguage = "cpp";
                    this.editor.Lexer = ScintillaNET.Lexer.Cpp;
                }
                else
                {
                    this.editor.LexerLanguage = string.Empty;
                    this.editor.Lexer = ScintillaNET.Lexer.Null;
                }

                // The whole file is read at once and no exception is caught here, so a missing or
                // locked file propagates to the caller.
                byte[] bytes = File.ReadAllBytes(value);
                var intxHeader = new byte[] { 0x49,0x6e,0x74,0x78,0x4c,0x4e,0x4b,0x01 };
                // A file starting with the eight bytes in intxHeader is treated as a pointer: its
                // bytes are read as ASCII, zero bytes removed, the first eight characters dropped
                // and the rest joined to this file's folder. If the target exists and the user
                // agrees, the loop repeats with the target's bytes, so a chain is followed;
                // declining, a missing target or any exception leaves an empty buffer.
                while (bytes.Length >= intxHeader.Length)
                {
                    var tmp = new byte[intxHeader.Length];
                    Array.Copy(bytes,tmp,tmp.Length);
                    if (!tmp.SequenceEqual(intxHeader))
                    {
                        break;
                    }

                    var text = "";
                    try
                    {
                        text = Encoding.ASCII.GetString(bytes).Replace("\0",string.Empty).Substring(8);
                        FileInfo tmpFi = new FileInfo(string.Join(Path.DirectorySeparatorChar.ToString(),fi.DirectoryName,text));
                        if (File.Exists(tmpFi.FullName))
                        {
                            if (Utility.QuestionMessage(
                                string.Format(ResourcesIndependent.SymlinkDetected,
                                            fi.FullName,tmpFi.FullName))
                                == DialogResult.Yes)
                            {
                                bytes = File.ReadAllBytes(tmpFi.FullName);
                                fi = tmpFi;
                                // value is replaced too, so Filename, the title and
                                // FilenameChanged name the target, not the pointer file.
                                value = tmpFi.FullName;
                                continue;
                            }
                            else
                            {
                                bytes = new byte[0];
                            }
                        }
                        else
                        {
                            bytes = new byte[0];
                            Utility.InformationMessage(
                                string.Format(ResourcesIndependent.UnableToOpenFile,value));
                        }
                    }
                    catch (Exception)
                    {
                        bytes = new byte[0];
                        Utility.InformationMessage(
                                string.Format(ResourcesIndependent.UnableToOpenFile,value));
                    }

                    break;
                }

                // Only the first 1024 bytes, or the whole file if shorter, go to BOM detection: a
                // 300-byte file gives a 300-byte array, an empty file an empty one.
                byte[] BOM;
                if (bytes.Length >= 1024)
                {
                    BOM = new byte[1024];
                }
                else
                {
                    BOM = new byte[bytes.Length];
                }
                Array.Copy(bytes,BOM,BOM.Length);

                int bomLength;
                Encoding detectedEncoding = KlerksSoft.TextFileEncodingDetector.DetectBOMBytes(BOM,out bomLength);
                // With a BOM, its bytes are stripped and the rest converted to UTF-16 for the
                // editor, skipping conversion when the encoding already is Encoding.Unicode; the
                // detected encoding is kept so Save writes the file back in it.
                if (detectedEncoding != null && bomLength > 0)
                {
                    byte[] bytesWithoutBOM = new byte[bytes.Length - bomLength];
                    Array.Copy(bytes,bomLength,bytesWithoutBOM,0,bytesWithoutBOM.Length);

                    if (!object.Equals(detectedEncoding,Encoding.Unicode))
                    {
                        this.editor.Text = Encoding.Unicode.GetString(
                            Encoding.Convert(detectedEncoding,Encoding.Unicode,bytesWithoutBOM));
                    }
                    else
                    {
                        this.editor.Text = Encoding.Unicode.GetString(bytesWithoutBOM);
                    }

                    this.originalEncoding = detectedEncoding;
                }
                else if (!BelraVex.ObmeRix.Unicode.Utf8Checker.IsUtf8(bytes, bytes.Length))
                {
                    // No BOM and not valid UTF-8: the bytes are read as Encoding.Default, which is
                    // then kept for saving.
                    this.editor.Text = Encoding.Unicode.GetString(
                            Encoding.Convert(Encoding.Default, Encoding.Unicode, bytes));
                    this.originalEncoding = Encoding.Default;
                }
                else
                {
                    // Valid UTF-8 without a BOM; UTF8Encoding(false) writes no BOM, so saving
                    // keeps the file BOM-free.
                    this.editor.Text = Encoding.UTF8.GetString(bytes);
                    this.originalEncoding = new UTF8Encoding(false);
                }

                GC.Collect();

                // The undo history is cleared so undo cannot bring back the previous file's text,
                // and Modified is reset for the freshly loaded text.
                editor.EmptyUndoBuffer();
                Modified = false;

                // FilenameChanged receives the old and new names before filename is updated, so
                // handlers reading Filename still see the old one.
                var h = this.FilenameChanged;
                if (null != h)
                {
                    h(this,new ValueChangedEventArgs<string>(filename,value));
                }

                // filename is assigned before Text, because setting Text runs OnTextChanged, which
                // copies filename into the tooltip: the tab shows the bare name, the tooltip the
                // full path.
                filename = value;
                editor.FileName = value;
                Text = fi.Name;
            }
        }
		
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			ToolTipText = filename;
		}
		
		/// <summary>
		/// Activates this page so the prompt refers to a visible file; on Yes it saves at once, and
		/// SaveError then tells callers whether that save worked.
		/// </summary>
		private DialogResult SaveRequest()
		{
            SaveError = false;
			Activate();
			DialogResult result = Utility.InformationMessageYesNo("This file was modified, closing can cause a data loss. Do you want to save it?");
            if(result == DialogResult.Yes)
                Save();
			return result;
		}

        public Editor Editor
        {
            get
            {
                return editor;
            }
        }

        public void Collapse(bool expanding = true)
        {
            Editor.Collapse(expanding);
        }

        /// <summary>
        /// Null until a file is loaded; set by the Filename setter and used by Save(path).
        /// </summary>
        System.Text.Encoding originalEncoding;

        public EditorPage()
        {
            this.modified = false;
            this.editor = new Editor(this);

            editor.CaretLineVisible = true;
            editor.CaretLineBackColorAlpha = 16;
            editor.CaretLineBackColor = Color.Goldenrod;

            editor.Margins[0].Width = 40;
            editor.Margins[1].Width = 16;
            editor.Margins[2].Width = 16;

            // The default style is set first and StyleClearAll copies it to every style; the
            // colours below must follow it, since StyleClearAll would overwrite them.
            editor.StyleResetDefault();
            editor.Styles[Style.Default].Font = "Consolas";
            editor.Styles[Style.Default].Size = 10;
            editor.StyleClearAll();
            editor.Styles[Style.Cpp.Comment].ForeColor = Color.FromArgb(0,128, 0);
            editor.Styles[Style.Cpp.CommentLine].ForeColor = Color.FromArgb(0,128,0);
            editor.Styles[Style.Cpp.CommentLineDoc].ForeColor = Color.FromArgb(128,128,128);
            editor.Styles[Style.Cpp.Number].ForeColor = Color.Olive;
            editor.Styles[Style.Cpp.Word].ForeColor = Color.Blue;
            editor.Styles[Style.Cpp.Word2].ForeColor = Color.Blue;
            editor.Styles[Style.Cpp.String].ForeColor = Color.FromArgb(163,21,21);
            editor.Styles[Style.Cpp.Character].ForeColor = Color.FromArgb(163,21,21);
            editor.Styles[Style.Cpp.Verbatim].ForeColor = Color.FromArgb(163,21,21);
            editor.Styles[Style.Cpp.StringEol].BackColor = Color.Pink;
            editor.Styles[Style.Cpp.Operator].ForeColor = Color.Purple;
            editor.Styles[Style.Cpp.Preprocessor].ForeColor = Color.Maroon;

            Margin margin = editor.Margins[1];
            margin.Sensitive = true;
            margin.Type = MarginType.Symbol;
            margin.Cursor = MarginCursor.Arrow;

            Marker bookmarkMarker = editor.Markers[3];
            bookmarkMarker.Symbol = MarkerSymbol.Bookmark;
            bookmarkMarker.SetBackColor(Color.FromArgb(0,122,204));
            bookmarkMarker.SetForeColor(Color.FromArgb(0,122,204));

            editor.Lexer = ScintillaNET.Lexer.Cpp;

            editor.SetKeywords(
                0,
                "abstract as base break case catch checked continue default delegate do " +
                "else event explicit extern false finally fixed for foreach goto if " +
                "implicit in interface internal is lock namespace new null object " +
                "operator out override params private protected public readonly ref " +
                "return sealed sizeof stackalloc switch this throw true try typeof unchecked " +
                "unsafe using virtual while");

            editor.SetKeywords(
                1,
                "bool byte char class const decimal double enum float int long " +
                "sbyte short static string struct uint ulong ushort void");

            editor.SetProperty("fold","1");
            editor.SetProperty("fold.compact","1");
            editor.SetProperty("fold.preprocessor","1");

            editor.Margins[2].Type = MarginType.Symbol;
            editor.Margins[2].Mask = (Marker.MaskFolders);
            editor.Margins[2].Sensitive = true;
            editor.Margins[2].Width = 20;

            for (int i = 25; i <= 31; i++)
            {
                editor.Markers[i].SetForeColor(SystemColors.ControlLightLight);
                editor.Markers[i].SetBackColor(SystemColors.ControlDark);
            }

            editor.Markers[Marker.FolderEnd].Symbol = MarkerSymbol.BoxPlusConnected;
            editor.Markers[Marker.FolderOpenMid].Symbol = MarkerSymbol.BoxMinusConnected;
            editor.Markers[Marker.FolderMidTail].Symbol = MarkerSymbol.TCorner;
            editor.Markers[Marker.FolderTail].Symbol = MarkerSymbol.LCorner;
            editor.Markers[Marker.FolderSub].Symbol = MarkerSymbol.VLine;
            editor.Markers[Marker.Folder].Symbol = MarkerSymbol.BoxPlus;
            editor.Markers[Marker.FolderOpen].Symbol = MarkerSymbol.BoxMinus;
            // With these flags Scintilla folds and unfolds on margin clicks and keeps folds
            // current as text changes, with no handlers here.
            editor.AutomaticFold = (AutomaticFold.Click | AutomaticFold.Change | AutomaticFold.Show);

            // Leaving or reaching the save point updates Modified, whose change handler keeps the
            // '*' on the title.
            editor.SavePointLeft += new EventHandler<EventArgs>(this.editor_ModifiedChanged);
            editor.SavePointReached += new EventHandler<EventArgs>(this.editor_ModifiedChanged);
            ModifiedChanged += new EventHandler(OnModifiedChanged);
            // The editor leaves the bookmark menu's moves to its page: from the caret on, wrapping
            // round at either end of the file.
            editor.NextBookmarkClick += (sender, e) => { if (!editor.NextMarker()) editor.NextMarker(true); };
            editor.PreviousBookmarkClick += (sender, e) => { if (!editor.PreviousMarker()) editor.PreviousMarker(true); };

            this.Icon = CSrcIcon;
            editor.Dock = DockStyle.Fill;

            // The FontFamily constructor throws ArgumentException for a family that is not
            // installed, which leaves the generic monospace family.
            FontFamily ff = FontFamily.GenericMonospace;
            try
            {
                ff = new FontFamily("Consolas");
            }
            catch (ArgumentException)
            {
                // Default fallback anyway
            }

            this.editor.Font = ControlStyleUtils.CreateFont(new ControlStyleUtils.FontSettings
            {
                Family = ff,
                Size = 9.1f
            });
            this.Controls.Add(this.editor);
                        
            TabPageContextMenuStrip.Items.Add("-");
			TabPageContextMenuStrip.Items.Add("Copy Full Path", null, this.menuCopyFullPath_Click);
			TabPageContextMenuStrip.Items.Add("Open Containing Folder", null, this.menuOpenContainingFolder_Click);
		}
		
		void menuOpenContainingFolder_Click(object sender,EventArgs e)
		{
            // For an existing file explorer opens its folder with the file selected; otherwise it
            // opens the directory part of the path.
            var param = File.Exists(Filename) ? @"/select, " + Filename : Path.GetDirectoryName(Filename);
            Process.Start("explorer.exe",param);
		}
		
		void menuCopyFullPath_Click(object sender,EventArgs e)
		{
			try
			{
				if (!String.IsNullOrEmpty(Filename))
				{
					// copy = true keeps the text on the clipboard after the program exits; the
					// call retries 10 times, 100 ms apart, and an ExternalException from a still
					// busy clipboard is ignored.
					Clipboard.SetDataObject(Filename, true, 10, 100);
				}
			}
			catch(System.Runtime.InteropServices.ExternalException)
			{
			}
		}
		
		void OnModifiedChanged(object sender, EventArgs e)
		{
            // A flip to true appends '*' and a flip to false removes the last character, the '*'
            // appended before.
            if (this.Modified)
                this.Text = this.Text + "*";
            else
                this.Text = this.Text.Remove(this.Text.Length - 1);
		}
		
		void editor_ModifiedChanged(object sender, EventArgs e)
		{
			// We'll use the Scintilla SavePointLeft/SavePointReached events to set this boolean because they occur after the user adds or removes a change to the current undo step. 
			Modified = this.Editor.Modified;
		}
		
		public void Save()
		{
            Save(filename);
		}
		
		/// <summary>
		/// Writes in the encoding the file was read in, then sets Scintilla's save point so later
		/// edits raise SavePointLeft again; SaveError records the outcome for OnClosing and
		/// SaveRequest.
		/// </summary>
		public void Save(string path)
		{
			try
			{
                File.WriteAllText(path,editor.Text,originalEncoding);
                editor.SetSavePoint();
				Modified = false;
                SaveError = false;
			}
			catch (UnauthorizedAccessException ex)
			{
                SaveError = true;
                Utility.ErrorMessage("Unable to save file changes: " + ex.Message);
			}
			catch (Exception ex)
			{
                SaveError = true;
                Utility.ErrorMessage("An I/O error occured: \n" + ex.Message, "I/O error");
			}
		}
			
		/// <summary>
		/// Writes UTF-8 and clears Modified before assigning Filename, so the reload done by the
		/// setter does not prompt; encoding, lexer, title and undo state then come from the written
		/// file.
		/// </summary>
		public void SaveAs (string path)
        {
			try
			{
                File.WriteAllText(path,editor.Text,Encoding.UTF8);
				Modified = false;
                SaveError = false;
                Filename = path;
			}
			catch (Exception ex)
			{
                SaveError = true;
                Utility.ErrorMessage("An I/O error occured: \n" + ex.Message, "I/O error");
			}
		}
		
		/// <summary>
		/// The filter is built from the current extension: ".cs" gives "*.cs files|*.cs|All
		/// files|*". Errors, such as from an empty Filename, are shown rather than thrown.
		/// </summary>
		public void SaveAs()
		{
			try
			{
				SaveFileDialog sa = new SaveFileDialog();
				FileInfo f = new FileInfo(Filename);
				sa.InitialDirectory = f.Directory.ToString();
                sa.Filter = string.Format("*{0} files|*{0}|All files|*", f.Extension);
				sa.FileName =  f.Name;
				if (sa.ShowDialog() == DialogResult.OK)
				{
					SaveAs(sa.FileName);
				}
			}
			catch (Exception ex)
			{
				Utility.ErrorMessage("An I/O error occured: \n" + ex.Message, "I/O error");
			}
		}

        /// <summary>
        /// A modified page asks once; AlreadyShownSaveDialog keeps repeated closing events from
        /// asking again until a user-initiated close resets it. If the save failed, the close is
        /// cancelled so the text stays open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (Modified && !AlreadyShownSaveDialog)
            {
                this.SaveRequest();
                this.AlreadyShownSaveDialog = true;
            }

            var formCloseArgs = e as FormClosingEventArgs;
            if (formCloseArgs != null && formCloseArgs.CloseReason == CloseReason.UserClosing)
            {
                this.AlreadyShownSaveDialog = false;
            }

            if (SaveError)
            {
                e.Cancel = true;
            }
        }

		public void zoomIn()
		{
			editor.ZoomIn();
		}

		public void zoomOut()
		{
			editor.ZoomOut();
		}

		public void zoomReset()
		{
            editor.Zoom = 0;
		}
    }
}
