// Stand-in for SourceGrid.Cells (cells, views, models, controllers, editors) and
// SourceGrid.Conditions: each cell draws itself through its view, reads its value, image and
// tooltip through its models and reacts to the mouse through its controllers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevAge.Drawing;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Models;
using SourceGrid.Cells.Views;
using ContentAlignment = DevAge.Drawing.ContentAlignment;
using Padding = DevAge.Drawing.Padding;

namespace SourceGrid.Cells
{
    public interface ICellVirtual
    {
        IView View { get; set; }
        ModelContainer Model { get; }
        ControllerContainer Controller { get; }
        Editors.EditorBase Editor { get; set; }
        void AddController(IController controller);
        ICellVirtual Copy();
    }

    /// <summary>A cell shared by every row of a column.</summary>
    public class CellVirtual : ICellVirtual
    {
        public CellVirtual()
        {
            View = new Views.Cell();
            Model = new ModelContainer();
            Controller = new ControllerContainer();
            Editor = new Editors.EditorBase();
        }

        public IView View { get; set; }
        public ModelContainer Model { get; private set; }
        public ControllerContainer Controller { get; private set; }
        public Editors.EditorBase Editor { get; set; }

        public void AddController(IController controller) => Controller.Add(controller);

        /// <summary>A copy sharing the models and controllers, whose view can be replaced.</summary>
        public ICellVirtual Copy()
        {
            return new CellVirtual { View = View, Model = Model, Controller = Controller, Editor = Editor };
        }
    }
}

namespace SourceGrid.Cells.Editors
{
    /// <summary>
    /// Only the edit flag is kept and nothing is edited. SourceGrid's EditorBase is built for a
    /// value type and converts and validates the edited value.
    /// </summary>
    public class EditorBase
    {
        public bool EnableEdit { get; set; } = true;
    }
}

namespace SourceGrid.Cells.Models
{
    public interface IModel { }

    public interface IValueModel : IModel
    {
        object GetValue(CellContext cellContext);
        void SetValue(CellContext cellContext, object p_Value);
    }

    public interface IImage : IModel
    {
        Image GetImage(CellContext cellContext);
    }

    public interface IToolTipText : IModel
    {
        string GetToolTipText(CellContext cellContext);
    }

    public struct SortStatus
    {
        public SortStatus(HeaderSortStyle style, bool enableSort)
        {
            Style = style;
            EnableSort = enableSort;
        }

        public HeaderSortStyle Style { get; }
        public bool EnableSort { get; }
    }

    public interface ISortableHeader : IModel
    {
        SortStatus GetSortStatus(CellContext cellContext);
        void SetSortMode(CellContext cellContext, HeaderSortStyle style);
    }

    /// <summary>Value of a data cell: the column's property read from the bound row.</summary>
    public class DataGridValueModel : IValueModel
    {
        public object GetValue(CellContext cellContext)
        {
            var grid = (DataGrid)cellContext.Grid;
            var row = grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);
            var prop = grid.Columns[cellContext.Position.Column].PropertyColumn;
            return row == null || prop == null ? null : prop.GetValue(row);
        }

        public void SetValue(CellContext cellContext, object p_Value)
        {
            var grid = (DataGrid)cellContext.Grid;
            var row = grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);
            grid.Columns[cellContext.Position.Column].PropertyColumn?.SetValue(row, p_Value);
        }
    }

    /// <summary>Value of a header cell: its caption.</summary>
    public class ValueModel : IValueModel
    {
        private object _value;
        public ValueModel(object value) { _value = value; }
        public object GetValue(CellContext cellContext) => _value;
        public void SetValue(CellContext cellContext, object p_Value) => _value = p_Value;
    }

    /// <summary>Sort state of a column header, kept by the grid.</summary>
    public class DataGridSortableHeader : ISortableHeader
    {
        public SortStatus GetSortStatus(CellContext cellContext)
        {
            var grid = (DataGrid)cellContext.Grid;
            bool enable = grid.DataSource != null && grid.DataSource.AllowSort;
            if (grid.SortedColumn != cellContext.Position.Column)
                return new SortStatus(HeaderSortStyle.None, enable);
            return new SortStatus(grid.SortedAscending ? HeaderSortStyle.Ascending : HeaderSortStyle.Descending, enable);
        }

        public void SetSortMode(CellContext cellContext, HeaderSortStyle style)
        {
            var grid = (DataGrid)cellContext.Grid;
            grid.SortedColumn = style == HeaderSortStyle.None ? -1 : cellContext.Position.Column;
            grid.SortedAscending = style == HeaderSortStyle.Ascending;
        }
    }

    public class ModelContainer
    {
        private readonly List<IModel> _models = new List<IModel>();

        public IValueModel ValueModel { get; set; }

        public void AddModel(IModel model) => _models.Add(model);

        /// <summary>The first model assignable to the type (the value model included).</summary>
        public IModel FindModel(Type type)
        {
            if (ValueModel != null && type.IsInstanceOfType(ValueModel))
                return ValueModel;
            return _models.FirstOrDefault(type.IsInstanceOfType);
        }
    }
}

