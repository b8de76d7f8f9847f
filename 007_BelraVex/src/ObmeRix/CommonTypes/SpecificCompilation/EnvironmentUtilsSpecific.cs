/*
 * Finds where the tool is installed, where its executable, diagnostics collector, settings and
 * update source live, reads and writes per-user and machine-level registry values, and probes the
 * host for its OS name, registry write rights, roaming profile folder and a thread count. The
 * install directory is cached in a lock-guarded static field, so the first GetModuleDirectory call
 * fixes the answer for the rest of the process. GetPVSStudioExeStandardPath throws unless
 * GetPVSStudioExePath(settings) has already run, which a static flag records. The product version
 * and recommended thread count are computed once, during static initialization.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Security.Principal;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
	public class EnvironmentUtilsSpecific
	{
		/// <summary>
		/// Command-line analysis util name.
		/// </summary>
		public const string PVSStudioCmdName = "PVS-Studio_Cmd.exe";

		/// <summary>
		/// Filled once at type initialization from GetShortProductCurrentVersion and never
		/// refreshed afterwards.
		/// </summary>
		public static Version ProductVersion { get { return _productVersion; } }

		/// <summary>
		/// Gets short version of product.
		/// </summary>
		/// <returns><para>2-level product version</para></returns>
		private static Version GetShortProductCurrentVersion()
		{
			// Serves as the fallback for every failure below, and is the final value on
			// non-Windows hosts.
			var version = EnvironmentUtils.GetShortCurrentVersion();
			try
			{
				if (EnvironmentUtils.IsWindows)
				{
					// Registry.GetValue returns null when the machine-level key is missing, so new
					// Version(null) throws and the catch returns the fallback. A present key
					// without a "version" value yields the literal default instead, and an
					// unparsable string also ends in the fallback.
					version = new Version((string)Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(), "version", "8.01"));
				}
				return version;
			}
			catch
			{
				return version;
			}
		}

		#region Registry
		/// <summary>
		/// Returns registry string value by given key and value name
		/// </summary>
		/// <param name="key">Registry key inside current software product tree</param>
		/// <param name="value">Name of value that lays by given key</param>
		/// <param name="defRet">Default return value if given value of key doesn't exist</param>
		/// <returns>Registry string value by given key and value name</returns>
		public static string GetRegistryStringValueByKey(string key, string value, string defRet = "")
		{
			// Off Windows the registry is never touched, so callers always get defRet.
			if (!EnvironmentUtils.IsWindows) return defRet;

			var res = Microsoft.Win32.Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath() + "\\" + key, value, defRet);

			// Null comes back when the subkey does not exist; a missing value name inside an
			// existing key already yields defRet from GetValue.
			return res == null ? defRet : res.ToString();
		}

		public static void SetUserVariable(string key, string value)
		{
			Registry.SetValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, value);
		}

		public static string GetUserVariable(string key)
		{
			// The "as string" cast means a stored non-string value, such as a DWORD, reads as
			// null, just like an absent one.
			return Registry.GetValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, null) as string;
		}

		private static object GetOrCreateRegistryValue(string key, string valueName, object defaultValue)
		{
			object value;
			// GetValue returns defaultValue when only the value name is missing, and null only
			// when the key itself is missing. So SetValue below runs just in the second case,
			// creating the key together with the value.
			value = Registry.GetValue(key, valueName, defaultValue);
			if (value == null)
			{
				Registry.SetValue(key, valueName, defaultValue);
				return defaultValue;
			}

			return value;
		}

		public static int GetUserIntVariable(string key)
		{
			int res = 0;
			// Goes through ToString so DWORD and string registry values both parse; on a parse
			// failure TryParse leaves res at 0.
			int.TryParse(GetOrCreateRegistryValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, 0).ToString(), out res);
			return res;
		}

		public static bool GetUserBoolVariable(string key)
		{
			// Only a stored 1 counts as true; for example 0, 2 or an unparsable string all give
			// false.
			return GetUserIntVariable(key) == 1;
		}
		#endregion

		/// <summary>
		/// Not-abstract implementation of expression for getting directory for currently working PVS-Studio`s module.
		/// </summary>
		/// <param name="applicationSettings">Specific for VisualStudio version of module settings.</param>
		public static string GetModuleDirectory(ApplicationSettings applicationSettings = null)
		{
			// The lock makes concurrent first callers agree on one cached path. After that, any
			// applicationSettings passed in are ignored.
			lock (_moduleDirectoryLocker)
			{
				if (!string.IsNullOrEmpty(_modulePath))
					return _modulePath;

				string parentDir;
				if (EnvironmentUtils.IsLinux)
				{
					parentDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				}
				else if (EnvironmentUtils.IsOSX)
				{
					parentDir = "/usr/local/share";
				}
				else
				{
					// Every host other than Linux or macOS, in practice Windows, gets the 32-bit
					// Program Files folder as the default parent.
					parentDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
				}
				var pvsStudioPath = Path.Combine(parentDir, _moduleDirectoryName);
				try
				{
					var installPath = string.Empty;
					
					// The lookup order is: the settings' InstallDir, then the registry InstallDir
					// (defaulting to the standard path), then a PATH scan, then the fallback
					// below.
					if (applicationSettings != null && !string.IsNullOrWhiteSpace(applicationSettings.InstallDir))
					{
						installPath = applicationSettings.InstallDir;
					}
					else
					{
						// A missing machine key makes this null. Directory.Exists(null) is false,
						// so the flow continues to the PATH scan and finally to pvsStudioPath.
						installPath = (string)Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(), "InstallDir", pvsStudioPath);
					}

					if (Directory.Exists(installPath))
					{
						_modulePath = installPath;
						return _modulePath;
					}

					var envPath = Environment.GetEnvironmentVariable("PATH");
					if (!Directory.Exists(installPath) && envPath != null)
					{
						// PATH is split on ';', the Windows separator. A PATH entry is accepted
						// when it contains the x64 executable, and the entry itself becomes the
						// module directory.
						foreach (var path in envPath.Split(';'))
						{
							if (File.Exists(Path.Combine(path, "x64", "PVS-Studio.exe")))
							{
								_modulePath = path;
								return _modulePath;
							}
						}
					}

					// When nothing exists on disk, a non-empty install path is still cached, even
					// though it does not exist.
					_modulePath = String.IsNullOrEmpty(installPath) ? pvsStudioPath : installPath;
					return _modulePath;
				}
				catch (Exception)
				{
					// Any exception, for example a registry access failure, caches the
					// platform-standard path rather than rethrowing.
					_modulePath = pvsStudioPath;
					return pvsStudioPath;
				}
			}
		}

		public static string GetPVSStudioExePath(ApplicationSettings applicationSettings)
		{
			// Records that the settings-aware lookup has run, which GetPVSStudioExeStandardPath
			// checks before it trusts the cached directory.
			_getPVSStudioExePathWithApplicationSettingsArgumentMethodCalled = true;
			var arch = "x64";

			return GetModuleDirectory(applicationSettings) + Path.DirectorySeparatorChar + arch + Path.DirectorySeparatorChar + "PVS-Studio.exe";
		}

		public static string GetPVSStudioPathOnMac()
		{
			string[] possiblePaths = new string[]
			{
				"/usr/local/bin/pvs-studio", // Homebrew for Intel
				"/opt/homebrew/bin/pvs-studio", // Homebrew for Apple Silicon
			};

			// First throws InvalidOperationException when neither path exists; the Intel location
			// wins when both do.
			return possiblePaths.First(path => File.Exists(path));
		}

		public static string GetPVSStudioExeStandardPath()
		{
			// The flag only proves that the settings overload was called once. The directory
			// returned below is whatever the first GetModuleDirectory call cached.
			if (!_getPVSStudioExePathWithApplicationSettingsArgumentMethodCalled)
			{
				var methodName1 = $"{nameof(EnvironmentUtils)}.{nameof(GetPVSStudioExePath)}({nameof(ApplicationSettings)})";
				var methodName2 = $"{nameof(EnvironmentUtils)}.{nameof(GetPVSStudioExeStandardPath)}";
				throw new Exception($"Method {methodName1} was not called before the current method {methodName2} was called.");
			}

			return Path.Combine(GetModuleDirectory(), "x64", "PVS-Studio.exe");
		}

		public static string GetDiagCollectorPath()
		{
			if (EnvironmentUtils.IsWindows)
			{
				// On Windows the collector sits beside the install directory; on Linux a bare name
				// is returned, so it is resolved through PATH. On macOS it is taken from the
				// folder of the installed binary.
				return Path.Combine(GetModuleDirectory(), "pvs-diag-collector.exe");
			}
			if (EnvironmentUtils.IsLinux)
			{
				return "pvs-diag-collector";
			}

			return Path.Combine(Path.GetDirectoryName(GetPVSStudioPathOnMac()), "pvs-diag-collector");
		}

		private static readonly Uri DefaultUpdateUrl = new Uri("https://updates.example/version.xml");
		public static Uri GetUpdateUri()
		{
			var defaultUrl = DefaultUpdateUrl;
			var url = string.Empty;
			try
			{
				// A machine-level UpdateUrl value overrides the built-in address. Only a malformed
				// URI is wrapped with the offending string in the message; other exceptions
				// propagate unchanged.
				url = (string)Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(),
					"UpdateUrl", defaultUrl.ToString());
				return new Uri(url);
			}
			catch (UriFormatException)
			{
				throw new Exception(
					"Error was encountered while checking for updates on the custom update server. Consider inspecting " +
					"the custom update server URL: " + url);
			}
		}

		/// <summary>
		/// Gets name of operation system.
		/// </summary>
		/// <returns><para>Pseudo-complete name of OS, or version string, if OS identification wasn't complete</para></returns>
		public static string GetOSName()
		{
			var osVer = Environment.OSVersion;

			var os = string.Format("Unidentified ({0})", osVer.VersionString);
			// Lower-casing ProductName makes the "server" test case-insensitive, and both ??
			// guards turn a missing key or a non-string value into false.
			var isSrv = ((Registry.GetValue(
					"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", string.Empty) ??
						String.Empty) as String
				?? String.Empty)
				.ToLower().Contains("server");

			// Unmatched versions, such as 6.4, keep the "Unidentified (...)" text. Every 10.x maps
			// to Windows 10 or Server 2016 regardless of build. Example: major 6, minor 1 with
			// ProductName "Windows Server 2008 R2 Standard" gives "Windows Server 2008 R2".
			switch (osVer.Version.Major)
			{
				case 3:
					os = "Windows NT 3.51";
					break;
				case 4:
					os = "Windows NT 4.0";
					break;
				case 5:
					switch (osVer.Version.Minor)
					{
						case 0:
							os = "Windows 2000";
							break;
						case 1:
							os = "Windows XP";
							break;
						case 2:
							os = "Windows 2003";
							break;
					}
					break;
				case 6:
					switch (osVer.Version.Minor)
					{
						case 0:
							os = isSrv ? "Windows Server 2008" : "Windows Vista";
							break;
						case 1:
							os = isSrv ? "Windows Server 2008 R2" : "Windows 7";
							break;
						case 2:
							os = isSrv ? "Windows Server 2012" : "Windows 8";
							break;
						case 3:
							os = isSrv ? "Windows Server 2012 R2" : "Windows 8.1";
							break;
					}
					break;
				case 10:
					os = isSrv ? "Windows Server 2016" : "Windows 10";
					break;
			}

			return os;
		}

		/// <summary>
		/// Check for rights for write in registry key 'Image File Execution Options'.
		/// </summary>
		public static bool HasIfeoWriteRights()
		{
			const string keyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options";
			// The key is opened read-only; only its ACL is inspected, so no write is attempted.
			var key = Registry.LocalMachine.OpenSubKey(keyName);
			return RegistryKeyHasRights(key, RegistryRights.WriteKey);
		}

		/// <summary>
		/// Detect by registry key permissions whether it is possible to work with key.
		/// </summary>
		/// <param name="key">Registry key.</param>
		/// <param name="rights">Given permission.</param>
		/// <returns>True, if registry key has been given permission. False, if not.</returns>
		public static bool RegistryKeyHasRights(RegistryKey key, RegistryRights rights)
		{
			var acl = key.GetAccessControl();
			var identity = WindowsIdentity.GetCurrent();

			// Walks explicit and inherited rules with identities translated to account names, so
			// they can be compared with identity.Name and with each group translated the same way.
			foreach (RegistryAccessRule rule in acl.GetAccessRules(true, true, typeof(NTAccount)))
			{
				bool foundRoleForGroup = identity.Groups.Any(group => new SecurityIdentifier(group.Value).Translate(typeof(NTAccount)).Value == rule.IdentityReference.Value);
				// HasFlag needs every bit of rights to be present in one rule; partial rights
				// spread across several rules do not add up.
				bool hasRightsInRule = rule.RegistryRights.HasFlag(rights);
				bool ruleForCurrentIdentity = rule.IdentityReference.Value == identity.Name;
				if (hasRightsInRule && (ruleForCurrentIdentity || foundRoleForGroup))
				{
					return true;
				}
			}
			return false;
		}

		public static string GetAppDataFolder()
		{

			// check impersonation data first
			var appData = GetUserAppDataDir(Process.GetCurrentProcess().Handle);
			// The token-derived folder wins only when it exists and passes the access check;
			// otherwise the platform's standard per-user config folder is used.
			if (!String.IsNullOrEmpty(appData) && Directory.Exists(appData) &&
				EnvironmentUtils.CheckDirectoryAccess(appData))
				return appData;
			if (EnvironmentUtils.IsUnix)
			{
				return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
					".config"
				);
			}
			else
			{
				return Environment.GetFolderPath(
					Environment.SpecialFolder.ApplicationData
				);
			}
		}

		public static string GetUserAppDataDir(IntPtr hProcess)
		{
			IntPtr hToken;

			if (!EnvironmentUtils.OpenProcessToken(hProcess, EnvironmentUtils.TOKEN_READ, out hToken))
				return string.Empty;

			UInt32 tokenInformationLength = 0;

			// The first call passes no buffer and only fills tokenInformationLength with the
			// required size. The second call uses a buffer of exactly that size.
			EnvironmentUtils.GetTokenInformation(hToken, EnvironmentUtils.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero,
				tokenInformationLength, ref tokenInformationLength);
			var pTokenInformation = Marshal.AllocHGlobal((Int32)tokenInformationLength);
			var success = EnvironmentUtils.GetTokenInformation(
				hToken,
				EnvironmentUtils.TOKEN_INFORMATION_CLASS.TokenUser,
				pTokenInformation,
				tokenInformationLength,
				ref tokenInformationLength);

			var result = string.Empty;
			if (success)
			{
				var tokenUser = (EnvironmentUtils.TOKEN_USER)Marshal.PtrToStructure(
					pTokenInformation, typeof(EnvironmentUtils.TOKEN_USER));
				string sidString;
				// The string SID keys the ProfileList entry whose ProfileImagePath is the user's
				// profile root; AppData\Roaming is appended to it.
				EnvironmentUtils.ConvertSidToStringSid(tokenUser.User.Sid, out sidString);
				if (!string.IsNullOrEmpty(sidString))
				{
					result = Path.Combine(
						Registry.GetValue(
							string.Format(
								@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}",
								sidString),
							"ProfileImagePath",
							null).ToString(),
						@"AppData\Roaming");
				}
			}

			// The unmanaged buffer is freed whether or not the second GetTokenInformation call
			// succeeded.
			Marshal.FreeHGlobal(pTokenInformation);
			return result;
		}
		
		/// <summary>
		/// Resolved once, relative to the folder of the executing assembly, not the module
		/// directory.
		/// </summary>
		public static readonly string DummyMSBuildPath = Path.Combine(
			Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
			EnvironmentUtils.BuildToolsFolder, "MSBuild.exe"
		);

		private static uint GetRecommendedThreadsCount()
		{
			ulong totalMemory = 0;

			// Any failure in the memory probes is swallowed and leaves totalMemory at 0, which the
			// final Max turns into one thread.
			try
			{
				// Get total memory (in GB)
				if (EnvironmentUtils.IsWindows)
				{
					string query = "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem";
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
					foreach (ManagementObject obj in searcher.Get())
					{
						var memBytes = ulong.Parse(obj["TotalPhysicalMemory"].ToString());
						totalMemory += memBytes;
					}
					// Integer division truncates: 17,000,000,000 bytes gives 15 GB.
					totalMemory = totalMemory / 1024 / 1024 / 1024; // Bytes to GB
				}
				else if (EnvironmentUtils.IsLinux)
				{
					string[] lines = File.ReadAllLines("/proc/meminfo");
					Regex memRegex = new Regex(@"MemTotal:\s*(\d+)");
					foreach (string line in lines)
					{
						Match m = memRegex.Match(line);
						if (m.Success)
						{
							// MemTotal is reported in kB: 16,384,000 kB / 1024 / 1024 gives 15 GB
							// after truncation.
							totalMemory = ulong.Parse(m.Groups[1].Value) / 1024 / 1024; // KB to MB to GB
							break;
						}
					}
				}
				else if (EnvironmentUtils.IsOSX)
				{
					string output;
					var info = new ProcessStartInfo
					{
						FileName = "sysctl",
						Arguments = "-n hw.memsize",
						CreateNoWindow = true,
						RedirectStandardOutput = true,
						UseShellExecute = false
					};

					using (var process = new Process { StartInfo = info })
					{
						process.Start();
						output = process.StandardOutput.ReadToEnd().Trim();
						process.WaitForExit();
					}

					// sysctl prints the byte count alone; a non-numeric output throws and falls
					// into the catch.
					var memBytes = ulong.Parse(output);
					totalMemory = memBytes / 1024 / 1024 / 1024; // Bytes to GB
				}
			}
			catch
			{
			}

			// Compute recommended thread count
			var memoryConstraint = totalMemory / 2;
			var cpuConstraint = (ulong)Environment.ProcessorCount;

			// One thread is allowed per 2 GB and per logical CPU, whichever is smaller. Example:
			// 15 GB and 8 CPUs gives min(8, 7) = 7; 3 GB gives 1.
			var recommendedThreads = Math.Min(cpuConstraint, memoryConstraint);
			return (uint)Math.Max(1, recommendedThreads);
		}

		public static string GetCurrentUserPVSDataFolder()
		{
			// This per-user folder is the parent of Settings.xml and of the global .pvsconfig
			// files.
			return GetAppDataFolder() + Path.DirectorySeparatorChar + EnvironmentUtils.GetAppName();
		}

		public static string GetDefaultSettingsPath()
		{
			return GetCurrentUserPVSDataFolder() + Path.DirectorySeparatorChar + "Settings.xml";
		}

		/// <summary>
		/// Static fields initialize in textual order; none of these initializers reads a field
		/// declared after it.
		/// </summary>
		private static Version _productVersion = GetShortProductCurrentVersion();
		
		private static object _moduleDirectoryLocker = new object();
		private static string _modulePath = string.Empty;
		private static bool _getPVSStudioExePathWithApplicationSettingsArgumentMethodCalled = false;
		private static readonly string _moduleDirectoryName = EnvironmentUtils.IsUnix ? "pvs-studio-dotnet" : "PVS-Studio";

		public static uint RecommendedThreadCount = GetRecommendedThreadsCount();
	}
}
