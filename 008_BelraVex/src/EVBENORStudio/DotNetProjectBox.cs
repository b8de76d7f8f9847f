namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A loaded .NET project of the analysis run (its members come with the C# analyzer's callers
    /// that are built; in the build so far it is named by IReferencesResolver only).
    /// </summary>
    public class DotNetProjectBox
    {
    }
}
