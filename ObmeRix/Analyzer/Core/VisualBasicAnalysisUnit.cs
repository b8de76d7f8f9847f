using System;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;

namespace BelraVex.ObmeRix.Analyzer.Core
{
  /// <summary>
  /// Allows to invoke methods for a certain VB project
  /// </summary>
  internal class VisualBasicAnalysisUnit : BaseAnalysisUnit
  {
    /// <summary>
    /// <see cref="VisualBasicAnalysisUnit"/> class constructor
    /// </summary>
    /// <param name="options">Set of analyzer options for all projects in analyzer context</param>
    /// <param name="currentProject">Compiled VB project</param>
    /// <param name="compilationProject">Project compilation result of Microsoft.Compiler</param>
    /// <param name="currentDocument">Current document which should be analyzed</param>
    /// <param name="settings">Settings from command line invocation</param>
    /// <param name="cachesContainer">Saved caches inside analyzer</param>
    /// <param name="rulesContainer">Contains only high-level diagnostic info</param>
    /// <param name="licenseInfo">Analyzer license information</param>
    public VisualBasicAnalysisUnit(AnalyzerOptions options, DotNetProjectBox currentProject,
      Compilation compilationProject, Document currentDocument, ApplicationSettings settings,
      SemanticModelCachesContainer cachesContainer, RulesContainer rulesContainer, LicenseInfo licenseInfo)
      : base(options, currentProject, compilationProject, currentDocument, settings, cachesContainer, rulesContainer,
        licenseInfo) { }

    /// <inheritdoc />
    public override void Execute(CancellationToken cancellationToken, bool obfuscateResults)
    {
      // A unit runs once. Calling Execute again after a completed run throws.
      if (_executed)
        throw new InvalidOperationException(AnalyzerResources.ErrorMessageIncorrectState);

      Initialize(obfuscateResults, cancellationToken);

      // Roslyn resources are released only after Initialize returns, so the analysis can still use
      // them. If Initialize throws, they are not released here.
      ReleaseRoslynResources();

      // Set last, so a run that threw leaves the flag false and Execute can be called again.
      _executed = true;
    }
  }
}
