using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A loaded C# project: its Roslyn project, its MSBuild evaluation (null when the project was
    /// not evaluated through MSBuild), its target framework and the source files still to analyze
    /// (one analysis unit each), with the warnings about the whole project its rules gather.
    /// </summary>
    public class DotNetProjectBox : IProjectBoxWithTasks
    {
        /// <summary>
        /// The project-level warnings by their key, each with its priority.
        /// </summary>
        internal ConcurrentDictionary<string, (ErrorInfo Error, int Priority)> ProjectLevelErrors { get; } =
            new ConcurrentDictionary<string, (ErrorInfo Error, int Priority)>();

        public Microsoft.CodeAnalysis.Project Project { get; }

        public Microsoft.Build.Evaluation.Project EvalProject { get; }

        public TargetFrameworkInfo TargetFramework { get; }

        public IDictionary<string, string> Properties { get; }

        public string Name => Project.Name;

        public string Path => Project.FilePath;

        /// <summary>
        /// The project's analysis units, as the project parser sets them.
        /// </summary>
        internal List<BaseAnalysisUnit> Tasks { get; set; } = new List<BaseAnalysisUnit>();

        IEnumerable<IAnalysisTask> IProjectBox.Tasks => Tasks;

        IEnumerable<IAnalysisTask> IProjectBoxWithTasks.Tasks => Tasks;

        public int TasksForAnalysisCount => Tasks.Count;

        public DotNetProjectBox(Microsoft.CodeAnalysis.Project project, Microsoft.Build.Evaluation.Project evalProject,
            TargetFrameworkInfo targetFramework, IDictionary<string, string> properties)
        {
            Project = project;
            EvalProject = evalProject;
            TargetFramework = targetFramework;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public void RemoveTask(IAnalysisTask task) => Tasks.Remove(task as BaseAnalysisUnit);

        /// <summary>
        /// Once every unit has run: the project-level warnings join the run's solution errors, which
        /// the runner hands on with the next batch of warnings.
        /// </summary>
        internal void AppendProjectLevelErrors()
        {
            foreach (var error in ProjectLevelErrors.Values.Select(value => value.Error).Where(error => error != null))
            {
                AnalysisResults.AppendSolutionError(error);
            }
            ProjectLevelErrors.Clear();
        }
    }
}
