/*
 * SourceGrid condition view that ties the given view to the evaluate function that decides when it
 * applies.
 */
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class SelectedAndRetiredConditionView : ConditionView
    {
        public SelectedAndRetiredConditionView(IView view, EvaluateFunctionDelegate evaluateFunction)
            : base(view)
        {
            EvaluateFunction = evaluateFunction;
        }
    }
}
