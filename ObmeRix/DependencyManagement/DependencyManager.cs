/*
 * Keeps an in-memory base of dependency sets, each holding the lower-cased relative file paths
 * gathered for one list, and answers lookups from an origin file's point of view. Paths are made
 * relative by ApplicationSettings.TransformPathToRelative on the way in and absolute again on the
 * way out, so both directions go through the settings given via Settings. Each lookup first finds
 * every set that contains the origin file. It then either picks the include whose path ends with a
 * partial name, or runs a text search over all files of those sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;

namespace BelraVex.ObmeRix.DependencyManagement
{
	/// <summary>
	/// Cpp dependency manager
	/// </summary>
	internal sealed class DependencyManager
	{
		/// <summary>
		/// Singleton
		/// </summary>
		private static readonly DependencyManager _instance = new DependencyManager();

		/// <summary>
		/// Sigleton property
		/// </summary>
		public static DependencyManager Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Concurrent dependency base (xor hash - keys, dependency file names - values)
		/// </summary>
		private ConcurrentDictionary<long, HashSet<string>> _dependencyBase = new ConcurrentDictionary<long, HashSet<string>>();

		/// <summary>
		/// Snapshot of the base for saving; it is null rather than an empty list when the base is
		/// empty. Assigning replaces the whole base with a new dictionary built from the given
		/// pairs.
		/// </summary>
		public IEnumerable<KeyValuePair<long, HashSet<string>>> Dependencies
		{
			get
			{
				return _dependencyBase.Count > 0 ? _dependencyBase.ToList() : null;
			}
			set
			{
				_dependencyBase.Clear();
				_dependencyBase = new ConcurrentDictionary<long, HashSet<string>>(value);
			}
		}

		private ApplicationSettings _settings = new ApplicationSettings();

		public ApplicationSettings Settings
		{
			set { _settings = value; }
		}

		/// <summary>
		/// Add dependencies to the base
		/// </summary>
		/// <param name="dependencies">Dependency list</param>
		public void AddDependencyList(IEnumerable<string> dependencies)
		{
			// The key is the sum of the hash codes of the distinct paths, so it does not depend on
			// order: hash codes 5 and 7 give 12 whichever comes first.
			long key = 0;

			var dependencyNames = new HashSet<string>();
			foreach (var rawFilename in dependencies)
			{
				try
				{
					var fileInfo = new FileInfo(rawFilename);
					// Lower-casing and backslash separators let different spellings of the same
					// file compare equal inside a set and against later lookups.
					string dependencyFile = _settings.TransformPathToRelative(fileInfo.FullName.ToLower()).Replace("/", "\\");
					// A path seen twice in one list adds to the key only once.
					if (dependencyNames.Add(dependencyFile))
						key += dependencyFile.GetHashCode();
				}
				catch (System.ArgumentException)
				{
						//Нормально для XAML
				}
			}
			// If a set with the same key is already stored, TryAdd keeps the old set and this one
			// is dropped.
			_dependencyBase.TryAdd(key, dependencyNames);
		}

		public string RestoreIncludeName(string originFile, string partialIncludeName)
		{
			string result = string.Empty;
			// The partial name from the include directive is lower-cased, given the platform
			// separator and has its dot segments expanded, so it can be matched as a path suffix.
			partialIncludeName = PathUtils.ExpandDotsInPathFragment(partialIncludeName.ToLower().Replace('/', Path.DirectorySeparatorChar));
			try
			{
				string normalizedOrigName = _settings.TransformPathToRelative(new FileInfo(originFile).FullName.ToLower());

				foreach (var incNames in GetIncludeNames(normalizedOrigName))
				{
					// Takes only the first include in this set whose absolute, lower-cased path
					// ends with the partial name; the lambda's reassignment of include does not
					// change the value used below, which is converted again with the one-argument
					// overload.
					foreach (string include in incNames.Where<string>(include =>
						{
							include = _settings.TransformPathToAbsolute(include, "")?.ToLower() ?? string.Empty;
							return include.EndsWith(partialIncludeName);
						}))
					{
						result = _settings.TransformPathToAbsolute(include) ?? string.Empty;
						break;
					}

					// Stops at the first set whose pick exists on disk; otherwise the next set is
					// tried, and result keeps the last pick made.
					if (File.Exists(result))
						break;
				}
			}
			catch (ArgumentException)
			{
				//Нормально для XAML
			}

			// Empty when no set contains the origin file, nothing matches, or ArgumentException is
			// raised while resolving paths.
			return result;
		}

		public bool FindAllReferences(string originFile, string variableName, SynchronizedBindingList<FindResult> results, CancellationToken cancelNotifier)
		{
			return PerformDependencyBaseSearch(originFile, variableName, results, cancelNotifier, SearchMode.CppSymbol);
		}
		public bool FindDefinitions(string originFile, string variableName, SynchronizedBindingList<FindResult> results, CancellationToken cancelNotifier)
		{
			return PerformDependencyBaseSearch(originFile, variableName, results, cancelNotifier, SearchMode.CppDefinition);
		}

		private bool PerformDependencyBaseSearch(string originFile, string variableName,
			SynchronizedBindingList<FindResult> results, CancellationToken cancelNotifier,
			SearchMode mode)
		{
			string normalizedOrigName = _settings.TransformPathToRelative(new FileInfo(originFile).FullName.ToLower());
			var includeNames = new HashSet<string>();
			foreach (var incNames in GetIncludeNames(normalizedOrigName))
			{
				includeNames.UnionWith(incNames);
			}

			// Returns false only when the origin file is in no stored set; it returns true
			// otherwise, even if the search is cancelled or finds nothing.
			if (includeNames.Count == 0)
				return false;

			// The union includes the origin file itself, since every matched set contains it.
			foreach (var incName in includeNames)
			{
				if (cancelNotifier.IsCancellationRequested)
					break;

				string file = _settings.TransformPathToAbsolute(incName);

				// Paths that no longer exist on disk are skipped without a message.
				if (File.Exists(file))
				{
					var toUnlock = false;

					CodeSearchUtils.FindTablessTextInFile(CodeSearchUtils.FoldWhitespacesIntoSpaces(variableName), variableName, file, results, StringComparison.InvariantCulture, mode, ref toUnlock);
				}
			}
			return true;
		}


		/// <summary>
		/// Resets the dependency base.
		/// </summary>
		public void ResetDependencies()
		{
			_dependencyBase.Clear();
		}

		/// <summary>
		/// Filters dependency base by origin file name. 
		/// </summary>
		private IEnumerable<ISet<string>> GetIncludeNames(string normalizedOrigName)
		{
			// Lazy: it enumerates the live concurrent dictionary each time it is iterated and
			// yields every set holding exactly the normalized origin path.
			return _dependencyBase.Select(incFilesPair => incFilesPair.Value).Select(incNames => new {incNames, fileNameFound = incNames.Any(fileName => fileName == normalizedOrigName)}).Where(a => a.fileNameFound).Select(a => a.incNames);
		}
	}
}
