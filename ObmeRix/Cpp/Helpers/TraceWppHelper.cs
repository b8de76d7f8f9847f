/*
 * Runs the WPP tracing preprocessor tool over a single source item when the project's toolset and
 * the item's metadata call for it. Each public PerformTraceWppCall first checks that need, then
 * builds a configured WppWrapper from project properties and item metadata. From it, the call
 * takes the tool path, the generated command line and the output directory. It then makes sure the
 * tool file and the output directory exist and runs the tool, throwing TraceWppRunException on
 * failure. The map from metadata names to WppWrapper properties is found by reflection once, on
 * first use, and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Cpp.Helpers
{
    public class TraceWppHelper
    {
        /// <summary>
        /// Raised when the tool file is missing, when the output directory can't be created, or
        /// when the tool ends with a non-zero or missing exit code.
        /// </summary>
        [Serializable]
        public class TraceWppRunException : Exception
        {
            public TraceWppRunException() { }
            public TraceWppRunException(string message) : base(message) { }
            public TraceWppRunException(string message, Exception inner) : base(message, inner) { }
            protected TraceWppRunException(SerializationInfo info, StreamingContext context) :
                base(info, context)
            { }
        }

        /// <summary>
        /// Keys are WppWrapper property names, checked at compile time through nameof; values are
        /// the item metadata names that feed them. Lookups ignore case. The lazy map below requires
        /// every key here to exist as a public instance property.
        /// </summary>
        public static readonly Dictionary<string, string> TraceWppRequiredMetadataItemNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [nameof(WppWrapper.AddAlternateNameToMessageGUID)] = "WppAddAlternateNameToMessageGUID",
                [nameof(WppWrapper.AddControlGUID)] = "WppAddControlGUID",
                [nameof(WppWrapper.AdditionalConfigurationFile)] = "WppAdditionalConfigurationFile",
                [nameof(WppWrapper.AdditionalIncludeDirectories)] = "WppAdditionalIncludeDirectories",
                [nameof(WppWrapper.AdditionalOptions)] = "WppAdditionalOptions",
                [nameof(WppWrapper.AlternateConfigurationFile)] = "WppAlternateConfigurationFile",
                [nameof(WppWrapper.ConfigurationDirectories)] = "WppConfigurationDirectories",
                [nameof(WppWrapper.DllMacro)] = "WppDllMacro",
                [nameof(WppWrapper.FileExtensions)] = "WppFileExtensions",
                [nameof(WppWrapper.GenerateUsingTemplateFile)] = "WppGenerateUsingTemplateFile",
                [nameof(WppWrapper.IgnoreExclamationmarks)] = "WppIgnoreExclamationmarks",
                [nameof(WppWrapper.KernelMode)] = "WppKernelMode",
                [nameof(WppWrapper.MinimalRebuildFromTracking)] = "WppMinimalRebuildFromTracking",
                [nameof(WppWrapper.NumericBaseForFormatStrings)] = "WppNumericBaseForFormatStrings",
                [nameof(WppWrapper.OutputDirectory)] = "WppOutputDirectory",
                [nameof(WppWrapper.PreprocessorDefinitions)] = "WppPreprocessorDefinitions",
                [nameof(WppWrapper.PreserveExtensions)] = "WppPreserveExtensions",
                [nameof(WppWrapper.ScanConfigurationData)] = "WppScanConfigurationData",
                [nameof(WppWrapper.SearchString)] = "WppSearchString",
                [nameof(WppWrapper.TraceFunction)] = "WppTraceFunction",
                [nameof(WppWrapper.TrackerLogDirectory)] = "WppTrackerLogDirectory"
            };

        /// <summary>
        /// Inverts the table above into a map from metadata name to property setter, built on the
        /// first access to Value. Lazy&lt;T&gt; created this way caches an exception, so a missing
        /// property makes every later access rethrow the same TargetException.
        /// </summary>
        private static readonly Lazy<Dictionary<string, WppWrapperPropInfo>> TraceWppMetadataItemPropsMap
            = new Lazy<Dictionary<string, WppWrapperPropInfo>>(() =>
        {
            var wppWrapperProperties = typeof(WppWrapper).GetProperties(
                                            BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.Public);
            var result = new Dictionary<string, WppWrapperPropInfo>(
                                TraceWppRequiredMetadataItemNames.Count, StringComparer.OrdinalIgnoreCase);
            // WppWrapper properties that aren't in the table are skipped, so their values never
            // come from metadata.
            foreach (var info in wppWrapperProperties)
            {
                string traceWppMetadataItemName;
                if (TraceWppRequiredMetadataItemNames.TryGetValue(info.Name, out traceWppMetadataItemName))
                {
                    result.Add(traceWppMetadataItemName, new WppWrapperPropInfo(info));
                }
            }
            // Any metadata name left without a matching property means the table and WppWrapper
            // disagree. Configuration fails here rather than silently dropping that setting.
            var remainingMetadataItems = TraceWppRequiredMetadataItemNames.Values.Except(result.Keys).ToArray();
            if (remainingMetadataItems.Length > 0)
            {
                throw new TargetException(string.Format(
                        CppAnalyzerResources.TraceWppConfiguringFail,
                        "can't find properties in Wpp class: " + string.Join(",", remainingMetadataItems)
                    )
                );
            }

            return result;
        });


        /// <summary>
        /// Pairs a WppWrapper property with the function that turns an expanded metadata string
        /// into a value of that property's type.
        /// </summary>
        private class WppWrapperPropInfo
        {
            public PropertyInfo PropInfo { get; private set; }
            public Func<string, object> MetadataItemConverter { get; private set; }

            /// <summary>
            /// string[] properties take a semicolon list with empty entries dropped, so "a;;b;"
            /// becomes two elements. bool properties go through MSBuildUtils.ConvertParameterValue.
            /// All other types fall back to Convert.ChangeType.
            /// </summary>
            private static readonly Dictionary<Type, Func<string, object>> TypeConverterMap
                = new Dictionary<Type, Func<string, object>>{
                    [typeof(string[])] = metadataItem => metadataItem.Split(
                                                    ";".ToCharArray(),
                                                    StringSplitOptions.RemoveEmptyEntries
                                                        ).ToArray(),
                    [typeof(bool)] = metadataItem => MSBuildUtils.ConvertParameterValue(metadataItem)
                };

            public WppWrapperPropInfo(PropertyInfo info)
            {
                PropInfo = info;
                Func<string, object> converter;
                // The fallback captures this instance's PropInfo, so it converts to the property's
                // own type. It throws the usual Convert.ChangeType exceptions when the text
                // doesn't parse.
                MetadataItemConverter = TypeConverterMap.TryGetValue(PropInfo.PropertyType, out converter) ?
                                        converter
                                        :
                                        metadataItem => Convert.ChangeType(metadataItem, PropInfo.PropertyType);
            }

            public WppWrapperPropInfo(PropertyInfo info, Func<string, object> converter)
            {
                PropInfo = info;
                // A null converter gets the same Convert.ChangeType fallback as the other
                // constructor, but there is no table lookup, so string[] and bool get no special
                // handling here.
                MetadataItemConverter = converter ?? (metadataItem => Convert.ChangeType(metadataItem, PropInfo.PropertyType));
            }
        }

        /// <summary>
        /// Tool location and file tracking settings come from project properties, while every
        /// mapped Wpp setting comes from the item's metadata. The callers here read only the tool
        /// path, the generated command line and the output directory from the result.
        /// </summary>
        private static WppWrapper GenerateTraceWppTask(ProjectItem traceWppItem, CppProjectBox projectBox, string sourceFile)
        {
            var project = projectBox.EvalProject;

            var wpp = new WppWrapper
            {
                Sources = new ITaskItem[] { new TaskItem(sourceFile) },
                EnableOutputDirectory = true,

                ToolExe = MSBuildUtils.ExpandValue("TraceWppToolExe", project.Properties, project),
                ToolPath = MSBuildUtils.ExpandValue("TraceWppToolPath", project.Properties, project),
                ToolArchitecture = MSBuildUtils.ExpandValue("TraceWppToolArchitecture", project.Properties, project),
                TrackFileAccess = MSBuildUtils.ConvertParameterValue(
                                        MSBuildUtils.ExpandValue("TrackFileAccess", project.Properties, project)
                                    ),
                TrackerFrameworkPath = MSBuildUtils.ExpandValue("TrackerFrameworkPath", project.Properties, project),
                TrackerSdkPath = MSBuildUtils.ExpandValue("TraceWppTrackerSdkPath", project.Properties, project)
            };

            foreach (var specificProp in TraceWppMetadataItemPropsMap.Value)
            {
                var metadataItemValue = MSBuildUtils.ExpandValue(specificProp.Key, traceWppItem.Metadata, project);

                // Blank or whitespace values leave the property at WppWrapper's default, so unset
                // metadata never overwrites it with an empty value.
                if (!string.IsNullOrWhiteSpace(metadataItemValue))
                {
                    specificProp.Value.PropInfo.SetValue(wpp, specificProp.Value.MetadataItemConverter(metadataItemValue));
                }
            }

            return wpp;
        }

        /// <summary>
        /// Used during analysis through an MSBuildAnalysisTask, whose SourceFilePath is passed on
        /// as given. The output directory may be relative; PreparingForTraceWppLaunch resolves it.
        /// </summary>
        private static void GenerateTraceWppCommandLine(
            MSBuildAnalysisTask task,
            out string traceWppToolPath,
            out string traceWppArgs,
            out string outputDirPath
        )
        {
            var sourcePath = task.SourceFilePath;
            var wpp = GenerateTraceWppTask(task.ParentItem, task.ParentProject, sourcePath);

            traceWppToolPath = Path.Combine(wpp.ToolPath, wpp.ToolExe);
            traceWppArgs = wpp.GenerateCommandLine();
            outputDirPath = wpp.OutputDirectory;
        }

        private static void GenerateTraceWppCommandLine(
            ProjectItem traceWppItem,
            CppProjectBox projectBox,
            out string traceWppToolPath,
            out string traceWppArgs,
            out string outputDirPath
        )
        {
            // A relative include is resolved against the evaluated project's directory before
            // normalising, so the tool gets the same file whatever the current directory is.
            var sourcePath = PathUtils.NormalizePath(
                                 Path.IsPathRooted(traceWppItem.EvaluatedInclude) ?
                                     traceWppItem.EvaluatedInclude
                                     :
                                     Path.Combine(projectBox.EvalProject.DirectoryPath, traceWppItem.EvaluatedInclude)
                             );
            var wpp = GenerateTraceWppTask(traceWppItem, projectBox, sourcePath);

            traceWppToolPath = Path.Combine(wpp.ToolPath, wpp.ToolExe);
            traceWppArgs = wpp.GenerateCommandLine();
            outputDirPath = wpp.OutputDirectory;
        }

        /// <summary>
        /// Both conditions must hold: the PlatformToolset property must be one of
        /// MSBuildUtils.DerivedDriverToolsets, and the item's WppEnabled metadata must convert to
        /// true. The toolset is checked first, so WppEnabled isn't read for other toolsets.
        /// </summary>
        private static bool IsNeedToRunTraceWpp(ProjectItem traceWppItem, CppProjectBox projectBox)
        {
            var project = projectBox.EvalProject;

            var platformToolset = MSBuildUtils.ExpandValue("PlatformToolset", project.Properties, project);
            if (!MSBuildUtils.DerivedDriverToolsets.Contains(platformToolset))
            {
                return false;
            }

            var enabled = MSBuildUtils.ConvertParameterValue(
                              MSBuildUtils.ExpandValue("WppEnabled", traceWppItem.Metadata, project)
                          );
            return enabled;
        }

        /// <summary>
        /// Only validates and creates; outputDirPath is reassigned locally and the resolved path
        /// isn't returned. A relative directory is resolved against projectDirPath, which callers
        /// also pass to the tool as its working directory. That way the tool finds the directory
        /// created here.
        /// </summary>
        private static void PreparingForTraceWppLaunch(string traceWppToolPath, string traceWppArgs, string projectDirPath, string outputDirPath)
        {
            if (!File.Exists(traceWppToolPath))
            {
                throw new TraceWppRunException(string.Format(
                    CppAnalyzerResources.TraceWppConfiguringFail,
                    "can't find external tool at '" + traceWppToolPath + "'"
                ));
            }

            if (!Path.IsPathRooted(outputDirPath))
            {
                outputDirPath = PathUtils.NormalizePath(Path.Combine(projectDirPath, outputDirPath));
            }
            if (!Directory.Exists(outputDirPath))
            {
                // Creation errors of any kind are wrapped, so callers need to handle only
                // TraceWppRunException. The original exception's message is kept, but not the
                // exception itself.
                try
                {
                    Directory.CreateDirectory(outputDirPath);
                }
                catch (Exception ex)
                {
                    throw new TraceWppRunException(string.Format(
                        CppAnalyzerResources.TraceWppConfiguringFail,
                        "can't create directory '" + outputDirPath + "'. " + ex.Message
                    ));
                }
            }
        }

        private static void RunTraceWpp(string traceWppToolPath, string traceWppArgs, string workingDir)
        {
            string stdOutAndErr;
            bool timeoutExpired;
            int? exitCode = ProcessHelper.RunProcessWithArgs(
                                traceWppToolPath,
                                traceWppArgs,
                                workingDir,
                                new Dictionary<string, string>(),
                                null,
                                out stdOutAndErr,
                                out timeoutExpired
                            );

            // exitCode is nullable, and a null result also differs from 0, so a run that yields no
            // exit code counts as a failure too. The captured output goes into the message.
            if (exitCode != 0)
            {
                throw new TraceWppRunException(string.Format(
                    CppAnalyzerResources.ExternalToolFail,
                    traceWppToolPath,
                    exitCode,
                    stdOutAndErr
                ));
            }
        }

        /// <summary>
        /// Entry point for a project item outside an analysis task. The tool runs with the item's
        /// project directory as its working directory.
        /// </summary>
        public static void PerformTraceWppCall(ProjectItem traceWppItem, CppProjectBox projectBox)
        {
            if (!IsNeedToRunTraceWpp(traceWppItem, projectBox))
            {
                return;
            }

            string traceWppToolPath, traceWppArgs, outputDirPath;
            GenerateTraceWppCommandLine(
                traceWppItem,
                projectBox,
                out traceWppToolPath,
                out traceWppArgs,
                out outputDirPath
            );

            var projectDirPath = traceWppItem.Project.DirectoryPath;
            PreparingForTraceWppLaunch(traceWppToolPath, traceWppArgs, projectDirPath, outputDirPath);
            RunTraceWpp(traceWppToolPath, traceWppArgs, projectDirPath);
        }

        /// <summary>
        /// Entry point during analysis. The task's compiler working directory is used both to
        /// resolve the output directory and as the tool's working directory, so the two agree.
        /// </summary>
        public static void PerformTraceWppCall(MSBuildAnalysisTask task)
        {
            if (!IsNeedToRunTraceWpp(task.ParentItem, task.ParentProject))
            {
                return;
            }

            var projectDirPath = task.CompilerWorkingDirectory;
            string traceWppToolPath, traceWppArgs, outputDirPath;
            GenerateTraceWppCommandLine(task, out traceWppToolPath, out traceWppArgs, out outputDirPath);

            PreparingForTraceWppLaunch(traceWppToolPath, traceWppArgs, projectDirPath, outputDirPath);
            RunTraceWpp(traceWppToolPath, traceWppArgs, projectDirPath);
        }
    }
}
