/*
 * Builds row-filter expressions for the error list grid from settings and toolbar state, and
 * applies them in two layers. ApplyGlobalFilters combines keyword, error-code, file-mask,
 * directory-mask and retired conditions into the full-table filter. It then calls ApplyUIFilters,
 * which combines level, false-alarm, analyzer, suppress-file and quick-filter conditions into the
 * bound-table filter, or uses a best-warnings filter in their place. Both layers remember their
 * last expression in fields and reapply only when it changes. UpdateToolstripButtons reads fields
 * that ApplyUIFilters sets to count messages per level. Public entry points re-invoke themselves
 * on the UI thread before touching controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.Suppression;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.UI.DynamicErrorList {
	public partial class DynamicErrorListControl : UserControl {
		/// <summary>
		/// Each entry in param pairs a suppress file with a selection flag, and only flagged
		/// entries are processed. Each processed entry advances the dialog by one step. A cancel
		/// request returns false partway through, and removals already done stay done.
		/// </summary>
		public bool RemoveMessagesForSelectedProjects(ProgressDialog dialog, object param) {
			try {
				DataBindingsDisconnect();
				var solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();

				// A param of any other type throws InvalidCastException here, and the
				// MessageBaseException handler below does not catch it.
				var commands = (List<Tuple<SuppressFilePath, bool>>)param;

				foreach (var suppressPath in commands
					.Where(item => item.Item2)
					.Select(item => item.Item1)) {

					if (dialog.CancelRequested) {
						return false;
					}

					var removalStatus = ProcessingEngine.RetiredMessageBase.RemoveProject(suppressPath.SuppressFileLocation);
					if (removalStatus) {
						// Count() counts every entry, flagged or not. With a two-entry list where
						// only the solution file is flagged, this is false and the per-project
						// branch runs instead.
						if (commands.Count() == 1 && solutionSuppressPaths.Any(solutionSuppressPath => string.Equals(solutionSuppressPath, suppressPath.SuppressFileLocation, EnvironmentUtils.OSDependentPathComparisonOption))) {
							// A solution-level suppress file that is the only entry moves every
							// retired row back in one call, and continue skips the per-project
							// loop after the progress step.
							_plogController.MoveAllRetiredRows(useSuppressedTable: false, resetSuppressedMessages: true);
							dialog.PerformProgress(1);
							continue;
						}

						// Retired messages are removed for every project associated with this
						// suppress file. When RemoveProject returns false, no rows change, but
						// progress still advances below.
						foreach (var association in suppressPath.AssociatedProjectsNames) {
							_plogController.RemoveRetiredMessagesForProject(association);
						}
					}

					dialog.PerformProgress(1);
				}

				return true;
			} catch (MessageBaseException ex) {
				// A message-base failure is shown to the user instead of being rethrown, and the
				// caller sees false.
				Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
				return false;
			}
		}

		/// <summary>
		/// Marshals to the grid's thread. It then empties the tables and the caches that map
		/// messages to suppress files, and resets the row selection and the log name.
		/// UpdateToolstripButtons runs after the tables are emptied, so it recounts against empty
		/// data. Exceptions go to ProcessInternalError and are not rethrown.
		/// </summary>
		public void ClearErrorList() {
			try {
				if (PVSErrorList.InvokeRequired) {
					PVSErrorList.Invoke(new Action(ClearErrorList));
				} else {
					Plog.ClearDataTables();
					Plog.ClearErrorInfosToSuppressPathsCache();
					SuppressionUtils.ClearPrimarySuppressFileCache();
					ClearDisplayedSuppressFilesMemoryCache();
					UpdateToolstripButtons();
					LastSelRow = 0;
					CurrentLogFile = string.Empty;
					PVSErrorList.StretchToControl();
				}
			} catch (Exception ex) {
				Utility.ProcessInternalError(ex);
			}
		}

		private void UpdateAnalysisGroupButtonsEnableability() {
			if (PVSErrorList.InvokeRequired) {
				PVSErrorList.Invoke(new Action(UpdateAnalysisGroupButtonsEnableability));
				return;
			}

			// Nothing changes while ProcessingStarted reports running, so the toolbar keeps
			// whatever state it already had.
			if (ProcessingStarted.IsRunning) {
				return;
			}
			
			bool bestWarningsEnabled = toolStripButtonShowBestWarnings.Checked;

			// An analyzer button with two disable settings stays enabled while either of them is
			// off. An analyzer with one setting needs just that one off. Best-warnings mode
			// disables every analyzer button regardless.
			toolStripButton_Gen.Enabled = (!SettingsManager.Instance.Settings.DisableGAAnalysis || !SettingsManager.Instance.Settings.DisableGAAnalysisCs) && !bestWarningsEnabled;
			toolStripButton_OP.Enabled = (!SettingsManager.Instance.Settings.DisableOPAnalysis || !SettingsManager.Instance.Settings.DisableOPAnalysisCs) && !bestWarningsEnabled;
			toolStripButton_64.Enabled = !SettingsManager.Instance.Settings.Disable64BitAnalysis && !bestWarningsEnabled;
			toolStripButton_CS.Enabled = !SettingsManager.Instance.Settings.DisableCSAnalysis && !bestWarningsEnabled;
			toolStripButton_MISRA.Enabled = !SettingsManager.Instance.Settings.DisableMISRAAnalysis && !bestWarningsEnabled;
			toolStripButton_AUTOSAR.Enabled = !SettingsManager.Instance.Settings.DisableAUTOSARAnalysis && !bestWarningsEnabled;
			toolStripButton_OWASP.Enabled = (!SettingsManager.Instance.Settings.DisableOWASPAnalysis || !SettingsManager.Instance.Settings.DisableOWASPAnalysisCs) && !bestWarningsEnabled;

			ToolStrip_Errors.Enabled = !bestWarningsEnabled;
			toolstrip_L1Warnings.Enabled = !bestWarningsEnabled;
			toolstrip_L2Warnings.Enabled = !bestWarningsEnabled;
			toolstrip_L3Warnings.Enabled = !bestWarningsEnabled;
			toolStripButton_ClearFilters.Enabled = !bestWarningsEnabled;
			toolStripButton_Filters.Enabled = !bestWarningsEnabled;

			// On entering best-warnings mode, checked states are saved once and then forced to
			// levels 1 to 3 with only the general analyzer. On leaving, the saved states are
			// restored. Otherwise, only buttons for analyses disabled in settings are unchecked.
			if (bestWarningsEnabled) {
				// An empty dictionary means the states have not been saved yet. This keeps
				// repeated calls in best-warnings mode from overwriting the saved user states with
				// the forced ones.
				if (savedButtonChecked.Count == 0) {
					foreach (ToolStripButton button in _checkedStatePreservedToolstripButtons) {
						savedButtonChecked[button] = button.Checked;
					}
					foreach (var button in _checkedStatePreservedToolstripMLButtons) {
						savedButtonChecked[button] = button.Checked;
					}
				}

				ToolStrip_Errors.Checked = false;
				toolstrip_L1Warnings.Checked = true;
				toolstrip_L2Warnings.Checked = true;
				toolstrip_L3Warnings.Checked = true;
				// The level buttons are repainted after their Checked values change.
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
			} else if(savedButtonChecked.Count > 0) {
				// Restoring looks each button up by key, so both button lists must hold the same
				// items they held when the states were saved, or the lookup throws.
				foreach (ToolStripButton button in _checkedStatePreservedToolstripButtons) {
					button.Checked = savedButtonChecked[button];
				}

				foreach (var button in _checkedStatePreservedToolstripMLButtons) {
					button.Checked = savedButtonChecked[button];
				}

				toolstrip_L1Warnings.UpdateColorTheme();
				toolstrip_L2Warnings.UpdateColorTheme();
				toolstrip_L3Warnings.UpdateColorTheme();
				// Clearing the dictionary lets the next entry into best-warnings mode save fresh
				// states.
				savedButtonChecked.Clear();
			} else {
				if (SettingsManager.Instance.Settings.Disable64BitAnalysis) {
					toolStripButton_64.Checked = false;
				}
				// The two-setting analyzers are unchecked only when both settings are disabled,
				// which matches the Enabled rule above. An unchecked button drops its analyzer
				// code from ComposeAnalyzersFilter.
				if (SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs) {
					toolStripButton_Gen.Checked = false;
				}
				if (SettingsManager.Instance.Settings.DisableCSAnalysis) {
					toolStripButton_CS.Checked = false;
				}
				if (SettingsManager.Instance.Settings.DisableMISRAAnalysis) {
					toolStripButton_MISRA.Checked = false;
				}
				if (SettingsManager.Instance.Settings.DisableAUTOSARAnalysis) {
					toolStripButton_AUTOSAR.Checked = false;
				}
				if (SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs) {
					toolStripButton_OWASP.Checked = false;
				}
				if (SettingsManager.Instance.Settings.DisableOPAnalysis && SettingsManager.Instance.Settings.DisableOPAnalysisCs) {
					toolStripButton_OP.Checked = false;
				}
			}
		}
		
		/// <summary>
		/// In best-warnings mode, both the text boxes and the stored QFilter values are cleared, so
		/// ComposeQuickFilters returns an empty string. There is no Invoke check here, and
		/// RefreshErrorList calls it only after marshaling to the UI thread.
		/// </summary>
		private void UpdateQuickFiltersEnableability() {
			var bestWarningsEnabled = toolStripButtonShowBestWarnings.Checked;
			if (bestWarningsEnabled) {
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
			QF_Codes.Enabled = !bestWarningsEnabled;
			QF_CWE.Enabled = !bestWarningsEnabled;
			QF_SAST.Enabled = !bestWarningsEnabled;
			QF_Messages.Enabled = !bestWarningsEnabled;
			QF_Projects.Enabled = !bestWarningsEnabled;
			QF_Files.Enabled = !bestWarningsEnabled;
		}
		
		public void UpdateButtonTips() {
			try {
				if (PVSToolStrip.InvokeRequired) {
					PVSToolStrip.Invoke(new Action(UpdateButtonTips));
				} else {
					// The reported key bindings are appended to the tooltips in parentheses. A
					// null or empty binding leaves the plain caption.
					string keyBindingTextNext = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputNavigateToNext);
					string keyBindingTextPrevious = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputNavigateToPrevious);
					
					if(!string.IsNullOrEmpty(keyBindingTextNext)) {
						toolStripButton_NextMsg.ToolTipText = "Go to Next Message (" + keyBindingTextNext + ")";
					} else {
						toolStripButton_NextMsg.ToolTipText = "Go to Next Message";
					}
					
					if(!string.IsNullOrEmpty(keyBindingTextPrevious)) {
						toolStripButton_PrevMsg.ToolTipText = "Go to Previous Message (" + keyBindingTextPrevious + ")";
					} else {
						toolStripButton_PrevMsg.ToolTipText = "Go to Previous Message";
					}
				}
			}
			catch (Exception ex) {
				Utility.ProcessInternalError(ex);
			}
		}

		/// <summary>
		/// Sets Enabled on every toolbar item alike.
		/// </summary>
		void ToolStripEnable(bool enable) {
			if (InvokeRequired) {
				Invoke(new Action<bool>(ToolStripEnable), new object[] { enable });
			} else {
				foreach (var toolItem in PVSToolStrip.Items) {
					((ToolStripItem)toolItem).Enabled = enable;
				}
				// A blanket enable would also enable buttons for disabled analyses, and would
				// enable filters during best-warnings mode. The analysis rules are therefore
				// reapplied, except while processing is running, because that method returns early
				// then.
				if (enable) {
					UpdateAnalysisGroupButtonsEnableability();
				}
			}
		}

		/// <summary>
		/// Maps a depth choice to the level buttons, always unchecking the fails button, and then
		/// refreshes. Preserve_Current_Levels and unknown values return without a refresh.
		/// </summary>
		public void SetIncrementalAnalysisDepth(IncrementalDepthLevels DepthLevel) {
			if (InvokeRequired) {
				Invoke(new Action<IncrementalDepthLevels>(SetIncrementalAnalysisDepth), new object[] { DepthLevel });
				return;
			}
			switch (DepthLevel) {
				case IncrementalDepthLevels.Preserve_Current_Levels:
					return;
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
			RefreshErrorList();
		}

		/// <summary>
		/// Recomputes the count shown on each level button and the false-alarm label. It reads
		/// fields set by ApplyUIFilters, so it reflects the most recently composed filters.
		/// </summary>
		void UpdateToolstripButtons() {
			if (this.InvokeRequired) {
				this.Invoke(new Action(UpdateToolstripButtons));
			} 
			else {
				// common sql strings
				string sqlStr1_DisableOnLevels = string.Empty;
				string sqlStr2 = string.Empty;
				string and_str2 = string.Empty;

				if (!String.IsNullOrEmpty(_uiNoFAandLevelsExpression)) {
					// _uiNoFAandLevelsExpression holds only the analyzer and quick-filter groups.
					// Because of that, each level count ignores whether its own level button is
					// checked.
					sqlStr1_DisableOnLevels = and_token;
				}

				if (!string.IsNullOrEmpty(sqlStr4_FalseAlarms)) {
					and_str2 = ")";
					sqlStr2 = " AND (";
				}

				// With both parts set, common_filter is and_token + UI expression + " AND (" +
				// false-alarm condition + ")". That part is appended, for example, after "(Level =
				// 1)".
				string common_filter = sqlStr1_DisableOnLevels + _uiNoFAandLevelsExpression + sqlStr2 + sqlStr4_FalseAlarms + and_str2;

				// counting messages
				string error_number_sql = "Count(Level)";
				string falseAlarms_number_sql = "Count(FalseAlarm)";

				string bestWarningsFilter = string.Empty;
				if (toolStripButtonShowBestWarnings.Checked && !string.IsNullOrEmpty(sqlBestWarnings)) {
					bestWarningsFilter += and_token + sqlBestWarnings;
				}

				string retiredFilter = string.Empty;
				// sqlDisplayedSuppressFilesFilter keeps the last non-blank value composed in
				// ApplyUIFilters. It is added only while retired rows are shown in the same table.
				if (!Plog.RetiredMessagesAreSeparated && !string.IsNullOrWhiteSpace(sqlDisplayedSuppressFilesFilter)) {
					retiredFilter += " AND ( " + sqlDisplayedSuppressFilesFilter + " )";
				}

				int errorsCount = 0, levelFilter1 = 0, levelFilter2 = 0, levelFilter3 = 0, falseAlarmsCount = 0;

				// In best-warnings mode, the fails and false-alarm counts stay 0. The
				// best-warnings condition is added only to the level counts.
				if (string.IsNullOrEmpty(bestWarningsFilter)) {
					errorsCount = _plogController.CalculateMessageCount(error_number_sql, "(Level = 0)" + common_filter);
				}
				levelFilter1 = _plogController.CalculateMessageCount(error_number_sql, "(Level = 1)" + common_filter + bestWarningsFilter + retiredFilter);
				levelFilter2 = _plogController.CalculateMessageCount(error_number_sql, "(Level = 2)" + common_filter + bestWarningsFilter + retiredFilter);
				levelFilter3 = _plogController.CalculateMessageCount(error_number_sql, "(Level = 3)" + common_filter + bestWarningsFilter + retiredFilter);
				if (string.IsNullOrEmpty(bestWarningsFilter)) {
					// The false-alarm count uses the UI expression but not the false-alarm
					// condition itself, which would exclude every row being counted.
					falseAlarmsCount = _plogController.CalculateMessageCount(falseAlarms_number_sql, "FalseAlarm = 'true'" + sqlStr1_DisableOnLevels + _uiNoFAandLevelsExpression);
				}

				ToolStrip_Errors.Text = string.Format("Fails: {0}", errorsCount);
				toolstrip_L1Warnings.Text = string.Format(Resources.ButtonTextL1 + " {0}", levelFilter1);
				toolstrip_L2Warnings.Text = string.Format(Resources.ButtonTextL2 + " {0}", levelFilter2);
				toolstrip_L3Warnings.Text = string.Format(Resources.ButtonTextL3 + " {0}", levelFilter3);
				toolStripLabelFalseAlarms.Text = string.Format("FA:{0}", falseAlarmsCount);
				// The false-alarm label and its separator are visible only when false alarms are
				// enabled in settings.
				toolStripLabelFalseAlarms.Visible = toolStripSeparator_FalseAlarms.Visible = SettingsManager.Instance.Settings.FalseAlarmsEnabled;
			}
		}

		public int ComputeNumberOfRetiredRows() {
			// Only the retired condition is passed as the filter for this count.
			return _plogController.CalculateMessageCount("Count(Analyzer)", "(Retired = 'true')");
		}

		public void RefreshErrorList() {
			if (this.InvokeRequired) {
				this.Invoke(new Action(() => RefreshErrorList()));
			} else {
				// Button states are updated first. In best-warnings mode they force checked states
				// and clear the quick filters, and the filter composers read both.
				UpdateAnalysisGroupButtonsEnableability();
				UpdateQuickFiltersEnableability();
				ApplyGlobalFilters();
				RefreshButtonAndColumnVisibility();
			}
		}

		/// <summary>
		/// Every non-empty keyword becomes a NOT LIKE condition on Message, and the conditions are
		/// joined by and_token. For example, ["a","b"] gives "(Message NOT LIKE '*a*')", and_token,
		/// "(Message NOT LIKE '*b*')". No keywords gives an empty string.
		/// </summary>
		string ComposeKeywordFilter() {
			var filter = string.Empty;
			string[] arFilters = SettingsManager.Instance.Settings.Filters;

			for (int i = 0; i < arFilters.Length; i++) {
				var stFilter = arFilters[i];
				if (!string.IsNullOrEmpty(arFilters[i])) {
					var escaped = DataTableUtils.EscapeLikeExpression(stFilter);
					filter += $"(Message NOT LIKE '*{escaped}*')";
					filter += and_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				// The token is appended after every condition, so the trailing one is cut off
				// here.
				filter = filter.Remove(filter.Length - and_token.Length, and_token.Length); //remove and
			}
			return filter;
		}

		/// <summary>
		/// Array position is the level value: fails is 0, L1 to L3 are 1 to 3, and position 4 is
		/// always included for rows without a level. With only L1 checked, the result is "Level =
		/// '1'", or_token, "Level = '4'".
		/// </summary>
		string ComposeLevelsFilter() {
			var filter = string.Empty;
			bool[] checkedLevels = { ToolStrip_Errors.Checked, toolstrip_L1Warnings.Checked, toolstrip_L2Warnings.Checked, toolstrip_L3Warnings.Checked, true /* no levels */ };
			for (int i = 0; i < checkedLevels.Length; i++) {
				bool item = checkedLevels[i];
				string eq = " = ";
				if (item) {
					filter += $"Level{eq}'{i}'";
					filter += or_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				filter = filter.Remove(filter.Length - or_token.Length, or_token.Length); // remove last or
			}
			if (string.IsNullOrEmpty(filter)) {
				filter += "Level NOT IN (0, 1, 2, 3, 4)";
			}
			return filter;
		}

		/// <summary>
		/// Turns the space-separated list of disabled codes into a NOT IN list. For example, "A1 B2
		/// " is trimmed to "A1 B2" and becomes "ErrorCode NOT IN ('A1', 'B2')". A null or blank
		/// setting yields an empty string.
		/// </summary>
		string ComposeDetectableErrorsFilter() {
			string filter = string.Empty;
			var detectableErrors = SettingsManager.Instance.Settings.DisableDetectableErrors;
			if (detectableErrors != null && !string.IsNullOrEmpty(detectableErrors.Trim())) {
				var sep = "', '";
				// ensure we don't have double separators
				detectableErrors = detectableErrors.TrimEnd(new char[] { ' ' });
				detectableErrors = detectableErrors.Replace(" ", sep);
				filter = "ErrorCode NOT IN ('" + detectableErrors + "')";
			}
			return filter;
		}

		/// <summary>
		/// With false alarms disabled, rows marked FalseAlarm 'true' are hidden. The result is also
		/// stored in sqlStr4_FalseAlarms for the counts.
		/// </summary>
		string ComposeFalseAlarmsFilter() {
			string filter = string.Empty;

			if (!SettingsManager.Instance.Settings.FalseAlarmsEnabled) {
				filter = "FalseAlarm <> 'true'";
			}
			return filter;
		}

		string ComposeAnalyzersFilter() {
			var filter = string.Empty;
			// This array and analyzerCodesOfButtons are parallel, so a flag at position i selects
			// code i of the other array. Codes -1 and 0 are always included, code 2 never, and
			// code 3 does not appear at all. Adding a button means editing both arrays in the same
			// place.
			bool[] checkedAnalyzers = {
				true, true /* no analyzers */, toolStripButton_64.Checked, false /* other */,
				toolStripButton_Gen.Checked, toolStripButton_OP.Checked, toolStripButton_CS.Checked, toolStripButton_MISRA.Checked,
				toolStripButton_AUTOSAR.Checked, toolStripButton_OWASP.Checked
			};
			int[] analyzerCodesOfButtons = {
				-1, 0, 1, 2, 4, 5, 6, 7, 8, 9
			};
			for (int i = 0; i < checkedAnalyzers.Length; i++) {
				bool item = checkedAnalyzers[i];
				string eq = " = ";
				if (item) {
					// For example, with only the 64-bit and general buttons checked, the result is
					// Analyzer = '-1', '0', '1' and '4', joined by or_token.
					filter += $"Analyzer{eq}'{analyzerCodesOfButtons[i]}'";
					filter += or_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				filter = filter.Remove(filter.Length - or_token.Length, or_token.Length); // remove last " or "
			}
			if (string.IsNullOrEmpty(filter)) {
				filter += "Analyzer NOT IN (1, 2, 4, 5)";
			}
			return filter;
		}

		/// <summary>
		/// Single quotes are doubled and '[' is bracketed so the mask is literal inside the LIKE
		/// pattern. Masks for which IsWildCardPattern returns true are skipped here. Other masks
		/// get no added '*' and are matched against the whole ShortFile value, so "a.cpp" gives
		/// "ShortFile NOT LIKE 'a.cpp'".
		/// </summary>
		string ComposeFileMasksFilter() {
			var filter = string.Empty;
			for (int i = 0; i < SettingsManager.Instance.Settings.FileMasks.Length; i++) {
				var filemask = SettingsManager.Instance.Settings.FileMasks[i];
				filemask = filemask.Replace("'", "''").Replace("[", "[[]");
				if (!string.IsNullOrEmpty(filemask) && !SettingsUtils.IsWildCardPattern(filemask)) {
					filter += $"ShortFile NOT LIKE '{filemask}'";
					filter += and_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				filter = filter.Remove(filter.Length - and_token.Length, and_token.Length); // remove las " and "
			}
			return filter;
		}

		// Composes a LIKE condition for a file path column, matching both '/' and '\'
		// separators against both the normalized and backslash forms of the path.
		// The combination for positive filters is OR (any match),
		// for negative filters (NOT LIKE) the combination is AND (no match).
		static string BuildFilePathLikeCondition(string columnName, string comparisonOperator, string rawPath) {
			string rawEscaped = DataTableUtils.EscapeLikeExpression(rawPath);
			// Escaping is done once, before the separator swap, so both forms share it. If
			// escaping leaves "src/a" unchanged, "NOT LIKE" gives "(File NOT LIKE '*src/a*'",
			// and_token, "File NOT LIKE '*src\a*')".
			string normalized = rawEscaped.Replace('\\', '/');
			string backslashed = rawEscaped.Replace('/', '\\');

			string conditionForm1 = $"{columnName} {comparisonOperator} '*{normalized}*'";
			string conditionForm2 = $"{columnName} {comparisonOperator} '*{backslashed}*'";
			// The operator is searched for "NOT" without regard to case. A negated test must fail
			// both separator forms to exclude a row, while a positive test needs only one form to
			// match.
			string combinator = comparisonOperator.IndexOf("NOT", StringComparison.OrdinalIgnoreCase) >= 0 ? and_token : or_token;

			return "(" + conditionForm1 + combinator + conditionForm2 + ")";
		}

		string ComposeDirMasksFilter() {
			var filter = string.Empty;

			// Files may be listed relative to this root. When the root is empty, only absolute
			// masks are used.
			string relativePathsRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(
				ProcessingEngine.PluginInstance.GetProjectGroupFilename(),
				SettingsManager.Instance.Settings,
				ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(),
				isExplicitlySetSourceTreeRoot: false);
			bool hasSourceTreeRootForRelativeConsideration = !string.IsNullOrEmpty(relativePathsRoot);

			for (int i = 0; i < SettingsManager.Instance.Settings.PathMasks.Length; i++) {
				// Leading and trailing '*' are stripped because BuildFilePathLikeCondition adds
				// its own wildcards. Null masks become null through ?. and are skipped.
				var absoluteMask = SettingsManager.Instance.Settings.PathMasks[i]?.Trim(new char[] { '*' });
				if (!string.IsNullOrEmpty(absoluteMask) && !SettingsUtils.IsWildCardPattern(absoluteMask)) {

					// When the mask shares a common path with the root, a second exclusion on its
					// relative form is added. Rows are then excluded whether File holds the
					// absolute or the relative path.
					if (hasSourceTreeRootForRelativeConsideration && !String.IsNullOrEmpty(PathUtils.GetCommonPath(absoluteMask, relativePathsRoot, moreStrictAnalysis: false))) {
						var relativeMask = PathUtils.TransformPathToRelative(absoluteMask, relativePathsRoot, allowEscapingWithDotPathLookup: true);
						filter += BuildFilePathLikeCondition("File", "NOT LIKE", relativeMask) + and_token;
					}

					filter += BuildFilePathLikeCondition("File", "NOT LIKE", absoluteMask);
					filter += and_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				filter = filter.Remove(filter.Length - and_token.Length, and_token.Length); // remove last " and "
			}
			return filter;
		}

		/// <summary>
		/// Every non-empty quick-filter box adds one condition, and the conditions are joined by
		/// and_token, so a row must satisfy all of them. Whatever RevertLikeExpression returns for
		/// the entered text is placed before LIKE, and the text itself is escaped and wrapped in
		/// '*'.
		/// </summary>
		string ComposeQuickFilters() {
			string filter = string.Empty;

			string codeFilter = string.Empty, messageFilter = string.Empty, fileFilter = string.Empty, projectFilter = string.Empty,
				cweFilter = string.Empty, sastFilter = string.Empty;

			if (!string.IsNullOrEmpty(QFilterCodes)) {
				codeFilter = "ErrorCode " + DataTableUtils.RevertLikeExpression(QFilterCodes) + " LIKE '*" +
										DataTableUtils.EscapeLikeExpression(QFilterCodes) + "*'";
			}
			if (!string.IsNullOrEmpty(QFilterMessages)) {
				messageFilter = "Message " + DataTableUtils.RevertLikeExpression(QFilterMessages) + " LIKE '*" +
										DataTableUtils.EscapeLikeExpression(QFilterMessages) + "*'";
			}

			if (!string.IsNullOrEmpty(QFilterFiles)) {
				// Pass the user-entered value through escaping and match
				// either '/' or '\' as the path separator.
				var pathOperator = DataTableUtils.RevertLikeExpression(QFilterFiles);
				// A space follows the prefix only when the prefix is non-empty. This keeps "LIKE"
				// clean, and it decides whether BuildFilePathLikeCondition joins the two path
				// forms with AND or OR.
				var comparison = (string.IsNullOrEmpty(pathOperator) ? string.Empty : pathOperator + " ") + "LIKE";
				fileFilter = BuildFilePathLikeCondition("File", comparison, QFilterFiles);
			}

			if (!string.IsNullOrEmpty(QFilterProjects)) {
				projectFilter = "Project " + DataTableUtils.RevertLikeExpression(QFilterProjects) + " LIKE '*" +
										DataTableUtils.EscapeLikeExpression(QFilterProjects) + "*'";
			}

			if (!string.IsNullOrEmpty(QFilterCWE)) {
				cweFilter = "CWECode " + DataTableUtils.RevertLikeExpression(QFilterCWE) + " LIKE '*" +
										DataTableUtils.EscapeLikeExpression(QFilterCWE) + "*'";
			}

			if (!string.IsNullOrEmpty(QFilterSAST)) {
				sastFilter = "SAST " + DataTableUtils.RevertLikeExpression(QFilterSAST) + " LIKE '*" +
										DataTableUtils.EscapeLikeExpression(QFilterSAST) + "*'";
			}

			var toCheck = new string[] { codeFilter, messageFilter, fileFilter, projectFilter, cweFilter, sastFilter };
			for (int i = 0; i < toCheck.Length; i++) {
				var item = toCheck[i];
				if (!string.IsNullOrEmpty(toCheck[i])) {
					filter += item;
					filter += and_token;
				}
			}
			if (!string.IsNullOrEmpty(filter)) {
				filter = filter.Remove(filter.Length - and_token.Length, and_token.Length); // remove trailing "and"
			}

			return filter;
		}

		/// <summary>
		/// When the mode is off, the view status is updated and an empty string is returned. When
		/// it is on, BestWarningsManager is given the bound table's messages and called with 10,
		/// and its picks are turned into a filter.
		/// </summary>
		string ComposeBestWarningsFilters() {
			bool isBestWarningEnabled = toolStripButtonShowBestWarnings.Checked;
			if (false == isBestWarningEnabled) {
				_plogController.UpdateViewStatus();
				return string.Empty;
			}

			BestWarningsManager warningManager = new BestWarningsManager(_plogController.GetBindedTableMessages(true));
			List<ErrorInfo> filtered = warningManager.GetBestWarnings(10);
			// With no picks, a single notice replaces the list. ApplyUIFilters then receives an
			// empty string and falls back to the normal filter groups.
			if (0 == filtered.Count) {
				// nothing left?
				_plogController.ShowOnlyOneMessage(Resources.BestWarnignsNoBestWarnings);
				return string.Empty;
			}

			return GetBestWarningFilter(filtered);
		}

		/// <summary>
		/// Retired rows are hidden in the full table only while they are kept separately.
		/// </summary>
		string ComposeRetiredFilters() {
			string filter = string.Empty;
			if (_plogController.RetiredMessagesAreSeparated) {
				filter = "Retired <> 'true'";
			}
			return filter;
		}

		/// <summary>
		/// This filter applies only when retired rows share the table, some exist, and the
		/// suppress-file menu has entries. Non-retired rows always pass. A retired row passes only
		/// if its SuppressFilesContainingMessage holds the hash of an enabled entry's key, so two
		/// enabled keys give three OR-joined alternatives.
		/// </summary>
		string ComposeDisplayedSuppressFilesFilter() {
			if (this.Plog.RetiredMessagesAreSeparated ||
				this.Plog.RetiredMessagesCount == 0 ||
				this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Count == 0) {
				return string.Empty;
			}

			string actualFilter = "Retired <> 'true'";

			var enabledFilterValues = toolStripButtonOpenDisplayedSuppressFiles_ActualItmes
				.Where(e => e.Value)
				.Select(e => e.Key);

			// With no entry enabled, every retired row is hidden.
			if (!enabledFilterValues.Any()) {
				return actualFilter;
			}

			StringBuilder filterFromCurrentRow = new StringBuilder();
			filterFromCurrentRow.Append(actualFilter).Append(or_token);
			foreach (var infoBaseHash in enabledFilterValues) {
				filterFromCurrentRow.Append("SuppressFilesContainingMessage");
				filterFromCurrentRow.Append(" LIKE '*");
				filterFromCurrentRow.Append(PlogController.GetUnsignedHashCodeFromString(infoBaseHash));
				filterFromCurrentRow.Append("*'");
				filterFromCurrentRow.Append(or_token);
			}
			// The base condition is always appended, so this index is positive and only the last
			// or_token is cut off.
			int wrongFilterPart = filterFromCurrentRow.Length - or_token.Length;
			if (wrongFilterPart > 0) {
				filterFromCurrentRow = filterFromCurrentRow.Remove(wrongFilterPart, or_token.Length);
			}
			return filterFromCurrentRow.ToString();
		}

		/// <summary>
		/// Each non-empty group is wrapped in parentheses before being joined by and_token, so OR
		/// chains inside a group cannot merge with the AND between groups. Null or empty groups are
		/// skipped, and all-empty input gives an empty string.
		/// </summary>
		string UniteFilterGroups(string[] filterGroups) {
			string content = string.Empty;
			for (int i = 0; i < filterGroups.Length; i++) {
				if (!string.IsNullOrEmpty(filterGroups[i])) {
					content += "(" + filterGroups[i] + ")";
					content += and_token;
				}
			}
			if (!string.IsNullOrEmpty(content)) {
				content = content.Remove(content.Length - and_token.Length, and_token.Length);
			}
			return content;
		}

		void ApplyUIFilters() {
			try {
				string sqlStr1_DisableOnLevels = ComposeLevelsFilter(); //levels
				sqlStr4_FalseAlarms = ComposeFalseAlarmsFilter(); //false alarms
				string sqlStr1_filterAnalyzers = ComposeAnalyzersFilter(); //analyzers

				// The field is updated only when the new value is not blank, so it keeps the last
				// non-blank value.
				string sqlDisplayedSuppressFilesFilterLocal = ComposeDisplayedSuppressFilesFilter();
				if (!string.IsNullOrWhiteSpace(sqlDisplayedSuppressFilesFilterLocal)) {
					this.sqlDisplayedSuppressFilesFilter = sqlDisplayedSuppressFilesFilterLocal;
				}

				string sqlStr5 = ComposeQuickFilters(); //quick filters

				string filterString = string.Empty;

				// Compose quick sql for warnings by query
				sqlBestWarnings = ComposeBestWarningsFilters();
				// A best-warnings filter replaces every other UI group rather than adding to them.
				if (!string.IsNullOrEmpty(sqlBestWarnings)) {
					filterString += sqlBestWarnings;
				} else {
					//unite all
					string[] filterGroups = { sqlStr1_DisableOnLevels, sqlStr4_FalseAlarms, sqlStr1_filterAnalyzers, sqlDisplayedSuppressFilesFilterLocal, sqlStr5 };
					filterString += UniteFilterGroups(filterGroups);
				}

				//save filters for checking by ui
				string[] filtersState = { sqlStr1_filterAnalyzers, sqlStr5 };
				string fullFilter = UniteFilterGroups(filtersState);

				// The grid filter is reapplied only when the composed text or the kept expression
				// changed. ApplyGlobalFilters clears _previousUIFiltersState to force this path
				// after a global change.
				if (!string.Equals(_previousUIFiltersState, filterString) ||
					!_uiNoFAandLevelsExpression.Equals(fullFilter)) {
					_uiNoFAandLevelsExpression = fullFilter;
					_previousUIFiltersState = filterString;

					// Reset grid row selection (otherwise glitch may arise)
					PVSErrorList.Selection.ResetSelection(false);

					// Apply filter to data table (otherwise no filter is applied)
					if (false == _plogController.SetBindedTableFilter(filterString)) {
						// A failed filter set returns before counts, linked controls and row sizes
						// are updated.
						return;
					}
				}
				UpdateToolstripButtons();

				// Reset grid linked controls
				PVSErrorList.ClearLinkedControls();

				// Resize rows in the grid
				// force to recalculate the size of the grid rows
				PVSErrorList.AutoSizeVisibleRows();

				PVSErrorList.StretchToControl();
			}
			catch (Exception ex) {
				Utility.ProcessInternalError(ex);
			}
		}

		/// <summary>
		/// Composes the full-table filter from settings, resets it only when the text changed, and
		/// then always runs ApplyUIFilters on top of it.
		/// </summary>
		void ApplyGlobalFilters() {
			try {
				// Compose sql for keywords
				string keywordQuery = ComposeKeywordFilter();

				// Compose sql for disabled error codes
				string sqlStr3 = ComposeDetectableErrorsFilter();

				//filter file masks
				string fileMasksQuery = ComposeFileMasksFilter();
				//filter dir masks
				string directoryMasksFilter = ComposeDirMasksFilter();

				string retiredFilter = ComposeRetiredFilters();

				//compose resulting filter for datatable
				string filterString = string.Empty;

				if (!string.IsNullOrEmpty(keywordQuery)) {
					// The keyword conditions stay outside parentheses and are joined to the
					// grouped part by and_token.
					filterString = keywordQuery + and_token;
				}

				string[] filterGroups = { sqlStr3, fileMasksQuery, directoryMasksFilter, retiredFilter };
				filterString += UniteFilterGroups(filterGroups);

				if (!string.Equals(_previousGlobalFilterState, filterString)) {
					// The bindings are dropped around the full-table filter change and restored
					// right after.
					DataBindingsDisconnect();
					_plogController.SetFullTableFilter(filterString);
					DataBindingReConnect();
					_previousGlobalFilterState = filterString;
					// Clearing the saved UI state makes ApplyUIFilters reapply the bound filter
					// even when its own text is unchanged.
					_previousUIFiltersState = null; // invalidate previous state to force apply
				}

				ApplyUIFilters();
			}
			catch (Exception ex) {
				Utility.ProcessInternalError(ex);
			}
		}

		public void UpdateTrayNotification() // it must call ONLY from UI THREAD
		{
			// Nothing is shown when exactly one row is visible and a renew message is present.
			if (VisibleRowsCount == 1 && _plogController.RenewMessageIsPresent) return;

			string message = string.Empty;

			if (VisibleRowsCount == 1) {
				message = Resources.NominalCaption + ' ' + Resources.NewMessagesInPVSWindow_one;
			} else {
				message = Resources.NominalCaption + ' ' + string.Format(Resources.NewMessagesInPVSWindow, VisibleRowsCount);
			}

			List<ErrorInfo> dataLines = _plogController.GetMessages(true);
			// The notification is suppressed only when level-0 messages exist and no other level
			// does. An empty message list still triggers it, passing 10000 to ShowNotification.
			bool errorExist = dataLines.Exists(err => err.Level == 0);
			bool warningExist = dataLines.Exists(err => err.Level != 0);
			if (!errorExist || warningExist) {
				tray_EVBENOR.ShowNotification(message, Resources.PVSTrayMessage, 10000);
			}

		}

		public bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo) {
			// Line matching is delegated unchanged to the plugin, which also sets lineToGo.
			return ProcessingEngine.PluginInstance.SearchForLine(TargetLineHash_Cur, TargetLineHash_Prev, TargetLineHash_Next, out lineToGo);
		}
	}
}
