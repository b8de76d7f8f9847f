/*
 * Holds the settings the monitoring item derives from one compiler invocation, such as language,
 * platform, char signedness and system include roots, and serves them through ICppSourceFileItem
 * with no real project behind it.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Bare source-file item; every project query returns the fixed name "CLMonitoring".
    /// </summary>
    public class StandaloneProjectItem: ICppSourceFileItem
    {
        public string SourcefileName;
        public string PreprocessedFilename;
        public string Language;
        /// <summary>
        /// Set from /J or -funsigned-char, or for XC8 on unless -fsigned-char is given.
        /// </summary>
        public bool DefCharIsUnsigned;
        public bool DefShortFloat;
        public bool DefShortDouble;
        public bool MSExtensionsDisabled;
        public bool MsvcAwait;
        public string Platfrom;
        public List<string> SystemInclRoot;
        public PreprocessorEnum Preprocessor;

        private const string _projectNameStub = "CLMonitoring";

        public string GetProjectName()
        {
            return _projectNameStub;
        }

        /// <summary>
        /// Reports the compiler as right whatever the item holds.
        /// </summary>
        public bool IsCompilerRight()
        {
            return true;
        }

        public string GetSourceFileName()
        {
            return SourcefileName;
        }

        /// <summary>
        /// Returns the stub name, not a directory path.
        /// </summary>
        public string GetProjectDir()
        {
            return _projectNameStub;
        }

        public string GetProjectPath()
        {
            return _projectNameStub;
        }
    }
}
