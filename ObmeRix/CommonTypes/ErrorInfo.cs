using System;
using System.Collections.Generic;
using System.Linq;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// One warning of a report: where it is (file, line, all positions), what it says (code,
    /// message, level, CWE/SAST ids), which projects it belongs to and its marks (false alarm,
    /// retired, important). A row of the report table holds the same values (see DataTableUtils).
    /// </summary>
    [Serializable]
    public class ErrorInfo
    {
        /// <summary>
        /// Separates the project names in the report's Project column and in raw messages.
        /// </summary>
        public const char ProjectNamesSeparator = '%';

        public string ErrorCode { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// The file of the warning, relative to the source tree root when it starts with "|?|".
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        public int LineNumber { get; set; }

        public uint Level { get; set; }

        public bool FalseAlarmMark { get; set; }

        public bool TrialMode { get; set; }

        public AnalyzerType AnalyzerType { get; set; } = AnalyzerType.Unknown;

        /// <summary>
        /// Hashes of the line before the warning, of its line and of the line after it; the
        /// suppress files match warnings by them.
        /// </summary>
        public uint CodePrev { get; set; }

        public uint CodeCurrent { get; set; }

        public uint CodeNext { get; set; }

        public List<string> ProjectNames { get; set; } = new List<string>();

        /// <summary>
        /// The analyzed files (translation units) that led to a warning in another file, e.g. a
        /// header.
        /// </summary>
        public List<string> AnalyzedSourceFiles { get; set; } = new List<string>();

        public SourceFilePositions Positions { get; set; } = new SourceFilePositions();

        public uint CweId { get; set; }

        public string SastId { get; set; } = string.Empty;

        public bool IsRetired { get; set; }

        public RetiredMark RetiredPreprocessor { get; set; } = RetiredMark.None;

        /// <summary>
        /// The "important" mark (the star) of the report window.
        /// </summary>
        public bool FavIcon { get; set; }

        /// <summary>
        /// The order number (ID) of the warning in its report.
        /// </summary>
        public int DefaultOrder { get; set; }

        public ErrorInfo() { }

        /// <summary>
        /// A warning that is only a message about a file of a project (or of several projects
        /// joined with '%').
        /// </summary>
        public ErrorInfo(string message, string fileName, string projectName)
        {
            Message = message ?? string.Empty;
            FileName = fileName ?? string.Empty;
            ProjectNames = SplitProjectNames(projectName);
        }

        /// <summary>
        /// A message about a file, its path made relative to the source tree root ("|?|...") when
        /// the file is in it.
        /// </summary>
        public ErrorInfo(string message, string fileName, string projectName, string sourceTreeRoot)
            : this(message, PathUtils.TransformPathToRelative(fileName, sourceTreeRoot), projectName)
        {
        }

        /// <summary>
        /// A message about a file, its path made relative to the source tree root that the
        /// settings give for the solution directory.
        /// </summary>
        public ErrorInfo(string message, string fileName, string projectName, ApplicationSettings settings, string solutionDirectory)
            : this(message, settings != null ? settings.TransformPathToRelative(fileName, solutionDirectory) : fileName, projectName)
        {
        }

        public static List<string> SplitProjectNames(string projectNames)
        {
            return string.IsNullOrEmpty(projectNames)
                ? new List<string>()
                : projectNames.Split(new[] { ProjectNamesSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// A copy whose lists (projects, analyzed files, positions) are its own, so changing the
        /// copy leaves this warning as it is.
        /// </summary>
        public ErrorInfo Clone()
        {
            var clone = (ErrorInfo)MemberwiseClone();
            clone.ProjectNames = ProjectNames == null ? null : new List<string>(ProjectNames);
            clone.AnalyzedSourceFiles = AnalyzedSourceFiles == null ? null : new List<string>(AnalyzedSourceFiles);
            clone.Positions = Positions == null ? null
                : new SourceFilePositions(Positions.Select(position => new SourceFilePosition(position.FilePath, position.LineNumber)));
            return clone;
        }

        /// <summary>
        /// The project names as the report stores them: joined with '%'.
        /// </summary>
        public string GetProjectsString()
        {
            return string.Join(ProjectNamesSeparator.ToString(), ProjectNames ?? new List<string>());
        }

        /// <summary>
        /// "CWE-123", or an empty string when the warning has no CWE id.
        /// </summary>
        public string ToCWEString()
        {
            return CweId == 0 ? string.Empty : "CWE-" + CweId;
        }

        /// <summary>
        /// Interns the text fields, so that the many warnings of a large report share their
        /// repeated strings (file names, codes, project names).
        /// </summary>
        public void InternAllFields()
        {
            ErrorCode = Intern(ErrorCode);
            Message = Intern(Message);
            FileName = Intern(FileName);
            SastId = Intern(SastId);
            ProjectNames = ProjectNames?.Select(Intern).ToList();
            AnalyzedSourceFiles = AnalyzedSourceFiles?.Select(Intern).ToList();
            if (Positions != null)
            {
                foreach (var position in Positions)
                    position.FilePath = Intern(position.FilePath);
            }
        }

        private static string Intern(string value) => value == null ? null : string.Intern(value);

        /// <summary>
        /// The hash of a line of source code that the suppress files and the navigation compare:
        /// white space is left out, so that re-indenting a line keeps its hash. An empty line gives
        /// 0.
        /// </summary>
        public static uint GetHashCodeEVBENOR(string line)
        {
            if (string.IsNullOrEmpty(line))
                return 0;

            uint hash = 0;
            foreach (char c in line)
            {
                if (char.IsWhiteSpace(c))
                    continue;

                unchecked
                {
                    hash = (hash << 5) + hash + c;
                    hash ^= hash >> 27;
                }
            }
            return hash;
        }

        public override string ToString()
        {
            return $"{FileName}({LineNumber}): {ErrorCode}: {Message}";
        }
    }
}
