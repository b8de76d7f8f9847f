/*
 * Runs the Visual C++ vcvars batch script for a project's toolset and platform, captures the
 * environment it sets up, and returns it as a block of cmd @set lines. Parsed results sit in a
 * static concurrent cache keyed by toolset and then by platform, so later requests for the same
 * pair reuse them instead of starting cmd.exe again. On a cache miss GetEnvVariablesFromVcVars
 * locates the script with GetVcVarsPath, runs it through RunVCVars with a marker echoed before
 * set, and parses the lines after that marker. Each variable is held as a list of
 * semicolon-separated parts, and EnvVarsDataToString escapes cmd operator characters when writing
 * them out.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Microsoft.Build.Evaluation;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Cpp.Helpers;
using BelraVex.ObmeRix.CommonTypes;
using PVSCMD;

namespace BelraVex.ObmeRix.Cpp
{
    public static class VcVarsCache
    {
        /// <summary>
        /// Result of one vcvars run: the script path used and each variable name mapped to its
        /// semicolon-separated parts, with names compared ignoring case wherever this class creates
        /// the dictionary.
        /// </summary>
        private class VcVarsData
        {
            public string VcVarsPath { get; set; }
            public Dictionary<string, List<string>> EnvironmentVariables { get; set; }
        }

        /// <summary>
        /// Outer key is the project toolset and inner key the project platform, both compared with
        /// the default case-sensitive comparer, so Win32 and win32 are cached as separate entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, VcVarsData>> VcVarsInternalCache =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, VcVarsData>>();

        /// <summary>
        /// Lookup ignores case, so project platforms such as "Win32" and "ARM" are found here.
        /// </summary>
        private static readonly Dictionary<string, string> VsPlatformToVcVarsPlatform = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"win32", "x86"},
            {"x86",   "x86"},
            {"x64",   "amd64"},
            {"arm",   "x86_arm"},
            {"arm64", "amd64_arm"},
            {"win64", "amd64"}
        };

        /// <summary>
        /// These are blanked in the environment handed to the script, so its INCLUDE and LIB
        /// listings start from its own entries; the inherited values come back later from the
        /// untouched copy.
        /// </summary>
        private static readonly List<string> EnvironmentVariablesToClear = new List<string>
        {
            "INCLUDE",
            "LIB"
        };

        private static readonly List<string> SpecialCharactersInEnvVariable = new List<string>
        {
            "^",
            "<",
            ">",
            "|",
            "&",
        };

        /// <summary>
        /// Trimmed log text the script printed before the marker, replaced by each run that gets
        /// that far and shared by all callers.
        /// </summary>
        public static string VcVarsOutput { get; private set; } = null;

        private const string VcVarsAllFileName = "vcvarsall.bat";
        /// <summary>
        /// Echoed between the script and set, so the lines above it are read as the script's log
        /// and the lines below it as variables.
        /// </summary>
        private const string EnvVarsCmdMarker = "30F3592230C1";

        public static string GetEnvironmentVariables(CppProjectBox cppProjectBox, bool isClangToolset)
        {
            ConcurrentDictionary<string, VcVarsData> platformToVcVars;
            VcVarsInternalCache.TryGetValue(cppProjectBox.ToolSet, out platformToVcVars);
            var vsVersion = GetNumericVsVersionByToolSet(cppProjectBox);
            if (vsVersion == 0)
            {
                return string.Empty;
            }

            VcVarsData vcVarsData = null;
            if (platformToVcVars != null)
            {
                platformToVcVars.TryGetValue(cppProjectBox.Platform, out vcVarsData);
                if (vcVarsData == null)
                {
                    vcVarsData = GetEnvVariablesFromVcVars(cppProjectBox, vsVersion);
                    // The toolset key is already present, so AddOrUpdate runs the update delegate,
                    // which adds this platform unless another thread stored one first.
                    VcVarsInternalCache.AddOrUpdate(cppProjectBox.ToolSet, platformToVcVars,
                        (key, existingPlatformToVcVars) =>
                        {
                            existingPlatformToVcVars.TryAdd(cppProjectBox.Platform, vcVarsData);
                            return existingPlatformToVcVars;
                        });
                }
            }
            else
            {
                vcVarsData = GetEnvVariablesFromVcVars(cppProjectBox, vsVersion);
                // Seeded with this platform; if another thread registered the toolset in the
                // meantime, the update delegate merges the platform into that dictionary and this
                // new one is dropped.
                platformToVcVars = new ConcurrentDictionary<string, VcVarsData>(new List<KeyValuePair<string, VcVarsData>>
                {
                    new KeyValuePair<string, VcVarsData>(cppProjectBox.Platform, vcVarsData),
                });
                VcVarsInternalCache.AddOrUpdate(cppProjectBox.ToolSet, platformToVcVars,
                    (key, existingPlatformToVcVars) =>
                    {
                        existingPlatformToVcVars.TryAdd(cppProjectBox.Platform, vcVarsData);
                        return existingPlatformToVcVars;
                    });
            }

            cppProjectBox.VcVarsPath = vcVarsData.VcVarsPath;
            // For Clang toolsets the project's path properties are merged into a copy of the
            // variables, so the cached data shared by later callers is left as it is.
            if (isClangToolset)
            {
                // Each list is copied as well, because AddOrUpdateEnvVarData appends to lists in
                // place and would otherwise change the cached ones.
                vcVarsData = new VcVarsData
                {
                    VcVarsPath = vcVarsData.VcVarsPath,
                    EnvironmentVariables = vcVarsData.EnvironmentVariables.ToDictionary(kvp => kvp.Key, kvp => new List<string>(kvp.Value), StringComparer.OrdinalIgnoreCase),
                };
                // Takes the property's EvaluatedValue, matched by name ignoring case, and merges
                // its parts into the named variable; a missing property leaves the variable
                // unchanged.
                void AddValues(string propertyName, string environmentVariable)
                {
                    var property = cppProjectBox.EvalProject.Properties.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
                    if (property != null)
                    {
                        AddOrUpdateEnvVarData(vcVarsData.EnvironmentVariables, environmentVariable, property.EvaluatedValue);
                    }
                }

                // The names match the script's path, lib, libpath and include entries, so the
                // project's parts are appended after those entries, skipping ones already present.
                AddValues("ExecutablePath", "path");
                AddValues("LibraryPath", "lib");
                AddValues("ReferencePath", "libpath");
                AddValues("IncludePath", "include");
            }

            return EnvVarsDataToString(vcVarsData.EnvironmentVariables);
        }

        /// <summary>
        /// Runs the command line in cmd.exe with the given environment, waiting up to ten minutes,
        /// and returns the non-blank output lines, with markerIndex set to the first one holding
        /// the marker. Throws VcVarsException on a timeout, blank output, a non-zero exit code or a
        /// missing marker.
        /// </summary>
        private static List<string> RunVCVars(string vcVarsCommandLine, Dictionary<string, string> environmentVariables, string vcVarsPath, out int markerIndex, out bool isEnvPathTooLong)
        {
            isEnvPathTooLong = false;
            var runProcessResult = ProcessHelper.RunProcessWithArgs("cmd.exe", vcVarsCommandLine,
                                                        Directory.GetCurrentDirectory(), environmentVariables,
                                                        null,
                                                        out var output,
                                                        out var processCompleted,
                                                        // Increase time for the potential cases of cold
                                                        // start of the HDD. That case is possible only
                                                        // for the first build after PC restart which
                                                        // is not a high-load scenario
                                                        600000,
                                                        EntryPoint.DefaultSystemConsoleEncoding);
            if (!processCompleted)
            {
                throw new VcVarsException($"Executing '{vcVarsPath}' has timed outed.");
            }
            // Exit code 255 with cmd's line-too-long message triggers one retry with a rebuilt
            // PATH: passed entries not in the process PATH, then machine PATH, then user PATH.
            // Example: passed C:\T;C:\A, process C:\A;C:\B, machine C:\A and user C:\U give
            // C:\T;C:\A;C:\U.
            if (runProcessResult == 255 && output != null && output.Contains("The input line is too long"))
            {
                isEnvPathTooLong = true;
                var pathEnvVar = string.Empty;
                var fullPath = new List<string>();
                environmentVariables.TryGetValue("path", out pathEnvVar);
                if (!string.IsNullOrEmpty(pathEnvVar))
                {
                    fullPath = environmentVariables["path"].Split(new string[] { ";" },
                                                                   StringSplitOptions.RemoveEmptyEntries)
                                                            .ToList();
                }
                var machinePath = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Machine).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var userPath = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.User).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var currentPath = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Process).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (var item in currentPath)
                {
                    fullPath.Remove(item);
                }
                fullPath.AddRange(machinePath);
                fullPath.AddRange(userPath);
                if (environmentVariables.ContainsKey("path"))
                {
                    environmentVariables["path"] = String.Join(";", fullPath.ToArray());
                }
                else
                {
                    environmentVariables.Add("path", String.Join(";", fullPath.ToArray()));
                }
                runProcessResult = ProcessHelper.RunProcessWithArgs("cmd.exe", vcVarsCommandLine,
                                                                    Directory.GetCurrentDirectory(), environmentVariables,
                                                                    null,
                                                                    out output,
                                                                    out processCompleted,
                                                                    // Increase time for the potential cases of cold
                                                                    // start of the HDD. That case is possible only
                                                                    // for the first build after PC restart which
                                                                    // is not a high-load scenario
                                                                    600000,
                                                                    EntryPoint.DefaultSystemConsoleEncoding);
                if (!processCompleted)
                {
                    throw new VcVarsException($"Executing '{vcVarsPath}' has timed outed.");
                }
            }
            if (string.IsNullOrWhiteSpace(output))
                throw new VcVarsException("Executing VcVars does not return any variable information.");

            // Splitting on newlines and trimming carriage returns handles CRLF output; blank lines
            // are removed, so markerIndex counts only non-blank lines, as the caller's Take
            // expects.
            var varsLines = new List<string>(output.Split('\n').Select(item => item.Trim('\r')));
            varsLines.RemoveAll(string.IsNullOrWhiteSpace);

            // Matched with Contains, so the trailing space that echo keeps before && does not stop
            // the match.
            markerIndex = varsLines.FindIndex(str => str.Contains(EnvVarsCmdMarker));
            // The commands are chained with &&, so a failing script stops before the echo and a
            // missing marker is reported the same way as a non-zero exit.
            if (runProcessResult != 0 || markerIndex == -1)
            {
                throw new VcVarsException($"Executing VcVars returns non-zero code: {runProcessResult}"  +
                                          Environment.NewLine + "VcVars Output: " + Environment.NewLine + output);
            }

            return varsLines;
        }

        /// <summary>
        /// Builds the script's environment from the current process, runs the script, and merges
        /// the variables it lists with the process's original variables, the script's parts first
        /// in each list.
        /// </summary>
        private static VcVarsData GetEnvVariablesFromVcVars(CppProjectBox cppProjectBox, int vsVersion)
	    {
            VcVarsData vcVarsData = null;

	        var realVcVarsPath = GetVcVarsPath(cppProjectBox, vsVersion);

            // environmentVariables is what the script receives and is changed below;
            // environmentVariablesAll keeps the original values for the final merge.
            var environmentVariables = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value, StringComparer.OrdinalIgnoreCase);
            var environmentVariablesAll = new Dictionary<string, string>(environmentVariables, StringComparer.OrdinalIgnoreCase);
            // Only INCLUDE and LIB names the process already has are blanked, in whatever case
            // they appear; absent names are not added.
            foreach (var envVarToClear in EnvironmentVariablesToClear
                                          .SelectMany(envVarToClear => environmentVariablesAll.Keys, (envVarToClear, key) => new { envVarToClear, key })
                                          .Where(a => a.key.Equals(a.envVarToClear, StringComparison.OrdinalIgnoreCase))
                                          .Select(a => a.key))
            {
                environmentVariables[envVarToClear] = string.Empty;
            }

            // A non-blank expanded ExecutablePath replaces the inherited PATH entirely for the
            // script's run.
            var execPath = MSBuildUtils.ExpandValue(cppProjectBox.EvalProject.GetPropertyValue("ExecutablePath"), cppProjectBox.EvalProject);
            if (string.IsNullOrWhiteSpace(execPath) == false)
            {
                if (environmentVariables.ContainsKey("path"))
                {
                    environmentVariables["path"] = execPath;
                }
                else
                {
                    environmentVariables.Add("path", execPath);
                }
            }

            // For a version 15 or later project on x64 the full command reads /c "<script>" amd64
            // && echo <marker> && set.
            var vcVarsCommandLine = "/c \"" + realVcVarsPath + "\"";

            var archGuessing = false;
            if (vsVersion >= 15)
            {
                string adjustedPlatform;
                // Unmapped platforms are guessed: gaming.desktop.x64 becomes x64 and any other
                // name is passed to the script as it stands.
                if (VsPlatformToVcVarsPlatform.TryGetValue(cppProjectBox.Platform, out adjustedPlatform) == false)
                {
                    adjustedPlatform = string.Equals(cppProjectBox.Platform, "gaming.desktop.x64",
                        StringComparison.OrdinalIgnoreCase)
                        ? "x64"
                        : cppProjectBox.Platform;

                    archGuessing = true;
                }

                vcVarsCommandLine += $" {adjustedPlatform}";
            }

            vcVarsCommandLine += " && echo " + EnvVarsCmdMarker + " && set";

            var varsLines = RunVCVars(vcVarsCommandLine, environmentVariables, realVcVarsPath, out var markerIndex, out var isEnvPathTooLong);
            // With a guessed architecture, output opening with an [Error: line is taken as the
            // script rejecting the platform.
            if (vsVersion >= 15 && archGuessing && varsLines.First().StartsWith("[Error:", StringComparison.OrdinalIgnoreCase))
            {
                throw new VcVarsException($"Cannot determine appropriate VcVars architecture for platform: {cppProjectBox.Platform}.");
            }

            // After a retried run, the PATH used in the merge becomes user PATH followed by
            // machine PATH instead of the process's own.
            if (isEnvPathTooLong)
            {
                var path = Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.User) + ";" + Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Machine);
                if (environmentVariablesAll.ContainsKey("path"))
                {
                    environmentVariablesAll["path"] = path;
                }
                else
                {
                    environmentVariablesAll.Add("path", path);
                }
            }

            var logList = varsLines.Take(markerIndex).Select(str => str.Trim()).ToList();

            if (vsVersion == 2010 && logList.Count != 0 && logList[0].ToLower()
                .Contains("visual studio 2010"))
            {
                logList.RemoveAt(0);
            }

            VcVarsOutput = String.Join(Environment.NewLine, logList);
            // Only lines after the marker are the set listing; they are lower-cased whole, so both
            // names and values are stored in lower case.
            varsLines = varsLines.Skip(markerIndex + 1).Select(item => item.ToLowerInvariant()).ToList();

	        vcVarsData = new VcVarsData
	        {
	            VcVarsPath = realVcVarsPath,
	            EnvironmentVariables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase),
	        };

            foreach (var varsLine in varsLines)
            {
                // Splits at the first = only, so values that contain = stay whole; lines with no =
                // are skipped.
                var keyAndVal = varsLine.Split(new char[1] { '=' }, 2);
                if (keyAndVal.Length == 2)
                {
                    var key = keyAndVal[0].Trim();
                    var val = keyAndVal[1].Trim();

                    AddOrUpdateEnvVarData(vcVarsData.EnvironmentVariables, key, val);
                }
            }

            // Inherited parts are appended after the script's and skipped where already present
            // ignoring case. Example: script include c:\vc\inc and process INCLUDE C:\VC\inc;D:\x
            // give the list c:\vc\inc, D:\x.
            foreach (var key in environmentVariablesAll.Keys)
            {
                AddOrUpdateEnvVarData(vcVarsData.EnvironmentVariables, key.ToLowerInvariant(), environmentVariablesAll[key]);
            }

            return vcVarsData;
	    }

        /// <summary>
        /// Resolves the toolset to a version string through MSBuild, then returns the VsVersions
        /// key whose value equals it. An unresolved string logs a solution error and gives 0; a
        /// string with no matching entry also gives 0, the default key.
        /// </summary>
        private static int GetNumericVsVersionByToolSet(CppProjectBox cppProjectBox)
        {
            var vsVersionStr = MSBuildUtils.GetVSVersionByToolsetName(cppProjectBox.ToolSet,
                cppProjectBox.EvalProject, cppProjectBox.EvalProject.ProjectCollection,
                cppProjectBox.EvalProject.GlobalProperties, string.Empty);

            if (string.IsNullOrWhiteSpace(vsVersionStr))
            {
                var errorMessage = $"Cannot determine a Visual Studio version for toolset {cppProjectBox.ToolSet}";
                AnalysisResults.AppendSolutionError(0, string.Empty,
                    errorMessage, cppProjectBox.Name, string.Empty, AnalyzerType.Unknown);
                return 0;
            }

            var vsVersion = MSBuildUtils.VsVersions.FirstOrDefault(v => v.Value.Equals(vsVersionStr)).Key;

            return vsVersion;
        }

	    /// <summary>
	    /// Appends each non-blank part of a semicolon-separated value, skipping parts already in
	    /// the list ignoring case, including repeats within the value. Example: existing a, b plus
	    /// B;c;;c gives a, b, c. A name seen for the first time keeps its parts as given, repeats
	    /// included.
	    /// </summary>
	    private static void AddOrUpdateEnvVarData(Dictionary<string, List<string>> envVarsData, string envVarName, string envVarValue)
	    {
	        if (envVarsData.ContainsKey(envVarName))
	        {
	            var currentVarValues = envVarsData[envVarName];
	            var elementsToAdd = envVarValue.Split(';').Where(val => currentVarValues.Any(v => v.Equals(val, StringComparison.OrdinalIgnoreCase)) == false && string.IsNullOrWhiteSpace(val) == false);
	            foreach (var elementToAdd in elementsToAdd)
	            {
	                currentVarValues.Add(elementToAdd);
	            }
	        }
	        else
	        {
	            envVarsData.Add(envVarName, new List<string>(envVarValue.Split(';').Where(item => !string.IsNullOrWhiteSpace(item))));
	        }
	    }

	    /// <summary>
	    /// For version 15 and later, returns the first vcvarsall.bat found anywhere under the
	    /// expanded VCInstallDir; otherwise returns the first vcvars*.bat from the first
	    /// ExecutablePath folder that also holds cl.exe. A lookup that finds nothing throws
	    /// ObmeRixException.
	    /// </summary>
	    private static string GetVcVarsPath(CppProjectBox cppProjectBox, int vsVersion)
	    {
            if (vsVersion >= 15)
            {
                var vcInstallDir = MSBuildUtils.ExpandValue(cppProjectBox.EvalProject.Properties
                    .FirstOrDefault(p => p.Name
                        .Equals("VCInstallDir",
                            StringComparison.OrdinalIgnoreCase))
                    , cppProjectBox.EvalProject);
                if (string.IsNullOrWhiteSpace(vcInstallDir)) throw new ObmeRixException(Resources.ErrorMessageCannotObtainVCInstallDir);
                if (Directory.Exists(vcInstallDir) == false) throw new ObmeRixException(string.Format(Resources.ErrorMessageVCInstallDirDoesNotExist, vcInstallDir));

                // Directory.GetFiles gives no order, so with several copies under the directory
                // the one returned depends on the file system.
                var vcVarsFullPath = Directory.GetFiles(vcInstallDir, VcVarsAllFileName, SearchOption.AllDirectories);
                if (vcVarsFullPath.Length == 0) throw new ObmeRixException(string.Format(CppAnalyzerResources.PreprocessorOrVcVarsNotFoundMessage, cppProjectBox.Name));

                return vcVarsFullPath.First();
            }
            else
            {
                var executablePath = cppProjectBox.EvalProject.Properties.FirstOrDefault(p => p.Name.Equals("ExecutablePath", StringComparison.OrdinalIgnoreCase));
                if (executablePath == null) throw new ObmeRixException(Resources.VcVarsNotFoundMessage + " Project executable path was not found.");

                var folders = MSBuildUtils.ExpandValue(executablePath, cppProjectBox.EvalProject).Split(';');
                foreach (string folder in folders)
                {
                    if (Directory.Exists(folder))
                    {
                        var files = Directory.GetFiles(folder);
                        var cl_f = files.FirstOrDefault(clFile =>
                            string.Compare(Path.GetFileName(clFile), "cl.exe", StringComparison.OrdinalIgnoreCase) == 0);
                        var vcvars_f = files.FirstOrDefault(vcvarsFile =>
                            Path.GetFileName(vcvarsFile).ToLower().StartsWith("vcvars") && Path.HasExtension(vcvarsFile) &&
                            Path.GetExtension(vcvarsFile).Equals(".bat", StringComparison.OrdinalIgnoreCase));

                        if (!string.IsNullOrWhiteSpace(cl_f) && !string.IsNullOrWhiteSpace(vcvars_f))
                        {
                            return vcvars_f;
                        }
                    }
                }
                    
                throw new ObmeRixException(Resources.VcVarsNotFoundMessage);
            }
	    }

	    private static string EnvVarsDataToString(Dictionary<string, List<string>> envVarsData)
	    {
	        var result = new System.Text.StringBuilder();
	        foreach (var key in envVarsData.Keys)
	        {
                string val = "";

	            for (int i = 0; i < envVarsData[key].Count; i++)
	            {
                    var envVarVal = envVarsData[key][i];
	                
                    // The caret is escaped first; if it were handled later, the carets added for
                    // the other characters would be doubled.
                    foreach (var specSymbol in SpecialCharactersInEnvVariable)
                    {
                        if (envVarVal.Contains(specSymbol))
                        {
                            envVarVal = envVarVal.Replace(specSymbol, "^" + specSymbol);
                        }
                    }

                    val += $"{envVarVal};";
                }

                // A variable with no parts yields @set name= with nothing after the equals sign,
                // which cmd treats as removing it.
                result.Append($"@set {key}={val.TrimEnd(';')}{Environment.NewLine}");
            }

	        return result.ToString();
	    }
    }
}
