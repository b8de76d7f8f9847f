/*
 * Carries one analyzer warning as a flat JSON record and converts between that record and
 * ErrorInfo. The ErrorInfo constructor and ConvertToCompactPositionsArray fold an ErrorInfo into
 * the record, and ToJson writes it with a per-thread JsonSerializer. ToErrorInfo goes the other
 * way: it parses a message starting with '{' into a RawJson and passes any other text straight to
 * an ErrorInfo constructor. It then rebuilds the positions, fills in missing line hashes and makes
 * paths relative using the settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace BelraVex.ObmeRix.CommonTypes
{
    public sealed class RawJson
    {
        public RawJson() { }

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

        public static RawJson.CompactPosition[] ConvertToCompactPositionsArray(ErrorInfo errorInfo)
        {
            if (!errorInfo.Positions.Any())
                return new CompactPosition[] { new CompactPosition(errorInfo.FileName, new List<int>() { errorInfo.LineNumber }) };
            // Each key/value pair from GetCompactPositions becomes one CompactPosition, with the
            // key as the path and the value as its lines.
            return SourceFilePositions.GetCompactPositions(errorInfo.Positions).Select(positions => new CompactPosition(positions.Key, positions.Value)).ToArray();
        }

        public string ToJson()
        {
            // Each thread takes its own serializer from _jsonSerializer, so concurrent calls never
            // share one instance.
            StringWriter writer = new StringWriter();
            _jsonSerializer.Value.Serialize(writer, this);

            return writer.ToString();
        }

        public static ErrorInfo ToErrorInfo(string msg, string analyzedSourceFilePath, string projectName, ApplicationSettings settings, string solutionDirectory = null)
        {
            // A hash that came in the JSON is kept; only when it is 0 and the text line is present
            // is it computed from the line with trailing whitespace removed. A hash of 0 with no
            // line stays 0.
            Func<string, uint, uint> hashCodeFnc = (line, hash) => hash != 0 || string.IsNullOrEmpty(line) ? hash : ErrorInfo.GetHashCodeEVBENOR(line.TrimEnd());
            // Forward slashes become backslashes before the path is made relative; with no
            // settings or a null path, the path passes through unchanged.
            Func<string, string> relativePathFnc = path => settings != null && path != null ? settings.TransformPathToRelative(path.Replace("/", "\\"), solutionDirectory) : path;

            RawJson item;
            try
            {
                // Only text whose first character is '{' is treated as JSON; null, empty or plain
                // text goes to the ErrorInfo text constructor instead.
                if (msg != null && msg.Count() > 0 && msg[0] == '{')
                    item = JsonConvert.DeserializeObject<RawJson>(msg);
                else
                    return new ErrorInfo(msg, analyzedSourceFilePath, projectName, settings, solutionDirectory);
            }
            catch (JsonException ex)
            {
                // Malformed JSON does not escape this method; the parser's error text becomes the
                // message of a plain ErrorInfo.
                return new ErrorInfo("Can not parse message. " + ex.Message, analyzedSourceFilePath, projectName, settings, solutionDirectory);
            }

            // The primary line and file come from the first position; with no positions, or an
            // empty line list, the line is 0 and the file name is null.
            int lineNumber = (item.Positions?.FirstOrDefault()?.Lines ?? new List<int>()).FirstOrDefault();
            var fileName = relativePathFnc(item.Positions?.FirstOrDefault()?.FilePath);
            var cwe = item.CWE;
            var sastId = string.Empty;
            if (!string.IsNullOrEmpty(item.SAST))
            {
                sastId = item.SAST;
            }

            SourceFilePositions positions = new SourceFilePositions();
            // Every line of every position becomes its own SourceFilePosition, so {file: a.cpp,
            // lines: [3,7]} adds two entries. With no positions, only the primary file and line
            // are stored.
            if (item.Positions.Count() > 0)
            {
                foreach (var position in item.Positions)
                {
                    string filePath = relativePathFnc(position.FilePath);
                    position.Lines.ForEach(line => positions.Add(new SourceFilePosition(filePath, line)));
                }
            }
            else
            {
                positions.Add(new SourceFilePosition(fileName, lineNumber));
            }

            List<string> projectNames = new List<string>();
            List<string> analyzedSourceFiles = new List<string>();
            // For a record whose code is "Renew", both project names and analyzed source files
            // stay empty.
            if (!item.Code.Equals("Renew"))
            {
                projectNames.Add(projectName);
                // The analyzed file is recorded only when the warning points to a different file,
                // for example a warning in b.h found while analyzing a.cpp. A blank or "TRIAL
                // RESTRICTION" file name, a blank analyzed path or missing settings skips the
                // check.
                if (!string.IsNullOrWhiteSpace(fileName) &&
                   !fileName.Equals("TRIAL RESTRICTION", EnvironmentUtils.OSDependentPathComparisonOption) &&
                   !string.IsNullOrWhiteSpace(analyzedSourceFilePath) &&
                   settings != null)
                {
                    string absoluteErrorFilePath = Path.GetFullPath(analyzedSourceFilePath);

                    string transformedPath = settings.TransformPathToAbsolute(fileName, solutionDirectory);
                    // If TransformPathToAbsolute returns null, AnalyzedSourceFiles stays empty;
                    // otherwise both paths are compared as full paths using the OS-dependent
                    // comparison.
                    if (transformedPath != null)
                    {
                        string absolutePathFileName = Path.GetFullPath(transformedPath);
                        if (!absoluteErrorFilePath.Equals(absolutePathFileName, EnvironmentUtils.OSDependentPathComparisonOption))
                        {
                            analyzedSourceFiles.Add(settings.TransformPathToRelative(analyzedSourceFilePath, solutionDirectory));
                        }
                    }
                }
            }

            // Records built here always have TrialMode false, and AnalyzerType is derived from the
            // error code.
            var errorInfo = new ErrorInfo()
            {
                TrialMode = false,
                LineNumber = lineNumber,
                FileName = fileName,
                ErrorCode = item.Code,
                Message = item.Message,
                FalseAlarmMark = item.FalseAlarm,
                Level = item.Level,
                CodeCurrent = hashCodeFnc(item.CurrLine, item.CurrLineHash),
                CodeNext = hashCodeFnc(item.NextLine, item.NextLineHash),
                CodePrev = hashCodeFnc(item.PrevLine, item.PrevLineHash),
                AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(item.Code),
                Positions = positions,
                CweId = cwe,
                SastId = sastId,
                ProjectNames = projectNames,
                AnalyzedSourceFiles = analyzedSourceFiles
            };

            return errorInfo;
        }

        public sealed class CompactPosition
        {
            /// <summary>
            /// The private setter lets RemoveInvalidCharactersInPath rewrite the path in place
            /// after deserialization.
            /// </summary>
            [JsonProperty("file")] public string FilePath { get; private set; }
            [JsonProperty("lines")] public List<int> Lines { get; }

            public CompactPosition(string filePath, IEnumerable<int> lines)
            {
                FilePath = filePath;
                // The lines are copied into a new list, so later changes to the caller's sequence
                // do not reach this position.
                Lines = new List<int>(lines);
            }

            /// <summary>
            /// Drops the characters a path may not hold (the raw core output can carry them), as
            /// the raw-output reader (CppCoreRawWarningsAnalyzerProcessor) asks before it reads the path.
            /// </summary>
            public void RemoveInvalidCharactersInPath()
            {
                if (FilePath != null)
                    FilePath = new string(FilePath.Where(c => !Path.GetInvalidPathChars().Contains(c)).ToArray());
            }
        }

        /// <summary>
        /// These JSON property names form the wire format that ToJson writes and ToErrorInfo reads;
        /// renaming one breaks round trips with existing output.
        /// </summary>
        [JsonProperty("falseAlarm")] public bool FalseAlarm;
        [JsonProperty("level")] public uint Level;
        [JsonProperty("prevLineHash")] public uint PrevLineHash;
        [JsonProperty("currLineHash")] public uint CurrLineHash;
        [JsonProperty("nextLineHash")] public uint NextLineHash;

        [JsonProperty("prevLine")] public string PrevLine;
        [JsonProperty("currLine")] public string CurrLine;
        [JsonProperty("nextLine")] public string NextLine;
        [JsonProperty("cwe")] public uint CWE;

        /// <summary>
        /// When a field is missing from the JSON, these initializers stay in place, so Code,
        /// Message, SAST and Projects are empty strings and Positions is an empty array.
        /// </summary>
        [JsonProperty("code")] public string Code = String.Empty;
        [JsonProperty("message")] public string Message = String.Empty;
        [JsonProperty("positions")] public CompactPosition[] Positions = new CompactPosition[0];

        [JsonProperty("sastId")] public string SAST = String.Empty;
        [JsonProperty("projects")] public string Projects = String.Empty;

        /// <summary>
        /// Created lazily, one per thread, on first use by ToJson.
        /// </summary>
        public static readonly ThreadLocal<JsonSerializer> _jsonSerializer = new ThreadLocal<JsonSerializer>(() => new JsonSerializer());
    }
}
