using System;
using System.Collections.Generic;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives

	#endregion

	/// <summary>
	/// The i analyzer service session.
	/// </summary>
	public interface IAnalyzerServiceSession : IDisposable
	{
		#region Public Events

		/// <summary>
		/// The file analyzed.
		/// </summary>
		event FileAnalyzedHandler FileAnalyzed;
		/// <summary>
		/// The project opened.
		/// </summary>
		event ProjectOpenedHandler ProjectOpened;

        /// <summary>
        /// The error encountered.
        /// </summary>
        event ErrorEncounteredHandler ErrorEncountered;

		/// <summary>
		/// The analysis stage changed.
		/// </summary>
		event AnalysisStageChangedHandler AnalysisStageChanged;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether analysis started.
		/// </summary>
		bool AnalysisStarted { get; }

		/// <summary>
		/// Gets the session status.
		/// </summary>
		SessionStatus Status { get; }

		/// <summary>
		/// Gets a value indicating whether is service active.
		/// </summary>
		bool IsServiceActive { get; }

		/// <summary>
		/// Gets the source file count.
		/// </summary>
		int SourceFileCount { get; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The set service activity state.
		/// </summary>
		/// <param name="shouldbeActive">
		/// The should be active.
		/// </param>
		void SetServiceActivityState(bool shouldbeActive);

		/// <summary>
		/// The execute.
		/// </summary>
		/// <param name="projectFilesMap">
		/// The project files map.
		/// </param>
		/// <param name="platform">
		/// The platform.
		/// </param>
		/// <param name="configuration">
		/// The configuration.
		/// </param>
		/// <param name="solutionName">
		/// The solution name.
		/// </param>
		/// <param name="cancelToken">
		/// The cancel token.
		/// </param>
		/// <param name="obfuscateResult">
		/// The obfuscate result.
		/// </param>
		void Execute(
			IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap,
			string platform,
			string configuration,
			string solutionName,
			CancellationToken cancelToken,
			bool obfuscateResult,
			bool incrementalAnalysisMode,
			bool intermodularAnalysisCpp,
			bool analyzeModifiedFiles);

		#endregion
	}
}