namespace SourceGrid.Cells.Controllers
{
    /// <summary>
    /// Controllers receive only mouse enter, mouse leave and click here. SourceGrid's IController
    /// also has mouse down, up and move, key, double-click, value-change and edit events.
    /// </summary>
    public interface IController
    {
        void OnMouseEnter(CellContext sender, EventArgs e);
        void OnMouseLeave(CellContext sender, EventArgs e);
        void OnClick(CellContext sender, EventArgs e);
    }

    public class ControllerBase : IController
    {
        public virtual void OnMouseEnter(CellContext sender, EventArgs e) { }
        public virtual void OnMouseLeave(CellContext sender, EventArgs e) { }
        public virtual void OnClick(CellContext sender, EventArgs e) { }
    }

    public class ControllerContainer : List<IController>
    {
        public void OnMouseEnter(CellContext c, EventArgs e) { foreach (var ctl in this.ToArray()) ctl.OnMouseEnter(c, e); }
        public void OnMouseLeave(CellContext c, EventArgs e) { foreach (var ctl in this.ToArray()) ctl.OnMouseLeave(c, e); }
        public void OnClick(CellContext c, EventArgs e) { foreach (var ctl in this.ToArray()) ctl.OnClick(c, e); }
    }

    /// <summary>Sets the grid's cursor while the mouse is over the cell.</summary>
    public class MouseCursor : ControllerBase
    {
        private readonly bool _applyOnMouseEnter;

        public MouseCursor(Cursor cursor, bool applyOnMouseEnter)
        {
            Cursor = cursor;
            _applyOnMouseEnter = applyOnMouseEnter;
        }

        public Cursor Cursor { get; set; }

        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            if (_applyOnMouseEnter)
                ApplyCursor(sender, e);
        }

        public override void OnMouseLeave(CellContext sender, EventArgs e) => ResetCursor(sender, e);

        protected void ApplyCursor(CellContext sender, EventArgs e) => sender.Grid.Cursor = Cursor;
        protected void ResetCursor(CellContext sender, EventArgs e) => sender.Grid.Cursor = Cursors.Default;
    }

    /// <summary>Shows the cell's IToolTipText model text as the grid's tooltip.</summary>
    public class ToolTipText : ControllerBase
    {
        public static readonly ToolTipText Default = new ToolTipText();

        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            var model = sender.Cell.Model.FindModel(typeof(IToolTipText)) as IToolTipText;
            string text = model?.GetToolTipText(sender);
            sender.Grid.ShowCellToolTip(text);
        }

        public override void OnMouseLeave(CellContext sender, EventArgs e) => sender.Grid.ShowCellToolTip(null);
    }
}

namespace SourceGrid.Cells.Views
{
    public interface IView : ICloneable
    {
        Color BackColor { get; set; }
        Color ForeColor { get; set; }
        Font Font { get; set; }
        void DrawCell(CellContext cellContext, Graphics graphics, Rectangle rectangle);
        Size Measure(CellContext cellContext, Graphics graphics, int width);
    }

    /// <summary>A cell drawn as background, image and text.</summary>
    public class Cell : IView
    {
        public Color BackColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public bool ImageStretch { get; set; }
        public bool WordWrap { get; set; }
        public Padding Padding { get; set; } = new Padding(2);
        public RectangleBorder Border { get; set; } = new RectangleBorder(new BorderLine(SystemColors.ControlLight, 1)) { Left = default, Top = default };

        public virtual object Clone() => MemberwiseClone();

        protected Font GetFont(CellContext c) => Font ?? c.Grid.Font;

