using System;
using System.Windows;
using System.Windows.Input;

using BelraVex.ObmeRix.Standalone;

namespace BelraVex.ObmeRix.UI
{
	// The dialog needs to be visible, but always display on top of other windows.
	// This cannot be achieved with WinAPIs:
	//		SetWindow with HWND_TOPMOST leads to a general problem where some applications, such as
	//		multiple instances of IDEs behave weirdly when they're in always-on-top mode.
	// So we use WPF. For some reason, it has a distinct property that solves the problem.
	public partial class MonitoringWidgetWPFDialog : Window
	{
		private readonly CLMonitoringUIClient ClientParent;

		private bool _internalTermination;

		/// <summary>
		/// IsVisible alone does not show that Closed has fired, so the flag also rules out a window
		/// that has already closed.
		/// </summary>
		private bool IsWindowVisible => !_isWindowClosed && IsVisible;
		private bool _isWindowClosed;

		public bool SaveDumpCheckBoxChecked { get; private set; }

		public MonitoringWidgetWPFDialog
			(
			CLMonitoringUIClient    parent
			)
		{
			InitializeComponent();

			ClientParent = parent;

			new ControlStyleUtils.WPFFontSettings().SetFontSettingsForWindow(this);
			// Start from the checkbox's initial state. The Checked and Unchecked handlers keep the
			// property in step after that, so callers read it without touching the control.
			SaveDumpCheckBoxChecked = (saveDumpCheckBox.IsChecked ?? false);
			mainDescriptionTextBlock.Text = ResourcesIndependent.WidgetDescription;
			invocationsDetectedTextBlock.Text = "Compiler invocations detected: 0";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			PlaceLowerRight();
		}

		// Place the window in the bottom right corner of the screen.
		private void PlaceLowerRight()
		{
			Rect workingArea = SystemParameters.WorkArea;

			// Width and Height come from the XAML (360 by 170), so they are valid before layout
			// runs.
			Left = workingArea.Right - this.Width;
			Top = workingArea.Bottom - this.Height;
		}

		public void SetInvocationsDetectedLabel(string labelText)
		{
			if (!IsWindowVisible)
			{
				return;
			}

			try
			{
				// Dispatcher.Invoke moves the update onto the window's thread, because callers may
				// run on other threads.
				Dispatcher.Invoke(() => invocationsDetectedTextBlock.Text = labelText);
			}
			catch (InvalidOperationException) // Window was closed, and dispatcher fails
			{
				return; // Do nothing, since it this is not even functional thing
			}
		}

		public void CloseWidget()
		{
			if (!IsWindowVisible)
			{
				return;
			}

			// Set the flag before closing, otherwise Window_Closing cancels the close.
			_internalTermination = true;
			Dispatcher.Invoke(() =>	Close());
		}

		private void stopButton_Click(object sender, RoutedEventArgs e)
		{
			// Monitoring stops before the window closes.
			ClientParent.StopMonitoring();
			_internalTermination = true;
			this.Close();
		}

		// Since we need to be displayed on top of every other window,
		// disable the close button in the background but make it work
		// with our own close button.
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Every close not started by this class is cancelled, so the system close button does
			// nothing.
			e.Cancel = !_internalTermination;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			_isWindowClosed = true;
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			this.DragMove();
		}

		private void saveDumpCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			SaveDumpCheckBoxChecked = true;
		}

		private void saveDumpCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			SaveDumpCheckBoxChecked = false;
		}
	}
}
