/*
 * JSON model of an analysis report: a version number and a list of warnings, each with code, CWE
 * id, level, message, flags, positions and project names. Warning converts from and to ErrorInfo.
 * The first position carries the main file, line and navigation lines, and later positions are
 * extra locations. Serialize writes through SastPropertyExcludeResolver, while Deserialize uses
 * default settings, so values are read back as stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BelraVex.ObmeRix.CommonTypes {
    public class JsonEvbenorReport {
        /// <summary>
        /// Appends one Warning per ErrorInfo; existing warnings stay and duplicates are not merged.
        /// </summary>
        public void AddRange(IEnumerable<ErrorInfo> errors) {
            foreach(var error in errors) {
                this.Warnings.Add(new Warning(error));
            }
        }

        /// <summary>
        /// Reads a report as the JSON report writers write it; null for an empty text.
        /// </summary>
        public static JsonEvbenorReport Deserialize(TextReader reader) {
            return (JsonEvbenorReport)JsonSerializer.CreateDefault().Deserialize(reader, typeof(JsonEvbenorReport));
        }

        /// <summary>
        /// Writes the report indented, with the line of a position written as 1 where it is 0, as
        /// the other report writers do.
        /// </summary>
        public void Serialize(TextWriter writer) {
            // A new serializer is built on each call.
            var serializer = new JsonSerializer {
                Formatting = Formatting.Indented,
                ContractResolver = new SastPropertyExcludeResolver()
            };
            serializer.Serialize(writer, this);
        }

        public ErrorInfo WarningToErrorInfo(Warning warning) => Warning.WarningToErrorInfo(warning);

        /// <summary>
        /// Starts at the current version; deserializing an older file replaces it with the stored
        /// number.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; } = CurrentJsonReportVersion;

        /// <summary>
        /// Required.Always makes deserialization fail when "warnings" is missing or null.
        /// </summary>
        [JsonProperty("warnings", Required = Required.Always)]
        public List<Warning> Warnings { get; set; } = new();

        public const int CurrentJsonReportVersion = 2;

        public class Warning {
            public Warning() { }
            public Warning(ErrorInfo errorInfo) {
                this.ErrorCode = errorInfo.ErrorCode;
                this.CweId = errorInfo.CweId;
                // An empty SastId is stored as null so the sastId property is left out of the
                // JSON; WarningToErrorInfo turns null back into an empty string.
                this.SastId = String.IsNullOrEmpty(errorInfo.SastId) ? null : errorInfo.SastId;
                this.Level = errorInfo.Level;
                this.Message = errorInfo.Message;
                this.FalseAlarm = errorInfo.FalseAlarmMark;
                this.Favorite = errorInfo.FavIcon;
                // The main location goes first, carrying the navigation lines cast from uint to
                // int.
                this.Positions.Add(new Positions(errorInfo.FileName.Trim(), errorInfo.LineNumber,
                    new Navigation((int)errorInfo.CodePrev, (int)errorInfo.CodeCurrent, (int)errorInfo.CodeNext)));
                // Extra positions equal to the main file and line are skipped, with paths trimmed
                // and compared using the OS-dependent rule; the rest get no navigation.
                this.Positions.AddRange(errorInfo.Positions.Where(x => x.LineNumber != errorInfo.LineNumber || !String.Equals(x.FilePath.Trim(), errorInfo.FileName.Trim(), EnvironmentUtils.OSDependentPathComparisonOption)).Select(num => new Positions(num.FilePath.Trim(), num.LineNumber)));
                // Blank or whitespace project names are not copied.
                foreach(var projectName in errorInfo.ProjectNames.Where(name => !string.IsNullOrWhiteSpace(name))) {
                    this.ProjectNames.Add(projectName);
                }
            }

            /// <summary>
            /// Reverses the constructor: the file comes from the first position, or is empty when
            /// there is none or its file is null.
            /// </summary>
            public static ErrorInfo WarningToErrorInfo(Warning warning) {
                var errorInfo = new ErrorInfo {
                    ErrorCode = warning.ErrorCode,
                    AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(warning.ErrorCode),
                    CweId = warning.CweId,
                    SastId = String.IsNullOrEmpty(warning.SastId) ? string.Empty : warning.SastId,
                    Level = warning.Level,
                    Message = warning.Message,
                    FalseAlarmMark = warning.FalseAlarm,
                    FavIcon = warning.Favorite,
                    FileName = warning.Positions.Count() > 0 && warning.Positions[0] != null && warning.Positions[0].File != null ? warning.Positions[0].File : String.Empty
                };

                // Every position is copied. A nonzero navigation value overwrites the earlier one,
                // so for each of the three fields the last nonzero value wins and zero counts as
                // absent.
                foreach(var item in warning.Positions) {
                    errorInfo.Positions.Add(new SourceFilePosition(item.File, item.Line));

                    var navigation = item.Navigation;
                    if(navigation is null) {
                        continue;
                    }

                    if(navigation.PreviousLine != 0) {
                        errorInfo.CodePrev = (uint)navigation.PreviousLine;
                    }

                    if(navigation.CurrentLine != 0) {
                        errorInfo.CodeCurrent = (uint)navigation.CurrentLine;
                    }

                    if(navigation.NextLine != 0) {
                        errorInfo.CodeNext = (uint)navigation.NextLine;
                    }
                }

                // The line also comes from the first position, and is 0 when the warning has no
                // positions.
                errorInfo.LineNumber = errorInfo.Positions.Count > 0 ? errorInfo.Positions[0].LineNumber : 0;
                errorInfo.ProjectNames.AddRange(warning.ProjectNames);
                return errorInfo;
            }

            [JsonProperty("code")]
            public string ErrorCode { get; set; } = string.Empty;

            [JsonProperty("cwe")]
            public uint CweId { get; set; }

            [JsonProperty("sastId", NullValueHandling = NullValueHandling.Ignore)]
            public string SastId { get; set; }

            [JsonProperty("level")]
            public uint Level { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; } = string.Empty;

            [JsonProperty("favorite")]
            public bool Favorite { get; set; }

            [JsonProperty("falseAlarm")]
            public bool FalseAlarm { get; set; }

            [JsonProperty("positions")]
            public List<Positions> Positions { get; set; } = new();

            [JsonProperty("projects")]
            public List<string> ProjectNames { get;set; } = new();
        }

        /// <summary>
        /// One source location; Line and EndLine are equal, and the column defaults cover the whole
        /// line.
        /// </summary>
        public class Positions {
            public Positions() { }
            public Positions(string fileName, int lineNumber) {
                this.File = fileName;

                // By default, an issue is reported on one line
                Line = EndLine = lineNumber;
            }
            public Positions(string fileName, int lineNumber, Navigation navigation)
                : this(fileName, lineNumber) {
                this.Navigation = navigation;
            }

            [JsonProperty("file")]
            public string File { get; set; }

            /// <summary>
            /// There is no way to mark multiline issues
            /// </summary>
            [JsonProperty("line")]
            public int Line { get; set; } = 1;

            /// <summary>
            /// There is no way to mark multiline issues
            /// </summary>
            [JsonProperty("endLine")]
            public int EndLine { get; set; } = 1;

            /// <summary>
            /// Fixed value to begin of line
            /// </summary>
            [JsonProperty("column")]
            public int Column { get; set; } = 1;

            /// <summary>
            /// Fixed value to end of line
            /// </summary>
            [JsonProperty("endColumn")]
            public int EndColumn { get; set; } = int.MaxValue;

            /// <summary>
            /// Drawing data to visualize issue
            /// </summary>
            [JsonProperty("navigation", NullValueHandling = NullValueHandling.Ignore)]
            public Navigation Navigation { get; set; }
        }

        /// <summary>
        /// Line numbers kept for showing the code around a warning; zero means not set when
        /// converted back to ErrorInfo.
        /// </summary>
        public class Navigation {
            public Navigation() { }

            public Navigation(int previousLine, int currentLine, int nextLine) {
                this.PreviousLine = previousLine;
                this.CurrentLine = currentLine;
                this.NextLine = nextLine;
            }

            [JsonProperty("previousLine")]
            public int PreviousLine { get;set; }

            [JsonProperty("currentLine")]
            public int CurrentLine { get; set; }

            [JsonProperty("nextLine")]
            public int NextLine { get; set; }

            [JsonProperty("columns")]
            public int Columns { get; set; }
        }
    }
}
