/*
 * Carries the current version, an optional loaded version and a project name for a version
 * mismatch. It writes these values into serialization data under fixed keys and reads them back,
 * so they survive crossing a serialization boundary.
 */
using System;

namespace BelraVex.ObmeRix.Suppression
{
    [Serializable]
    public sealed class MismatchVersionException : Exception
    {
        private int _currentVersion;
        [NonSerialized]
        private int? _loadedVersion;
        [NonSerialized]
        private string _projectName;


        public int CurrentVersion { get { return _currentVersion; } }
        public int? LoadedVersion { get { return _loadedVersion; } }
        public string ProjectName { get { return _projectName; } }

        /// <summary>
        /// Shared by both public constructors so each sets all three values the same way.
        /// </summary>
        private void InitVersions(int currentVersion, int? loadedVersion, string projectName)
        {
            _currentVersion = currentVersion;
            _loadedVersion = loadedVersion;
            _projectName = projectName;
        }

        public MismatchVersionException(string message, int currentVersion, int? loadedVersion, string projectName) : base(message)
        {
            InitVersions(currentVersion, loadedVersion, projectName);
        }
        public MismatchVersionException(string message, Exception innerException, int currentVersion, int? loadedVersion, string projectName)
            : base(message, innerException)
        {
            InitVersions(currentVersion, loadedVersion, projectName);
        }

        private MismatchVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            _currentVersion = info.GetInt32("currentVersion");
            // A null stored by GetObjectData comes back as null through the as-cast rather than
            // throwing.
            _loadedVersion = info.GetValue("loadedVersion", typeof(int?)) as int?;
            _projectName = info.GetString("projectName");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base data is written first so the message and inner exception are kept alongside the
            // three extra keys. Those keys must match the names read in the private constructor.
            base.GetObjectData(info, context);  
            info.AddValue("currentVersion", _currentVersion);
            info.AddValue("loadedVersion", _loadedVersion);
            info.AddValue("projectName", _projectName);
        }
    }
}
