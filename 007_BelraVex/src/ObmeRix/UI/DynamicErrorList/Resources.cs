namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The resources the report window reads as DynamicErrorList.Resources: the package's own.
    /// </summary>
    internal class Resources : BelraVex.ObmeRix.Resources
    {
    }
}
