/*
 * Finds Visual Studio 2017 and later installations through the Setup Configuration API and derives
 * devenv.exe paths and component lists from them. GetSetupConfiguration obtains the query object,
 * GetVSInstances enumerates instances with parsed versions, GetVSInstancesByVersion filters them
 * by major version, and GetVSInstanceInfos turns them into path and state pairs, falling back to
 * subfolders of the default install folder. Most COM and parse failures are passed to
 * ExceptionOccured subscribers instead of being thrown, so callers mostly see empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Setup.Configuration;


namespace BelraVex.ObmeRix
{
    internal static class VSSearchUtils
    {
        /// <summary>
        /// HRESULT for an unregistered COM class; the catch filter below falls back to the native
        /// export only on this code or on PlatformNotSupportedException, and other errors
        /// propagate.
        /// </summary>
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        #region defining windows API methods and structures ( for GetSetupConfiguration call after VS2015 )
        /// <summary>
        /// Native export that returns an HRESULT, where a negative value means failure.
        /// </summary>
        [DllImport("Microsoft.VisualStudio.Setup.Configuration.Native.dll",
            ExactSpelling = true)]
        static private extern int GetSetupConfiguration(
            [MarshalAs(UnmanagedType.Interface)]out ISetupConfiguration configuration,
            IntPtr reserved
            );
        #endregion defining windows API methods and structures ( for GetSetupConfiguration call after VS2015 )


        /// <summary>
        /// Keeps only the integer part: "15.9" parses to 15.9 and casts to 15. Only a decimal point
        /// is allowed, so a sign, spaces or a second point such as "16.4.2" raise FormatException.
        /// </summary>
        public static uint GetMajorVSVersion(string vsVersionStr)
        {
            return (uint)(double.Parse(vsVersionStr, System.Globalization.NumberStyles.AllowDecimalPoint
                                       , System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Receives exceptions the lookups swallow; the sender is always null because the class is
        /// static, and with no subscribers they are dropped.
        /// </summary>
        public static event EventHandler<CommonTypes.EventArgs<Exception>> ExceptionOccured;
        static private void OnExceptionOccured(Exception e)
        {
            ExceptionOccured?.Invoke(null, new CommonTypes.EventArgs<Exception>(e));
        }

        /// <summary>
        /// Tries the registered COM class first, then the exported native function (also where the
        /// platform has no COM). A failing HRESULT from that export is rethrown as a COMException.
        /// </summary>
        private static ISetupConfiguration GetSetupConfiguration()
        {
            try
            {
                // query for SetupConfiguration CoClass of VS 2017, SetupConfiguration, SetupConfiguration2 and beyond returned the same CoClass
                return (SetupConfiguration)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D")));
            }
            catch (Exception ex) when ((ex as COMException)?.ErrorCode == REGDB_E_CLASSNOTREG || ex is PlatformNotSupportedException)
            {
                // if not found try to load Microsoft.VisualStudio.Setup.Configuration.Native.dll and call GetSetupConfiguration()
                ISetupConfiguration setupConfiguration;
                int result = GetSetupConfiguration(out setupConfiguration, IntPtr.Zero);
                if (result < 0)
                {
                    // The negative HRESULT is rethrown so GetVSInstances reports it through
                    // ExceptionOccured and returns an empty list.
                    throw new COMException("Failed to get query", result);
                }

                return setupConfiguration;
            }
        }


        public class VSInstanceInfo
        {
            public VSInstanceInfo(string installationPath = "", InstanceState state = InstanceState.None)
            {
                InstallationPath = installationPath;
                State = state;
            }


            public string InstallationPath { get; private set; }

            public InstanceState State { get; private set; }
        }

        /// <summary>
        /// Returns one (version, instance) pair per enumerated instance that implements
        /// ISetupInstance2 and has a parsable version; a COMException is reported and a missing
        /// native DLL is ignored silently, both keeping whatever was collected so far.
        /// </summary>
        private static List<Tuple<Version, ISetupInstance2>> GetVSInstances()
        {
            List<Tuple<Version, ISetupInstance2>> setupInfos = new List<Tuple<Version, ISetupInstance2>>();
            try
            {
                ISetupConfiguration2 queryInterface = (ISetupConfiguration2)GetSetupConfiguration();
                if (queryInterface == null)
                {
                    return setupInfos;
                }

                IEnumSetupInstances enumInstances = queryInterface.EnumAllInstances();
                int fetched;
                // One-element buffer: Next fetches one instance per call and sets fetched to 0
                // when the enumeration is exhausted, which ends the loop.
                ISetupInstance[] instances = new ISetupInstance[1];
                do
                {
                    enumInstances.Next(1, instances, out fetched);
                    if (fetched > 0)
                        if (instances[0] is ISetupInstance2 instance)
                        {
                            Version instanceVersion;
                            try
                            {
                                instanceVersion = Version.Parse(instance.GetInstallationVersion());
                            }
                            catch (Exception e)
                            {
                                OnExceptionOccured(e);
                                // Inside a do-while, continue jumps to the condition; fetched is
                                // still 1, so enumeration goes on and only this instance is
                                // skipped.
                                continue;
                            }


                            setupInfos.Add(Tuple.Create(instanceVersion, instance));
                        }
                }
                while (fetched > 0);
            }
            catch (COMException e)
            {
                OnExceptionOccured(e);
            }
            catch (DllNotFoundException)
            {

            }

            return setupInfos;
        }

        public enum VSVersion : uint { VS2017 = 15, VS2019 = 16, VS2022 = 17 };

        private static IEnumerable<ISetupInstance2> GetVSInstancesByVersion(VSVersion vsVersion)
        {
            // Matches on the major version only, so an installation version of 16.11 maps to
            // VS2019.
            return GetVSInstances().Where((p) => p.Item1.Major == (int)vsVersion).Select((p) => p.Item2);
        }

        public static IEnumerable<VSInstanceInfo> GetVSInstanceInfos(VSVersion vsVersion)
        {
            // An instance whose path or state query throws COMException is reported, becomes null
            // and is removed by the Where below.
            var infos = GetVSInstancesByVersion(vsVersion).Select(instance =>
                                         {
                                             try
                                             {
                                                 return new VSInstanceInfo(instance.GetInstallationPath()
                                                                           , instance.GetState());
                                             }
                                             catch (COMException comException)
                                             {
                                                 OnExceptionOccured(comException);
                                                 return null;
                                             }
                                         })
                                         .Where(info => info != null).ToList();

            // Used only when the setup API yields nothing usable; it adds every subfolder of the
            // default folder for this version.
            if (!infos.Any())
            {
                AppendVSFromDefaultDirs(Environment.SpecialFolder.ProgramFilesX86);
            }

            // The existence check is deferred and runs when the caller enumerates the result.
            return infos.Where(info => Directory.Exists(info.InstallationPath));

            void AppendVSFromDefaultDirs(Environment.SpecialFolder programFilesFolder)
            {
                // For VS2019 this is the Microsoft Visual Studio\2019 folder under Program Files
                // (x86).
                var standardInstancePath = Path.Combine(Environment.GetFolderPath(programFilesFolder)
                                                        , "Microsoft Visual Studio", GetVSYearVersion(vsVersion));

                if (Directory.Exists(standardInstancePath))
                {
                    // Each subfolder counts as an instance with state None; nothing here checks
                    // that it holds Visual Studio.
                    infos.AddRange(Directory.EnumerateDirectories(standardInstancePath).Select(
                                                                                               dir => new VSInstanceInfo(dir, InstanceState.None)
                                                                                              ));
                }
            }
        }

        public static string GetVisualStudioExePath()
        {
            return GetVisualStudioExePath(LatestVSVersion);
        }

        public static string GetVisualStudioExePath(uint vsVersion)
        {
            return GetVisualStudioExePath((VSVersion)vsVersion);
        }

        public static string GetVisualStudioExePath(VSVersion vsVersion)
        {
            var retPath = string.Empty;

            // Versions outside the enum, such as 14 passed through the uint overload, give an
            // empty string without querying anything.
            if (Enum.IsDefined(typeof(VSVersion), (uint)vsVersion))
            {
                foreach (var instanceInfo in GetVSInstanceInfos(vsVersion))
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(instanceInfo.InstallationPath))
                        {
                            continue;
                        }
                        var path = Path.Combine(instanceInfo.InstallationPath, "Common7", "IDE", "devenv.exe");
                        if (File.Exists(path))
                        {
                            retPath = path;
                            // The first instance with an existing devenv.exe wins, in the order
                            // the setup API or the directory enumeration returned them.
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retPath;
        }

        /// <summary>
        /// Returns the sorted, newline-separated IDs of packages of type Component for the
        /// latest-version instance whose devenv.exe is the current process's main module, compared
        /// case-insensitively; returns an empty string when no instance matches or it has no
        /// components.
        /// </summary>
        public static string GetInstalledComponents()
        {
            foreach (var instanceInfo in GetVSInstancesByVersion(LatestVSVersion))
            {
                var path = Path.Combine(instanceInfo.GetInstallationPath(), "Common7", "IDE", "devenv.exe");
                // Find VS installation with current VSPackage
                if (string.Equals(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName
                                  , path, StringComparison.OrdinalIgnoreCase))
                {
                    // Use gotten instance info for fetching installed components
                    var installedPackages = instanceInfo.GetPackages();

                    var installedComponents = new List<string>();
                    foreach (var package in installedPackages)
                    {
                        if (package.GetType() == "Component")
                        {
                            installedComponents.Add(package.GetId());
                        }
                    }

                    return installedComponents.Any()
                           ? string.Join(Environment.NewLine, installedComponents.OrderBy(item => item)
                                                     .Select(item => item))
                           : string.Empty;
                }
            }

            return string.Empty;
        }

        private static string GetVSYearVersion(VSVersion vsVersion)
        {
            // Drops the leading letters of the enum name, so VS2022 gives "2022".
            return String.Join(string.Empty, Enum.GetName(typeof(VSVersion), vsVersion).SkipWhile(Char.IsLetter));
        }

        /// <summary>
        /// Computed once at type initialization as the largest enum value, VS2022 (17); adding a
        /// higher member changes every caller that relies on this default.
        /// </summary>
        public static VSVersion LatestVSVersion { get; } = Enum.GetValues(typeof(VSVersion)).Cast<VSVersion>().Max();
    }
}
