using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Evaluation;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A project only evaluated through MSBuild (the suppression and project-parsing modes): it
    /// has its properties and no analysis tasks.
    /// </summary>
    public class EvaluationProjectBox : IProjectBox
    {
        public EvaluationProjectBox(Project evalProject, IDictionary<string, string> properties)
        {
            EvalProject = evalProject;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public Project EvalProject { get; }

        public IDictionary<string, string> Properties { get; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(EvalProject.FullPath);

        public string Path => EvalProject.FullPath;

        public int TasksForAnalysisCount => 0;

        public IEnumerable<IAnalysisTask> Tasks => Enumerable.Empty<IAnalysisTask>();

        public void RemoveTask(IAnalysisTask task)
        {
        }
    }
}
