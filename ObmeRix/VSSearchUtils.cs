/*
 * Finds installed Visual Studio instances through the Setup Configuration COM API and derives
 * executable paths and component lists from them. Instances are enumerated one at a time, tagged
 * with their parsed installation version, then filtered by major version against the VSVersion
 * enum. Most failures are not thrown to callers but reported through the ExceptionOccured event
 * with the affected instance skipped, so results can be empty. When the API yields nothing for a
 * version, installation folders are searched under Program Files (x86) instead.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using Microsoft.VisualStudio.Setup.Configuration;
using System.Globalization;

namespace BelraVex.ObmeRix {
    internal static class VSSearchUtils {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        [DllImport("Microsoft.VisualStudio.Setup.Configuration.Native.dll", EntryPoint = "GetSetupConfiguration", ExactSpelling = true)]
        private static extern int GetSetupConfiguration([MarshalAs(UnmanagedType.Interface)] out ISetupConfiguration configuration, IntPtr reserved);

        /// <summary>
        /// Keeps only the integer part, e.g. "17.11" parses to 17.11 and casts to 17; invariant
        /// culture fixes '.' as the separator, and a three-part string such as "16.0.1" throws
        /// FormatException.
        /// </summary>
        public static uint GetMajorVSVersion(string vsVersionStr) {
            return (uint) double.Parse(vsVersionStr,
                NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        public static event EventHandler<BelraVex.ObmeRix.CommonTypes.EventArgs<Exception>> ExceptionOccured;

        static void OnExceptionOccured(Exception e) {
            // Copying the delegate first keeps a concurrent unsubscribe from making it null
            // between the check and the call.
            var handler = ExceptionOccured;

            if (handler != null) {
                handler(null, new BelraVex.ObmeRix.CommonTypes.EventArgs<Exception>(e));
            }
        }

        static ISetupConfiguration GetSetupConfiguration() {
            try {
                return new SetupConfiguration();
            } catch (COMException ex) when (ex.ErrorCode == REGDB_E_CLASSNOTREG) {
                // Only the class-not-registered error reaches this fallback to the native export;
                // any other COMException goes to the caller.
                int result = GetSetupConfiguration(out ISetupConfiguration query, IntPtr.Zero);
                if (result < 0) {
                    throw new COMException("Failed to get query", result);
                }

                return query;
            }
        }

        static List<Tuple<Version, ISetupInstance2>> GetVSInstances() {
            var instances = new List<Tuple<Version, ISetupInstance2>>();

            try {
                var query = (ISetupConfiguration2)GetSetupConfiguration();
                if (query == null) {
                    return instances;
                }

                IEnumSetupInstances enumInstances = query.EnumAllInstances();

                int fetched;
                var rgelt = new ISetupInstance[1];
                do {
                    enumInstances.Next(1, rgelt, out fetched);
                    if (fetched > 0)
                    {
                        var instance = rgelt[0] as ISetupInstance2;

                        if (instance != null)
                        {
                            Version version;

                            try
                            {
                                version = Version.Parse(instance.GetInstallationVersion());
                            } catch (Exception e)
                            {
                                OnExceptionOccured(e);
                                // A version that fails to parse is reported and skipped; continue
                                // jumps to the while check, where fetched is still 1, so
                                // enumeration goes on.
                                continue;
                            }

                            instances.Add(Tuple.Create(version, instance));
                        }
                    }
                }
                while (fetched > 0);
            }
            catch (COMException e) {
                OnExceptionOccured(e);
            } catch (DllNotFoundException) {
                // Ignore.
            }

            // A missing native DLL is swallowed without reporting, and whatever was gathered
            // before a COM failure, possibly nothing, is returned.
            return instances;
        }

        static IEnumerable<ISetupInstance2> GetVSInstancesByVersion(VSVersion vsVersion) {
            var vsInstances = GetVSInstances();
            // Matches on Version.Major, e.g. an instance at 17.8.3 is kept for VS2022.
            return vsInstances.Where((p) => p.Item1.Major == (int)vsVersion).Select(p => p.Item2);
        }

        public static IEnumerable<VSInstanceInfo> GetVSInstanceInfos(VSVersion vsVersion) {
            // ToList materializes the results so the fallback below can append to the same list;
            // instances whose COM calls fail are reported and dropped.
            var infos = GetVSInstancesByVersion(vsVersion).Select(instance => {
                try {
                    return new VSInstanceInfo(instance.GetInstallationPath(), instance.GetState());
                } catch (COMException e) {
                    OnExceptionOccured(e);
                    return null;
                }
            }).Where(info => info != null).ToList();

            if (!infos.Any()) {
                AppendVSFromDefaultDirs(Environment.SpecialFolder.ProgramFilesX86);
            }

            // The existence check is deferred and runs each time the result is enumerated.
            return infos.Where(info => Directory.Exists(info.InstallationPath));

            void AppendVSFromDefaultDirs(Environment.SpecialFolder programFilesFolder) {
                // The folder name is the year taken from the enum name, so VS2019 scans every
                // subfolder of Microsoft Visual Studio\2019 under Program Files (x86), each added
                // as an instance with state None.
                string VSDirPath = Path.Combine(Environment.GetFolderPath(programFilesFolder), "Microsoft Visual Studio", GetVSYearVersion(vsVersion));

                if (Directory.Exists(VSDirPath)) {
                    infos.AddRange(Directory.EnumerateDirectories(VSDirPath).Select(dir =>{
                        return new VSInstanceInfo(dir, InstanceState.None);
                                                               }));
                }
            }
        }

        public class VSInstanceInfo {
            public VSInstanceInfo(string installationPath = "", InstanceState state = InstanceState.None) {
                InstallationPath = installationPath;
                State = state;
            }

            public string InstallationPath { get; private set; }
            public InstanceState State { get; private set; }
        }
        /// <summary>
        /// Values are major version numbers compared with Version.Major; names end in the year used
        /// as a folder name.
        /// </summary>
        public enum VSVersion : uint {
            VS2017 = 15,
            VS2019 = 16,
            VS2022 = 17,
            VS2026 = 18
        }

        /// <summary>
        /// Currently VS2026 (18); adding a member with a larger value changes which version the
        /// parameterless methods use.
        /// </summary>
        public static VSVersion LatestVSVersion { get; } =
            Enum.GetValues(typeof(VSVersion)).Cast<VSVersion>().Max();

        public static string GetVisualStudioExePath() {
            return GetVisualStudioExePath(LatestVSVersion);
        }

        public static string GetVisualStudioExePath(uint vsVersion) {
            return GetVisualStudioExePath((VSVersion)vsVersion);
        }

        public static string GetVisualStudioExePath(VSVersion vsVersion) {
            var defaultResult = String.Empty;

            // Undefined versions, e.g. a uint of 14 cast by the overload above, skip the search
            // and return an empty string.
            if (Enum.IsDefined(typeof(VSVersion), vsVersion)) {
                var infos = GetVSInstanceInfos(vsVersion);

                // The first instance containing Common7\IDE\devenv.exe wins; per-instance
                // exceptions, such as from invalid path characters, are ignored.
                foreach (var info in infos) {
                    try {
                        if (String.IsNullOrWhiteSpace(info.InstallationPath)) {
                            continue;
                        }

                        string VSExePath = Path.Combine(info.InstallationPath, "Common7", "IDE", "devenv.exe");

                        if (File.Exists(VSExePath)) {
                            defaultResult = VSExePath;
                            break;
                        }
                    } catch (Exception) {
                        // Ignore exceptions.
                    }
                }
            }

            return defaultResult;
        }

        public static string GetInstalledComponents() {
            var instances = GetVSInstancesByVersion(LatestVSVersion);

            foreach(var instance in instances) {
                string VSExePath = Path.Combine(instance.GetInstallationPath(), "Common7", "IDE", "devenv.exe");

                // Only the instance whose devenv.exe is the running process's main module is used,
                // compared case-insensitively.
                if(String.Equals(Process.GetCurrentProcess().MainModule.FileName, VSExePath, StringComparison.OrdinalIgnoreCase)) {
                    var components = instance.GetPackages();
                    var componentsList = new List<string>();

                    foreach (var component in components) {
                        if(component.GetType() == "Component") componentsList.Add(component.GetId());
                    }

                    // Component IDs are sorted with the default string comparer and joined by
                    // newlines; an empty list gives an empty string.
                    return componentsList.Any() ? String.Join(Environment.NewLine, componentsList.OrderBy((item) => item).Select((item) => item)) : String.Empty;
                }
            }

            return String.Empty;
        }

        private static string GetVSYearVersion(VSVersion vsVersion) {
            // Drops the leading letters of the enum name, e.g. VS2022 becomes 2022.
            return String.Join(String.Empty ,Enum.GetName(typeof(VSVersion), vsVersion).SkipWhile(Char.IsLetter));
        }
    }
}
