namespace BelraVex.ObmeRix.Analyzer
{
    static class Program
    {
        /// <summary>
        /// Runs the analyzer with the command line's arguments; the exit code is its run state.
        /// </summary>
        static int Main(string[] args)
        {
            return AnalyzerRunner.Run(args);
        }
    }
}
