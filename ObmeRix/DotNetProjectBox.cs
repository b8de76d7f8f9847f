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

        public Microsoft.CodeAnalysis.Project Project { get; set; }

        public Microsoft.Build.Evaluation.Project EvalProject { get; }

        public TargetFrameworkInfo TargetFramework { get; }

        public IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Whether this box is the one of its project (among its target frameworks) that is analyzed.
        /// </summary>
        public bool IsProjectForAnalysis { get; private set; }

        public ICollection<Microsoft.Build.Evaluation.ProjectItem> CompileItems => EvalProject.GetItems("Compile");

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

        /// <summary>
        /// The box of a project loaded by the workspace: its MSBuild evaluation is made in the given
        /// collection with the project's properties (and the target framework the workspace loaded
        /// it for).
        /// </summary>
        public DotNetProjectBox(Microsoft.CodeAnalysis.Project project, Microsoft.Build.Evaluation.ProjectCollection projectCollection,
            AnalyzerOptions options, bool isProjectForAnalysis, IDictionary<string, string> properties)
            : this(project, EvaluateProject(project, projectCollection, properties), TargetFrameworkInfo.Create(project), properties)
        {
            IsProjectForAnalysis = isProjectForAnalysis;
            // A project with one target framework has none in its name: its evaluation tells it
            // (TargetFramework, or the old-style TargetFrameworkVersion "v4.8" as "net48").
            if (TargetFramework.Type == TargetFrameworkType.Unknown && EvalProject != null)
            {
                var moniker = EvalProject.GetPropertyValue("TargetFramework");
                if (string.IsNullOrWhiteSpace(moniker))
                    moniker = "net" + EvalProject.GetPropertyValue("TargetFrameworkVersion").TrimStart('v', 'V').Replace(".", string.Empty);
                TargetFramework = new TargetFrameworkInfo(moniker);
            }
        }

        private static Microsoft.Build.Evaluation.Project EvaluateProject(Microsoft.CodeAnalysis.Project project,
            Microsoft.Build.Evaluation.ProjectCollection projectCollection, IDictionary<string, string> properties)
        {
            var globalProperties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
            var targetFramework = TargetFrameworkInfo.GetMonikerFromProjectName(project.Name);
            if (targetFramework != null)
                globalProperties["TargetFramework"] = targetFramework;
            return MSBuildUtils.CreateProject(project.FilePath, globalProperties, projectCollection);
        }

        public void MarkForAnalysis() => IsProjectForAnalysis = true;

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
