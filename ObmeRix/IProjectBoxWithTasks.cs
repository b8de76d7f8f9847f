/*
 * A project box that also carries an analysis configuration and a set of analysis tasks, with a
 * tasks-for-analysis count and removal of single tasks.
 */
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    public interface IProjectBoxWithTasks : IProjectBox, IAnalysisConfigurationContainable
    {
        int TasksForAnalysisCount
        {
            get;
        }

        IEnumerable<IAnalysisTask> Tasks
        {
            get;
        }

        void RemoveTask(IAnalysisTask task);
    }
}
