/*
 * Mouse, keyboard, paint, toolbar and menu events of the message grid are handled here and turned
 * into navigation, help-page opening, filtering, clipboard copying, false-alarm marking and
 * suppression changes. Handlers read the selected rows through EVBENORErrorList.SelectedDataRows
 * and pull fields out of each DataRowView by column index. CyclicNavigationHistory is shared
 * between the click and double-click handlers: it is reset whenever the selection changes, so
 * repeated double-clicks step through a message's related positions. The suppression actions share
 * one sequence: a folder-view check, selection size limits, an optional confirmation,
 * ProcessSelectedMessages, then AfterProcessSelectedMessages with the row indices captured
 * beforehand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.Reminder;
using BelraVex.ObmeRix.Suppression;


namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public partial class DynamicErrorListControl : UserControl
  {
    #region Other

    /// <summary>
    /// A click first closes any linked controls and resets cycle navigation when the selection
    /// changed, then acts on the clicked column: 8 shows the related-positions list, 3 opens help
    /// for the error code, 4 opens the CWE page, and 1 toggles the importance mark.
    /// </summary>
    private void EVBENORErrorList_MouseClick(object sender, MouseEventArgs e)
    {
      try
      {
        EVBENORErrorList.StretchToControl();
        bool isClosed = EVBENORErrorList.ClearLinkedControls();
        // Skip(1).Any() is true only for two or more selected rows, without counting the whole
        // selection.
        if (EVBENORErrorList.SelectedDataRows.Skip(1).Any()) // if more than one row was selected, then reset cycle navigation
        {
          CyclicNavigationHistory.Instance.Reset();
        }
        else
        {
          if (EVBENORErrorList.SelectedDataRows.Any())
          {
            // The row's hash code identifies the message that was last cycled; a different single
            // selection starts cycling from its first position again.
            if (CyclicNavigationHistory.Instance.LastSelectedHashCode != (EVBENORErrorList.SelectedDataRows.First() as DataRowView)?.Row.GetHashCode())  // if current selected message isn't the same that was selected last cycle, then reset cycle navigation
            {
              CyclicNavigationHistory.Instance.Reset();
            }
          }
        }
        int? iColumn = EVBENORErrorList.Columns.ColumnAtPoint(e.X);
        // The list is built only when ClearLinkedControls returned false, so a click that has just
        // removed a list does not create a new one in the same cell.
        if (iColumn == 8 && !isClosed)
        {
          var position = EVBENORErrorList.Rows.RowAtPoint(e.Y);
          if (null == position) return;
          var dataRowView = EVBENORErrorList.Rows.IndexToDataSourceRow(position.Value) as DataRowView;
          if (null == dataRowView)
            return;

          _ = (int)dataRowView.Row.ItemArray[7];
          var sourceFilePositions = dataRowView[20] as SourceFilePositions;
          // A list with one position or none gives nothing to choose from, so nothing is shown.
          if (null == sourceFilePositions || sourceFilePositions.Count < 2)
            return;

          var lstV = new ListBox();
          foreach (var filePosition in sourceFilePositions)
          {
            lstV.Items.Add(filePosition);
          }
          lstV.Visible = false;
          lstV.SelectionMode = SelectionMode.One;
          lstV.SizeChanged += LstV_SizeChanged;
          lstV.MouseDoubleClick += LstV_MouseDoubleClick;
          // The hidden ListBox is attached to the clicked cell in column 8, and the row height is
          // dropped to 1 so that the AutoSizeVisibleRows call below recomputes it with the linked
          // control in place.
          var cellControl = new SourceGrid.LinkedControlValue(lstV, new SourceGrid.Position(position.Value, 8));
          EVBENORErrorList.LinkedControls.Add(cellControl);
          EVBENORErrorList.Rows.SetHeight(position.Value, 1);
        }
        else if (iColumn == 3)
        {
          var rowIdx = EVBENORErrorList.Rows.RowAtPoint(e.Y);
          if (null == rowIdx) return;
          var dataRowView = (DataRowView) EVBENORErrorList.Rows.IndexToDataSourceRow(rowIdx.Value);
          if (null == dataRowView)
            return;
          if (!OpenURLForErrorCode(dataRowView))
          {
            return;
          }
        }
        else if (iColumn == 4)
        {
          var rowIdx = EVBENORErrorList.Rows.RowAtPoint(e.Y);
          if (null == rowIdx) return;
          var dataRowView = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowIdx.Value);
          if (null == dataRowView)
            return;
          var cwe = dataRowView.Row.ItemArray[18];
          // Only strings starting with "CWE-" are passed on; a DBNull or any other value in field
          // 18 is ignored.
          if (cwe != DBNull.Value && cwe is string && ((string)cwe).StartsWith("CWE-"))
          {
            var CWEUrl = ErrorCodeUrlHelper.GetCWEUrl((string)cwe);
            ProcessingEngine.PluginInstance.OpenURLInIDEWindow(CWEUrl);
          }
        }
        else if (iColumn == 1)
        {
          var rowIdx = EVBENORErrorList.Rows.RowAtPoint(e.Y);
          if (null == rowIdx) return;
          var dataRowView = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowIdx.Value);
          if (null != dataRowView)
          {
            ToggleImportanceMark(dataRowView);
            // The log is flagged as modified only when the current log is not incremental.
            if (!ProcessingEngine.Instance.CurrentLogIsIncremental)
              LogModified = true;
          }
        }

        // Every branch that falls through ends by resizing the visible rows; the early returns
        // skip this step.
        EVBENORErrorList.AutoSizeVisibleRows();
      }
      catch (NullReferenceException)
      {}
      catch (InvalidOperationException)
      {}
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// Returns false when there is no row or no error code; otherwise it opens a page and returns
    /// true. A URL tied to the license is opened with Process.Start, outside the IDE. When that URL
    /// is empty, the offline or online diagnostic page opens in an IDE window, depending on the
    /// OfflineHelp setting, and the HelpLanguage setting picks the language.
    /// </summary>
    private bool OpenURLForErrorCode(DataRowView dataRowView)
    {
      if (null == dataRowView) return false;
      var shortCode = (string)dataRowView.Row.ItemArray[(int)ColumnIndex.ErrorCode];
      if (string.IsNullOrEmpty(shortCode))
        return false;

      bool isRussian = SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian;
      bool isAlwaysUseOfflineManual = SettingsManager.Instance.Settings.OfflineHelp;

      var licenseUrl = ErrorCodeUrlHelper.GetUrlAssociatedWithLicense(shortCode, isRussian);
      
      if (licenseUrl == string.Empty)
      {
        if (isAlwaysUseOfflineManual)
        {
          ProcessingEngine.PluginInstance.OpenURLInIDEWindow(ErrorCodeUrlHelper.GetOfflineDiagnosticsUrl(shortCode, isRussian));
        }
        else
        {
          ProcessingEngine.PluginInstance.OpenURLInIDEWindow(ErrorCodeUrlHelper.GetDiagnosticsUrl(shortCode, isRussian, true));
        }
      }
      else
      {
        System.Diagnostics.Process.Start(licenseUrl);
      }
      return true;
    }

    #endregion

    #region Grid events handlers

    /// <summary>
    /// Column widths and visibility are set up once, on the first paint after the grid has its
    /// ExpectedColumnCount columns and before it is fully painted. After that the handler
    /// unsubscribes itself, so settings are not applied again on later paints. Until then, each
    /// paint only refreshes the button tips.
    /// </summary>
    private void DynamicErrorList_Paint(object sender, PaintEventArgs e)
    {
      try
      {
        if (EVBENORErrorList.Columns.Count == ExpectedColumnCount && !EVBENORErrorList.ControlFullyPainted)
        {
          const int defaultMinimalWidthSize = 30;
          EVBENORErrorList.Columns[9].MinimalWidth = defaultMinimalWidthSize;
          EVBENORErrorList.Columns[8].MinimalWidth = defaultMinimalWidthSize;
          EVBENORErrorList.Columns[3].MinimalWidth = defaultMinimalWidthSize;
          EVBENORErrorList.Columns[4].MinimalWidth = defaultMinimalWidthSize;
          EVBENORErrorList.Columns[5].MinimalWidth = defaultMinimalWidthSize;
          // isVisible
          EVBENORErrorList.Columns[7].Visible = SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible;
          EVBENORErrorList.Columns[2].Visible = SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible;
          EVBENORErrorList.Columns[4].Visible = SettingsManager.Instance.Settings.DisplayCWE;
          EVBENORErrorList.Columns[5].Visible = SettingsManager.Instance.Settings.DisplaySAST;

          // A hidden column keeps a minimal width of 5 and a visible one gets 30, so turning a
          // column back on restores a usable width.
          if (!EVBENORErrorList.Columns[4].Visible)
          {
            EVBENORErrorList.Columns[4].MinimalWidth = 5;
          }
          else
          {
            EVBENORErrorList.Columns[4].MinimalWidth = defaultMinimalWidthSize;
          }

          if (!EVBENORErrorList.Columns[5].Visible)
          {
            EVBENORErrorList.Columns[5].MinimalWidth = 5;
          }
          else
          {
            EVBENORErrorList.Columns[5].MinimalWidth = defaultMinimalWidthSize;
          }

          if (!EVBENORErrorList.Columns[7].Visible)
          {
            EVBENORErrorList.Columns[7].MinimalWidth = 5;
          }
          else
          {
            EVBENORErrorList.Columns[7].MinimalWidth = defaultMinimalWidthSize;
          }

          if (!EVBENORErrorList.Columns[2].Visible)
          {
            EVBENORErrorList.Columns[2].MinimalWidth = 5;
          }
          else
          {
            EVBENORErrorList.Columns[2].MinimalWidth = defaultMinimalWidthSize;
          }

          // Column 10's visibility is not changed here; only its width follows its current state,
          // and when visible it takes the saved FalseAlarm width.
          if (!EVBENORErrorList.Columns[10].Visible)
          {
            EVBENORErrorList.Columns[10].MinimalWidth = 5;
          }
          else
          {
            EVBENORErrorList.Columns[10].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
          }
          // The handler removes itself only after the settings were applied; if the column count
          // never matches, it keeps running on every paint.
          EVBENORErrorList.Paint -= DynamicErrorList_Paint;
        }
        UpdateButtonTips();
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    #endregion

    #region ToolBar events handlers

    /// <summary>
    /// The Errors button toggles its own checked state, and the grid is then refiltered with the
    /// new state.
    /// </summary>
    private void ToolStrip_Errors_Click(object sender, EventArgs e)
    {
      using (new WaitCursor())
      {
        ToolStrip_Errors.Checked = !ToolStrip_Errors.Checked;
        ApplyUIFilters();
        DumpTestData();
      }
    }

    
    /// <summary>
    /// A double-click navigates to the first selected message. When the message has related
    /// positions, each double-click moves to the next one through CyclicNavigationHistory, and the
    /// lines in that file are highlighted. Once the main position is reached, the stored character
    /// positions are used to locate the warning's current line again, in case the file has shifted.
    /// A one-time reminder and a best-warnings tip may follow.
    /// </summary>
    private void EVBENORErrorList_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      try
      {
        var lstSelection = (object[]) EVBENORErrorList.SelectedDataRows ?? new object[0];
        if (lstSelection.Length == 0)
          return;

        var drv = (DataRowView) lstSelection[0];
        var row = drv.Row.ItemArray;

        var filename = (string) row[(int) ColumnIndex.FileRow];
        _ = (string) row[(int) ColumnIndex.Project];
        var lineNumber = (int) row[(int) ColumnIndex.Line] - 1;
        _ = (int) row[(int) ColumnIndex.Order];

        var lineStartPos = (uint) row[(int) ColumnIndex.Position];
        var lineEndPos = (uint) row[(int) ColumnIndex.PositionEnd];
        var lengthLinePart = (uint) row[(int) ColumnIndex.RangeCharactersCount];
        

        // Diagnostics without positions open their help page; navigation continues only if a file
        // name is present.
        if (PlogController.IsSpecialDiagnosticWithoutPositions((string) row[(int) ColumnIndex.ErrorCode]))
          OpenURLForErrorCode(drv);

        if (null == filename || string.IsNullOrEmpty(filename.Trim()))
          return;

        var sourceFilePositions = row[(int) ColumnIndex.RelatedPositions] as SourceFilePositions;
        bool relatedPositionsExist = sourceFilePositions?.Any() == true;
        
        int[] LightYellowLinesToHighlight = null;
        SourceFilePosition nextPosition = null;
        if (relatedPositionsExist)  // if it's main row, then calc next position
        {
          nextPosition = CyclicNavigationHistory.Instance.GetNextPosition(drv.Row.GetHashCode(), currentPosition: sourceFilePositions.First(), positions: sourceFilePositions);
          // Only related positions in the same file as the next position are highlighted,
          // converted to 0-based lines, with the OS-specific path comparison.
          LightYellowLinesToHighlight = sourceFilePositions.Where(position => String.Equals(position.FilePath, nextPosition.FilePath, EnvironmentUtils.OSDependentPathComparisonOption)).Select(position => position.LineNumber - 1).ToArray();
        }
        else
        {
          CyclicNavigationHistory.Instance.Reset();

          // Without related positions the cycle is reset, and only the warning's own line is
          // highlighted; nextPosition gets the 1-based line back.
          LightYellowLinesToHighlight = new int[] { lineNumber };

          nextPosition = new SourceFilePosition(filename, lineNumber + 1);
        }

        if (ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(path: nextPosition.FilePath, line: nextPosition.LineNumber - 1, column: 0, hightLightLines: LightYellowLinesToHighlight))
        {
          // The re-location runs when there are no related positions, or when the cycle has come
          // back to the main line, which is recognized by its line number.
          if (!relatedPositionsExist || nextPosition.LineNumber - 1 == lineNumber) // if its main position (which is strong yellow) of message and see other (related (which is highlighted with light yellow)) positions is done, then go to main position
          {
            int lineToGo;
            // Columns 10, 11 and 12 hold the hashes of the previous line, the warning's line and the
            // next line; SearchForLine takes the warning's line first.
            var result = SearchForLine(lineEndPos, lineStartPos, lengthLinePart, out lineToGo);
            if (result == true && lineToGo > 0)
            {
              ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(path: filename, line: lineToGo - 1, column: 0, hightLightLines: LightYellowLinesToHighlight.Select(x => x + (lineToGo - 1 - lineNumber)).ToArray());
            }
            else
            {
              EvbenorHighlightWordTagger.HighlightLines(null, null);
            }
          }
        }

        DumpTestData();

        // The suppress-all reminder is considered once per IDE run, after enough rows are listed;
        // the flag is set even when the dialog was suppressed by DontShowAgain.
        if (EVBENORErrorList.Rows.Count >= MinMessagesCountToShowTip &&
            !_isAnyReminderShowedForThisRunVisualStudio)
        {
          using (var reminder = new ReminderDialog(messageText: DynamicErrorList.Resources.SuppressAllTip,
            referenceText: DynamicErrorList.Resources.SuppressInfo, linkText: "here",
            url: "https://analyzer-docs.example/en/docs/manual/0032/",
            isForVsix: true))
          {
            if (reminder.DontShowAgain == false)
            {
              reminder.ShowDialog();
              // The additional actions panel is opened through its own click handler if it is
              // closed, so the suppress-all button can blink while visible.
              if (!toolStripButtonAdditionalActions.Checked)
              {
                toolStripButtonAdditionalActions_Click(toolStripButtonAdditionalActions, new EventArgs());
              }
              DynamicErrorListUtils.StartBlinking(toolStripButtonSuppressAll, 30, 1000);
              Refresh();
            }
          }

          _isAnyReminderShowedForThisRunVisualStudio = true;
        }

        try
        {
          // This runs only while the nullable flag holds false; once it is true, or when it is
          // null, the best-warnings tip is not shown.
          if (isBlinkStripButtonBestWarning != null && isBlinkStripButtonBestWarning == false)
          {
            // Messages are counted through a filter expression over the ErrorCode column. A
            // FormatException from that conversion is caught below and ends the tip logic.
            var totalBestWarningNumber = _plogController.CalculateMessageCount(
              "Count(ErrorCode)",
              string.Format("(({0} NOT LIKE 'Renew' AND CONVERT(SUBSTRING({1}, 2, 4),{2}) > 100))",
                "ErrorCode", "ErrorCode", typeof(int)));
            // This return leaves the whole handler; navigation and the reminder have already run
            // by then.
            if (totalBestWarningNumber < 10)
              return;

            if (EVBENORErrorList.Rows.Count >= 10 &&
                !toolStripButtonShowBestWarnings.Checked)
            {
              // The empty Show call runs before the real tip with an 8-second duration, placed at
              // 80% of the button's width and half its height.
              toolTipBW.Show("", toolStripButtonShowBestWarnings.UnderlyingButton, 0);
              toolTipBW.Show(DynamicErrorList.Resources.BestWarningsFirst, toolStripButtonShowBestWarnings.UnderlyingButton, (int)(0.8 * toolStripButtonShowBestWarnings.Bounds.Width), toolStripButtonShowBestWarnings.Bounds.Height / 2, 8000);
              Refresh();

              clickCount++;
            }

            // After the tip has been counted three times, the flag becomes true and is written to
            // the user's registry under the MD5 of the button's name, so the tip stays off.
            if (clickCount == 3)
            {
              isBlinkStripButtonBestWarning = true;
              Microsoft.Win32.Registry.SetValue(EnvironmentUtils.GetUserLevelRegistryPath(), toolStripButtonShowBestWarnings.Name.GetMD5(), isBlinkStripButtonBestWarning);
            }
          }
        }
        catch (FormatException)
        {
        }
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// Keyboard shortcuts treat row 0 as not being a message: Home and Ctrl+A start at row 1, and
    /// with one row or none nothing happens. End goes to the last row, Ctrl+A selects rows 1
    /// through last in column 1, and Ctrl+C or Ctrl+Insert copy the selection.
    /// </summary>
    private void EVBENORErrorList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      try
      {
        if (EVBENORErrorList.Rows.Count <= 1)
          return;
        if (e.KeyValue == (int) Keys.End && !e.Alt)
        {
          EVBENORErrorList.Selection.FocusRow(EVBENORErrorList.Rows.Count - 1);
          EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.Count - 1, true);
        }

        if (e.KeyValue == (int) Keys.Home && !e.Alt)
        {
          EVBENORErrorList.Selection.FocusRow(0 + 1);
          EVBENORErrorList.Selection.SelectRow(0 + 1, true);
        }

        if (e.Control && e.KeyValue == (int) Keys.A)
        {
          var start = new SourceGrid.Position(0 + 1, 0 + 1);
          var end = new SourceGrid.Position(EVBENORErrorList.Rows.Count - 1, 0 + 1);
          var rg = new SourceGrid.Range(start, end);
          EVBENORErrorList.Selection.SelectRange(rg, true);
        }

        if (e.Control)
        {
          if (e.KeyValue == (int) Keys.C || e.KeyValue == (int) Keys.Insert)
          {
            CopySelectedRowsToClipboard();
          }
        }
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }
    
    #region FIlters

    /// <summary>
    /// Any message-level button routes here; the sender's checked state is toggled, and the filters
    /// are reapplied.
    /// </summary>
    private void toolStrip_LevelButton_Click(object sender, EventArgs e)
    {
      using (new WaitCursor())
      {
        var tsrb = sender as ToolStripMessageLevelButton;
        if (tsrb == null)
          return;
        tsrb.Checked = !tsrb.Checked;
        ApplyUIFilters();
        DumpTestData();
      }
    }

    #endregion

    #endregion

    #region Actions

    /// <summary>
    /// Both buttons move the selection through CycleMessage, differing only in direction.
    /// </summary>
    private void toolStripButton_NextMsg_Click(object sender, EventArgs e)
    {
      CycleMessage(cycleNext: true);
    }

    private void toolStripButton_PrevMsg_Click(object sender, EventArgs e)
    {
      CycleMessage(cycleNext: false);
    }


    private void copyToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        // SelectedDataRows is replaced by an empty array when it is null, so no selection and an
        // empty selection both return early.
        var lstSelection = (object[]) EVBENORErrorList.SelectedDataRows ?? new object[0];
        if (lstSelection.Length == 0)
          return;
        CopySelectedRowsToClipboard();
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    private void removeFalseToolStripMenuItem_Click(object sender, EventArgs e)
    {
      UnMarkMessagesAsFalseAlarms();
    }

    /// <summary>
    /// Both methods call UpdateFalseAlarms and differ only in the removeMark flag; each then
    /// refreshes the test dump.
    /// </summary>
    internal void MarkMessagesAsFalseAlarms()
    {
      UpdateFalseAlarms(removeMark: false);
      DumpTestData();
    }

    internal void UnMarkMessagesAsFalseAlarms()
    {
      UpdateFalseAlarms(removeMark: true);
      DumpTestData();
    }

    

    /// <summary>
    /// Messages are moved by running ProcessSelectedMessages twice over the same selection: first
    /// with isSuppress false, then with true and the target suppress files. Only the first pass's
    /// count reaches AfterProcessSelectedMessages, and the out flag passed on is the one set by the
    /// second pass.
    /// </summary>
    internal void MoveRetiredMessages(IEnumerable<string> movedToSuppressFiles = null, bool useOnlyPrimarySuppressFilesPaths = false)
    {
      try
      {
        // Nothing is done in folder view mode.
        if (ProcessingEngine.PluginInstance.CheckFolderViewMode())
        {
          return;
        }

        var lstSelection = EVBENORErrorList.SelectedDataRows;
        if (lstSelection == null)
          return;

        int[] selectedRowsIndexForReturn = null;
        // Selected grid row indices are taken before processing, so AfterProcessSelectedMessages
        // can use them after the rows change.
        var rangeRegion = EVBENORErrorList.Selection.GetSelectionRegion();
        if (rangeRegion != null)
          selectedRowsIndexForReturn = rangeRegion.GetRowsIndex();

        var selLength = lstSelection.Length;
        if (selLength == 0)
          return;
        const int tooMuchMessagesSelectedThreshold = 1000;
        // More than 1000 selected messages are refused with an information message, and nothing is
        // processed.
        if (selLength > tooMuchMessagesSelectedThreshold)
        {
          var message = string.Format(Resources.RetiredTooManySelected, tooMuchMessagesSelectedThreshold);
          Utility.InformationMessage(message);
          return;
        }

        bool suppressWasModified;


        int processedMsgCount = 0;
        int processedMsgCount2 = 0;
        using (new WaitCursor())
        {
          processedMsgCount = ProcessSelectedMessages(lstSelection, false, out suppressWasModified);
          processedMsgCount2 = ProcessSelectedMessages(lstSelection, true, out suppressWasModified, useOnlyPrimarySuppressFilesPaths: useOnlyPrimarySuppressFilesPaths, selectedSuppressFilesPaths: movedToSuppressFiles);
        }

        AfterProcessSelectedMessages(processedMsgCount, selectedRowsIndexForReturn,
          suppressionAction: SuppressionAction.MoveToSuppress, hasSpecialDiagnosticWithoutPositions: suppressWasModified);
      }
      catch (MessageBaseException ex)
      {
        Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
        return;
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// Removal uses the same checks as a move, but asks for confirmation once 10 or more messages
    /// are selected. It then runs a single pass with isSuppress false, limited to
    /// selectedSuppressFilesPaths.
    /// </summary>
    internal void RemoveFromRetiredMessages(IEnumerable<string> selectedSuppressFilesPaths = null, bool useOnlyPrimarySuppressFilesPaths = false)
    {
      try
      {
        if (ProcessingEngine.PluginInstance.CheckFolderViewMode())
        {
          return;
        }

        var lstSelection = EVBENORErrorList.SelectedDataRows;
        if (lstSelection == null)
          return;

        int[] selectedRowsIndexForReturn = null;
        var rangeRegion = EVBENORErrorList.Selection.GetSelectionRegion();
        if (rangeRegion != null)
          selectedRowsIndexForReturn = rangeRegion.GetRowsIndex();

        var selLength = lstSelection.Length;
        if (selLength == 0)
          return;

        const int tooMuchMessagesSelectedThreshold = 1000;
        if (selLength > tooMuchMessagesSelectedThreshold)
        {
          var message = string.Format(Resources.RetiredTooManySelected, tooMuchMessagesSelectedThreshold);
          Utility.InformationMessage(message);
          return;
        }

        if (selLength >= 10)
        {
          if (Utility.QuestionMessage(string.Format(Resources.SuppressMessagesRemove, selLength)) == DialogResult.No)
            return;
        }

        bool suppressWasModified;

        int processedMsgCount = 0;
        bool addSuppression = false;
        using (new WaitCursor())
        {
          processedMsgCount = ProcessSelectedMessages(lstSelection, isSuppress: addSuppression,
            hasSpecialDiagnosticWithoutPositions: out suppressWasModified, selectedSuppressFilesPaths: selectedSuppressFilesPaths);
        }

        AfterProcessSelectedMessages(processedMsgCount, selectedRowsIndexForReturn,
          suppressionAction: SuppressionAction.RemoveFromSuppress, hasSpecialDiagnosticWithoutPositions: suppressWasModified);

      }
      catch (MessageBaseException ex)
      {
        Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
        return;
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// Clicks on this menu item and on its drop-down entries both go through the shared dispatcher,
    /// with removal as the action.
    /// </summary>
    private void removeFromRetiredMessagesToolStripMenuItem_Click(object sender, EventArgs eventArgs)
    {
      var toolStripMenuItem = sender as ToolStripMenuItem;
      if (toolStripMenuItem == null)
        return;

      ProcessSelectedMessages(RemoveFromRetiredMessages, toolStripMenuItem, eventArgs);
    }

    /// <summary>
    /// Adding to suppression runs every check inside the wait cursor. The steps are: folder view,
    /// selection size, confirmation at 10 or more, then ViewerMaySuppress. Whether any selected
    /// message has project names is passed to ViewerMaySuppress. Any early return skips
    /// AfterProcessSelectedMessages.
    /// </summary>
    internal void AddSelectedMessagesToSuppressionBase(IEnumerable<string> selectedSuppressFilesPaths = null, bool useOnlyPrimarySuppressFilesPaths = false)
    {
      try
      {
        int[] selectedRowsIndexForReturn = null;
        var rangeRegion = EVBENORErrorList.Selection.GetSelectionRegion();
        if (rangeRegion != null)
          selectedRowsIndexForReturn = rangeRegion.GetRowsIndex();

        bool suppressWasModified;
        int processedMsgCount = 0;
        bool addSuppression = true;
        
        using (new WaitCursor())
        {
          if (ProcessingEngine.PluginInstance.CheckFolderViewMode())
          {
            return;
          }

          var lstSelection = EVBENORErrorList.SelectedDataRows;
          if (lstSelection == null)
            return;

          var selLength = lstSelection.Length;
          if (selLength == 0)
            return;
          const int tooMuchMessagesSelectedThreshold = 1000;
          if (selLength > tooMuchMessagesSelectedThreshold)
          {
            var message = string.Format(Resources.RetiredTooManySelected, tooMuchMessagesSelectedThreshold);
            Utility.InformationMessage(message);
            return;
          }

          if (selLength >= 10)
          {
            if (Utility.QuestionMessage(Resources.SuppressMessagesConfirmation) == DialogResult.No)
              return;
          }

          if (!ViewerMaySuppress(lstSelection.Cast<DataRowView>().Any(row => DataTableUtils.ConvertDataRowtoErrorInfo(row.Row).ProjectNames.Any())))
            return;

          processedMsgCount = ProcessSelectedMessages(lstSelection, isSuppress: addSuppression,
            hasSpecialDiagnosticWithoutPositions: out suppressWasModified, useOnlyPrimarySuppressFilesPaths: useOnlyPrimarySuppressFilesPaths, selectedSuppressFilesPaths: selectedSuppressFilesPaths);
        }

        AfterProcessSelectedMessages(processedMsgCount, selectedRowsIndexForReturn,
          suppressionAction: SuppressionAction.AddToSuppress, hasSpecialDiagnosticWithoutPositions: suppressWasModified);
      }
      catch (MessageBaseException ex)
      {
        Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
        return;
      }
      catch (Exception ex)
      {
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// The primary-files entry bypasses the drop-down and asks for primary suppress files only.
    /// </summary>
    private void addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem_Click(object sender, EventArgs eventArgs)
    {
      AddSelectedMessagesToSuppressionBase(useOnlyPrimarySuppressFilesPaths: true);
    }

    private void addSelectedMessagesToSuppressionBaseToolStripMenuItem_Click(object sender, EventArgs eventArgs)
    {
      var toolStripMenuItem = sender as ToolStripMenuItem;
      if (toolStripMenuItem == null)
        return;

      ProcessSelectedMessages(AddSelectedMessagesToSuppressionBase, toolStripMenuItem, eventArgs);
    }

    /// <summary>
    /// A drop-down item click (ToolStripItemClickedEventArgs) runs the action with the paths chosen
    /// by that item. A plain click runs it with no paths only when the menu item has no drop-down
    /// entries. A plain click on an item with a submenu therefore does nothing here.
    /// </summary>
    private void ProcessSelectedMessages(Action<IEnumerable<string>, bool> processAction, ToolStripMenuItem toolStripMenuItem, EventArgs eventArgs)
    {

      var toolStripItemClickedEventArgs = eventArgs as ToolStripItemClickedEventArgs;
      if (toolStripItemClickedEventArgs != null)
      {
        bool useOnlyPrimarySuppressFilesPaths;
        var selectedSuppressPaths = GetSelectedSuppressPathsFromDropDownItems(toolStripMenuItem, toolStripItemClickedEventArgs, out useOnlyPrimarySuppressFilesPaths);
        processAction(selectedSuppressPaths, useOnlyPrimarySuppressFilesPaths);
      }
      else
      {
        if (toolStripMenuItem.DropDownItems.Count == 0)
        {
          processAction(null, false);
        }
      }
    }

    /// <summary>
    /// The result depends on the type of the clicked item: the "process all" entry returns the
    /// paths of every suppress-file entry in the drop-down, and a single suppress-file entry
    /// returns its own path. Any other entry returns an empty sequence. The out flag is true only
    /// for the "process all to primary" entry type.
    /// </summary>
    private static IEnumerable<string> GetSelectedSuppressPathsFromDropDownItems(ToolStripMenuItem toolStripMenuItem, ToolStripItemClickedEventArgs toolStripItemClickedEventArgs, out bool useOnlyPrimarySuppressFilesPaths)
    {
      var clickedMenuItem = toolStripItemClickedEventArgs.ClickedItem;
      useOnlyPrimarySuppressFilesPaths = clickedMenuItem is SuppressFileToolStripMenuItemProcessAllToPrimarySuppressFiles;
      if (clickedMenuItem is SuppressFileToolStripMenuItemProcessAllToSuppressFiles)
      {
        return toolStripMenuItem.DropDownItems.OfType<SuppressFileToolStripMenuItem>().Select(x => x.FullAbsolutePathToSuppressFile).ToList();
      }
      else
      {
        var toolStripMenuItemForSuppressFile = clickedMenuItem as SuppressFileToolStripMenuItem;
        if (toolStripMenuItemForSuppressFile != null)
        {
          return new[] {toolStripMenuItemForSuppressFile.FullAbsolutePathToSuppressFile};
        }

        return Enumerable.Empty<string>();
      }
    }

    /// <summary>
    /// This entry acts only on a selection of two or more messages; the next handler covers the
    /// single-message case.
    /// </summary>
    private void moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem_Click(object sender, EventArgs eventArgs)
    {
      if (EVBENORErrorList.SelectedDataRows.Length <= 1)
      {
        return;
      }
      MoveSelectedMessages(useOnlyPrimarySuppressFilesPaths: true, addToSuppressFilesStr: "all primary suppress files");
    }

    private void moveSelectedMessageToSuppressFilesToolStripMenuItem_Click(object sender,
      ToolStripItemClickedEventArgs eventArgs)
    {
      // This handler acts only when at most one message is selected.
      if (EVBENORErrorList.SelectedDataRows.Length > 1)
      {
        return;
      }

      var toolStripMenuItem = sender as ToolStripMenuItem;
      if (toolStripMenuItem == null)
        return;

      bool useOnlyPrimarySuppressFilesPaths;
      var selectedSuppressPaths = GetSelectedSuppressPathsFromDropDownItems(toolStripMenuItem, eventArgs, out useOnlyPrimarySuppressFilesPaths);
      int selectedSuppressPathsCount = selectedSuppressPaths.Count();
      // An empty path list, from an entry that is not a suppress file, stops the move before any
      // confirmation.
      if (selectedSuppressPathsCount == 0)
      {
        return;
      }

      string message;
      bool isPrimarySuppressFile;
      if (selectedSuppressPathsCount == 1)
      {
        // For one file, the confirmation text is the path, then " primary " when the cache call
        // returns true, then "suppress file"; the out value is not used.
        var selectedSuppressPath = selectedSuppressPaths.Single();
        message = selectedSuppressPath +
                                     (BelraVex.ObmeRix.Suppression.
                                        SuppressionUtils.GetIsPrimarySuppressFileFromCache(
                                          selectedSuppressPath,
                                          out isPrimarySuppressFile)
                                        ? " primary "
                                        : string.Empty) + 
                                     "suppress file";
      }
      else
      {
        message = useOnlyPrimarySuppressFilesPaths
                    ? "all primary suppress files from list"
                    : "all suppress files from list";
      }
      MoveSelectedMessages(addToSuppressFilesStr: message, movedToSuppressFiles: selectedSuppressPaths, useOnlyPrimarySuppressFilesPaths: useOnlyPrimarySuppressFilesPaths);
    }

    /// <summary>
    /// Messages are moved only after the user answers Yes to a question that names the target from
    /// addToSuppressFilesStr; any other answer leaves them unchanged.
    /// </summary>
    private void MoveSelectedMessages(bool useOnlyPrimarySuppressFilesPaths, string addToSuppressFilesStr,
      IEnumerable<string> movedToSuppressFiles = null)
    {
      if (DialogResult.Yes !=
          Utility.QuestionMessage(string.Format(Resources.SuppressMessageWillBeRemovedFromAllSuppressFiles, addToSuppressFilesStr)))
      {
        return;
      }
      MoveRetiredMessages(movedToSuppressFiles: movedToSuppressFiles, useOnlyPrimarySuppressFilesPaths: useOnlyPrimarySuppressFilesPaths);
    }

    #endregion
  }
}
