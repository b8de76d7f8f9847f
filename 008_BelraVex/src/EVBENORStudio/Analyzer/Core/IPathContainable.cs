/*
 * A processing result whose stored path is resolved against a given root directory.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    internal interface IPathContainable : IProcessingResult
    {
        void ResolvePath(string rootDir);
    }
}
