/*
 * Wraps a grid cell view in a SourceGrid condition; the supplied evaluate function decides when
 * that view applies.
 */
using SourceGrid.Conditions;
using SourceGrid.Cells.Views;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public class FilteredEmptyTableConditionLinkView :
    ConditionView
  {
    public FilteredEmptyTableConditionLinkView(IView view, EvaluateFunctionDelegate evaluateFunction)
      : base(view) {
        EvaluateFunction = evaluateFunction;
      }
  }
}
