/*
 * Runs the rule analysis for one C# document, at most once per instance. Execute first calls
 * Initialize, and if that fails it marks the run unsuccessful, frees the Roslyn resources and
 * stops. Otherwise it takes the cached semantic model for the document's path and deletes any log
 * file whose name is formatted from that path. It then loads user annotations from the merged
 * rules configs and walks the whole syntax tree with a CSharpRulesWalker that writes into
 * AnalysisResults. On both paths the Roslyn resources are released and the unit is marked
 * executed.
 */
using System;
using System.IO;
using System.Threading;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    class CSharpAnalysisUnit : BaseAnalysisUnit
    {
        public CSharpAnalysisUnit(
            AnalyzerOptions options,
            DotNetProjectBox currentProject,
            Compilation compilationProject,
            Document currentDocument,
            ApplicationSettings settings,
            SemanticModelCachesContainer cachesContainer,
            RulesContainer rulesContainer,
            LicenseInfo licenseInfo)
            : base(options, currentProject, compilationProject, currentDocument, settings, cachesContainer,
            rulesContainer, licenseInfo)
        {
        }

        public override void Execute(CancellationToken cancellationToken, bool obfuscateResults)
        {
            // A second call on the same unit throws, because the first call always sets _executed
            // and has already released the Roslyn resources.
            if (_executed) { throw new InvalidOperationException(AnalyzerResources.ErrorMessageIncorrectState); }

            var isSuccess = Initialize(obfuscateResults, cancellationToken);
            if (!isSuccess)
            {
                Successed = false;
                ReleaseRoslynResources();
                _executed = true;

                return;
            }

            var model = CachesContainer.GetModelForCurrentProject(CurrentDocument.FilePath);
            var logFilePath = string.Format(AnalyzerResources.ExtensionLogFile, CurrentDocument.FilePath);

            if (File.Exists(logFilePath))
                File.Delete(logFilePath);

            // Without a cached model no walk happens, and Successed keeps whatever value it had
            // before.
            if (model != null)
            {
                // Rules come from the original container filtered by the rules configs the options
                // hold (global, solution, project, command line) and settings, not from
                // RulesContainer itself.
                var innerRulesContainer = RulesContainer.GetOriginalRulesContainer(Options.GetAllMergedRulesConfigs(), Settings);
                CachesContainer.LoadUserAnnotations(Options.GetAllMergedRulesConfigs(), ParentProject);
                using (var worker = new CSharpRulesWalker(
                    model, model.SyntaxTree, Options, innerRulesContainer, AnalysisResults, cancellationToken))
                {
                    // The walker's result becomes the unit's outcome, and the using block disposes
                    // the walker before the Roslyn resources are released.
                    Successed = worker.WalkFullTree();
                }
            }

            ReleaseRoslynResources();
            _executed = true;
        }
    }
}
