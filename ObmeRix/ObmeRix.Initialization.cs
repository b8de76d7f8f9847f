using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
	public sealed partial class ObmeRix
	{
		private uint _solutionEventsCookie;
		private uint _updateSolutionEventsCookie;

		/// <summary>
		/// Joins the DTE build, solution and command events and the shell's solution events to the
		/// package's handlers. It is called from InitializeAsync and again when the shell leaves the
		/// zombie state: while the shell is still starting there is no DTE yet, so the first call
		/// returns early and the second one does the work, once.
		/// </summary>
		private void FinishInitialization()
		{
			if (this.PackageInitializationComplete)
			{
				return;
			}

			if (ObmeRix.DTE == null || ObmeRix.DTE.Events == null)
			{
				return;
			}

			TraceGuard.TraceMessage("Finishing package initialization", TraceEventType.Information);

			// The event objects are kept in fields: DTE drops the handlers of an event object
			// that is garbage-collected.
			this.m_DTEEvents = ObmeRix.DTE.Events.DTEEvents;
			this.m_DTEEvents.OnBeginShutdown += this.DTEEvents_OnBeginShutdown;

			this.m_SolutionEvents = ObmeRix.DTE.Events.SolutionEvents;
			this.m_SolutionEvents.BeforeClosing += this.SolutionEvents_BeforeClosing;
			this.m_SolutionEvents.ProjectRemoved += this.m_SolutionEvents_ProjectRemoved;

			this.m_BuildEvents = ObmeRix.DTE.Events.BuildEvents;
			this.m_BuildEvents.OnBuildBegin += this.BuildEvents_OnBuildBegin;
			this.m_BuildEvents.OnBuildDone += this.BuildEvents_OnBuildDone;

			// Build.Cancel: a build cancelled by the user runs no incremental analysis.
			this.m_BuildCancelCommandEvents = ObmeRix.DTE.Events.CommandEvents[VSConstants.GUID_VSStandardCommandSet97.ToString("B"), (int)VSConstants.VSStd97CmdID.CancelBuild];
			this.m_BuildCancelCommandEvents.BeforeExecute += this.BuildCancelBeforeExecute;

			// C++ project items removed while an analysis runs.
			this.CppProjectEngineInstance.AssignHandlersToProjectItemEvents();

			// IVsSolutionEvents and IVsSolutionLoadEvents (project cache, background loading state).
			IVsSolution solution = ObmeRix._IVsSolution;
			if (solution != null)
			{
				ErrorHandler.ThrowOnFailure(solution.AdviseSolutionEvents(this, out this._solutionEventsCookie));
			}

			// IVsUpdateSolutionEvents3 (active configuration changes).
			if (this.GetService(typeof(SVsSolutionBuildManager)) is IVsSolutionBuildManager3 buildManager)
			{
				ErrorHandler.ThrowOnFailure(buildManager.AdviseUpdateSolutionEvents3(this, out this._updateSolutionEventsCookie));
			}

			this.PackageInitializationComplete = true;
		}
	}
}
