namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class InvocationVirtualValuesEvaluator
    {
    }
}
