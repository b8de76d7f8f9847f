using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// The IObmeRixPlugin members the report window, ProcessingEngine and the report model call and
	/// the package did not hold: the solution's rules-config switches, read from the solution's
	/// configuration files through PVSRulesConfigUtils, and the suppress-file questions about one message.
	/// </summary>
	public sealed partial class ObmeRix
	{
		public bool IsUseSolutionDirAsSourceTreeRoot()
		{
			return PVSRulesConfigUtils.GetUseSolutionDirAsSourceTreeRoot(GetProjectGroupFilename());
		}

		public bool GetIsDisableSuppressFileSorting()
		{
			return PVSRulesConfigUtils.GetDisableSuppressFileSorting(GetProjectGroupFilename());
		}

		public bool GetEnableFalseAlarmsWithHash()
		{
			return PVSRulesConfigUtils.GetEnableFalseAlarmsWithHash(GetProjectGroupFilename());
		}

		/// <summary>
		/// The solution's configuration names the analyzer version to use (//EVBENOR_VERSION).
		/// </summary>
		public bool HasUseEvbenorStudioInstalledVersion()
		{
			return PVSRulesConfigUtils.GetUsePvsStudioInstalledVersion(GetProjectGroupFilename()) != null;
		}

		/// <summary>
		/// The project's suppress files and the solution's.
		/// </summary>
		public IEnumerable<string> GetAllSuppressPaths(string projectName)
		{
			return this.GetSuppressFilePathsForProject(projectName)
				.Concat(this.GetSolutionSuppressPaths())
				.Distinct(EnvironmentUtils.OSDependentPathComparer);
		}

		/// <summary>
		/// The message the report window is about to add to or remove from the suppress files.
		/// </summary>
		public void SetError(ErrorInfo ei)
		{
			this._currentSuppressedError = ei;
		}

		/// <summary>
		/// A message marked as a false alarm is hidden already; suppressing it as well is not
		/// wanted.
		/// </summary>
		public bool IsFalseAlarmSuppressUndesirable(ErrorInfo ei)
		{
			return ei != null && ei.FalseAlarmMark;
		}

		/// <summary>
		/// The message stands in a suppress file loaded in the IDE.
		/// </summary>
		public bool IsSuppressed(ErrorInfo ei)
		{
			return ProcessingEngine.RetiredMessageBase.GetSuppressFilesForMessageFromInterProjectCache(ei).Any();
		}

		private ErrorInfo _currentSuppressedError;
	}
}
