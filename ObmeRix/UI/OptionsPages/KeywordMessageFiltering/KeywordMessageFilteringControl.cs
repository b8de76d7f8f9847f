using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelraVex.ObmeRix.UI.OptionsPages.KeywordMessageFiltering
{
    /// <summary>
    /// The keyword message filter page: one keyword or phrase a line. The page's Filters are read
    /// when the page opens and written back when it is left.
    /// </summary>
    public class KeywordMessageFilteringControl : UserControl
    {
        private readonly OptionsPageMessageSuppression _optionsPage;
        private readonly TextBox _filtersTextBox;

        public KeywordMessageFilteringControl(OptionsPageMessageSuppression optionsPage)
        {
            _optionsPage = optionsPage;

            _filtersTextBox = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.NoWrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            var header = new TextBlock
            {
                Text = "Messages containing any of these keywords or phrases (one a line) are hidden from the analyzer report.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var panel = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            panel.Children.Add(_filtersTextBox);
            Content = panel;

            _optionsPage.PreviewOpenPage += (sender, e) => LoadFilters();
            LoadFilters();
        }

        private void LoadFilters()
        {
            _filtersTextBox.Text = string.Join(Environment.NewLine, _optionsPage.Filters ?? new string[0]);
        }

        /// <summary>
        /// The edited lines go to the page's Filters, which drops the empty ones.
        /// </summary>
        public void ProcessPageDeactivation()
        {
            _optionsPage.Filters = _filtersTextBox.Text
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(line => line.Trim())
                .ToArray();
        }
    }
}
