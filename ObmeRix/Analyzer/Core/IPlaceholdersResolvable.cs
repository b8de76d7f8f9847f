namespace BelraVex.ObmeRix.Analyzer.Core
{
	/// <summary>
	/// Item whose placeholders can be resolved.
	/// </summary>
	internal interface IPlaceholdersResolvable : IProcessingResult
	{
        /// <summary>
        /// The try resolve placeholders.
        /// </summary>
        /// <param name="placeholdersToValuesContainer">
        /// The placeholders to values container.
        /// </param>
        void TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer);
	}
}
