/*
 * Builds the command line that runs a source file through the preprocessor only, writing the
 * result to the task's PreprocessedFile. There are two routes. For MicrosoftClang, a ClangCompile
 * task is filled from the project's clang metadata and gets -E appended. For every other
 * preprocessor, a CLWrapper is filled from cl metadata; for Clang or VisualCPPAfterClang it first
 * takes in the defines, undefines, extra includes and module prefix that ClangHelper reports for
 * the file. Each route copies only the metadata names in its Required list, then forces the
 * preprocess-only settings and the CompileAs value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Build.CPPTasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using BelraVex.ObmeRix.CommonTypes;
using PVSCMD;

namespace BelraVex.ObmeRix.Cpp.Helpers {
    /// <summary>
    /// Stateless apart from the two read-only name lists at the end, so its methods can be called
    /// from several tasks at once as long as each task passes its own data.
    /// </summary>
    public static class PreprocessorCommandLineHelper {
        /// <summary>
        /// Returns the full command line text, or an empty string when cancellation was already
        /// requested on entry; cancellation is not checked again after this point.
        /// </summary>
        public static string GetPreprocessorCommandLine(MSBuildAnalysisTask task, PreprocessorEnum preprocessor,
                                                        CancellationToken cancellationToken) {
            if (cancellationToken.IsCancellationRequested) {
                return string.Empty;
            }
            // The MicrosoftClang route skips the ClangHelper pass entirely and builds its own
            // command line.
            if (preprocessor == PreprocessorEnum.MicrosoftClang) {
                return GenerateMicrosoftClangCommandLine(task);
            }
            
            // includes refers to the list returned by AllIncludes, so the AddRange below appends
            // clang's extra includes to that list and not to a copy made here.
            List<string> includes = task.AllIncludes;
            List<string> clangDefines = new List<string>();
            List<string> clangUndefines = new List<string>();
            List<string> clangExtraIncludes = new List<string>();
            string moduleApiVer = string.Empty;
            // Clang and VisualCPPAfterClang both run the clang pass; any other value leaves the
            // four clang outputs empty, and the cl command line then holds only project metadata.
            bool isClangFound = preprocessor == PreprocessorEnum.Clang ||
                                preprocessor == PreprocessorEnum.VisualCPPAfterClang;
            if (isClangFound) {
                // разбираем содержимое cpp-файла средствами clang и получаем определенные в нем макросы 
                // и файлы, которые он использует. Все полученное объединяем в командную строку для cl
                ClangHelper.GetClangSpecificOptions(task.MetadataItems,
                                                    ConfigFileHelper.ShouldCompileAsC(task, preprocessor),
                                                    task.TargetPlatform,
                                                    ConfigFileHelper.GetCompilerVersion(task),
                                                    task.SourceFilePath,
                                                    string.Empty,
                                                    ref clangDefines,
                                                    ref clangUndefines,
                                                    ref clangExtraIncludes,
                                                    ref moduleApiVer,
                                                    task.ParentProject.EvalProject
                                                    );
                // Clang's extra include paths go after the task's own, so cl searches the project
                // paths first.
                includes.AddRange(clangExtraIncludes);
            }

            // isClangFound is passed on as the flag that makes GenerateCLCommandLine leave out
            // every precompiled-header setting.
            string preprocessorCommandLine = GenerateCLCommandLine(task, clangDefines, clangUndefines, includes,
                                                                   isClangFound);
            if (isClangFound) {
                // The module prefix from ClangHelper is put in front as is; no separator is added
                // here, so any space it needs must already be in moduleApiVer.
                preprocessorCommandLine = preprocessorCommandLine.Insert(0, moduleApiVer);
            }

            return preprocessorCommandLine;
        }

        /// <summary>
        /// Fills a CLWrapper from the metadata listed in RequiredClCompileMetadataItems, then
        /// forces the settings that make cl only preprocess into task.PreprocessedFile. When
        /// isEVBENORClangPreprocessor is true, all precompiled-header settings are left out.
        /// </summary>
        private static string GenerateCLCommandLine(MSBuildAnalysisTask task,
                                                    List<string> clangDefines,
                                                    List<string> clangUndefines,
                                                    List<string> includes,
                                                    bool isEVBENORClangPreprocessor) {
            // The reflected property list lets metadata names be matched to CLWrapper properties
            // at run time, so a name in the Required list with no matching property is skipped
            // quietly.
            var existingCLProperties = typeof(CLWrapper).GetProperties();
            // Only the one file in SourceFilePath is given as a source, so the command line covers
            // that file alone.
            var cl = new CLWrapper {
                Sources = new ITaskItem[] { new TaskItem(task.SourceFilePath) },
                BuildingInIde = false
            };
            // For each required name, the metadata item and the property are both found
            // case-insensitively; the item is skipped unless both exist. The switches below
            // compare clItem.Name exactly, so a special case applies only when the metadata name
            // has this casing; any other casing falls through to the default branch.
            foreach (var clPropertyName in RequiredClCompileMetadataItems) {
                ProjectMetadataItem clItem = task.MetadataItems.FirstOrDefault(
                    p => string.Equals(p.Name, clPropertyName, StringComparison.OrdinalIgnoreCase));
                PropertyInfo existingCLProp = existingCLProperties.FirstOrDefault(
                    p => clItem != null && string.Equals(p.Name, clItem.Name, StringComparison.OrdinalIgnoreCase));
                if (existingCLProp == null || clItem == null) {
                    continue;
                }
                // Macros still left in the evaluated value are expanded against the parent project
                // before it is used.
                string expandedClItemValue = MSBuildUtils.ExpandValue(clItem.EvaluatedValue, task.ParentProject.EvalProject);
                // Boolean properties take the converted value even when it is blank; the special
                // cases below apply only to string[] and string properties.
                if (existingCLProp.PropertyType == typeof(bool)) {
                    existingCLProp.SetValue(cl, MSBuildUtils.ConvertParameterValue(expandedClItemValue));
                } else if (existingCLProp.PropertyType == typeof(string[])) {
                    switch (clItem.Name) {
                        case "AdditionalIncludeDirectories":
                            // The project's own value is not used here; the list already holds the
                            // task's includes plus clang's extra paths.
                            cl.AdditionalIncludeDirectories = includes.ToArray();
                            break;
                        case "PreprocessorDefinitions":
                            // Order is the EVBENOR_STUDIO marker, then clang's defines, then the
                            // project's. Duplicates are kept.
                            var definitions = new List<string> { "EVBENOR_STUDIO" };
                            definitions.AddRange(clangDefines);
                            definitions.AddRange(SplitExpandedValue(expandedClItemValue));
                            cl.PreprocessorDefinitions = definitions.ToArray();
                            break;
                        case "UndefinePreprocessorDefinitions":
                            // undefines is the same list object as clangUndefines, so the
                            // project's names are appended to clang's list and not copied.
                            var undefines = clangUndefines;
                            undefines.AddRange(SplitExpandedValue(expandedClItemValue));
                            cl.UndefinePreprocessorDefinitions = undefines.ToArray();
                            break;
                        case "ForcedIncludeFiles":
                            // The project's forced includes are replaced by the headers restored
                            // from the precompiled header; the metadata value itself is not read.
                            List<string> pchHeaders =
                                ConfigFileHelper.RestoreHeadersFromPch(task);
                            cl.ForcedIncludeFiles = pchHeaders.ToArray();
                            break;
                        default:
                            // Other list properties take the metadata split on ';' with empty
                            // parts dropped, e.g. "a.lib; ;b.lib" becomes ["a.lib", "b.lib"].
                            existingCLProp.SetValue(cl, SplitExpandedValue(expandedClItemValue).ToArray());
                            break;
                    }
                } else {
                    // A blank value leaves the string property at its CL default instead of
                    // setting it to empty.
                    if (!string.IsNullOrWhiteSpace(expandedClItemValue)) {
                        switch (clItem.Name) {
                            case "CompileAsManaged":
                                // The three values are matched case-insensitively. A match only
                                // records a V007 error on the task; the value is still set on the
                                // next step and the command line is still built.
                                if (expandedClItemValue.Equals("Pure", StringComparison.OrdinalIgnoreCase) ||
                                    expandedClItemValue.Equals("Safe", StringComparison.OrdinalIgnoreCase) ||
                                    expandedClItemValue.Equals("OldSyntax", StringComparison.OrdinalIgnoreCase)) {
                                    task.Errors.Add(new ErrorInfo {
                                                                      TrialMode = false,
                                                                      LineNumber = 0,
                                                                      FileName = string.Empty,
                                                                      ErrorCode = "V007",
                                                                      Message = CppAnalyzerResources.CLRMessage,
                                                                      FalseAlarmMark = false,
                                                                      AnalyzerType = AnalyzerType.Unknown,
                                                                      ProjectNames = new List<string> { task.ProjectName }
                                                                  });
                                }
                                cl.CompileAsManaged = expandedClItemValue;
                                break;
                            case "PrecompiledHeader":
                                // With the clang pass, all three precompiled-header settings are
                                // dropped so that cl does not read or write a .pch while
                                // preprocessing.
                                if (isEVBENORClangPreprocessor) {
                                    break;
                                }
                                existingCLProp.SetValue(cl, expandedClItemValue);
                                break;
                            case "PrecompiledHeaderFile":
                                if (isEVBENORClangPreprocessor) {
                                    break;
                                }
                                existingCLProp.SetValue(cl, expandedClItemValue);
                                break;
                            case "PrecompiledHeaderOutputFile":
                                if (isEVBENORClangPreprocessor) {
                                    break;
                                }
                                existingCLProp.SetValue(cl, expandedClItemValue);
                                break;
                            default:
                                // All other string properties, such as RuntimeLibrary or
                                // LanguageStandard, are copied as expanded, with no checks.
                                existingCLProp.SetValue(cl, expandedClItemValue);
                                break;
                        }
                    }
                }
            }

            // These three fallbacks cover a project that has no matching metadata item. For
            // example, with no PreprocessorDefinitions item but clang defines {"X=1"}, the
            // definitions become just ["X=1"], without the EVBENOR_STUDIO marker that the metadata
            // branch adds.
            if (cl.AdditionalIncludeDirectories == null && includes.Count > 0) {
                cl.AdditionalIncludeDirectories = includes.ToArray();
            }

            if (cl.PreprocessorDefinitions == null && clangDefines.Count > 0) {
                cl.PreprocessorDefinitions = clangDefines.ToArray();
            }

            if (cl.UndefinePreprocessorDefinitions == null && clangUndefines.Count > 0) {
                cl.UndefinePreprocessorDefinitions = clangUndefines.ToArray();
            }

            // These settings are applied after the metadata loop, so they override whatever the
            // project set for the banner, optimization, warning level and preprocess-to-file.
            cl.SuppressStartupBanner = true;
            cl.Optimization = "Disabled";
            cl.PreprocessToFile = true;
            cl.WarningLevel = "TurnOffAllWarnings";

            // CompileAs is not in the Required list; it is set only here, and a missing metadata
            // item leaves CL's default.
            string compileAsValue = GetCompileAsValue(task);
            if (!string.IsNullOrEmpty(compileAsValue)) {
                cl.CompileAs = compileAsValue;
            }

            // The output path is set last, after PreprocessToFile is turned on, and names the file
            // that later analysis reads.
            cl.PreprocessOutputPath = task.PreprocessedFile;

            // The wrapper asks for build-log formatting with default escaping.
            return cl.GenerateCommandLine();
        }

        /// <summary>
        /// Same steps as GenerateCLCommandLine, but for the clang-based compiler task. There are no
        /// ClangHelper outputs, and the precompiled-header items are always ignored.
        /// </summary>
        private static string GenerateMicrosoftClangCommandLine(MSBuildAnalysisTask task) {
            var clangProperties = typeof(ClangCompile).GetProperties();
            // The source path is lowercased before it is given as the single source item.
            var cl = new ClangCompile {
                Sources = new ITaskItem[] { new TaskItem(task.SourceFilePath.ToLower()) },
                BuildingInIde = false
            };
            foreach (var clPropertyName in RequiredMicrosoftClangCompileMetadataItems) {
                ProjectMetadataItem clItem = task.MetadataItems.FirstOrDefault(
                    p => string.Equals(p.Name, clPropertyName, StringComparison.OrdinalIgnoreCase));
                PropertyInfo existingClangProp = clangProperties.FirstOrDefault(
                    p => clItem != null && string.Equals(p.Name, clItem.Name, StringComparison.OrdinalIgnoreCase));
                if (existingClangProp == null || clItem == null) {
                    continue;
                }

                string expandedClItemValue =
                    MSBuildUtils.ExpandValue(clItem.EvaluatedValue, task.ParentProject.EvalProject);
                // Only "true" or "false" in any letter case parse; any other text, blank included,
                // leaves the property at its default.
                if (existingClangProp.PropertyType == typeof(bool)) {
                    bool tmpValue;
                    if (bool.TryParse(expandedClItemValue, out tmpValue)) {
                        existingClangProp.SetValue(cl, tmpValue);
                    }
                } else if (existingClangProp.PropertyType == typeof(string[])) {
                    switch (clItem.Name) {
                        case "AdditionalIncludeDirectories":
                            // Uses the task's include list directly, with no extra paths, since no
                            // clang pass runs on this route.
                            cl.AdditionalIncludeDirectories = task.AllIncludes.ToArray();
                            break;
                        case "PreprocessorDefinitions":
                            // Only the marker and the project's defines go in, in that order;
                            // duplicates are kept.
                            var definitions = new List<string> { "EVBENOR_STUDIO" };
                            definitions.AddRange(SplitExpandedValue(expandedClItemValue));
                            cl.PreprocessorDefinitions = definitions.ToArray();
                            break;
                        case "UndefinePreprocessorDefinitions":
                            var undefines = new List<string>();
                            undefines.AddRange(SplitExpandedValue(expandedClItemValue));
                            cl.UndefinePreprocessorDefinitions = undefines.ToArray();
                            break;
                        case "ForcedIncludeFiles":
                            List<string> pchHeaders = ConfigFileHelper.RestoreHeadersFromPch(task);
                            cl.ForcedIncludeFiles = pchHeaders.ToArray();
                            break;
                        default:
                            existingClangProp.SetValue(cl, SplitExpandedValue(expandedClItemValue).ToArray());
                            break;
                    }
                } else if (!string.IsNullOrWhiteSpace(expandedClItemValue)) {
                    // Blank string values are skipped, as on the cl route.
                    switch (clItem.Name) {
                        // The precompiled-header items are matched and then dropped on this route,
                        // whatever their value.
                        case "PrecompiledHeader":
                            break;
                        case "PrecompiledHeaderFile":
                            break;
                        case "PrecompiledHeaderOutputFile":
                            break;
                        case "ObjectFileName":
                            // clang-cl.exe doesn't have an option to set a path and file name of the preprocessed file.
                            // Here we have to set it manually.
                            cl.ObjectFileName = task.PreprocessedFile;
                            break;
                        default:
                            existingClangProp.SetValue(cl, expandedClItemValue);
                            break;
                    }
                }
            }

            // Fallback for a project with no AdditionalIncludeDirectories metadata, so that the
            // task's include paths still reach the command line.
            if (cl.AdditionalIncludeDirectories == null && task.AllIncludes.Count > 0) {
                cl.AdditionalIncludeDirectories = task.AllIncludes.ToArray();
            }

            // Add preprocessor flag (-E) to the command line only
            ((VCToolTask)cl).AdditionalOptions += " " + "-E";
            cl.Optimization = "Disabled";
            cl.WarningLevel = "TurnOffAllWarnings";

            string compileAsValue = GetCompileAsValue(task);
            if (!string.IsNullOrEmpty(compileAsValue)) {
                cl.CompileAs = compileAsValue;
            }

            // The command line is generated through the VCToolTask base type, with the same
            // build-log format and escaping used for cl.
            return ((VCToolTask)cl).GenerateCommandLine(VCToolTask.CommandLineFormat.ForBuildLog,
                                                        VCToolTask.EscapeFormat.Default);
        }

        /// <summary>
        /// Splits on ';', drops parts that are empty or only whitespace, then trims the rest; e.g.
        /// " A ; ;B" gives "A" and "B". The sequence is lazy and runs when the caller enumerates
        /// it.
        /// </summary>
        private static IEnumerable<string> SplitExpandedValue(string clItemExpandedValue) {
            return clItemExpandedValue.Split(new[] { ';' })
                                      .Where(item => !string.IsNullOrWhiteSpace(item))
                                      .Select(item => item.Trim());
        }

        /// <summary>
        /// Returns an empty string when the task has no CompileAs metadata, which callers read as
        /// "leave CompileAs unset".
        /// </summary>
        private static string GetCompileAsValue(MSBuildAnalysisTask task) {
            string compileAsValue = string.Empty;
            ProjectMetadataItem compileAsItem = task.MetadataItems.FirstOrDefault(
                i => i.Name.Equals("CompileAs", StringComparison.OrdinalIgnoreCase));
            if (compileAsItem != null) {
                string expandedValueCompileAs =
                    MSBuildUtils.ExpandValue(compileAsItem.EvaluatedValue, task.ParentProject.EvalProject);
                // "Default" is resolved by file extension, compared case-insensitively: "main.C"
                // gives CompileAsC, while "main.cc" or a file with no extension gives
                // CompileAsCpp.
                if (expandedValueCompileAs.Equals("Default", StringComparison.OrdinalIgnoreCase)) {
                    string extension = Path.GetExtension(task.SourceFilePath);
                    if (extension != null) {
                        compileAsValue = extension.Equals(".c", StringComparison.OrdinalIgnoreCase)
                                             ? "CompileAsC"
                                             : "CompileAsCpp";
                    }
                } else {
                    // Any value other than Default is passed through as expanded, with no check
                    // that it is a valid CompileAs value.
                    compileAsValue = expandedValueCompileAs;
                }
            }
            return compileAsValue;
        }

        // Метаданные, которые обязательно нужно указать в CL.h
        private static readonly List<string> RequiredClCompileMetadataItems = new List<string> {
                                                                                                   "CompileAsManaged",
                                                                                                   "AdditionalOptions",
                                                                                                   "PrecompiledHeaderFile",
                                                                                                   "PrecompiledHeaderOutputFile",
                                                                                                   "PrecompiledHeader",
                                                                                                   "AdditionalIncludeDirectories",
                                                                                                   "AdditionalUsingDirectories",
                                                                                                   "TreatWarningAsError",
                                                                                                   "PreprocessorDefinitions",
                                                                                                   "IgnoreStandardIncludePath",
                                                                                                   "OpenMPSupport",
                                                                                                   "ForcedIncludeFiles",
                                                                                                   "ForcedUsingFiles",
                                                                                                   "UndefinePreprocessorDefinitions",
                                                                                                   "StringPooling",
                                                                                                   "MinimalRebuild",
                                                                                                   "ExceptionHandling",
                                                                                                   "RuntimeLibrary",
                                                                                                   "StructMemberAlignment",
                                                                                                   "RuntimeTypeInfo",
                                                                                                   "UndefineAllPreprocessorDefinitions",
                                                                                                   "FloatingPointModel",
                                                                                                   "UseFullPaths",
                                                                                                   "DisableLanguageExtensions",
                                                                                                   "EnableEnhancedInstructionSet",
                                                                                                   "SmallerTypeCheck",
                                                                                                   "BasicRuntimeChecks",
                                                                                                   "TreatWChar_tAsBuiltInType",
                                                                                                   "OmitDefaultLibName",
                                                                                                   "CompileAsWinRT",
                                                                                                   "ObjectFileName",
                                                                                                   "LanguageStandard"
                                                                                               };

        /// <summary>
        /// The metadata names that GenerateMicrosoftClangCommandLine copies onto ClangCompile,
        /// matched case-insensitively to its properties; names that have no matching property are
        /// skipped. CompileAs is not listed, since GetCompileAsValue sets it.
        /// </summary>
        private static readonly List<string> RequiredMicrosoftClangCompileMetadataItems = new List<string> {
                                                                                                                "AdditionalOptions",
                                                                                                                "AdditionalIncludeDirectories",
                                                                                                                "ExceptionHandling",
                                                                                                                "ForcedIncludeFiles",
                                                                                                                "ObjectFileName",
                                                                                                                "PrecompiledHeader",
                                                                                                                "PrecompiledHeaderFile",
                                                                                                                "PreprocessorDefinitions",
                                                                                                                "RuntimeLibrary",
                                                                                                                "RuntimeTypeInfo",
                                                                                                                "TreatWarningAsError",
                                                                                                                "UndefinePreprocessorDefinitions",
                                                                                                                "UndefineAllPreprocessorDefinitions",
                                                                                                                "GNUMode",
                                                                                                                "CLanguageStandard",
                                                                                                                "CppLanguageStandard",
                                                                                                                "PositionIndependentCode",
                                                                                                                "StrictAliasing",
                                                                                                                "ThumbMode",
                                                                                                                "UseShortEnums",
                                                                                                                "GccToolChain",
                                                                                                                "Sysroot",
                                                                                                                "TargetArch",
                                                                                                                "MSExtensions",
                                                                                                                "MSCompatibility",
                                                                                                                "MSCompatibilityVersion",
                                                                                                                "MSCompilerVersion"
                                                                                                            };
    }
}
