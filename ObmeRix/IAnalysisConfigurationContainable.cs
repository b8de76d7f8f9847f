namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A project box that carries its own analysis configuration (IProjectBoxWithTasks is one); no
    /// caller reads a member through this interface.
    /// </summary>
    public interface IAnalysisConfigurationContainable
    {
    }
}
