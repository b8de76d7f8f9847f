/*
 * Base class for analysing one source document of a project. The constructor captures the project,
 * document, compilation, settings, caches and rules, and adds one to the caches container's count
 * of pending units. Subclasses implement Execute and use the two protected helpers. Initialize
 * reads the file from disk, builds AnalysisResults and checks the license header of the file.
 * ReleaseRoslynResources removes the pending entry and drops the references.
 * ReleaseRoslynResources dereferences AnalysisResults, so it must run after Initialize, and it
 * must not run twice.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core {
#nullable enable
	internal abstract class BaseAnalysisUnit : IAnalysisTask {
		public Project ParentProject { get; private set; }

		public IDictionary<string, string> Properties { get; }
		public AnalyzerOptions Options { get; }
		public string ProjectPath { get; }
		public string ProjectName { get; }
		public string SourceFilePath { get; }

		/// <summary>
		/// Path keys are compared with EnvironmentUtils.OSDependentPathComparer rather than plain
		/// ordinal string equality.
		/// </summary>
		public IDictionary<string, ISet<string>> Filters { get; } = new Dictionary<string, ISet<string>>(EnvironmentUtils.OSDependentPathComparer);

		protected Compilation? ProjectCompilation { get; private set; }
		protected SemanticModelCachesContainer? CachesContainer { get; private set; }
		protected Document? CurrentDocument { get; private set; }

		public ApplicationSettings Settings { get; }
		protected RulesContainer RulesContainer { get; }

		public AnalysisResults? AnalysisResults { get; protected set; }
		public bool Successed { get; protected set; }
		public bool ErrorsFound {
			get; set;
		}
		public LicenseInfo LicenseInfo { get; set; }
		public IProjectBox Project { get; }

		public BaseAnalysisUnit(
			AnalyzerOptions options,
			DotNetProjectBox currentProjectBox,
			Compilation? compilationProject,
			Document currentDocument,
			ApplicationSettings settings,
			SemanticModelCachesContainer cachesContainer,
			RulesContainer rulesContainer,
			LicenseInfo licenseInfo) {

			Options = options;
			ProjectCompilation = compilationProject;
			CurrentDocument = currentDocument;
			Settings = settings;
			AnalysisResults = null;
			Successed = false;
			CachesContainer = cachesContainer;
			RulesContainer = rulesContainer;
			LicenseInfo = licenseInfo;
			Project = currentProjectBox;
			ProjectPath = currentProjectBox.Project.FilePath;
			SourceFilePath = currentDocument.FilePath;
			ProjectName = currentProjectBox.Name;
			ParentProject = currentProjectBox.Project;
			Properties = currentProjectBox.Properties;
			// Paired with the decrement in ReleaseRoslynResources; a unit that is constructed but
			// never released leaves the count raised.
			cachesContainer.IncrementPendingAnalysisUnitsCount();
		}

		protected bool Initialize(bool obfuscateResults, CancellationToken cancellationToken) {
			// The lines come from the file on disk, not from the Roslyn Document text, so the
			// header check and SourceFileInfo both see the saved contents.
			string[] sourceFileBody = File.ReadAllLines(CurrentDocument.FilePath);
			var sourceFileInfo = new SourceFileInfo(ParentProject.Name, CurrentDocument.FilePath, sourceFileBody, Settings);

			AnalysisResults = new AnalysisResults(sourceFileInfo, Options, cancellationToken, obfuscateResults, Project);

			// The evaluation stack is kept per thread, so it is cleared here to drop entries left
			// by an earlier unit that ran on the same thread.
			CachesContainer.GetInvocationEvaluationStackForCurrentThread().Clear();

			// On a failed header check, the V009 failure is recorded against position 0 and false
			// is returned, leaving the caller to stop before analysis.
			if( !LicenseInfo.VerifyFreeLicenseSourceFileHeader(sourceFileBody, Settings) ) {
				AnalysisResults.AppendAnalyzerFail(0, "V009", Resources.V009ErrorMessage);
				return false;
			}

			return true;
		}

		public abstract void Execute(CancellationToken cancellationToken, bool obfuscateResults);

		protected void ReleaseRoslynResources() {
			// The file path must be read here, before CurrentDocument is set to null two lines
			// below.
			CachesContainer.DecrementPendingAnalysisUnitsCount(CurrentDocument.FilePath);
			CachesContainer = null;
			ParentProject = null;
			CurrentDocument = null;
			AnalysisResults.ReleaseResources();
			Analyzer.Core.Utils.SymbolNameCache.ResetCacheForCurrentThread();
		}

		protected bool _executed;
	}
}
#nullable disable
