/*
 * SourceGrid condition view that binds the given view to the supplied evaluate function, which
 * decides where it applies.
 */
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class FilteredEmptyTableConditionView : ConditionView
    {
        public FilteredEmptyTableConditionView(IView view, EvaluateFunctionDelegate evaluateFunction)
            : base(view)
        {
            EvaluateFunction = evaluateFunction;
        }
    }
}
