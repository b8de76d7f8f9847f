/*
 * Builds the filter expressions for the error list grid and keeps its toolbar in step with them,
 * running all control work on the grid's UI thread. RefreshErrorList first syncs the analyzer,
 * level and quick-filter controls with the "best warnings" mode. ApplyGlobalFilters then composes
 * a settings-based expression for the full message table and calls ApplyUIFilters, which composes
 * the toolbar-based expression for the bound table. Both remember the last expression they
 * applied, so unchanged filters skip rebinding. UpdateToolstripButtons reuses fields saved by
 * ApplyUIFilters to count messages per level, and CycleMessage walks the rows with wraparound and
 * opens each message's source line.
 */
#define DUMP_TEST

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Windows.Forms;
using System.Linq;

using BelraVex.ObmeRix.DataTableSerialization;
using BelraVex.ObmeRix.Extension;
using BelraVex.ObmeRix.Plog;

using SourceGrid;
using SourceGrid.Cells.Data;
using SourceGrid.Cells.Editors;
using SourceGrid.Cells.Models;
using SourceGrid.Cells.Views;
using SourceGrid.Cells;
using BelraVex.ObmeRix.CommonTypes;

#pragma warning disable 420 //'reference to volatile field will not be treated as volatile'

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  /// <summary>
  /// Control for "Error List" window.
  /// 
  /// Most actions are triggered asynchronously. These actions are executed using Control.Invoke() method.
  /// Acions can triggered from:
  ///   - Plugin GUI thred(Synchronously)
  ///   - DynamicList.BackgroundNotifyWorker thread(Asynchronously)
  ///
  /// As some actons can be triggered asynchronously it is important to update all binded controls from
  /// the same thread that is used to update DataTable used by these controls. Typically, controls are binded
  /// to the 'ErrorInfoTable' DataTable from 'EVBENORMessageTableAdater' class. 
  /// 
  /// There are two source database for 'ErrorInfoTable' -
  ///  - Plog based messages database(source DbTable is 'evbenorMessagesTable')
  ///  - Non-plog binding(source DbTable is 'evbenorManualMessagesTable')
  /// 
  /// >>>> Source code DB
  /// There is one more source database for 'ErrorInfoTable' calls "_tbSourceCode". It can be only filled by
  /// calling 'EnsureTextTableLoaded' through interaction with error list. To verify, that 'ErrorInfoTable'
  /// and '_tbSourceCode' are never updateted from different threads:
  ///   - EnsureTextTableLoaded is never called
  ///   - As error list is not actually filled when navigation column is hidden it must be hidden on
  ///   'BackgroundNotifyWorker' thread(say report is loaded and COmplete)
  ///
  /// </summary>
  public partial class DynamicErrorListControl : UserControl
  {
    #region Update control state (enable/disable contols and tool strip buttons)
    /// <summary>
    /// Marshals to the grid's UI thread, then enables toolbar buttons from the analysis settings
    /// and the "best warnings" button, and saves, forces or restores their checked states.
    /// </summary>
    private void UpdateAnalysisGroupButtonsEnableability()
    {
      // Called from a background thread, it re-invokes itself on the grid's thread and returns, so
      // every control change below happens on that one thread.
      if (this.EVBENORErrorList.InvokeRequired)
      {
        this.EVBENORErrorList.Invoke(new Action(UpdateAnalysisGroupButtonsEnableability));
        return;
      }

      // While processing is running, nothing is changed, including the saved button states.
      if (ProcessingEngine.ProcessingStarted.IsRunning)
        return;

      var bestWarningsRequired = toolStripButtonShowBestWarnings.Checked;

      // The general and OWASP buttons each cover two settings and stay enabled if either of their
      // analyses is still enabled; in best warnings mode every analyzer button is disabled.
      toolStripButton_Gen.Enabled = (!SettingsManager.Instance.Settings.DisableGAAnalysis || !SettingsManager.Instance.Settings.DisableGAAnalysisCs) && !bestWarningsRequired;
      toolStripButton_OP.Enabled = !SettingsManager.Instance.Settings.DisableOPAnalysis && !bestWarningsRequired;
      toolStripButton_64.Enabled = !SettingsManager.Instance.Settings.Disable64BitAnalysis && !bestWarningsRequired;
      toolStripButton_CS.Enabled = !SettingsManager.Instance.Settings.DisableCSAnalysis && !bestWarningsRequired;
      toolStripButton_MISRA.Enabled = !SettingsManager.Instance.Settings.DisableMISRAAnalysis && !bestWarningsRequired;
      toolStripButton_AUTOSAR.Enabled = !SettingsManager.Instance.Settings.DisableAUTOSARAnalysis && !bestWarningsRequired;
      toolStripButton_OWASP.Enabled = (!SettingsManager.Instance.Settings.DisableOWASPAnalysis || !SettingsManager.Instance.Settings.DisableOWASPAnalysisCs) && !bestWarningsRequired;

      ToolStrip_Errors.Enabled = !bestWarningsRequired;

      toolstrip_L1Warnings.Enabled = !bestWarningsRequired;
      toolstrip_L2Warnings.Enabled = !bestWarningsRequired;
      toolstrip_L3Warnings.Enabled = !bestWarningsRequired;

      toolStripButton_ClearFilters.Enabled = !bestWarningsRequired;
      toolStripButton_Filters.Enabled = !bestWarningsRequired;

      // This branch runs on every refresh while the mode is on. The states are saved only on the
      // first pass, while the buttons still hold the user's real choices.
      if (bestWarningsRequired)
      {
        // save the state of buttons to restore when the 'Best Warnings' button is deselected
        if (savedButtonChecked.Count == 0)
        {
          // Each button is its own dictionary key; the restore branch below reads these same
          // eleven keys back.
          savedButtonChecked[ToolStrip_Errors] = ToolStrip_Errors.Checked;
          savedButtonChecked[toolstrip_L1Warnings] = toolstrip_L1Warnings.Checked;
          savedButtonChecked[toolstrip_L2Warnings] = toolstrip_L2Warnings.Checked;
          savedButtonChecked[toolstrip_L3Warnings] = toolstrip_L3Warnings.Checked;
          savedButtonChecked[toolStripButton_Gen] = toolStripButton_Gen.Checked;
          savedButtonChecked[toolStripButton_OP] = toolStripButton_OP.Checked;
          savedButtonChecked[toolStripButton_64] = toolStripButton_64.Checked;
          savedButtonChecked[toolStripButton_CS] = toolStripButton_CS.Checked;
          savedButtonChecked[toolStripButton_MISRA] = toolStripButton_MISRA.Checked;
          savedButtonChecked[toolStripButton_AUTOSAR] = toolStripButton_AUTOSAR.Checked;
          savedButtonChecked[toolStripButton_OWASP] = toolStripButton_OWASP.Checked;
        }

        // Set the desired state of the buttons to display the "Best Warnings" messages

        ToolStrip_Errors.Checked = false;

        // Best warnings mode forces all three warning levels on, fails off, and only the general
        // analyzer on, so the filters see a fixed selection. UpdateColorTheme is called after each
        // level button changes its Checked state.
        toolstrip_L1Warnings.Checked = true;
        toolstrip_L2Warnings.Checked = true;
        toolstrip_L3Warnings.Checked = true;
        toolstrip_L1Warnings.UpdateColorTheme();
        toolstrip_L2Warnings.UpdateColorTheme();
        toolstrip_L3Warnings.UpdateColorTheme();

        toolStripButton_Gen.Checked = true;
        toolStripButton_OP.Checked = false;
        toolStripButton_64.Checked = false;
        toolStripButton_CS.Checked = false;
        toolStripButton_MISRA.Checked = false;
        toolStripButton_AUTOSAR.Checked = false;
        toolStripButton_OWASP.Checked = false;
      }
      else
      {
        // A non-empty dictionary means the mode has just been switched off; the saved states are
        // put back once and then cleared, so the next entry into the mode saves fresh ones.
        if (savedButtonChecked.Count != 0)
        {
          // restore buttons if the it was deselected
          ToolStrip_Errors.Checked = savedButtonChecked[ToolStrip_Errors];
          toolstrip_L1Warnings.Checked = savedButtonChecked[toolstrip_L1Warnings];
          toolstrip_L2Warnings.Checked = savedButtonChecked[toolstrip_L2Warnings];
          toolstrip_L3Warnings.Checked = savedButtonChecked[toolstrip_L3Warnings];
          toolstrip_L1Warnings.UpdateColorTheme();
          toolstrip_L2Warnings.UpdateColorTheme();
          toolstrip_L3Warnings.UpdateColorTheme();
          toolStripButton_Gen.Checked = savedButtonChecked[toolStripButton_Gen];
          toolStripButton_OP.Checked = savedButtonChecked[toolStripButton_OP];
          toolStripButton_64.Checked = savedButtonChecked[toolStripButton_64];
          toolStripButton_CS.Checked = savedButtonChecked[toolStripButton_CS];
          toolStripButton_MISRA.Checked = savedButtonChecked[toolStripButton_MISRA];
          toolStripButton_AUTOSAR.Checked = savedButtonChecked[toolStripButton_AUTOSAR];
          toolStripButton_OWASP.Checked = savedButtonChecked[toolStripButton_OWASP];
          savedButtonChecked.Clear();
        }
        else
        {
          // With no saved states, buttons whose analysis is disabled are unchecked.
          // ComposeAnalyzersFilter reads Checked and not Enabled, so a disabled but checked button
          // would still let its analyzer's rows through.
          if (SettingsManager.Instance.Settings.Disable64BitAnalysis)
            toolStripButton_64.Checked = false;

          if (SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs)
            toolStripButton_Gen.Checked = false;

          if (SettingsManager.Instance.Settings.DisableCSAnalysis)
            toolStripButton_CS.Checked = false;

          if (SettingsManager.Instance.Settings.DisableMISRAAnalysis)
            toolStripButton_MISRA.Checked = false;

          if (SettingsManager.Instance.Settings.DisableAUTOSARAnalysis)
            toolStripButton_AUTOSAR.Checked = false;

          if (SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs)
            toolStripButton_OWASP.Checked = false;

          if (SettingsManager.Instance.Settings.DisableOPAnalysis)
            toolStripButton_OP.Checked = false;
        }
      }
    }

    /// <summary>
    /// Called by RefreshErrorList after it has moved to the UI thread. In best warnings mode it
    /// empties both the text boxes and the QFilter fields that ComposeQuickFilters reads, so no
    /// quick filter applies, and it locks the boxes.
    /// </summary>
    private void UpdateQuickFiltersEnableability()
    {
      var bestWarningsRequired = toolStripButtonShowBestWarnings.Checked;

      if (bestWarningsRequired)
      {
        // clear filters
        QF_Codes.Text = string.Empty;
        QF_CWE.Text = string.Empty;
        QF_SAST.Text = string.Empty;
        QF_Messages.Text = string.Empty;
        QF_Projects.Text = string.Empty;
        QF_Files.Text = string.Empty;

        QFilterCodes = string.Empty;
        QFilterCWE = string.Empty;
        QFilterSAST = string.Empty;
        QFilterMessages = string.Empty;
        QFilterProjects = string.Empty;
        QFilterFiles = string.Empty;
      }

      QF_Codes.Enabled = !bestWarningsRequired;
      QF_CWE.Enabled = !bestWarningsRequired;
      QF_SAST.Enabled = !bestWarningsRequired;
      QF_Messages.Enabled = !bestWarningsRequired;
      QF_Projects.Enabled = !bestWarningsRequired;
      QF_Files.Enabled = !bestWarningsRequired;
    }
    #endregion

    /// <summary>
    /// Updates the tooltip of a toolbar button depending on the shortcut settings
    /// </summary>
    public void UpdateButtonTips()
    {
      // Any exception, including one from the key binding lookup, goes to
      // Utility.ProcessInternalError rather than to the caller.
      try
      {
        if (this.EVBENORToolStrip.InvokeRequired)
        {
          this.EVBENORToolStrip.Invoke(new Action(() =>
          {
            UpdateButtonTips();
          }));
          return;
        }

        // The tooltip shows a binding in parentheses only when the lookup returns a non-empty
        // string.
        var nextBinding = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputNavigateToNext);
        var previousBinding = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputNavigateToPrevious);

        if (!string.IsNullOrEmpty(nextBinding))
        {
          this.toolStripButton_NextMsg.ToolTipText = "Go to Next Message (" + nextBinding + ")";
        }
        else
        {
          this.toolStripButton_NextMsg.ToolTipText = "Go to Next Message";
        }

        if (!string.IsNullOrEmpty(previousBinding))
        {
          this.toolStripButton_PrevMsg.ToolTipText = "Go to Previous Message (" + previousBinding + ")";
        }
        else
        {
          this.toolStripButton_PrevMsg.ToolTipText = "Go to Previous Message";
        }
      }
      catch (Exception exc)
      {
        Utility.ProcessInternalError(exc);
      }
    }

    /// <summary>
    /// Enabling every item also enables analyzer buttons whose analysis is disabled, so after
    /// enabling, UpdateAnalysisGroupButtonsEnableability applies the settings and best warnings
    /// rules again. Disabling needs no such pass.
    /// </summary>
    private void ToolStripEnable(bool enable)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action<bool>(ToolStripEnable), enable);
        return;
      }

      foreach (ToolStripItem item in this.EVBENORToolStrip.Items)
      {
        item.Enabled = enable;
      }

      if (enable)
      {
        UpdateAnalysisGroupButtonsEnableability();
      }
    }

    /// <summary>
    /// Each known depth checks warning levels from L1 up to the chosen depth and always unchecks
    /// fails. Preserve_Current_Levels and any unlisted value return without refreshing.
    /// </summary>
    public void SetIncrementalAnalysisDepth(IncrementalDepthLevels DepthLevel)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action<IncrementalDepthLevels>(SetIncrementalAnalysisDepth), DepthLevel);
        return;
      }

      switch (DepthLevel)
      {
        case IncrementalDepthLevels.Preserve_Current_Levels: return;
        case IncrementalDepthLevels.Show_Level1_Only:
          toolstrip_L1Warnings.Checked = true;
          toolstrip_L2Warnings.Checked = false;
          toolstrip_L3Warnings.Checked = false;
          ToolStrip_Errors.Checked = false;
          break;
        case IncrementalDepthLevels.Show_Level1_and_Level2:
          toolstrip_L1Warnings.Checked = true;
          toolstrip_L2Warnings.Checked = true;
          toolstrip_L3Warnings.Checked = false;
          ToolStrip_Errors.Checked = false;
          break;
        case IncrementalDepthLevels.Show_All_Levels:
          toolstrip_L1Warnings.Checked = true;
          toolstrip_L2Warnings.Checked = true;
          toolstrip_L3Warnings.Checked = true;
          ToolStrip_Errors.Checked = false;
          break;
        default:
          return;
      }

      // The level buttons only take effect once ComposeLevelsFilter reads them during this
      // refresh.
      RefreshErrorList();
    }

    /// <summary>
    /// Recomputes the per-level counts shown on the toolbar from fields saved by ApplyUIFilters, so
    /// it is only meaningful after a UI filter pass.
    /// </summary>
    private void UpdateToolstripButtons()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(UpdateToolstripButtons));
        return;
      }

      string and_exp = string.Empty;
      string sqlStr3_FalseAlarms = string.Empty;
      string closeIntervalResult_FalseAlarms = string.Empty;

      // The level condition is joined to the saved analyzer and quick filter expression, and then
      // to the false-alarm condition in its own parentheses. For example, with that expression X
      // and false alarms hidden, the level 1 condition is "(Level = 1)", and_token, X, then " AND
      // (FalseAlarm <> 'true')".
      if (!string.IsNullOrEmpty(_uiNoFAandLevelsExpression))
        and_exp = and_token;

      if (!string.IsNullOrEmpty(sqlStr4_FalseAlarms))
      {
        closeIntervalResult_FalseAlarms = ")";
        sqlStr3_FalseAlarms = " AND (";
      }

      string sqlStr3_4_FalseAlarms = and_exp + _uiNoFAandLevelsExpression + sqlStr3_FalseAlarms + sqlStr4_FalseAlarms + closeIntervalResult_FalseAlarms;

      var appliedSqlBestWarnings = string.Empty;

      // The best warnings expression is appended only when the mode is on and
      // ComposeBestWarningsFilters produced one; when it found none, counts use the ordinary
      // conditions.
      if (toolStripButtonShowBestWarnings.Checked && !string.IsNullOrEmpty(sqlBestWarnings))
      {
        appliedSqlBestWarnings += and_token + sqlBestWarnings;
      }

      string columnName = "Count(Level)";
      string columnName2 = "Count(FalseAlarm)";
      int fail = 0;
      // In best warnings mode the fail and false-alarm counts stay 0, which matches the fails
      // button being forced off in that mode.
      if (string.IsNullOrEmpty(appliedSqlBestWarnings))
      {
        fail = _plogController.CalculateMessageCount(columnName, "(Level = 0)" + sqlStr3_4_FalseAlarms);
      }
      int warning1 = _plogController.CalculateMessageCount(columnName, "(Level = 1)" + sqlStr3_4_FalseAlarms + appliedSqlBestWarnings);
      int warning2 = _plogController.CalculateMessageCount(columnName, "(Level = 2)" + sqlStr3_4_FalseAlarms + appliedSqlBestWarnings);
      int warning3 = _plogController.CalculateMessageCount(columnName, "(Level = 3)" + sqlStr3_4_FalseAlarms + appliedSqlBestWarnings);

      int falseAlarms = 0;
      if (string.IsNullOrEmpty(appliedSqlBestWarnings))
      {
        // The false-alarm count leaves out the false-alarm condition held in sqlStr4_FalseAlarms.
        // Combined with "FalseAlarm = 'true'", that condition would always give 0.
        falseAlarms = _plogController.CalculateMessageCount(columnName2, "FalseAlarm = 'true'" + and_exp + _uiNoFAandLevelsExpression);
      }

      ToolStrip_Errors.Text = string.Format("Fails: {0}", fail);
      toolstrip_L1Warnings.Text = string.Format(Resources.ButtonTextL1 + " {0}", warning1);
      toolstrip_L2Warnings.Text = string.Format(Resources.ButtonTextL2 + " {0}", warning2);
      toolstrip_L3Warnings.Text = string.Format(Resources.ButtonTextL3 + " {0}", warning3);
      toolStripLabelFalseAlarms.Text = string.Format("FA:{0}", falseAlarms);
      // The label and its separator are shown only when false alarms are enabled in the settings.
      toolStripLabelFalseAlarms.Visible = toolStripSeparator_FalseAlarms.Visible = SettingsManager.Instance.Settings.FalseAlarmsEnabled;
    }

    /// <summary>
    /// Counts rows with Retired = 'true'; unlike the toolbar counts, no other filter condition is
    /// added here.
    /// </summary>
    public int ComputeNumberOfRetiredRows()
    {
      return _plogController.CalculateMessageCount("Count(Analyzer)", "(Retired = 'true')");
    }

    /// <summary>
    /// Order matters: button and quick-filter states are settled first because the Compose methods
    /// read Checked and the QFilter fields. ApplyGlobalFilters also runs ApplyUIFilters, and
    /// visibility is refreshed last.
    /// </summary>
    public void RefreshErrorList()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(RefreshErrorList));
        return;
      }

      UpdateAnalysisGroupButtonsEnableability();
      UpdateQuickFiltersEnableability();

      ApplyGlobalFilters();

      RefreshButtonAndColumnVisibility();
    }

    #region Filter SQL composing

    /// <summary>
    /// Every non-empty keyword in the settings hides rows whose Message contains it. For the
    /// keywords "foo", "" and "bar" the result is "(Message NOT LIKE '*foo*')", and_token,
    /// "(Message NOT LIKE '*bar*')". An empty array gives an empty string.
    /// </summary>
    private string ComposeKeywordFilter()
    {
      string warningFilter = string.Empty;

      string[] filters = SettingsManager.Instance.Settings.Filters;
      for (int i = 0; i < filters.Length; i++)
      {
        string filter = filters[i];
        if (!string.IsNullOrEmpty(filters[i]))
        {
          warningFilter += "(Message NOT LIKE '*" + DataTableUtils.EscapeLikeExpression(filter) + "*')";
          warningFilter += and_token;
        }
      }

      // Each piece is followed by and_token, so the final trailing token is cut off here.
      if (!string.IsNullOrEmpty(warningFilter))
        warningFilter = warningFilter.Remove(warningFilter.Length - and_token.Length, and_token.Length);

      return warningFilter;
    }

    /// <summary>
    /// An array position is the Level value it admits: fails give 0, and L1 to L3 give 1 to 3.
    /// </summary>
    private string ComposeLevelsFilter()
    {
      string levelsFilter = string.Empty;

      bool[] required = new bool[]{
        ToolStrip_Errors.Checked,
        toolstrip_L1Warnings.Checked,
        toolstrip_L2Warnings.Checked,
        toolstrip_L3Warnings.Checked,
      };

      for (int i = 0; i < required.Length; i++)
      {
        var showRow = required[i];
        var equality = " = ";
        if (showRow)
        {
          // With only L1 and L2 checked, the result is "Level = '1'", or_token, "Level = '2'".
          levelsFilter += "Level" + equality + "'" + i + "'";
          levelsFilter += or_token;
        }
      } // for (int i

      if (!string.IsNullOrEmpty(levelsFilter))
        levelsFilter = levelsFilter.Remove(levelsFilter.Length - or_token.Length, or_token.Length);

      // When nothing is checked, this condition excludes every level from 0 to 3. An empty string
      // here would instead be dropped by UniteFilterGroups and show every row.
      if (string.IsNullOrEmpty(levelsFilter))
      {
        levelsFilter += "Level NOT IN (0, 1, 2, 3)";
      }

      return levelsFilter;
    }


    /// <summary>
    /// Reads the space-separated list of disabled error codes. A null or whitespace-only setting
    /// gives an empty string and no condition.
    /// </summary>
    private string ComposeDetectableErrorsFilter()
    {
      string detectableErrorsFilter = string.Empty;

      string disabledDetectableErrors = SettingsManager.Instance.Settings.DisableDetectableErrors;
      if (null != disabledDetectableErrors && !string.IsNullOrEmpty(disabledDetectableErrors.Trim()))
      {
        string strPattern = "', '";
        // Trailing spaces are removed first so the list does not end with an empty entry. Quotes
        // are then doubled, and each space becomes "', '", so "A1 B2" turns into "ErrorCode NOT IN
        // ('A1', 'B2')".
        disabledDetectableErrors = disabledDetectableErrors.TrimEnd(new char[] { '\x0020' });
        string newDisabledDetectableErrors = disabledDetectableErrors.Replace("'", "''").Replace("\x0020", strPattern);
        detectableErrorsFilter = "ErrorCode NOT IN ('" + newDisabledDetectableErrors + "')";
      }

      return detectableErrorsFilter;
    }

    /// <summary>
    /// ApplyUIFilters keeps this result in sqlStr4_FalseAlarms, which UpdateToolstripButtons also
    /// reads.
    /// </summary>
    private string ComposeFalseAlarmsFilter()
    {
      string falseAlarmsFilter = string.Empty;

      if (!SettingsManager.Instance.Settings.FalseAlarmsEnabled)
        falseAlarmsFilter = "FalseAlarm <> 'true'";

      return falseAlarmsFilter;
    }

    /// <summary>
    /// The two arrays are parallel. Entries 0 and 1 are always true and entry 3 is always false, so
    /// only the other seven follow their toolbar buttons.
    /// </summary>
    private string ComposeAnalyzersFilter()
    {
      string analyzersFilter = string.Empty;

      bool[] required = new bool[]{
          true,
          true,
          toolStripButton_64.Checked,
          false, // not in use
          toolStripButton_Gen.Checked,
          toolStripButton_OP.Checked,
          toolStripButton_CS.Checked,
          toolStripButton_MISRA.Checked,
          toolStripButton_AUTOSAR.Checked,
          toolStripButton_OWASP.Checked,
        };

      var types = new AnalyzerType[] {
        AnalyzerType.Transient, AnalyzerType.Unknown,
        AnalyzerType.Viva64, AnalyzerType.VivaMP,
        AnalyzerType.General, AnalyzerType.Optimization, AnalyzerType.CustomerSpecific, AnalyzerType.MISRA, AnalyzerType.AUTOSAR, AnalyzerType.OWASP
      };

      for (int i = 0; i < required.Length; i++)
      {
        var showRow = required[i];
        var equality = " = ";

        if (showRow)
        {
          // Each included type adds a comparison of Analyzer with the type's integer enum value,
          // joined with or_token.
          analyzersFilter += "Analyzer" + equality + "'" + (int)types[i] + "'";
          analyzersFilter += or_token;
        }
      } // for (int i
      if (!string.IsNullOrEmpty(analyzersFilter))
        analyzersFilter = analyzersFilter.Remove(analyzersFilter.Length - or_token.Length, or_token.Length);

      if (string.IsNullOrEmpty(analyzersFilter))
      {
        analyzersFilter += "Analyzer NOT IN (1, 2, 4, 5)";
      }

      return analyzersFilter;
    }

    /// <summary>
    /// Each configured mask hides rows whose ShortFile matches it, with the mask's own wildcards
    /// kept.
    /// </summary>
    private string ComposeFileMasksFilter()
    {
      string fileMaskJoined = string.Empty;
      for (int i = 0; i < SettingsManager.Instance.Settings.FileMasks.Length; i++)
      {
        string fileMask = SettingsManager.Instance.Settings.FileMasks[i];
        // Quotes are doubled and "[" becomes "[[]" so the mask is read literally inside the LIKE
        // pattern. An empty mask stays empty and is skipped.
        fileMask = fileMask
          .Replace("'", "''")
          .Replace("[", "[[]");
        if (!string.IsNullOrEmpty(fileMask))
        {
          fileMaskJoined += "ShortFile NOT LIKE '" + fileMask + "'";
          fileMaskJoined += and_token;
        }
      }

      if (!string.IsNullOrEmpty(fileMaskJoined))
        fileMaskJoined = fileMaskJoined.Remove(fileMaskJoined.Length - and_token.Length, and_token.Length);

      return fileMaskJoined;
    }

    /// <summary>
    /// Each path mask is trimmed of "*" at both ends and hides rows whose File contains it. A null
    /// mask becomes null through ?. and is skipped.
    /// </summary>
    private string ComposeDirMasksFilter()
    {
      string dirMaskJoined = string.Empty;
      for (int i = 0; i < SettingsManager.Instance.Settings.PathMasks.Length; i++)
      {
        string dirMask = SettingsManager.Instance.Settings.PathMasks[i]?.Trim(new char[] { '*' });
        if (!string.IsNullOrEmpty(dirMask))
        {
          var root = SettingsManager.Instance.Settings.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupDirectory());
          // If the mask lies strictly under the active source tree root (case-insensitive prefix),
          // a second condition is added for the same path with the root replaced by "|?|" and a
          // separator. For root "C:\src" and mask "*C:\src\lib*", the unescaped patterns are
          // "|?|\lib" and "C:\src\lib". The inner join is a literal " AND ", not and_token.
          if (!String.IsNullOrEmpty(root) && root.Length < dirMask.Length && dirMask.StartsWith(root, StringComparison.InvariantCultureIgnoreCase))
          {
            var adapted = "|?|" + System.IO.Path.DirectorySeparatorChar + dirMask.Substring(root.Length);
            dirMaskJoined += "File NOT LIKE '*" + DataTableUtils.EscapeLikeExpression(adapted) + "*' AND ";
          }
          dirMaskJoined += "File NOT LIKE '*" + DataTableUtils.EscapeLikeExpression(dirMask) + "*'";
          dirMaskJoined += and_token;
        }
      }

      if (!string.IsNullOrEmpty(dirMaskJoined))
        dirMaskJoined = dirMaskJoined.Remove(dirMaskJoined.Length - and_token.Length, and_token.Length);

      return dirMaskJoined;
    }

    /// <summary>
    /// Each non-empty quick filter field admits only rows whose column contains that text. The
    /// conditions are joined with and_token in a fixed order: code, message, file, project, CWE,
    /// SAST.
    /// </summary>
    private string ComposeQuickFilters()
    {
      string ukoFilter = string.Empty;
      string codeFilter = string.Empty;
      string messageFilter = string.Empty;
      string fileFilter = string.Empty;
      string projectFilter = string.Empty;
      string CWEFilter = string.Empty;
      string SAST_Filter = string.Empty;

      if (!string.IsNullOrEmpty(QFilterCodes))
      {
        codeFilter = "ErrorCode LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterCodes) + "*'";
      }

      if (!string.IsNullOrEmpty(QFilterMessages))
      {
        messageFilter = "Message LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterMessages) + "*'";
      }

      if (!string.IsNullOrEmpty(QFilterFiles))
      {
        fileFilter = "File LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterFiles) + "*'";
      }

      if (!string.IsNullOrEmpty(QFilterProjects))
      {
        projectFilter = "Project LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterProjects) + "*'";
      }

      if (!string.IsNullOrEmpty(QFilterCWE))
      {
        CWEFilter = "CWECode LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterCWE) + "*'";
      }

      if (!string.IsNullOrEmpty(QFilterSAST))
      {
        SAST_Filter = "SAST LIKE '*" + DataTableUtils.EscapeLikeExpression(QFilterSAST) + "*'";
      }

      var filters = new string[] { codeFilter, messageFilter, fileFilter, projectFilter, CWEFilter, SAST_Filter };
      for (int i = 0; i < filters.Length; i++)
      {
        string filter = filters[i];
        if (!string.IsNullOrEmpty(filters[i]))
        {
          ukoFilter += filter;
          ukoFilter += and_token;
        }
      }

      if (!string.IsNullOrEmpty(ukoFilter))
        ukoFilter = ukoFilter.Remove(ukoFilter.Length - and_token.Length, and_token.Length);

      return ukoFilter;
    }

    /// <summary>
    /// When the mode is off, it only calls UpdateViewStatus and returns an empty string. When it is
    /// on, BestWarningsManager chooses the best warnings from the bound table's messages, and
    /// GetBestWarningFilter turns them into an expression.
    /// </summary>
    private string ComposeBestWarningsFilters()
    {
      if (!toolStripButtonShowBestWarnings.Checked)
      {
        _plogController.UpdateViewStatus();
        return string.Empty;
      }
      var messages = _plogController.GetBindedTableMessages(true);
      var bestWarnManager = new BestWarningsManager(messages);
      var bestWarnings = bestWarnManager.GetBestWarnings(SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage);

      // When no warning qualifies, the list shows a single notice and an empty string is returned.
      // ApplyUIFilters then falls back to the ordinary level, false-alarm, analyzer and quick
      // filter groups.
      if (bestWarnings.Count == 0)
      {
        _plogController.ShowOnlyOneMessage(Resources.BestWarnignsNoBestWarnings);

        return string.Empty;
      }

      return GetBestWarningFilter(bestWarnings);
    }

    /// <summary>
    /// Retired rows are hidden only while the controller reports that retired messages are kept
    /// separate.
    /// </summary>
    private string ComposeRetiredFilters()
    {
      string retiredFilter = string.Empty;

      if (_plogController.RetiredMessagesAreSeparated)
      {
        retiredFilter = "Retired <> 'true'";
      }

      return retiredFilter;
    }

    /// <summary>
    /// Wraps each non-empty group in parentheses and joins the groups with and_token, so {"a", "",
    /// "b"} becomes "(a)", and_token, "(b)". The parentheses keep the or_token inside the level and
    /// analyzer groups from spreading across the AND.
    /// </summary>
    private string UniteFilterGroups(string[] filterGroups)
    {
      string joinedFilter = string.Empty;

      // Calculate filter string
      for (int i = 0; i < filterGroups.Length; i++)
      {
        string filter = filterGroups[i];
        if (!string.IsNullOrEmpty(filterGroups[i]))
        {
          joinedFilter += "(" + filter + ")";
          joinedFilter += and_token;
        }
      }

      if (!string.IsNullOrEmpty(joinedFilter))
        joinedFilter = joinedFilter.Remove(joinedFilter.Length - and_token.Length, and_token.Length);

      return joinedFilter;
    }

    /// <summary>
    /// Applies 3 UI filters to filter NoFalseAlarms version of message table:
    ///   -Filter by analyzer type
    ///   -Filter by selected levels configuration
    ///   -Quick filters - free text filters that are used for
    ///     file, code and message names
    /// </summary>
    private void ApplyUIFilters()
    {
      // All exceptions are passed to Utility.ProcessInternalError, so a failed pass leaves the
      // previous bound filter in place.
      try
      {
        string levelsFilter = ComposeLevelsFilter();
        // sqlStr4_FalseAlarms and sqlBestWarnings are fields and not locals because
        // UpdateToolstripButtons reads them later to build its count conditions.
        sqlStr4_FalseAlarms = ComposeFalseAlarmsFilter();
        string analyzersFilter = ComposeAnalyzersFilter();
        string quickFilters = ComposeQuickFilters();
        string joinedFilter_UI = string.Empty;

        // A non-empty best warnings expression replaces every other UI group, which is why level,
        // analyzer and quick filter states do not matter in that mode.
        sqlBestWarnings = ComposeBestWarningsFilters();
        if (!string.IsNullOrEmpty(sqlBestWarnings))
        {
          joinedFilter_UI += sqlBestWarnings;
        }
        else
        {
          string[] filterGroups = new string[] { levelsFilter, sqlStr4_FalseAlarms, analyzersFilter, quickFilters };
          joinedFilter_UI += UniteFilterGroups(filterGroups);
        }


        // Compose filter that does not include false positives
        // nor level selection
        string[] filterGroupsA = new string[] { analyzersFilter, quickFilters };
        // This expression leaves out levels and false alarms so each per-level count can add its
        // own level and false-alarm conditions to it.
        string joinedFilter_A = UniteFilterGroups(filterGroupsA);

        // The bound table is refiltered only when either expression differs from the last one
        // stored. Both are stored before the call, and the selection is cleared first because the
        // visible rows are about to change.
        if (!string.Equals(_previousUIFiltersState, joinedFilter_UI)
          || !_uiNoFAandLevelsExpression.Equals(joinedFilter_A)
        )
        {
          _uiNoFAandLevelsExpression = joinedFilter_A;
          _previousUIFiltersState = joinedFilter_UI;
          EVBENORErrorList.Selection.ResetSelection(false);

          // When the controller rejects the filter, the method returns early, so the counts and
          // the grid layout calls below are skipped.
          if (!_plogController.SetBindedTableFilter(joinedFilter_UI))
            return;

          UpdateToolstripButtons();
        }

        // The layout is refreshed even when no filter changed.
        EVBENORErrorList.ClearLinkedControls();
        EVBENORErrorList.AutoSizeVisibleRows();
        EVBENORErrorList.StretchToControl();
      }
      catch (Exception exc)
      {
        Utility.ProcessInternalError(exc);
      }
    }

    private void ApplyGlobalFilters()
    {
      try
      {
        // The keyword expression is already a chain of parenthesized terms joined with and_token,
        // so it is prefixed as it is and not wrapped again by UniteFilterGroups.
        string keywordFilter = ComposeKeywordFilter();
        string detectableErrorsFilter = ComposeDetectableErrorsFilter();
        string fileMasksFilters = ComposeFileMasksFilter();
        string dirMasksFilters = ComposeDirMasksFilter();
        string retiredFilters = ComposeRetiredFilters();

        string joinedFilter_Full = string.Empty;

        if (!string.IsNullOrEmpty(keywordFilter))
        {
          joinedFilter_Full = keywordFilter + and_token;
        }

        string[] filterGroups = new string[] { detectableErrorsFilter, fileMasksFilters, dirMasksFilters, retiredFilters };
        joinedFilter_Full += UniteFilterGroups(filterGroups);

        // On change, the bindings are disconnected around the full-table update. Clearing
        // _previousUIFiltersState then makes ApplyUIFilters treat its expression as new, so the
        // bound filter is applied again over the refiltered table.
        if (!string.Equals(_previousGlobalFilterState, joinedFilter_Full))
        {
          DataBindingsDisconnect();
          _plogController.SetFullTableFilter(joinedFilter_Full);
          DataBindingReConnect();

          _previousGlobalFilterState = joinedFilter_Full;
          _previousUIFiltersState = null;
        }

        // Runs on every call, whether or not the global expression changed.
        ApplyUIFilters();
      }
      catch (Exception exc)
      {
        Utility.ProcessInternalError(exc);
      }
    }
    #endregion

    public void UpdateTrayNotification()
    {
      // Nothing is shown when exactly one row is visible and the controller reports the renew
      // message present. Otherwise the title uses the singular text for one row and the count
      // format for any other number.
      if (VisibleRowsCount == 1 && _plogController.RenewMessageIsPresent)
        return;

      string title = string.Empty;
      if (VisibleRowsCount == 1)
      {
        title = Resources.NominalCaption + " " + Resources.NewMessagesInEVBENORWindow_one;
      }
      else
      {
        title = Resources.NominalCaption + " " + string.Format(Resources.NewMessagesInEVBENORWindow, VisibleRowsCount);
      }
      this.tray_EVBENOR.ShowNotification(title, Resources.EVBENORTrayMessage, 10000);
    }

    /// <summary>
    /// Passes the three line hashes to the plugin. The nullable result and lineToGo are handled in
    /// CycleMessage, where only true with a positive line leads to a second navigation.
    /// </summary>
    public bool? SearchForLine(
      uint TargetLineHash_Cur
      , uint TargetLineHash_Prev
      , uint TargetLineHash_Next
      , out int lineToGo
    )
    {
      return ProcessingEngine.PluginInstance.SearchForLine(
        TargetLineHash_Cur
        , TargetLineHash_Prev
        , TargetLineHash_Next
        , out lineToGo
      );
    }

    /// <summary>
    /// Data rows start at index 1 and row 0 is never a target, so fewer than two rows means there
    /// is nothing to move to. The navigation history is reset before each step.
    /// </summary>
    public void CycleMessage(bool cycleNext)
    {
      try
      {
        if (this.EVBENORErrorList.InvokeRequired)
        {
          this.EVBENORErrorList.Invoke(new Action<bool>(CycleMessage), cycleNext);
          return;
        }
        if (!EVBENORErrorList.Enabled)
          return;
        if (EVBENORErrorList.Rows.Count < 2)
          return;

        CyclicNavigationHistory.Instance.Reset();

        // With no selection, a forward step starts from 0 and a backward step from 2, so both land
        // on row 1.
        int cycleDirection = 1;
        int lastRowIndex = 0;
        if (!cycleNext)
        {
          cycleDirection = -1;
          lastRowIndex = 2;
        }

        object[] selectedRow = this.EVBENORErrorList.SelectedDataRows;
        if (selectedRow.Length > 0)
        {
          RangeRegion rangeRegion = EVBENORErrorList.Selection.GetSelectionRegion();
          int[] selectedRowIndex = rangeRegion.GetRowsIndex();

          // Only the first selected row counts as the current one.
          lastRowIndex = selectedRowIndex[0];
        }

        // Wraparound: for five rows, a forward step from row 4 restarts from 0 and lands on 1, and
        // a backward step from row 1 restarts from 5 and lands on 4. In both cases the old row is
        // deselected first.
        if ((lastRowIndex == EVBENORErrorList.Rows.Count - 1) & cycleNext)
        {
          EVBENORErrorList.Selection.SelectRow(lastRowIndex, false);
          lastRowIndex = 0;
        }

        if ((lastRowIndex == 1) & !cycleNext)
        {
          EVBENORErrorList.Selection.SelectRow(lastRowIndex, false);
          lastRowIndex = EVBENORErrorList.Rows.Count;
        }

        // Deselects the current row so that only the target row ends up selected.
        EVBENORErrorList.Selection.SelectRow(lastRowIndex, false);

        EVBENORErrorList.Selection.FocusRow(lastRowIndex + cycleDirection);
        EVBENORErrorList.Selection.SelectRow(lastRowIndex + cycleDirection, true);

        object[] row = this.EVBENORErrorList.SelectedDataRows;
        DataRowView drv = (DataRowView)row[0];
        object[] colList = drv.Row.ItemArray;

        string fileName = (string)colList[9] /* PlogController.PlogMessageTableAdapter.FileColumn.Index */;
        // The stored line is turned into a zero-based line, the form the navigation call takes.
        int lineNumber = ((int)colList[7] /* PlogController.PlogMessageTableAdapter.LineColumn.Index*/) - 1;

        uint TargetLineHash_Cur = (uint)colList[11] /* PlogController.PlogMessageTableAdapter.TargetLineHash_CurColumn.Index */;
        uint TargetLineHash_Prev = (uint)colList[10] /* PlogController.PlogMessageTableAdapter.TargetLineHash_PrevColumn.Index*/;
        uint TargetLineHash_Next = (uint)colList[12] /* PlogController.PlogMessageTableAdapter.TargetLineHash_NextColumn.Index*/;

        // When the row carries file positions, the zero-based lines of those in the same file,
        // compared by the OS path rules, are highlighted. A row without positions highlights only
        // its own line.
        var filePositions = colList[20/*PlogController.PlogMessageTableAdapter.SourceFilePositionsColumn.Index*/] as SourceFilePositions;
        var lineNumbers = filePositions?.Where(position => string.Equals(position.FilePath, fileName, EnvironmentUtils.OSDependentPathComparisonOption)).Select(position => position.LineNumber - 1).ToArray();
        if (lineNumbers == null)
          lineNumbers = new[] { lineNumber };

        if (ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(fileName, lineNumber, 0 /* Column */, lineNumbers))
        {
          // The hash-based line search runs only when the message has at most one position, or
          // when its first line in this file is the row's own line.
          if (!(filePositions?.Count > 1) || ((lineNumbers.Length != 0) && (lineNumbers.First() == lineNumber)))
          {
            int lineToGo;
            var resNav = SearchForLine(
                                  TargetLineHash_Cur
                                  , TargetLineHash_Prev
                                  , TargetLineHash_Next
                                  , out lineToGo
                                  );
            if ((resNav == true) && (lineToGo > 0))
            {
              ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(fileName, lineToGo - 1, 0/*Column*/, lineNumbers.Select(x => x + (lineToGo - 1 - lineNumber)).ToArray());
            }
            else
            {
              EvbenorHighlightWordTagger.HighlightLines(null, null);
            }
          }
        }
        DumpTestData();
      }
      catch (Exception exc)
      {
        Utility.ProcessInternalError(exc);
      }
    }

  } //class
} //namespace
