namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Items that stand for one source file.
	/// </summary>
	public interface IIndividualFileItem : IProcessableItem
	{
		string GetSourceFileName();
	}

	public interface IProjectContainingItem : IProcessableItem
	{
		string GetProjectDir();

		string GetProjectPath();
	}
}
