/*
 * Defines the JSON shape of one analyzer diagnostic and converts it to and from ErrorInfo. The
 * constructor and ToJson turn an ErrorInfo into JSON, grouping its positions into per-file line
 * lists. ToErrorInfo goes the other way: it deserializes text that begins with '{' and expands
 * each file's lines back into single positions, or hands any other text to ErrorInfo's string
 * constructor. Incoming paths are made solution-relative, and a zero line hash is recomputed from
 * the line text when that text is present. Each thread serializes with its own JsonSerializer,
 * held in a static ThreadLocal.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using System.IO;
using Newtonsoft.Json;

namespace BelraVex.ObmeRix.CommonTypes
{
    public sealed class RawJson
    {
        /// <summary>
        /// The JSON key names come from these attributes. Renaming a field keeps the format, but
        /// changing an attribute string changes the keys written and read.
        /// </summary>
        [JsonPropertyAttribute("falseAlarm")]
        /// <summary>
        /// Mark false-positive warnings (true - it is false positive warning)
        /// </summary>
        public bool FalseAlarm;
        [JsonPropertyAttribute("level")]
        public uint Level;
        /// <summary>
        /// The three hashes stand for the previous, current and next source lines. ToErrorInfo
        /// computes a hash from the matching line text only when the stored hash is zero.
        /// </summary>
        [JsonPropertyAttribute("prevLineHash")]
        public uint PrevLineHash;
        [JsonPropertyAttribute("currLineHash")]
        public uint CurrLineHash;
        [JsonPropertyAttribute("nextLineHash")]
        public uint NextLineHash;
        [JsonPropertyAttribute("prevLine")]
        public string PrevLine;
        [JsonPropertyAttribute("currLine")]
        public string CurrLine;
        [JsonPropertyAttribute("nextLine")]
        public string NextLine;
        [JsonPropertyAttribute("cwe")]
        public uint CWE;    //0 if absent
        /// <summary>
        /// Code, Message, Positions and SAST default to empty values, so a JSON object missing
        /// those keys still gives ToErrorInfo non-null members.
        /// </summary>
        [JsonPropertyAttribute("code")]
        public string Code = string.Empty;
        [JsonPropertyAttribute("message")]
        public string Message = string.Empty;
        [JsonPropertyAttribute("positions")]
        public CompactPosition[] Positions = new CompactPosition[0];
        [JsonPropertyAttribute("sastId")]
        public string SAST = string.Empty;

        /// <summary>
        /// Projects string splited through '#'
        /// </summary>
        [JsonPropertyAttribute("projects")]
        public string Projects = string.Empty;

        /// <summary>
        /// The deserializer uses this constructor, then fills the fields from JSON.
        /// </summary>
        public RawJson() { }

        /// <summary>
        /// Copies an ErrorInfo field by field. Positions are grouped per file by
        /// ConvertToCompactPositionsArray, and the project list becomes one string through
        /// GetProjectsString.
        /// </summary>
        public RawJson(ErrorInfo errorInfo)
        {
            Code = errorInfo.ErrorCode;
            Message = errorInfo.Message;
            FalseAlarm = errorInfo.FalseAlarmMark;
            Level = errorInfo.Level;
            CurrLineHash = errorInfo.CodeCurrent;
            NextLineHash = errorInfo.CodeNext;
            PrevLineHash = errorInfo.CodePrev;
            Positions = ConvertToCompactPositionsArray(errorInfo);
            CWE = errorInfo.CweId;
            SAST = errorInfo.SastId;
            Projects = errorInfo.GetProjectsString();
        }

        /// <summary>
        /// Convert all positio of error info to compact (Count elements less, than Positions.Length)
        /// <para>Example: int a = 0; a = 1; --> compact { file = "file1"; lines = 1, 1 } </para>
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public static CompactPosition[] ConvertToCompactPositionsArray(ErrorInfo errorInfo)
        {
            //for backward compatibility
            if (!errorInfo.Positions.Any())
                return new[] { new CompactPosition(errorInfo.FileName, new List<int>() { errorInfo.LineNumber }) };
            // Grouping is delegated to SourceFilePositions.GetCompactPositions, whose key/value
            // pairs become the file path and line list. An entry with no positions returns a
            // single position built from FileName and LineNumber instead.
            return SourceFilePositions.GetCompactPositions(errorInfo.Positions).Select(positions => new CompactPosition(positions.Key, positions.Value)).ToArray();
        }

        /// <summary>
        /// One file path with all the lines reported in it. It cannot be changed after
        /// construction, because the constructor copies the lines into a new list.
        /// </summary>
        public sealed class CompactPosition
        {
            [JsonPropertyAttribute("file")]
            public string FilePath { get; }
            [JsonPropertyAttribute("lines")]
            public List<int> Lines { get; }

            /// <summary>
            /// The parameter attribute lets the deserializer bind the 'file' key to filePath, and
            /// lines binds to the 'lines' key by its name.
            /// </summary>
            public CompactPosition([JsonPropertyAttribute("file")] string filePath, IEnumerable<int> lines)
            {
                FilePath = filePath;
                Lines = new List<int>(lines);
            }
        }

        /// <summary>
        /// Each thread that calls ToJson gets its own JsonSerializer instance, created the first
        /// time that thread uses it.
        /// </summary>
        public static readonly ThreadLocal<JsonSerializer> _jsonSerializer;
        static RawJson()
        {
            _jsonSerializer = new ThreadLocal<JsonSerializer>(() => new JsonSerializer());
        }

        /// <summary>
        /// Serializes this object with default serializer settings into a new StringWriter and
        /// returns the text.
        /// </summary>
        public string ToJson()
        {
            StringWriter output = new StringWriter();
            _jsonSerializer.Value.Serialize(output, this);
            return output.ToString();
        }

        /// <summary>
        /// Convert raw text and raw json into ErrorInfo.
        /// </summary>
        /// <param name="msg">Error info source from executable output. Expected json string and plain text string.</param>
        /// <param name="projectName">Project name for which error is emitted.</param>
        /// <param name="solutionDirectory">Solution root directory absolute path.</param>
        /// <returns></returns>
        public static ErrorInfo ToErrorInfo(
            string msg,
            string analyzedSourceFilePath,
            string projectName, ApplicationSettings settings,
            string solutionDirectory = null)
        {
            // A nonzero hash is kept as given. A zero hash with non-empty line text is replaced by
            // GetHashCodeEVBENOR of that text, and TrimEnd with an empty array strips trailing
            // white space first. Example: hash 0 with the text 'a = 1;  ' hashes 'a = 1;'.
            Func<string, uint, uint> codeConvert = (line, hash) =>
            {
                if (hash == 0 && !string.IsNullOrEmpty(line))
                    return ErrorInfo.GetHashCodeEVBENOR(line.TrimEnd(new char[] { }));
                return hash;
            };

            // Turns '/' into '\' and makes the path relative to the solution directory. With no
            // settings or a null path, the path is returned unchanged.
            Func<string, string> fullPathConvert = path =>
            {
                if (settings == null || path == null)
                    return path;
                return settings.TransformPathToRelative(path.Replace("/", "\\"), solutionDirectory);
            };
            // Only text whose first character is '{' is treated as JSON.
            if (msg != null && msg.Any() && msg[0] == '{')
            {
                RawJson raw;
                // A malformed JSON line becomes a plain-text entry whose message starts with 'Can
                // not parse message.' followed by the parser error, so one bad line does not stop
                // the parse.
                try
                {
                    raw = Newtonsoft.Json.JsonConvert.DeserializeObject<RawJson>(msg);
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
                    var finalMessage = "Can not parse message. " + ex.Message;
                    return new ErrorInfo(finalMessage, analyzedSourceFilePath, projectName, settings, solutionDirectory);
                }

                // The first line of the first position becomes the primary line, and that
                // position's file becomes the primary file. With no positions these are 0 and
                // null.
                int lineNumber = raw.Positions.FirstOrDefault()?.Lines.FirstOrDefault() ?? default;
                string filePath = fullPathConvert(raw.Positions.FirstOrDefault()?.FilePath);
                uint coweId = raw.CWE;
                string sastId = string.Empty;
                if (!string.IsNullOrEmpty(raw.SAST)) sastId = raw.SAST;

                // Each file's lines are expanded into separate positions. Example: {file 'a.cpp',
                // lines [3, 7]} gives the two positions a.cpp:3 and a.cpp:7. An empty positions
                // array instead adds one position built from the primary file and line.
                SourceFilePositions positions = new SourceFilePositions();
                if (raw.Positions.Count() > 0)
                    foreach (var position in raw.Positions)
                    {
                        string path = fullPathConvert(position.FilePath);
                        position.Lines.ForEach(line =>
                        {
                            positions.Add(new SourceFilePosition(path, line));
                        });
                    }
                //for backward compatibility, e.g. old preanalyzed cppcheck reports
                else positions.Add(new SourceFilePosition(filePath, lineNumber));

                // For any code other than 'Renew', the entry is tagged with the current project.
                // When the primary file, made absolute, differs from the analyzed source file
                // under the OS path comparison, the analyzed file is recorded relative to the
                // solution. A primary file named 'TRIAL RESTRICTION' skips this comparison.
                var projectNames = new List<string>();
                var analyzedSourceFiles = new List<string>();
                if (!raw.Code.Equals("Renew"))
                {
                    projectNames.Add(projectName);
                    //somefixed wrong sfp path
                    if (!string.IsNullOrWhiteSpace(filePath) &&
                        !filePath.Equals("TRIAL RESTRICTION", EnvironmentUtils.OSDependentPathComparisonOption) &&
                        !string.IsNullOrWhiteSpace(analyzedSourceFilePath) &&
                        settings != null)
                    {
                        var fullPathOfAnalyzedPath = Path.GetFullPath(analyzedSourceFilePath);
                        var transformedFilePath = settings.TransformPathToAbsolute(filePath, solutionDirectory);
                        if (transformedFilePath != null)
                        {
                            var transformedPath = Path.GetFullPath(transformedFilePath);
                            if (!fullPathOfAnalyzedPath.Equals(transformedPath, EnvironmentUtils.OSDependentPathComparisonOption))
                            {
                                analyzedSourceFiles.Add(settings.TransformPathToRelative(analyzedSourceFilePath, solutionDirectory));
                            }
                        }
                    }
                }

                // TrialMode is always false for JSON entries, and AnalyzerType is derived from the
                // code.
                return new ErrorInfo
                {
                    TrialMode = false,
                    LineNumber = lineNumber,
                    FileName = filePath,
                    ErrorCode = raw.Code,
                    Message = raw.Message,
                    FalseAlarmMark = raw.FalseAlarm,
                    Level = raw.Level,
                    CodeCurrent = codeConvert(raw.CurrLine, raw.CurrLineHash),
                    CodeNext = codeConvert(raw.NextLine, raw.NextLineHash),
                    CodePrev = codeConvert(raw.PrevLine, raw.PrevLineHash),
                    AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(raw.Code),
                    Positions = positions,
                    CweId = coweId,
                    SastId = sastId,
                    ProjectNames = projectNames,
                    AnalyzedSourceFiles = analyzedSourceFiles
                };
            }
            else
            {
                // Text that is not JSON, including a null or empty msg, is parsed by ErrorInfo's
                // string constructor.
                return new ErrorInfo(msg, analyzedSourceFilePath, projectName, settings, solutionDirectory);
            }
        }
    }
}
