using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    /// <summary>
    /// The window that shows how many projects have been prepared for the analysis. It runs on a
    /// thread of its own (ProcessingEngine starts it with Application.Run); the engine posts the
    /// count and each step to it, and reads WantStop once the user has pressed Stop.
    /// </summary>
    public class ProjectsProgress : SystemDefaultStyleForm
    {
        public int WantStop;
        public ProgressBar progressBar_ProjectProgress;
        private readonly ManualResetEvent _initEvent;
        private readonly Label _label;

        public ProjectsProgress(ManualResetEvent initEvent)
        {
            _initEvent = initEvent;
            Text = Resources.PreparingProjects;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 100);
            _label = new Label { Location = new Point(12, 10), Size = new Size(356, 18) };
            progressBar_ProjectProgress = new ProgressBar { Location = new Point(12, 34), Size = new Size(356, 20), Maximum = 1 };
            var stop = new Button { Text = "Stop", Location = new Point(293, 66), Size = new Size(75, 23) };
            stop.Click += (s, e) =>
            {
                Interlocked.Increment(ref WantStop);
                stop.Enabled = false;
            };
            Controls.Add(_label);
            Controls.Add(progressBar_ProjectProgress);
            Controls.Add(stop);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Set once the window exists, so the thread waiting on it may post to it.
            _initEvent.Set();
        }

        public void SetCountDelegate(int maximum)
        {
            progressBar_ProjectProgress.Maximum = Math.Max(maximum, 1);
            progressBar_ProjectProgress.Value = 0;
            UpdateLabel();
        }

        public void PerformStepDelegate(int step)
        {
            progressBar_ProjectProgress.Value = Math.Min(progressBar_ProjectProgress.Maximum, progressBar_ProjectProgress.Value + step);
            UpdateLabel();
        }

        public void MyClose()
        {
            Close();
        }

        private void UpdateLabel()
        {
            _label.Text = string.Format("{0} of {1} projects", progressBar_ProjectProgress.Value, progressBar_ProjectProgress.Maximum);
        }
    }
}
