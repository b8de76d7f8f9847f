using BelraVex.ObmeRix.Analyzer;
using static BelraVex.ObmeRix.Analyzer.Core.PVSRulesConfig;

/// <summary>
/// Captures result of any parsing on the config string.
/// </summary>
internal interface IProcessingResult
{
	/// <summary>
	/// This is the raw config line the result was parsed from.
	/// </summary>
	RawInfo RawInfo { get; set; }

	/// <summary>
	/// This tells which configuration source produced the result.
	/// </summary>
	PVSConfigType ConfigType { get; set; }
}
