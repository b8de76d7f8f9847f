/*
 * Marks or unmarks the selected rows of the PVSErrorList grid as false alarms, restores the
 * selection, and adds or removes a "//-" plus error-code mark in a source line. It also finds a
 * target line in an open IDE document by comparing line hashes near the caret, writes GUI test
 * dumps, jumps to a row by ID, copies selected rows to the clipboard, and toggles the flag in data
 * column 0. The rest rebuilds icons, menu shortcut texts and theme colors. Grid edits go through
 * _plogController.ModifyUnderlyingFullTable, and source and IDE edits go through
 * ProcessingEngine.PluginInstance. UpdateFalseAlarms sets LogModified, and
 * UpdateShortcutKeyDisplayStringsForToolStripMenu clears _needSetMenuShortcuts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using BelraVex.ObmeRix.CommonTypes;
using DTEUtils = BelraVex.ObmeRix.DTL.Plugin.DTEUtils;
using BelraVex.ObmeRix.Plog;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;
using SourceGrid.Selection;
using DataGrid = SourceGrid.Grid;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq.Expressions;
using BelraVex.ObmeRix.CommonUtils;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// Данный класс реализует функционал активного окна вывода ошибок
    /// </summary>
    public partial class DynamicErrorListControl : UserControl
    {
        #region Private Methods
        /// <summary>
        /// Обработка команды установки или снятия пометки "ложная ошибка"
        /// </summary>
        private void UpdateFalseAlarms(bool removeMark)
        {
            // Any exception from the whole command goes to Utility.ProcessInternalError. Rows
            // handled before the failure keep their new marks, and the later steps (toolstrip
            // update, status bar) do not run.
            try
            {
                object[] rows = PVSErrorList.SelectedDataRows;
                // The selected grid row indexes are read before any row is modified, because
                // RestoreSelection later works from the positions as they were before the change.
                var previouslySelectedRowIndexes = ((GridVirtual)PVSErrorList).Selection.GetSelectionRegion().GetRowsIndex();
                int rowsCount = rows.Length;

                if (rowsCount != 0)
                {
                    // 1000 or more selected rows abort with a message before anything changes.
                    // This return also skips the toolstrip update and the status bar message at
                    // the end.
                    if (rowsCount >= 1000)
                    {
                        Utility.InformationMessage(Resources.TooManySelected);
                        return;
                    }

                    // Counts from SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage up to 999
                    // ask for confirmation first. Answering No returns before any source file or
                    // row is touched.
                    if (rowsCount >= SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage)
                    {
                        if (Utility.QuestionMessage(string.Format(Resources.MarkWithoutReview, rowsCount)) == DialogResult.No)
                        {
                            return;
                        }
                    }

                    // Relative file names stored in the rows are resolved against this directory,
                    // so the plugin edits the file at an absolute path.
                    string tableDirectory = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

                    // Collects, across the whole loop, whether any processed row needs the link
                    // message, so that message appears at most once per command.
                    bool showSuppressWarnMessage = false;

                    foreach (var row in rows)
                    {
                        // Each selected item is a DataRowView. Its underlying DataRow is both
                        // converted to an ErrorInfo and passed to the controller for modification.
                        var item = row as DataRowView;
                        var rowView = item.Row;

                        var ei = DataTableUtils.ConvertDataRowtoErrorInfo(rowView);
                        // A null result from TransformPathToAbsolute becomes an empty string, so
                        // later code always gets a non-null FileName.
                        ei.FileName = SettingsManager.Instance.Settings.TransformPathToAbsolute(ei.FileName, tableDirectory) ?? String.Empty;
                        // Codes containing "v00" (any case) and trial-mode rows are skipped with
                        // no source edit and no table change. They never trigger the link message,
                        // but they still count in rowsCount for the status bar text.
                        if (ei.ErrorCode.ToLower().Contains("v00") || ei.TrialMode)
                        {
                            continue;
                        }
                        // This is the value written to data column 8: true when adding the mark,
                        // false when removing it.
                        bool currentFalseAlarmValue = true;
                        if (removeMark)
                        {
                            currentFalseAlarmValue = false;
                        }

                        // The plugin places or removes the mark in the source file. Only a true
                        // result updates the table, so a row whose source could not be changed
                        // keeps its old value in the grid.
                        var res = ProcessingEngine.PluginInstance.PlaceFAMarkInCode(ei, !removeMark);
                        if (res == true)
                        {
                            _plogController.ModifyUnderlyingFullTable(rowView,
                               8, currentFalseAlarmValue);
                            // LogModified is raised only when the current log is not incremental.
                            // Incremental logs get the table change without the flag.
                            if (!ProcessingEngine.Instance.CurrentLogIsIncremental)
                            {
                                LogModified = true;
                            }
                        }

                        // This check runs for every non-skipped row, whether or not
                        // PlaceFAMarkInCode succeeded.
                        if (!showSuppressWarnMessage && PlogController.IsSpecialDiagnosticWithoutPositions(ei.ErrorCode))
                        {
                            showSuppressWarnMessage = true;
                        }
                    }

                    if (showSuppressWarnMessage)
                    {
                        Utility.LinkInformationMessage(
                            Resources.SomeAnalyzerWarningsCannotBeSuppressed,
                            Resources.SupressionOfFalsePositivesWarningsURL,
                            "separate .pvsconfig files");
                    }
                }
                else
                {
                    // With nothing selected, only a prompt is shown. Execution still reaches the
                    // status bar step, where rowsCount 0 selects the plural format with a count of
                    // 0.
                    Utility.InformationMessage(Resources.SelectMessagesToMark);
                }

                // Selection is restored only when adding marks with FalseAlarmsEnabled off. If
                // nothing was selected, the saved index array is empty and RestoreSelection
                // returns at once.
                if (!removeMark && !SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                {
                    RestoreSelection(previouslySelectedRowIndexes);
                }

                UpdateToolstripButtons();

                // Row heights are recalculated because cell contents may have changed.
                PVSErrorList.AutoSizeVisibleRows();

                string statusBarMessage = null;
                // The message reflects the number of selected rows, including skipped or failed
                // ones. For example, 1 row gives the singular text, while 5 rows give the plural
                // format filled with 5.
                if (rowsCount == 1)
                {
                    statusBarMessage = removeMark ? Resources.StatusBarDelFalseAlarm : Resources.StatusBarAddFalseAlarm;
                }
                else
                {
                    statusBarMessage = string.Format(
                        removeMark ? Resources.StatusBarDelFalseAlarms : Resources.StatusBarAddFalseAlarms
                    , rowsCount);
                }
                ProcessingEngine.PluginInstance.StatusBarSetMessage(statusBarMessage);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Restores selection in Error list
        /// </summary>
        /// <param name="previouslySelectedRowIndexes">Array of row indexes to select</param>
        private void RestoreSelection(int[] previouslySelectedRowIndexes)
        {
            // Nothing happens for a null or empty index list, or when the grid has at most two
            // rows. Grid row indexes sit one above data indexes (see NavigateToRowByID), so row 1
            // is the first data row.
            if (previouslySelectedRowIndexes == null
                || previouslySelectedRowIndexes.Length == 0
                || PVSErrorList.Rows.Count <= 2)
            {
                return;
            }

            // Only the first saved index is used. For example, {5, 6, 7} reselects and focuses row
            // 5 alone, while {0} or {1} falls back to row 1.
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
        /// Обработка одной строки с целью вставки/удаления пометки false alarm
        /// </summary>
        /// <param name="line">обрабатываемая строка</param>
        /// <param name="ei">информация об ошибке, соотв. данной строке</param>
        /// <param name="enableMark">true, если вставляем пометку false alarm</param>
        /// <returns>обработанная строка</returns>
        public string ProcessLineForFalseAlarmMark(string line, ErrorInfo ei, bool enableMark)
        {
            // For ErrorCode V501 the mark text is "//-V501".
            string falseAlarmMarkStr = "//-" + ei.ErrorCode;

            // The line is split at its last double quote, and only the tail from that quote on
            // (s2) is searched for a mark. For example, in `s = "//-V501";` the tail is `";`, so
            // the mark-like text inside the literal is ignored.
            int pos = line.LastIndexOf('"');

            string s1 = String.Empty, s2 = String.Empty;
            if (pos == -1)
            {
                s2 = line;
            }
            else
            {
                s1 = line.Substring(0, pos);
                s2 = line.Substring(pos);
            }

            // Adding is idempotent: if the mark is already in the tail, the line comes back
            // unchanged. Otherwise the mark is appended to the whole line after one space, and the
            // message text follows only when InsertFalseAlarmComment is set, e.g. "a = a;" becomes
            // "a = a; //-V501".
            if (enableMark)
            {
                if (s2.Contains(falseAlarmMarkStr))
                {
                    return line;
                }
                else
                {
                    string false_alarm_comment = SettingsManager.Instance.Settings.InsertFalseAlarmComment ?
                        " " + ei.Message
                        : String.Empty;                    

                    return line + " " + falseAlarmMarkStr + false_alarm_comment;
                }
            }
            else
            {
                // Removal handles the first occurrence of the mark in the tail. A line without the
                // mark is returned as is.
                int indexOfFA = s2.IndexOf(falseAlarmMarkStr);
                if (indexOfFA == -1)
                {
                    return line;
                }
                else
                {
                    int indexOfRestFA = -1;
                    // The regex looks for the next "//-V" mark with 3 or 4 digits, starting after
                    // the mark being removed. Everything from our mark up to that next mark is
                    // removed, including any comment text. Without a next mark, everything to the
                    // end of the line is removed.
                    Regex r = new Regex(@"//-V\d{3,4}(\s|$)");
                    Match m = r.Match(s2, indexOfFA + falseAlarmMarkStr.Length);
                    if (m.Success)
                    {
                        indexOfRestFA = m.Index;
                    }

                    // Worked example: for s2 "x; //-V501 msg //-V502", the mark is at 3 and the
                    // next one at 15, so partToRemove is "//-V501 msg " and its replacement is a
                    // single space, giving "x; //-V502". For "x; //-V501 msg" the part is "//-V501
                    // msg" and the replacement is empty, giving "x;".
                    string partToRemove =
                        indexOfRestFA > 0 ? s2.Substring(indexOfFA, indexOfRestFA - indexOfFA) : s2.Substring(indexOfFA);
                    string wordToReplace = indexOfRestFA > 0 ? " " : string.Empty;

                    // Separators are tried in order: space, tab, then nothing. The first one that
                    // directly precedes the mark is removed together with the removed part. The
                    // empty separator always matches, because the mark is known to be present.
                    string[] beforeList = { " ", "\t", "" };
                    foreach (var before in beforeList)
                    {
                        if (s2.Contains(before + falseAlarmMarkStr))
                        {
                            s2 = s2.Replace(before + partToRemove, wordToReplace);
                            break;
                        }
                    }
                    // The text before the last quote (s1) is reattached unchanged.
                    return s1 + s2;
                }
            }
        }

        /// <summary>
        /// Searches needed error line in the current document. Considers that error line can be shifted for +- some 
        /// number of lines, and compares actual hashes with required ones, and return indent from the requested position
        /// </summary>
        /// <param name="TargetLineHash_Cur">Requested line hash</param>
        /// <param name="TargetLineHash_Prev">Line hash of line above requested one</param>
        /// <param name="TargetLineHash_Next">Line hash of line below requested one</param>
        /// <param name="Doc">Current opened document</param>
        /// <param name="discoveredLine">Found line number</param>
        /// <returns>
        /// true if found directly, null if approximated by the neighbouring lines, false if not found at all
        /// </returns>
        public bool? FindLineInOpenDocument(UInt32 TargetLineHash_Cur, UInt32 TargetLineHash_Prev, UInt32 TargetLineHash_Next, object Doc, out int discoveredLine)
        {
            //searching with Line offset - seek +/-10 lines around    
            const int maxOffsetToMove = 10;
            // Becomes true only when a line's hash equals TargetLineHash_Cur. The result mapping
            // at the end depends on this flag together with bProcessingPreferredLine.
            bool bFoundDirectly = false;
            discoveredLine = -1;

            // A zero target hash means there is nothing to look for. The method returns false with
            // discoveredLine -1 and does not move the selection.
            if (TargetLineHash_Cur == 0)
            {
                return false;
            }

            // The search is centred on the caret line of Doc and stays within the document's first
            // and last line numbers. Every probe moves the IDE selection, because
            // GetCurrentLineText reads the line under the selection.
            int curLine = ProcessingEngine.PluginInstance.GetCurrentLineNumber(Doc);
            uint errorLine = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
            int pDocMinLineNumber = ProcessingEngine.PluginInstance.GetDocBorderLineNumber(Doc, false);
            int pDocMaxLineNumber = ProcessingEngine.PluginInstance.GetDocBorderLineNumber(Doc, true);
            int preferredLine = curLine;
            
            // fast check directline at cursor position
            if (errorLine == TargetLineHash_Cur)
            {
                discoveredLine = curLine;                
                ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, curLine);
                return true;
            }

            // Stays true until a neighbour hash fixes preferredLine. It blocks later neighbour
            // matches from overriding the first one and decides between the null and false
            // results.
            bool bProcessingPreferredLine = true;

            // When the previous and next hashes differ, one pass looks for the target and records
            // the first neighbour match. When they are equal (including both zero), the other
            // branch stores every probed hash and compares windows afterwards.
            if (TargetLineHash_Next != TargetLineHash_Prev)
            {
                // Probes alternate below and above: i = 0 reads the caret line twice, then +1, -1,
                // +2, -2 and so on up to ±10. Lines outside the document bounds are skipped.
                for (int i = 0; i <= maxOffsetToMove; i++)
                {
                    if (curLine + i <= pDocMaxLineNumber)
                    {
                        discoveredLine = curLine + i;
                        ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                        UInt32 curLineBelow = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
                        if (curLineBelow == TargetLineHash_Cur)
                        {
                            discoveredLine = curLine + i;                            
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            bFoundDirectly = true;
                            break;
                        }
                        else if (curLineBelow == TargetLineHash_Prev && TargetLineHash_Prev != 0 && bProcessingPreferredLine
                            && curLine + i + 1 <= pDocMaxLineNumber)
                        {
                            // A match on the previous line's hash at line L means the target
                            // should be at L+1. For example, caret 100 with a Prev match at 103
                            // gives preferredLine 104.
                            preferredLine = curLine + i + 1;
                            bProcessingPreferredLine = false;
                        }
                        else if (curLineBelow == TargetLineHash_Next && TargetLineHash_Next != 0 && bProcessingPreferredLine
                            && curLine + i - 1 <= pDocMaxLineNumber && curLine + i - 1 >= pDocMinLineNumber)
                        {
                            // A match on the next line's hash at line L means the target should be
                            // at L-1.
                            preferredLine = curLine + i - 1;
                            bProcessingPreferredLine = false;
                        }
                    }

                    // Fast Check intermediately up
                    if (curLine - i >= pDocMinLineNumber)
                    {
                        discoveredLine = curLine - i;
                        ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                        UInt32 curLineAbove = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
                        if (curLineAbove == TargetLineHash_Cur)
                        {
                            discoveredLine = curLine - i;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            bFoundDirectly = true;
                            break;
                        }
                        else if (curLineAbove == TargetLineHash_Prev && TargetLineHash_Prev != 0 && bProcessingPreferredLine
                            && curLine - i + 1 >= pDocMinLineNumber && curLine - i + 1 <= pDocMaxLineNumber)
                        {
                            // The same rule applied above the caret: a Prev match at curLine - i
                            // gives curLine - i + 1.
                            preferredLine = curLine - i + 1;
                            bProcessingPreferredLine = false;
                        }
                        else if (curLineAbove == TargetLineHash_Next && TargetLineHash_Next != 0 && bProcessingPreferredLine
                            && curLine - i - 1 >= pDocMinLineNumber)
                        {
                            preferredLine = curLine - i - 1;
                            bProcessingPreferredLine = false;
                        }
                    }

                    // On the last offset with no direct hit, the selection settles on
                    // preferredLine. That is the caret line when no neighbour matched, in which
                    // case the method returns false, not null.
                    if (i == maxOffsetToMove)
                    {
                        discoveredLine = preferredLine;
                        ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                    }
                }
            }
            else // checko both prev and nearest lines
            {
                // Slot 10 + offset holds the hash of line curLine + offset, so slot 0 is curLine -
                // 10 and slot 20 is curLine + 10. Slots for lines outside the document, or not
                // reached because of an early direct hit, stay 0.
                uint[] CheckStack = new uint[maxOffsetToMove * 2 + 2];

                for (int i = 0; i <= maxOffsetToMove; i++)
                {
                    if (curLine + i <= pDocMaxLineNumber)
                    {
                        discoveredLine = curLine + i;
                        ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                        UInt32 curLineBelow = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
                        CheckStack[maxOffsetToMove + i] = curLineBelow;

                        if (curLineBelow == TargetLineHash_Cur)
                        {
                            discoveredLine = curLine + i;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            bFoundDirectly = true;
                            break;
                        }
                    }

                    // Fast Check intermediately up
                    if (curLine - i >= pDocMinLineNumber)
                    {
                        discoveredLine = curLine - i;
                        ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                        UInt32 curLineAbove = ErrorInfo.GetHashCodeEVBENOR(ProcessingEngine.PluginInstance.GetCurrentLineText(Doc));
                        CheckStack[maxOffsetToMove - i] = curLineAbove;

                        if (curLineAbove == TargetLineHash_Cur)
                        {
                            discoveredLine = curLine - i;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            bFoundDirectly = true;
                            break;
                        }
                    }

                    // prewarm, just for case
                    if (i == maxOffsetToMove)
                    {
                        // In this branch Next equals Prev, so a zero Prev means both neighbours
                        // are unknown. The caret line is used and the result is false.
                        if (TargetLineHash_Prev == 0)
                        {
                            discoveredLine = curLine;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            break;
                        }

                        // If the lines just below and just above the caret match Next and Prev,
                        // the caret line is accepted as an approximate match and the result is
                        // null.
                        if (CheckStack[maxOffsetToMove + 1] == TargetLineHash_Next
                            && CheckStack[maxOffsetToMove - 1] == TargetLineHash_Prev)
                        {
                            discoveredLine = curLine;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                            bProcessingPreferredLine = false;
                            break;
                        }

                        // Each j tests whether line curLine + j (and then curLine - j) is
                        // surrounded by the expected neighbours. Upward shifts are tried first for
                        // each j. The limit of 9 keeps indexes within 0..20, e.g. 10 + 1 + 9 = 20
                        // and 10 - 1 - 9 = 0. preferredLine is still curLine in this branch.
                        for (int j = 1; j <= 9; j++)
                        {
                            // checking inner & outer indent for up-to-date
                            if (CheckStack[maxOffsetToMove + 1 + j] == TargetLineHash_Next
                                && CheckStack[maxOffsetToMove - 1 + j] == TargetLineHash_Prev)
                            {
                                discoveredLine = preferredLine + j;
                                ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                                bProcessingPreferredLine = false;
                                break;
                            }

                            // checking inner & outer indent for down-to-date
                            if (CheckStack[maxOffsetToMove + 1 - j] == TargetLineHash_Next
                                && CheckStack[maxOffsetToMove - 1 - j] == TargetLineHash_Prev)
                            {
                                discoveredLine = preferredLine - j;
                                ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                                bProcessingPreferredLine = false;
                                break;
                            }
                        }

                        // No window matched, so the caret line is selected and the result stays
                        // false.
                        if (bProcessingPreferredLine)
                        {
                            discoveredLine = preferredLine;
                            ProcessingEngine.PluginInstance.MoveSelectionToLineInIDEDocument(Doc, discoveredLine);
                        }
                    }
                }
            }

            // Result: true for a direct hash hit, null when neighbour hashes decided the line,
            // false otherwise. In every case except a zero target, discoveredLine holds the line
            // where the selection was left.
            if (!bFoundDirectly)
            {
                if (!bProcessingPreferredLine)
                {
                    return null;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves GUI test data
        /// </summary>
        public void DumpTestData()
        {
            try
            {
                // Does nothing outside GUI test mode.
                if (!Utility.GUITestMode)
                {
                    return;
                }

                string outputFileName = "GUITestData.txt";
                string outputFolderName = EnvironmentUtils.GetCurrentUserEVBENORDataFolder();
                string outputFullFileName = outputFolderName + Path.DirectorySeparatorChar + outputFileName;

                // The per-user data folder is created if it does not exist yet.
                if (!Directory.Exists(outputFolderName))
                {
                    Directory.CreateDirectory(outputFolderName);
                }

                // Seventeen fields are joined with "||". Field 0 is the grid row count minus one,
                // and fields 2–4 drop the level label resource plus one more character from each
                // button text. Field 5 drops the first 3 characters of the label, fields 6–13 are
                // check and visibility states, and fields 15–16 are single spaces.
                string[] reportInfo = new string[17];
                reportInfo[0] = (PVSErrorList.Rows.Count - 1).ToString();
                reportInfo[1] = ToolStrip_Errors.Text; //Errors button
                reportInfo[2] = toolstrip_L1Warnings.Text.Substring(Resources.ButtonTextL1.Length + 1);
                reportInfo[3] = toolstrip_L2Warnings.Text.Substring(Resources.ButtonTextL2.Length + 1);
                reportInfo[4] = toolstrip_L3Warnings.Text.Substring(Resources.ButtonTextL3.Length + 1);
                reportInfo[5] = toolStripLabelFalseAlarms.Text.Substring(3);
                reportInfo[6] = ToolStrip_Errors.Checked.ToString();
                reportInfo[7] = toolstrip_L1Warnings.Checked.ToString();
                reportInfo[8] = toolstrip_L2Warnings.Checked.ToString();
                reportInfo[9] = toolstrip_L3Warnings.Checked.ToString();
                reportInfo[10] = toolStripLabelFalseAlarms.Visible.ToString();
                reportInfo[11] = toolStripButton_64.Checked.ToString();
                reportInfo[12] = toolStripButton_Gen.Checked.ToString();
                reportInfo[13] = toolStripButton_OP.Checked.ToString();
                var selectedItems = (PVSErrorList.SelectedDataRows as object[]);
                string messageCode = " ";
                // Field 14 is data column 6 of the first selected row, or a single space when
                // nothing is selected or that value is null or empty.
                if (selectedItems.Length > 0 && selectedItems[0] is DataRowView)
                {
                    var srcRowView = selectedItems[0] as DataRowView;
                    string tmp_messageCode = srcRowView.Row.ItemArray[6] as string;
                    if (!string.IsNullOrEmpty(tmp_messageCode))
                        messageCode = tmp_messageCode;
                }
                reportInfo[14] = messageCode;
                reportInfo[15] = " ";
                reportInfo[16] = " ";
                string result = String.Join(@"||", reportInfo);
                // Encoding.Unicode writes UTF-16. The file is overwritten on every call.
                File.WriteAllText(outputFullFileName, result, Encoding.Unicode);

                // Dump message guids data
                string messageGuidsFileName = "GuidContents.csv";
                string messageGuidsFullFileName = Path.Combine(outputFolderName, messageGuidsFileName);
                var messageGuidData = new StringBuilder();
                // After the "Message;File" header, each line holds data columns 4 and 9 of every
                // row in the bound table, separated by ';'.
                messageGuidData.AppendLine("Message;File");

                foreach (var row in Plog.GetAllRowsFromBindedTable())
                {
                    var fullName = row.ItemArray[4].ToString();
                    var guid = row.ItemArray[9].ToString();
                    messageGuidData.AppendLine(fullName + ";" + guid);
                }

                File.WriteAllText(messageGuidsFullFileName, messageGuidData.ToString(), Encoding.Unicode);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Returns false and leaves the selection alone when the ID is not in the current view.
        /// Otherwise the data-source index is shifted by +1 to a grid row, the same one-row offset
        /// as the Rows.Count - 1 used in DumpTestData.
        /// </summary>
        private bool NavigateToRowByID(int ID)
        {
            DataRowView area = _plogController.FindInView(ID);
            if (area != null)
            {
                int rowNumber = PVSErrorList.Rows.DataSourceRowToIndex(area);
                PVSErrorList.Selection.ResetSelection(true);
                PVSErrorList.Selection.SelectRow((rowNumber + 1), true);
                PVSErrorList.Selection.FocusRow((rowNumber + 1));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Копирует выделенные строки в буфер обмена
        /// </summary>
        private void CopySelectedRowsToClipboard()
        {
            try
            {
                object[] rows = PVSErrorList.SelectedDataRows;
                // The row count is only the builder's initial capacity, not a length limit.
                StringBuilder sb = new StringBuilder(rows.Length);
                int copiedCount = 0;

                // Each copied line is: code, an optional "[CWE, SAST]" group, data column 4,
                // optional column 5 text, column 6, and the integer in column 7, all
                // space-separated.
                foreach (var row in rows)
                {
                    var rowView = row as DataRowView;
                    var elems = rowView.Row.ItemArray;
                    string errorCode = (string)elems[3];
                    sb.Append(errorCode);
                    sb.Append(" ");

                    var categoryList = new List<string>();

                    // The CWE value is included only when DisplayCWE is on and the value is a
                    // string starting with "CWE-". The SAST value needs DisplaySAST and a
                    // non-empty string. With both, the group reads "[<cwe>, <sast>] ".
                    var cweCategory = elems[18];
                    if (SettingsManager.Instance.Settings.DisplayCWE && cweCategory != DBNull.Value
                        && cweCategory is string && ((string)cweCategory).StartsWith("CWE-"))
                    {
                        categoryList.Add((string)cweCategory);
                    }
                    var sastCategory = elems[19];
                    if (SettingsManager.Instance.Settings.DisplaySAST && sastCategory != DBNull.Value
                        && sastCategory is string && !string.IsNullOrEmpty(((string)sastCategory)))
                    {
                        categoryList.Add((string)sastCategory);
                    }

                    if (categoryList.Any())
                    {
                        sb.Append("[" + String.Join(", ", categoryList) + "]");
                        sb.Append(" ");
                    }

                    sb.Append((string)elems[4]);
                    sb.Append(" ");
                    // Whether data column 5 is copied depends on grid column 7 being visible. Only
                    // the text before the first '%' is kept, so "abc%rest" contributes "abc".
                    if (PVSErrorList.Columns[7].Visible)
                    {
                        string moreInfo = (string)elems[5];
                        if (!string.IsNullOrEmpty(moreInfo))
                        {
                            //Do not copy the URL part
                            sb.Append(moreInfo.Split('%')[0]);
                            sb.Append(" ");
                        }
                    }
                    sb.Append((string)elems[6]);
                    sb.Append(" ");
                    sb.Append((int)elems[7]);
                    sb.Append(Environment.NewLine);

                    // Rows with a blank code are still copied but do not count toward the 20-row
                    // limit below.
                    if (!String.IsNullOrWhiteSpace(errorCode))
                    {
                        copiedCount++;
                    }

                    // Unless the registration state is Valid, a selection of more than 20 rows
                    // stops after the 20th counted row. The text is then wrapped in
                    // TruncatedClipboard marker lines at the start and end.
                    if (copiedCount == 20 && rows.Length > 20 && SettingsManager.Instance.LicenseInfo.RegistrationState != LicenseInfo.RegistrationStates.Valid)
                    {
                        sb.Insert(0, "<" + Resources.TruncatedClipboard + ">" + Environment.NewLine + Environment.NewLine);
                        sb.AppendLine();
                        sb.AppendLine("<" + Resources.TruncatedClipboard + ">");
                        break;
                    }
                }

                // Trim removes the trailing newline. If nothing is left, the clipboard is not
                // touched.
                var dataToClipboard = sb.ToString().Trim();
                if (string.IsNullOrEmpty(dataToClipboard))
                    return;
                // This WinForms overload keeps the data after the application exits and retries up
                // to 10 times, 100 ms apart, if the clipboard is busy.
                Clipboard.SetDataObject(dataToClipboard, true, 10, 100);
                sb.Length = 0;
                GC.Collect();
            }
            catch (ExternalException er)
            {
                // Only an ExternalException whose message mentions "clipboard operation" becomes
                // an error dialog. Other ExternalExceptions are rethrown, and other exception
                // types leave the method unhandled.
                if (er.Message.ToLower().Contains("clipboard operation"))
                {
                    Utility.ErrorMessage(Resources.ClipboardFail, EnvironmentUtils.GetAppName());
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the flag in column 0 of the row view. A DBNull value counts as false.
        /// </summary>
        private bool GetImportanceValue(DataRowView rowView)
        {
            bool value = false;
            if (rowView[0] == DBNull.Value)
            {
                value = false;
            }
            else
            {
                value = (bool)(rowView[0]);
            }

            return value;
        }

        /// <summary>
        /// Flips the column 0 flag. Null rows and filtered-empty placeholder rows are ignored, and
        /// rows whose column 14 is AnalyzerType.Transient are left unchanged.
        /// </summary>
        private void ToggleImportanceMark(DataRowView rowView)
        {
            if (rowView == null)
                return;

            if (IsFilteredEmptyTable(rowView))
                return;

            var value = GetImportanceValue(rowView);

            if ((AnalyzerType)rowView[14] != AnalyzerType.Transient)
            {
                _plogController.ModifyUnderlyingFullTable(rowView.Row,
                    0, !value);
            }
        }

        /// <summary>
        /// Sets the flag to a given value and writes only when it differs. For example, asking for
        /// true on a row already true makes no table change. The same null, placeholder and
        /// Transient exclusions apply.
        /// </summary>
        private void ToggleImportanceMark(DataRowView rowView, bool value)
        {
            if (rowView == null)
                return;

            if (IsFilteredEmptyTable(rowView))
                return;

            var currentValue = GetImportanceValue(rowView);

            if (currentValue != value && (AnalyzerType)rowView[14] != AnalyzerType.Transient)
            {
                _plogController.ModifyUnderlyingFullTable(rowView.Row,
                   0, value);
            }
        }

        /// <summary>
        /// Splits on commas and keeps only entries that parse as integers. int.TryParse accepts
        /// surrounding whitespace, so "12,15,x, 20" gives [12, 15, 20] and empty entries are
        /// dropped.
        /// </summary>
        private List<int> ParseExtendedLineNumbers(string LineNumberExtension)
        {
            List<int> result = new List<int>();

            var lineNumbersStr = LineNumberExtension.Split(new string[] { ",", }, StringSplitOptions.None);

            foreach (string currentLineNumberStr in lineNumbersStr)
            {
                int tmp = 0;
                if (int.TryParse(currentLineNumberStr, out tmp))
                {
                    result.Add(tmp);
                }
            }

            return result;
        }

        private void UpdateContextMenuIcons()
        {
            markSelecledMessagesAsImportantToolStripMenuItem.Image = PVSImageModel.DrawFigure(PVSImageModel.Figure.FavStarToggled, Color.DarkOrange);
        }

        private void UpdateToolstripIcons()
        {
            RecreateNavigationIcons();
            RecreateFilterIcon();
            RecreateAdditionalActionsIcon();

            ColorizeToolstripAndMenuIcons();
        }

        /// <summary>
        /// The key-binding lookups run only while _needSetMenuShortcuts is true, and the flag is
        /// cleared afterwards. Later calls skip them until the flag is set again.
        /// </summary>
        private void UpdateShortcutKeyDisplayStringsForToolStripMenu()
        {
            if (_needSetMenuShortcuts)
            {
                markSelectedErrorsAsFalseAlarmsToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(PVSStudioGLobalCommands.AnalyzerOutputMarkSelectedMessagesAsFalseAlarms);
                removeFalseToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(PVSStudioGLobalCommands.AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages);
                addSelectedMessagesToSuppressionBaseToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(PVSStudioGLobalCommands.AnalyzerOutputAddSelectedMessagesToSuppressFile);
                removeFromRetiredMessagesToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(PVSStudioGLobalCommands.AnalyzerOutputRemoveSelectedMessagesFromSuppressFile);
                markSelecledMessagesAsImportantToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(PVSStudioGLobalCommands.AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant);
                _needSetMenuShortcuts = false;
            }
        }

        #endregion        

        #region Public Methods
        /// <summary>
        /// Обработка изменения активной цветовой схемы
        /// </summary>
        public void UpdateColorTheme()
        {
            // Errors are reported, and the finally block still repaints the toolstrip and the
            // control.
            try
            {
                PVSErrorList.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridBackground).Value;
                PVSErrorList.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridText).Value;
                // Built-in selection colors are made transparent. The selected look comes from the
                // SelectionConditionView and SelectedAndRetiredConditionView colors set in the
                // loop below.
                PVSErrorList.Selection.BackColor = Color.Transparent;
                PVSErrorList.Selection.FocusBackColor = Color.Transparent;

                foreach (DataGridColumn column in PVSErrorList.Columns)
                {
                    // Every call gives each column a fresh header view before its colors are set.
                    column.HeaderCell.View = new ColumnHeaderSolidBlack();
                    column.HeaderCell.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridHeaderBackground).Value;
                    column.HeaderCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridHeaderText).Value;

                    column.DataCell.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridBackground).Value;
                    column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridText).Value;

                    // In this if-else chain the first matching type wins. If one of these view
                    // types derives from another, the earlier test takes it, so the general
                    // ConditionView test must stay last.
                    foreach (ICondition condition in column.Conditions)
                    {
                        if (condition is SelectedAndRetiredConditionView)
                        {
                            var selectedAndRetiredConditionView = condition as SelectedAndRetiredConditionView;
                            selectedAndRetiredConditionView.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridSelection, 150);
                            selectedAndRetiredConditionView.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.RetiredMessageText).Value;
                        }
                        else if (condition is SelectionConditionView)
                        {
                            var selectionConditionView = condition as SelectionConditionView;
                            selectionConditionView.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridSelection, 150);
                            var columnIndex = PVSErrorList.Columns.IndexOf(column);

                            // Selected cells in grid columns 3 and 4 use the link color, and other
                            // selected cells use normal text color.
                            if (columnIndex == 3 
                                || columnIndex == 4)
                            {
                                selectionConditionView.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridLink).Value;
                            }
                            else
                            {
                                selectionConditionView.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridText).Value;
                            }
                        }
                        else if (condition is FilteredEmptyTableConditionView)
                        {
                            var filteredEmptyTableConditionView = condition as FilteredEmptyTableConditionView;
                            var filteredEmptyTableColor =
                                ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridHeaderBackground).Value;
                            filteredEmptyTableConditionView.View.BackColor =
                                ColorThemeManager.Manager.ChangeBrightness(filteredEmptyTableColor, 25);
                            filteredEmptyTableConditionView.View.ForeColor =
                                        ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.SearchFieldDefaultText).Value;

                            continue;
                        }
                        else if (condition is FilteredEmptyTableConditionLinkView)
                        {
                            var filteredEmptyTableConditionLinkView
                                = condition as FilteredEmptyTableConditionLinkView;
                            var filteredEmptyTableColor =
                                        ColorThemeManager.Manager.GetColorForComponent(
                                            PVSColorIndexes.GridHeaderBackground).Value;
                            filteredEmptyTableConditionLinkView.View.BackColor =
                                        ColorThemeManager.Manager.ChangeBrightness(
                                            filteredEmptyTableColor, 25);
                            filteredEmptyTableConditionLinkView.View.ForeColor = ColorThemeManager.Manager
                                        .GetColorForComponent(
                                            PVSColorIndexes.GridLink).Value;

                            continue;
                        }
                        else if (condition is RetiredMessageConditionView)
                        {
                            var retiredConditionView = condition as RetiredMessageConditionView;
                            retiredConditionView.View.BackColor = ColorThemeManager
                                    .Manager.GetColorForComponent(PVSColorIndexes.GridBackground).Value;
                            retiredConditionView.View.ForeColor = ColorThemeManager
                                    .Manager.GetColorForComponent(PVSColorIndexes.RetiredMessageText).Value;

                            continue;
                        }
                        else if (condition is ConditionView)
                        {
                            var conditionView = condition as ConditionView;
                            conditionView.View.BackColor = ColorThemeManager
                                        .Manager.GetColorForComponent(PVSColorIndexes.GridBackground).Value;
                            conditionView.View.ForeColor = ColorThemeManager
                                        .Manager.GetColorForComponent(PVSColorIndexes.GridText).Value;
                        }
                    }

                    // Column 10 text gets the background color, so its text blends into the cell.
                    if (column.Index == 10)
                    {
                        column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridBackground).Value;
                    }

                    // Columns 3, 4 and 5 get the link color, overriding the text color set for all
                    // data cells above.
                    if (column.Index == 3
                        || column.Index == 4 
                        || column.Index == 5)
                    {
                        column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.GridLink).Value;
                    }
                }

                foreach (var item in PVSToolStrip.Items)
                {
                    if (item is ToolStripMessageLevelButton)
                    {
                        ((ToolStripMessageLevelButton)item).UpdateColorTheme();
                    }
                }

                foreach (var item in FiltersToolStrip.Items)
                {
                    if (item is CustomToolStripTextBox)
                    {
                        var searchString = (CustomToolStripTextBox)item;
                        searchString.BackColor = ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.SearchFieldBackground).Value;
                        // The search box text color depends on IsDefaultState: one color for the
                        // default state and another for user input.
                        searchString.ForeColor = !searchString.IsDefaultState
                            ? ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.SearchFieldText).Value
                            : ColorThemeManager.Manager.GetColorForComponent(PVSColorIndexes.SearchFieldDefaultText).Value;
                    }
                }

                // Icons are rebuilt after the colors change, so they match the new theme.
                UpdateToolstripIcons();
                UpdateContextMenuIcons();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
            finally
            {
                PVSToolStrip.Refresh();
                Refresh();
            }
        }

        #endregion
    }
}
