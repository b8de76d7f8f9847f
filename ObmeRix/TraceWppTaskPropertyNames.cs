/*
 * Declares a fixed set of string constants whose values are the constants' own names, for use as
 * property names.
 */
namespace BelraVex.ObmeRix
{
    public class TraceWppTaskPropertyNames
    {
        /// <summary>
        /// nameof makes each value equal its identifier, so renaming a constant also changes its
        /// string; being const, the values are copied into calling assemblies at compile time,
        /// which must be rebuilt to see a change.
        /// </summary>
        public const string AddAlternateNameToMessageGUID = nameof(AddAlternateNameToMessageGUID);
        public const string AddControlGUID = nameof(AddControlGUID);
        public const string AdditionalConfigurationFile = nameof(AdditionalConfigurationFile);
        public const string AdditionalIncludeDirectories = nameof(AdditionalIncludeDirectories);
        public const string AdditionalOptions = nameof(AdditionalOptions);
        public const string AlternateConfigurationFile = nameof(AlternateConfigurationFile);
        public const string ConfigurationDirectories = nameof(ConfigurationDirectories);
        public const string DllMacro = nameof(DllMacro);
        public const string FileExtensions = nameof(FileExtensions);
        public const string GenerateUsingTemplateFile = nameof(GenerateUsingTemplateFile);
        /// <summary>
        /// The value keeps this exact spelling and casing, since nameof copies the identifier as
        /// written.
        /// </summary>
        public const string IgnoreExclamationmarks = nameof(IgnoreExclamationmarks);
        public const string KernelMode = nameof(KernelMode);
        public const string MinimalRebuildFromTracking = nameof(MinimalRebuildFromTracking);
        public const string NumericBaseForFormatStrings = nameof(NumericBaseForFormatStrings);
        public const string OutputDirectory = nameof(OutputDirectory);
        public const string PreprocessorDefinitions = nameof(PreprocessorDefinitions);
        public const string PreserveExtensions = nameof(PreserveExtensions);
        public const string RecorderEnabled = nameof(RecorderEnabled);
        public const string ScanConfigurationData = nameof(ScanConfigurationData);
        public const string SearchString = nameof(SearchString);
        public const string TraceFunction = nameof(TraceFunction);

    }
}
