/*
 * Turns the raw stderr and stdout text of a C++ analyzer run into ErrorInfo records, and collects
 * the header files that the analyzed source pulled in. ProcessAnalyzerOutput reads both streams
 * line by line and drops noise lines. It passes each remaining line to a local parser, which
 * either records an include dependency, builds an ErrorInfo from a plain-text line through
 * ErrorInfo's constructor, or deserializes a JSON line through ToErrorInfo. Reported paths are
 * made relative to the active source tree root, which GetActiveSourceTreeRoot resolves from the
 * settings; that root is null when there are no settings. Results are then filtered against the
 * settings' file and path masks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Holds no state, and Dispose does nothing, so an instance can be created per call or reused.
    /// </summary>
    public class CppCoreRawWarningsAnalyzerProcessor : IDisposable
    {
        public CppCoreRawWarningsAnalyzerProcessor()
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Returns every accepted diagnostic in reading order, stderr lines first and then stdout
        /// lines, and keeps duplicates. preprocessedFileDependencies is assigned a new list before
        /// any early return, so callers get an empty list when either stream is null.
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
            string? solutionFilePath,
            bool useSolutionDirAsSourceTreeRoot = false,
            bool isExplicitlySetSourceTreeRoot = false
        )
        {
            // Lines that are null, empty or start with a NUL character are ignored, both by the
            // parser and by the stdout loop.
            Func<string, bool> isValidStr = str => !string.IsNullOrEmpty(str) && !str.StartsWith("\0");

            ErrorInfo? ParseAnalyzerString(string str, IList<string> fileDependencies)
            {
                if (!isValidStr(str))
                    return null;

                // An include marker line only adds a dependency and never produces an ErrorInfo.
                // The path after the marker is normalized, dropped if it is blank or matched by
                // the settings' masks, and stored lower-cased. When settings is null, no mask
                // check is made.
                if (str.StartsWith("<}include{>"))
                {
                    string fileName = PathUtils.NormalizePath(str.Substring("<}include{>".Length).Trim());
                    if (!string.IsNullOrWhiteSpace(fileName) &&
                        (settings == null || !PathUtilsSpecific.ExcludeFileFromAnalysis(fileName, settings.FileMasks, settings.PathMasks)))
                    {
                        fileDependencies.Add(fileName.ToLower());
                    }

                    return null;
                }

                // Resolved again for every parsed line. It is null when settings is null, which
                // turns off the mask filter below and leaves reported paths as the analyzer wrote
                // them.
                var activeSourceTreeRoot = GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot);

                // Lines beginning with "Garsanor-EM" go to ErrorInfo's string constructor. Every
                // other line is treated as JSON.
                ErrorInfo? errorInfo = str.StartsWith("Garsanor-EM")
                    ? new ErrorInfo(str, analyzedSourceFilePath, projectName, activeSourceTreeRoot)
                    : ToErrorInfo(str, analyzedSourceFilePath, projectName, activeSourceTreeRoot);

                if (errorInfo == null)
                    return null;
                // Renew results are discarded. Any other code not starting with v0
                // (case-insensitive) is dropped when its file, made absolute against the root,
                // matches the masks. A non-null root implies non-null settings, because
                // GetActiveSourceTreeRoot returns null for null settings, so settings.FileMasks is
                // never read through a null reference.
                if (errorInfo.ErrorCode == "Renew")
                    return null;
                if (!errorInfo.ErrorCode.StartsWith("v0", StringComparison.InvariantCultureIgnoreCase)
                    && activeSourceTreeRoot != null
                    && PathUtilsSpecific.ExcludeFileFromAnalysis(PathUtils.TransformPathToAbsolute(errorInfo.FileName, activeSourceTreeRoot), settings.FileMasks, settings.PathMasks))
                {
                    return null;
                }

                return errorInfo;
            }

            List<ErrorInfo> res = new List<ErrorInfo>();
            preprocessedFileDependencies = new List<string>();

            // If either stream is null, neither one is parsed, even when the other holds output.
            if (strStandardError == null || strStandardOutput == null)
                return res;

            // Stderr lines are never decoded, even when isEncoded is set. Lines containing any of
            // the four system error phrases below are skipped before parsing.
            using (var reader = new StringReader(strStandardError))
                while (reader.ReadLine() is string str)
                {
                    // skip parasitic messages
                    if (!str.Contains("The process cannot access the file because it is being used by another process") &&
                        !str.Contains("Attempt to access invalid address") &&
                        !str.Contains("The specified module could not be found") &&
                        !str.Contains("Error reading intermodular info from file"))
                    {
                        var info = ParseAnalyzerString(str, preprocessedFileDependencies);
                        if (info != null)
                            res.Add(info);
                    }
                }

            using (var reader = new StringReader(strStandardOutput))
            {
                string fileName = string.Empty;
                string fullFileName = string.Empty;
                // Example: for C:\Src\Main.cpp the source itself is recorded as a dependency,
                // fullFileName becomes c:\src\main.cpp:\r and fileName becomes Main.cpp\r. A
                // stdout line equal to either one is not parsed.
                if (!string.IsNullOrEmpty(analyzedSourceFilePath))
                {
                    preprocessedFileDependencies.Add(PathUtils.NormalizePath(analyzedSourceFilePath.ToLower()));
                    var fileInfo = new FileInfo(analyzedSourceFilePath);
                    fullFileName = fileInfo.FullName.ToLower() + ":\r";
                    fileName = fileInfo.Name + "\r";
                }

                while (reader.ReadLine() is string str)
                {
                    if (!isValidStr(str))
                        continue;

                    // Decoding happens before every content check, so the D9 filter and the banner
                    // comparisons see decoded text.
                    string decodedStr = isEncoded ? CppAnalyzerDecoder.DecodeString(str, logFileEncoding) : str;
                    if (decodedStr.Contains(" warning D9"))
                        continue;

                    if (string.IsNullOrEmpty(analyzedSourceFilePath) || (fileName != decodedStr &&
                        fullFileName != decodedStr.ToLower() && fullFileName != decodedStr.ToLower().Replace('/', '\\') &&
                        (!decodedStr.Contains("Embarcadero C++") || !decodedStr.Contains("Win") || !decodedStr.Contains("Copyright (c)")) &&
                        (!decodedStr.Contains("CodeGear C++") || !decodedStr.Contains("Win") || !decodedStr.Contains("Copyright (c)"))))

                    {
                        var info = ParseAnalyzerString(decodedStr, preprocessedFileDependencies);
                        if (info != null)
                            res.Add(info);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Builds an ErrorInfo from one JSON analyzer line. A line that does not start with '{'
        /// after leading whitespace, or that fails to deserialize, does not give null. It gives an
        /// ErrorInfo holding only a message that quotes the raw line.
        /// </summary>
        ErrorInfo? ToErrorInfo(string msg, string analyzedSourceFilePath, string projectName, string? activeSourceTreeRoot)
        {
            // Keeps the hash the analyzer sent. Only when that hash is 0 and the line text is
            // present is the hash computed from the line, with trailing whitespace removed. For
            // example, hash 0 with 'int x;  ' hashes 'int x;'.
            Func<string, uint, uint> UpdateHash = (line, hash) => (hash == 0 && !string.IsNullOrEmpty(line))
                    ? ErrorInfo.GetHashCodeEVBENOR(line.TrimEnd()) : hash;

            RawJson? readJson = null;
            string message = $"An error had occurred while JSON deserialization of this analyzer message: \"{msg}\".";
            Exception? jsonException = null;
            try
            {
                if (!msg.TrimStart().StartsWith("{"))
                    jsonException = new Exception(message);
                else
                {
                    readJson = JsonConvert.DeserializeObject<RawJson>(msg);
                    foreach(var position in readJson.Positions)
                    {
                        // Each position's path is cleaned in place before any code below reads it.
                        position.RemoveInvalidCharactersInPath();
                    }
                }
            }
            catch (Exception e)
            {
                jsonException = new Exception(message, e);
            }

            if (jsonException is not null)
            {
                return new ErrorInfo() { Message = message }; 
            }

            // The first line of the first position becomes the primary location. With no
            // positions, lineNumber is 0 and fullPath is null, because ProcessPath passes a null
            // path through.
            var lineNumber = readJson?.Positions.FirstOrDefault()?.Lines.FirstOrDefault() ?? 0;
            string? fullPath = ProcessPath(activeSourceTreeRoot, readJson?.Positions.FirstOrDefault()?.FilePath);

            uint cweId = readJson.CWE;
            string sastId = string.Empty;
            if (!string.IsNullOrEmpty(readJson.SAST))
            {
                sastId = readJson.SAST;
            }

            // Every line of every position becomes its own SourceFilePosition with a relative
            // path. When the analyzer sends no positions, a single fallback entry holds fullPath
            // and lineNumber.
            SourceFilePositions positions = new SourceFilePositions();
            if (readJson.Positions.Count() > 0)
            {
                foreach (var position in readJson.Positions)
                {
                    var path = ProcessPath(activeSourceTreeRoot, position.FilePath);
                    position.Lines.ForEach(line =>
                    {
                        positions.Add(new SourceFilePosition(path, line));
                    });
                }
            }
            else
            {
                positions.Add(new SourceFilePosition(fullPath, lineNumber));
            }

            var projectNames = new SortedSet<string>();
            var analyzedSourceFiles = new SortedSet<string>();
            // For Renew codes, the project and analyzed-file lists stay empty.
            if (!readJson.Code.Equals("Renew"))
            {
                // Processing for Project names
                LinkedList<string> projectNamesList = new(readJson.Projects.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                // Example: Projects 'A,,B' with projectName C gives the list C,A,B. UnionWith into
                // the SortedSet then orders it as A,B,C and removes repeats, so AddFirst affects
                // membership, not order.
                if (!string.IsNullOrWhiteSpace(projectName) && !projectNamesList.Contains(projectName))
                {
                    projectNamesList.AddFirst(projectName);
                }

                projectNames.UnionWith(projectNamesList);


                #region AnalyzedSourceFiles
                // The analyzed source is recorded only when the result points at a different file,
                // compared after GetFullPath under the OS path comparison rule. This step is
                // skipped when there is no path or the literal TRIAL RESTRICTION path, no analyzed
                // source, or no root.
                if (!string.IsNullOrWhiteSpace(fullPath) && !fullPath.Equals("TRIAL RESTRICTION", EnvironmentUtils.OSDependentPathComparisonOption) &&
                    !string.IsNullOrWhiteSpace(analyzedSourceFilePath) && activeSourceTreeRoot != null)
                {
                    var expectedFilenameWithoutExtension = Path.GetFullPath(analyzedSourceFilePath);
                    var absoluteResultPath = PathUtils.TransformPathToAbsolute(fullPath, activeSourceTreeRoot);

                    if (absoluteResultPath != null)
                    {
                        var resultFilenameWithoutExtension = Path.GetFullPath(absoluteResultPath);

                        if (!expectedFilenameWithoutExtension.Equals(resultFilenameWithoutExtension, EnvironmentUtils.OSDependentPathComparisonOption))
                        {
                            analyzedSourceFiles.Add(PathUtils.TransformPathToRelative(analyzedSourceFilePath, activeSourceTreeRoot, true));
                        }
                    }
                }
                #endregion
            }

           // TrialMode is always false for JSON results. The sorted sets are handed out as lists.
           return new ErrorInfo
            {
                TrialMode = false,
                LineNumber = lineNumber,
                FileName = fullPath,
                ErrorCode = readJson.Code,
                Message = readJson.Message,
                FalseAlarmMark = readJson.FalseAlarm,
                Level = readJson.Level,
                CodeCurrent = UpdateHash(readJson.CurrLine, readJson.CurrLineHash),
                CodeNext = UpdateHash(readJson.NextLine, readJson.NextLineHash),
                CodePrev = UpdateHash(readJson.PrevLine, readJson.PrevLineHash),
                AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(readJson.Code),
                Positions = positions,
                CweId = cweId,
                SastId = sastId,
                ProjectNames = projectNames.ToList(),
                AnalyzedSourceFiles = analyzedSourceFiles.ToList()
            };
        }

        /// <summary>
        /// Turns slashes into backslashes before making the path relative to the root. With a null
        /// root or a null path, the input is returned unchanged.
        /// </summary>
        private static string? ProcessPath(string? activeSourceTreeRoot, string? path)
        {
            return activeSourceTreeRoot != null && path != null
                        ? PathUtils.TransformPathToRelative(path.Replace("/", "\\"), activeSourceTreeRoot, true)
                        : path;
        }


        /// <summary>
        /// Returns null without consulting PathUtilsSpecific when settings is null; otherwise it
        /// passes that method's answer through.
        /// </summary>
        public static string GetActiveSourceTreeRoot(string? solutionFilePath, ApplicationSettings settings, bool useSolutionDirAsSourceTreeRoot, bool isExplicitlySetSourceTreeRoot)
        {
            if (settings == null)
                return null;

            return SpecificCompilation.PathUtilsSpecific.GetActiveSourceTreeRoot(solutionFilePath, settings, useSolutionDirAsSourceTreeRoot, isExplicitlySetSourceTreeRoot);
        }
    }
}
