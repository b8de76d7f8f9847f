namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Provides project to file item relations and other project info.
	/// </summary>
	public interface IProjectContainingItem : IProcessableItem
	{
		/// <summary>
		/// Returns the directory and the full path of the project that contains the item.
		/// </summary>
		string GetProjectDir();
		string GetProjectPath();
	}
}
