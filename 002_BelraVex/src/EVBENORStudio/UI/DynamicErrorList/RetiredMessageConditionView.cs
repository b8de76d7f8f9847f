/*
 * Binds a SourceGrid cell view to an evaluate function passed in by the caller; the view applies
 * whenever that function returns true.
 */
using SourceGrid;
using SourceGrid.Conditions;
using SourceGrid.Cells.Views;
using SourceGrid.Cells;


namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public class RetiredMessageConditionView : ConditionView
  {
    public RetiredMessageConditionView
      (IView view, EvaluateFunctionDelegate evaluateFunction)
      : base(view)
    {
      EvaluateFunction = evaluateFunction;
    }
  }
}
