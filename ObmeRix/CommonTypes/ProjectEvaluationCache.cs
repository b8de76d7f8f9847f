/*
 * Caches what an external command-line tool reports about a solution and its projects, by running
 * it and deserializing the XML it prints. A lazily built SolutionCache holds the solution's
 * suppress-file paths, the known project paths and one result per project, each paired with a file
 * watcher. A change to the solution file swaps the whole Lazy for a fresh one. A change to a
 * project file drops only that project's entry, so the next GetResultForProject runs the tool
 * again. The Lazy reads the static path, platform and configuration fields when first evaluated.
 */
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using static BelraVex.ObmeRix.ProcessingEngine;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.CommonTypes
{
	internal static class ProjectEvaluationCache
	{
		/// <summary>
		/// The cache is passed by ref so a watcher handler can replace the shared static field
		/// itself, not a local copy of the Lazy.
		/// </summary>
		private delegate void FileSystemWatcherAction(ref Lazy<SolutionCache> cache);

		/// <summary>
		/// Volatile so a Lazy swapped in by a watcher thread is seen by readers on other threads.
		/// </summary>
		private static volatile Lazy<SolutionCache> _cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
		private static string _solutionPath;
		private static string _configuration;
		private static string _platform;
		/// <summary>
		/// Finds an XML declaration followed by a SolutionEvaluationResult element, so any other
		/// text the tool prints around it is ignored. The greedy (.|\n)+ runs to the last closing
		/// tag in the output.
		/// </summary>
		private static readonly Regex xmlOutputPattern = new Regex(@"\<\?\s*xml.+?\?\>(\n|\t|\s)*\<\s*SolutionEvaluationResult(.|\n)+\</\s*SolutionEvaluationResult\s*\>");

		public static void SetSolutionAndConfiguration(string solutionPath, string platform, string configuration)
		{
			// Null arguments become empty strings. An empty path makes the next evaluation ask the
			// IDE for the active project group.
			_solutionPath = solutionPath ?? string.Empty;
			_platform = platform ?? string.Empty;
			_configuration = configuration ?? string.Empty;

			// Only a created Lazy has watchers. The Lazy is replaced either way, because one whose
			// evaluation threw stays uncreated and would rethrow that exception on every read.
			if (_cache.IsValueCreated == true)
			{
				_cache.Value.DisableFileSystemWatchersEvents();
			}
			_cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
		}

		/// <summary>
		/// Reading Value builds the cache on first use, which can launch the external tool and
		/// block until it exits.
		/// </summary>
		public static IEnumerable<string> GetSolutionSuppressPaths()
		{
			return _cache.Value.SlnCache.Item2;
		}

		/// <summary>
		/// Factory for the Lazy. With no path set, it fills the static fields from the IDE. If the
		/// path is still blank, it returns an empty cache that has no watchers and no projects.
		/// </summary>
		private static SolutionCache GenerateResultsForSolution()
		{
			var cache = new SolutionCache();

			if (string.IsNullOrWhiteSpace(_solutionPath) == true)
			{
				PluginInstance.GetActiveConfigurationAndPlatform(out string platform, out string configuration);
				_solutionPath = PluginInstance.GetProjectGroupFilename();
				_platform = platform;
				_configuration = configuration;
			}

			if (string.IsNullOrWhiteSpace(_solutionPath) == false)
			{
				cache = new SolutionCache(GetResultsFromExternal(_solutionPath, _platform, _configuration, true, new Dictionary<string, string>()));
			}

			return cache;
		}

		/// <summary>
		/// On any event, retires the old cache's watchers and installs a fresh Lazy.
		/// GetSolutionSuppressPaths then reads the new Lazy through the static field, so the
		/// solution is evaluated again at once. If the old Lazy had faulted, reading its Value
		/// throws; the catch still installs a fresh Lazy.
		/// </summary>
		private static FileSystemWatcher GenerateWatcherForSolution()
		{
			return GenerateWatcherForBuildProject(_solutionPath, (ref Lazy<SolutionCache> cache) =>
			{
				try
				{
					var oldCache = Volatile.Read(ref cache);

					oldCache.Value.DisableFileSystemWatchersEvents();
					Volatile.Write(ref cache, new Lazy<SolutionCache>(GenerateResultsForSolution));
					RetiredMessageBase.RefreshInterProjectCache(Enumerable.Empty<string>(), GetSolutionSuppressPaths());
				}
				catch (Exception ex)
				{
					Utility.CommonUIInvoke(DynamicErrorListControl.Instance, () => Utility.ProcessInternalError(ex));
					Volatile.Write(ref cache, new Lazy<SolutionCache>(GenerateResultsForSolution));
				}
			});
		}

		/// <summary>
		/// Removing the path from the known-project list as well as from ProjectsCache matters. If
		/// the path stayed listed, GetResultForProject would take its "known but not cached" branch
		/// and report failure instead of running the tool again.
		/// </summary>
		private static FileSystemWatcher GenerateWatcherForProject(string projectPath)
		{
			return GenerateWatcherForBuildProject(projectPath, (ref Lazy<SolutionCache> cache) =>
			{
				try
				{
					var oldCache = Volatile.Read(ref cache);
					oldCache.Value.RemovePathToProjectOfSolution(projectPath);
					oldCache.Value.ProjectsCache.TryRemove(projectPath, out _);
				}
				catch (Exception ex)
				{
					Utility.CommonUIInvoke(DynamicErrorListControl.Instance, () => Utility.ProcessInternalError(ex));
					Volatile.Write(ref cache, new Lazy<SolutionCache>(GenerateResultsForSolution));
				}
			});
		}

		/// <summary>
		/// Returns null for a blank path, or for a missing file after posting a transient message.
		/// Only that one file name in its directory is watched.
		/// </summary>
		private static FileSystemWatcher GenerateWatcherForBuildProject(string watchedFile, FileSystemWatcherAction handlerAction)
		{
			if (string.IsNullOrWhiteSpace(watchedFile) == true)
			{
				return null;
			}

			if (File.Exists(watchedFile) == false)
			{
				DynamicErrorListControl.Instance.AppendTransientMessageToErrorList(
					string.Format(Resources.InvalidPathToProject, watchedFile));
				return null;
			}

			try
			{
				var fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(watchedFile), Path.GetFileName(watchedFile))
				{
					NotifyFilter = NotifyFilters.FileName
								 | NotifyFilters.DirectoryName
								 | NotifyFilters.Size
								 | NotifyFilters.CreationTime,
					EnableRaisingEvents = true,
					InternalBufferSize = 16 * 1024,
					IncludeSubdirectories = false
				};

				FileSystemEventHandler handler = (sender, e) =>
				{
					var watcher = (FileSystemWatcher)sender;
					// Disabling first means a burst of events from a single save runs the action
					// once. The watcher stays off afterwards; a replacement entry gets a new
					// watcher.
					watcher.EnableRaisingEvents = false;
					handlerAction.Invoke(ref _cache);
				};
				fileWatcher.Changed += handler;
				fileWatcher.Deleted += handler;
				fileWatcher.Created += handler;
				// Renamed uses RenamedEventHandler; its RenamedEventArgs derive from
				// FileSystemEventArgs, so the same handler can be forwarded.
				fileWatcher.Renamed += (sender, e) => handler.Invoke(sender, e);
				return fileWatcher;
			}
			catch (Exception ex)
			{
				throw new ObmeRixException(string.Format(Resources.InvalidPathForFileWatcher, watchedFile), ex);
			}
		}

		/// <summary>
		/// Three cases. A cached entry is returned, unless its type is Unsupported, which gives
		/// null with isFailed false. A path the solution listed but that has no cached result gives
		/// null with isFailed true, without running the tool. Otherwise the tool runs for this
		/// project alone and its first result is cached.
		/// </summary>
		public static ProjectEvaluationResult GetResultForProject(string projectPath, IDictionary<string, string> globalProperties, out bool isFailed, ProjectCollection projectCollection = null, bool logEvaluationErrors = true)
		{
			isFailed = false;
			ProjectEvaluationResult result = null;

			if (_cache.Value.ProjectsCache.TryGetValue(projectPath, out var cacheItem) == true)
			{
				result = cacheItem.Item2.ProjectType == EvaluationProjectType.Unsupported ? null : cacheItem.Item2;
			}
			else if (_cache.Value.SlnCache.Item3.Contains(projectPath) == true)
			{
				isFailed = true;
			}
			else
			{
				// The indexer throws KeyNotFoundException if globalProperties lacks "Platform" or
				// "Configuration".
				result = GetResultsFromExternal(projectPath, globalProperties["Platform"], globalProperties["Configuration"], logEvaluationErrors, globalProperties)
					.ProjectResults
					.FirstOrDefault();

				if (result != null)
				{
					var newValue = new Tuple<FileSystemWatcher, ProjectEvaluationResult>(GenerateWatcherForProject(projectPath), result);
					// If another thread cached this path in the meantime, its watcher is switched
					// off and replaced by this one.
					_cache.Value.ProjectsCache.AddOrUpdate(
						projectPath,
						newValue,
						(key, oldValue) =>
						{
							if (oldValue.Item1 != null)
							{
								oldValue.Item1.EnableRaisingEvents = false;
							}

							return newValue;
						});

					_cache.Value.AddPathToProjectOfSolution(projectPath);

					// Unsupported results stay cached so the tool is not run again, but callers
					// receive null.
					if (result.ProjectType == EvaluationProjectType.Unsupported)
					{
						result = null;
					}
				}
				else
				{
					isFailed = true;
				}
			}

			return result;
		}

		public static event EventHandler<ProjectEvaluationErrorEventArgs> ErrorOnProjectEvaluation;

		/// <summary>
		/// Raised with a null sender.
		/// </summary>
		private static void OnErrorOnProjectEvaluation(string errorMessage, string targetPath, Exception exception = null)
		{
			ErrorOnProjectEvaluation?.Invoke(null, new ProjectEvaluationErrorEventArgs(errorMessage, targetPath, exception));
		}

		/// <summary>
		/// Standard error is reported through the event only when logging is on. Blank output or no
		/// XML match yields an empty result. Deserialize throws InvalidOperationException when the
		/// XML does not fit the type, which is reported as a backend version error and also yields
		/// an empty result.
		/// </summary>
		private static SolutionEvaluationResult GetResultsFromExternal(string targetPath, string platform, string configuration, bool logEvaluationErrors, IDictionary<string, string> globalProperties)
		{
			var externalResult = ParseProjectsExternal(targetPath, platform, configuration, out string errorOutput, globalProperties);
			var xmlSerializer = new XmlSerializer(typeof(SolutionEvaluationResult));

			if (logEvaluationErrors == true && !string.IsNullOrWhiteSpace(errorOutput))
			{
				OnErrorOnProjectEvaluation(errorOutput, targetPath);
			}

			var pvsSutioCmdXmlResult = xmlOutputPattern.Match(externalResult);

			if (string.IsNullOrWhiteSpace(externalResult) == true || pvsSutioCmdXmlResult.Success == false)
			{
				return new SolutionEvaluationResult();
			}

			try
			{
				return (SolutionEvaluationResult)xmlSerializer.Deserialize(new StringReader(pvsSutioCmdXmlResult.Value));
			}
			catch (InvalidOperationException)
			{
				OnErrorOnProjectEvaluation(Resources.ErrorBackendVersion, targetPath);
				return new SolutionEvaluationResult();
			}
		}

		/// <summary>
		/// Escapes text for use inside double quotes on a Windows command line. Backslashes are
		/// literal except before a quote: n backslashes before a quote become 2n+1 plus the quote,
		/// and trailing ones are doubled because the caller appends the closing quote. Example:
		/// C:\dir\ gives C:\dir\\, so "C:\dir\\" parses back to C:\dir\. a\"b gives a\\\"b. Null
		/// gives an empty string.
		/// </summary>
		internal static string EscapeArgument(string value)
		{
			var result = new StringBuilder();
			var backslashes = 0;

			foreach (var ch in value ?? string.Empty)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}

				if (ch == '"')
				{
					result.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					result.Append('\\', backslashes);
				}

				result.Append(ch);
				backslashes = 0;
			}

			result.Append('\\', backslashes * 2);
			return result.ToString();
		}

		/// <summary>
		/// Builds the arguments -t, then -p and -c if present, then --parseProjectsMode, and
		/// returns the tool's standard output. A blank target throws ArgumentException.
		/// </summary>
		private static string ParseProjectsExternal(string targetPath, string platform, string configuration, out string errorOutput, IDictionary<string, string> globalProperties)
		{
			var argument = "";

			if (string.IsNullOrWhiteSpace(targetPath) == true)
			{
				throw new ArgumentException("Target path should not be empty.");
			}

			argument = "-t \"" + EscapeArgument(targetPath) + "\" ";

			if (string.IsNullOrWhiteSpace(platform) == false)
			{
				argument += "-p \"" + EscapeArgument(platform) + "\" ";
			}

			if (string.IsNullOrWhiteSpace(configuration) == false)
			{
				argument += "-c \"" + EscapeArgument(configuration) + "\" ";
			}

			if (EnvironmentUtils.IsTargetPathSolution(targetPath) == false)
			{
				var solutionDir = string.Empty;
				var solutionName = string.Empty;

				// TryGetValue sets the out value to null when a key is missing, which the blank
				// checks below cover.
				globalProperties.TryGetValue("SolutionDir", out solutionDir);
				globalProperties.TryGetValue("SolutionName", out solutionName);

				if (string.IsNullOrWhiteSpace(solutionDir) == false && string.IsNullOrWhiteSpace(solutionName) == false)
				{
					// Both properties go in one quoted argument as "SolutionDir=…|SolutionName=…",
					// and only when both are non-blank.
					argument += "--msBuildProperties \"" + EscapeArgument($"SolutionDir={solutionDir}|SolutionName={solutionName}") + "\" ";
				}
			}

			argument += "--parseProjectsMode";

			var info = new ProcessStartInfo(Path.Combine(EnvironmentUtilsSpecific.GetModuleDirectory(null), EnvironmentUtilsSpecific.EVBENORStudioCmdName))
			{
				Arguments = argument,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardErrorEncoding = Encoding.UTF8,
				StandardOutputEncoding = Encoding.UTF8
			};

			var process = new Process { StartInfo = info };
			var output = new StringBuilder();
			var error = new StringBuilder();

			// The last event of each stream carries null Data, which AppendLine turns into a bare
			// newline.
			DataReceivedEventHandler outputProcessor = (sender, e) => output.AppendLine(e.Data);
			DataReceivedEventHandler errorProcessor = (sender, e) => error.AppendLine(e.Data);

			process.OutputDataReceived += outputProcessor;
			process.ErrorDataReceived += errorProcessor;
			process.Start();
			process.BeginErrorReadLine();
			process.BeginOutputReadLine();
			// The parameterless WaitForExit also waits for the redirected streams to reach end of
			// file, so both builders are complete afterwards. It blocks the caller until the tool
			// exits.
			process.WaitForExit();

			errorOutput = error.ToString();
			return output.ToString();
		}

		/// <summary>
		/// Each line must have exactly four '|'-separated fields. The normalized first field is the
		/// key and the other three form the tuple, so "a.csproj|x|y|z" maps to (x, y, z). Blank
		/// lines, including the null end-of-stream entry, are skipped, as are other field counts
		/// and blank paths. Add throws ArgumentException on a duplicate normalized path.
		/// </summary>
		internal static IDictionary<string, Tuple<string, string, string>> GetProjectsFromSolution(string solutionPath, string platform, string configuration, out int parseSolutionExternalExitCode)
		{
			var projects = new Dictionary<string, Tuple<string, string, string>>();
			var projectsFromSolutions = ParseSolutionExternal(solutionPath, platform, configuration, out parseSolutionExternalExitCode);

			foreach (var project in projectsFromSolutions)
			{
				if (string.IsNullOrWhiteSpace(project) == true)
				{
					continue;
				}

				var parsedProject = project.Split('|');
				if (parsedProject.Length != 4)
				{
					continue;
				}


				var path = PathUtils.NormalizePath(parsedProject[0]);;
				if (String.IsNullOrWhiteSpace(path))
				{
					continue;
				}

				projects.Add(path, new Tuple<string, string, string>(parsedProject[1], parsedProject[2], parsedProject[3]));
			}

			return projects;
		}

		/// <summary>
		/// Unlike project parsing, -t is optional here. Standard error and standard output go into
		/// one list in arrival order, so error lines face the same filters in
		/// GetProjectsFromSolution.
		/// </summary>
		private static List<string> ParseSolutionExternal(string solutionPath, string platform, string configuration, out int parseSolutionExternalExitCode)
		{
			var argument = "";
			if (string.IsNullOrWhiteSpace(solutionPath) == false)
			{
				argument = "-t \"" + EscapeArgument(solutionPath) + "\" ";
			}

			if (string.IsNullOrWhiteSpace(platform) == false)
			{
				argument += "-p \"" + EscapeArgument(platform) + "\" ";
			}

			if (string.IsNullOrWhiteSpace(configuration) == false)
			{
				argument += "-c \"" + EscapeArgument(configuration) + "\" ";
			}

			argument += "--parseSolutionMode";

			var info = new ProcessStartInfo(Path.Combine(EnvironmentUtilsSpecific.GetModuleDirectory(null), EnvironmentUtilsSpecific.EVBENORStudioCmdName))
			{
				Arguments = argument,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardErrorEncoding = Encoding.UTF8,
				StandardOutputEncoding = Encoding.UTF8
			};

			var process = new Process { StartInfo = info };
			var output = new List<string>();
			var locker = new object();

			DataReceivedEventHandler processor = (sender, e) =>
			{
				// The two streams' handlers can run on different threads at the same time, so adds
				// to the shared list are locked.
				lock (locker)
				{
					output.Add(e.Data);
				}
			};

			process.OutputDataReceived += processor;
			process.ErrorDataReceived += processor;
			process.Start();
			process.BeginErrorReadLine();
			process.BeginOutputReadLine();
			process.WaitForExit();

			parseSolutionExternalExitCode = process.ExitCode;
			return output;
		}

		/// <summary>
		/// SlnCache holds, in order: the solution watcher, the suppress-file paths and the paths of
		/// known projects. ProjectsCache keys use the OS-dependent path comparer.
		/// </summary>
		private sealed class SolutionCache
		{
			public SolutionCache()
			{
				SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>, ReadOnlyCollection<string>>(
					null,
					Enumerable.Empty<string>(),
					new ReadOnlyCollection<string>(new List<string>())
				);
				ProjectsCache = new ConcurrentDictionary<string, Tuple<FileSystemWatcher, ProjectEvaluationResult>>(EnvironmentUtils.OSDependentPathComparer);
			}

			public SolutionCache(SolutionEvaluationResult slnEvalResult) : this()
			{
				// If two results share a ProjectPath, the later one replaces the earlier and
				// switches off the earlier one's watcher.
				SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>, ReadOnlyCollection<string>>(GenerateWatcherForSolution(), SuppressionUtils.GetSuppressFiles(slnEvalResult.SolutionItems), new ReadOnlyCollection<string>(slnEvalResult.PathsToProjectsOfSolution));
				foreach (var p in slnEvalResult.ProjectResults)
				{
					var newValue = new Tuple<FileSystemWatcher, ProjectEvaluationResult>(GenerateWatcherForProject(p.ProjectPath), p);
					ProjectsCache.AddOrUpdate(
						p.ProjectPath,
						newValue,
						(key, oldVal) =>
						{
							if (oldVal.Item1 != null)
							{
								oldVal.Item1.EnableRaisingEvents = false;
							}

							return newValue;
						});

					AddPathToProjectOfSolution(p.ProjectPath);
				}
			}

			/// <summary>
			/// Tuples are immutable, so every update builds and assigns a whole new tuple.
			/// </summary>
			public Tuple<FileSystemWatcher, IEnumerable<string>, ReadOnlyCollection<string>> SlnCache { get; private set; }

			public ConcurrentDictionary<string, Tuple<FileSystemWatcher, ProjectEvaluationResult>> ProjectsCache { get; private set; }

			public void AddPathToProjectOfSolution(string path)
			{
				lock (SlnCache)
				{
					// Union keeps one copy of each string: ["a","b"] plus "a" stays ["a","b"].
					var newValue = new ReadOnlyCollection<string>(SlnCache.Item3.Union(new[] { path }).ToList());
					SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>, ReadOnlyCollection<string>>(SlnCache.Item1, SlnCache.Item2, newValue);
				}
			}

			public void RemovePathToProjectOfSolution(string path)
			{
				lock (SlnCache)
				{
					// Removes every entry equal to path under ordinary string equality.
					var newValue = new ReadOnlyCollection<string>(SlnCache.Item3.Where(p => p != path).ToList());
					SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>, ReadOnlyCollection<string>>(SlnCache.Item1, SlnCache.Item2, newValue);
				}
			}

			/// <summary>
			/// Stops events from the solution watcher and from each project watcher, so a retired
			/// cache no longer reacts to file changes.
			/// </summary>
			public void DisableFileSystemWatchersEvents()
			{
				if (SlnCache?.Item1 != null)
				{
					SlnCache.Item1.EnableRaisingEvents = false;
				}

				foreach (var p in ProjectsCache.Values)
				{
					if (p?.Item1 != null)
					{
						p.Item1.EnableRaisingEvents = false;
					}
				}
			}
		}
	}

	public class ProjectEvaluationErrorEventArgs : EventArgs
	{
		public readonly string ErrorMessage;
		public readonly string TargetPath;
		/// <summary>
		/// The callers shown in ProjectEvaluationCache pass no exception, so it is null there.
		/// </summary>
		public readonly Exception Exception;

		public ProjectEvaluationErrorEventArgs(string errorMessage, string targetPath, Exception exception = null)
		{
			ErrorMessage = errorMessage;
			TargetPath = targetPath;
			Exception = exception;
		}
	}
}
