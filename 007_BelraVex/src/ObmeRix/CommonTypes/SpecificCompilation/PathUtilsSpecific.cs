/*
 * Decides whether a source file is excluded by name or path masks, compares and normalizes paths
 * with OS-dependent case rules, and converts paths between absolute and relative forms. Path masks
 * wrap in '*' for a substring match, and the source tree root is resolved from settings and flags.
 * Case restoration reads real casing from disk through long-name expansion and a per-component
 * directory walk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
	public class PathUtilsSpecific
	{
		public static bool TryGetSymLinkTarget(string path, out string finalLinkTarget)
		{
			finalLinkTarget = null;
			return false;
		}

		public static bool ExcludeFileFromAnalysis(string sourceFileFullPath, string[] fileMasks, string[] pathMasks)
		{
			if(String.IsNullOrWhiteSpace(sourceFileFullPath))
			{
				return false;
			}

			// The normalized full path is compared against path masks only; file masks are tested
			// against the bare file name.
			var normalizedFilePath = PathUtils.NormalizePathMask(sourceFileFullPath);
			foreach(var mask in fileMasks)
			{
				var normalizedFileMask = PathUtils.NormalizePathMask(mask);
				if (String.IsNullOrWhiteSpace(normalizedFileMask))
				{
					continue;
				}

				var sourceFileName = Path.GetFileName(sourceFileFullPath);
				//if mask is not a mask, we can compare file names by prefix in cross-platform way
				if (!PathUtils.IsMask(normalizedFileMask) && sourceFileName.StartsWith(normalizedFileMask, EnvironmentUtils.OSDependentPathComparisonOption))
				{
					return true;
				}
				if (FitsMask(sourceFileName, normalizedFileMask))
				{
					return true;
				}
			}
			foreach(var mask in pathMasks)
			{
				var normalizedPathMask = PathUtils.NormalizePathMask(mask);
				if (String.IsNullOrEmpty(normalizedPathMask))
				{
					continue;
				}
				//if mask is not a mask, we can compare file names by prefix in cross-platform way
				if (!PathUtils.IsMask(normalizedPathMask) && normalizedFilePath.StartsWith(normalizedPathMask, EnvironmentUtils.OSDependentPathComparisonOption))
				{
					return true;
				}
				// Wrapping in '*' turns a path mask into a substring match anywhere in the path,
				// so a mask such as "\third_party\" excludes every file below any folder of that
				// name.
				if (FitsMask(normalizedFilePath, "*" + normalizedPathMask + "*"))
				{
					return true;
				}
			}
			return false;
		}

		public static bool FitsMask(string fileName, string fileMask)
		{
			if(string.IsNullOrEmpty(fileMask))
			{
				return false;
			}
			// A nonzero native result means the name matches the mask; an empty mask never
			// matches.
			return NativeMethods.PathMatchSpec(fileName, fileMask) != 0;
		}

		public static string GetFilenameWithoutPVSStudioExtension(string path)
		{
			var fullFilename = Path.GetFileName(path);
			// The name must contain the ".PVS-Studio" marker: "main.cpp.PVS-Studio.i" yields
			// "main.cpp", while a name without the marker makes IndexOf return -1 and Substring
			// throw.
			return fullFilename.Substring(0, fullFilename.IndexOf(".PVS-Studio",
				EnvironmentUtils.OSDependentPathComparisonOption));
		}

		public static bool ComparePaths(string path1, string path2)
		{
			string normalizedPath1 = PathUtils.NormalizePath(path1);
			string normalizedPath2 = PathUtils.NormalizePath(path2);
			// A path that cannot be normalized makes the comparison false, even when both inputs
			// are identical.
			if (normalizedPath1 == null || normalizedPath2 == null)
				return false;
			return String.Equals(normalizedPath1, normalizedPath2, EnvironmentUtils.OSDependentPathComparisonOption);
		}

		public static List<string> GetGlobalRulesConfigPaths()
		{
			var pvsDataFolder = EnvironmentUtilsSpecific.GetCurrentUserPVSDataFolder();
			if (Directory.Exists(pvsDataFolder) == false)
				return new List<string>();

			// Only top-level .pvsconfig files in the per-user data folder are returned, in
			// file-system order.
			var configPaths = Directory.GetFiles(pvsDataFolder, "*.pvsconfig",
				SearchOption.TopDirectoryOnly);
			return configPaths.ToList();
		}

		public static string GetCaseSensitivePath(string filePath)
		{
			if (String.IsNullOrWhiteSpace(filePath))
			{
				return string.Empty;
			}
			if (!File.Exists(filePath))
			{
				// A path that does not exist cannot be corrected from disk, so it is returned
				// unchanged.
				return filePath;
			}
			if (filePath.Length >= 2 && Char.IsLower(filePath[0]) && filePath[1] == ':')
			{
				// The drive letter is upper-cased first, so "c:\x.cpp" becomes "C:\x.cpp" even if
				// the later steps fail.
				filePath = filePath.First().ToString().ToUpper() + filePath.Substring(1);
			}
			if (PathUtils.IsEightDotThreePath(filePath))
			{
				var stringBuilder = new StringBuilder(260);
				var bufferSize = BelraVex.ObmeRix.NativeMethods.GetLongPathName(filePath, stringBuilder, stringBuilder.Capacity);
				// When the buffer is too small, the return value is the required size, so the call
				// is repeated with that capacity.
				if (bufferSize > 260)
				{
					stringBuilder.Capacity = bufferSize;
					bufferSize = BelraVex.ObmeRix.NativeMethods.GetLongPathName(filePath, stringBuilder, stringBuilder.Capacity);
				}
				if (bufferSize > 0)
				{
					if (Char.IsLower(stringBuilder[0]))
					{
						stringBuilder[0] = Char.ToUpper(stringBuilder[0]);
					}
					var result = stringBuilder.ToString(0, bufferSize);
					// The expanded result is used only when it is a real long name that differs
					// from the input; otherwise the directory walk below runs.
					if (!PathUtils.IsEightDotThreePath(result) && !string.Equals(filePath, result))
					{
						return result;
					}
				}
			}
			string root;
			try
			{
				root = Path.GetPathRoot(filePath);
				foreach (var subpath in filePath.Substring(root.Length).Split(Path.DirectorySeparatorChar))
				{
					// Each GetFileSystemEntries call returns the component with its on-disk
					// casing, building the path one segment at a time. First throws when a segment
					// is not found, and the catch then returns the input.
					root = Directory.GetFileSystemEntries(root, subpath).First();
				}
				// A walk that does not end at an existing file falls back to the input path.
				if (!File.Exists(root))
				{
					root = filePath;
				}
			}
			catch (Exception)
			{
				root = filePath;
			}
			return root;
		}

		public static string TransformPathToRelative(string absolutePath, string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			return PathUtils.TransformPathToRelative(
				absolutePath,
				GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot),
				true
			);
		}

		public static string TransformPathToAbsolute(string relativePath, string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			return PathUtils.TransformPathToAbsolute(
				relativePath,
				GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot)
			);
		}

		public static string GetActiveSourceTreeRoot(string solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot = false, bool isExplicitlySetSourceTreeRoot = false)
		{
			// An explicit source tree root overrides both solution-directory switches.
			if (!isExplicitlySetSourceTreeRoot)
			{
				if (useSolutionDirAsSourceTreeRoot || settings.UseSolutionDirAsSourceTreeRoot)
				{
					if (!string.IsNullOrWhiteSpace(solutionFilePath))
					{
						return Path.GetDirectoryName(solutionFilePath);
					}
					else
					{
						// When the solution-directory mode is on but no solution path is known,
						// the root is empty rather than SourceTreeRoot.
						return string.Empty;
					}
				}
			}
			return settings.SourceTreeRoot;
		}
	}
}
