// Stands in for VS2015LightTheme of the DockPanelSuite.ThemeVS2015 package (not served): a plain light
// theme that sets every factory the DockPanel asks for and draws the document tabs, the tool-window
// tabs and the pane captions with a close button. Docking by dragging is off under Mono (DockPanel
// turns it off there), so the drag indicators and outlines are plain.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2015LightTheme : ThemeBase
    {
        internal static readonly Color StripBack = Color.FromArgb(238, 238, 242);
        internal static readonly Color ActiveBack = Color.FromArgb(0, 122, 204);
        internal static readonly Color ActiveText = Color.White;
        internal static readonly Color SelectedBack = Color.FromArgb(250, 250, 252);
        internal static readonly Color InactiveBack = Color.FromArgb(204, 206, 219);
        internal static readonly Color NormalText = Color.FromArgb(30, 30, 30);

        public VS2015LightTheme()
        {
            Extender.DockPaneStripFactory = new StripFactory();
            Extender.DockPaneCaptionFactory = new CaptionFactory();
            Extender.AutoHideStripFactory = new AutoHideFactory();
            Extender.AutoHideWindowFactory = new AutoHideWindowFactory();
            Extender.DockWindowFactory = new DockWindowFactory();
            Extender.DockPaneSplitterControlFactory = new PaneSplitterFactory();
            Extender.WindowSplitterControlFactory = new WindowSplitterFactory();
            Extender.DockIndicatorFactory = new DockIndicatorFactory();
            Extender.DockOutlineFactory = new OutlineFactory();
            Extender.PaneIndicatorFactory = new PaneIndicatorFactory();
            Extender.PanelIndicatorFactory = new PanelIndicatorFactory();
        }

        /// <summary>Draws an "x" in the given box, used for the close buttons.</summary>
        internal static void DrawCloseGlyph(Graphics g, Rectangle box, Color color)
        {
            using (var pen = new Pen(color, 1.6f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                int inset = box.Width / 4;
                g.DrawLine(pen, box.Left + inset, box.Top + inset, box.Right - inset, box.Bottom - inset);
                g.DrawLine(pen, box.Right - inset, box.Top + inset, box.Left + inset, box.Bottom - inset);
                g.SmoothingMode = SmoothingMode.Default;
            }
        }

        class StripFactory : DockPanelExtender.IDockPaneStripFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new ThemeDockPaneStrip(pane); }
        }

        class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new ThemeDockPaneCaption(pane); }
        }

        class AutoHideFactory : DockPanelExtender.IAutoHideStripFactory
        {
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new ThemeAutoHideStrip(panel); }
        }

        class AutoHideWindowFactory : DockPanelExtender.IAutoHideWindowFactory
        {
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new DockPanel.AutoHideWindowControl(panel); }
        }

        class DockWindowFactory : DockPanelExtender.IDockWindowFactory
        {
            public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) { return new ThemeDockWindow(dockPanel, dockState); }
        }

        class ThemeDockWindow : DockWindow
        {
            public ThemeDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState) { }
        }

        class PaneSplitterFactory : DockPanelExtender.IDockPaneSplitterControlFactory
        {
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new DockPane.SplitterControlBase(pane); }
        }

        class WindowSplitterFactory : DockPanelExtender.IWindowSplitterControlFactory
        {
            public SplitterBase CreateSplitterControl(ISplitterHost host) { return new SplitterBase(); }
        }

        class DockIndicatorFactory : DockPanelExtender.IDockIndicatorFactory
        {
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler)
            {
                return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler);
            }
        }

        class OutlineFactory : DockPanelExtender.IDockOutlineFactory
        {
            public DockOutlineBase CreateDockOutline() { return new ThemeDockOutline(); }
        }

        /// <summary>Drag outline: a translucent form over the place the window would dock to.</summary>
        class ThemeDockOutline : DockOutlineBase
        {
            readonly Form _form = new Form
            {
                FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, Opacity = 0.4,
                BackColor = ActiveBack, StartPosition = FormStartPosition.Manual
            };

            protected override void OnShow()
            {
                Rectangle rect = FloatWindowBounds;
                if (DockTo is DockPane)
                    rect = ((DockPane)DockTo).RectangleToScreen(((DockPane)DockTo).DisplayingRectangle);
                else if (DockTo is DockPanel)
                    rect = ((DockPanel)DockTo).RectangleToScreen(((DockPanel)DockTo).DocumentWindowBounds);
                _form.Bounds = rect;
                _form.Show();
            }

            protected override void OnClose() { _form.Hide(); }
        }

        class PaneIndicatorFactory : DockPanelExtender.IPaneIndicatorFactory
        {
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new Indicator(); }
        }

        class PanelIndicatorFactory : DockPanelExtender.IPanelIndicatorFactory
        {
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new Indicator { DockStyle = style }; }
        }

        /// <summary>A square drag indicator: the mouse over it docks to its side.</summary>
        class Indicator : Control, DockPanel.IPaneIndicator, DockPanel.IPanelIndicator
        {
            public Indicator()
            {
                Size = new Size(24, 24);
                BackColor = ActiveBack;
            }

            public DockStyle DockStyle { get; set; } = DockStyle.Fill;
            public DockStyle Status { get; set; }

            public GraphicsPath DisplayingGraphicsPath
            {
                get { var path = new GraphicsPath(); path.AddRectangle(ClientRectangle); return path; }
            }

            public DockStyle HitTest(Point pt)
            {
                return Visible && ClientRectangle.Contains(PointToClient(pt)) ? DockStyle : DockStyle.None;
            }
        }
    }
}
