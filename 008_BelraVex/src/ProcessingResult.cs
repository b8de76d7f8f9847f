/*
 * Carries one config item together with its unsigned priority and the analyzer config type it
 * belongs to.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using Newtonsoft.Json;
using BelraVex.ObmeRix.Infrastructure.Utils.Logger.ConfigComponents;
using BelraVex.ObmeRix.Processing.ConfigHandler;
using EVBENOR_Studio_Cmd.MessageHandler;

public class ProcessingResult
{
    public ConfigItemBase Item { get; set; }
    public uint Priority { get; set; }
    public EVBENORRulesConfig.EVBENORConfigType ConfigType { get; set; }
}
