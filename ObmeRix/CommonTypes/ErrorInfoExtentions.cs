/*
 * Turns a C++ analyzer's captured standard error and standard output into ErrorInfo messages and
 * collects the files the analyzed source pulled in. Each non-skipped line goes through one local
 * parser that either records an include dependency, builds an ErrorInfo from one of two line
 * formats, or drops the line. ApplicationSettings file and path masks, when present, filter both
 * dependencies and messages. Standard error is always read before standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace BelraVex.ObmeRix.CommonTypes
{
  public static class ErrorInfoExtentions
  {
    /// <summary>
    /// Serialization is delegated to a RawJson built from the ErrorInfo.
    /// </summary>
    public static string ToRawJson(this ErrorInfo errorInfo)
    {
      RawJson rawJson = new RawJson(errorInfo);
      return rawJson.ToJson();
    }

    /// <summary>
    /// The out list is assigned before the null check, so callers get an empty dependency list on
    /// null input rather than an unassigned value.
    /// </summary>
    public static IEnumerable<ErrorInfo> ProcessAnalyzerOutput(string analyzedSourceFilePath, string projectName,
      string strStandardError, string strStandardOutput, bool isEncoded, Encoding logFileEncoding,
      ApplicationSettings settings, out IList<string> preprocessedFileDependencies, string solutionDirectory)
    {
      // A line counts as usable only if it is non-empty and does not begin with a NUL character.
      Func<string,bool> isValidStr = str => !string.IsNullOrEmpty(str) && !str.StartsWith("\0");

      ErrorInfo ParseAnalyzerString(string str, IList<string> fileDependencies)
      {
        if (!isValidStr(str))
          return null;

        const string includeStringMarker = "<}include{>";

        // Include-marker lines never produce a message: the path is normalized, lowercased and
        // kept unless it matches the exclusion masks.
        if (str.StartsWith(includeStringMarker))
        {
          var path = str.Substring(includeStringMarker.Length).Trim();
          var depPath = PathUtils.NormalizePath(path);
          if (!string.IsNullOrWhiteSpace(depPath))
          {
            if (settings == null
                || !PathUtils.ExcludeFileFromAnalysis(
                    depPath,
                    settings.FileMasks,
                    settings.PathMasks))
            {
              fileDependencies.Add(depPath.ToLower());
            }
          }
          return null;
        }

        ErrorInfo jsonErrorInfo;
        // Lines with the "Viva64-EM" prefix use the ErrorInfo parser; every other line is read as
        // raw JSON.
        if(str.StartsWith("Viva64-EM"))
          jsonErrorInfo = new ErrorInfo(str, analyzedSourceFilePath, projectName, settings, solutionDirectory);
        else
          jsonErrorInfo = RawJson.ToErrorInfo(str,   analyzedSourceFilePath, projectName,settings,solutionDirectory);

        // A "Renew" code is a control entry, not a diagnostic, so it is dropped.
        if (jsonErrorInfo.ErrorCode == "Renew")
          return null;

        // Codes beginning with "v0" in any case bypass the mask check and are kept even for
        // excluded files.
        if (!jsonErrorInfo.ErrorCode.StartsWith("v0", StringComparison.InvariantCultureIgnoreCase) 
            &&
            settings != null &&
            PathUtils.ExcludeFileFromAnalysis(
                settings.TransformPathToAbsolute(jsonErrorInfo.FileName, solutionDirectory),
                settings.FileMasks,
                settings.PathMasks))
        {
          return null;
        }

        return jsonErrorInfo;
      }
      var messages = new List<ErrorInfo>();
      preprocessedFileDependencies = new List<string>();
      if (strStandardError == null || strStandardOutput == null)
        return messages;

      using (var sr = new StringReader(strStandardError))
      {
        string line;
        while ((line = sr.ReadLine()) != null)
        {
          // Lines reporting a file locked by another process are ignored rather than parsed.
          if(!line.Contains("The process cannot access the file because it is being used by another process"))
          {
            var info = ParseAnalyzerString(line, preprocessedFileDependencies);
            if (info != null)
              messages.Add(info);
          }
        }
      }
      using (var sr = new StringReader(strStandardOutput))
      {
        var expectedLineFile = string.Empty;
        var expectedLinePath = string.Empty;

        if(!string.IsNullOrEmpty(analyzedSourceFilePath))
        {
          // The analyzed file is listed as its own dependency, after any includes already found in
          // standard error.
          preprocessedFileDependencies.Add(PathUtils.NormalizePath(analyzedSourceFilePath.ToLower()));

          var fi = new FileInfo(analyzedSourceFilePath);
          expectedLinePath = fi.FullName.ToLower()+":" + "\r";
          expectedLineFile = fi.Name + "\r";
        }
          
        for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
        {
          if (!isValidStr(line))
            continue;

          // Decoding happens first so every later comparison sees plain text.
          var decodedLine = isEncoded ? CppAnalyzerDecoder.DecodeString(line, logFileEncoding) : line;

          // With no source path, no line is skipped here; otherwise echoed file-name or path lines
          // (slashes turned to backslashes) and compiler banner lines are skipped.
          var shouldSkipLine = string.IsNullOrEmpty(analyzedSourceFilePath) 
                               ? false
                               : (expectedLineFile == decodedLine) 
                                    || (expectedLinePath == decodedLine.ToLower()) 
                                    || (expectedLinePath == decodedLine.ToLower().Replace('/', '\\')) 
                                    || (decodedLine.Contains("Embarcadero C++") &&  decodedLine.Contains("Win") &&  decodedLine.Contains("Copyright (c)"))
                                    || (decodedLine.Contains("CodeGear C++") &&  decodedLine.Contains("Win") &&  decodedLine.Contains("Copyright (c)"));

          // Lines containing " warning D9" are skipped whether or not a source path was given.
          if(decodedLine.Contains(" warning D9"))
            shouldSkipLine = true;

          if (!shouldSkipLine)
          {
            var info = ParseAnalyzerString(decodedLine, preprocessedFileDependencies);
            if (info != null)
              messages.Add(info);
          }
        }
      }

      return messages;
    }
  }
}
