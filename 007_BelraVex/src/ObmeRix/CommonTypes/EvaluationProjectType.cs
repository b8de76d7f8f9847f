namespace BelraVex.ObmeRix.CommonTypes
{
	/// <summary>
	/// Type of an evaluated project.
	/// </summary>
	public enum EvaluationProjectType
	{
		/// <summary>
		/// Unsupported is last, so it has the highest value.
		/// </summary>
		Vcxproj,
		Csproj,
		Unsupported
	}
}
