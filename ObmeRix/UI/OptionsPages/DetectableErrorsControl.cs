using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles;

namespace BelraVex.ObmeRix.UI.OptionsPages
{
    /// <summary>
    /// The detectable-errors pages: the page's diagnostics (its bool properties with a Category)
    /// listed by group, each with a check box, and a status per group. A group's status is
    /// Disabled when the page's group switch (the property marked AnalysisGroupCategory with that
    /// group) is on, Show All / Hide All when all its diagnostics are on / off, Custom otherwise.
    /// Choosing a status sets the switch and the diagnostics to match.
    /// </summary>
    public class DetectableErrorsControl : UserControl
    {
        /// <summary>
        /// The diagnostics of one Category. GroupSwitch stays null when no switch property names
        /// the category. CreateGroupView fills StatusBox and CodeBoxes, and CodeBoxes follows the
        /// order of Codes.
        /// </summary>
        private sealed class Group
        {
            public string Category;
            public PropertyDescriptor GroupSwitch;
            public List<PropertyDescriptor> Codes = new List<PropertyDescriptor>();
            public ComboBox StatusBox;
            public List<CheckBox> CodeBoxes = new List<CheckBox>();
        }

        private readonly OptionsPageDetectableErrors _optionsPage;
        private readonly List<Group> _groups;
        private readonly DelayTextBox _searchBox;
        /// <summary>
        /// Set while RefreshStates writes the status boxes. Without it, the SelectionChanged raised
        /// by those writes would come back as a user choice and call SetCategoryStatus.
        /// </summary>
        private bool _refreshing;

        public event CategoryStatusChangingEventHandler CategoryStatusChanging;

        public DetectableErrorsControl(OptionsPageDetectableErrors optionsPage)
        {
            _optionsPage = optionsPage;
            _groups = CollectGroups(optionsPage);

            _searchBox = new DelayTextBox { Margin = new Thickness(0, 0, 0, 4) };
            _searchBox.DelayTextChanged += (sender, e) => ApplySearch();

            var groupsPanel = new StackPanel();
            foreach (Group group in _groups)
            {
                groupsPanel.Children.Add(CreateGroupView(group));
            }

            var panel = new DockPanel();
            DockPanel.SetDock(_searchBox, Dock.Top);
            panel.Children.Add(_searchBox);
            panel.Children.Add(new ScrollViewer { Content = groupsPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;

            // Reads the page's values again before every opening, not only once at construction.
            _optionsPage.PreviewOpenPage += (sender, e) => RefreshStates();
            RefreshStates();
        }

        private static List<Group> CollectGroups(OptionsPageDetectableErrors optionsPage)
        {
            // && binds tighter than ||. A property is kept if it is a browsable bool, or if it has
            // AnalysisGroupCategory, whatever its type or browsability.
            PropertyDescriptor[] properties = TypeDescriptor.GetProperties(optionsPage).Cast<PropertyDescriptor>()
                .Where(p => p.PropertyType == typeof(bool) && p.IsBrowsable || p.Attributes[typeof(AnalysisGroupCategoryAttribute)] != null)
                .ToArray();

            var groups = new List<Group>();
            foreach (PropertyDescriptor property in properties.Where(p => p.Attributes[typeof(AnalysisGroupCategoryAttribute)] == null))
            {
                string category = property.Category;
                // Bool properties with no category, or with the default one, are left out of every
                // group.
                if (string.IsNullOrEmpty(category) || category == CategoryAttribute.Default.Category)
                    continue;

                Group group = groups.FirstOrDefault(g => g.Category == category);
                if (group == null)
                {
                    group = new Group { Category = category };
                    groups.Add(group);
                }
                group.Codes.Add(property);
            }

            foreach (PropertyDescriptor groupSwitch in properties.Where(p => p.Attributes[typeof(AnalysisGroupCategoryAttribute)] != null))
            {
                var attribute = (AnalysisGroupCategoryAttribute)groupSwitch.Attributes[typeof(AnalysisGroupCategoryAttribute)];
                // A switch whose category has no diagnostics is dropped. If two switches name one
                // category, the last one wins.
                Group group = groups.FirstOrDefault(g => g.Category == attribute.CategoryName);
                if (group != null)
                    group.GroupSwitch = groupSwitch;
            }

            // Ordinal order, so case counts: "Z" sorts before "a".
            return groups.OrderBy(g => g.Category, StringComparer.Ordinal).ToList();
        }

        private UIElement CreateGroupView(Group group)
        {
            group.StatusBox = new ComboBox { MinWidth = 100, Margin = new Thickness(8, 0, 0, 0) };
            foreach (CategoryStatuses status in Enum.GetValues(typeof(CategoryStatuses)))
            {
                // A group without a switch can't be disabled as a whole.
                if (status == CategoryStatuses.Disable && group.GroupSwitch == null)
                    continue;
                // The Tag holds the status. RefreshStates and StatusBox_SelectionChanged read it
                // back by casting.
                group.StatusBox.Items.Add(new ComboBoxItem { Content = GetDescription(status), Tag = status });
            }
            group.StatusBox.SelectionChanged += (sender, e) => StatusBox_SelectionChanged(group);

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = group.Category, VerticalAlignment = VerticalAlignment.Center });
            header.Children.Add(group.StatusBox);

            var codesPanel = new StackPanel { Margin = new Thickness(16, 0, 0, 0) };
            foreach (PropertyDescriptor code in group.Codes)
            {
                // Content must stay a string, because ApplySearch casts it to string to match the
                // search text.
                var box = new CheckBox
                {
                    Content = string.IsNullOrEmpty(code.Description) ? code.Name : code.Name + ": " + code.Description,
                    Tag = code
                };
                box.Click += (sender, e) => CodeBox_Click(group, box);
                group.CodeBoxes.Add(box);
                codesPanel.Children.Add(box);
            }

            return new Expander { Header = header, Content = codesPanel };
        }

