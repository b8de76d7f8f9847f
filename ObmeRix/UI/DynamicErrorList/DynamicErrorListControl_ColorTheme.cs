/*
 * Applies the current color theme to the error-list grid, its toolstrips and menus, draws several
 * toolbar icons in code, and handles a set of grid and toolstrip events. UpdateColorTheme reads
 * every color from ColorThemeManager.Manager. It walks each grid column and that column's
 * condition views, then themes toolstrip buttons and search boxes, and finally rebuilds icons
 * through UpdateToolstripIcons and UpdateContextMenuIcons. Icons are either drawn in black or
 * taken from resources, then passed to ProcessingEngine.PluginInstance.ApplyColorTheme with a
 * background color index. The other handlers read the grid's selected DataRowView rows by fixed
 * item indexes to enable buttons, toggle importance marks, save column widths and navigate to
 * source positions from linked list boxes.
 */
using Microsoft.VisualStudio.Shell;
using BelraVex.ObmeRix.CommonTypes;
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;
using SourceGrid.Selection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public partial class DynamicErrorListControl
  {
    /// <summary>
    /// Themes the whole control in one pass. Grid colors come first, then per-column header,
    /// data-cell and condition views, then toolstrip items and search boxes, and icons last.
    /// </summary>
    public void UpdateColorTheme()
    {
      // Any failure inside goes to ProcessInternalError, and the finally block still re-enables
      // painting and refreshes, so a partly applied theme is still drawn.
      try
      {
        PVSErrorList.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridBackground).Value;
        PVSErrorList.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridText).Value;
        // The cast assumes the grid uses row selection; any other selection type throws and lands
        // in the catch. Both selection colors are transparent, so the selection layer adds no tint
        // over the colors the condition views set.
        RowSelection rs = (RowSelection)PVSErrorList.Selection;
        rs.BackColor = Color.Transparent;
        rs.FocusBackColor = Color.Transparent;


        foreach (var column in PVSErrorList.Columns)
        {
          // Each column gets a new header view instance, replacing the previous one, before its
          // colors are set.
          column.HeaderCell.View = new ColumnHeaderSolidBlack();
          column.HeaderCell.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridHeaderBackground).Value;
          column.HeaderCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridHeaderText).Value;
          column.DataCell.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridBackground).Value;
          column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridText).Value;

          // Every branch ends with continue, so a condition gets only the first matching style.
          // Any condition type that is also a ConditionView must be tested above the generic
          // check, or it would take the plain grid colors.
          foreach (var cond in column.Conditions)
          {
            if(cond is SelectedAndRetiredConditionView)
            {
              var c = cond as SelectedAndRetiredConditionView;

              c.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridSelection, 150);
              c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.RetiredMessageText).Value;
              continue;
            }

            if (cond is SelectionConditionView)
            {
              var c = cond as SelectionConditionView;
              c.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridSelection, 150);
              // The column's position in the collection decides the selected text color: positions
              // 3 and 4 get the link color and every other column gets the normal text color.
              var colIdx = PVSErrorList.Columns.IndexOf(column);

              if (colIdx == 3 || colIdx == 4)
                c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridLink).Value;
              else
                c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridText).Value;
              
              continue;
            }

            if(cond is FilteredEmptyTableConditionView)
            {
              var c = cond as FilteredEmptyTableConditionView;
              Color backColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridHeaderBackground).Value;
              // The header background is passed through ChangeBrightness with 25 to tint the empty
              // filtered-table row; the link variant below uses the same tint with the link color
              // for text.
              c.View.BackColor = ColorThemeManager.Manager.ChangeBrightness(backColor, 25);
              c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value;
              continue;
            }
            if(cond is FilteredEmptyTableConditionLinkView)
            {
              var c = cond as FilteredEmptyTableConditionLinkView;
              Color backColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridHeaderBackground).Value; ;
              c.View.BackColor = ColorThemeManager.Manager.ChangeBrightness(backColor, 25);
              c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridLink).Value;
              continue;
            }
            if(cond is RetiredMessageConditionView)
            {
              var c = cond as RetiredMessageConditionView;
              c.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridBackground).Value;
              c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.RetiredMessageText).Value;
              continue;
            }
            //Fallback for all conditions
            if (cond is ConditionView)
            {
              var c = cond as ConditionView;
              c.View.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridBackground).Value;
              c.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridText).Value;
              continue;
            }
          }

          // Overrides the data-cell foreground set above: column 10 draws its text in the
          // background color, so the text blends into the cell.
          if(column.Index == 10)
          {
            column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridBackground).Value;
          }

          // Columns 3, 4 and 5 replace the normal data-cell foreground with the link color; the
          // continue only skips to the next column.
          if (column.Index == 3 || column.Index == 4 || column.Index == 5)
          {
            column.DataCell.View.ForeColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridLink).Value;
            continue;
          }
        }

        // Message-level buttons recolor themselves through their own UpdateColorTheme; other
        // toolstrip items get their look from the icon rebuild below.
        foreach (var item in PVSToolStrip.Items)
        {
          if (item is ToolStripMessageLevelButton)
          {
            (item as ToolStripMessageLevelButton).UpdateColorTheme();
          }
        }

        foreach (var item in FiltersToolStrip.Items)
        {
          if (item is CustomToolStripTextBox)
          {
            CustomToolStripTextBox tb = (CustomToolStripTextBox)item;
            tb.BackColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldBackground).Value;
            // A box in default state uses the default-text color, any other box the normal search
            // text color.
            tb.ForeColor = tb.IsDefaultState ? ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value : ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldText).Value;
          }
        }
        // Icons are rebuilt on every theme change because each one is recolored against a theme
        // background index.
        UpdateToolstripIcons();
        UpdateContextMenuIcons();
      }
      catch(Exception x)
      {
        Utility.ProcessInternalError(x);
      }
      finally
      {
        // Cleared even after a failure, so the control does not stay with painting disabled; both
        // refreshes then repaint with whatever colors were applied.
        isPaintDisabled = false;
        PVSToolStrip.Refresh();
        this.Refresh();
      }
    }

    private void UpdateContextMenuIcons()
    {
      // The star is drawn in DarkOrange and is not passed to ApplyColorTheme, so it looks the same
      // under every theme.
      markSelecledMessagesAsImportantToolStripMenuItem.Image = EVBENORImageModel.DrawFigure(EVBENORImageModel.Figure.FavStarToggled, Color.DarkOrange);
    }

    /// <summary>
    /// Runs the three drawing routines for the navigation, filter and additional-actions icons,
    /// then recolors the resource-based icons.
    /// </summary>
    private void UpdateToolstripIcons()
    {
      // Repaint icons
      RecreateNavigationIcons();
      RecreateFilterIcon();
      RecreateAdditionalActionsIcon();

      ColorizeToolstripAndMenuIcons();
    }

    private void UpdateShortcutKeyDisplayStringsForToolStripMenu()
    {
      // Fills the shortcut text from the current key bindings only while the flag is set.
      if (_needSetMenuShortcuts)
      {
        markSelectedErrorsAsFalseAlarmsToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputMarkSelectedMessagesAsFalseAlarms);
        removeFalseToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages);
        addSelectedMessagesToSuppressionBaseToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputAddSelectedMessagesToSuppressFile);
        removeFromRetiredMessagesToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputRemoveSelectedMessagesFromSuppressFile);
        markSelecledMessagesAsImportantToolStripMenuItem.ShortcutKeyDisplayString = ProcessingEngine.PluginInstance.GetKeyBindingsForCommand(ObmeRixGLobalCommands.AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant);
        // Clearing the flag makes later calls do nothing until something sets it again, so
        // bindings changed afterwards are not picked up here.
        _needSetMenuShortcuts = false;
      }
    }

    private void ColorizeToolstripAndMenuIcons()
    {
      // Menu items are themed against the menu background begin color; the toolstrip buttons below
      // use the toolstrip background begin color instead.
      var toolstripAndMenuIcons = new Dictionary<ToolStripItem, Image>
      {
        {
          markSelectedErrorsAsFalseAlarmsToolStripMenuItem,
          Resources.Icon_FalseAlarms
        },
        {
          removeFalseToolStripMenuItem,
          Resources.Icon_FalseAlarmsRemove
        },
        {
          copyToolStripMenuItem,
          Resources.Icon_Copy
        },
        {
          addSelectedMessagesToSuppressionBaseToolStripMenuItem,
          Resources.Icon_suppression
        },
      };

      foreach (var item in toolstripAndMenuIcons)
      {
        // The as-cast yields null for a resource that is not a Bitmap, and that null is what
        // ApplyColorTheme receives.
        Bitmap bitmap = ProcessingEngine.PluginInstance.ApplyColorTheme(item.Value as Bitmap, EVBENORColorIndexes.MenuBackgroundGradientBegin);
        item.Key.Image = bitmap;
      }

      // The pause/resume icon is chosen at the time this runs: the pause icon while there is no
      // execution dialog or its WantPause is 0, the play icon otherwise. The icon only follows a
      // state change when this method runs again.
      var toolstripIcons = new Dictionary<ToolStripItem, Image>
      {
        {
          toolStripButtonDontCheckFiles,
          Resources.Icon_DontCHeckFiles
        },
        {
          toolStripButtonSuppressAll,
          Resources.Icon_suppression
        },
        {
          toolStripButtonFA,
          Resources.Icon_FalseAlarms
        },
        {
          toolStripButton_ClearFilters,
          Resources.icon_clear
        },
        {
          toolStripButtonShowBestWarnings,
          Resources.icoBestWarnings
        },
        {
          toolStripButtonReloadReport,
          Resources.icoCheckForUpdates
        },
        {
          toolStripButton_Help,
          Resources.icoShowDocumentationHtml
        },
        {
          toolRevealProgress,
          Resources.icoOutputWindow
        },
        {
          toolPauseResumeAnalysis,
          _execDlg == null || _execDlg.WantPause == 0
            ? Resources.icoPause
            : Resources.icoPlay
        },
        {
          toolStopAnalysis,
          Resources.icoStop
        }
      };

      // The base 22x22 size is scaled by DPI over 96. At 144 DPI the factor is 1.5 and the icon
      // becomes 33x33; at 96 DPI it stays 22x22.
      const int iconHeight = 22;
      const int iconWidth = 22;
      foreach (var item in toolstripIcons)
      {
        Bitmap bitmap = ProcessingEngine.PluginInstance.ApplyColorTheme(item.Value as Bitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);

        var dpi = GetDpi();
        float coef = dpi / 96f;

        // Only these two buttons, matched by their Name strings, are resized; every other item
        // keeps the bitmap that ApplyColorTheme returns. Renaming either control takes it out of
        // resizing.
        if(item.Key.Name == "toolStripButtonShowBestWarnings" || item.Key.Name == "toolStripButton_Help")
        {
          item.Key.Image = DynamicErrorListUtils.ResizeImage(bitmap, new Size((int)(iconHeight * coef), (int)(iconWidth * coef)));
        }
        else
        {
          item.Key.Image = bitmap;
        }
      }
    }
    /// <summary>
    /// Returns the horizontal DPI of a Graphics created for this control and disposed right after.
    /// The caller applies that single value to both width and height.
    /// </summary>
    private float GetDpi()
    {
      float dpi;
      using (var graphics = CreateGraphics())
      {
        dpi = graphics.DpiX;
      }

      return dpi;

    }
    private void RecreateNavigationIcons()
    {
      // With a 16x16 canvas and a 10x10 arrow, both offsets are 3, giving an upward triangle at
      // (8,3), (13,13) and (3,13), drawn in black before theming.
      Color arrowColor = Color.Black;
      int width = 16, height = 16,
          arrowWidth = 10, arrowHeight = 10,
          xOffset = (width - arrowWidth) / 2, yOffset = (height - arrowHeight) / 2;


      var bitmap = new Bitmap(width, height);
      var topArrow = new[]
      {
                new Point(width / 2, yOffset),
                new Point(width - xOffset, height - yOffset),
                new Point(xOffset, height - yOffset)
            };
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        g.SmoothingMode = SmoothingMode.HighQuality;
        using (var fillBrush = new SolidBrush(arrowColor))
        {
          g.FillPolygon(fillBrush, topArrow);
        }
      }
      toolStripButton_PrevMsg.Image = ProcessingEngine.PluginInstance.ApplyColorTheme(bitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);

      // Cloning before the flip leaves the bitmap already passed for the previous button
      // unchanged. Rotate180FlipX equals a vertical flip, which turns the up arrow into a down
      // arrow for the next button.
      bitmap = bitmap.Clone() as Bitmap;
      bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
      toolStripButton_NextMsg.Image = ProcessingEngine.PluginInstance.ApplyColorTheme(bitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
    }

    private void RecreateFilterIcon()
    {
      Color funnelColor = Color.Black;
      int width = 14, height = 14;


      var bitmap = new Bitmap(width, height);
      // On the 14x14 canvas the points are (0,0), (14,0), (8.4,5.6), (8.4,14), (5.6,10.5) and
      // (5.6,5.6): a wide top narrowing to a stem whose right edge runs lower than its left.
      var funnel = new PointF[6]
      {
                new PointF(0, 0),
                new PointF(width, 0),
                new PointF(0.6f * width, 0.4f * height),
                new PointF(0.6f * width, height),
                new PointF(0.4f * width, 0.75f * height),
                new PointF(0.4f * width, 0.4f * height)
      };
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        g.SmoothingMode = SmoothingMode.HighQuality;
        using (var fillBrush = new SolidBrush(funnelColor))
        {
          g.FillPolygon(fillBrush, funnel);
        }
      }
      toolStripButton_Filters.Image = ProcessingEngine.PluginInstance.ApplyColorTheme(bitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
    }

    private void RecreateAdditionalActionsIcon()
    {
      Color iconColor = Color.Black;
      int width = 20, height = 14,
          stemThickness = 2;


      var bitmap = new Bitmap(width, height);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        // Antialiasing is off so the 2-pixel lines stay sharp. The lines are drawn at y = 2, 7 and
        // 12 across the full 20-pixel width, giving three bars.
        g.SmoothingMode = SmoothingMode.None;
        using (var pen = new Pen(iconColor, stemThickness))
        {
          g.DrawLine(pen, 0, stemThickness, width, stemThickness);
          g.DrawLine(pen, 0, height / 2, width, height / 2);
          g.DrawLine(pen, 0, height - stemThickness, width, height - stemThickness);
        }
      }
      toolStripButtonAdditionalActions.Image = ProcessingEngine.PluginInstance.ApplyColorTheme(bitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
    }

    /// <summary>
    /// Any selection change recomputes button states; errors go to ProcessInternalError rather than
    /// out of the grid event.
    /// </summary>
    private void Selection_SelectionChanged(object sender, SourceGrid.RangeRegionChangedEventArgs e)
    {
      try
      {
        RecalculateToolStripButtonEnablability();
      }
      catch (Exception x)
      {
        Utility.ProcessInternalError(x);
      }
    }

    /// <summary>
    /// Does nothing while AdditionalActionsToolStrip is hidden, so button states stay as they were
    /// until this runs again with the strip visible.
    /// </summary>
    private void RecalculateToolStripButtonEnablability()
    {
      if (AdditionalActionsToolStrip.Visible)
      {
        // A null selection is treated as an empty one, which gives a count of 0 and a disabled
        // false-alarm button.
        var selectedRows = PVSErrorList.SelectedDataRows ?? new object[0];
        int count = selectedRows.Length;
        bool haveRetiredMessages = _plogController.RetiredMessagesCount > 0;

        toolStripButtonDontCheckFiles.Enabled = CalcDontCheckFilesElementState();
        toolStripButtonFA.Enabled = count > 0;

        toolStripButtonShowSuppressMessages.Enabled = haveRetiredMessages;
        // The button shows the "show" text while retired messages are separated and the "hide"
        // text otherwise.
        toolStripButtonShowSuppressMessages.Text =
          _plogController.RetiredMessagesAreSeparated
          ? Resources.ButtonShowSuppressMessagesText
          : Resources.ButtonHideSuppressMessagesText;

        // Needs retired messages to exist and at least one entry in the displayed suppress files
        // list.
        toolStripButtonOpenDisplayedSuppressFiles.Enabled = haveRetiredMessages && toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Count > 0;
        toolStripButtonOpenAnalyzedSourceFiles.Enabled = CalcOpenAnalyzedSourceFilesElementState();
      }
    }

    /// <summary>
    /// Enabled only for exactly one selected row: none or two selected rows return false, and a
    /// single row passes unless item 6 is a blank string or equals "TRIAL RESTRICTION" in any
    /// letter case.
    /// </summary>
    private bool CalcDontCheckFilesElementState()
    {
      var selectedRows = PVSErrorList.SelectedDataRows ?? new object[0];

      if (selectedRows.Length != 1)
      {
        return false;
      }

      // The cast assumes each selected row is a DataRowView. Item 6 is rejected only when it is a
      // string, so a non-string value such as DBNull leaves the button enabled.
      var firstSelectedRowItems = ((System.Data.DataRowView)selectedRows.First()).Row.ItemArray;
      var errorCodeField = firstSelectedRowItems[6];
      if (errorCodeField is string && (string.IsNullOrWhiteSpace((string)errorCodeField) || ((string)errorCodeField).Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase)))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Applies the same single-row and item 6 rules as CalcDontCheckFilesElementState, and also
    /// requires that item 17 of the row is not a blank string.
    /// </summary>
    private bool CalcOpenAnalyzedSourceFilesElementState()
    {
      var selectedRows = PVSErrorList.SelectedDataRows ?? new object[0];

      if (selectedRows.Length != 1)
      {
        return false;
      }

      var firstSelectedRow = (System.Data.DataRowView)selectedRows.First();

      var firstSelectedRowItems = firstSelectedRow.Row.ItemArray;
      var errorCodeField = firstSelectedRowItems[6];
      if (errorCodeField is string && (string.IsNullOrWhiteSpace((string)errorCodeField) || ((string)errorCodeField).Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase)))
      {
        return false;
      }

      var sourcePathField = firstSelectedRow.Row.ItemArray[17];
      if (sourcePathField is string && string.IsNullOrWhiteSpace((string)sourcePathField))
      {
        return false;
      }

      return true;
    }

    internal void MarkSelecledMessagesAsImportant()
    {
      try
      {
        var selectedRows = PVSErrorList.SelectedDataRows ?? new object[0];
        // Selections over 1000 rows are refused with a message before any row is touched.
        if (selectedRows.Length > 1000)
        {
          Utility.InformationMessage(Resources.TooManySelected);
          return;
        }
        // True when any selected row is not yet important, so a mixed selection gets marked as a
        // whole. With 3 rows of which 2 are important, all 3 become important; only when all 3 are
        // important are all unmarked.
        bool wannaMarkAsImportant = selectedRows.Any(row => !GetImportanceValue((System.Data.DataRowView)row));

        foreach (System.Data.DataRowView item in selectedRows)
        {
          ToggleImportanceMark(item, wannaMarkAsImportant);
        }
        // After toggling, incremental logs are not flagged as modified.
        if (!ProcessingEngine.Instance.CurrentLogIsIncremental)
        {
          LogModified = true;
        }
        // Visible rows are resized once after all toggles rather than once per row.
        PVSErrorList.AutoSizeVisibleRows();
      }
      catch (Exception x)
      {
        Utility.ProcessInternalError(x);
      }
    }

    private void markSelecledMessagesAsImportantToolStripMenuItem_Click(object sender, EventArgs e)
    {
      MarkSelecledMessagesAsImportant();
    }
    /// <summary>
    /// Unchecks a group button whose analysis group is disabled in settings. For Gen, OWASP and OP,
    /// both the base flag and the Cs flag must be set; any other button is left as it is.
    /// </summary>
    private void toolStripGroupButtonCheckedChanged(object sender, EventArgs e)
    {
      var toolButton = sender as ToolStripButton;
      if (toolButton == null)
      {
        return;
      }

      var needChangeChecked = false;
      if (
        ((toolButton == toolStripButton_Gen)                 && SettingsManager.Instance.Settings.DisableGAAnalysis         && SettingsManager.Instance.Settings.DisableGAAnalysisCs) || 
        ((toolButton == toolStripButton_CS)                  && SettingsManager.Instance.Settings.DisableCSAnalysis) || 
        ((toolButton == toolStripButton_MISRA)               && SettingsManager.Instance.Settings.DisableMISRAAnalysis) || 
        ((toolButton == toolStripButton_AUTOSAR)             && SettingsManager.Instance.Settings.DisableAUTOSARAnalysis) || 
        ((toolButton == toolStripButton_OWASP)               && SettingsManager.Instance.Settings.DisableOWASPAnalysis      && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs) || 
        ((toolButton == toolStripButton_64)                  && SettingsManager.Instance.Settings.Disable64BitAnalysis) || 
        (toolButton == toolStripButton_OP                    && SettingsManager.Instance.Settings.DisableOPAnalysis         && SettingsManager.Instance.Settings.DisableOPAnalysisCs))
      {
        needChangeChecked = true;
      }

      if (needChangeChecked)
      {
        // This only unchecks; re-enabling the group in settings does not check the button again
        // here.
        toolButton.Checked = false;
      }
    }

    private void toolStripButtonGroupEnabledChanged(object sender, EventArgs e)
    {
      // While processing runs, the tooltip is left unchanged.
      if (ProcessingStarted.IsRunning)
      {
        return;
      }

      var toolButton = sender as ToolStripButton;
      if (toolButton == null)
      {
        return;
      }

      var groupDisabled = false;
      if (toolButton == toolStripButton_Gen)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableGAAnalysis      && SettingsManager.Instance.Settings.DisableGAAnalysisCs;
      }
      else if (toolButton == toolStripButton_CS)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableCSAnalysis;
      }
      else if (toolButton == toolStripButton_MISRA)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableMISRAAnalysis;
      }
      else if (toolButton == toolStripButton_AUTOSAR)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableAUTOSARAnalysis;
      }
      else if (toolButton == toolStripButton_OWASP)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs;
      }
      else if (toolButton == toolStripButton_64)
      {
        groupDisabled = SettingsManager.Instance.Settings.Disable64BitAnalysis;
      }
      else if (toolButton == toolStripButton_OP)
      {
        groupDisabled = SettingsManager.Instance.Settings.DisableOPAnalysis      && SettingsManager.Instance.Settings.DisableOPAnalysisCs;
      }
      else
      {
        return;
      }

      // When the group is disabled, the DisabledInOptions text is appended only if it is not
      // already there, so it is never doubled. When the group is enabled, Replace removes it,
      // leaving the tooltip without that text.
      toolButton.ToolTipText = groupDisabled
        ? !toolButton.ToolTipText.Contains(Resources.DisabledInOptions)
          ? toolButton.ToolTipText = toolButton.ToolTipText + Resources.DisabledInOptions
          : toolButton.ToolTipText
        : toolButton.ToolTipText.Replace(Resources.DisabledInOptions, string.Empty);
    }

    private void RefreshValues(object sender, EventArgs arguments)
    {
      // Invalidate only queues a repaint; nothing is painted synchronously here.
      this.Invalidate();
    }

    private void ColWidthChanged(object sender, SourceGrid.ColumnInfoEventArgs e)
    {
      try
      {
        // Widths are saved only when the grid has the expected column count and reports itself
        // fully painted; otherwise the fixed indexes below could point at other columns.
        if (PVSErrorList.Columns.Count == ExpectedColumnCount &&
            PVSErrorList.ControlFullyPainted)
        {
          // Fixed mapping: column 3 goes to ErrorCode, 8 to ShortFile and 9 to Line, then 7, 2, 4
          // and 5 follow only when their columns are shown.
          SettingsManager.Instance.Settings.ColumnStates.ErrorCode  = PVSErrorList.Columns[3].Width;
          SettingsManager.Instance.Settings.ColumnStates.ShortFile  = PVSErrorList.Columns[8].Width;
          SettingsManager.Instance.Settings.ColumnStates.Line       = PVSErrorList.Columns[9].Width;

          // Optional columns are stored only while visible or displayed, so a hidden column keeps
          // its last saved width.
          if(SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible)
          {
            SettingsManager.Instance.Settings.ColumnStates.Project = PVSErrorList.Columns[7].Width;
          }
          if(SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible)
          {
            SettingsManager.Instance.Settings.ColumnStates.Order = PVSErrorList.Columns[2].Width;
          }
          if(SettingsManager.Instance.Settings.DisplayCWE)
          {
            SettingsManager.Instance.Settings.ColumnStates.CWE = PVSErrorList.Columns[4].Width;
          }
          if(SettingsManager.Instance.Settings.DisplaySAST)
          {
            SettingsManager.Instance.Settings.ColumnStates.SAST = PVSErrorList.Columns[5].Width;
          }
          // Each width change that passes the guard writes the settings immediately.
          SettingsManager.Instance.Save("");
        }
      }
      catch (Exception x)
      {
        Utility.ProcessInternalError(x);
      }
    }

    private void LstV_SizeChanged(object sender, EventArgs e)
    {
      // The sender is made visible before the type check, so even a sender that is not a ListBox
      // is shown.
      try
      {
        ((Control)sender).Visible = true;
        var lstV = sender as ListBox;
        if (lstV == null) return;

        var foundPos = PVSErrorList.LinkedControls.GetByControl(sender as Control);
        if (foundPos != null && !foundPos.Control.IsDisposed)
        {
          // The row height fits every item plus 10 pixels: 3 items of 16 pixels give a 58-pixel
          // row.
          var height = lstV.Items.Count * lstV.ItemHeight + 10;          
          PVSErrorList.Rows.SetHeight(foundPos.Position.Row, height);
        }
      }
      catch (Exception x)
      {
        Utility.ProcessInternalError(x);
      }
    }

    private void LstV_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      try
      {
        // Returns quietly when there is no list box, no selected item, no SourceFilePosition item,
        // no selected grid row, no linked position or no DataRowView for that row.
        var sourceCtrl = sender as ListBox;
        if (sourceCtrl == null || sourceCtrl.SelectedItem == null)
          return;

        SourceFilePosition selectedPosition = sourceCtrl.SelectedItem as SourceFilePosition;
        if (selectedPosition == null)
        return;

        var rowsForFilter = PVSErrorList.SelectedDataRows ?? new object[0];
        if (rowsForFilter.Length == 0)
          return;

        // A linear scan over LinkedControls finds the grid cell that hosts this list box.
        SourceGrid.Position foundPos = SourceGrid.Position.Empty;

        bool foundPosition = false;
        foreach (var item in PVSErrorList.LinkedControls)
        {
          if (item.Control == sourceCtrl)
          {
            foundPos = item.Position;
            foundPosition = true;
            break;
          }
        }
        if (!foundPosition)
          return;

        var dataRow = PVSErrorList.Rows.IndexToDataSourceRow(foundPos.Row) as System.Data.DataRowView;
        if (dataRow == null)
          return;

        // Item 7 must be a boxed int; it is compared with the clicked line below to decide whether
        // the line is corrected.
        var defaultLine = (int)dataRow[7];

        // Find all positions in code, which has same FilePath.
        var sameMsgPositions = from sourcePos in (SourceFilePositions)dataRow[20]
          where string.Equals(sourcePos.FilePath, selectedPosition.FilePath,
            EnvironmentUtils.OSDependentPathComparisonOption)
          select sourcePos.LineNumber;
        // -1 Because indexes should be decreased
        var lines = sameMsgPositions.Any()
          ? sameMsgPositions.Select(x => x - 1).ToArray()
          : new[] { selectedPosition.LineNumber - 1 };

        // Lines are passed zero-based. If no position in item 20 shares the clicked file path,
        // only the clicked line is highlighted, and a failed navigation stops here.
        if (!ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(selectedPosition.FilePath, selectedPosition.LineNumber - 1, 0,
          lines))
          return;

        // Further correction runs only when the clicked position is the row's own line from item
        // 7; clicks on any other position stop after the first navigation.
        if (defaultLine != selectedPosition.LineNumber)
          return;

        // These unboxing casts require items 10, 11 and 12 to hold uint values exactly; any other
        // type throws into the catch.
        uint beginPos = (uint)dataRow[10];
        uint len      = (uint)dataRow[11];
        uint hash     = (uint)dataRow[12];
        int lineToGo;

        // A null result from SearchForLine counts as not found. When a line is found, the target
        // and every highlighted line shift by the same offset: with defaultLine 40 and lineToGo
        // 45, lines {39, 51} become {44, 56}.
        if (SearchForLine(len, beginPos, hash, out lineToGo).GetValueOrDefault() && lineToGo > 0)
        {
          ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(selectedPosition.FilePath, lineToGo - 1, 0,
              lines.Select(x=> x + (lineToGo - defaultLine)).ToArray());
        }
        else
        {
          // When no adjusted line is found, HighlightLines is called with nulls after the first
          // navigation has already taken place.
          EvbenorHighlightWordTagger.HighlightLines(null, null);
          return;
        }        
      }
      catch (Exception x)
      {
        Utility.ProcessInternalError(x);
      }
    }
  }
}
