using System;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The target framework of a .NET project: its family, its version and the moniker it was read
    /// from (e.g. "net48", "netcoreapp3.1", "netstandard2.0", "net8.0").
    /// </summary>
    public class TargetFrameworkInfo
    {
        public TargetFrameworkType Type { get; }

        public TargetFrameworkVersion Version { get; }

        public string Raw { get; }

        public TargetFrameworkInfo(string raw)
        {
            Raw = raw;
            var moniker = (raw ?? string.Empty).Trim().ToLowerInvariant();
            string number;
            if (moniker.StartsWith("netcoreapp"))
            {
                Type = TargetFrameworkType.NETCore;
                number = moniker.Substring("netcoreapp".Length);
            }
            else if (moniker.StartsWith("netstandard"))
            {
                Type = TargetFrameworkType.NETStandard;
                number = moniker.Substring("netstandard".Length);
            }
            else if (moniker.StartsWith("net") && moniker.Contains("."))
            {
                Type = TargetFrameworkType.NET;
                number = moniker.Substring("net".Length).Split('-')[0];
            }
            else if (moniker.StartsWith("net"))
            {
                // net48, net472: one digit for each part of the version.
                Type = TargetFrameworkType.NETFramework;
                number = string.Join(".", moniker.Substring("net".Length).ToCharArray());
            }
            else
            {
                Type = TargetFrameworkType.Unknown;
                number = string.Empty;
            }
            Version = TargetFrameworkVersion.Parse(Type, number);
        }

        /// <summary>
        /// The target framework a workspace project was loaded for: a multi-targeted project is
        /// loaded once per framework, named "Name(net48)"; a project without one is Unknown.
        /// </summary>
        public static TargetFrameworkInfo Create(Microsoft.CodeAnalysis.Project project) =>
            new TargetFrameworkInfo(GetMonikerFromProjectName(project.Name));

        public static string GetMonikerFromProjectName(string projectName)
        {
            var open = projectName?.LastIndexOf('(') ?? -1;
            return open > 0 && projectName.EndsWith(")") ? projectName.Substring(open + 1, projectName.Length - open - 2) : null;
        }

        public override bool Equals(object obj) =>
            obj is TargetFrameworkInfo other && Type == other.Type && Version.Equals(other.Version);

        public override int GetHashCode() => Type.GetHashCode() ^ Version.GetHashCode();
    }

    /// <summary>
    /// A target framework version, compared part by part (4.5.1 &lt; 4.8).
    /// </summary>
    public class TargetFrameworkVersion : IComparable<TargetFrameworkVersion>
    {
        public TargetFrameworkType Type { get; }

        private readonly Version _version;

        private TargetFrameworkVersion(TargetFrameworkType type, Version version)
        {
            Type = type;
            _version = version;
        }

        public static TargetFrameworkVersion Parse(TargetFrameworkType type, string version) =>
            new TargetFrameworkVersion(type, System.Version.TryParse(version, out var parsed) ? parsed
                : int.TryParse(version, out var major) ? new Version(major, 0) : new Version(0, 0));

        public string GetFullVersionString() => _version.ToString();

        public int CompareTo(TargetFrameworkVersion other) => _version.CompareTo(other?._version);

        public override bool Equals(object obj) => obj is TargetFrameworkVersion other && _version.Equals(other._version);

        public override int GetHashCode() => _version.GetHashCode();

        public static bool operator <=(TargetFrameworkVersion left, TargetFrameworkVersion right) => left.CompareTo(right) <= 0;

        public static bool operator >=(TargetFrameworkVersion left, TargetFrameworkVersion right) => left.CompareTo(right) >= 0;
    }
}
