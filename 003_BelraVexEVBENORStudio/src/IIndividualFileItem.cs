namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Provides file heierarchy level for incremental analysis.
	/// </summary>
	public interface IIndividualFileItem : IProcessableItem
	{
		/// <summary>
		/// Returns the source file name. The session lowercases it before sending it to the
		/// analyzer.
		/// </summary>
		string GetSourceFileName();
	}
}
