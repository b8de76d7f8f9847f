/*
 * Attaches a SourceGrid cell view to a caller-supplied evaluate function, so the view applies only
 * where that function returns true.
 */
using SourceGrid;
using SourceGrid.Conditions;
using SourceGrid.Cells.Views;
using SourceGrid.Cells;


namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public class SelectionConditionView : ConditionView
  {
    public SelectionConditionView(IView view, EvaluateFunctionDelegate evaluateFunction)
      : base(view)
    {
      this.EvaluateFunction = evaluateFunction;
    }
  }
}
