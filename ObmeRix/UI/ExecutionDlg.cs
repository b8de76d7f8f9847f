/*
 * Runs a borderless progress window for an analysis run, showing the stage, the file count and the
 * elapsed and estimated remaining times, with Pause and Stop buttons. The analysis side talks to
 * it through the public WantStop and WantPause counters, which the dialog changes with
 * Interlocked. It mirrors its pause and hidden state into the mini toolbar of
 * DynamicErrorListControl. OnShown sets the event passed to the constructor, so a waiting thread
 * learns that the window is up. FormClosing refuses to close until CloseDialog has set
 * InternalTermination. The hide and don't-close choices are stored through SettingsManager.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix.UI
{
  public partial class ExecutionDlg : SystemDefaultStyleForm
  {
		/// <summary>
		/// Raised by the Stop button with Interlocked.Increment; nothing in this class lowers it
		/// again.
		/// </summary>
		public int     WantStop;
		/// <summary>
		/// Zero means running. ChangePauseButton moves it between 0 and 1, and ClearWantPause
		/// decrements it without checking its value.
		/// </summary>
		public int	   WantPause;
    /// <summary>
    /// Counted up by timer_elapsed in one-second steps from the zero that SetTime stores.
    /// </summary>
    private TimeSpan Elapsed;
    /// <summary>
    /// Becomes true on the first CloseDialog call. After that FormClosing no longer cancels, and
    /// Stop closes the window instead of signalling.
    /// </summary>
    private bool     InternalTermination;
		private ManualResetEvent m_initEvent;
		/// <summary>
		/// Last non-minimized state of the IDE main window, sampled on each timer tick and restored
		/// by buttonHideToGrid_Click.
		/// </summary>
		private EnvDTE.vsWindowState prevWindowState;
		private const string AnalyzedFilesFormatTemplateCountless = "{0}";
		private const string AnalyzedFilesFormatTemplateCountable = "{0}/{1}";

		/// <summary>
		/// Backed by the persisted HideProgressWindow setting. The setter acts only on a real
		/// change: it minimizes the form and drops it from the taskbar when hiding, then saves.
		/// </summary>
		public bool ExecutionDlgHidden
		{
			get
			{
				return SettingsManager.Instance.Settings.HideProgressWindow;
			}
			set
			{
				if (ExecutionDlgHidden != value)
				{
					WindowState = value ? FormWindowState.Minimized : FormWindowState.Normal;
					this.ShowInTaskbar = !value;
					SettingsManager.Instance.Settings.HideProgressWindow = value;
					SettingsManager.Instance.Save();
				}
			}
		}

		/// <summary>
		/// Static and persisted, so the choice carries over to later dialogs. Saving is skipped
		/// when the value does not change.
		/// </summary>
		private static bool DontClose
		{
			get
			{
				return SettingsManager.Instance.Settings.DontCloseAfterAnalysis;
			}
			set
			{
				if (DontClose != value)
				{
					SettingsManager.Instance.Settings.DontCloseAfterAnalysis = value;
					SettingsManager.Instance.Save();
				}
			}

		}

		/// <summary>
		/// InitializeComponent must run before any control is touched. The dialog then registers
		/// itself with DynamicErrorListControl so the mini toolbar can reach it.
		/// </summary>
		public ExecutionDlg(ManualResetEvent initEvent, string SolutionName)
		{
			m_initEvent = initEvent;
			InitializeComponent();

			// Setting Checked fires DontCloseCheckBox_CheckedChanged, which writes the same value
			// back; the DontClose setter skips the save because nothing changed.
			this.dontCloseCheckBox.Checked = DontClose;

			this.stopAnalysis.Text = "Stop";

			if (!string.IsNullOrEmpty(SolutionName))
			{
				this.Text = string.Format(Resources.SolutionUnderAnal, SolutionName);
				this.groupBoxDetails.Text = SolutionName;
			}

			this.toolTipPin.SetToolTip(this.PinButton, Resources.PinButton);
			this.toolTipPin.SetToolTip(this.buttonMinimize, "Minimize");
			this.toolTipPin.SetToolTip(this.buttonHideToGrid, "Hide");

			this.buttonPanel.MouseDown += ExecutionDlg_MouseDown;
			this.groupBoxDetails.MouseDown += ExecutionDlg_MouseDown;

			DynamicErrorListControl.Instance.setExecDlgInstance(this);
			this.UpdateMiniControls();
		}

		/// <summary>
		/// Applies the persisted hidden state only once the form is shown, then releases whoever
		/// waits on m_initEvent.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			this.WindowState = ExecutionDlgHidden ? FormWindowState.Minimized : FormWindowState.Normal;
			this.ShowInTaskbar = !ExecutionDlgHidden;
			base.OnShown(e);
			m_initEvent.Set();
		}

		/// <summary>
		/// Unlike the getter, the setter does not set Visible directly; it passes the button and
		/// the value to Utility.CommonUIInvoke.
		/// </summary>
		public bool PauseIsVissible
		{
			get { return pauseAnalysis.Visible; }
			set
			{
				Utility.CommonUIInvoke(this, (Button btn, bool val) =>
				{
					btn.Visible = val;
				}, pauseAnalysis, value);
			}
		}

    /// <summary>
    /// Mode with no known total: marquee bar, a bare file count and hidden remaining-time labels.
    /// </summary>
    public void SetInitialCountless(int a, long ElapsTime, long EstTime)
    {
		progressBar.Style = ProgressBarStyle.Marquee;
			
		SetFilesCountLabelWithoutTotalCount(0);
		HideEstimatedTimeRemainingLabels();
		SetTime(ElapsTime, EstTime);
    }

	/// <summary>
	/// Mode with a known total: a continuous bar from 0 to maximum and an "n/total" label.
	/// </summary>
	public void SetInitialCount(int maximum, long ElapsTime, long EstTime)
    {
		progressBar.Style = ProgressBarStyle.Continuous;

		progressBar.Maximum = maximum;
		progressBar.Value = 0;

		SetFilesCountLabelWithTotalCount(0, maximum);
		SetTime(ElapsTime, EstTime);
		
	}

	/// <summary>
	/// Tick counts are shown as total hours, minutes and seconds. For example, 1 day 2 h 3 m 4 s
	/// gives "26:03:04". Elapsed is reset to zero here, so the timer's ticks overwrite the elapsed
	/// label counting from zero, not from ElapsTime.
	/// </summary>
	private void SetTime(long ElapsTime, long EstTime)
    {
		var EstimatedTime = TimeSpan.FromTicks(EstTime);
		var ElapsedTime = TimeSpan.FromTicks(ElapsTime);
		
		label_elps_c.Text = (ElapsedTime.Hours + (ElapsedTime.Days * 24)).ToString("00") + ":" + ElapsedTime.Minutes.ToString("00") + ":" + ElapsedTime.Seconds.ToString("00");
		Elapsed = new TimeSpan(0L);
		timer_elapsed.Enabled = true;
		label_rem_c.Text = (EstimatedTime.Hours + (EstimatedTime.Days * 24)).ToString("00") + ":" + EstimatedTime.Minutes.ToString("00") + ":" + EstimatedTime.Seconds.ToString("00");
	}

		/// <summary>
		/// With a continuous bar, ProgressBar.PerformStep adds the step and stops at Maximum; for
		/// example, value 3, step 2 and maximum 10 give "5/10". With a marquee bar the steps are
		/// summed in _step and shown without a total.
		/// </summary>
		public void PerformStep(int step)
		{
			if (progressBar.Style == ProgressBarStyle.Continuous)
			{
				progressBar.Step = step;
				progressBar.PerformStep();

				SetFilesCountLabelWithTotalCount(progressBar.Value, progressBar.Maximum);
			}
			else
			{
				_step += step;
				SetFilesCountLabelWithoutTotalCount(_step);
			}
		}

		/// <summary>
		/// Updates the estimated remaining time for the analysis
		/// </summary>
		public void UpdateTimeEstimates(long ElapsTime, long EstTime)
		{
			TimeSpan EstimatedTime = TimeSpan.FromTicks(EstTime);
			label_rem_c.Text = (EstimatedTime.Hours + (EstimatedTime.Days * 24)).ToString("00") + ":" + EstimatedTime.Minutes.ToString("00") + ":" + EstimatedTime.Seconds.ToString("00");
		}

		private int _step;

		/// <summary>
		/// Stages not listed here leave the stage labels as they are.
		/// </summary>
		public void ProgressBarChangeStageLabelStyle(AnalysisStage analysisStage, bool intermodularCppModeEnabled, bool hasEVBENOR_VERSIONInSoltuionEvbenorConfig)
		{
			switch (analysisStage)
			{
				case AnalysisStage.Intermodular:
					SetIntermodularInformationStyle(intermodularCppModeEnabled);
					break;
				case AnalysisStage.Analysis:
				case AnalysisStage.Cpp:
				case AnalysisStage.Csharp:
					SetAnalysisInformationStyle(analysisStage, intermodularCppModeEnabled, hasEVBENOR_VERSIONInSoltuionEvbenorConfig);
					break;
			}
		}

		private static string GetAdditionalAnalysisStageLabelText(AnalysisStage analysisStage)
		{
			switch (analysisStage)
			{
				case AnalysisStage.Cpp:
					return "(C++)";
				case AnalysisStage.Csharp:
					return "(C#)";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Maximum is set before Value because Value must lie within Minimum..Maximum. Doing it the
		/// other way round throws whenever the new value is above the old maximum.
		/// </summary>
		public void SetProgressBarValueAndMaximumAndUpdateFilesCountAndTimesLabels(bool analyzeModifiedFiles, int progressBarValue, int progressBarMaximum)
		{
			progressBar.Maximum = progressBarMaximum;
			progressBar.Value = progressBarValue;
			if (analyzeModifiedFiles)
			{
				SetFilesCountLabelWithoutTotalCount(progressBar.Value);
				HideEstimatedTimeRemainingLabels();
			}
			else
			{
				SetFilesCountLabelWithTotalCount(progressBar.Value, progressBar.Maximum);
			}
		}

		private void SetFilesCountLabelWithoutTotalCount(int value)
		{
			label_files_c.Text = string.Format(AnalyzedFilesFormatTemplateCountless, value);
		}

		private void SetFilesCountLabelWithTotalCount(int value, int total)
		{
			label_files_c.Text = string.Format(AnalyzedFilesFormatTemplateCountable, value, total);
		}

		private void HideEstimatedTimeRemainingLabels()
		{
			label_rem_c.Visible = false;
			label_remaining.Visible = false;
		}

		/// <summary>
		/// On a first call it stops the timer and marks termination. It then either closes, or,
		/// when DontClose is set and this is not a shutdown, keeps the window open and turns Stop
		/// into a Close button. A second call always closes.
		/// </summary>
		public void CloseDialog(bool isShutDown)
		{
			if (this.InternalTermination) 
			{
				Close();
			}
			else
			{
				timer_elapsed.Enabled = false;
				InternalTermination = true;
				if (DontClose && !isShutDown)
				{
					stopAnalysis.Text = "Close";
					stopAnalysis.Enabled = true;
			
					if (progressBar.Style != ProgressBarStyle.Continuous)
					{
						//To replace the style "Marquee" to "Continuous"
						progressBar.Style = ProgressBarStyle.Continuous;
						//to "fix" progress bar after style change
						int range = progressBar.Maximum - progressBar.Minimum;
						// Adding the full range fills the bar, so a finished run shows as
						// complete.
						progressBar.Increment(range);
					}

					pauseAnalysis.Enabled = false;
				}
				else
				{
					Close();
				}
			}
		}

		private void DisableAnalysisButton()
		{
			stopAnalysis.Enabled = false;
			pauseAnalysis.Enabled = false;
		}

		/// <summary>
		/// Toggles WantPause and the button text. A marquee bar is switched to Blocks with speed 0
		/// to freeze it, and back to Marquee at speed 100 on resume.
		/// </summary>
		public void ChangePauseButton()
		{
			if (WantPause == 0)
			{
				Interlocked.Increment(ref WantPause);

				pauseAnalysis.Text = Resources.Resume;

				if (progressBar.Style == ProgressBarStyle.Marquee)
				{
					progressBar.Style = ProgressBarStyle.Blocks;
					progressBar.MarqueeAnimationSpeed = 0;
				}
			}
			else
			{
				Interlocked.Decrement(ref WantPause);

				pauseAnalysis.Text = Resources.Pause;

				if (progressBar.Style == ProgressBarStyle.Blocks)
				{
					progressBar.Style = ProgressBarStyle.Marquee;
					progressBar.MarqueeAnimationSpeed = 100;
				}
			}
			this.UpdateMiniControls();
		}

		/// <summary>
		/// Queued with BeginInvoke on the error-list control. The three mini buttons are visible
		/// only while the dialog is hidden, and their checked state is always cleared.
		/// </summary>
		private void UpdateMiniControls()
		{
			DynamicErrorListControl.Instance.BeginInvoke((Action)(() =>
			{
				var pauseIcon = WantPause == 0 ? BelraVex.ObmeRix.UI.Resources.icoPause : BelraVex.ObmeRix.UI.Resources.icoPlay;
				var pauseImg = ProcessingEngine.PluginInstance.ApplyColorTheme(pauseIcon, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);

				DynamicErrorListControl.Instance.toolRevealProgress.Visible
						= DynamicErrorListControl.Instance.toolStopAnalysis.Visible
						= DynamicErrorListControl.Instance.toolPauseResumeAnalysis.Visible = ExecutionDlgHidden;
				DynamicErrorListControl.Instance.toolPauseResumeAnalysis.Image = pauseImg;
				DynamicErrorListControl.Instance.toolPauseResumeAnalysis.ToolTipText = WantPause == 0 ? BelraVex.ObmeRix.UI.Resources.PauseTT : BelraVex.ObmeRix.UI.Resources.ResumeTT;
				DynamicErrorListControl.Instance.toolRevealProgress.Checked = DynamicErrorListControl.Instance.toolStopAnalysis.Checked = DynamicErrorListControl.Instance.toolPauseResumeAnalysis.Checked = false;
			}));
		}

		/// <summary>
		/// Unregisters from the error list, queues disabling of both buttons, then raises WantStop
		/// for the analysis to notice.
		/// </summary>
		private void stopAnalysis_Click(object sender, EventArgs e)
		{
			if (InternalTermination)
				Close();
			else
			{
				DynamicErrorListControl.Instance.setExecDlgInstance(null);
				BeginInvoke(new InvokeDelegate(DisableAnalysisButton));
				Interlocked.Increment(ref WantStop);
			}
		}

		private void pauseAnalysis_Click(object sender, EventArgs e)
		{
			BeginInvoke(new InvokeDelegate(ChangePauseButton));
		}

		public void ClearWantPause()
		{
			Interlocked.Decrement(ref WantPause);
		}

		/// <summary>
		/// Elapsed keeps growing while paused, but the label is not updated; on resume it jumps by
		/// the paused seconds.
		/// </summary>
		private void timer_elapsed_Tick(object sender, EventArgs e)
		{
			if (ObmeRix.DTE.MainWindow.WindowState != EnvDTE.vsWindowState.vsWindowStateMinimize)
			{
				prevWindowState = ObmeRix.DTE.MainWindow.WindowState;
			}
			Elapsed = Elapsed.Add(TimeSpan.FromMilliseconds(1000));
			if (WantPause == 0)
			{
				label_elps_c.Text = (Elapsed.Hours + (Elapsed.Days * 24)).ToString("00") + ":" + Elapsed.Minutes.ToString("00") + ":" + Elapsed.Seconds.ToString("00");
			}
		}

		/// <summary>
		/// Cancels every close attempt until InternalTermination is set.
		/// </summary>
		private void ExecutionDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = !InternalTermination;
		}

		private void PinButton_CheckedChanged(object sender, EventArgs e)
		{
			this.TopMost = this.PinButton.Checked;
			this.PinButton.BackgroundImage = this.PinButton.Checked ? Resources.pin_down : Resources.pin;
		}

		/// <summary>
		/// Releasing capture and sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the
		/// press as a title-bar press. This lets the user drag the borderless form from any control
		/// that has this handler.
		/// </summary>
		private void ExecutionDlg_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				NativeMethods.ReleaseCapture();
				NativeMethods.SendMessage(Handle, WM_NCLBUTTONDOWN, (IntPtr)HT_CAPTION, IntPtr.Zero);
			}
		}

		private void buttonMinimize_Click(object sender, EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
		}

		private void DontCloseCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			DontClose = dontCloseCheckBox.Checked;
		}

		/// <summary>
		/// With the config flag set, the labels always show, with a language suffix. Otherwise they
		/// show only in intermodular C++ mode.
		/// </summary>
		private void SetAnalysisInformationStyle(AnalysisStage analysisStage, bool intermodularCppModeEnabled, bool hasEVBENOR_VERSIONInSoltuionEvbenorConfig)
		{
			if (hasEVBENOR_VERSIONInSoltuionEvbenorConfig)
			{
				label_stateInfo_c.Text = "Analysis " + GetAdditionalAnalysisStageLabelText(analysisStage);
				SetVisibleStageLabels(true);
			}
			else
			{
				label_stateInfo_c.Text = "Analysis";
				SetVisibleStageLabels(intermodularCppModeEnabled);
			}
		}
		private void SetIntermodularInformationStyle(bool intermodularCppModeEnabled)
		{
			label_stateInfo_c.Text = "Intermodular";
			SetVisibleStageLabels(intermodularCppModeEnabled);
		}

		private void SetVisibleStageLabels(bool intermodularCppModeEnabled)
		{
			label_stateInfo.Visible = intermodularCppModeEnabled;
			label_stateInfo_c.Visible = intermodularCppModeEnabled;
		}

		/// <summary>
		/// Draws a one-pixel ControlLight border using buttonPanel's client rectangle on the table
		/// panel's graphics.
		/// </summary>
		private void buttonTableLayoutPanel_Paint(object sender, PaintEventArgs e)
		{
			Color inactiveColor = SystemColors.ControlLight;
			ControlPaint.DrawBorder(e.Graphics, buttonPanel.ClientRectangle,
				inactiveColor, 1, ButtonBorderStyle.Solid,
				inactiveColor, 1, ButtonBorderStyle.Solid,
				inactiveColor, 1, ButtonBorderStyle.Solid,
				inactiveColor, 1, ButtonBorderStyle.Solid
			);
		}

		/// <summary>
		/// Hiding minimizes the dialog through ExecutionDlgHidden. If the IDE is minimized it is
		/// restored to its last seen state and activated, and then the mini controls take over.
		/// </summary>
		private void buttonHideToGrid_Click(object sender, EventArgs e)
		{
			this.ExecutionDlgHidden = true;
			if (ObmeRix.DTE.MainWindow.WindowState == EnvDTE.vsWindowState.vsWindowStateMinimize)
			{
				ObmeRix.DTE.MainWindow.WindowState = prevWindowState;
				ObmeRix.DTE.MainWindow.Activate();
			}
			DynamicErrorListControl.Instance.revealMiniControls();
		}
  }
}
