/*
 * Paints context menus and the error-list tool strip in the current colour theme through two
 * ToolStripProfessionalRenderer subclasses that share EVBENORColorTable for menu hover and
 * selection colours. Every colour is fetched from ColorThemeManager.Manager while painting, so a
 * theme change is picked up the next time an item is drawn. The menu renderer writes themed
 * BackColor and ForeColor onto strips, panels and separators before base rendering. The tool-strip
 * renderer draws checked, hovered and pressed button backgrounds itself and fills the strip with a
 * three-stop vertical gradient.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Linq;

using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid;

using BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// Renderer for context menus, covering the themed background, text, separators and submenu
    /// arrows, with hover colours from EVBENORColorTable.
    /// </summary>
    [ComVisible(false)]
    public class EVBENORContextMenuRenderer : ToolStripProfessionalRenderer 
    {
        public EVBENORContextMenuRenderer(): base(new EVBENORColorTable())
        {
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            // The arrow colour is set on the event args, so base rendering draws the submenu arrow
            // in it.
            e.ArrowColor =
                   ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuSubmenuGlyph).Value;
              base.OnRenderArrow(e);
        }

        protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs e)
        {
            // The panel's own colours are overwritten with theme colours on every paint, before
            // base rendering runs.
            e.ToolStripPanel.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value;
            e.ToolStripPanel.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuText).Value;
            base.OnRenderToolStripPanelBackground(e);
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            e.ToolStrip.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value;
            e.ToolStrip.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuText).Value;
            base.OnRenderToolStripBackground(e);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // The item area is filled with the menu background before base rendering, which then
            // draws the selection from EVBENORColorTable on top.
            SolidBrush brush = new
                    SolidBrush(ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value);
            e.Graphics.FillRectangle(brush, new Rectangle(new Point(0, 0), e.Item.Size));
              base.OnRenderMenuItemBackground(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // The separator item's background is set from the theme, and its area is then filled
            // with the menu background before base draws the separator line.
            e.Item.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuSeparatorBackground).Value;
              SolidBrush brush = new
                     SolidBrush(ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value);
            e.Graphics.FillRectangle(brush, new Rectangle(new Point(0, 0), e.Item.Size));
            e.Graphics.FillRectangle(brush, e.Item.Bounds);
              base.OnRenderSeparator(e);
        }
    }

    /// <summary>
    /// Colour table for both renderers: highlighted menu items use the three mouse-over colours,
    /// and MenuItemBorder equals the menu background, so the highlight shows no distinct border.
    /// </summary>
    class EVBENORColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected
        {
            get
            {
                return ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuMouseOverColorMain).Value;
            }
        }
        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                return ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuMouseOverColor1).Value;
            }
        }
        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                return ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuMouseOverColor2).Value;
            }
        }
        public override Color MenuItemBorder
        {
            get
            {
                return ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value;
            }
        }
    }    

    /// <summary>
    /// Renderer for the error-list tool strip: text colour follows the checked state, and checked,
    /// hovered or pressed buttons get custom backgrounds.
    /// </summary>
    [ComVisible(false)]
    public class EVBENORToolStripRenderer: ToolStripProfessionalRenderer 
    {
        public EVBENORToolStripRenderer() : base(new EVBENORColorTable())
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // The listed filter buttons are cast straight to ToolStripButton; any other item goes
            // through as, so a non-button such as a label gets the unpressed colour.
            if (e.Item == DynamicErrorListControl.Instance.toolStripButton_OP ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_Gen ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_64 ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_CS ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_MISRA ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_AUTOSAR ||
                e.Item == DynamicErrorListControl.Instance.toolStripButton_OWASP
            )
            {

                e.TextColor = ((ToolStripButton)e.Item).Checked
                                  ? ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripPressedButtonText).Value
                                  : ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripUnPressedButtonText).Value;
            }
            else
            {
                var button = e.Item as ToolStripButton;
                if (button != null && button.Checked)
                {
                    e.TextColor =
                           ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripPressedButtonText).Value;
                }
                else
                {
                    e.TextColor =
                        ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripUnPressedButtonText).Value;
                }
            }
              base.OnRenderItemText(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            e.Item.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripSeparatorBackground).Value;
            e.Item.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripSeparatorHighlight).Value;
              base.OnRenderSeparator(e);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            SolidBrush brush = new
                    SolidBrush(ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuBackgroundGradientBegin).Value);
            // The item is filled with the menu background first so that base rendering draws any
            // selection over a themed surface.
            e.Graphics.FillRectangle(brush, new Rectangle(new Point(0, 0), e.Item.Size));
              base.OnRenderMenuItemBackground(e);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor =
                   ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.MenuSubmenuGlyph).Value;
              base.OnRenderArrow(e);
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            ToolStripButton toolStripButton = e.Item as ToolStripButton;
            if (toolStripButton != null)
            {
                // Only checked, hovered (Selected) or pressed buttons are drawn here, and
                // returning skips base; plain buttons keep the base background.
                if (toolStripButton.Checked || toolStripButton.Selected || toolStripButton.Pressed)
                {
                    RenderToolStripButtonItemBackground(toolStripButton, e.Graphics, toolStripButton.Checked, toolStripButton.Pressed, toolStripButton.Selected);
                    return;
                }
            }
            base.OnRenderButtonBackground(e);
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            ToolStripDropDownButton item = e.Item as ToolStripDropDownButton;
            if (item != null)
            {
                // Drop-down buttons are never passed as checked, so they get the pressed or
                // hovered colour and no border.
                if (item.Selected || item.Pressed)
                {
                    RenderToolStripButtonItemBackground(e.Item, e.Graphics, false, item.Pressed, item.Selected);
                    return;
                }
            }
            base.OnRenderDropDownButtonBackground(e);
        }

        /// <summary>
        /// Chooses the fill: pressed and unchecked gives the pressed colour; otherwise hovered
        /// gives hovered-checked or hovered; otherwise the checked colour. For example, a checked
        /// button that is pressed and hovered skips the first branch and gets hovered-checked.
        /// </summary>
        private void RenderToolStripButtonItemBackground(ToolStripItem item, Graphics gfx, bool isChecked, bool isPressed, bool isHovered)
        {
            Point startPoint = new Point(0, 0);
            // Width and height shrink by one because DrawRectangle draws one pixel past the right
            // and bottom edges; for a 23×22 item the border covers pixels 0–22 across and 0–21
            // down, inside the item.
            Size itemSize = new Size(item.Size.Width - 1, item.Size.Height - 1);
            Rectangle itemRectangle = new Rectangle(startPoint, itemSize);

            Color backgroundColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripCheckedButtonBackground).Value;

            if (isPressed && !isChecked)
            {
                backgroundColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripPressedButtonBackground).Value;
            }
            else if (isHovered)
            {
                if (isChecked)
                {
                    backgroundColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripHoveredCheckedButtonBackground).Value;
                }
                else
                {
                    backgroundColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripHoveredButtonBackground).Value;
                }
            }

            SolidBrush backgroundBrush = new SolidBrush(backgroundColor);

            Pen borderPen = new Pen(ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripPressedButtonBorder).Value);

            gfx.FillRectangle(backgroundBrush, itemRectangle);
            
            // Only checked items get the outline in the pressed-border colour.
            if (isChecked)
            {
                gfx.DrawRectangle(borderPen, itemRectangle);
            }
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            ToolStrip toolStrip = e.ToolStrip;
            // When a strip is present, the gradient replaces base background painting entirely;
            // base runs only if ToolStrip is null.
            if (toolStrip != null)
            {
                Point startPoint = new Point(0, 0);
                Size toolStripSize = new Size(toolStrip.Size.Width - 1, toolStrip.Size.Height - 1);

                Rectangle toolStripRectangle = new Rectangle(startPoint, toolStripSize);

                //full
                LinearGradientBrush fullBackgroundGradientBrush = new LinearGradientBrush(toolStripRectangle, ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripBackgroundGradientBegin).Value, ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripBackgroundGradientEnd).Value, LinearGradientMode.Vertical);
                // InterpolationColors overrides the two constructor colours: begin sits at the top
                // (0), middle halfway down (0.5) and end at the bottom (1) of the vertical
                // gradient.
                Color[] c = new Color[]{
                       ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripBackgroundGradientBegin).Value, 
                       ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripBackgroundGradientMiddle).Value, 
                       ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripBackgroundGradientEnd).Value 
                };
                ColorBlend cb = new ColorBlend(3);
                float[] positions = new float[] { 0, 0.5f, 1 };
                cb.Positions = positions;
                cb.Colors = c;
                fullBackgroundGradientBrush.InterpolationColors = cb;

                e.Graphics.FillRectangle(fullBackgroundGradientBrush, toolStripRectangle);
                return;
            }
            base.OnRenderToolStripBackground(e);
        }
    }
}
