/*
 * SourceGrid condition view that pairs a cell view with an evaluate function that decides when
 * that view is applied.
 */
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class FilteredEmptyTableConditionLinkView : ConditionView
    {
        public FilteredEmptyTableConditionLinkView(IView view, EvaluateFunctionDelegate evaluateFunction)
            : base(view)
        {
            EvaluateFunction = evaluateFunction;
        }
    }
}
