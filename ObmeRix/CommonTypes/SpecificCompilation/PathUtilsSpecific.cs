using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
	/// <summary>
	/// Class for path manipulations
	/// </summary>
	public class PathUtilsSpecific
	{
		public static bool TryGetSymLinkTarget(string path, out string finalLinkTarget)
		{
			finalLinkTarget = null;

			return false;
		}

		public static bool ExcludeFileFromAnalysis(string sourceFileFullPath,
			string[] fileMasks,
			string[] pathMasks)
		{
			if (string.IsNullOrWhiteSpace(sourceFileFullPath))
			{
				return false;
			}

			// Only the path masks use the normalized path; the file masks are matched against the
			// raw file name.
			string normalizedSourcePath = PathUtils.NormalizePathMask(sourceFileFullPath);

			foreach (string fileMask in fileMasks)
			{
				string mask = PathUtils.NormalizePathMask(fileMask);
				if (!string.IsNullOrWhiteSpace(mask))
				{
					var fileName = Path.GetFileName(sourceFileFullPath);
					// A mask without wildcards matches as a file-name prefix, so "foo" excludes
					// "foobar.cpp".
					if (!PathUtils.IsMask(mask) &&
						fileName.StartsWith(mask, EnvironmentUtils.OSDependentPathComparisonOption))
					{
						return true;
					}
					else if (FitsMask(fileName, mask))
					{
						return true;
					}
				}
			}

			foreach (string pathMask in pathMasks)
			{
				string mask = PathUtils.NormalizePathMask(pathMask);
				if (!string.IsNullOrEmpty(mask))
				{
					if (!PathUtils.IsMask(mask) &&
						normalizedSourcePath.StartsWith(mask, EnvironmentUtils.OSDependentPathComparisonOption))
					{
						return true;
					}
					else if (FitsMask(normalizedSourcePath, $"*{mask}*"))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Checks if file name fits the provided mask
		/// </summary>
		/// <param name="fileName">File name that should be checked</param>
		/// <param name="fileMask">Mask to check with</param>
		/// <returns></returns>
		public static bool FitsMask(string fileName, string fileMask)
		{
			if (string.IsNullOrEmpty(fileMask))
			{
				return false;
			}
			return NativeMethods.PathMatchSpec(fileName, fileMask) != 0;
		}

		public static string GetFilenameWithoutEVBENORStudioExtension(string path)
		{
			var filename = Path.GetFileName(path);
			// The name is expected to contain ".EVBENOR-Studio"; without it IndexOf returns -1
			// and Substring throws.
			return filename.Substring(0, filename.IndexOf(".EVBENOR-Studio", EnvironmentUtils.OSDependentPathComparisonOption));
		}

		/// <summary>
		/// Compares paths using environment- and OS-dependent comparison type
		/// </summary>
		/// <param name="path1"></param>
		/// <param name="path2"></param>
		/// <returns></returns>
		public static bool ComparePaths(string path1, string path2)
		{
			var normalizedPath1 = PathUtils.NormalizePath(path1);
			var normalizedPath2 = PathUtils.NormalizePath(path2);

			if (normalizedPath1 == null || normalizedPath2 == null)
			{
				return false;
			}

			return string.Equals(normalizedPath1, normalizedPath2, EnvironmentUtils.OSDependentPathComparisonOption);
		}

		public static List<string> GetGlobalRulesConfigPaths()
		{
			var globalEVBENORData = EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder();
			if (!Directory.Exists(globalEVBENORData))
			{
				return new List<string>();
			}

			return Directory.GetFiles(globalEVBENORData, "*.pvsconfig", SearchOption.TopDirectoryOnly)
					.ToList();
		}

		public static string GetCaseSensitivePath(string filePath)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return string.Empty;
			}

			if (!File.Exists(filePath))
			{
				return filePath;
			}

			// C: -> C:\ (Path.Combine handles all conflicts itself)
			if (filePath.Length >= 2 && char.IsLower(filePath[0]) && filePath[1] == ':')
			{
				filePath = filePath.First().ToString().ToUpper() + filePath.Substring(1);
			}
			string targetPath;

			// Is Windows is platform and path is 8dot3 path
			if (PathUtils.IsEightDotThreePath(filePath))
			{
				var sb = new StringBuilder(NativeMethodsConstants.MAX_PATH);
				var length = NativeMethods.GetLongPathName(filePath, sb, sb.Capacity);
				// The length returned includes the terminator when the buffer is too small, so a
				// second call with the grown capacity is needed.
				if (length > NativeMethodsConstants.MAX_PATH)
				{
					sb.Capacity = length;
					length = NativeMethods.GetLongPathName(filePath, sb, sb.Capacity);
				}
				if (length > 0)
				{
					if (char.IsLower(sb[0]))
					{
						sb[0] = char.ToUpper(sb[0]);
					}
					var longName = sb.ToString(0, length);
					// The long name is used only if it has actually changed and is no longer in
					// 8.3 form; otherwise the directory walk below is used.
					if (!PathUtils.IsEightDotThreePath(longName) &&
						!string.Equals(filePath, longName))
					{
						return longName;
					}
				}
			}
			try
			{
				targetPath = Path.GetPathRoot(filePath);
				foreach (var chunk in
					filePath.Substring(targetPath.Length).Split(Path.DirectorySeparatorChar))
				{
					// Each path segment is looked up as a pattern so the casing stored on disk
					// replaces the input casing; a missing segment throws and the original path is
					// kept.
					targetPath = Directory.GetFileSystemEntries(targetPath, chunk).First();
				}
				if (!File.Exists(targetPath))
				{
					targetPath = filePath;
				}
			}
			catch (Exception)
			{
				targetPath = filePath;
			}
			return targetPath;
		}

		public static string TransformPathToRelative(string absolutePath, string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			return PathUtils.TransformPathToRelative(
				absolutePath,
				GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot),
				true);
		}

		public static string TransformPathToAbsolute(string relativePath, string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			return PathUtils.TransformPathToAbsolute(relativePath,
				GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot));
		}

		/// <summary>
		/// Provides the actual active Source Tree Root based on settings and explicit parameters
		/// </summary>
		/// <param name="solutionFilePath"></param>
		/// <param name="settings"></param>
		/// <param name="useSolutionDirAsSourceTreeRoot"></param>
		/// <param name="isExplicitlySetSourceTreeRoot"></param>
		/// <returns></returns>
		public static string GetActiveSourceTreeRoot(string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			// We don't respect use solution directory settings if Source Tree Root was explicitly set
			if (!isExplicitlySetSourceTreeRoot)
			{
				// The argument and the setting are combined, so either one enables using the
				// solution directory.
				if (useSolutionDirAsSourceTreeRoot || settings.UseSolutionDirAsSourceTreeRoot)
				{
					if (!string.IsNullOrWhiteSpace(solutionFilePath))
					{
						return Path.GetDirectoryName(solutionFilePath);
					}
					else
					{
						// Well, we ARE explicitly ignoring current settings
						return string.Empty;
					}
				}
			}
			// Otherwise we use current Source Tree Root setting
			return settings.SourceTreeRoot;
		}
	}
}
