using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	/// <summary>
	/// The user annotations of the project these caches are for: the JSON files its rules config
	/// names (//V_PVS_ANNOTATIONS, language:csharp, path:...), read once by UserAnnotationsParser.
	/// The models of the project look them up before the library's annotations.
	/// </summary>
	public partial class SemanticModelCachesContainer
	{
		private readonly object _userAnnotationsLocker = new object();
		private bool _userAnnotationsLoaded;

		public List<CSharpUserMethodAnnotation> UserMethodAnnotations { get; } = new List<CSharpUserMethodAnnotation>();
		public List<CSharpUserObjectCreationAnnotation> UserObjectCreationAnnotations { get; } = new List<CSharpUserObjectCreationAnnotation>();
		public List<CSharpUserPropertyAnnotation> UserPropertyAnnotations { get; } = new List<CSharpUserPropertyAnnotation>();

		/// <summary>
		/// Reads the annotation files of the config once; the first unit of the project reads them,
		/// the others wait for it. A path the config could not take (its error message) is reported
		/// as V019 and skipped.
		/// </summary>
		public void LoadUserAnnotations(PVSRulesConfig rulesConfig, Project project)
		{
			lock (_userAnnotationsLocker)
			{
				if (_userAnnotationsLoaded)
					return;
				_userAnnotationsLoaded = true;

				foreach (var annotationPath in rulesConfig.GetUserAnnotationsPathsWithConfigType())
				{
					if (!string.IsNullOrEmpty(annotationPath.ErrorMessage) || annotationPath.PathToUserAnnotations == null)
					{
						AnalysisResults.AppendSolutionError(0, "V019", annotationPath.ErrorMessage, "", annotationPath.PathToUserAnnotations ?? "",
							AnalyzerType.UserAnnotations);
						continue;
					}

					using (var parser = new UserAnnotationsParser(annotationPath.PathToUserAnnotations))
					{
						parser.TryGetAllUserAnnotations(out var methods, out var objectCreations, out var properties, project);
						UserMethodAnnotations.AddRange(methods);
						UserObjectCreationAnnotations.AddRange(objectCreations);
						UserPropertyAnnotations.AddRange(properties);
					}
				}
			}
		}
	}
}
