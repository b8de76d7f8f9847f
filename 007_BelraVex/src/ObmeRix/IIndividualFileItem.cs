namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The I individual file item.
    /// </summary>
	public interface IIndividualFileItem : IProcessableItem
	{
        /// <summary>
        /// The get source file name.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        string GetSourceFileName();
	}
}
