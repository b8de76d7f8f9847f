/*
 * SourceGrid condition view that applies the given view wherever the supplied evaluate function
 * holds.
 */
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class SelectionConditionView : ConditionView
    {
        public SelectionConditionView(IView view, EvaluateFunctionDelegate evaluateFunction) : base(view)
        {
            EvaluateFunction = evaluateFunction;
        }
    }
}
