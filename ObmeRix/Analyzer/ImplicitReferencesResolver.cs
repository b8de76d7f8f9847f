/*
 * Collects reference assembly paths for a .NET project from the SDK's installed targeting packs.
 * ResolveReferences reads the packs root and a bundled package version from the evaluated MSBuild
 * project. It then maps each FrameworkReference item to its '<name>.Ref' folder and picks the
 * version subfolder that fits that version. From there it takes every .dll in the first folder
 * under that subfolder's 'ref' directory. Nothing is returned when the version does not parse or
 * the packs root is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Build.Evaluation;


namespace BelraVex.ObmeRix.Analyzer {
  internal class ImplicitReferencesResolver : IReferencesResolver {
    public IEnumerable<string> ResolveReferences(DotNetProjectBox pBox) {
      List<string> res = new List<string>();

      Project evalProject = pBox.EvalProject;
      TargetFrameworkType projectTF = pBox.TargetFramework.Type;

      string dotnetPacksDir = GetDotnetPacksDir(evalProject);
      NETCoreSDKVersion projectSDKVersion = GetProjectSDKVersion(evalProject, projectTF);
      var doesDotnetPacksDirExist = Directory.Exists(dotnetPacksDir);

      // Both checks are needed: without a parsed version there is nothing to match pack folders
      // against, and without the root no pack folders exist.
      if (projectSDKVersion != NETCoreSDKVersion.Default && doesDotnetPacksDirExist) {

        var refsPacksDirs = GetRefsPacksDirsByProjectType(dotnetPacksDir, evalProject);
        foreach (var refsPacksDir in refsPacksDirs) {
          var targetPackDir = GetTargetPackDir(refsPacksDir, projectSDKVersion);
          // GetTargetPackDir returns an empty string when no version folder fits, so this check
          // skips that pack.
          if (Directory.Exists(targetPackDir)) {
            res.AddRange(GetReferencesFromTargetPack(targetPackDir));
          }
        }
      }

      return res;
    }

    protected static string GetDotnetPacksDir(Project evalProject) {
      return evalProject.GetPropertyValue("NetCoreTargetingPackRoot");
    }

    protected static NETCoreSDKVersion GetProjectSDKVersion(Project evalProject, TargetFrameworkType projectTF) {
      string netcoreSdkVersionProperty;

      // .NET and .NET Core read the same NETCoreApp package version property, .NET Standard reads
      // its own, and any other framework type gets no property name.
      switch (projectTF) {
        case TargetFrameworkType.NET:
          netcoreSdkVersionProperty = "BundledNETCoreAppPackageVersion";
          break;

        case TargetFrameworkType.NETCore:
          netcoreSdkVersionProperty = "BundledNETCoreAppPackageVersion";
          break;

        case TargetFrameworkType.NETStandard:
          netcoreSdkVersionProperty = "BundledNETStandardPackageVersion";
          break;
        default:
          netcoreSdkVersionProperty = string.Empty;
          break;
      }


      string netcoreSdkVersion = evalProject.GetPropertyValue(netcoreSdkVersionProperty);
      return NETCoreSDKVersion.Create(netcoreSdkVersion);
    }

    /// <summary>
    /// Turns each FrameworkReference item, e.g. 'Microsoft.NETCore.App', into '&lt;packs
    /// root&gt;/Microsoft.NETCore.App.Ref' and keeps only folders that exist.
    /// </summary>
    protected static IEnumerable<string> GetRefsPacksDirsByProjectType(string dotnetPacksRoot, Project evalProject) => evalProject
        .GetItems("FrameworkReference")
        .Select(taskItem => taskItem.EvaluatedInclude)
        .Select(frameworkReferenceName => frameworkReferenceName + ".Ref")
        .Select(frameworkRefsDir => Path.Combine(dotnetPacksRoot, frameworkRefsDir))
        .Where(Directory.Exists);

    protected static string GetTargetPackDir(string packRefsDir, NETCoreSDKVersion projectSDKVersion) {
      // Folder names that do not parse become Default and are dropped; the query is lazy and
      // enumerates the directory again on each use below.
      var dirsNetcoreSDKVersions = Directory.EnumerateDirectories(packRefsDir)
                          .Select(dir => (dir, sdkVersion: NETCoreSDKVersion.Create(Path.GetFileName(dir))))
                          .Where(tuple => tuple.sdkVersion != NETCoreSDKVersion.Default);

      var matchDir = dirsNetcoreSDKVersions
                     .FirstOrDefault(dirToVersion => dirToVersion.sdkVersion == projectSDKVersion);

      // matchDir equals default only when no exact match exists, since Default versions were
      // filtered out. The fallback takes the first folder with the same major and minor: for 5.0.3
      // with folders 5.0.1 and 5.0.2 it takes whichever is enumerated first.
      return matchDir == default
             ? dirsNetcoreSDKVersions.FirstOrDefault(dirToVersion => dirToVersion.sdkVersion.Major == projectSDKVersion.Major
                                                                  && dirToVersion.sdkVersion.Minor == projectSDKVersion.Minor).dir ?? string.Empty
             : matchDir.dir;
    }

    protected static IEnumerable<string> GetReferencesFromTargetPack(string targetPackDir) {
      var res = Enumerable.Empty<string>();
      string targetPackRefsDir = Path.Combine(targetPackDir, "ref");

      // Only the first subfolder of 'ref' in enumeration order is read, and its .dll list is
      // enumerated lazily by the caller.
      var netcoreRefDir = Directory.Exists(targetPackRefsDir)
                          ? Directory.EnumerateDirectories(targetPackRefsDir).FirstOrDefault()
                          : default;
      if (netcoreRefDir != default) {
        res = Directory.EnumerateFiles(netcoreRefDir, "*.dll");
      }

      return res;
    }
  }
}
