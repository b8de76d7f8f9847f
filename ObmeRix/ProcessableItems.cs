namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Anything the analysis can be started on: a project or a source file of one.
	/// </summary>
	public interface IProcessableItem
	{
	}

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

	public interface ICppProjectContainingItem : IProjectContainingItem
	{
	}

	public interface ICsProjectContainingItem : IProjectContainingItem
	{
	}

	/// <summary>
	/// A C++ source file, with the project it belongs to.
	/// </summary>
	public interface ICppSourceFileItem : IIndividualFileItem, ICppProjectContainingItem
	{
	}

	/// <summary>
	/// A C# source file, with the project it belongs to.
	/// </summary>
	public interface ICsSourceFileItem : IIndividualFileItem, ICsProjectContainingItem
	{
	}
}
