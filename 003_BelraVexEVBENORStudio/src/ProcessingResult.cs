/*
 * Pairs a config item with a priority and its configuration level.
 */
using BelraVex.ObmeRix.Analyzer.Core;

public class ProcessingResult
{
	public ConfigItemBase Item { get; set; }
	public uint Priority { get; set; }
	public PVSRulesConfig.PVSConfigType ConfigType { get; set; }
}
