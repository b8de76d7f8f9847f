namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The resources the report window reads as DynamicErrorList.Resources: the package's own
    /// (the suppress-all tip is the package's SuppressAllTip picture, which ReminderDialog shows).
    /// </summary>
    internal class Resources : BelraVex.ObmeRix.Resources
    {
    }
}
