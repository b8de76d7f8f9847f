using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Cpp;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A loaded C++ project (.vcxproj): its MSBuild evaluation for the configuration and platform
    /// of its global properties, the toolset and vcvars it is preprocessed with, the rules configs
    /// it reads and its source files to analyze (one task each).
    /// </summary>
    public class CppProjectBox : IProjectBoxWithTasks
    {
        public CppProjectBox(Project evalProject, IDictionary<string, string> properties)
        {
            EvalProject = evalProject;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public Project EvalProject { get; }

        public IDictionary<string, string> Properties { get; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(EvalProject.FullPath);

        public string Path => EvalProject.FullPath;

        public string Platform => EvalProject.GetPropertyValue("Platform");

        public string Configuration => EvalProject.GetPropertyValue("Configuration");

        public string ToolSet { get; set; }

        public string VcVarsPath { get; set; }

        public List<string> EvbenorRulesConfigPaths { get; set; } = new List<string>();

        public List<MSBuildAnalysisTask> Tasks { get; set; } = new List<MSBuildAnalysisTask>();

        IEnumerable<IAnalysisTask> IProjectBox.Tasks => Tasks;

        IEnumerable<IAnalysisTask> IProjectBoxWithTasks.Tasks => Tasks;

        public int TasksForAnalysisCount => Tasks.Count(task => task.ToBeAnalyzed);

        public void RemoveTask(IAnalysisTask task) => Tasks.Remove(task as MSBuildAnalysisTask);
    }
}
