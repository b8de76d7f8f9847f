/*
 * Turns the analyzer's captured standard error and standard output text into ErrorInfo warnings,
 * one line at a time, and collects the include paths it reports along the way. Every line goes
 * through the local ParseAnalyzerString. Include-marker lines add a normalized, lowercased path to
 * the dependency list. Other lines are parsed either by the ErrorInfo constructor or, as JSON, by
 * ToErrorInfo, and are then filtered by error code and file masks. Standard error is read first,
 * skipping a few known system messages; standard output follows, optionally decoded, with echoed
 * file names and compiler banners skipped. JSON parse failures are written to one parsing logger,
 * locked per write, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class CppCoreRawWarningsAnalyzerProcessor : IDisposable
    {

        /// <summary>
        /// Shared by every ToErrorInfo call and locked around each write; disposed with this
        /// object.
        /// </summary>
        private readonly IErrorLogger _parsingLogger;
        /// <summary>
        /// Fetched once for the class and reused by every ArePathsValid check.
        /// </summary>
        private static readonly char[] _invalidPathChars = Path.GetInvalidPathChars();

        /// <summary>
        /// True when no position path contains an invalid path character. Every "|?|" marker is
        /// removed before the check, so the marker alone never makes a path fail.
        /// </summary>
        private static bool ArePathsValid(RawJson rawJson) =>
            !rawJson.Positions.Any(
                pos => pos.FilePath.Replace("|?|", "").IndexOfAny(_invalidPathChars) != -1
            );

        /// <summary>
        /// The logger receives the directory through a delegate that returns the constructor
        /// argument.
        /// </summary>
        public CppCoreRawWarningsAnalyzerProcessor(string failLogsFilesDirectory)
        {
            _parsingLogger = new ErrorLogger(
                () => failLogsFilesDirectory,
                "EVBENOR_ParsingError",
                string.Empty
            );
        }

        #region Public Methods

        public void Dispose()
        {
            _parsingLogger.Dispose();
        }

        /// <summary>
        /// Returns warnings from standard error first, then from standard output. The out list is
        /// always replaced by a new one, even on the early return. If either text is null, nothing
        /// is parsed and an empty list comes back. The two optional flags only feed
        /// GetActiveSourceTreeRoot.
        /// </summary>
        public IEnumerable<ErrorInfo> ProcessAnalyzerOutput(
            string analyzedSourceFilePath,
            string projectName,
            string strStandardError,
            string strStandardOutput,
            bool isEncoded,
            Encoding logFileEncoding,
            ApplicationSettings settings,
            out IList<string> preprocessedFileDependencies,
            string solutionFilePath,
            bool useSolutionDirAsSourceTreeRoot = false,
            bool isExplicitlySetSourceTreeRoot = false)
        {
            // A line counts as content only when it is non-empty and does not begin with a NUL
            // character.
            Func<string, bool> isValidStr = str => !string.IsNullOrEmpty(str) && !str.StartsWith("\0");

            // Returns null for anything that is not a reportable warning, including blank lines,
            // include lines, "Renew" codes and files excluded by the masks.
            ErrorInfo ParseAnalyzerString(string str, IList<string> fileDependencies)
            {
                if (!isValidStr(str))
                    return null;

                if (str.StartsWith("<}include{>"))
                {
                    // dependent files
                    string dependentFile = PathUtils.NormalizePath(str.Substring("<}include{>".Length).Trim());

                    if (!string.IsNullOrWhiteSpace(dependentFile))
                    {
                        // With no settings there are no masks, so every non-blank dependency is
                        // kept.
                        if ((settings == null) ||
                            (!PathUtilsSpecific.ExcludeFileFromAnalysis(dependentFile, settings.FileMasks, settings.PathMasks)))
                        {
                            fileDependencies.Add(dependentFile.ToLower());
                        }
                    }

                    return null;
                }
                else
                {
                    // Computed again for each warning line. It is null when settings is null,
                    // which turns off the mask check below and the relative-path conversion in
                    // ToErrorInfo.
                    string activeSourceTreeRoot = GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot);
                    ErrorInfo errorInfo;
                    // Lines with this prefix go to the ErrorInfo text constructor; every other
                    // line is treated as JSON.
                    if (str.StartsWith("Viva64-EM"))
                        errorInfo = new ErrorInfo(str, analyzedSourceFilePath, projectName, activeSourceTreeRoot);
                    else
                        errorInfo = ToErrorInfo(str, analyzedSourceFilePath, projectName, activeSourceTreeRoot);

                    if (errorInfo == null)
                        return null;

                    // Warnings with this code are dropped here, whichever parser produced them.
                    if (errorInfo.ErrorCode == "Renew")
                        return null;

                    // Codes starting with "v0", in any case, are kept whatever the masks say.
                    // Other warnings are dropped when their file, made absolute against the root,
                    // matches the masks. Reading settings here relies on a non-null root, which
                    // GetActiveSourceTreeRoot only returns when settings is non-null.
                    if (!errorInfo.ErrorCode.StartsWith("v0", StringComparison.InvariantCultureIgnoreCase)
                        && activeSourceTreeRoot != null
                        && PathUtilsSpecific.ExcludeFileFromAnalysis(
                            PathUtils.TransformPathToAbsolute(errorInfo.FileName, activeSourceTreeRoot), settings.FileMasks,
                            settings.PathMasks))
                        return null;

                    return errorInfo;
                }
            }
            var errorInfos = new List<ErrorInfo>();

            preprocessedFileDependencies = new List<string>();

            if (strStandardError == null || strStandardOutput == null)
                return errorInfos;

            using (StringReader strReader = new StringReader(strStandardError))
            {

                string line;
                // Standard error lines are passed on as they are and never decoded, even when
                // isEncoded is true.
                while ((line = strReader.ReadLine()) != null)
                {
                    // switching off unnecessary error messages, since the analysis doesn't end because of them
                    if (line.Contains("The process cannot access the file because it is being used by another process"))
                        continue;
                    if (line.Contains("Attempt to access invalid address"))
                        continue;
                    if (line.Contains("The specified module could not be found"))
                        continue;
                    if (line.Contains("Error reading intermodular info from file"))
                        continue;

                    ErrorInfo errorInfo = ParseAnalyzerString(line, preprocessedFileDependencies);

                    if (errorInfo != null)
                        errorInfos.Add(errorInfo);
                }
            }

            using (StringReader strReader = new StringReader(strStandardOutput))
            {
                string ignoredLine = string.Empty;
                string ignoredLineWithFilePath = string.Empty;
                // The analyzed source file joins the dependency list after any includes found in
                // standard error. From it come two lines to ignore: its bare name followed by
                // "\r", and its lowercased full path followed by ":\r". For example, C:\Src\a.cpp
                // gives "a.cpp\r" and "c:\src\a.cpp:\r".
                if (!string.IsNullOrEmpty(analyzedSourceFilePath))
                {
                    preprocessedFileDependencies.Add(PathUtils.NormalizePath(analyzedSourceFilePath.ToLower()));
                    var fileInfo = new FileInfo(analyzedSourceFilePath);
                    ignoredLineWithFilePath = fileInfo.FullName.ToLower() + ":\r";
                    ignoredLine = fileInfo.Name + "\r";
                }

                string line;
                while ((line = strReader.ReadLine()) != null)
                {
                    if (isValidStr(line))
                    {
                        // Decoding uses the supplied encoding and happens only when isEncoded is
                        // true.
                        string decodedLine = isEncoded
                                            ? CppAnalyzerDecoder.DecodeString(line, logFileEncoding)
                                            : line;

                        // WORKAROUND fix bug in Embarcadero C++ Builder
                        if (decodedLine.Contains(" warning D9"))
                            continue;

                        // The echo and banner filters need the names built above, so they apply
                        // only when an analyzed file path was given.
                        if (!string.IsNullOrEmpty(analyzedSourceFilePath))
                        {
                            // The full path is compared in lowercase, and a second time with
                            // forward slashes turned into backslashes.
                            if (ignoredLine == decodedLine
                                || ignoredLineWithFilePath == decodedLine.ToLower()
                                || ignoredLineWithFilePath == decodedLine.ToLower().Replace('/', '\\'))
                                continue;

                            // A banner line is skipped only when all three fragments appear in it.
                            if (decodedLine.Contains("Embarcadero C++") && decodedLine.Contains("Win") && decodedLine.Contains("Copyright (c)"))
                                continue;

                            if (decodedLine.Contains("CodeGear C++") && decodedLine.Contains("Win") && decodedLine.Contains("Copyright (c)"))
                                continue;
                        }
                        ErrorInfo errorInfo = ParseAnalyzerString(decodedLine, preprocessedFileDependencies);

                        if (errorInfo != null)
                            errorInfos.Add(errorInfo);
                    }
                }
            }

            return errorInfos;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deserializes one JSON warning into an ErrorInfo and turns its paths into paths relative
        /// to the root. If parsing fails, it logs the failure and returns an ErrorInfo that holds
        /// only the message.
        /// </summary>
        private ErrorInfo ToErrorInfo(string msg, string analyzedSourceFilePath, string projectName, string activeSourceTreeRoot)
        {
            // A nonzero hash from the analyzer is kept as it is. A zero hash is replaced by a hash
            // of the line with trailing whitespace trimmed. A zero hash with an empty line stays
            // 0.
            var getHashCode = new Func<string, uint, uint>((line, hash) => hash == 0 && !string.IsNullOrEmpty(line)
                ? ErrorInfo.GetHashCodeEVBENOR(line.TrimEnd())
                : hash);

            RawJson rawObject = null;
            string errorMessage = string.Format("An error had occurred while JSON deserialization of this analyzer message: \"{0}\".", msg);
            Exception exception = null;
            try
            {
                // Prevent deserialization exception. Deserializer casts this input to an array
                if (!msg.TrimStart().StartsWith("{"))
                {
                    // The exception is built here but not thrown, so it reaches the same logging
                    // path as a real deserialization failure.
                    exception = new Exception(errorMessage);
                }
                else
                {
                    rawObject = JsonConvert.DeserializeObject<RawJson>(msg);

                    // The whole warning is rejected when any path has invalid characters. After
                    // this check passes, each position cleans its own path.
                    if (!ArePathsValid(rawObject))
                    {
                        throw new Exception("The path contains incorrect characters.");
                    }

                    foreach (var pos in rawObject.Positions)
                    {
                        pos.RemoveInvalidCharactersInPath();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the block, including the invalid-path exception, is wrapped so
                // that the outer message names the raw input.
                exception = new Exception(errorMessage, e);
            }

            if(exception != null)
            {
                // The lock serializes writes to the shared logger.
                lock (_parsingLogger)
                {
                    _parsingLogger.LogError(exception, string.Format(Resources.ErrorMessageParseCppCoreMessage, string.Empty));
                }

                return new ErrorInfo
                {
                    Message = errorMessage
                };
            }

            // The primary location is the first position and its first line; with no positions or
            // no lines, the line number is 0.
            var primaryPosition = rawObject.Positions
                .FirstOrDefault()
                ?.Lines;

            int lineNumber = primaryPosition?
                .FirstOrDefault()
                ?? 0;

            string primaryPath = rawObject.Positions.FirstOrDefault()?.FilePath;
            string filePath = ProcessPath(activeSourceTreeRoot, primaryPath);

            uint cwe = rawObject.CWE;

            string sast = string.Empty;

            if (!string.IsNullOrEmpty(rawObject.SAST))
                sast = rawObject.SAST;
            
            var positions = new SourceFilePositions();

            // Each line of each position becomes its own entry; for example, "a.cpp" with lines
            // [10, 12] yields two entries. With no positions at all, a single entry of the primary
            // path and line is added.
            if (rawObject.Positions.Count() > 0)
            {
                foreach(var pos in rawObject.Positions)
                {
                    var positionPath = ProcessPath(activeSourceTreeRoot, pos.FilePath);
                    pos.Lines.ForEach(line => positions.Add(new SourceFilePosition(positionPath, line)));
                }
            }
            else
            {
                positions.Add(new SourceFilePosition(filePath, lineNumber));
            }

            var projectNames = new SortedSet<string>();
            var analyzedSourceFiles = new SortedSet<string>();
            // For "Renew" codes both sets stay empty.
            if (!rawObject.Code.Equals("Renew"))
            {
                // Empty entries are dropped, and the caller's project is added when it is missing.
                // The SortedSet then sorts and deduplicates the names, so "B,,A" with project "C"
                // becomes {A, B, C}.
                var splitProjectNames = new LinkedList<string>(rawObject.Projects.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                if (!string.IsNullOrWhiteSpace(projectName) && !splitProjectNames.Contains(projectName))
                {
                    splitProjectNames.AddFirst(projectName);
                }
                projectNames.UnionWith(splitProjectNames);
                
                // The analyzed source file is recorded only when the warning points at a different
                // file, such as a header. It is stored relative to the root.
                if (!string.IsNullOrWhiteSpace(filePath) &&
                    !filePath.Equals("TRIAL RESTRICTION", EnvironmentUtils.OSDependentPathComparisonOption) &&
                    !string.IsNullOrWhiteSpace(analyzedSourceFilePath) &&
                    activeSourceTreeRoot != null)
                {
                    string fullAnalyzedSourceFilePath = Path.GetFullPath(analyzedSourceFilePath);
                    string fullFilePath = PathUtils.TransformPathToAbsolute(filePath, activeSourceTreeRoot);

                    if (fullFilePath != null)
                    {
                        string fullAbsoluteInfoFilePath = Path.GetFullPath(fullFilePath);
                        if (!fullAnalyzedSourceFilePath.Equals(fullAbsoluteInfoFilePath, EnvironmentUtils.OSDependentPathComparisonOption))
                            analyzedSourceFiles.Add(PathUtils.TransformPathToRelative(analyzedSourceFilePath, activeSourceTreeRoot, true));
                    }
                }
            }

            return new ErrorInfo
            {
                TrialMode = false,
                LineNumber = lineNumber,
                FileName = filePath,
                ErrorCode = rawObject.Code,
                Message = rawObject.Message,
                FalseAlarmMark = rawObject.FalseAlarm,
                Level = rawObject.Level,
                CodeCurrent = getHashCode(rawObject.CurrLine, rawObject.CurrLineHash),
                CodeNext = getHashCode(rawObject.NextLine, rawObject.NextLineHash),
                CodePrev = getHashCode(rawObject.PrevLine, rawObject.PrevLineHash),
                AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(rawObject.Code),
                Positions = positions,
                CweId = cwe,
                SastId = sast,
                ProjectNames = projectNames,
                AnalyzedSourceFiles = analyzedSourceFiles,
            };
        }

        /// <summary>
        /// Forward slashes become backslashes before the path is made relative. The path comes back
        /// unchanged when either the root or the path is null.
        /// </summary>
        private static string ProcessPath(string activeSourceTreeRoot, string path) =>
            activeSourceTreeRoot != null && path != null
                ? PathUtils.TransformPathToRelative(path.Replace("/", "\\"), activeSourceTreeRoot, true)
                : path;

        #endregion

        /// <summary>
        /// Returns null when settings is null; otherwise the result comes from PathUtilsSpecific.
        /// </summary>
        public static string GetActiveSourceTreeRoot(
            string solutionFilePath, ApplicationSettings settings,
            bool useSolutionDirAsSourceTreeRoot, bool isExplicitlySetSourceTreeRoot)
        {
            if (settings == null)
                return null;

            return PathUtilsSpecific.GetActiveSourceTreeRoot(
                solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot);
        }
    }
}
