using System.ComponentModel;
using System.Windows.Controls;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// One mask row of a list; Index is its position in the stored array (the trailing empty row
    /// takes the index one past the last entry).
    /// </summary>
    public class ViewModelItemOptionsPageDontCheckFiles : INotifyPropertyChanged
    {
        private string _value;

        /// <summary>
        /// Set on the trailing empty row only: typing into it adds a new mask.
        /// </summary>
        public TextChangedEventHandler OnAddNewItemMasks;

        public ViewModelItemOptionsPageDontCheckFiles(ViewModelOptionsPageDontCheckFiles parentViewModel, string[] items, int index)
        {
            ParentViewModel = parentViewModel;
            Index = index;
            _value = index < items.Length ? items[index] : string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelOptionsPageDontCheckFiles ParentViewModel { get; }

        public int Index { get; }

        public bool IsNewRow { get; set; }

        public bool IsFileName => ParentViewModel.IsFileName;

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
