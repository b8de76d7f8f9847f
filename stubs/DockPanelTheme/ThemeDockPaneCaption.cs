// Stands in for the pane caption and auto-hide strip of the DockPanelSuite.ThemeVS2015 package (not
// served): a caption bar with the window's title and a close button; auto-hidden windows as text tabs.
using System.Drawing;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    internal class ThemeDockPaneCaption : DockPaneCaptionBase
    {
        const int CloseSize = 14;

        public ThemeDockPaneCaption(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        protected override int MeasureHeight() { return Font.Height + 8; }

        Rectangle CloseBox
        {
            get { return new Rectangle(Width - CloseSize - 4, (Height - CloseSize) / 2, CloseSize, CloseSize); }
        }

        bool HasClose
        {
            get { return DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButton; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            Color back = DockPane.IsActivated ? VS2015LightTheme.ActiveBack : VS2015LightTheme.InactiveBack;
            Color fore = DockPane.IsActivated ? VS2015LightTheme.ActiveText : VS2015LightTheme.NormalText;
            g.Clear(back);
            var textRect = new Rectangle(4, 0, Width - CloseSize - 12, Height);
            TextRenderer.DrawText(g, DockPane.CaptionText, Font, textRect, fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            if (HasClose)
                VS2015LightTheme.DrawCloseGlyph(g, CloseBox, fore);
        }

        /// <summary>
        /// Only the close button answers clicks here, unlike the package's caption, which also has
        /// an auto-hide (pin) button and an options button, so a window can't be auto-hidden from
        /// its caption.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left && HasClose && CloseBox.Contains(e.Location))
                DockPane.CloseActiveContent();
        }

        protected override void OnRefreshChanges()
        {
            base.OnRefreshChanges();
            Invalidate();
        }
    }

    internal class ThemeAutoHideStrip : AutoHideStripBase
    {
        public ThemeAutoHideStrip(DockPanel panel) : base(panel)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        protected override int MeasureHeight() { return Font.Height + 8; }

        bool HasTabs
        {
            get { return PanesLeft.Count + PanesRight.Count + PanesTop.Count + PanesBottom.Count > 0; }
        }

        /// <summary>
        /// The strip lies over the whole panel and relies on a window region to let the windows
        /// below show through, which Mono doesn't honour: without auto-hidden windows it takes no
        /// room at all.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (HasTabs)
                base.SetBoundsCore(x, y, width, height, specified);
            else
                base.SetBoundsCore(0, 0, 0, 0, specified);
        }

        protected override void OnRefreshChanges()
        {
            base.OnRefreshChanges();
            if (!HasTabs && Width > 0)
                SetBoundsCore(0, 0, 0, 0, BoundsSpecified.All);
            Invalidate();
        }

        /// <summary>The tabs of one side, laid out along its strip (vertical sides top to bottom).</summary>
        Rectangle TabRect(DockState state, int index)
        {
            Rectangle strip = GetTabStripRectangle(state);
            bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
            // Every tab gets a fixed 120 pixels whatever its text, unlike the package's strip,
            // which sizes each tab to its text.
            int step = 120;
            return vertical
                ? new Rectangle(strip.X, strip.Y + index * step, strip.Width, step - 2)
                : new Rectangle(strip.X + index * step, strip.Y, step - 2, strip.Height);
        }

        static readonly DockState[] Sides =
            { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };

        PaneCollection PanesOf(DockState state)
        {
            switch (state)
            {
                case DockState.DockLeftAutoHide: return PanesLeft;
                case DockState.DockRightAutoHide: return PanesRight;
                case DockState.DockTopAutoHide: return PanesTop;
                default: return PanesBottom;
            }
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            foreach (var state in Sides)
            {
                int i = 0;
                foreach (Pane pane in PanesOf(state))
                    foreach (Tab t in pane.AutoHideTabs)
                    {
                        if (t == tab)
                            return TabRect(state, i);
                        i++;
                    }
            }
            return Rectangle.Empty;
        }

        protected override IDockContent HitTest(Point point)
        {
            foreach (var state in Sides)
            {
                int i = 0;
                foreach (Pane pane in PanesOf(state))
                    foreach (Tab t in pane.AutoHideTabs)
                    {
                        if (TabRect(state, i).Contains(point))
                            return t.Content;
                        i++;
                    }
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(VS2015LightTheme.StripBack);
            foreach (var state in Sides)
            {
                int i = 0;
                foreach (Pane pane in PanesOf(state))
                    foreach (Tab t in pane.AutoHideTabs)
                    {
                        Rectangle rect = TabRect(state, i++);
                        using (var pen = new Pen(VS2015LightTheme.InactiveBack))
                            g.DrawRectangle(pen, rect);
                        TextRenderer.DrawText(g, t.Content.DockHandler.TabText, Font, rect, VS2015LightTheme.NormalText,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
                    }
            }
        }
    }
}
