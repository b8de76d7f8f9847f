/*
 * Serializable record of one preprocessed source: file names, compiler image and command line,
 * version, environment and include paths. Common reads the image line, command line, source name,
 * environment and preprocessor kind from it.
 */
using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
  [Serializable]
  public class PreprocessedFileInfo
  {
    public string PreprocessedFileName;
    public string SourceFileName;
    public string PreprocessorCommandLine;
    public string PreprocessorImageLine;
    public Version CompilerVersion;
    public int OwnerPID;
    public string WorkingDir;
    public SerializableDictionary< string, string > Environment;
    public List< string > IncludeDirs;
    public CLMonitoringPreprocessor preprocessor;
    public string UsePrecompiledHeaderKey;
    public string LanguageStandard;

    /// <summary>
    /// MemberwiseClone copies fields only, so the copy shares Environment and IncludeDirs with the
    /// original.
    /// </summary>
    public PreprocessedFileInfo ShallowCopy()
    {
      return MemberwiseClone() as PreprocessedFileInfo;
    }
  }
}
