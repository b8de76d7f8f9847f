using System;
using System.IO;
using System.Linq;

namespace BelraVex.ObmeRix.Mru
{
    /// <summary>
    /// Most-recently-used file list over a root menu item: the newest file comes first, a file is
    /// listed once, and at most maxEntries are kept. Entries read "1 path", "2 path", …; clicking
    /// one calls the clicked handler with its zero-based number and file name. The list is kept
    /// in a storage file, one path a line.
    /// </summary>
    public class MruStripMenu
    {
        public delegate void ClickedHandler(int number, string filename);

        readonly ClickedHandler _clickedHandler;
        readonly FileInfo _storage;
        readonly int _maxEntries;
        readonly IMruMenuItemFactory _itemFactory;

        public IMruRootItem RootMenuItem { get; private set; }

        public MruStripMenu(IMruRootItem rootItem, ClickedHandler clickedHandler, FileInfo storage, int maxEntries,
            IMruMenuItemFactory itemFactory)
        {
            RootMenuItem = rootItem;
            _clickedHandler = clickedHandler;
            _storage = storage;
            _maxEntries = maxEntries;
            _itemFactory = itemFactory;
        }

        public void AddFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return;
            string fullName = Path.GetFullPath(filename);

            var existing = RootMenuItem.FirstOrDefault(item =>
                string.Equals(item.Filename, fullName, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                RootMenuItem.RemoveMruItemAt(RootMenuItem.IndexOf(existing));

            RootMenuItem.Insert(0, _itemFactory.Create(fullName, string.Empty, OnItemClick));
            while (RootMenuItem.Count() > _maxEntries)
                RootMenuItem.RemoveMruItemAt(RootMenuItem.Count() - 1);
            Renumber();
        }

        public void RemoveFile(int number)
        {
            if (number < 0 || number >= RootMenuItem.Count())
                return;
            RootMenuItem.RemoveMruItemAt(number);
            Renumber();
        }

        void Renumber()
        {
            int number = 1;
            foreach (var item in RootMenuItem)
                item.Text = (number++) + " " + item.Filename;
        }

        void OnItemClick(object sender, EventArgs e)
        {
            var item = (IMruMenuItem)sender;
            _clickedHandler(RootMenuItem.IndexOf(item), item.Filename);
        }

        public void LoadFromFileStorage()
        {
            RootMenuItem.ClearMruItems();
            if (File.Exists(_storage.FullName))
            {
                // The file lists the newest first, so it is added from its last line up.
                foreach (var line in File.ReadAllLines(_storage.FullName).Where(l => l.Trim().Length > 0).Reverse())
                    AddFile(line.Trim());
            }
        }

        public void SaveToFileStorage()
        {
            if (_storage.Directory != null)
                _storage.Directory.Create();
            File.WriteAllLines(_storage.FullName, RootMenuItem.Select(item => item.Filename).ToList());
        }
    }
}
