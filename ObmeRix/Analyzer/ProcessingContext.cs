/*
 * Mutable holder of processing settings that callers set and read through internal properties.
 */
using System;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer
{
    class ProcessingContext
    {
        internal UInt32 Priority { get; set; }
        internal bool IsIgnoreGlobalConfig { get; set; }

        internal PVSRulesConfig.PVSConfigType ConfigType { get; set; }
    }
}
