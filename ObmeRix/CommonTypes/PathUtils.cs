using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Path helpers shared by all parts. The platform-dependent ones (masks, case, symlinks, global
    /// configs) come from PathUtilsSpecific.
    /// </summary>
    public class PathUtils : PathUtilsSpecific
    {
        /// <summary>
        /// Stands for the source tree root at the start of a stored path: "|?|\src\main.cpp".
        /// </summary>
        public const string SourceTreeRootMarker = "|?|";

        private static readonly char[] Separators = { '\\', '/' };

        private static readonly Regex EightDotThreeSegment = new Regex(@"~\d", RegexOptions.Compiled);

        private static readonly string[] CppHeaderExtensions = { ".h", ".hh", ".hpp", ".hxx", ".h++", ".inl", ".ipp", ".tcc" };

        private static readonly string[] RazorExtensions = { ".cshtml", ".razor" };

        /// <summary>
        /// The full, canonical form of a path ("a\..\b" and "./b" become the same path); a path that
        /// starts with the source tree root marker is only given the platform's separators. Null
        /// when the path is empty or not a valid path.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            string trimmed = path.Trim().Trim('"');
            if (trimmed.StartsWith(SourceTreeRootMarker, StringComparison.Ordinal))
                return SourceTreeRootMarker + ToPlatformSeparators(trimmed.Substring(SourceTreeRootMarker.Length));

            try
            {
                return Path.GetFullPath(ToPlatformSeparators(trimmed));
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException || e is System.Security.SecurityException)
            {
                return null;
            }
        }

        private static string ToPlatformSeparators(string path)
        {
            return path.Replace(Path.DirectorySeparatorChar == '\\' ? '/' : '\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A file or path mask as the exclusion checks compare it: trimmed, without quotes, with the
        /// platform's separators and no trailing separator.
        /// </summary>
        public static string NormalizePathMask(string mask)
        {
            if (string.IsNullOrWhiteSpace(mask))
                return string.Empty;

            string normalized = ToPlatformSeparators(mask.Trim().Trim('"'));
            if (normalized.Length > 1)
                normalized = normalized.TrimEnd(Path.DirectorySeparatorChar);
            return normalized;
        }

        /// <summary>
        /// Whether a mask has wildcards ('*' or '?').
        /// </summary>
        public static bool IsMask(string mask)
        {
            return !string.IsNullOrEmpty(mask) && mask.IndexOfAny(new[] { '*', '?' }) >= 0;
        }

        private static bool IsUnder(string path, string root, out string remainder)
        {
            remainder = null;
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
                return false;

            string normalizedRoot = root.TrimEnd(Separators);
            if (!path.StartsWith(normalizedRoot, EnvironmentUtils.OSDependentPathComparisonOption))
                return false;

            remainder = path.Substring(normalizedRoot.Length);
            // "C:\src2\a.cpp" is not under "C:\src".
            return remainder.Length == 0 || Array.IndexOf(Separators, remainder[0]) >= 0;
        }

        /// <summary>
        /// The path with the source tree root replaced by "|?|". A path outside the root stays as it
        /// is, unless allowEscapingWithDotPathLookup lets it be written with "..". An empty root
        /// leaves every path as it is.
        /// </summary>
        public static string TransformPathToRelative(string absolutePath, string sourceTreeRoot, bool allowEscapingWithDotPathLookup = false)
        {
            if (string.IsNullOrEmpty(absolutePath) || string.IsNullOrWhiteSpace(sourceTreeRoot)
                || absolutePath.StartsWith(SourceTreeRootMarker, StringComparison.Ordinal))
                return absolutePath;

            if (IsUnder(absolutePath, sourceTreeRoot, out string remainder))
                return SourceTreeRootMarker + remainder;

            if (allowEscapingWithDotPathLookup && Path.IsPathRooted(absolutePath))
            {
                string commonPath = GetCommonPath(absolutePath, sourceTreeRoot, false);
                if (!string.IsNullOrEmpty(commonPath))
                {
                    int levelsUp = SplitPath(sourceTreeRoot).Length - SplitPath(commonPath).Length;
                    IsUnder(absolutePath, commonPath, out string rest);
                    var ups = string.Concat(Enumerable.Repeat(Path.DirectorySeparatorChar + "..", levelsUp));
                    return SourceTreeRootMarker + ups + rest;
                }
            }

            return absolutePath;
        }

        /// <summary>
        /// The path with a leading "|?|" replaced by the source tree root; other paths stay as they
        /// are, and so does a marked path when there is no root.
        /// </summary>
        public static string TransformPathToAbsolute(string relativePath, string sourceTreeRoot)
        {
            if (string.IsNullOrEmpty(relativePath) || string.IsNullOrWhiteSpace(sourceTreeRoot)
                || !relativePath.StartsWith(SourceTreeRootMarker, StringComparison.Ordinal))
                return relativePath;

            string rest = ToPlatformSeparators(relativePath.Substring(SourceTreeRootMarker.Length)).TrimStart(Path.DirectorySeparatorChar);
            string combined = Path.Combine(sourceTreeRoot.TrimEnd(Separators), rest);
            return rest.Contains("..") ? NormalizePath(combined) ?? combined : combined;
        }

        /// <summary>
        /// The path relative to the root (without a leading separator), when the path is in it.
        /// </summary>
        public static bool ConstructRelativePath(string root, string path, out string relativePath)
        {
            if (IsUnder(path, root, out string remainder))
            {
                relativePath = remainder.TrimStart(Separators);
                return true;
            }
            relativePath = null;
            return false;
        }

        private static string[] SplitPath(string path)
        {
            return path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The longest directory both paths begin with, or an empty string when they have none.
        /// moreStrictAnalysis compares the directory names case-sensitively on every system.
        /// </summary>
        public static string GetCommonPath(string path1, string path2, bool moreStrictAnalysis)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                return string.Empty;

            var comparison = moreStrictAnalysis ? StringComparison.Ordinal : EnvironmentUtils.OSDependentPathComparisonOption;
            var segments1 = SplitPath(path1);
            var segments2 = SplitPath(path2);
            int common = 0;
            while (common < segments1.Length && common < segments2.Length && string.Equals(segments1[common], segments2[common], comparison))
                common++;

            if (common == 0)
                return string.Empty;

            string prefix = Array.IndexOf(Separators, path1[0]) >= 0 ? path1.Substring(0, path1.Length - path1.TrimStart(Separators).Length) : string.Empty;
            return prefix + string.Join(Path.DirectorySeparatorChar.ToString(), segments1.Take(common));
        }

        /// <summary>
        /// A relative path made absolute against the directory; an absolute path stays as it is.
        /// </summary>
        public static string ExpandRelativePath(string path, string currentDirectory)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || string.IsNullOrEmpty(currentDirectory))
                return path;
            return Path.GetFullPath(Path.Combine(currentDirectory, path));
        }

        /// <summary>
        /// Makes a relative path absolute in place; false when it is not a valid path.
        /// </summary>
        public static bool ExpandRelativePath(ref string path, string currentDirectory)
        {
            try
            {
                path = ExpandRelativePath(path, currentDirectory);
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves "." and ".." in a relative fragment such as an include name ("a\..\b.h" gives
        /// "b.h"); ".." that would leave the fragment is kept.
        /// </summary>
        public static string ExpandDotsInPathFragment(string fragment)
        {
            if (string.IsNullOrEmpty(fragment))
                return fragment;

            var result = new List<string>();
            foreach (var segment in fragment.Split(Separators))
            {
                if (segment == ".")
                    continue;
                if (segment == ".." && result.Count > 0 && result[result.Count - 1] != "..")
                    result.RemoveAt(result.Count - 1);
                else
                    result.Add(segment);
            }
            return string.Join(Path.DirectorySeparatorChar.ToString(), result);
        }

        public static bool TextFileExistsAndNotEmpty(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path) && new FileInfo(path).Length > 0;
        }

        /// <summary>
        /// The path without every extension of its file name: "Page.g.i.cs" and "Page.g.cs" both
        /// give "Page".
        /// </summary>
        public static string GetFilenameWithoutCompositeExtension(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string fileName = Path.GetFileName(path);
            int dot = fileName.IndexOf('.');
            string name = dot > 0 ? fileName.Substring(0, dot) : fileName;
            return path.Substring(0, path.Length - fileName.Length) + name;
        }

        /// <summary>
        /// Whether a path has a short (8.3) name in it, like "PROGRA~1".
        /// </summary>
        public static bool IsEightDotThreePath(string path)
        {
            return !string.IsNullOrEmpty(path) && EightDotThreeSegment.IsMatch(path);
        }

        /// <summary>
        /// Whether a file (or an extension) is a Razor page.
        /// </summary>
        public static bool IsRazorFile(string pathOrExtension)
        {
            return !string.IsNullOrEmpty(pathOrExtension)
                && RazorExtensions.Any(extension => pathOrExtension.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsCppHeaderFile(string path)
        {
            return !string.IsNullOrEmpty(path) && CppHeaderExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsPathValid(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        public static bool IsFileNameValid(string path)
        {
            if (!IsPathValid(path))
                return false;
            string fileName = Path.GetFileName(path);
            return !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Files written next to a compiled file go to the temporary folder instead when that
        /// directory is a system one (Windows, Program Files), where they must not be written.
        /// </summary>
        public static string RedirectToTempIfSystemPath(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                return Path.GetTempPath();

            var systemFolders = new[]
            {
                Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86,
                Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86
            }.Select(Environment.GetFolderPath).Where(folder => !string.IsNullOrEmpty(folder));

            return systemFolders.Any(folder => IsUnder(directory, folder, out _)) ? Path.GetTempPath() : directory;
        }

        private static bool IsSystemPath(string path, string compilerInstallDir, string workingDir)
        {
            string fullPath;
            return ExpandRelativePathOrSelf(path, workingDir, out fullPath) && IsUnder(fullPath, compilerInstallDir, out _);
        }

        private static bool ExpandRelativePathOrSelf(string path, string workingDir, out string fullPath)
        {
            fullPath = path;
            return ExpandRelativePath(ref fullPath, workingDir);
        }

        /// <summary>
        /// Leaves out the paths that are in the compiler's installation (the system headers);
        /// relative paths are taken from the working directory.
        /// </summary>
        public static void FilterOutSystemPaths(ref IList<string> paths, string compilerInstallDir, string workingDir)
        {
            paths = paths.Where(path => !IsSystemPath(path, compilerInstallDir, workingDir)).ToList();
        }

        /// <summary>
        /// Keeps only the paths that are in the compiler's installation.
        /// </summary>
        public static void FilterOutNonSystemPaths(ref List<string> paths, string compilerInstallDir, string workingDir)
        {
            paths = paths.Where(path => IsSystemPath(path, compilerInstallDir, workingDir)).ToList();
        }
    }
}