        private static string GetDescription(CategoryStatuses status)
        {
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(CategoryStatuses).GetField(status.ToString()), typeof(DescriptionAttribute));
            return attribute?.Description ?? status.ToString();
        }

        public CategoryStatuses GetCategoryStatus(string category)
        {
            // First throws InvalidOperationException for a category that has no group.
            // SetCategoryStatus does the same.
            Group group = _groups.First(g => g.Category == category);
            return GetStatus(group);
        }

        private CategoryStatuses GetStatus(Group group)
        {
            // Checked first, so a switched-on group reads Disable whatever its diagnostics hold.
            if (group.GroupSwitch != null && (bool)group.GroupSwitch.GetValue(_optionsPage))
                return CategoryStatuses.Disable;

            // A group always has at least one code, since groups are created only for a code. With
            // 3 of 5 on, the status is Custom; with 5 it is Show; with 0 it is Hide.
            int enabled = group.Codes.Count(code => (bool)code.GetValue(_optionsPage));
            if (enabled == group.Codes.Count)
                return CategoryStatuses.Show;
            if (enabled == 0)
                return CategoryStatuses.Hide;
            return CategoryStatuses.Custom;
        }

        /// <summary>
        /// Sets a group to a status, as choosing it in the group's list does. Returns false when a
        /// CategoryStatusChanging handler cancels the change.
        /// </summary>
        public bool SetCategoryStatus(string category, CategoryStatuses newStatus)
        {
            Group group = _groups.First(g => g.Category == category);
            CategoryStatuses oldStatus = GetStatus(group);
            // Choosing the current status raises no event and changes nothing, yet still counts as
            // success.
            if (oldStatus == newStatus)
                return true;

            var args = new CategoryStatusChangingEventArgs(category, oldStatus, newStatus);
            CategoryStatusChanging?.Invoke(this, args);
            if (args.Cancel)
            {
                // Puts the group's list back to the old status, because the user's choice is
                // already shown in it.
                RefreshStates();
                return false;
            }

            switch (newStatus)
            {
                // Only sets the switch. The diagnostics keep their values, so clearing the switch
                // later brings back the earlier Show, Hide or Custom state.
                case CategoryStatuses.Disable:
                    group.GroupSwitch.SetValue(_optionsPage, true);
                    break;
                case CategoryStatuses.Show:
                case CategoryStatuses.Hide:
                    group.GroupSwitch?.SetValue(_optionsPage, false);
                    foreach (PropertyDescriptor code in group.Codes)
                    {
                        code.SetValue(_optionsPage, newStatus == CategoryStatuses.Show);
                    }
                    break;
                // Only clears the switch. The diagnostics keep their values, so the group may then
                // read Show or Hide instead of Custom.
                case CategoryStatuses.Custom:
                    group.GroupSwitch?.SetValue(_optionsPage, false);
                    break;
            }

            // Shows the status as computed from the values, which can differ from newStatus; see
            // Custom.
            RefreshStates();
            return true;
        }

        private void StatusBox_SelectionChanged(Group group)
        {
            // A null selection fails the pattern and is ignored. This happens when RefreshStates
            // finds no item for the status.
            if (_refreshing || !(group.StatusBox.SelectedItem is ComboBoxItem item))
                return;

            SetCategoryStatus(group.Category, (CategoryStatuses)item.Tag);
        }

        private void CodeBox_Click(Group group, CheckBox box)
        {
            ((PropertyDescriptor)box.Tag).SetValue(_optionsPage, box.IsChecked == true);
            // A click raises no CategoryStatusChanging; the status is only recomputed. For
            // example, unchecking one code in an all-on group turns Show into Custom.
            RefreshStates();
        }

        /// <summary>
        /// Reads the statuses and check boxes back from the page, which reads the settings.
        /// </summary>
        public void RefreshStates()
        {
            _refreshing = true;
            try
            {
                foreach (Group group in _groups)
                {
                    CategoryStatuses status = GetStatus(group);
                    // FirstOrDefault gives null if the status has no item, which leaves the list
                    // with no selection.
                    group.StatusBox.SelectedItem = group.StatusBox.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (CategoryStatuses)i.Tag == status);

                    bool disabled = status == CategoryStatuses.Disable;
                    foreach (CheckBox box in group.CodeBoxes)
                    {
                        box.IsChecked = (bool)((PropertyDescriptor)box.Tag).GetValue(_optionsPage);
                        // Diagnostics of a disabled group still show their values but can't be
                        // changed until the switch is cleared.
                        box.IsEnabled = !disabled;
                    }
                }
            }
            finally
            {
                // In finally, so the flag is reset even when reading a value throws.
                _refreshing = false;
            }
        }

        private void ApplySearch()
        {
            string text = _searchBox.Text.Trim();
            foreach (Group group in _groups)
            {
                foreach (CheckBox box in group.CodeBoxes)
                {
                    // A case-insensitive substring match over the name and description. An empty
                    // or blank search shows every box. Group expanders stay visible even when all
                    // their boxes are hidden.
                    bool visible = text.Length == 0 || ((string)box.Content).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                    box.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
