using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// A text box that, besides TextChanged, raises DelayTextChanged once typing has paused for
    /// Delay (or at once in SearchMode.Instant).
    /// </summary>
    public class DelayTextBox : TextBox
    {
        private readonly DispatcherTimer _timer;
        private UndoAction _lastUndoAction;

        public static readonly RoutedEvent DelayTextChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(DelayTextChanged), RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(DelayTextBox));

        public DelayTextBox()
        {
            // 500 ms by default; Delay can change it.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _timer.Tick += Timer_Tick;
        }

        public event TextChangedEventHandler DelayTextChanged
        {
            add { AddHandler(DelayTextChangedEvent, value); }
            remove { RemoveHandler(DelayTextChangedEvent, value); }
        }

        public SearchMode SearchMode { get; set; } = SearchMode.Delayed;

        public TimeSpan Delay
        {
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Kept so that the delayed event carries the UndoAction of the last change in a burst.
            _lastUndoAction = e.UndoAction;
            if (SearchMode == SearchMode.Instant)
            {
                RaiseDelayTextChanged();
                return;
            }

            // Restarts the interval, so a burst of typing raises one event, 500 ms after the last
            // keystroke.
            _timer.Stop();
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the event fires once per pause instead of on every interval.
            _timer.Stop();
            RaiseDelayTextChanged();
        }

        private void RaiseDelayTextChanged()
        {
            RaiseEvent(new TextChangedEventArgs(DelayTextChangedEvent, _lastUndoAction));
        }
    }
}
