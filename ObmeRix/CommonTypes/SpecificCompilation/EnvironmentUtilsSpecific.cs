/*
 * Answers install- and platform-dependent questions: where the product is installed, what the
 * registry holds under the product's keys, where the user's data and settings live, and how many
 * analysis threads fit the machine. GetModuleDirectory resolves the install directory once under a
 * lock and caches it, so the first caller decides whether ApplicationSettings takes part.
 * GetEVBENORStudioExePath must run before GetEVBENORStudioExeStandardPath, which otherwise throws.
 * The data folder comes from the process token's profile entry in the registry, or else from the
 * standard folders, and the settings path is built on it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
	public class EnvironmentUtilsSpecific
	{
		public const string EVBENORStudioCmdName = @"EVBENOR-Studio_Cmd.exe";

		private static object _moduleDirectoryLocker = new object();
		/// <summary>
		/// The cache GetModuleDirectory fills; an empty string means not resolved yet, and
		/// _moduleDirectoryLocker guards both the check and the fill.
		/// </summary>
		private static string _modulePath = string.Empty;
		private static readonly string _moduleDirectoryName = EnvironmentUtils.IsUnix ? "evbenor-studio-dotnet" : "EVBENOR-Studio";

		/// <summary>
		/// Built once from the executing assembly's folder, so it points into the BuildTools folder
		/// beside this library wherever the program is started from.
		/// </summary>
		public static readonly string DummyMSBuildPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
			EnvironmentUtils.BuildToolsFolder,
			"MSBuild.exe");

		/// <summary>
		/// Gets the version of the product
		/// </summary>
		public static Version ProductVersion
		{
			get
			{
				return _productVersion;
			}
		}

		/// <summary>
		/// Computed once during static initialization; ProductVersion only returns this value.
		/// </summary>
		private static Version _productVersion = GetShortProductCurrentVersion();

		/// <summary>
		/// Set by GetEVBENORStudioExePath; GetEVBENORStudioExeStandardPath refuses to run until it
		/// is true.
		/// </summary>
		private static bool _getEVBENORStudioExePathWithApplicationSettingsArgumentMethodCalled = false;

		private static Version GetShortProductCurrentVersion()
		{
			// The assembly's major.minor is kept off Windows and whenever the registry read or the
			// version parse throws.
			var shortCurrentVersion = EnvironmentUtils.GetShortCurrentVersion();
			try
			{
				// First we try to get the full version number from the registry
				if (EnvironmentUtils.IsWindows)
				{
					// Registry.GetValue gives "8.01" when the value is missing under an existing
					// key and null when the key is missing; new Version throws on null or
					// unparsable text, which the catch turns into the assembly version.
					shortCurrentVersion = new Version((string) Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(), @"version", "8.01"));
				}
				return shortCurrentVersion;
			}
			// ..if we are still here then there was either an exception or version is not specified
			catch
			{
				return shortCurrentVersion;
			}

		}

		#region Cross-platform helpers

		/// <summary>
		/// Retrieves the value of specified key and value from the machine-level registry
		/// </summary>
		/// <param name="key">The key that should be retrieved</param>
		/// <param name="value">The value that should be retrieved</param>
		/// <param name="defRet">The value that should be returned if requested value is not available</param>
		/// <returns></returns>
		public static string GetRegistryStringValueByKey(string key, string value, string defRet = "")
		{
			// Trying to get requested value from the registry
			if (EnvironmentUtils.IsWindows)
			{
				// Registry.GetValue yields null when the key does not exist, so null is mapped
				// back to defRet; other value kinds become text through ToString.
				var res = Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath() + "\\" + key, value, defRet);
				// If we are here, then value could still be unavailable
				return res == null ? defRet : res.ToString();
			}

			return defRet;
		}

		public static void SetUserVariable(string key, string value)
		{
			Registry.SetValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, value);
		}

		public static string GetUserVariable(string key)
		{
			// A missing value, or one stored as a non-string kind such as a DWORD, gives null.
			var val = Registry.GetValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, null);
			return val as string;
		}

		/// <summary>
		/// When Registry.GetValue returns null because the key does not exist, defaultValue is
		/// written there and returned, so later reads find it; a value missing under an existing
		/// key returns defaultValue without writing.
		/// </summary>
		private static object GetOrCreateRegistryValue(string key, string valueName, object defaultValue)
		{
			var val = Registry.GetValue(key, valueName, defaultValue);
			if (val == null)
			{
				Registry.SetValue(key, valueName, defaultValue);
				return defaultValue;
			}
			return val;
		}

		public static int GetUserIntVariable(string key)
		{
			int res = 0;
			// The value is read as text and parsed; text that is not an integer gives 0, and a
			// missing key is created holding 0.
			int.TryParse(GetOrCreateRegistryValue(EnvironmentUtils.GetUserLevelRegistryPath(), key, (int)0).ToString(), out res);
			return res;
		}

		public static bool GetUserBoolVariable(string key)
		{
			// Only a stored 1 counts as true; 0, any other number or unparsable text is false.
			return GetUserIntVariable(key) == 1;
		}

		/// <summary>
		/// Sources in order: the cached path, InstallDir from applicationSettings, InstallDir from
		/// the machine-level registry with the platform default as fallback, then a PATH entry
		/// holding x64\EVBENOR-Studio.exe. Whatever is returned is cached, so applicationSettings
		/// matters only on the first call.
		/// </summary>
		public static string GetModuleDirectory(ApplicationSettings applicationSettings = null)
		{
			lock (_moduleDirectoryLocker)
			{
				if (!string.IsNullOrEmpty(_modulePath))
				{
					return _modulePath;
				}

				// Default base folder: common application data on Linux, /usr/local/share on
				// macOS, the 32-bit Program Files folder on Windows.
				string programFilesPath;
				if (EnvironmentUtils.IsLinux)
				{
					programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				}
				else if (EnvironmentUtils.IsOSX)
				{
					programFilesPath = "/usr/local/share";
				}
				else
				{
					programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
				}

				string defaultInstallDir = Path.Combine(programFilesPath, _moduleDirectoryName);

				try
				{
					string moduleDir = string.Empty;
					if (applicationSettings != null &&
						!string.IsNullOrWhiteSpace(applicationSettings.InstallDir))
					{
						moduleDir = applicationSettings.InstallDir;
					}
					else
					{
						// The default is returned when the value is missing under an existing key;
						// if the read throws, the catch below caches the default install
						// directory.
						moduleDir = (string)Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(), @"InstallDir", defaultInstallDir);
					}
					if (Directory.Exists(moduleDir))
					{
						_modulePath = moduleDir;
						return _modulePath;
					}
					// Last change: if the run is from product's folder, we could get the path in this way because it should be added to PATH
					string[] environmentPaths = Environment.GetEnvironmentVariable("PATH")?.Split(';');
					if (!Directory.Exists(moduleDir) && environmentPaths != null)
					{

						foreach (string path in environmentPaths)
						{
							if (File.Exists(Path.Combine(path, "x64", "EVBENOR-Studio.exe")))
							{
								_modulePath = path;
								return _modulePath;
							}
						}
					}
					// With no match, a non-empty configured path is cached even though its
					// directory was not found; an empty one gives the default location.
					_modulePath = string.IsNullOrEmpty(moduleDir) ? defaultInstallDir : moduleDir;
					return _modulePath;
				}
				catch (Exception)
				{
				}
				// Any exception from the lookups leaves the default install directory as the
				// cached result.
				_modulePath = defaultInstallDir;
				return defaultInstallDir;
			}
		}

		public static string GetEVBENORStudioExePath(ApplicationSettings applicationSettings)
		{
			// This flag allows GetEVBENORStudioExeStandardPath to run, so it has to be set before
			// the module directory is cached.
			_getEVBENORStudioExePathWithApplicationSettingsArgumentMethodCalled = true;

			// Joined by hand with the platform separator: the module directory, then x64, then
			// EVBENOR-Studio.exe.
			var EVBENORStudioExePath = GetModuleDirectory(applicationSettings) +
				Path.DirectorySeparatorChar +
				"x64" +
				Path.DirectorySeparatorChar +
				"EVBENOR-Studio.exe";
			return EVBENORStudioExePath;
		}

		public static string GetEVBENORStudioPathOnMac()
		{
			string[] possibleExecPaths = new string[] { "/usr/local/bin/evbenor-studio", "/opt/homebrew/bin/evbenor-studio" };

			// First throws InvalidOperationException when neither candidate exists; /usr/local/bin
			// is tried before /opt/homebrew/bin.
			var possibleExecPath = possibleExecPaths.First(File.Exists);
			return possibleExecPath;
		}

		public static string GetEVBENORStudioExeStandardPath()
		{
			// Guards the call order, because GetModuleDirectory() below passes no settings and
			// relies on the directory cached by the earlier call.
			if (_getEVBENORStudioExePathWithApplicationSettingsArgumentMethodCalled == false)
			{
				var callMethod = nameof(EnvironmentUtils) + "." + nameof(GetEVBENORStudioExePath) + "(ApplicationSettings)";
				var thisMethod = nameof(EnvironmentUtils) + "." + nameof(GetEVBENORStudioExeStandardPath);
				throw new Exception("Method " + callMethod + " was not called before the current method " + thisMethod + " was called.");
			}
			var EVBENORStudioExePath = Path.Combine(GetModuleDirectory(), "x64", "EVBENOR-Studio.exe");
			return EVBENORStudioExePath;
		}

		public static string GetDiagCollectorPath()
		{
			// On Windows the collector sits in the module directory, on Linux only its bare name
			// is returned, and on macOS it sits beside the product executable, whose lookup throws
			// when that executable is absent.
			if (EnvironmentUtils.IsWindows)
			{
				string path = Path.Combine(GetModuleDirectory(), "evbenor-diag-collector.exe");
				return path;
			}
			else if (EnvironmentUtils.IsLinux)
			{
				return "evbenor-diag-collector";
			}
			else
			{
				var path = GetEVBENORStudioPathOnMac();
				return Path.Combine(Path.GetDirectoryName(path), "evbenor-diag-collector");
			}
		}

		#endregion

		#region Windows-only helpers

		private static readonly Uri DefaultUpdateUrl = new Uri("https://updates.example/version.xml");

		public static Uri GetUpdateUri()
		{
			Uri updateUri = DefaultUpdateUrl;

			string customURL = string.Empty;
			try
			{
				// A custom UpdateUrl in the machine-level registry overrides the default; when the
				// value is missing under the key, the default's text is read back and parsed
				// again.
				customURL = (string)Registry.GetValue(EnvironmentUtils.GetMachineLevelRegistryPath(), @"UpdateUrl", updateUri.ToString());
				return new Uri(customURL);
			}
			catch (UriFormatException) // There could be exceptions when converting result to string or Uri, should be handled
			{
				// Only a malformed URI is rewrapped, with the offending text kept in the message.
				throw new Exception("Error was encountered while checking for updates on the custom update server. "
					+ "Consider inspecting the custom update server URL: " + customURL);
			}
		}

		/// <summary>
		///   Gets the name of the operating system running on this computer.
		/// </summary>
		/// <returns>The name of the operating system running on this computer.</returns>
		public static string GetOSName()
		{
			OperatingSystem os = Environment.OSVersion;
			// Kept when the major or minor number matches none of the cases below.
			string osName = String.Format("Unidentified ({0})", os.VersionString);

			string registryProductName = Registry.GetValue(
				"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
				"ProductName",
				string.Empty) as string ?? string.Empty;
			// Server and desktop editions share version numbers, so the registry product name
			// decides between them; a missing name counts as desktop.
			bool isServer = registryProductName.ToLower().Contains("server");

			switch (os.Version.Major)
			{
				case 3:
					osName = "Windows NT 3.51";
					break;
				case 4:
					osName = "Windows NT 4.0";
					break;
				case 5:
					switch (os.Version.Minor)
					{
						case 0:
							osName = "Windows 2000";
							break;
						case 1:
							osName = "Windows XP";
							break;
						case 2:
							osName = "Windows 2003";
							break;
					}
					break;
				case 6:
					switch (os.Version.Minor)
					{
						case 0:
							osName = isServer ? "Windows Server 2008" : "Windows Vista";
							break;
						case 1:
							osName = isServer ? "Windows Server 2008 R2" : "Windows 7";
							break;
						case 2:
							osName = isServer ? "Windows Server 2012" : "Windows 8";
							break;
						case 3:
							osName = isServer ? "Windows Server 2012 R2" : "Windows 8.1";
							break;
					}
					break;
				case 10:
					osName = isServer ? "Windows Server 2016" : "Windows 10";
					break;
			}

			return osName;
		}

		public static bool HasIfeoWriteRights()
		{
			string ifeoPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options";
			// OpenSubKey opens the key read-only, which is enough to read its access rules.
			var IFEOKey = Registry.LocalMachine.OpenSubKey(ifeoPath);
			return RegistryKeyHasRights(IFEOKey, RegistryRights.WriteKey);
		}

		/// <summary>
		/// Walks the key's explicit and inherited rules, resolved to account names, and returns
		/// true at the first rule that holds every requested right and names the current user or
		/// one of the user's groups.
		/// </summary>
		public static bool RegistryKeyHasRights(RegistryKey key, RegistryRights rights)
		{
			var registrySecurity = key.GetAccessControl();
			var userName = WindowsIdentity.GetCurrent();

			var infos = registrySecurity.GetAccessRules(
					includeExplicit: true,
					includeInherited: true,
					targetType: typeof (NTAccount));

			foreach (var info in infos)
			{
				RegistryAccessRule rule = (RegistryAccessRule) info;
				// Each group SID is translated to an account name for every rule, since the rules
				// were requested as NTAccount references.
				var ruleHasGroupRights = (userName.Groups.Any(group => new SecurityIdentifier(group.Value)
					.Translate(typeof (NTAccount))
					.Value == rule.IdentityReference.Value));
				bool hasRights = rule.RegistryRights.HasFlag(rights);
				bool ruleHasUserWithRights = (rule.IdentityReference.Value == userName.Name);

				if (hasRights && (ruleHasUserWithRights || ruleHasGroupRights))
                {
                    return true;
                }
			}
			return false;
		}

		#endregion

		public static string GetAppDataFolder()
		{
			var fromHandle = GetUserAppDataDir(Process.GetCurrentProcess().Handle);
			// The token-based folder is used only if it exists and a probe file can be created in
			// it; otherwise ~/.config on Unix or the roaming application data folder.
			if (!string.IsNullOrEmpty(fromHandle) && Directory.Exists(fromHandle) && EnvironmentUtils.CheckDirectoryAccess(fromHandle))
			{
				return fromHandle;
			}
			if (EnvironmentUtils.IsUnix)
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
			}
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}

		/// <summary>
		/// Takes the SID of the user owning the process token, looks up its ProfileImagePath in the
		/// registry's profile list and appends AppData\Roaming. Returns an empty string when the
		/// token cannot be opened, which is always the case off Windows, or when the token query
		/// fails.
		/// </summary>
		public static string GetUserAppDataDir(IntPtr hProcess)
		{
			IntPtr ptr;
			if (!EnvironmentUtils.OpenProcessToken(hProcess, EnvironmentUtils.TOKEN_READ, out ptr))
			{
				return string.Empty;
			}

			uint len = 0;
			// This call passes no buffer only to learn the needed size, which it writes into len;
			// the second call fills the buffer.
			EnvironmentUtils.GetTokenInformation(ptr, EnvironmentUtils.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, len, ref len);

			var tokenUserPtr = Marshal.AllocHGlobal((int) len); // ~ 200 bytes

			var getTokenInformationStatus = EnvironmentUtils.GetTokenInformation(ptr,
				EnvironmentUtils.TOKEN_INFORMATION_CLASS.TokenUser,
				tokenUserPtr,
				len,
				ref len);

			var appDataFromReg = string.Empty;
			if (getTokenInformationStatus)
			{
				// The SID pointer inside TOKEN_USER points into the same buffer, so the buffer is
				// freed only after the SID has been converted.
				var tokenUser = (EnvironmentUtils.TOKEN_USER) Marshal.PtrToStructure(tokenUserPtr, typeof (EnvironmentUtils.TOKEN_USER));

				string strSid;
				EnvironmentUtils.ConvertSidToStringSid(tokenUser.User.Sid, out strSid);
				if (!string.IsNullOrEmpty(strSid))
				{
					var regKey = string.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\{0}", strSid);
					var profileImagePath =
						Registry.GetValue(regKey, "ProfileImagePath", null).ToString();

					appDataFromReg = Path.Combine(profileImagePath, @"AppData\Roaming");
				}
			}

			Marshal.FreeHGlobal(tokenUserPtr);
			return appDataFromReg;
		}

		/// <summary>
		/// One thread per 2 GB of RAM, capped by the logical processor count and never below 1: 16
		/// GB and 12 processors give min(12, 8) = 8, and when every memory query fails RAM counts
		/// as 0 and the result is 1.
		/// </summary>
		private static uint GetRecommendedThreadsCount()
		{
			// For Windows
			var RAMMemoryForWindowsInGb = 0UL;

			// For Linux
			var RAMMemorySizeInGb = 0UL;

			// For MacOS
			var macMemorySizeInGb = 0UL;

			try
			{
				if (EnvironmentUtils.IsWindows)
				{
					var query = "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem";
					var searcher = new ManagementObjectSearcher("root\\CIMV2", query);

					// TotalPhysicalMemory is summed over the returned systems, then divided by
					// 2^30 with truncation, so 15.9 GB counts as 15.
					foreach (var item in searcher.Get())
					{
						var memory = ulong.Parse(item["TotalPhysicalMemory"].ToString());
						RAMMemoryForWindowsInGb += memory;
					}

					RAMMemoryForWindowsInGb /= 1024 * 1024 * 1024; // Convert to GB
				}
				else if (EnvironmentUtils.IsLinux)
				{
					var meminfoLines = File.ReadAllLines("/proc/meminfo");
					var regex = new Regex(@"MemTotal:\s*(\d+)");
					foreach (var line in meminfoLines)
					{
						var match = regex.Match(line);
						if (match.Success)
						{
							// MemTotal is in kilobytes, so two divisions by 1024 give whole
							// gigabytes.
							RAMMemorySizeInGb = ulong.Parse(match.Groups[1].Value) / 1024 / 1024;
							break;
						}
					}
				}
				else if (EnvironmentUtils.IsOSX)
				{
					string output;
					using (var process = new Process())
					{
						process.StartInfo.FileName = "sysctl";
						process.StartInfo.Arguments = "-n hw.memsize";
						process.StartInfo.CreateNoWindow = true;
						process.StartInfo.RedirectStandardOutput = true;
						process.StartInfo.UseShellExecute = false;

						process.Start();
						// sysctl -n prints only the byte count, which is parsed below.
						output = process.StandardOutput.ReadToEnd().Trim();
						process.WaitForExit();
					}

					macMemorySizeInGb = ulong.Parse(output) / 1024 / 1024 / 1024;
				}
			}
			catch 
			{
			}

			

			// for threads set RAM for two threads
			var cpuCoresByRam = (RAMMemoryForWindowsInGb +
				RAMMemorySizeInGb +
				macMemorySizeInGb) / 2;

			// set by core count
			var cpuCoresByCore = (ulong) Environment.ProcessorCount;

			// min value
			return (uint) Math.Max(1, Math.Min(cpuCoresByCore, cpuCoresByRam));
		}

		/// <summary>
		/// Computed during type initialization, so the memory query, and on macOS the sysctl child
		/// process, run when the class is first used.
		/// </summary>
		public static uint RecommendedThreadCount = GetRecommendedThreadsCount();

		public static string GetCurrentUserEVBENORDataFolder()
		{
			// GetGlobalRulesConfigPaths also searches this folder for config files.
			return $"{GetAppDataFolder()}{Path.DirectorySeparatorChar}{EnvironmentUtils.GetAppName()}";
		}

		public static string GetDefaultSettingsPath()
		{
			return $"{GetCurrentUserEVBENORDataFolder()}{Path.DirectorySeparatorChar}Settings.xml";
		}
	}
}
