// Stand-in for DevAge.ComponentModel and DevAge.Drawing (the helper library that ships with
// SourceGrid): the bound list over a DataView and the drawing value types the grid views use.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DevAge.ComponentModel
{
    /// <summary>A list the DataGrid binds to: rows, their properties and sorting.</summary>
    public interface IBoundList
    {
        int Count { get; }
        object this[int index] { get; }
        int IndexOf(object item);
        bool AllowSort { get; set; }
        void ApplySort(ListSortDescriptionCollection sorts);
        PropertyDescriptorCollection GetItemProperties();
        PropertyDescriptor GetItemProperty(string name, StringComparison comparison);
        event ListChangedEventHandler ListChanged;
    }

    /// <summary>Binds a DataView: its rows are the DataRowViews of the view, in the view's order.</summary>
    public class BoundDataView : IBoundList
    {
        private readonly DataView _dataView;

        public BoundDataView(DataView dataView)
        {
            _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));
            AllowSort = true;
            _dataView.ListChanged += (s, e) => ListChanged?.Invoke(this, e);
        }

        public DataView DataView => _dataView;
        public int Count => _dataView.Count;
        public object this[int index] => _dataView[index];
        public bool AllowSort { get; set; }
        public event ListChangedEventHandler ListChanged;

        public int IndexOf(object item)
        {
            var rowView = item as DataRowView;
            if (rowView == null)
                return -1;
            for (int i = 0; i < _dataView.Count; i++)
            {
                if (ReferenceEquals(_dataView[i].Row, rowView.Row))
                    return i;
            }
            return -1;
        }

        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            ((IBindingListView)_dataView).ApplySort(sorts ?? new ListSortDescriptionCollection());
            if (sorts == null)
                _dataView.Sort = string.Empty;
        }

        public PropertyDescriptorCollection GetItemProperties()
        {
            return ((ITypedList)_dataView).GetItemProperties(null);
        }

        public PropertyDescriptor GetItemProperty(string name, StringComparison comparison)
        {
            foreach (PropertyDescriptor prop in GetItemProperties())
            {
                if (string.Equals(prop.Name, name, comparison))
                    return prop;
            }
            return null;
        }
    }
}

namespace DevAge.Drawing
{
    public enum ContentAlignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight
    }

    public enum HeaderSortStyle
    {
        None,
        Ascending,
        Descending
    }

    public struct Padding
    {
        public int Left, Top, Right, Bottom;

        public Padding(int all) : this(all, all, all, all) { }

        public Padding(int left, int top, int right, int bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public struct BorderLine
    {
        public int Width;
        public Color Color;

        public BorderLine(Color color, int width)
        {
            Color = color; Width = width;
        }
    }

    public struct RectangleBorder
    {
        public BorderLine Left, Top, Right, Bottom;

        public RectangleBorder(BorderLine all)
        {
            Left = Top = Right = Bottom = all;
        }

        internal void Draw(Graphics g, Rectangle r)
        {
            DrawLine(g, Top, r.Left, r.Top, r.Right - 1, r.Top);
            DrawLine(g, Bottom, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            DrawLine(g, Left, r.Left, r.Top, r.Left, r.Bottom - 1);
            DrawLine(g, Right, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
        }

        private static void DrawLine(Graphics g, BorderLine line, int x1, int y1, int x2, int y2)
        {
            if (line.Width <= 0)
                return;
            using (var pen = new Pen(line.Color, line.Width))
                g.DrawLine(pen, x1, y1, x2, y2);
        }
    }

    internal static class AlignmentUtil
    {
        public static TextFormatFlags ToTextFlags(ContentAlignment a, bool wordWrap)
        {
            TextFormatFlags f = TextFormatFlags.NoPrefix | (wordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            switch (a)
            {
                case ContentAlignment.TopCenter: f |= TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.TopRight: f |= TextFormatFlags.Right; break;
                case ContentAlignment.MiddleLeft: f |= TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.MiddleCenter: f |= TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.MiddleRight: f |= TextFormatFlags.VerticalCenter | TextFormatFlags.Right; break;
                case ContentAlignment.BottomLeft: f |= TextFormatFlags.Bottom; break;
                case ContentAlignment.BottomCenter: f |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.BottomRight: f |= TextFormatFlags.Bottom | TextFormatFlags.Right; break;
            }
            return f;
        }

        public static Point Place(ContentAlignment a, Rectangle r, Size s)
        {
            int x = r.Left, y = r.Top;
            switch (a)
            {
                case ContentAlignment.TopCenter: case ContentAlignment.MiddleCenter: case ContentAlignment.BottomCenter:
                    x = r.Left + (r.Width - s.Width) / 2; break;
                case ContentAlignment.TopRight: case ContentAlignment.MiddleRight: case ContentAlignment.BottomRight:
                    x = r.Right - s.Width; break;
            }
            switch (a)
            {
                case ContentAlignment.MiddleLeft: case ContentAlignment.MiddleCenter: case ContentAlignment.MiddleRight:
                    y = r.Top + (r.Height - s.Height) / 2; break;
                case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight:
                    y = r.Bottom - s.Height; break;
            }
            return new Point(x, y);
        }
    }
}
