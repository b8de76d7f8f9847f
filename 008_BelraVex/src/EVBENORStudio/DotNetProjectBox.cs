using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A loaded C# project: its Roslyn project, its MSBuild evaluation (null when the project was
    /// not evaluated through MSBuild), its target framework and the source files still to analyze.
    /// </summary>
    public class DotNetProjectBox : IProjectBoxWithTasks
    {
        private readonly List<IAnalysisTask> _tasks = new List<IAnalysisTask>();

        public Microsoft.CodeAnalysis.Project Project { get; }

        public Microsoft.Build.Evaluation.Project EvalProject { get; }

        public TargetFrameworkInfo TargetFramework { get; }

        public IDictionary<string, string> Properties { get; }

        public string Name => Project.Name;

        public string Path => Project.FilePath;

        public IEnumerable<IAnalysisTask> Tasks => _tasks;

        public int TasksForAnalysisCount => _tasks.Count;

        public DotNetProjectBox(Microsoft.CodeAnalysis.Project project, Microsoft.Build.Evaluation.Project evalProject,
            TargetFrameworkInfo targetFramework, IDictionary<string, string> properties)
        {
            Project = project;
            EvalProject = evalProject;
            TargetFramework = targetFramework;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public void AddTask(IAnalysisTask task) => _tasks.Add(task);

        public void RemoveTask(IAnalysisTask task) => _tasks.Remove(task);
    }
}
