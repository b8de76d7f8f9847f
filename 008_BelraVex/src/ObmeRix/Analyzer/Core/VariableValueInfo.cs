namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class VariableValueInfo
    {
    }
    public class VariableInfo
    {
    }
}
