/*
 * Reads a solution file line by line and keeps the entries of its SolutionItems sections as full
 * paths, resolved against the solution's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// A solution file as the analyzer reads it: its path and the files listed in its
    /// "SolutionItems" sections, as full paths.
    /// </summary>
    public partial class SolutionFile
    {
        public string Path { get; }

        public List<string> SolutionItems { get; } = new List<string>();

        public SolutionFile(string path)
        {
            Path = path;
            var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            var inItems = false;
            foreach (var line in File.ReadAllLines(path))
            {
                var trimmed = line.Trim();
                // Collection starts after a line beginning with "ProjectSection(SolutionItems)"
                // and stops at "EndProjectSection". Inside, the text before the first "="
                // (trailing spaces trimmed) is taken as the relative path, and its backslashes
                // become the platform's separator. For example, "docs\readme.md = docs\readme.md"
                // gives the file readme.md in the docs folder beside the solution.
                if (trimmed.StartsWith("ProjectSection(SolutionItems)"))
                    inItems = true;
                else if (trimmed.StartsWith("EndProjectSection"))
                    inItems = false;
                else if (inItems && Regex.Match(trimmed, @"^(.+?)\s*=") is var match && match.Success)
                    SolutionItems.Add(System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, match.Groups[1].Value.Replace('\\', System.IO.Path.DirectorySeparatorChar))));
            }
        }
    }
}
