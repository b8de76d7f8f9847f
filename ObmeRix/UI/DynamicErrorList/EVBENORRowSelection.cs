/*
 * Row-based grid selection that ignores every select and deselect request while the owning grid is
 * disabled, so a disabled grid keeps its current selection.
 */
using System;
using SourceGrid;
using SourceGrid.Selection;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  internal class EVBENORRowSelection : RowSelection
  {
    EVBENORDataGrid _parentGrid;

    public EVBENORRowSelection(EVBENORDataGrid parent)
    {
      // A null parent is rejected up front because both overrides read its Enabled flag on every
      // call.
      if (parent == null)
      {
        throw new System.ArgumentNullException("Parent control cannot be null.");
      }
      _parentGrid = parent;
    }

    public override void SelectRange(SourceGrid.Range range, bool select)
    {
      if (_parentGrid.Enabled)
      {
        base.SelectRange(range, select);
      }
    }
    
    public override void SelectRow(int row, bool select)
    {
      if (_parentGrid.Enabled)
      {
        base.SelectRow(row, select);
      }
    }
  }
}
