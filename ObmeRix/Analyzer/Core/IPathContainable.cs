namespace BelraVex.ObmeRix.Analyzer.Core
{
	#region Using directives
	#endregion

    /// <summary>
    /// The i path containable.
    /// </summary>
    internal interface IPathContainable : IProcessingResult
	{
        #region Methods

        /// <summary>
        /// The resolve path.
        /// </summary>
        /// <param name="rootDir">
        /// The root d.
        /// </param>
        void ResolvePath(string rootDir);

        #endregion
	}
}
