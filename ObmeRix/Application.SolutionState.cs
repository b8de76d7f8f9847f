using System;
using System.Threading.Tasks;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// What the later copy of Application (007_BelraVex) adds to this one: solution-state helpers and
    /// opening a document through its project.
    /// </summary>
    public partial class Application
    {
        public bool IsSolutionSaved()
        {
            Solution2 solution2 = ObmeRix.DTE.Solution as Solution2;
            if (solution2 == null)
            {
                return false;
            }

            return solution2.Saved;
        }

        public void CallWhenHasSolution(Action callable)
        {
            if (this.IsSolutionOpen())
            {
                callable();
            }
            else
            {
                this.AddOnSolutionLoadedEvent(callable);
            }
        }

        /// <summary>
        /// Each call adds another handler that is never removed, so the action runs on every later
        /// solution open, not just the next one.
        /// </summary>
        public void AddOnSolutionLoadedEvent(Action del)
        {
            Microsoft.VisualStudio.Shell.Events.SolutionEvents.OnAfterOpenSolution += (sender, e) =>
            {
                del();
            };
        }

        public void SaveSolutionFileIfNotSaved()
        {
            if (this.IsSolutionSaved())
            {
                return;
            }

            this.SaveAllFiles();
        }

        /// <summary>
        /// Returns null when the document cannot be opened through its project.
        /// </summary>
        public async Task<IVsWindowFrame> OpenViaProjectAsync(string file)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var openDoc = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            Guid viewGuid = VSConstants.LOGVIEWID_TextView;

            if (ErrorHandler.Succeeded(
                    openDoc.OpenDocumentViaProject(
                        file,
                        ref viewGuid,
                        out var serviceProvider,
                        out var uiHierarchy,
                        out var itemID,
                        out var frame)))
            {
                return frame;
            }

            return null;
        }
    }
}
