namespace BelraVex.ObmeRix
{
    #region Using directives

    #endregion

    /// <summary>
    /// The I project containing item.
    /// </summary>
    public interface IProjectContainingItem : IProcessableItem
    {
        /// <summary>
        /// The get project dir.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetProjectDir();

        /// <summary>
        /// The get project path.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetProjectPath();
    }
}
