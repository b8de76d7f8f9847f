using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.ProjectExtensions;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.Suppression.Json;
using System.Resources;

namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>Provides the basic utilities to handle project's suppress file</summary>
	public static class SuppressionUtils
	{
		/// <summary>Suppress file XML extention</summary>
		public const string SuppressXMLMessagesExt = ".suppress";

		/// <summary>Suppress file JSON extention</summary>
		public const string SuppressJSONMessagesExt = ".suppress.json";

		/// <summary>Occurs when several suppress files found for the project</summary>
		public static event EventHandler<SeveralSuppressFilesFoundEventArgs> SeveralSuppressFilesFound;
		
		/// <summary>
		/// Returns the project path with its extension swapped for suppressMessageExt, e.g.
		/// "C:\p\App.vcxproj" becomes "C:\p\App.suppress". Returns an empty string when the path is
		/// invalid.
		/// </summary>
		internal static String TransformToSuppressPath(string projectPath, string suppressMessageExt)
		{
			try
			{
				var projectDir = System.IO.Path.GetDirectoryName(projectPath);
				return string.IsNullOrEmpty(projectDir) ?
					string.Format("{0}{1}", Path.GetFileNameWithoutExtension(projectPath), suppressMessageExt) :
					string.Format("{0}{1}{2}{3}",
						projectDir,
						Path.DirectorySeparatorChar,
						Path.GetFileNameWithoutExtension(projectPath),
						suppressMessageExt);
			}
			catch (ArgumentException)
			{
				// Incorrect filename
				return string.Empty;
			}
		}

		#region SLN processing

		/// <summary>
		/// Only None or Text items ending in a suppress extension count; relative includes are
		/// resolved against the project directory.
		/// </summary>
		internal static IEnumerable<String> GetSuppressFilesItems(string projectPath, Project project)
		{
			// Select suppress files
			return from item in project.Items
						 where item.ItemType.Equals("none", StringComparison.OrdinalIgnoreCase) || item.ItemType.Equals("text", StringComparison.OrdinalIgnoreCase)
						 where 
						      !(Path.GetInvalidPathChars().Any(x => item.EvaluatedInclude.Contains(x))) // Path contains [*]
						    && (item.EvaluatedInclude.EndsWith(SuppressXMLMessagesExt, StringComparison.OrdinalIgnoreCase)
						         || item.EvaluatedInclude.EndsWith(SuppressJSONMessagesExt, StringComparison.OrdinalIgnoreCase))
						 select (Path.IsPathRooted(item.EvaluatedInclude) ? item.EvaluatedInclude : Path.Combine(Path.GetDirectoryName(projectPath), item.EvaluatedInclude))
						 into path
						 select PathUtils.NormalizePath(path);
		}

		/// <summary>Selects the suppress files from the specified paths</summary>
		/// <param name="items">The paths to filter.</param>
		/// <returns>List of full paths to the project's suppress files.</returns>
		internal static IEnumerable<String> GetSuppressFiles(IEnumerable<String> items)
		{
			return items.Where(p => p.EndsWith(SuppressXMLMessagesExt, StringComparison.OrdinalIgnoreCase)
						 || p.EndsWith(SuppressJSONMessagesExt, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Gets the projects suppress files paths.</summary>
		/// <param name="projectPath">The project path.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="suppressSolutionPaths">The suppress solution paths.</param>
		/// <param name="projectCollection">The project collection.</param>
		/// <param name="suppressFileFromFlag">The suppress file provided with flag --suppress-file.</param>
		/// <returns>List of suppression files paths</returns>
		public static List<string> GetSuppressPaths(string projectPath, IDictionary<string, string> properties,
			IEnumerable<string> suppressSolutionPaths, Microsoft.Build.Evaluation.ProjectCollection projectCollection = null,
			string suppressFileFromFlag = null)
		{
			// Adds empty Platform and Configuration values when absent. This changes the
			// dictionary the caller passed in.
			if (!properties.ContainsKey("Platform"))
				properties.Add("Platform", string.Empty);
			if (!properties.ContainsKey("Configuration"))
				properties.Add("Configuration", string.Empty);

			//Get Project information
			var projectEvaluationResult = ProjectEvaluationCache.GetResultForProject(projectPath, properties, projectCollection, true);

			var foundSuppressPaths = new List<string>();
			if (projectEvaluationResult != null)
				foundSuppressPaths.AddRange(projectEvaluationResult.SuppressionPaths);

			var sameSuppressFiles = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);
			// The default file next to the project is used only when the project lists none. The
			// XML file is preferred over the JSON file.
			if (!foundSuppressPaths.Any())
			{
				// Suppress file is not provided
				var defaultXmlSuppressPath = TransformToSuppressPath(projectPath, SuppressXMLMessagesExt);
				var defaultJsonSuppressPath = TransformToSuppressPath(projectPath, SuppressJSONMessagesExt);
				if (File.Exists(defaultXmlSuppressPath)) // .suppress extention checked
					sameSuppressFiles.Add(defaultXmlSuppressPath);
				else if (File.Exists(defaultJsonSuppressPath)) // .suppress.json extention checked
					sameSuppressFiles.Add(defaultJsonSuppressPath);
				// Create new .suppress only when there are no solution suppress files and no the one provided with flag --suppress-file
				else if(!suppressSolutionPaths.Any() &&
					string.IsNullOrEmpty(suppressFileFromFlag))
					sameSuppressFiles.Add(defaultXmlSuppressPath);
			}

			if (!string.IsNullOrEmpty(suppressFileFromFlag))
			{
				sameSuppressFiles.Add(suppressFileFromFlag);
			}

			// Only the first project file and the first solution file are kept; each extra one
			// raises SeveralSuppressFilesFound. The set removes duplicate paths using the OS path
			// comparer.
			sameSuppressFiles.UnionWith(ReduceSuppressPathsIfNecessary(foundSuppressPaths,
				projectPath, Resources.SuppressFileSingleOnlyAllowedPerProject));
			sameSuppressFiles.UnionWith(ReduceSuppressPathsIfNecessary(suppressSolutionPaths,
				null, Resources.SuppressFileSingleOnlyAllowedPerSolution));

			// Return suppress files
			return sameSuppressFiles.ToList();
		}

		/// <summary>
		/// Enumerates suppressPaths more than once, so a lazy sequence is evaluated again on each
		/// pass.
		/// </summary>
		private static IEnumerable<string> ReduceSuppressPathsIfNecessary(IEnumerable<string> suppressPaths,
			string projectPath, string msgFormat)
		{
			if (suppressPaths.Count() > 1)
			{
				foreach (var suppressFile in suppressPaths.Skip(1))
				{
					OnSeveralSuppressFilesFound(Path.GetFileNameWithoutExtension(projectPath), string.Format(msgFormat, suppressFile));
				}
				suppressPaths = suppressPaths.Take(1);
			}

			return suppressPaths;
		}

		private static void OnSeveralSuppressFilesFound(string projectName, string message)
		{
			SeveralSuppressFilesFound?.Invoke(null, new SeveralSuppressFilesFoundEventArgs(projectName, message));
		}

		#endregion
	}
}
