namespace BelraVex.ObmeRix.CLMonitoring
{
	/// <summary>
	/// What one argument of a compiler command line is, as CommandLineArguments sorts it.
	/// </summary>
	public enum ArgumentIdentity
	{
		UnknownCompilerFlag,
		OtherParameter,
		SourceFile,
		DefineFlag,
		IncludeFlag,
		OutputFlag,
		LanguageStandard,
		PrecompileHeaderCreate,
		PrecompileHeaderUse,
		PrecompileHeaderPath,
		FlagToSkipAfter,
		BackEndFlag,
		PassOptionToPreprocessorFlag,
		IgnoreProcess,
		OtherCompilerFlagToRemoveForPreprocessingWithoutParameter,
		OtherCompilerFlagToRemoveForPreprocessingWithParameter,
		OtherCompilerFlagToRemoveForPreprocessingWithSeparatedParameter
	}

	/// <summary>
	/// One parsed compiler argument: its flag (or the whole argument when it is no flag) and its
	/// parameter, and whether it is left out of the preprocessing command line.
	/// </summary>
	public class CompilerArgument
	{
		public CLMonitoringPreprocessor Preprocessor { get; }
		public ArgumentIdentity Identify { get; }
		public bool RemoveForPreprocessing { get; }
		public string Flag { get; }
		public string Parameter { get; }

		public CompilerArgument(CLMonitoringPreprocessor preprocessor, ArgumentIdentity identity, bool removeForPreprocessing, string flag, string parameter = "")
		{
			Preprocessor = preprocessor;
			Identify = identity;
			RemoveForPreprocessing = removeForPreprocessing;
			Flag = flag;
			Parameter = parameter;
		}
	}
}
