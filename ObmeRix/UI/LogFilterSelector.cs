/*
 * Shows a 5×4 grid of check boxes that chooses which analyzer messages and certainty levels to
 * display, and converts the grid to and from a dictionary that maps analyzer type to level
 * numbers. Rows 1–4 are analyzer rows, each headed by a toggle in column 0. Columns 1–3 are levels
 * 1–3, each headed by a toggle in row 0, and the Reset button sits in the corner cell. Clicking a
 * header copies its state onto its whole row or column. Each change to a cell box recomputes both
 * of that cell's headers from the cells and raises FilterStateChanged, and these header updates
 * run inside a Progress scope so the header handlers do not fan out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI
{
    public partial class LogFilterSelector : UserControl
    {
        public LogFilterSelector() 
        {
            // InitializeComponent must come first because it creates toolTipAnalyzers and every
            // control that the calls below refer to.
            InitializeComponent();
            // ShowAlways lets the tips appear even when the form that contains this control is not
            // the active window.
            toolTipAnalyzers.ShowAlways = true;
            toolTipAnalyzers.SetToolTip(CheckBox64, "Show 64 bit Analysis messages");
            toolTipAnalyzers.SetToolTip(GaCheckBox, "Show General Analysis messages");
            toolTipAnalyzers.SetToolTip(OpCheckBox, "Show Optimization messages");
            toolTipAnalyzers.SetToolTip(CsCheckBox, "Show Customer Specific messages");
            toolTipAnalyzers.SetToolTip(FirstLevelCheckBox, "Show High Certainty (Level 1) messages");
            toolTipAnalyzers.SetToolTip(SecondLevelCheckBox, "Show Medium Certainty (Level 2) messages");
            toolTipAnalyzers.SetToolTip(ThirdLevelCheckBox, "Show Low Certainty (Level 3) messages");
            toolTipAnalyzers.SetToolTip(buttonReset, "Reset all filters");
        }

        /// <summary>
        /// Scans every check box in the panel, headers included, and stops at the first checked
        /// one. With nothing checked it returns true.
        /// </summary>
        public bool NoFiltersSelected
        {
            get
            {
                bool result = true;

                foreach (Control ctl in this.FilterTableLayoutPanel.Controls)
                {
                    if (ctl is CheckBox)
                    {
                        if (((CheckBox)ctl).Checked)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        #region Public Properties

        /// <summary>
        /// Each of these properties reads or writes one cell box. Writing a value that differs from
        /// the current one raises CheckedChanged, so the headers are resynchronised and
        /// FilterStateChanged fires just as it does for a click.
        /// </summary>
        public bool GaLevel1
        {
            get
            {
                return this.GaLevel1CheckBox.Checked;
            }
            set
            {
                this.GaLevel1CheckBox.Checked = value;
            }
        }

        public bool GaLevel2
        {
            get
            {
                return this.GaLevel2CheckBox.Checked;
            }
            set
            {
                this.GaLevel2CheckBox.Checked = value;
            }
        }

        public bool GaLevel3
        {
            get
            {
                return this.GaLevel3CheckBox.Checked;
            }
            set
            {
                this.GaLevel3CheckBox.Checked = value;
            }
        }

        public bool OpLevel1
        {
            get
            {
                return this.OpLevel1CheckBox.Checked;
            }
            set
            {
                this.OpLevel1CheckBox.Checked = value;
            }
        }

        public bool OpLevel2
        {
            get
            {
                return this.OpLevel2CheckBox.Checked;
            }
            set
            {
                this.OpLevel2CheckBox.Checked = value;
            }
        }

        public bool OpLevel3
        {
            get
            {
                return this.OpLevel3CheckBox.Checked;
            }
            set
            {
                this.OpLevel3CheckBox.Checked = value;
            }
        }

        public bool X64Level1
        {
            get
            {
                return this.CheckBox64Level1.Checked;
            }
            set
            {
                this.CheckBox64Level1.Checked = value;
            }
        }

        public bool X64Level2
        {
            get
            {
                return this.CheckBox64Level2.Checked;
            }
            set
            {
                this.CheckBox64Level2.Checked = value;
            }
        }

        public bool X64Level3
        {
            get
            {
                return this.CheckBox64Level3.Checked;
            }
            set
            {
                this.CheckBox64Level3.Checked = value;
            }
        }

        public bool CsLevel1
        {
            get
            {
                return this.CsLevel1CheckBox.Checked;
            }
            set
            {
                this.CsLevel1CheckBox.Checked = value;
            }
        }

        public bool CsLevel2
        {
            get
            {
                return this.CsLevel2CheckBox.Checked;
            }
            set
            {
                this.CsLevel2CheckBox.Checked = value;
            }
        }

        public bool CsLevel3
        {
            get
            {
                return this.CsLevel3CheckBox.Checked;
            }
            set
            {
                this.CsLevel3CheckBox.Checked = value;
            }
        }

        #endregion

        public delegate void FilterStateChangedEventHandler(object sender, EventArgs e);
        private void OnFilterStateChanged()
        {
            // The event is null when nobody has subscribed, hence the check before invoking it.
            if (FilterStateChanged != null)
                FilterStateChanged(this, new EventArgs());
        }

        public event FilterStateChangedEventHandler FilterStateChanged;

        /// <summary>
        /// The getter adds one entry for each analyzer row with at least one level checked, listing
        /// the levels in ascending order. Rows with nothing checked are left out, so an empty grid
        /// gives an empty dictionary. For example, with GA levels 1 and 3 checked and every other
        /// box clear, the result is a single General entry holding [1, 3].
        /// </summary>
        public SerializableDictionary<AnalyzerType, List<uint>> FilterState
        {
            get
            {
                SerializableDictionary<AnalyzerType, List<uint>> result =
                    new SerializableDictionary<AnalyzerType, List<uint>>();

                List<uint> ViolationCode = new List<uint>();
                if (X64Level1)
                    ViolationCode.Add(1);
                if (X64Level2)
                    ViolationCode.Add(2);
                if (X64Level3)
                    ViolationCode.Add(3);
                if (ViolationCode.Count > 0)
                    result.Add(AnalyzerType.Viva64, ViolationCode);

                ViolationCode = new List<uint>();
                if (GaLevel1)
                    ViolationCode.Add(1);
                if (GaLevel2)
                    ViolationCode.Add(2);
                if (GaLevel3)
                    ViolationCode.Add(3);
                if (ViolationCode.Count > 0)
                    result.Add(AnalyzerType.General, ViolationCode);

                ViolationCode = new List<uint>();
                if (OpLevel1)
                    ViolationCode.Add(1);
                if (OpLevel2)
                    ViolationCode.Add(2);
                if (OpLevel3)
                    ViolationCode.Add(3);
                if (ViolationCode.Count > 0)
                    result.Add(AnalyzerType.Optimization, ViolationCode);

                ViolationCode = new List<uint>();
                if (CsLevel1)
                    ViolationCode.Add(1);
                if (CsLevel2)
                    ViolationCode.Add(2);
                if (CsLevel3)
                    ViolationCode.Add(3);
                if (ViolationCode.Count > 0)
                    result.Add(AnalyzerType.CustomerSpecific, ViolationCode);

                return result;
            }
            // value must not be null. A missing key leaves ViolationCodes null, which clears that
            // row's three boxes, and codes other than 1, 2 and 3 are ignored. Each write that
            // changes a box runs CheckBox_CheckedChanged, so one assignment can raise
            // FilterStateChanged several times.
            set
            {
                List<uint> ViolationCodes;

                // TryGetValue overwrites ViolationCodes on every call, so a list found for an
                // earlier analyzer never carries over to the next row.
                value.TryGetValue(AnalyzerType.Viva64, out ViolationCodes);
                X64Level1 = ViolationCodes != null ? ViolationCodes.Contains(1) : false;
                X64Level2 = ViolationCodes != null ? ViolationCodes.Contains(2) : false;
                X64Level3 = ViolationCodes != null ? ViolationCodes.Contains(3) : false;

                value.TryGetValue(AnalyzerType.General, out ViolationCodes);
                GaLevel1 = ViolationCodes != null ? ViolationCodes.Contains(1) : false;
                GaLevel2 = ViolationCodes != null ? ViolationCodes.Contains(2) : false;
                GaLevel3 = ViolationCodes != null ? ViolationCodes.Contains(3) : false;

                value.TryGetValue(AnalyzerType.Optimization, out ViolationCodes);
                OpLevel1 = ViolationCodes != null ? ViolationCodes.Contains(1) : false;
                OpLevel2 = ViolationCodes != null ? ViolationCodes.Contains(2) : false;
                OpLevel3 = ViolationCodes != null ? ViolationCodes.Contains(3) : false;

                value.TryGetValue(AnalyzerType.CustomerSpecific, out ViolationCodes);
                CsLevel1 = ViolationCodes != null ? ViolationCodes.Contains(1) : false;
                CsLevel2 = ViolationCodes != null ? ViolationCodes.Contains(2) : false;
                CsLevel3 = ViolationCodes != null ? ViolationCodes.Contains(3) : false;
            }
        }

        #region Callbacks

        /// <summary>
        /// Handles all twelve cell boxes. It rebuilds the header of the sender's column and the
        /// header of the sender's row from the cells, so a header ends up checked when at least one
        /// cell in its line is checked and cleared otherwise.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox setSender = sender as CheckBox;

            if (setSender == null)
                return;

            TableLayoutPanelCellPosition Location = this.FilterTableLayoutPanel.GetPositionFromControl(setSender);

            bool valueToSet = false;
            #region sets top
            // The loop starts at row 1 so the column header does not count itself. For example,
            // unchecking GaLevel2 while OpLevel2 is still checked leaves Medium checked.
            for (int row = 1; row < this.FilterTableLayoutPanel.RowCount; row++)
            {
                CheckBox ctl = this.FilterTableLayoutPanel.GetControlFromPosition(Location.Column, row) as CheckBox;
                if (ctl != null && ctl.Checked) 
                    valueToSet = true;
            }

            CheckBox top = this.FilterTableLayoutPanel.GetControlFromPosition(Location.Column, 0) as CheckBox;
            if (top != null)
            {
                // The header handlers return at once while Progress.InProgress is set. If High's
                // handler ran here after GaLevel1 was checked, it would also check level 1 for OP,
                // 64 and CS.
                using (new Progress()) { top.Checked = valueToSet; }
            }
            #endregion sets top

            #region sets left
            valueToSet = false;

            // The loop starts at column 1 so the row's own toggle in column 0 is not counted.
            for (int column = 1; column < this.FilterTableLayoutPanel.ColumnCount; column++)
            {
                CheckBox ctl = this.FilterTableLayoutPanel.GetControlFromPosition(column, Location.Row) as CheckBox;
                if (ctl != null && ctl.Checked) 
                    valueToSet = true;
            }

            CheckBox left = this.FilterTableLayoutPanel.GetControlFromPosition(0, Location.Row) as CheckBox;
            if (left != null)
            {
                using (new Progress()) { left.Checked = valueToSet; }
            }
            #endregion sets left

            // This is raised once for each changed cell, so a header click that flips four cells
            // raises it four times.
            this.OnFilterStateChanged();
        }

        /// <summary>
        /// Copies High's state onto level 1 of all four analyzer rows. Each cell that changes then
        /// runs CheckBox_CheckedChanged, which resyncs its row header and raises
        /// FilterStateChanged. The early return skips this fan-out when the header was set from
        /// CheckBox_CheckedChanged.
        /// </summary>
        private void FirstLevelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool CheckedLevel1 = this.FirstLevelCheckBox.Checked;
            GaLevel1CheckBox.Checked = CheckedLevel1;
            OpLevel1CheckBox.Checked = CheckedLevel1;
            CheckBox64Level1.Checked = CheckedLevel1;
            CsLevel1CheckBox.Checked = CheckedLevel1;
            return;
        }

        /// <summary>
        /// Same as the High handler, but for column 2 (level 2).
        /// </summary>
        private void SecondLevelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool CheckedLevel2 = this.SecondLevelCheckBox.Checked;
            GaLevel2CheckBox.Checked = CheckedLevel2;
            OpLevel2CheckBox.Checked = CheckedLevel2;
            CheckBox64Level2.Checked = CheckedLevel2;
            CsLevel2CheckBox.Checked = CheckedLevel2;
            return;
        }

        /// <summary>
        /// Same as the High handler, but for column 3 (level 3).
        /// </summary>
        private void ThirdLevelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool CheckedLevel3 = this.ThirdLevelCheckBox.Checked;
            GaLevel3CheckBox.Checked = CheckedLevel3;
            OpLevel3CheckBox.Checked = CheckedLevel3;
            CheckBox64Level3.Checked = CheckedLevel3;
            CsLevel3CheckBox.Checked = CheckedLevel3;
            return;
        }

        /// <summary>
        /// Copies the GA toggle onto all three GA level boxes. Each cell that changes then updates
        /// its column header through CheckBox_CheckedChanged.
        /// </summary>
        private void GaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool IsChecked = this.GaCheckBox.Checked;
            GaLevel1CheckBox.Checked = IsChecked;
            GaLevel2CheckBox.Checked = IsChecked;
            GaLevel3CheckBox.Checked = IsChecked;

            return;
        }

        /// <summary>
        /// Row counterpart of the GA handler for the OP row.
        /// </summary>
        private void OpCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool IsChecked = this.OpCheckBox.Checked;
            OpLevel1CheckBox.Checked = IsChecked;
            OpLevel2CheckBox.Checked = IsChecked;
            OpLevel3CheckBox.Checked = IsChecked;

            return;
        }

        /// <summary>
        /// Row counterpart of the GA handler for the 64 row.
        /// </summary>
        private void CheckBox64_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool IsChecked = this.CheckBox64.Checked;

            CheckBox64Level1.Checked = IsChecked;
            CheckBox64Level2.Checked = IsChecked;
            CheckBox64Level3.Checked = IsChecked;

            return;
        }

        /// <summary>
        /// Row counterpart of the GA handler for the CS row.
        /// </summary>
        private void CsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (Progress.InProgress)
                return;

            bool IsChecked = this.CsCheckBox.Checked;
            CsLevel1CheckBox.Checked = IsChecked;
            CsLevel2CheckBox.Checked = IsChecked;
            CsLevel3CheckBox.Checked = IsChecked;

            return;
        }

        /// <summary>
        /// Clears every check box, headers included. Boxes that are already clear raise no
        /// CheckedChanged, so clicking Reset on an empty grid raises no FilterStateChanged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            foreach (Control ctl in this.FilterTableLayoutPanel.Controls)
            {
                if (ctl is CheckBox)
                {
                    ((CheckBox)ctl).Checked = false;
                }
            }
        }

        #endregion
    }
}
