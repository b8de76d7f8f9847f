/*
 * String constants naming MSBuild properties, item types, elements, attributes and metadata, one
 * class per kind, so lookups refer to a constant rather than repeating the literal. MSBuild
 * matches these names without regard to case. Most values equal their constant names;
 * ClCompileMetadata also holds a few metadata values, and one name differs from its value.
 */
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix {
    /// <summary>
    /// Property names, each value equal to its constant name.
    /// </summary>
    public class MSBuildProperties {
        /// <summary>
        /// Configuration and Platform together form a configuration label such as Debug|x64.
        /// </summary>
        public const string Configuration = "Configuration";
        public const string ConfigurationType = "ConfigurationType";
        /// <summary>
        /// DefaultPlatformToolset is the toolset an install provides by default, while
        /// PlatformToolset is the one a project selects.
        /// </summary>
        public const string DefaultPlatformToolset = "DefaultPlatformToolset";
        public const string ExecutablePath = "ExecutablePath";
        public const string IncludePath = "IncludePath";
        public const string PublicIncludeDirectories = "PublicIncludeDirectories";
        public const string LibraryPath = "LibraryPath";
        public const string Platform = "Platform";
        public const string PlatformToolset = "PlatformToolset";
        public const string ProjectConfiguration = "ProjectConfiguration";
        public const string ProjectGuid = "ProjectGuid";
        public const string ProjectName = "ProjectName";
        public const string ReferencePath = "ReferencePath";
        public const string SolutionDir = "SolutionDir";
        public const string SolutionName = "SolutionName";
        public const string SolutionPath = "SolutionPath";
        public const string TLogLocation = "TLogLocation";
        public const string TargetPath = "TargetPath";
        public const string VCInstallDir = "VCInstallDir";
        /// <summary>
        /// VCTargetsPath points to the Visual C++ MSBuild targets directory; VCToolsVersion and
        /// VCInstallDir locate the tools.
        /// </summary>
        public const string VCTargetsPath = "VCTargetsPath";
        public const string VCToolsVersion = "VCToolsVersion";
        public const string VisualStudioVersion = "VisualStudioVersion";
        public const string WP80ToolSetPath = "WP80ToolSetPath";
        /// <summary>
        /// TraceWpp names configure the WPP tracing tool, and the Track and Tracker names control
        /// file-access tracking.
        /// </summary>
        public const string TraceWppToolArchitecture = "TraceWppToolArchitecture";
        public const string TraceWppToolExe = "TraceWppToolExe";
        public const string TraceWppToolPath = "TraceWppToolPath";
        public const string TraceWppTrackerFrameworkPath = "TraceWppTrackerFrameworkPath";
        public const string TraceWppTrackerSdkPath = "TraceWppTrackerSdkPath";
        public const string TrackFileAccess = "TrackFileAccess";
        public const string TrackerFrameworkPath = "TrackerFrameworkPath";
        public const string TrackerLogDirectory = "TrackerLogDirectory";

        /// <summary>
        /// TargetFramework holds one framework, while TargetFrameworks holds a semicolon-separated
        /// list for multi-targeting SDK projects.
        /// </summary>
        public const string TargetFramework = "TargetFramework";
        public const string TargetFrameworks = "TargetFrameworks";
        public const string TargetFrameworkVersion = "TargetFrameworkVersion";

        /// <summary>
        /// DefineConstants is a semicolon-separated symbol list for managed compilers; the names
        /// after it are .NET SDK properties.
        /// </summary>
        public const string DefineConstants = "DefineConstants";
        public const string RuntimeIdentifier = "RuntimeIdentifier";
        public const string NetCoreTargetingPackRoot = "NetCoreTargetingPackRoot";
        public const string BundledNETStandardPackageVersion = "BundledNETStandardPackageVersion";
        public const string BundledNETCoreAppPackageVersion = "BundledNETCoreAppPackageVersion";
        public const string PreferredToolArchitecture = "PreferredToolArchitecture";
    }

    /// <summary>
    /// Item type names: ClCompile and ClInclude are C++ source and header items, and Compile is the
    /// managed source item.
    /// </summary>
    public class MSBuildItems {
        public const string ClCompile = "ClCompile";
        public const string ClInclude = "ClInclude";
        public const string Compile = "Compile";
        public const string Content = "Content";
        public const string CustomBuildStep = "CustomBuildStep";
        public const string CustomBuild = "CustomBuild";
        public const string OtherWpp = "OtherWpp";
        /// <summary>
        /// The reference item types MSBuild uses for projects, shared frameworks, NuGet packages
        /// and assemblies.
        /// </summary>
        public const string ProjectReference = "ProjectReference";
        public const string FrameworkReference = "FrameworkReference";
        public const string PackageReference = "PackageReference";
        public const string Reference = "Reference";
    }

    /// <summary>
    /// XML element name for a property group block in a project file.
    /// </summary>
    public class MSBuildElements {
        public const string PropertyGroup = "PropertyGroup";
    }

    /// <summary>
    /// Attribute whose expression decides whether an element is applied.
    /// </summary>
    public class MSBuildAttributes {
        public const string Condition = "Condition";
    }

    /// <summary>
    /// CustomBuild and CustomBuildStep items both store their command under metadata named Command,
    /// so the two constants share one value.
    /// </summary>
    public class MSBuildMiscMetadata {
        public const string CustomBuild_Command = "Command";
        public const string CustomBuildStep_Command = "Command";
        /// <summary>
        /// Metadata name Project; ProjectReference items use it for the referenced project's GUID.
        /// </summary>
        public const string ProjectMetadataItem = "Project";
    }

    /// <summary>
    /// Metadata names on ClCompile items; list-valued ones such as AdditionalIncludeDirectories and
    /// PreprocessorDefinitions are semicolon-separated.
    /// </summary>
    public class ClCompileMetadata {
        public const string AdditionalIncludeDirectories = "AdditionalIncludeDirectories";
        public const string AdditionalOptions = "AdditionalOptions";
        public const string AdditionalUsingDirectories = "AdditionalUsingDirectories";
        public const string BasicRuntimeChecks = "BasicRuntimeChecks";
        public const string CLanguageStandard = "CLanguageStandard";
        /// <summary>
        /// CompileAs is a metadata name, while CompileAsC, CompileAsCpp and Default are values it
        /// takes.
        /// </summary>
        public const string CompileAs = "CompileAs";
        public const string CompileAsC = "CompileAsC";
        public const string CompileAsCpp = "CompileAsCpp";
        public const string CompileAsDefault = "Default";
        /// <summary>
        /// CompileAsManaged is a name, while OldSyntax, Pure and Safe are values it can hold.
        /// </summary>
        public const string CompileAsManaged = "CompileAsManaged";
        public const string CompileAsManaged_OldSyntax = "OldSyntax";
        public const string CompileAsManaged_Pure = "Pure";
        public const string CompileAsManaged_Safe = "Safe";
        public const string CompileAsWinRT = "CompileAsWinRT";
        public const string CppLanguageStandard = "CppLanguageStandard";
        public const string DisableLanguageExtensions = "DisableLanguageExtensions";
        public const string EnableEnhancedInstructionSet = "EnableEnhancedInstructionSet";
        public const string ExceptionHandling = "ExceptionHandling";
        /// <summary>
        /// ExcludedFromBuild is set to true on items the build skips.
        /// </summary>
        public const string ExcludedFromBuild = "ExcludedFromBuild";
        public const string ExternalIncludePath = "ExternalIncludePath";
        public const string ExternalWarningLevel = "ExternalWarningLevel";
        public const string FloatingPointModel = "FloatingPointModel";
        public const string ForcedIncludeFiles = "ForcedIncludeFiles";
        public const string ForcedUsingFiles = "ForcedUsingFiles";
        public const string GNUMode = "GNUMode";
        public const string GccToolChain = "GccToolChain";
        public const string IgnoreStandardIncludePath = "IgnoreStandardIncludePath";
        public const string LanguageStandard = "LanguageStandard";
        public const string MSCompatibility = "MSCompatibility";
        public const string MSCompatibilityVersion = "MSCompatibilityVersion";
        public const string MSCompilerVersion = "MSCompilerVersion";
        public const string MSExtensions = "MSExtensions";
        public const string MinimalRebuild = "MinimalRebuild";
        public const string ObjectFileName = "ObjectFileName";
        public const string OmitDefaultLibName = "OmitDefaultLibName";
        public const string OpenMPSupport = "OpenMPSupport";
        public const string PositionIndependentCode = "PositionIndependentCode";
        public const string ConformanceMode = "ConformanceMode";
        /// <summary>
        /// PrecompiledHeader takes values such as Use, Create or NotUsing, and
        /// PrecompiledHeaderFile names the header.
        /// </summary>
        public const string PrecompiledHeader = "PrecompiledHeader";
        public const string PrecompiledHeaderFile = "PrecompiledHeaderFile";
        public const string PrecompiledHeaderOutputFile = "PrecompiledHeaderOutputFile";
        public const string PreprocessorDefinitions = "PreprocessorDefinitions";
        /// <summary>
        /// The value, UseStandardPreprocessor, differs from the constant's name; the value is what
        /// gets matched.
        /// </summary>
        public const string UseStandardConformingPreprocessor = "UseStandardPreprocessor";
        public const string RuntimeLibrary = "RuntimeLibrary";
        public const string RuntimeTypeInfo = "RuntimeTypeInfo";
        public const string SmallerTypeCheck = "SmallerTypeCheck";
        public const string StrictAliasing = "StrictAliasing";
        public const string StringPooling = "StringPooling";
        public const string StructMemberAlignment = "StructMemberAlignment";
        public const string Sysroot = "Sysroot";
        public const string TargetArch = "TargetArch";
        public const string ThumbMode = "ThumbMode";
        public const string TreatWChar_tAsBuiltInType = "TreatWChar_tAsBuiltInType";
        public const string TreatWarningAsError = "TreatWarningAsError";
        public const string UndefineAllPreprocessorDefinitions = "UndefineAllPreprocessorDefinitions";
        /// <summary>
        /// UndefinePreprocessorDefinitions lists individual macros, while
        /// UndefineAllPreprocessorDefinitions is a single true or false switch.
        /// </summary>
        public const string UndefinePreprocessorDefinitions = "UndefinePreprocessorDefinitions";
        public const string UseFullPaths = "UseFullPaths";
        public const string UseShortEnums = "UseShortEnums";
    }

    /// <summary>
    /// Metadata names for WPP tracing settings, each value equal to its constant name.
    /// </summary>
    public class TraceWppMetadata {
        public const string WppAddAlternateNameToMessageGUID = "WppAddAlternateNameToMessageGUID";
        public const string WppAddControlGUID = "WppAddControlGUID";
        public const string WppAdditionalConfigurationFile = "WppAdditionalConfigurationFile";
        public const string WppAdditionalIncludeDirectories = "WppAdditionalIncludeDirectories";
        public const string WppAdditionalOptions = "WppAdditionalOptions";
        public const string WppAlternateConfigurationFile = "WppAlternateConfigurationFile";
        public const string WppConfigurationDirectories = "WppConfigurationDirectories";
        public const string WppDllMacro = "WppDllMacro";
        /// <summary>
        /// WppEnabled is a true or false switch deciding whether WPP runs on an item.
        /// </summary>
        public const string WppEnabled = "WppEnabled";
        public const string WppFileExtensions = "WppFileExtensions";
        public const string WppGenerateUsingTemplateFile = "WppGenerateUsingTemplateFile";
        public const string WppIgnoreExclamationmarks = "WppIgnoreExclamationmarks";
        public const string WppKernelMode = "WppKernelMode";
        public const string WppMinimalRebuildFromTracking = "WppMinimalRebuildFromTracking";
        public const string WppNumericBaseForFormatStrings = "WppNumericBaseForFormatStrings";
        public const string WppOutputDirectory = "WppOutputDirectory";
        public const string WppPreprocessorDefinitions = "WppPreprocessorDefinitions";
        public const string WppPreserveExtensions = "WppPreserveExtensions";
        public const string WppRecorderEnabled = "WppRecorderEnabled";
        public const string WppScanConfigurationData = "WppScanConfigurationData";
        public const string WppSearchString = "WppSearchString";
        public const string WppTraceFunction = "WppTraceFunction";
        public const string WppTrackerLogDirectory = "WppTrackerLogDirectory";
    }
}
