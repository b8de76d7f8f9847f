/*
 * Turns the raw standard-error and standard-output text of an analyzer run into a list of
 * ErrorInfo records, and serializes one record to JSON through RawJson. Every line passes through
 * one parser lambda. Include-marker lines add a lowercased path to the dependency list instead of
 * producing an entry. Lines with the plain-text prefix go to ErrorInfo's string constructor, and
 * all other lines go to RawJson.ToErrorInfo. Standard error is read before standard output, and
 * only standard-output lines are decoded and filtered against the analyzed file's own name and
 * compiler banner lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace BelraVex.ObmeRix.CommonTypes
{
    public static class ErrorInfoExtentions
    {
        /// <summary>
        /// Copies the record's fields into a new RawJson and returns its JSON text.
        /// </summary>
        public static string ToRawJson(this ErrorInfo errorInfo)
        {
            return new RawJson(errorInfo).ToJson();
        }

        /// <summary>
        /// Returns the parsed entries, and through preprocessedFileDependencies the lowercased
        /// included paths plus the analyzed file itself. The out list is assigned before the null
        /// check, so callers get empty, non-null collections even when a stream is null. With
        /// settings null, no mask exclusion is applied.
        /// </summary>
        public static IEnumerable<ErrorInfo> ProcessAnalyzerOutput(string analyzedSourceFilePath, string projectName, string strStandardError, string strStandardOutput, bool isEncoded, Encoding logFileEncoding, ApplicationSettings settings, out IList<string> preprocessedFileDependencies, string solutionDirectory)
        {
            // A line counts only when it is non-empty and does not begin with a NUL character.
            Func<string, bool> isValidStr = (str) => !String.IsNullOrEmpty(str) && !str.StartsWith("\0");

            Func<string, IList<string>, ErrorInfo> ParseAnalyzerString = (str, fileDependencies) =>
            {
                if (!isValidStr(str))
                    return null;

                // Include records carry no diagnostic. The text after the marker is trimmed and
                // normalized, then added lowercased to the dependency list unless the file or path
                // masks exclude it. The lambda returns null, so no entry is produced.
                if (str.StartsWith("<}include{>"))
                {
                    string analyzedFile = str.Substring("<}include{>".Length).Trim();
                    analyzedFile = PathUtils.NormalizePath(analyzedFile);

                    // file exclude by path
                    if (!string.IsNullOrWhiteSpace(analyzedFile))
                    {
                        if (settings == null || !PathUtils.ExcludeFileFromAnalysis(analyzedFile, settings.FileMasks, settings.PathMasks))
                            fileDependencies.Add(analyzedFile.ToLower());
                    }
                    return null;
                }

                ErrorInfo errorInfo;
                // Lines with this prefix are parsed by ErrorInfo's own string constructor. All
                // other lines go to RawJson.ToErrorInfo, which reads JSON objects and falls back
                // to that same constructor for other text.
                if (str.StartsWith("Viva64-EM"))
                    errorInfo = new ErrorInfo(str, analyzedSourceFilePath, projectName, settings, solutionDirectory);
                else
                    errorInfo = CommonTypes.RawJson.ToErrorInfo(str, analyzedSourceFilePath, projectName, settings, solutionDirectory);
                
                // Entries coded 'Renew' are dropped. After that, an entry whose code does not
                // start with 'v0' (case-insensitive) is dropped when its file, made absolute
                // against the solution directory, matches the exclusion masks. Codes starting with
                // 'v0' are kept whatever the masks say.
                if (errorInfo.ErrorCode == "Renew")
                    return null;

                // file exclude by path
                if (!errorInfo.ErrorCode.StartsWith("v0", StringComparison.InvariantCultureIgnoreCase) /*not warning in log*/ && 
                    settings != null &&
                    PathUtils.ExcludeFileFromAnalysis(settings.TransformPathToAbsolute(errorInfo.FileName, solutionDirectory), settings.FileMasks, settings.PathMasks))
                    return null;

                return errorInfo;
            };

            List<ErrorInfo> ret = new List<ErrorInfo>();
            preprocessedFileDependencies = new List<string>();

            if (strStandardError == null || strStandardOutput == null)
                return ret;

            // Standard-error lines are parsed as they are, with no decoding and no file-name or
            // banner filtering, unlike standard output.
            using (StringReader strReader = new StringReader(strStandardError))
            {
                string str;
                while ((str = strReader.ReadLine()) != null)
                {
                    // cppcheck (and pvsstudio) got access error to preproccessed files on remote machine, that dependents from current file, but not created yet - suppress error output
                    // By the way, we can't change file extensions (from e.g. xcpp3to64.tmp to .cpp), because some nested preproceers couldn't work then
                    if (str.Contains("The process cannot access the file because it is being used by another process"))
                        continue;

                    var error = ParseAnalyzerString(str, preprocessedFileDependencies);
                    if (error != null)
                        ret.Add(error);
                }
            }

            using (StringReader strReader = new StringReader(strStandardOutput))
            {
                string str;

                // File0 is not analyzer argument, but filter output
                string fileName = string.Empty;
                string filePath = string.Empty;
                // When the analyzed file is known, its normalized lowercased path is recorded as a
                // dependency. Two filter strings are also built: its lowercased full path followed
                // by ':' and a carriage return, and its bare name followed by a carriage return.
                if (!string.IsNullOrEmpty(analyzedSourceFilePath))
                {
                    preprocessedFileDependencies.Add(PathUtils.NormalizePath(analyzedSourceFilePath.ToLower()));

                    FileInfo info = new FileInfo(analyzedSourceFilePath);
                    filePath = info.FullName.ToLower() + ":\r";
                    fileName = info.Name + "\r";
                }

                // parse and preprocessing cppcheck output
                while ((str = strReader.ReadLine()) != null)
                {
                    if (isValidStr(str))
                    {
                        // With isEncoded set, each line is decoded using the log file encoding
                        // before any filter runs, so the checks below see decoded text.
                        string strstr = isEncoded ? CppAnalyzerDecoder.DecodeString(str, logFileEncoding) : str;
                        // it is compiler warning D9xxx, ignore it
                        if (strstr.Contains(" warning D9"))
                            continue;

                        if (!string.IsNullOrEmpty(analyzedSourceFilePath))
                        {
                            // fiter internal file names
                            if (fileName == strstr || filePath == strstr.ToLower() || filePath == strstr.ToLower().Replace('/', '\\'))
                                continue;
                            // filter header output
                            if (strstr.Contains("Embarcadero C++") && strstr.Contains("Win") && strstr.Contains("Copyright (c)"))
                                continue;
                            if (strstr.Contains("CodeGear C++") && strstr.Contains("Win") && strstr.Contains("Copyright (c)"))
                                continue;
                        }

                        // Both streams add to the same dependency list, so includes found in
                        // either are collected together.
                        var error = ParseAnalyzerString(strstr, preprocessedFileDependencies);
                        if (error != null)
                            ret.Add(error);
                    }
                }
            }

            // Entries keep their reading order, with standard-error entries before standard-output
            // ones.
            return ret;
        }
    }
}
