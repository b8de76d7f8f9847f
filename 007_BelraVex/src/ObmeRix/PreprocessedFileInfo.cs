/*
 * Holds what was recorded for one monitored compiler call: file names, command and image lines,
 * compiler version, owner process, working directory, environment, include directories and
 * preprocessor kind.
 */
using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix {
    [Serializable]
    public class PreprocessedFileInfo {
        public string PreprocessedFileName;
        public string SourceFileName;
        public string PreprocessorCommandLine;
        public string PreprocessorImageLine;
        public Version CompilerVersion;
        public int OwnerPID;
        public string WorkingDir;
        public SerializableDictionary<string, string> Environment;
        public List<string> IncludeDirs;
        public CLMonitoringPreprocessor preprocessor;
        public string UsePrecompiledHeaderKey;
        public string LanguageStandard;

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares the Environment dictionary
        /// and IncludeDirs list with the original, and changing their contents affects both.
        /// </summary>
        public PreprocessedFileInfo ShallowCopy() {
            return this.MemberwiseClone() as PreprocessedFileInfo;
        }
    }
}
