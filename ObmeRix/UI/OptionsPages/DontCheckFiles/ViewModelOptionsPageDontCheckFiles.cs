using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace BelraVex.ObmeRix.UI.OptionsPages.DontCheckFiles
{
    /// <summary>
    /// One list of masks on the DontCheckFiles page (a tree root): the property it edits, by its
    /// index in the control's property names, and its rows.
    /// </summary>
    public class ViewModelOptionsPageDontCheckFiles : INotifyPropertyChanged
    {
        private List<ViewModelItemOptionsPageDontCheckFiles> _options = new List<ViewModelItemOptionsPageDontCheckFiles>();

        public ViewModelOptionsPageDontCheckFiles(int indexProperty)
        {
            IndexProperty = indexProperty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int IndexProperty { get; }

        public string Header { get; set; }

        public Visibility IsVisibleButtonExplorer { get; set; }

        public bool IsFileName { get; set; }

        /// <summary>
        /// The control replaces the whole list after each change, so the tree is told to rebuild
        /// the rows.
        /// </summary>
        public List<ViewModelItemOptionsPageDontCheckFiles> Options
        {
            get { return _options; }
            set
            {
                _options = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Options)));
            }
        }
    }
}
