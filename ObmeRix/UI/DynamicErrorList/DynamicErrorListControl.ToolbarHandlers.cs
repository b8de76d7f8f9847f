using EnvDTE;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
	{
        #region Button Toolbuttons_ErrorList Handlers

        /// <summary>
        /// Returns how many distinct messages were marked. The isSuppress parameter is overwritten
        /// by each call into the retired message base, so its final value decides whether displayed
        /// suppress-file paths are added or removed. Writes go only to selectedSuppressFilesPaths
        /// when useOnlyPrimarySuppressFilesPaths is set and that list is not null; otherwise each
        /// project's full set of suppress paths is used.
        /// </summary>
        private int ProcessSelectedMessages(object[] sel_rows, bool isSuppress, out bool hasSpecialDiagnosticWithoutPositions, bool useOnlyPrimarySuppressFilesPaths = false, IEnumerable<string> selectedSuppressFilesPaths = null)
		{
			// Starts true and becomes false once any message arrives with a blank project name; a
			// single warning is then shown after saving.
			bool IsFoundSuppressionBase = true;
			// isContainsFalseAlarms flips at most once, and isMessageShown keeps the budget notice
			// to one per call however many messages are processed.
			bool isContainsFalseAlarms = false;
			bool isMessageShown = false;
            IList<Tuple<DataRow, ErrorInfo>> undiscoveredSuppressFiles;
			// A message listed under several projects sits under each project key, so it can be
			// processed more than once; messages with no project at all come back in
			// undiscoveredSuppressFiles.
			var sortedSelectedErrorInfoWithRows = SortRowsByProject(sel_rows, out undiscoveredSuppressFiles, out hasSpecialDiagnosticWithoutPositions);
			List<ErrorInfo> markedMessages = new List<ErrorInfo>();
			// Messages that not suppressed in any primary suppress files and
			// can mark as suppressed after filtering by selectedSuppressFilesPaths
			HashSet<ErrorInfo> potentialNotSuppressedInAnyPrimarySuppressFileMessages = new HashSet<ErrorInfo>();
			// Passed as the third argument to both primary-file calls, so those calls receive
			// false there whatever useOnlyPrimarySuppressFilesPaths holds.
			const bool useOnlyPrimarySuppressFilesPathsFake = false;
			// Captures and changes the outer flags, markedMessages and isSuppress. Because
			// isSuppress is reassigned from each call's return value, the value handed in for the
			// next message is the result of the previous one.
			void ProcessErrorInfo(ErrorInfo errorInfo, IEnumerable<string> suppressFilesPaths, string projectName)
			{ 
				// A message that already has a task gets an information box and is skipped
				// entirely, so it is not counted or saved.
				if (TaskEditorHelper.TaskAlreadyExists(errorInfo))
				{
					Utility.InformationMessage(Resources.TaskAlreadyExist);
				}
				else
				{
					// A blank project name only raises the warning flag; the message is still
					// processed.
					if (string.IsNullOrWhiteSpace(projectName))
					{
						IsFoundSuppressionBase = false;
					}
					// Передаём данные по имени проекта.
					ProcessingEngine.PluginInstance.SetError(errorInfo);
					// The && stops IsFalseAlarmSuppressUndesirable from being queried again once
					// one false alarm has been found.
					if (!isContainsFalseAlarms && ProcessingEngine.PluginInstance.IsFalseAlarmSuppressUndesirable(errorInfo))
					{
						isContainsFalseAlarms = true;
					}
					ErrorInfo markedMessage;
					bool isOneMessage;
                    bool isSpecialMessage;

                    // Filled by the retired base call and read below to choose the medium-level
                    // budget notice.
                    bool WasMediumLevel; //Если какое-то сообщение имело medium уровень
					// Передаём данные по имени файла, строке кода
					// Помечаем сообщения как подавленные или нет
					if (useOnlyPrimarySuppressFilesPaths && selectedSuppressFilesPaths != null)
					{
						// Writes only into the selected primary suppress files; the out values
						// feed the notice and result logic below.
						isSuppress = ProcessingEngine.RetiredMessageBase.AddOrRemoveRetiredMessageinPrimarySuppressFiles(errorInfo, isSuppress, useOnlyPrimarySuppressFilesPathsFake, selectedSuppressFilesPaths, out markedMessage, out isOneMessage, out isSpecialMessage, out WasMediumLevel);

						// If messages suppressed only in non-primary suppress files, 
						// then, if we suppression it, mark as suppressed in primary suppress files also.

						var suppressFilesPathsNotContainingMessage = suppressFilesPaths.Except(selectedSuppressFilesPaths, EnvironmentUtils.OSDependentPathComparer);
						// Keeps just those non-selected paths that the message's
						// ContainesSuppressFilePath reports, so the result is the set of
						// non-selected files that hold this message.
						var suppressFilesNotContainingMessage = suppressFilesPathsNotContainingMessage.Where(errorInfo.ContainesSuppressFilePath, EnvironmentUtils.OSDependentPathComparer);

                        // True when the message is already recorded in at least one file outside
                        // the selection.
                        bool isSuppresedNotPrimary = suppressFilesNotContainingMessage.Any();
                        // When the result is "suppressed" and the message also lives in a
                        // non-selected file, the message is written again with true. That
                        // overwrites markedMessage, isOneMessage and isSpecialMessage, but keeps
                        // the earlier WasMediumLevel.
                        if (isSuppress && isSuppresedNotPrimary)
						{
							ProcessingEngine.RetiredMessageBase.AddOrRemoveRetiredMessageinPrimarySuppressFiles(errorInfo, true, useOnlyPrimarySuppressFilesPathsFake, selectedSuppressFilesPaths, out markedMessage, out isOneMessage, out isSpecialMessage, out _);
						}
						else if (!isSuppress)
						{
							// After an unsuppress, messages marked as Base are kept for the check
							// at the end of the method.
							if (errorInfo.RetiredPreprocessor == EvbenorReportsLibrary.AnalyzerReport.Enums.RetiredMark.Base)
							{
								potentialNotSuppressedInAnyPrimarySuppressFileMessages.Add(errorInfo);
							}
						}
					}
					else
					{
						// Without a primary-file selection, every suppress path of the project (or
						// of the solution, for messages with no project) is passed.
						isSuppress = ProcessingEngine.RetiredMessageBase.AddOrRemoveRetiredMessageinSuppressFile(errorInfo, isSuppress, suppressFilesPaths, out markedMessage, out isOneMessage, out isSpecialMessage, out WasMediumLevel);
					}


                    // Only messages whose RetiredPreprocessor is not None go into the result count
                    // and the cache update.
                    if (errorInfo.RetiredPreprocessor != EvbenorReportsLibrary.AnalyzerReport.Enums.RetiredMark.None)
					{
						markedMessages.Add(markedMessage);
					}

                    // The budget notice is considered only when the call reported a single
                    // message. A special message needs DontShowMessageBudgetFlag; a medium-level
                    // one needs the MessageBudget setting, and the text depends on TaskProvider.
                    if (!isMessageShown)
                    {
                        if(isOneMessage)
                        {
                            if (isSpecialMessage)
                            {
                                if (ProcessingEngine.Instance.DontShowMessageBudgetFlag)
                                {                                    
                                    isMessageShown = true;
                                    Utility.InformationMessage(Resources.SpecialMessageBudget);
                                }
                            }
                            else
                            {
                                if(WasMediumLevel)
                                {
                                    if (SettingsManager.Instance.Settings.MessageBudget)
                                    {
                                        isMessageShown = true;
                                        if (SettingsManager.Instance.Settings.TaskProvider)
                                        {
                                            Utility.InformationMessage(Resources.MediumLevelMessageBudgetWithTask);
                                        }
                                        else
                                        {
                                            Utility.InformationMessage(Resources.MediumLevelMessageBudget);
                                        }
                                    }
                                }
                            }
                        }
                    }
				}
			}

			// The viewer opens no solution: its warnings of no project go under the no-project name, as Suppress All writes them.
			var slnFileName = ProcessingEngine.PluginInstance is StandaloneTool ? Resources.NoProjectNameID : Path.GetFileNameWithoutExtension(ProcessingEngine.PluginInstance.GetProjectGroupFilename());
			// Suppress paths at solution level, used for messages with no project and as the
			// fallback when nothing could be grouped by project.
			IEnumerable<string> solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();
			// With no grouped messages and no solution suppress file there is nowhere to write, so
			// the method shows a notice and returns 0 without saving or refreshing anything.
			if (sortedSelectedErrorInfoWithRows.Count == 0 && solutionSuppressPaths.Any() == false)
			{
				if (Utility.IsUnrealEngineSolution())
				{
					Utility.InformationMessage(Resources.UnrealEngineSolutionSuppressFileNotFound);
				}
				else
				{
					Utility.InformationMessage(Resources.SuppressFileSolutionNotFoundSelected);
				}
				return 0;
			}

			// The list of messages with no project is handled only inside this branch, after all
			// project groups.
			if (sortedSelectedErrorInfoWithRows.Count > 0)
			{
                foreach (var pair in sortedSelectedErrorInfoWithRows)
				{
                    // Fetched once per project and reused for all of that project's messages.
                    var suppressFilesPaths = ProcessingEngine.PluginInstance.GetAllSuppressPaths(pair.Key);
					foreach (var errorInfoRow in pair.Value)
					{
						ErrorInfo errorInfo = errorInfoRow.Item2;
						ProcessErrorInfo(errorInfo, suppressFilesPaths, pair.Key);
					}
				}
                // Для ложных предупреждений
                if (undiscoveredSuppressFiles.Count > 0)
                {
                    foreach (var errorInfoRow in undiscoveredSuppressFiles)
					{						
                        ErrorInfo errorInfo = errorInfoRow.Item2;
                        // Messages with no project are written to the solution files under
                        // slnFileName, which becomes the no-project name in the standalone viewer.
                        ProcessErrorInfo(errorInfo, solutionSuppressPaths, slnFileName);
                    }
                }
			}
			else
			{
				// Nothing could be grouped but solution suppress files exist, so every selected
				// row, including rows that SortRowsByProject skipped, goes into the solution
				// files.
				foreach (DataRowView drv in sel_rows)
				{
					DataRow data_row = drv.Row;
					ErrorInfo errorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(data_row);
					ProcessErrorInfo(errorInfo, solutionSuppressPaths, slnFileName);
				}
			}

			// Shown once after the loop, however many false alarms were found.
			if (isContainsFalseAlarms)
			{
				Utility.InformationMessage(Resources.SuppressFalseAlarmed);
			}

			// Saves every change in one pass before the cache and toolbar are refreshed from the
			// marked messages.
			ProcessingEngine.RetiredMessageBase.SaveAllProjects();

			// Deferred LINQ query that removes repeats by ErrorInfo equality, such as a message
			// marked once per project. It is enumerated again by each of the three uses below.
			IEnumerable<ErrorInfo> distinctMarkedMessages = markedMessages.Distinct();

			if (!IsFoundSuppressionBase)
			{
				Utility.WarningMessage(Resources.NotFoundSuppressionBase);
			}

            // Обновляем объекты в кеше в соответствии с данными из BD
            UpdateRetiredInPlog(distinctMarkedMessages, out bool hasSuppressSortingException);

			// Обновляем список пробличных файлов подавления
			UpdateToolStripButtonOpenDisplayedSuppressFiles_ActualItmes(isSuppress, distinctMarkedMessages);
			// Reported only after both refreshes have run, so the list is updated even when
			// sorting the suppress files failed.
			if (hasSuppressSortingException)
			{
				Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());
			}

			//Detect messages count for any primary suppress file
			if (useOnlyPrimarySuppressFilesPaths)
			{
				// Among messages unsuppressed while marked Base, any that IsSuppressed no longer
				// reports after saving triggers a single notice.
				if (potentialNotSuppressedInAnyPrimarySuppressFileMessages.Count > 0)
				{
					if (potentialNotSuppressedInAnyPrimarySuppressFileMessages.Any(
							m => !ProcessingEngine.PluginInstance.IsSuppressed(m)))
					{
						Utility.InformationMessage(Resources.PrimarySuppressFilesNotFoundInSomeProjects);
					}
				}
			}
			// For example, one message listed under projects A and B that is marked twice counts
			// as 1 here.
			return distinctMarkedMessages.Count();
		}

		/// <summary>
		/// Collects the distinct projects of the marked messages and every suppress path of those
		/// projects, removing repeats with the OS path comparer. For example, messages in A and B
		/// that share suppress file X give X once. The path set is added to the displayed-files
		/// cache on suppress and removed from it otherwise.
		/// </summary>
		public void UpdateToolStripButtonOpenDisplayedSuppressFiles_ActualItmes
		(
			bool isSuppress,
			IEnumerable<ErrorInfo> distinctMarkedMessages
		)
		{
			//Собираем пути к файлам подавления из сообщений, которые нужно (пере)загрузить в ToolSripMenuItems
			string[] distinctMarkedMessagesSuppressFilePaths = distinctMarkedMessages
				.SelectMany(ei => ei.ProjectNames)
				.Distinct()
				.SelectMany(projectName => ProcessingEngine.PluginInstance.GetAllSuppressPaths(projectName)) //Существующие файлы подавления, которые должны показываться
				.Distinct(EnvironmentUtils.OSDependentPathComparer)
				.ToArray()
				;
			// No projects or no project suppress paths, for example when nothing was marked: the
			// solution-level paths are used instead.
			if (distinctMarkedMessagesSuppressFilePaths.Length == 0)
			{
				distinctMarkedMessagesSuppressFilePaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths().ToArray();
			}
			if (isSuppress == true)
            {
				AddSuppressPathsForMessagesFromTableIfExistsToDisplayedSuppressFilesMemoryCache
				(
					distinctMarkedMessagesSuppressFilePaths
				);
            }
            else
            {
				RemoveSuppressPathForMessagesFromTableIfNotExistsFromDisplayedSuppressFilesMemoryCache
				(
					distinctMarkedMessagesSuppressFilePaths
				);
            }			
		}

        /// <summary>
        /// Run after a suppression action. Filters are reapplied before RestoreSelection so that
        /// the saved indexes are put back onto the refreshed grid.
        /// </summary>
        private void AfterProcessSelectedMessages(int rowsCount, int[] selectedIndexes, SuppressionAction suppressionAction, bool hasSpecialDiagnosticWithoutPositions)
		{
			ApplyGlobalFilters();

			DumpTestData();

            ProcessingEngine.Instance.ResetIgnoreRiteredBaseErrorsFlag();

			if (rowsCount >= 1)
			{
                string msgSingleItem;
                string msgCollection;

                // Any other action leaves both texts empty, and then no status message is posted.
                switch (suppressionAction)
                {
                    case SuppressionAction.AddToSuppress:
                        msgSingleItem = Resources.StatusBarAddSuppression;
                        msgCollection = Resources.StatusBarAddSuppressions;
                        break;
                    case SuppressionAction.RemoveFromSuppress:
                        msgSingleItem = Resources.StatusBarDelSuppression;
                        msgCollection = Resources.StatusBarDelSuppressions;
                        break;
                    case SuppressionAction.MoveToSuppress:
                        msgSingleItem = Resources.StatusBarMoveSuppression;
                        msgCollection = Resources.StatusBarMoveSuppressions;
                        break;
                    default:
                        msgSingleItem = string.Empty;
                        msgCollection = string.Empty;
                        break;
                }

                string message;

                // Both strings are set together in each case, so testing msgSingleItem also covers
                // msgCollection. With rowsCount 3, the plural text is formatted with 3.
                if (rowsCount == 1 && !string.IsNullOrWhiteSpace(msgSingleItem))
                {
                    message = msgSingleItem;
                }
                else if (!string.IsNullOrWhiteSpace(msgSingleItem))
                {
                    message = string.Format(msgCollection, rowsCount);
                }
                else
                {
                    message = string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(message))
                {
                    ProcessingEngine.PluginInstance.StatusBarSetMessage(message);
                }

            }

			RestoreSelection(selectedIndexes);

			// The warning about diagnostics that cannot be suppressed applies only to adding
			// suppressions.
			if (suppressionAction == SuppressionAction.AddToSuppress)
			{
				if (hasSpecialDiagnosticWithoutPositions)
				{
                    Utility.ShowSomeAnalyzerWarningsCannotBeSuppressed();
				}
			}
		}

		/// <summary>
		/// Groups the selected rows by project name, ignoring case, and returns an empty map for
		/// null selRows. A row that is missing from the table throws, unless its analyzer type is
		/// Common; Common rows are skipped silently. A row with N project names is added under N
		/// keys, and a row with none goes to undiscoveredSuppressFiles instead.
		/// </summary>
		private Dictionary<string, IList<Tuple<DataRow, ErrorInfo>>> SortRowsByProject(object[] selRows, out IList<Tuple<DataRow, ErrorInfo>> undiscoveredSuppressFiles, out bool hasSpecialDiagnosticWithoutPositions)
		{
			undiscoveredSuppressFiles = new List<Tuple<DataRow, ErrorInfo>>();
			hasSpecialDiagnosticWithoutPositions = false;
			var result = new Dictionary<string, IList<Tuple<DataRow, ErrorInfo>>>(StringComparer.OrdinalIgnoreCase); //Dictionary<PrjectName, List<Tuple<DataRow, ErrorInfo>>>
			if (selRows != null)
			{
				foreach (var dataRowView in selRows.Cast<DataRowView>())
				{
					var dataRow = dataRowView.Row;
                    var errorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(dataRow);

					if (!_plogController.RowIsPresentInTable(dataRow))
					{
						if (errorInfo.AnalyzerType != EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Common)  //Кроме сообщений общего пользования
						{
							throw new ObmeRixException(Resources.DataSourceOutOfSync);
						}
						continue;
					}

					if (!hasSpecialDiagnosticWithoutPositions)
					{
						// Once one such diagnostic has been seen, the check is not repeated for
						// later rows.
						if (PlogController.IsSpecialDiagnosticWithoutPositions(errorInfo.ErrorCode))
						{
							hasSpecialDiagnosticWithoutPositions = true;
						}
					}

                    //Для ложных сообщений (FalseAlarm)
					if (errorInfo.ProjectNames.Count == 0)
					{
                        undiscoveredSuppressFiles.Add(new Tuple<DataRow, ErrorInfo>(dataRow, errorInfo));
                    }

					foreach (var projectName in errorInfo.ProjectNames)
					{
						if (result.ContainsKey(projectName))
						{
							result[projectName].Add(new Tuple<DataRow, ErrorInfo>(dataRow, errorInfo));
						}
						else
						{
							result.Add(projectName, new List<Tuple<DataRow, ErrorInfo>> { new Tuple<DataRow, ErrorInfo>(dataRow, errorInfo) });
						}
					}
				}
			}
			return result;
		}

		private void markSelectedErrorsAsFalseAlarmsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MarkMessagesAsFalseAlarms();
		}

        #endregion Button Toolbuttons_ErrorList Handlers

        /// <summary>
        /// Each filter button below follows the same pattern: flip the button's own Checked state,
        /// reapply the UI filters, which read that state, and dump test data, all under the wait
        /// cursor.
        /// </summary>
        private void toolStripButton_64_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_64.Checked = !toolStripButton_64.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_CS_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_CS.Checked = !toolStripButton_CS.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_MISRA_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_MISRA.Checked = !toolStripButton_MISRA.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_AUTOSAR_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_AUTOSAR.Checked = !toolStripButton_AUTOSAR.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_OWASP_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_OWASP.Checked = !toolStripButton_OWASP.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_Gen_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_Gen.Checked = !toolStripButton_Gen.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void ChangeVisibleBewstWarningBtn(object sender, EventArgs e)
        {
            // Any sender that is not a ToolStripMessageLevelButton is ignored. Otherwise the
            // button is unchecked and its current visibility is passed to UnchekedBestWarnings.
            var bwButton = sender as ToolStripMessageLevelButton;
            if (bwButton != null)
            {
                bwButton.Checked = false;
                UnchekedBestWarnings(bwButton.Visible);
            }
        }

        /// <summary>
        /// Disabled buttons receive no clicks, so the click position on the strip is tested against
        /// each item's bounds instead. Over the disabled best-warnings button a tooltip appears.
        /// Over any disabled visible button while best warnings are on, the best-warnings button
        /// blinks with arguments 4 and 250, and scanning stops.
        /// </summary>
        private void StripToolOnClick(object sender, EventArgs e)
        {
            var stripTool = sender as ToolStrip;
            var location = (e as MouseEventArgs).Location;
            if (stripTool == null)
                return;

            foreach (ToolStripItem item in stripTool.Items)
            {
                if (item.Name.Equals(toolStripButtonShowBestWarnings.Name)
                    && !item.Enabled && item.Visible)
                {
                    if (item.Bounds.Contains(location))
                    {
                        toolTipBW.Show(string.Empty, (item as ToolStripMessageLevelButton).UnderlyingButton, 0);
                        // The tooltip sits half the button's width across and one button height
                        // above, for example at (20, -24) on a 40×24 button, and stays for 5000
                        // ms.
                        toolTipBW.Show(Resources.BestWarningsDisabled, (item as ToolStripMessageLevelButton).UnderlyingButton, (item as ToolStripMessageLevelButton).Bounds.Width / 2, -(item as ToolStripMessageLevelButton).Bounds.Height, 5000);
                    }
                }
                if (item is ToolStripButton || item is ToolStripMessageLevelButton)
                {
                    if (item.Bounds.Contains(location)
                        && !item.Enabled
                        && toolStripButtonShowBestWarnings.Checked
                        && item.Visible)
                    {
                        DynamicErrorListUtils.StartBlinking(toolStripButtonShowBestWarnings, 4, 250);
                        return;
                    }
                }
            }

        }
        private void toolStripButtonReloadReport_Click(object sender, EventArgs e)
        {
            // Reloads the last report path held in _currentLogFile.
            ProcessingEngine.Instance.LoadLog(_currentLogFile, true);
        }
        /// <summary>
        /// May be called from a non-UI thread. It then re-enters itself through Invoke so that the
        /// controls are touched only on their own thread.
        /// </summary>
        private void ChangeReloadReport()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(ChangeReloadReport));
                return;
            }
            // The button shows only when a report path is known; the tooltip text is set either
            // way.
            toolStripButtonReloadReport.Visible = !String.IsNullOrEmpty(_currentLogFile);
            toolStripButtonReloadReport.ToolTipText = "Reload current report: " + _currentLogFile;
        }
        /// <summary>
        /// Hides the tooltip that StripToolOnClick shows over the disabled best-warnings button.
        /// </summary>
        private void EndDrag(object sender, EventArgs mea)
        {
            var stripTool = sender as ToolStrip;


            if (stripTool == null)
                return;

            foreach (ToolStripItem item in stripTool.Items)
            {
                if (item.Name.Equals(toolStripButtonShowBestWarnings.Name)
                    && !item.Enabled && item.Visible)
                {
                    toolTipBW.Hide((item as ToolStripMessageLevelButton).UnderlyingButton);
                }
            }
        }
        private void toolStripButton_OP_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                toolStripButton_OP.Checked = !toolStripButton_OP.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }
        /// <summary>
        /// Uses the inverse of the menu item's Checked value as the new visibility, both in the
        /// settings and in the grid. Each known item maps to a data-source ordinal: 7 for Project,
        /// 2 for Order, 4 for CWE, 5 for SAST. CWE and SAST store the value in DisplayCWE and
        /// DisplaySAST. An unknown item passes -1 for both ordinal and index. Any exception goes to
        /// ProcessInternalError.
        /// </summary>
        private void SetColumnVisibilityHandler(object sender, EventArgs mea)
        {
            try
            {
                ToolStripMenuItem item = (ToolStripMenuItem)sender;
				bool visible = item.Checked;

				int dataSourceOrdinal = -1;
				int displayIndex = -1;
                if (item.Equals(projectsToolStripMenuItem))
				{
					dataSourceOrdinal = 7;
                    displayIndex = SettingsManager.Instance.Settings.ColumnStates.Project;
                    SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible = !visible;
                }
                else if (item.Equals(iDToolStripMenuItem))
				{
					dataSourceOrdinal = 2;
					displayIndex = SettingsManager.Instance.Settings.ColumnStates.Order;
                    SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible = !visible;
                }
                else if (item.Equals(cWEIDToolStripMenuItem))
				{
					dataSourceOrdinal = 4;
					displayIndex = SettingsManager.Instance.Settings.ColumnStates.CWE;
                    SettingsManager.Instance.Settings.DisplayCWE = !visible;
                }
                else if (item.Equals(sASTToolStripMenuItem))
                {
					dataSourceOrdinal = 5;
					displayIndex = SettingsManager.Instance.Settings.ColumnStates.SAST;
                    SettingsManager.Instance.Settings.DisplaySAST = !visible;
                }
				PVSErrorList.SetColumnVisibility(dataSourceOrdinal, displayIndex, !visible, true);
                RefreshButtonAndColumnVisibility();
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        private void ShowFullPathToFile(object sender, EventArgs mea)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            
            // Stores the inverse of the item's Checked value and saves at once; Refresh then
            // repaints the grid with the new path form.
            SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath = !item.Checked;            
            SettingsManager.Instance.Save();

            Refresh();
        }

        private void ShowHideSuppressMessages(object sender, EventArgs mea)
        {
            ToolStripButton button = sender as ToolStripButton;

            // The branch follows the controller's RetiredMessagesAreSeparated state, not the
            // button, and shows the open-suppress-files button only when retired messages are
            // displayed.
            if (this._plogController.RetiredMessagesAreSeparated)
            {
                button.Text = Resources.ButtonHideSuppressMessagesText;
                this.EnableRetiredMessagesInErrorList((object)true);
				toolStripButtonOpenDisplayedSuppressFiles.Visible = true;
			}
            else
            {
                button.Text = Resources.ButtonShowSuppressMessagesText;
                this.EnableRetiredMessagesInErrorList((object)false);
				toolStripButtonOpenDisplayedSuppressFiles.Visible = false;
			}
			RefreshErrorList();
        }

        private void addTODOItemToTaskListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
				// A selection of 1000 rows or more is refused before anything is changed, while
				// 999 rows are processed.
				object[] data_rows = PVSErrorList.SelectedDataRows ?? new object[0];
                if (data_rows.Length >= 1000)
                {
                    Utility.InformationMessage(Resources.TooManySelected);
                    return;
                }
                foreach (DataRowView drv in data_rows)
                {
                    DataRow data_row = drv.Row;
                    var errorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(data_row);
                    // Rows with a blank code or file, the renew marker, or the Common analyzer
                    // type are skipped silently.
                    if (!string.IsNullOrWhiteSpace(errorInfo.ErrorCode) &&
						!string.IsNullOrWhiteSpace(errorInfo.FileName) && 
						errorInfo.ErrorCode != Resources.RenewMarker &&
						errorInfo.AnalyzerType != EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Common)
                    {
						//Путь к файлу должен учитывать корень исходных кодов, и быть полностью квалифицированным
						var slnDirPath = PathUtilsSpecific.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings, ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(), false);
						// A path that cannot be made absolute becomes an empty string rather than
						// null.
						errorInfo.FileName = PathUtils.TransformPathToAbsolute(errorInfo.FileName, slnDirPath) ?? string.Empty;
                        var message = ProcessingEngine.PluginInstance.PlaceTODOMArkInCode(errorInfo);
                        // A null result stops the loop at once, so later rows get no mark, and the
                        // grid selection moves to the index after this row.
                        if (message == null)
						{
							int lastRow = PVSErrorList.Rows.DataSourceRowToIndex(drv);
							PVSErrorList.Selection.ResetSelection(true);
							PVSErrorList.Selection.SelectRow(lastRow + 1, true);
							PVSErrorList.Selection.FocusRow(lastRow + 1);
							return;
                        }

                        // The hash of the returned text is written into item 11 of the row in the
                        // full table.
                        var hashCode = ErrorInfo.GetHashCodeEVBENOR(message);                        
                        _plogController.ModifyUnderlyingFullTable(data_row, 11, hashCode);
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Needs exactly one selected row and a confirmed question. It walks forward until it finds
        /// a row whose code differs from the selected one, disables that code in the settings,
        /// reapplies the filters, saves the settings and moves the selection.
        /// </summary>
        private void AddToUndetectMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
				object[] data_rows = PVSErrorList.SelectedDataRows ?? new object[0];
                if (data_rows.Length == 1)
                {
                    foreach (DataRowView drv in data_rows)
                    {
                        bool isBreak = false;
                        DataRowView drView1 = null;
                        System.Data.DataRow data_row = drv.Row;
                        int lastRow = PVSErrorList.Rows.DataSourceRowToIndex(drv);
                        // Item 3 of the row is read as the error code that gets disabled.
                        string err_code = (string)(data_row.ItemArray)[3];

                        if (!string.IsNullOrEmpty(err_code))
                        {
                            if (Utility.QuestionMessage(string.Format(Resources.HideAllConfirm, err_code)) == DialogResult.Yes)
                            {
                                // Compares the row two places ahead, at lastRow + 2. For example,
                                // starting at 3 with 10 rows, indexes 5 through 9 are checked.
                                // While lastRow is 1 or less, drView1 stays null and the loop
                                // simply advances.
                                while (lastRow < PVSErrorList.Rows.Count - 2)
                                {
                                    string err_code_next = string.Empty;
                                    if (lastRow > 1 && lastRow < PVSErrorList.Rows.Count - 2)
                                        drView1 = (DataRowView)PVSErrorList.Rows.IndexToDataSourceRow(lastRow + 2);
                                    if (drView1 != null)
                                        err_code_next = (string)drView1.Row.ItemArray[3];
                                    if (!string.IsNullOrEmpty(err_code_next) && 
                                        !err_code.Equals(err_code_next, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        isBreak = true;
                                        break;
                                    }
                                    lastRow++;
                                }

                                SettingsUtils.ModifyDetactableErrors(ref SettingsManager.Instance.Settings.DisableDetectableErrors, err_code, false);
                                ApplyGlobalFilters();

                                SettingsManager.Instance.Save();
                            }
                            else
                                return;

                            if (isBreak == true)
                            {
                                // The index is looked up after the filters are reapplied, so it
                                // matches the filtered grid; the row after the first different
                                // code gets focus.
                                PVSErrorList.Selection.FocusRow(PVSErrorList.Rows.DataSourceRowToIndex(drView1) + 1);
                                PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.DataSourceRowToIndex(drView1) + 1, true);
                            }
                            else if (PVSErrorList.Rows.Count > 2)
                            {
                                PVSErrorList.Selection.FocusRow(PVSErrorList.Rows.Count - 1);
                                PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.Count - 1, true);
                            }
                        }
                    }
                }
                else
                {
                    Utility.InformationMessage(Resources.SelectOneMessage);
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Builds one menu item for the file and one for each parent folder, down to the folder
        /// shared with the source tree root. It returns false for a blank path, or when the text
        /// between the directory name and the file name is not exactly one separator.
        /// </summary>
        private bool FillDropDowItemsWithAllSubDirs(ToolStripDropDownItem dropDownBase, string filePath)
        {

            if (filePath == null || String.IsNullOrEmpty(filePath.Trim()))
                return false;
			ApplicationSettings settings = SettingsManager.Instance.Settings;
            var projectGroupName = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
            // Paths starting with |?| are resolved: the marker is stripped when no source tree
            // root is set; otherwise the whole string is handed to TransformPathToAbsolute.
            if (filePath.StartsWith("|?|"))
            {
                if (String.IsNullOrEmpty(settings.SourceTreeRoot))
                {
                    filePath = filePath.Substring("|?|".Length);
                }
                else
                {
                    var slnDirPath = PathUtilsSpecific.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupFilename(), settings, ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(), false);
                    filePath = PathUtils.TransformPathToAbsolute(filePath, slnDirPath);
                }
            }
            var commonPath = PathUtils.GetCommonPath(filePath, settings.SourceTreeRoot, false);
            var fileName = Path.GetFileName(filePath);            
            var dirName = Path.GetDirectoryName(filePath);
            // What GetDirectoryName drops, normally just the trailing separator; for
            // C:\src\app\main.cpp this gives "\".
            var lostPath = filePath.Substring(0, filePath.Length - fileName.Length).Substring(dirName.Length);
            if (lostPath.Length != 1 || (lostPath[0] != Path.DirectorySeparatorChar && lostPath[0] != Path.AltDirectorySeparatorChar))
                return false;
            if (!Path.IsPathRooted(filePath))
                filePath = lostPath + filePath;
            var items = new List<ToolStripDropDownItem>();
            // A path that now starts with the separator gets the Dots text in front of every
            // caption.
            var addPrefix = filePath.StartsWith(lostPath) ? Dots : string.Empty;            
            var currentPath = filePath;
            // Trace for C:\src\app\main.cpp with commonPath C:\src: the items are the whole path,
            // C:\src\app\ and C:\src\. Cutting "src\" then leaves C:\, which no longer starts with
            // commonPath, so the loop ends.
            do
            {
                if (!currentPath.StartsWith(commonPath))
                    break;
                var caption = addPrefix + currentPath;
                if (caption == addPrefix || currentPath == lostPath)
                    break;
				items.Add(new ToolStripMenuItem(caption));
                var parts = currentPath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                var lastPathComponent = parts.LastOrDefault();
                if (lastPathComponent == null)
                    break;
                // When the current path ends in a separator, that separator is cut along with the
                // last component, so the next caption keeps a single trailing separator.
                var toCut = currentPath.EndsWith(lostPath) ? lastPathComponent.Length + lostPath.Length : lastPathComponent.Length;
                currentPath = currentPath.Substring(0, currentPath.Length - toCut);
			} while (true);

            dropDownBase.DropDownItems.AddRange(items.ToArray());
            return true;
        }

        private void toolStripButtonDontCheckFiles_DropDownClosed(object sender, EventArgs e)
        {
            var dropDown = sender as ToolStripDropDownButton;
            if (dropDown == null) return;
            // Clearing on close lets the next opening rebuild the list without adding duplicate
            // items.
            dropDown.DropDownItems.Clear();
        }

        private void toolStripButtonDontCheckFiles_DropDownOpening(object sender, EventArgs e)
        {
            var dropDown = sender as ToolStripDropDownButton;
            if (dropDown == null) return;

            object[] data_rows = PVSErrorList.SelectedDataRows ?? new object[0];
            // Filled only for a single selected row, whose item 9 is read as the file path.
            if (data_rows.Length == 1)
            {
                var projectGroupDir = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();                
                string selectedFileByMessage = (string)((DataRowView)data_rows.First()).Row.ItemArray[9];
                FillDropDowItemsWithAllSubDirs(dropDown, selectedFileByMessage);
            }
        }

        /// <summary>
        /// Splits the row's item 5 on '%' into project names, for example "A%B" gives A, B and an
        /// empty name, which is always added. In Unreal Engine solutions the solution name is added
        /// as a further project. The suppress paths of all names are then split by whether their
        /// unsigned path hash appears among the message's cached suppress-file hashes. All three
        /// outputs are deferred queries, so each enumeration calls GetAllSuppressPaths again.
        /// </summary>
        private void GetAllSuppressPaths(DataRow dataRow,
            out IEnumerable<string> suppressFilesPathsContainingMessage,
            out IEnumerable<string> suppressFilesPathsNotContainingMessage,
            out IEnumerable<string> allSuppressFilesForMessage)
        {
			IEnumerable<string> projectNames = new HashSet<string>(((string)dataRow.ItemArray[5]).Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries), EnvironmentUtils.OSDependentPathComparer) { string.Empty };
            if (Utility.IsUnrealEngineSolution())
			{
				projectNames = projectNames.Concat(new[] { Path.GetFileNameWithoutExtension(ProcessingEngine.PluginInstance.GetProjectGroupFilename()) }); //Фиктивный проект
			}
			allSuppressFilesForMessage = projectNames
				.Distinct()
				.SelectMany(projectName => ProcessingEngine.PluginInstance.GetAllSuppressPaths(projectName))
				.Distinct(EnvironmentUtils.OSDependentPathComparer)
				;
            var errorInfoSuppresFilesHashCodes = this.Plog.GetHashCodesForAllSuppressFilesForErrorInfoFromCache(
                DataTableUtils.ConvertDataRowtoErrorInfo(dataRow));

			suppressFilesPathsContainingMessage = 
				allSuppressFilesForMessage
				.Where(
					sf => errorInfoSuppresFilesHashCodes.Contains(
					PlogController.GetUnsignedHashCodeFromString(sf)
					))
				;
			suppressFilesPathsNotContainingMessage =
				allSuppressFilesForMessage
				.Where(
					sf => !errorInfoSuppresFilesHashCodes.Contains(
						PlogController.GetUnsignedHashCodeFromString(sf)
					))
				;
		}
	}
}
