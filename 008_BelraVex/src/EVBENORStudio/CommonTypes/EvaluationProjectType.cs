/*
 * Kinds of project file: Vcxproj, Csproj, or Unsupported.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	public enum EvaluationProjectType
	{
		Vcxproj,
		Csproj,
		Unsupported
	}
}
