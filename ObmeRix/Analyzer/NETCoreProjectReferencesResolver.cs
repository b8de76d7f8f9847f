/*
 * Decides whether a project needs its framework references resolved from SDK targeting packs and,
 * if so, turns the paths from every registered resolver into Roslyn metadata references.
 * Resolution runs only for .NET 5.0+, .NET Core 3.0+ or .NET Standard 2.1+ projects whose current
 * references lack mscorlib.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer {
  internal static class NETCoreProjectReferencesResolver {
    private static Dictionary<TargetFrameworkType, TargetFrameworkVersion> _supportedTFTypeToVersionMap
        = new Dictionary<TargetFrameworkType, TargetFrameworkVersion> {
          [TargetFrameworkType.NET] = TargetFrameworkVersion.Parse(TargetFrameworkType.NET, "5.0"),
          [TargetFrameworkType.NETCore] = TargetFrameworkVersion.Parse(TargetFrameworkType.NETCore, "3.0"),
          [TargetFrameworkType.NETStandard] = TargetFrameworkVersion.Parse(TargetFrameworkType.NETStandard, "2.1")
        };

    internal static IEnumerable<MetadataReference> GetResolvedReferences(DotNetProjectBox pBox) {
      var res = Enumerable.Empty<MetadataReference>();

      if (IsRestorationSupported(pBox) && IsNeedToRestore(pBox)) {
        // The query is lazy: resolvers and file reads run only when the caller enumerates the
        // result.
        res = GetResolvers()
              .SelectMany(resolver => resolver.ResolveReferences(pBox))
              .Select(reference => MetadataReference.CreateFromFile(reference));
      }

      return res;
    }

    private static IEnumerable<IReferencesResolver> GetResolvers() {
      return new[] { new ImplicitReferencesResolver() };
    }

    private static bool IsNeedToRestore(DotNetProjectBox pBox) {
      // Each reference's Display is treated as a file path; invalid paths are skipped and the
      // remaining names are compared to 'mscorlib' case-sensitively.
      return pBox.Project.MetadataReferences
                                .Select(mr => mr.Display) // Display - file path
                                .Where(PathUtils.IsPathValid)
                                .Select(Path.GetFileNameWithoutExtension)
                                .Contains("mscorlib") == false;
    }

    private static bool IsRestorationSupported(DotNetProjectBox pBox) {
      // A framework type missing from the map is unsupported whatever its version.
      return _supportedTFTypeToVersionMap.TryGetValue(pBox.TargetFramework.Type, out TargetFrameworkVersion minVersion)
             && pBox.TargetFramework.Version >= minVersion;
    }
  }
}
