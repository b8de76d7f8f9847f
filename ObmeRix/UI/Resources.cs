namespace BelraVex.ObmeRix.UI
{
    /// <summary>
    /// The resources the dialogs read as UI.Resources: the package's own (BelraVex.ObmeRix.Resources).
    /// </summary>
    internal class Resources : BelraVex.ObmeRix.Resources
    {
    }
}
