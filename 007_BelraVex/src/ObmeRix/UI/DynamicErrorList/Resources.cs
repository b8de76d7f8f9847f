namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The resources the report window reads as DynamicErrorList.Resources: the package's own,
    /// except the text of the suppress-all tip, which is a string here (the package's
    /// SuppressAllTip is an image) and stands in this folder's Resources.resx.
    /// </summary>
    internal class Resources : BelraVex.ObmeRix.Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        private static global::System.Resources.ResourceManager OwnResourceManager =>
            _resourceManager ?? (_resourceManager = new global::System.Resources.ResourceManager(
                "BelraVex.ObmeRix.UI.DynamicErrorList.Resources", typeof(Resources).Assembly));

        internal static new string SuppressAllTip => OwnResourceManager.GetString("SuppressAllTip", Culture);
    }
}
