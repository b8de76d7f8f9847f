/*
 * Drives the error-list grid: moving the selection up and down through messages, adding or
 * removing false-alarm marks, locating a message's line in an open document by line hashes,
 * copying rows to the clipboard, and toggling importance marks. Grid row 0 is a title row, so grid
 * indexes sit one above data-source indexes, and every method reads row values by fixed column
 * positions (7 line, 9 full path, 10 to 12 hashes), so those positions must agree across all
 * methods. Navigation opens the file through ProcessingEngine and then may re-navigate after the
 * hash search in SearchForLine. Row edits go through _plogController.ModifyUnderlyingFullTable and
 * become visible after ApplyUIFilters.
 */
namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Windows.Forms;
	using Plog;
	using CommonTypes;
	using EvbenorReportsLibrary.AnalyzerReport.Enums;

	public partial class DynamicErrorListControl : UserControl
	{
		/// <summary>
		/// Moves the selection one message down (cycleNext true) or up, wrapping at both ends, and
		/// opens the message's file at its line. Example with 5 grid rows (title plus 4 messages)
		/// and row 4 selected, going down: start equals Rows.Count-1, so start becomes 0 and row 1
		/// is selected.
		/// </summary>
		public void CycleMessage(bool cycleNext)
		{
			try
			{
				// When called off the grid's UI thread, the same method is re-invoked on that
				// thread and this call ends there.
				if (PVSErrorList.InvokeRequired)
				{
					PVSErrorList.Invoke(new Action<bool>(CycleMessage), cycleNext);
					return;
				}

				if(!PVSErrorList.Enabled)
				{
					return;
				}

				// With fewer than two rows there is at most the title row, so there is no message
				// to move to.
				if (PVSErrorList.Rows.Count < 2)
				{
					//nothing to do
					return;
				}

				CyclicNavigationHistory.Instance.Reset();

				int direction = 1; //cycle down
				// With nothing selected, both directions land on row 1: down goes from 0 to 1, up
				// goes from 2 to 1.
				int start = 0;
				if (!cycleNext)
				{
					//cycle up
					direction = -1;
					start = 2;
				}


				if ((PVSErrorList.SelectedDataRows ?? new object[] { }).Length > 0)
				{
					// The first selected grid row becomes the point to move from.
					start = PVSErrorList.Selection.GetSelectionRegion().GetRowsIndex()[0];
				}
				//coundary checks

				if (start == (PVSErrorList.Rows.Count-1) && cycleNext)
				{
					// cycle direction is down and locaiton is last message, set to the top
					PVSErrorList.Selection.SelectRow(start, false);
					// Row 0 is the title, so 0 plus direction 1 lands on the first message row.
					start = 0; // skip title
				}
				if (start == 1 && !cycleNext)
				{
					// cycle direction is up and location is locaiton is first message, set to the bottom
					PVSErrorList.Selection.SelectRow(start, false);
					// Rows.Count minus direction 1 is the last message row.
					start = PVSErrorList.Rows.Count;
				}
				
				// deselect last, select and focus next 
				PVSErrorList.Selection.SelectRow(start, false);
				PVSErrorList.Selection.FocusRow(start + direction);
				PVSErrorList.Selection.SelectRow(start + direction, true);
				//Open file and  highlight line
				object[] values = ((DataRowView)(PVSErrorList.SelectedDataRows ?? new object[] { })[0]).Row.ItemArray;
				string fileName = (string)values[9]; //full path to file with message
				int lineNumber = (int)values[7] -1; // -1 because in the grid the line number is index not an actual number
				uint hashCur = (uint)values[11];  // hashes are implemented to assist in detect line shift after incremental analyze
				uint hashPrev = (uint)values[10];
				uint hashNext = (uint)values[12];
				SourceFilePositions filepositions = values[20] as SourceFilePositions;
				// Keeps only the message's positions that lie in this file, compared with the
				// OS-dependent path rule, and makes them zero-based; with no position data a
				// single-element array holding the reported line is used.
				int[] positionsInFile = filepositions?.Where(position => string.Equals(position.FilePath, fileName, EnvironmentUtils.OSDependentPathComparisonOption)).Select(position => position.LineNumber - 1).ToArray();
				if (positionsInFile == null) { positionsInFile = new[] { lineNumber }; } //navigate if 1 position only
				bool openDocResult = ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(fileName, lineNumber, 0, positionsInFile);

				if (openDocResult)
				{
					// Hash correction runs only when the message has at most one position, or its
					// first position in this file equals the reported line.
					if (!(filepositions?.Count > 1) || (positionsInFile.Length != 0 && positionsInFile.First() == lineNumber))
					{
						if ((SearchForLine(hashCur, hashPrev, hashNext, out int lineToGo) ?? false) && lineToGo > 0)
						{
							ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(fileName, lineToGo - 1, 0, positionsInFile.Select(x => x + (lineToGo - 1 - lineNumber)).ToArray());
						}
						else
						{
							// Reached when the hash search does not give a positive line.
							CommonTypes.EvbenorHighlightWordTagger.HighlightLines(null, null);
						}
					}
				}

				// Writes files only in GUI test mode.
				DumpTestData();
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		/// <summary>
		/// Adds (removeMark false) or removes false-alarm marks for the selected rows. Zero rows
		/// shows a hint; 1000 or more is refused; 10 to 999 asks for confirmation, and No cancels.
		/// Each row that passes the skip rules is sent to PlaceFAMarkInCode, and column 8 of the
		/// full table is updated when that call reports a GUI operation.
		/// </summary>
		private void UpdateFalseAlarms(bool removeMark)
		{
			try
			{
				object[] selectedMessages = PVSErrorList.SelectedDataRows ?? new object[] { };
				int[] previouslySelectedRowIndexes = this.PVSErrorList.Selection.GetSelectionRegion().GetRowsIndex();
				int selectedMsgCount = selectedMessages.Length;

				if (selectedMsgCount == 0)
				{					
					Utility.InformationMessage(Resources.SelectMessagesToMark);
				}
				else
				{
					if (selectedMsgCount >= 1000)
					{
						Utility.InformationMessage(Resources.TooManySelected);
						return;
					}

					if (selectedMsgCount >= 10)
					{
						if (Utility.QuestionMessage(string.Format(Resources.MarkWithoutReview, selectedMsgCount)) == DialogResult.No)
						{
							return;
						}
					}

					ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

					// update file list
					bool foundBadFAs = false;
					bool hasAdvisedWarnings = false;
					foreach (object item in selectedMessages)
					{
						DataRow rowView = ((DataRowView)item).Row;
						ErrorInfo ei = DataTableUtils.ConvertDataRowtoErrorInfo(rowView);

						// Retired messages are not marked again; a single notice is shown after
						// the loop.
						if (!removeMark && ei.IsRetired)
						{
							// trying to mark the bad FA again. Skip it
							foundBadFAs = true;
							continue;
						}

						// The row's file name is made absolute against the active source tree
						// root, and becomes empty when the transform yields null.
						string activeSourceTreeRoot = CommonTypes.SpecificCompilation.PathUtilsSpecific.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings, ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot());
						ei.FileName = PathUtils.TransformPathToAbsolute(ei.FileName, activeSourceTreeRoot) ?? string.Empty;

						// Error codes containing "v00" in any letter case, and trial-mode
						// messages, are never marked.
						if (ei.ErrorCode.ToLower().Contains("v00") || ei.TrialMode)
						{
							continue;
						}
						
						bool guiOperationPerformed = ProcessingEngine.PluginInstance.PlaceFAMarkInCode(ei, !removeMark);

						if (guiOperationPerformed)
						{
							bool alarmed = !removeMark; 
							_plogController.ModifyUnderlyingFullTable(rowView, 8, alarmed);
							if (!ProcessingEngine.Instance.CurrentLogIsIncremental)
							{
								// LogModified is set only when the current log is not incremental.
								LogModified = true;
							}
						}

						// The flag is set once, so the message about special diagnostics without
						// positions appears at most once per call.
						if (hasAdvisedWarnings == false && PlogController.IsSpecialDiagnosticWithoutPositions(ei.ErrorCode))
						{
							hasAdvisedWarnings = true;
						}
					}
					if (foundBadFAs)
					{
						Utility.InformationMessage(Resources.MarkFalseAlarmSuppressed);
					}
					if (hasAdvisedWarnings)
					{
						Utility.ShowSomeAnalyzerWarningsCannotBeMarkedAsFalseAlarmMessage();
					}
				}

				// Only when marking while false alarms are hidden; the first previously selected
				// index is restored before the filters are reapplied.
				if (!removeMark && !SettingsManager.Instance.Settings.FalseAlarmsEnabled) // hide mark fa
				{
					RestoreSelection(previouslySelectedRowIndexes);
				}

				ApplyUIFilters();

				string statusMessage = null;
				// Exactly one row uses the singular text. Any other count, including 0 when
				// nothing was selected, uses the plural text with the count.
				if (selectedMsgCount == 1)
				{
					statusMessage = removeMark ? Resources.StatusBarDelFalseAlarm : Resources.StatusBarAddFalseAlarm;
				}
				else
				{
					statusMessage = string.Format(removeMark ? Resources.StatusBarDelFalseAlarms : Resources.StatusBarAddFalseAlarms, selectedMsgCount);
				}
				ProcessingEngine.PluginInstance.StatusBarSetMessage(statusMessage);
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}

		}

		/// <summary>
		/// Clears the selection, then selects and focuses the first previously selected index if it
		/// is above 1, otherwise row 1. Nothing happens with no indexes or with at most title plus
		/// one message. Example: [5, 6] selects row 5.
		/// </summary>
		private void RestoreSelection(int[] previouslySelectedRowIndexes)
		{			
			if (previouslySelectedRowIndexes == null || previouslySelectedRowIndexes.Length == 0 || PVSErrorList.Rows.Count <= 2)
			{
				return;
			}

			if (previouslySelectedRowIndexes[0] > 1)
			{
				PVSErrorList.Selection.ResetSelection(false);
				PVSErrorList.Selection.SelectRow(previouslySelectedRowIndexes[0], true);
				PVSErrorList.Selection.FocusRow(previouslySelectedRowIndexes[0]);
			}
			else
			{
				PVSErrorList.Selection.ResetSelection(false);
				PVSErrorList.Selection.SelectRow(1, true);
				PVSErrorList.Selection.FocusRow(1);
			}
		}

		/// <summary>
		/// Hash-based marks are used if either the plugin flag or the settings flag enables them.
		/// </summary>
		public static string ProcessLineForFalseAlarmMark(string line, ErrorInfo ei, bool enableMark)
		{
			bool useHashFlag = ProcessingEngine.PluginInstance.GetEnableFalseAlarmsWithHash() || SettingsManager.Instance.Settings.EnableFalseAlarmsWithHash;
			return FalseAlarmsManager.ProcessLineForFalseAlarmMark(line, ei, enableMark, useHashFlag);
		}
		

		/// <summary>
		/// Looks for the line whose hash equals TargetLineHash_Cur, first at the caret and then up
		/// to 10 lines on either side, moving the editor selection to each probed line. Returns
		/// true when found, false when nothing usable matched or the hash is 0, and null when a
		/// line was chosen from neighbour hashes instead; discoveredLine holds the final line, or
		/// -1 for a zero hash.
		/// </summary>
		public bool? FindLineInOpenDocument(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, object Doc, out int discoveredLine)
		{			
			bool lineFound = false;
			discoveredLine = -1;

			if (TargetLineHash_Cur == 0) //if hashCur hashcode is 0, true hashcode will never be 0, non-recoverable case
			{
				return false;
			}
			
			int currentLine = ProcessingEngine.PluginInstance.GetCurrentLineNumber(Doc);
			uint currentLineHash = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
			// false gives the top border and true gives the last line; together they bound every
			// probe below.
			int topLine = ProcessingEngine.PluginInstance.GetDocBorderLineNumber(Doc, false);
			int lastline = ProcessingEngine.PluginInstance.GetDocBorderLineNumber(Doc, true);
			int secondpriority = currentLine; // place cursor where nothing found
			bool firstFoundPriority = true; //can't reassign secondpriority variable with hashprev or hashnate at the first time


			if (currentLineHash == TargetLineHash_Cur)
			{
				discoveredLine = currentLine;
				ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, currentLine);
				return true;
			}
			else
			{
				if (TargetLineHash_Next != TargetLineHash_Prev)
				{
					for (int i = 0; i <= 10; i++)
					{
						if (currentLine + i <= lastline) //upper line
						{
							discoveredLine = currentLine + i;
							ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
							uint currentUpperLineHash = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
							
							if (currentUpperLineHash == TargetLineHash_Cur) //current line
							{
								discoveredLine = currentLine + i;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
								lineFound = true;
								break;
							}
							else if ((currentUpperLineHash == TargetLineHash_Prev) && (TargetLineHash_Prev != 0) && firstFoundPriority && (currentLine + i + 1 <= lastline))
							{
								secondpriority = currentLine + i + 1; // second priority. previous line
								firstFoundPriority = false;
							}
							else if ((currentUpperLineHash == TargetLineHash_Next) && (TargetLineHash_Next != 0) && firstFoundPriority && (currentLine + i - 1 <= lastline) && (currentLine + i - 1 >= topLine))
							{
								secondpriority = currentLine + i - 1; // second priority. next line
								firstFoundPriority = false;
							}
						}
						
						if (currentLine - i >= topLine) //lowed line, adding lines up to 10 in order to collide
						{
							discoveredLine = currentLine - i;
							ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
							uint currentLowerLineHash = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
							
							if (currentLowerLineHash == TargetLineHash_Cur) 
							{
								discoveredLine = currentLine - i;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
								lineFound = true;
								break;
							}
							else if ((currentLowerLineHash == TargetLineHash_Prev)  && (TargetLineHash_Prev != 0) && firstFoundPriority && (currentLine - i + 1 >= topLine) && (currentLine - i + 1 <= lastline))
							{
								secondpriority = currentLine - i + 1; // second priority. next line
								firstFoundPriority = false;
							}
							else if ((currentLowerLineHash == TargetLineHash_Next)  && (TargetLineHash_Next != 0) && firstFoundPriority && (currentLine - i - 1 >= topLine))
							{
								secondpriority = currentLine - i - 1; // second priority. previous line
								firstFoundPriority = false;
							}
						}
						// After the last probe without an exact match, the selection goes to
						// secondpriority, which is still the caret line if no neighbour matched.
						if (i == 10) //only high and second priority. No current line. No last 10 lines to collide 
						{
							discoveredLine = secondpriority;
							ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
						}
					}
				} else //if next and prev is 0 or 555555
				{
					// Prev and next hashes are equal here. Slot 10+k holds the hash of line
					// currentLine+k for k from -10 to 10; slots for lines outside the document,
					// and slot 21, stay 0.
					uint[] currentLocalLinesHash = new uint[22]; //can't check lines from 1 to 10 if current line in near
					
					for (int i = 0; i <= 10; i++)
					{
						if (currentLine + i <= lastline) //upper line
						{
							discoveredLine = currentLine + i;
							ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);

							uint currentUpperLineHash = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
							currentLocalLinesHash[10 + i] = currentUpperLineHash;
							
							if (currentUpperLineHash == TargetLineHash_Cur)
							{
								discoveredLine = currentLine + i;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);                                
								lineFound = true;
								break;
							}
						}
						if (currentLine - i >= topLine)
						{
							discoveredLine = currentLine - i;
							ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
							uint currentLowerLineHash = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
							currentLocalLinesHash[10 - i] = currentLowerLineHash;
							
							if (currentLowerLineHash == TargetLineHash_Cur)
							{
								discoveredLine = currentLine - i;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
								lineFound = true;
								break;
							}
						}
						//two next analysis cases, where (currentLine + i and currentLine - i)<= lastline, must be represented in the result count of error lines in IDE
						if (i == 10)
						{
							// A zero prev hash (so next is zero too) gives no neighbour data: stay
							// on the caret line and return false.
							if (TargetLineHash_Prev == 0)
							{
								discoveredLine = currentLine;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
								break;
							}
							// The caret line's neighbours match the pair, so the caret line is
							// chosen and the result becomes null.
							if (currentLocalLinesHash[11] == TargetLineHash_Next && currentLocalLinesHash[9] == TargetLineHash_Prev)
							{
								discoveredLine = currentLine;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
								firstFoundPriority = false;
								break;                              
							}                                             
							// secondpriority still equals currentLine in this branch, so the pair
							// is checked around currentLine+k and currentLine-k for k from 1 to 9,
							// which keeps indexes within 0 to 20.
							for (int multiplelines = 1; multiplelines <= 9; multiplelines++)
							{
								if (currentLocalLinesHash[11 + multiplelines] == TargetLineHash_Next && currentLocalLinesHash[9 + multiplelines] == TargetLineHash_Prev)
								{
									discoveredLine = secondpriority + multiplelines;
									ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
									firstFoundPriority = false;
									break;
								}
								else if (currentLocalLinesHash[11 - multiplelines] == TargetLineHash_Next && currentLocalLinesHash[9 - multiplelines] == TargetLineHash_Prev)
								{
									discoveredLine = secondpriority - multiplelines;
									ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
									firstFoundPriority = false;
									break;
								}
							}
							// No pair matched: return to the caret line, and the result stays
							// false.
							if (firstFoundPriority)
							{
								discoveredLine = secondpriority;
								ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
							}
						}	
					}
				}		
			}
			
			if (lineFound == false)
			{
				if (firstFoundPriority == false)
				{
					return null;
				}
				return false;
			}
			return true;                      
		}

		/// <summary>
		/// In GUI test mode only, writes two UTF-16 files into the per-user data folder:
		/// GUITestData.txt, with toolbar state joined by "||", and GuidContents.csv, with one
		/// "message;file" line per bound-table row.
		/// </summary>
		public void DumpTestData()
		{
			try
			{
				if (!Utility.GUITestMode)
				{
					return;
				}

				//using UTF-16, since this is internal file format
				string filename = @"GUITestData.txt";
				string pvsdir = CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder();
				var path = pvsdir + Path.DirectorySeparatorChar + filename;
				if (!Directory.Exists(pvsdir))
				{
					Directory.CreateDirectory(pvsdir);
				}
								
				// The first item counts message rows (excluding the title). Counter texts drop
				// their button-label prefix plus one separator character, and the false-alarm
				// label drops its first three characters. Slots 14, 17 and 18 are filled below.
				string[] items = new[]
				{
					(this.PVSErrorList.Rows.Count-1).ToString(),
					this.ToolStrip_Errors.Text,                    
					toolstrip_L1Warnings.Text.Substring(Resources.ButtonTextL1.Length+1),
					toolstrip_L2Warnings.Text.Substring(Resources.ButtonTextL2.Length+1), 
					toolstrip_L3Warnings.Text.Substring(Resources.ButtonTextL3.Length+1), 
					this.toolStripLabelFalseAlarms.Text.Substring(3),
					this.ToolStrip_Errors.Checked.ToString(),                    
					this.toolstrip_L1Warnings.Checked.ToString(),
					this.toolstrip_L2Warnings.Checked.ToString(),
					this.toolstrip_L3Warnings.Checked.ToString(),
					this.toolStripLabelFalseAlarms.Visible.ToString(),
					toolStripButton_64.Checked.ToString(),
					toolStripButton_Gen.Checked.ToString(), 
					toolStripButton_OP.Checked.ToString(),
					null,
					this.toolStripButton_AUTOSAR?.Enabled.ToString(),
					this.toolStripButton_MISRA?.Enabled.ToString(),
					null,
					null
				};

				// Column 6 of the first selected row if it is a non-empty string, otherwise a
				// single space.
				string firstCodeWithFalseAlarmset =
					PVSErrorList.SelectedDataRows is { Length: not 0 } tmp
					&& tmp[0] is DataRowView dataRow
					&& dataRow.Row[6] is String errCode1 && !String.IsNullOrEmpty(errCode1)
					? errCode1 : " ";
				items[17] = " "; //size of the log
				items[18] = " "; //size of incremental log
				items[14] = firstCodeWithFalseAlarmset;
					
				string testdata = String.Join("||", items); 

				File.WriteAllText(path, testdata, System.Text.Encoding.Unicode);

				string filenameGuids = "GuidContents.csv";
				var pathGuids = Path.Combine(pvsdir, filenameGuids);
				var sbGuids = new StringBuilder();
				sbGuids.AppendLine("Message;File");
				// Columns 4 and 9 of every row in the bound table, separated by ';' to match the
				// header.
				foreach (DataRow entry in this.Plog.GetAllRowsFromBindedTable())
				{
					var msg = entry.ItemArray[4].ToString();
					var file = entry.ItemArray[9].ToString();
					sbGuids.AppendLine(msg + ";" + file);
				}
				File.WriteAllText(pathGuids, sbGuids.ToString(), System.Text.Encoding.Unicode);
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		/// <summary>
		/// Selects and focuses the row with the given ID. The data-source index is raised by one to
		/// skip the title row. Returns false when the ID is not in the current view.
		/// </summary>
		private bool NavigateToRowByID(int ID)
		{
			var DataRowView = _plogController.FindInView(ID);

			if (DataRowView != null)
			{
				var index = this.PVSErrorList.Rows.DataSourceRowToIndex(DataRowView);
				this.PVSErrorList.Selection.ResetSelection(true);
				this.PVSErrorList.Selection.SelectRow(index + 1, true);
				this.PVSErrorList.Selection.FocusRow(index + 1);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Copies one line per selected row as "id [CWE, SAST] message project path line". CWE
		/// appears only with DisplayCWE set and a value starting "CWE-", SAST only with DisplaySAST
		/// set and a non-empty value, and the project only while grid column 7 is visible, cut at
		/// its first '%'.
		/// </summary>
		private void CopySelectedRowsToClipboard()
		{
			try
			{
				object[] selectedDataRows = PVSErrorList.SelectedDataRows ?? new object[] { };
				StringBuilder stringBuilder = new StringBuilder(selectedDataRows.Length);

				int messagesCopiedForBsr = 0;
				foreach (object item in selectedDataRows)
				{
					DataRow rowView = ((DataRowView)item).Row;

					object[] selectedRow = rowView.ItemArray;

					string diagnosticId = (string)selectedRow[3];
					stringBuilder.Append(diagnosticId);
					stringBuilder.Append(" ");

					List<string> secondary = new List<string>();

					object cweIdSafe = selectedRow[18];
					bool isValidCweId = cweIdSafe != System.DBNull.Value && cweIdSafe is string && ((string)cweIdSafe).StartsWith("CWE-");
					if (SettingsManager.Instance.Settings.DisplayCWE && isValidCweId)
					{
						secondary.Add((string)cweIdSafe);
					}

					object sastCategoriesSafe = selectedRow[19];
					bool isValidSastCategory = sastCategoriesSafe != System.DBNull.Value && sastCategoriesSafe is string && String.IsNullOrEmpty((string)sastCategoriesSafe) == false;
					if (SettingsManager.Instance.Settings.DisplaySAST && isValidSastCategory)
					{
						secondary.Add((string)sastCategoriesSafe);
					}

					if (secondary.Any())
					{						
						stringBuilder.Append("[" + String.Join(", ", secondary) + "]");
						stringBuilder.Append(" ");
					}

					
					stringBuilder.Append((string)selectedRow[4]);
					stringBuilder.Append(" ");

					if (PVSErrorList.Columns[7].Visible)
					{
						string projectNameSafe = (string)selectedRow[5];
						if (String.IsNullOrEmpty(projectNameSafe) == false)
						{
							stringBuilder.Append((projectNameSafe.Split('%'))[0]);
							stringBuilder.Append(" ");
						}
					}

					stringBuilder.Append(GetFilePathToCopy(selectedRow));
					stringBuilder.Append(" ");

					stringBuilder.Append((int)selectedRow[7]);
					stringBuilder.Append(Environment.NewLine);
					
					if (!String.IsNullOrWhiteSpace(diagnosticId))
					{
						// Only rows with a non-blank diagnostic id count toward the 20-message
						// limit.
						++messagesCopiedForBsr;
					}	
					
					// Without a Valid registration and with more than 20 rows selected, copying
					// stops after 20 counted rows and the text is wrapped in truncation notices at
					// both ends.
					if (messagesCopiedForBsr == 20 && selectedDataRows.Length > 20 &&
					    SettingsManager.Instance.LicenseInfo.RegistrationState !=
					    CommonTypes.LicenseInfo.RegistrationStates.Valid)
					{
						stringBuilder.Insert(0, "<" + Resources.TruncatedClipboard + ">" + Environment.NewLine +
						                        Environment.NewLine);
						stringBuilder.AppendLine();
						stringBuilder.AppendLine("<" + Resources.TruncatedClipboard + ">");
						break;
					}
				}

				// If nothing remains after trimming, the clipboard is left unchanged.
				string finalMessage = stringBuilder.ToString().Trim();
				if (string.IsNullOrEmpty(finalMessage))
				{
					return;
				}

				// Keeps the data after the application exits and retries up to 10 times, 100 ms
				// apart.
				Clipboard.SetDataObject(finalMessage, true, 10, 100);
				stringBuilder.Length = 0;
				GC.Collect();
			}
			catch (ExternalException ex)
			{
				// Only clipboard-operation failures show the error dialog; other
				// ExternalExceptions are rethrown, and other exception types are not caught here.
				if (ex.Message.ToLower().Contains("clipboard operation"))
				{
					Utility.ErrorMessage(Resources.ClipboardFail,
						CommonTypes.EnvironmentUtils.GetAppName()); // Error  Accessing  Clipboard
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// With full paths enabled, column 9 is made absolute against the active source tree root.
		/// If that file does not exist, the root text is stripped out; with no root, the "|?|"
		/// marker is removed. Otherwise column 6 is returned as it is.
		/// </summary>
		private string GetFilePathToCopy(object[] rowView)
		{
			string filePath;
			if (SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath)
			{
				filePath = (string)rowView[9];
				if (String.IsNullOrEmpty(filePath))
				{
					return String.Empty;
				}

				string activeSourceTreeRoot = CommonTypes.SpecificCompilation.PathUtilsSpecific.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings, ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot());
				if (!String.IsNullOrWhiteSpace(activeSourceTreeRoot))
				{
					filePath = PathUtils.TransformPathToAbsolute(filePath, activeSourceTreeRoot);
					if (!File.Exists(filePath))
					{
						filePath = filePath.Replace(activeSourceTreeRoot, string.Empty);
					}
				}
				else
				{
					filePath = filePath.Replace("|?|", String.Empty);
				}
			}
			else
			{
				filePath = (string)rowView[6];
			}

			return filePath;
		}

		private bool GetImportanceValue(DataRowView rowView)
		{
			bool importanceValue = false;

			// A DBNull importance cell counts as not important.
			if (rowView[0] == DBNull.Value)
			{
				importanceValue = false;
			}
			else
			{
				importanceValue = (bool)rowView[0];
			}

			return importanceValue;
		}

		/// <summary>
		/// Flips the importance flag in column 0. The filtered-empty placeholder row and rows whose
		/// column 14 analyzer type is Predefined are left unchanged.
		/// </summary>
		private void ToggleImportanceMark(DataRowView rowView)
		{
			if (rowView == null)
			{
				return;
			}
			
			if (IsFilteredEmptyTable(rowView))
				return;

			bool value = GetImportanceValue(rowView);

			if ((AnalyzerType)rowView[14] != AnalyzerType.Predefined)
				_plogController.ModifyUnderlyingFullTable(rowView.Row, 0, !value);
		}

		private void ToggleImportanceMark(DataRowView rowView, bool value)
		{
			if (rowView == null)
			{
				return;
			}

			if (IsFilteredEmptyTable(rowView))
				return;

			// Writes only when the stored value differs, with the same Predefined exclusion.
			if (GetImportanceValue(rowView) != value && (AnalyzerType)rowView[14] != AnalyzerType.Predefined)
				_plogController.ModifyUnderlyingFullTable(rowView.Row, 0, value);
		}
		
		/// <summary>
		/// Splits on commas and keeps each entry that parses as an int, so "12,x,15" gives [12, 15]
		/// and an empty string gives an empty list; the input must not be null, because Split is
		/// called on it.
		/// </summary>
		private List<int> ParseExtendedLineNumbers(string LineNumberExtension)
		{
			List<int> ListOfLines = new List<int>();

			string[] lines = LineNumberExtension.Split(new[] { "," }, StringSplitOptions.None);

			foreach (var item in lines)
			{
				int Cvt_Result = 0;

				if (int.TryParse(item, out Cvt_Result))
				{
					ListOfLines.Add(Cvt_Result);
				}				
			}

			return ListOfLines;
		}

	}
}
