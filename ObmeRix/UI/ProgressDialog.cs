using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    /// <summary>
    /// A modal window with a progress bar that runs a long action on a worker thread: the action
    /// reports each step with PerformProgress and, when the dialog may be cancelled, stops once
    /// CancelRequested is set. The window closes when the action ends.
    /// </summary>
    public class ProgressDialog : SystemDefaultStyleForm
    {
        public delegate bool ProgressAction(ProgressDialog dialog, object param);
        public delegate void UninterruptableProgressAction(object param);

        private readonly ProgressBar _progressBar;
        private readonly Label _label;
        private readonly Button _buttonCancel;
        private readonly string _unitName;
        /// <summary>The steps done so far (ProcessingEngine reads it for the status bar).</summary>
        internal int _counter;
        private volatile bool _cancelRequested;

        /// <param name="maximum">The number of steps; 0 when it is not known (the bar then only moves).</param>
        /// <param name="title">The window caption.</param>
        /// <param name="unitName">What a step counts, shown with the count ("12 of 40 messages").</param>
        /// <param name="canCancel">Whether the user may cancel.</param>
        /// <param name="showInTaskbar">Whether the window shows in the task bar.</param>
        public ProgressDialog(int maximum, string title, string unitName, bool canCancel = true, bool showInTaskbar = true)
        {
            _unitName = unitName;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ShowInTaskbar = showInTaskbar;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, canCancel ? 100 : 70);

            _label = new Label { Location = new Point(12, 10), Size = new Size(356, 18) };
            _progressBar = new ProgressBar
            {
                Location = new Point(12, 34),
                Size = new Size(356, 20),
                Maximum = Math.Max(maximum, 1),
                Style = maximum > 0 ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee
            };
            _buttonCancel = new Button { Text = "Cancel", Location = new Point(293, 66), Size = new Size(75, 23), Visible = canCancel };
            _buttonCancel.Click += buttonCancel_Click;
            Controls.Add(_label);
            Controls.Add(_progressBar);
            Controls.Add(_buttonCancel);
            UpdateLabel();
        }

        /// <summary>
        /// Cancel pressed; ProcessingEngine also hands this to the tool window's Stop button when
        /// the dialog is hidden.
        /// </summary>
        internal void buttonCancel_Click(object sender, EventArgs e)
        {
            _cancelRequested = true;
            _buttonCancel.Enabled = false;
        }

        /// <summary>Set once the user has pressed Cancel.</summary>
        public bool CancelRequested => _cancelRequested;

        /// <summary>Moves the bar by the given number of steps (from any thread).</summary>
        public void PerformProgress(int steps)
        {
            Interlocked.Add(ref _counter, steps);
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new Action(() =>
                {
                    if (_progressBar.Style == ProgressBarStyle.Continuous)
                        _progressBar.Value = Math.Min(_progressBar.Maximum, _counter);
                    UpdateLabel();
                }));
        }

        /// <summary>
        /// Runs the action on a worker thread while the dialog is shown; returns what the action
        /// returns, or false when it throws (the error goes to the internal error handler).
        /// </summary>
        public bool PerformProgressAction(ProgressAction action, object param, IWin32Window owner = null)
        {
            bool result = false;
            Run(() => result = action(this, param), owner);
            return result;
        }

        /// <summary>Runs an action that cannot be cancelled, the same way.</summary>
        public void PerformUninterruptableProgressAction(UninterruptableProgressAction action, object param, IWin32Window owner = null)
        {
            _buttonCancel.Visible = false;
            Run(() => action(param), owner);
        }

        private void Run(Action work, IWin32Window owner)
        {
            Shown += (s, e) =>
            {
                var worker = new Thread(() =>
                {
                    try
                    {
                        work();
                    }
                    catch (Exception ex)
                    {
                        Utility.ProcessInternalError(ex);
                    }
                    finally
                    {
                        BeginInvoke(new Action(Close));
                    }
                });
                worker.IsBackground = true;
                worker.SetApartmentState(ApartmentState.STA);
                worker.Start();
            };
            using (this)
            {
                ShowDialog(owner);
            }
        }

        private void UpdateLabel()
        {
            _label.Text = _progressBar.Style == ProgressBarStyle.Continuous
                ? string.Format("{0} of {1} {2}", Math.Min(_counter, _progressBar.Maximum), _progressBar.Maximum, _unitName)
                : string.Format("{0} {1}", _counter, _unitName);
        }
    }
}
