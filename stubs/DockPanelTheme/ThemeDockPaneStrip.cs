// Stands in for the tab strip of the DockPanelSuite.ThemeVS2015 package (not served): document tabs on
// top with a close button on the active one, tool-window tabs below when a pane holds more than one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    internal class ThemeDockPaneStrip : DockPaneStripBase
    {
        const int TabPadding = 8;
        const int CloseSize = 14;

        public ThemeDockPaneStrip(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        bool IsDocument { get { return Appearance == DockPane.AppearanceStyle.Document; } }

        protected override int MeasureHeight()
        {
            if (IsDocument)
                return Font.Height + 10;
            // A tool window pane with a single content shows only its caption.
            return Tabs.Count <= 1 ? 0 : Font.Height + 8;
        }

        /// <summary>Lays the tabs out from the left, each as wide as its text (and close button).</summary>
        List<Rectangle> Layout()
        {
            var result = new List<Rectangle>();
            int x = 2;
            foreach (Tab tab in Tabs)
            {
                int width = TextRenderer.MeasureText(tab.Content.DockHandler.TabText ?? string.Empty, Font).Width + 2 * TabPadding;
                if (IsDocument)
                    width += CloseSize + 2;
                result.Add(new Rectangle(x, IsDocument ? 2 : 0, width, Height - 2));
                x += width + 1;
            }
            return result;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            int index = Tabs.IndexOf(tab);
            var layout = Layout();
            return index >= 0 && index < layout.Count ? layout[index] : Rectangle.Empty;
        }

        protected override int HitTest(Point point)
        {
            var layout = Layout();
            for (int i = 0; i < layout.Count; i++)
                if (layout[i].Contains(point))
                    return i;
            return -1;
        }

        /// <summary>
        /// Empty in this stub, unlike the package's strip, which brings the chosen tab into view.
        /// Tabs that don't fit are never scrolled to.
        /// </summary>
        protected override void EnsureTabVisible(IDockContent content) { }

        public override GraphicsPath GetOutline(int index)
        {
            var path = new GraphicsPath();
            var layout = Layout();
            if (index >= 0 && index < layout.Count)
                path.AddRectangle(RectangleToScreen(layout[index]));
            return path;
        }

        Rectangle CloseBox(Rectangle tabRect)
        {
            return new Rectangle(tabRect.Right - CloseSize - 4, tabRect.Top + (tabRect.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(VS2015LightTheme.StripBack);
            var layout = Layout();
            for (int i = 0; i < layout.Count; i++)
            {
                IDockContent content = Tabs[i].Content;
                bool selected = DockPane.ActiveContent == content;
                Rectangle rect = layout[i];
                Color back = selected
                    ? (IsDocument && DockPane.IsActiveDocumentPane ? VS2015LightTheme.ActiveBack : VS2015LightTheme.SelectedBack)
                    : VS2015LightTheme.StripBack;
                Color fore = selected && IsDocument && DockPane.IsActiveDocumentPane ? VS2015LightTheme.ActiveText : VS2015LightTheme.NormalText;
                using (var brush = new SolidBrush(back))
                    g.FillRectangle(brush, rect);
                if (!selected)
                    using (var pen = new Pen(VS2015LightTheme.InactiveBack))
                        g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                var textRect = new Rectangle(rect.X + TabPadding, rect.Y, rect.Width - 2 * TabPadding - (IsDocument ? CloseSize + 2 : 0), rect.Height);
                TextRenderer.DrawText(g, content.DockHandler.TabText, Font, textRect, fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
                if (IsDocument && selected && content.DockHandler.CloseButton)
                    VS2015LightTheme.DrawCloseGlyph(g, CloseBox(rect), fore);
            }
            if (IsDocument)
                using (var brush = new SolidBrush(DockPane.IsActiveDocumentPane ? VS2015LightTheme.ActiveBack : VS2015LightTheme.InactiveBack))
                    g.FillRectangle(brush, 0, Height - 2, Width, 2);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!IsDocument || e.Button != MouseButtons.Left)
                return;
            int index = HitTest(e.Location);
            if (index < 0 || Tabs[index].Content != DockPane.ActiveContent)
                return;
            if (CloseBox(Layout()[index]).Contains(e.Location) && DockPane.ActiveContent.DockHandler.CloseButton)
                DockPane.CloseActiveContent();
        }

        protected override void OnRefreshChanges()
        {
            base.OnRefreshChanges();
            Invalidate();
        }
    }
}
