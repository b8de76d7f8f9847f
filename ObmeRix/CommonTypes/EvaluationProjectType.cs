/*
 * Classifies a project as vcxproj, csproj or unsupported.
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
