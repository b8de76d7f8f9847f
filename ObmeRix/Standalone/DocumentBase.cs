/*
 * Base class for documents hosted in a DockPanel, allowed only in the document area or floating.
 * It gives each tab a context menu to close this document, all but this one, or all contents of
 * the pane, always hiding rather than closing contents with HideOnClose set. Activate floats a
 * document that has no float pane yet into a window sized from the primary screen, and the
 * Activated handler stamps WhenActivated. After closing, the document is passed to
 * StandaloneTool.instance.CloseTab, and docking back into the main window brings the parent MDI
 * form to front.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace BelraVex.ObmeRix.Standalone {
  public abstract class DocumentBase : DockContent {
    protected DocumentBase() {
      DockAreas = DockAreas.Document | DockAreas.Float;
      var menu = new ContextMenuStrip();
      menu.Items.Add("Close");
      menu.Items.Add("Close All But This");
      menu.Items.Add("Close All");
      // Items are fetched by index in the order just added: 0 is Close, 1 is Close All But This
      // and 2 is Close All.
      var closeOption = menu.Items[0];
      var closeAllOption = menu.Items[1];
      var closeAll = menu.Items[2];
      closeOption.Click += this.menuClose_Click;
      closeAllOption.Click += this.menuCloseButAll_Click;
      closeAll.Click += this.menuCloseAll_Click;
      this.Activated += OnActivated;
      this.TabPageContextMenuStrip = menu;
    }
    
    /// <summary>
    /// Hides Form.Activate with new, so only calls made through a DocumentBase-typed reference
    /// reach this version.
    /// </summary>
    public new void Activate() {
      base.Activate();
      if (FloatPane == null) {
        FloatPane = DockPanel.Theme.Extender.DockPaneFactory.CreateDockPane(this, DockState.Float, false);
        var fw = FloatPane.FloatWindow;
        if (fw != null) {
          // The float window gets 65% of the working area's width and 40% of its height, e.g.
          // 1920x1040 gives 1248x416.
          fw.Width = (int)(Screen.PrimaryScreen.WorkingArea.Width * 0.65);
          fw.Height = (int)(Screen.PrimaryScreen.WorkingArea.Height * 0.4);
        }
      }
    }
    protected override void OnDockStateChanged(EventArgs e) {
      base.OnDockStateChanged(e);
      
      if(DockState != DockState.Float && DockState != DockState.Unknown) //moved to main window
        StandaloneTool.ParentMDIForm.BringToFront();
    }
      
    void menuCloseAll_Click(object sender, EventArgs e) {
      CloseAll();
    }

    void CloseAll(bool exceptThis = false) {
      if (DockPanel == null)
        return;

      var ldc = Pane.Contents;
      // Iterates over a copy, so hiding or closing entries, which can change Pane.Contents, does
      // not disturb the loop.
      var listVisibleWindows = new List<IDockContent>(ldc);
      foreach (var content in listVisibleWindows) {
        if (content == this && exceptThis)
          continue;
        // Entries that are not DockContent are skipped, since HideOnClose, Hide and Close are
        // needed below.
        if (!(content is DockContent))
          continue;

        var dc = (DockContent)content;
        if (dc.HideOnClose)
          dc.Hide();
        else
          dc.Close();
      }
    }

    void menuClose_Click(object sender, EventArgs e) {
      HideOrCLose();
    }

    /// <summary>
    /// Hides Form.Close so that closing through this type hides the document instead when
    /// HideOnClose is set.
    /// </summary>
    public new void Close() {
      HideOrCLose();
    }

    private void HideOrCLose() {
      if (HideOnClose)
        Hide();
      else
        base.Close();
    }

    void menuCloseButAll_Click(object sender, EventArgs e) {
      CloseAll(true);
    }

    protected override void OnClosed(EventArgs e) {
        base.OnClosed(e);
        
        StandaloneTool.instance.CloseTab(this);
    }

    void OnActivated(object sender, EventArgs eventArgs) {
      WhenActivated = DateTime.Now;
    }

    public DateTime WhenActivated { get; private set; }
  }
}
