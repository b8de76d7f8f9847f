/*
 * Lists the statistics folders and lets the user pick projects, analyzer levels, suppressed
 * messages and a date range, then charts each chosen project's runs in Excel on a thread-pool
 * thread. Showing the dialog fills the list and selects the first entry, which raises
 * SelectedIndexChanged and so runs SetDateLimits to bound the date pickers from the selected
 * projects' runs. Opening a project loads its runs, narrows them in FilterStats with the current
 * UI state, and passes the result to ExcelChartGenerator. Filter and suppressed-message choices
 * are written into the shared SettingsManager settings, which are saved on checkbox change and on
 * close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Statistics;
using System.Threading;

namespace BelraVex.ObmeRix.UI
{
    public partial class StatisticsDialog : SystemDefaultStyleForm
    {
        /// <summary>
        /// Checked is set after InitializeComponent has wired CheckedChanged, so if the stored
        /// value differs from the designer default, the handler runs and saves settings once during
        /// construction.
        /// </summary>
        public StatisticsDialog()
        {
            InitializeComponent();
            StatisticsManager.Instance.readStatisticErrors += Instance_readStatisticErrors;
            this.checkBoxSuppressed.Checked = SettingsManager.Instance.Settings.EnableSuppressedMessagesInStatistics;
            this.StatFilterControl.FilterStateChanged += StatFilterControl_FilterStateChanged;
        }

        /// <summary>
        /// Copies the selector's state into settings on each change; it reaches disk only when
        /// settings are later saved, for example on close.
        /// </summary>
        private void StatFilterControl_FilterStateChanged(object sender, EventArgs e)
        {
            SettingsManager.Instance.Settings.StatisticsFilter = this.StatFilterControl.FilterState;
        }

        /// <summary>
        /// Re-enters itself on the UI thread via Invoke when called from another thread. Selecting
        /// item 0 raises SelectedIndexChanged and so recalculates date limits; with no folders
        /// nothing is selected and the pickers keep their previous range.
        /// </summary>
        private void RefreshProjectsList()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => RefreshProjectsList()));
                return;
            }
            this.listBoxProjects.Items.Clear();

            foreach (var file in StatisticsManager.Instance.GetStatisticsFolders())
            {
                this.listBoxProjects.Items.Add(Path.GetFileName(file));
            }
            if (this.listBoxProjects.Items.Count > 0)
            {
                this.listBoxProjects.SelectedItem = this.listBoxProjects.Items[0];
            }
        }

        /// <summary>
        /// Loads every run of every selected project to set both pickers to the earliest and latest
        /// CreationStamp found.
        /// </summary>
        private void SetDateLimits()
        {
            ProgressDialog progressDialog = new ProgressDialog(0, "Updating selected range limits...", "item", true, false);

            var runs = new List<AnalysisRunStatistics>();
            // The action reads only this copy of the selection, never the list box itself.
            var selectedProjects = new List<string>();
            foreach (string file in this.listBoxProjects.SelectedItems)
            {
                selectedProjects.Add(file);
            }
            ProgressDialog.UninterruptableProgressAction action = new ProgressDialog.UninterruptableProgressAction((param) =>
            {
                foreach (var file in selectedProjects)
                {
                    runs.AddRange(StatisticsManager.Instance.EnumStatistics(file));
                }
            });
            using (new WaitCursor())
            {
                progressDialog.PerformUninterruptableProgressAction(action, null, this);
                // No runs found: the pickers keep their previous limits and values.
                if (runs.Count == 0)
                {
                    return;
                }
                runs.Sort((x, y) => { return x.CreationStamp.CompareTo(y.CreationStamp); });
                var earliestDate = runs.First().CreationStamp;
                var lastDate = runs.Last().CreationStamp;
                // Widening to the picker's full range first lets the new limits be set without
                // crossing the old ones, e.g. old range 2020–2021 and new range 2023–2024: setting
                // MinDate to 2023 directly would exceed the old MaxDate of 2021.
                this.fromDatePicker.MinDate = this.toDatePicker.MinDate = new DateTime(1753, 1, 1);
                this.fromDatePicker.MaxDate = this.toDatePicker.MaxDate = new DateTime(9998, 12, 31); //MaxDate setting requires to disable some min/max constraints to allow range extension.
                this.fromDatePicker.MinDate = this.toDatePicker.MinDate = earliestDate;
                this.fromDatePicker.MaxDate = this.toDatePicker.MaxDate = lastDate > earliestDate ? lastDate : earliestDate;
                // Values are assigned only after the new limits so they lie inside them.
                this.fromDatePicker.Value = earliestDate;
                this.toDatePicker.Value = lastDate;
            }
        }

        /// <summary>
        /// Passes each statistics read error to the extension log, with empty strings for the other
        /// two arguments.
        /// </summary>
        private void Instance_readStatisticErrors(object sender, StatisticsReadErrorEventArgs args)
        {
            Utility.LogMessageFromExtension(string.Empty, args.ErrorMessage, string.Empty);
        }

        /// <summary>
        /// The button stays disabled while checks run and jobs are queued; finally re-enables it on
        /// every path, including the early returns. Checks run in order: selection, at least one
        /// filter, Excel present.
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            try
            {
                this.buttonOpen.Enabled = false;
                if (this.listBoxProjects.SelectedItems.Count == 0)
                {
                    Utility.InformationMessage(Resources.RetireNoProjectsSelected, this.Handle);
                    return;
                }
                if (StatFilterControl.NoFiltersSelected)
                {
                    Utility.InformationMessage(Resources.StatisticsSelectSomething, this.Handle);
                    return;
                }
                if (!ExcelChartGenerator.IsExcelInstalled)
                {
                    Utility.InformationMessage(Resources.StatisticsExcelNotFound, this.Handle);
                    return;
                }
                // Each selected project is queued separately, so each gets its own chart render.
                foreach (string selectedProject in this.listBoxProjects.SelectedItems)
                {
                    OpenStatisticalEntry(selectedProject);
                }
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
            finally
            {
                this.buttonOpen.Enabled = true;
            }
        }

        /// <summary>
        /// Loading and filtering happen on the calling thread; only rendering moves to the thread
        /// pool.
        /// </summary>
        private void OpenStatisticalEntry(string entryName)
        {
            IList<AnalysisRunStatistics> stats = StatisticsManager.Instance.EnumStatistics(entryName);

            FilterStats(ref stats);

            // The setting and window handle are read into locals here so the worker uses them
            // without touching the form.
            bool includeSuppressed = SettingsManager.Instance.Settings.EnableSuppressedMessagesInStatistics;
            IntPtr handle = this.Handle;
            ThreadPool.QueueUserWorkItem(
                                        (a) =>
                                        {
                                            try
                                            {
                                                using (var chartGenerator = new ExcelChartGenerator(stats))
                                                {
                                                    string msg;
                                                    bool res = chartGenerator.Render(out msg, includeSuppressed);
                                                    // A false result from Render is reported with the
                                                    // generator's message, shown against the dialog's
                                                    // handle.
                                                    if (!res) Utility.InformationMessage(msg, handle);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Utility.ProcessInternalError(ex);
                                            }
                                        }
                                        );
        }

        /// <summary>
        /// Builds a StatFilterEntity from the picker dates and a LevelEntity per analyzer type,
        /// then lets StatFilterController replace the list through ref.
        /// </summary>
        private void FilterStats(ref IList<AnalysisRunStatistics> stats)
        {
            #region Constructing filters from UI controls

            bool ga1 = StatFilterControl.GaLevel1;
            bool ga2 = StatFilterControl.GaLevel2;
            bool ga3 = StatFilterControl.GaLevel3;

            bool op1 = StatFilterControl.OpLevel1;
            bool op2 = StatFilterControl.OpLevel2;
            bool op3 = StatFilterControl.OpLevel3;

            bool x64_1 = StatFilterControl.X64Level1;
            bool x64_2 = StatFilterControl.X64Level2;
            bool x64_3 = StatFilterControl.X64Level3;

            bool cs1 = StatFilterControl.CsLevel1;
            bool cs2 = StatFilterControl.CsLevel2;
            bool cs3 = StatFilterControl.CsLevel3;

            var dateController = new StatFilterEntity(fromDatePicker.Value, toDatePicker.Value);
            // Level0 is always true for every analyzer; only levels 1–3 follow the selector.
            dateController[AnalyzerType.General] = new LevelEntity
            {
                Level0 = true,
                Level1 = ga1,
                Level2 = ga2,
                Level3 = ga3
            };
            dateController[AnalyzerType.Optimization] = new LevelEntity
            {
                Level0 = true,
                Level1 = op1,
                Level2 = op2,
                Level3 = op3
            };
            dateController[AnalyzerType.Viva64] = new LevelEntity
            {
                Level0 = true,
                Level1 = x64_1,
                Level2 = x64_2,
                Level3 = x64_3
            };
            dateController[AnalyzerType.CustomerSpecific] = new LevelEntity
            {
                Level0 = true,
                Level1 = cs1,
                Level2 = cs2,
                Level3 = cs3
            };
            // Runs of the Unknown analyzer type keep all levels, since the selector has no flags
            // for them.
            dateController[AnalyzerType.Unknown] = new LevelEntity
            {
                Level0 = true,
                Level1 = true,
                Level2 = true,
                Level3 = true
            };
            // The space-separated setting becomes an array with empty entries dropped, e.g. "V101
            // V202" gives ["V101", "V202"].
            var controller = new StatFilterController(dateController, SettingsManager.Instance.Settings.DisableDetectableErrors.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

            #endregion Constructing filters from UI controls

            controller.Filter(ref stats);
        }

        /// <summary>
        /// Clears statistics for every selected project only on a Yes answer; the list is refreshed
        /// whatever the answer was.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs ev)
        {
            try
            {
                if (this.listBoxProjects.SelectedItems.Count == 0)
                {
                    Utility.InformationMessage(Resources.RetireNoProjectsSelected);
                    return;
                }
                var result = Utility.QuestionMessage(Resources.StatisticsDeleteQuestion);
                if (result == DialogResult.Yes)
                {
                    foreach (string selectedProject in this.listBoxProjects.SelectedItems)
                    {
                        StatisticsManager.Instance.Clear(selectedProject);
                    }
                }
                this.RefreshProjectsList();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// The handler is detached while selecting so SetDateLimits, which loads every selected
        /// project's runs, runs once at the end instead of once per item: ten projects mean one
        /// load instead of ten.
        /// </summary>
        private void SelectAllProjectItems()
        {
            this.listBoxProjects.BeginUpdate();
            this.listBoxProjects.SelectedIndexChanged -= listBoxProjects_SelectedIndexChanged;
            for (int i = 0; i < this.listBoxProjects.Items.Count; ++i)
            {
                this.listBoxProjects.SetSelected(i, true);
            }
            this.listBoxProjects.EndUpdate();
            this.listBoxProjects.SelectedIndexChanged += listBoxProjects_SelectedIndexChanged;
            SetDateLimits();
        }

        /// <summary>
        /// Ctrl+A selects all projects; SuppressKeyPress stops the key from also reaching the list
        /// box.
        /// </summary>
        private void listBoxProjects_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.A)
                {
                    SelectAllProjectItems();
                    e.Handled = e.SuppressKeyPress = true;

                }
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens only the entry under the pointer, whatever the current selection. IndexFromPoint
        /// returns a negative value over empty space below the last item, and that case does
        /// nothing.
        /// </summary>
        private void listBoxProjects_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (StatFilterControl.NoFiltersSelected)
                {
                    Utility.InformationMessage(Resources.StatisticsSelectSomething);
                    return;
                }
                ListBox listBox = sender as ListBox;
                if (listBox == null)
                {
                    return;
                }
                int index = listBox.IndexFromPoint(e.Location);
                if (index < 0)
                {
                    return;
                }
                OpenStatisticalEntry((string)listBox.Items[index]);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void listBoxProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                SetDateLimits();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// The list is filled before the saved filter state is put back into the selector.
        /// </summary>
        private void StatisticsDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                this.RefreshProjectsList();
                this.StatFilterControl.FilterState = SettingsManager.Instance.Settings.StatisticsFilter;
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        #region Code to display tooltips along mouse move

        /// <summary>
        /// MousePosition is in screen coordinates, so it is converted to the list box's client
        /// space first. Returns null over empty space, which leaves the tooltip with no text.
        /// </summary>
        private string DetermineHoveredItem(ListBox listBox)
        {
            Point cursor = Control.MousePosition;
            Point clientPoint = listBox.PointToClient(cursor);
            int index = listBox.IndexFromPoint(clientPoint);
            return index != -1 ? listBox.Items[index] as string : null;
        }

        /// <summary>
        /// Calls TrackMouseEvent for the given window handle. WinForms raises MouseHover only once
        /// until the pointer leaves, so this call is what lets the tooltip follow the item under
        /// the pointer.
        /// </summary>
        private void ResetMouseHover(IntPtr windowTrackingMouseHandle)
        {
            NativeMethods.TRACKMOUSEEVENT mouseEvent = new NativeMethods.TRACKMOUSEEVENT(windowTrackingMouseHandle);
            NativeMethods.TrackMouseEvent(ref mouseEvent);
        }

        private void listBoxProjects_MouseHover(object sender, EventArgs e)
        {
            try
            {
                ListBox listBox = sender as ListBox;
                string item = this.DetermineHoveredItem(listBox);
                this.toolTipProjects.SetToolTip(listBox, item);

                ResetMouseHover(listBox.Handle);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        #endregion

        /// <summary>
        /// Saves immediately. OpenStatisticalEntry reads this setting rather than the checkbox, so
        /// the two must stay in step.
        /// </summary>
        private void checkBoxSuppressed_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                SettingsManager.Instance.Settings.EnableSuppressedMessagesInStatistics = this.checkBoxSuppressed.Checked;
                SettingsManager.Instance.Save(string.Empty);
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Saves settings, including StatisticsFilter values written by the filter-change handler
        /// during the session.
        /// </summary>
        private void StatisticsDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            SettingsManager.Instance.Save(string.Empty);
        }
    }
}
