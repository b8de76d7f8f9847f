using System;

namespace BelraVex.ObmeRix.Analyzer {
  /// <summary>
  /// A .NET SDK or targeting pack version ("6.0.5", a pre-release tag after '-' is ignored), as the
  /// implicit references resolver reads it from the project's bundled version property and from the
  /// pack folder names. Default stands for a missing or unparsable version.
  /// </summary>
  internal readonly struct NETCoreSDKVersion : IEquatable<NETCoreSDKVersion> {
    public static readonly NETCoreSDKVersion Default = default;

    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }

    private NETCoreSDKVersion(int major, int minor, int patch) {
      Major = major;
      Minor = minor;
      Patch = patch;
    }

    public static NETCoreSDKVersion Create(string version) {
      if (string.IsNullOrWhiteSpace(version)) {
        return Default;
      }

      var release = version.Split('-')[0];
      var parts = release.Split('.');
      if (parts.Length < 2 || parts.Length > 3) {
        return Default;
      }

      int patch = 0;
      if (!int.TryParse(parts[0], out int major) || !int.TryParse(parts[1], out int minor)
          || (parts.Length == 3 && !int.TryParse(parts[2], out patch))) {
        return Default;
      }

      return new NETCoreSDKVersion(major, minor, patch);
    }

    public bool Equals(NETCoreSDKVersion other) => Major == other.Major && Minor == other.Minor && Patch == other.Patch;

    public override bool Equals(object obj) => obj is NETCoreSDKVersion other && Equals(other);

    public override int GetHashCode() => (Major * 397 ^ Minor) * 397 ^ Patch;

    public override string ToString() => $"{Major}.{Minor}.{Patch}";

    public static bool operator ==(NETCoreSDKVersion left, NETCoreSDKVersion right) => left.Equals(right);

    public static bool operator !=(NETCoreSDKVersion left, NETCoreSDKVersion right) => !left.Equals(right);
  }
}