        protected virtual void DrawBackground(CellContext c, Graphics g, Rectangle r)
        {
            Color back = BackColor.IsEmpty ? c.Grid.BackColor : BackColor;
            if (back.A > 0)
                using (var brush = new SolidBrush(back))
                    g.FillRectangle(brush, r);
        }

        public virtual void DrawCell(CellContext c, Graphics g, Rectangle r)
        {
            DrawBackground(c, g, r);
            var content = new Rectangle(r.Left + Padding.Left, r.Top + Padding.Top,
                Math.Max(0, r.Width - Padding.Left - Padding.Right), Math.Max(0, r.Height - Padding.Top - Padding.Bottom));

            var imageModel = c.Cell?.Model.FindModel(typeof(IImage)) as IImage;
            var image = imageModel?.GetImage(c);
            if (image != null)
            {
                if (ImageStretch)
                    g.DrawImage(image, content);
                else
                {
                    var p = AlignmentUtil.Place(ImageAlignment, content, image.Size);
                    g.DrawImage(image, new Rectangle(p, image.Size));
                }
            }

            string text = c.DisplayText;
            if (!string.IsNullOrEmpty(text))
            {
                Color fore = ForeColor.IsEmpty ? c.Grid.ForeColor : ForeColor;
                TextRenderer.DrawText(g, text, GetFont(c), content, fore, AlignmentUtil.ToTextFlags(TextAlignment, WordWrap));
            }
            Border.Draw(g, r);
        }

        public virtual Size Measure(CellContext c, Graphics g, int width)
        {
            string text = c.DisplayText;
            int inner = Math.Max(1, width - Padding.Left - Padding.Right);
            Size size = string.IsNullOrEmpty(text)
                ? new Size(0, GetFont(c).Height)
                : TextRenderer.MeasureText(g, text, GetFont(c), new Size(inner, int.MaxValue), AlignmentUtil.ToTextFlags(ContentAlignment.TopLeft, WordWrap));
            return new Size(size.Width + Padding.Left + Padding.Right, size.Height + Padding.Top + Padding.Bottom);
        }
    }

    /// <summary>A cell whose text is drawn underlined, as a link.</summary>
    public class Link : Cell
    {
        public Link()
        {
            ForeColor = Color.Blue;
            Font = new Font(Control.DefaultFont, FontStyle.Underline);
        }
    }

    /// <summary>A column header: a raised background, the caption and the sort arrow.</summary>
    public class ColumnHeader : Cell
    {
        public ColumnHeader()
        {
            BackColor = SystemColors.Control;
            Border = new RectangleBorder(new BorderLine(SystemColors.ControlDark, 1)) { Left = default, Top = default };
        }

        public override void DrawCell(CellContext c, Graphics g, Rectangle r)
        {
            base.DrawCell(c, g, r);
            var sortable = c.Cell?.Model.FindModel(typeof(ISortableHeader)) as ISortableHeader;
            if (sortable == null)
                return;
            var style = sortable.GetSortStatus(c).Style;
            if (style == HeaderSortStyle.None || r.Width < 16)
                return;
            int x = r.Right - 10, y = r.Top + r.Height / 2;
            Point[] arrow = style == HeaderSortStyle.Ascending
                ? new[] { new Point(x - 4, y + 2), new Point(x + 4, y + 2), new Point(x, y - 3) }
                : new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 3) };
            using (var brush = new SolidBrush(ForeColor.IsEmpty ? c.Grid.ForeColor : ForeColor))
                g.FillPolygon(brush, arrow);
        }
    }
}

namespace SourceGrid.Conditions
{
    public delegate bool EvaluateFunctionDelegate(DataGridColumn column, int gridRow, object itemRow);

    public interface ICondition
    {
        bool Evaluate(DataGridColumn column, int gridRow, object itemRow);
        Cells.ICellVirtual ApplyCondition(Cells.ICellVirtual cell);
    }

    /// <summary>Draws the cell with another view when the evaluate function holds for its row.</summary>
    public class ConditionView : ICondition
    {
        public ConditionView(IView view)
        {
            View = view;
        }

        public IView View { get; set; }
        public EvaluateFunctionDelegate EvaluateFunction { get; set; }

        public bool Evaluate(DataGridColumn column, int gridRow, object itemRow)
        {
            return EvaluateFunction != null && EvaluateFunction(column, gridRow, itemRow);
        }

        public Cells.ICellVirtual ApplyCondition(Cells.ICellVirtual cell)
        {
            var copy = cell.Copy();
            copy.View = View;
            return copy;
        }
    }
}
