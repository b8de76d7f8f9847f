using BelraVex.ObmeRix.Analyzer.Core;

/// <summary>
/// Outcome of processing one configuration item, with its priority and the kind of configuration it
/// came from.
/// </summary>
public class ProcessingResult
{
	/// <summary>
	/// Item of virtual solution tree
	/// </summary>
	public ConfigItemBase Item { get; set; }
	public uint Priority { get; set; }
	public PVSRulesConfig.PVSConfigType ConfigType { get; set; }
}
