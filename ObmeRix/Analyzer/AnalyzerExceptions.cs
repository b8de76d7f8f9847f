using System;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The C++ analyzer core was not found where the installation puts it.
    /// </summary>
    [Serializable]
    public class ObmeRixCppNotFoundException : ObmeRixException
    {
        public ObmeRixCppNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// The C# analyzer of another installed version (the one a rules config names) was not found.
    /// </summary>
    [Serializable]
    public class ObmeRixCsNotFoundException : ObmeRixException
    {
        public ObmeRixCsNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// The installation folder of the analyzer was not found.
    /// </summary>
    [Serializable]
    public class ObmeRixInstallDirectoryNotFoundException : ObmeRixException
    {
        public ObmeRixInstallDirectoryNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// A rules config names an analyzer version older than the oldest one that can analyze the
    /// project.
    /// </summary>
    [Serializable]
    public class PVS_VERSIONIsLessThanMinimumSupportedVersionException : ObmeRixException
    {
        public PVS_VERSIONIsLessThanMinimumSupportedVersionException(string message) : base(message) { }
    }
}
