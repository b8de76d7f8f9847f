/*
 * Rooted paths are returned unchanged; other paths are joined to rootDir and normalized, so root
 * C:\a with ..\b becomes C:\b.
 */
using Microsoft.VisualStudio.Shell.Interop;

using System.IO;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	internal static class PathResolver 
	{
		internal static string ResolvePath(string rootDir, string possibleRelativePath)
		{
			return Path.IsPathRooted(possibleRelativePath)
				? possibleRelativePath
				: Path.GetFullPath(Path.Combine(rootDir, possibleRelativePath));
		}
	}
}
