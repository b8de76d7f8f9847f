/*
 * Holds a config item together with its priority and the config level it came from.
 */
using System;
using BelraVex.ObmeRix.Analyzer.Core;

public class ProcessingResult
{
    public ConfigItemBase Item { get; set; }
    public UInt32 Priority { get; set; }
    public EVBENORRulesConfig.EVBENORConfigType ConfigType { get; set; }
}
