/*
 * Common shape of a processing result, exposing settable raw information and a configuration type.
 */
using BelraVex.ObmeRix.Analyzer.Core.EVBENORRulesConfig;

internal interface IProcessingResult
{
    RawInfo RawInfo
    {
        get;
        set;
    }

    EVBENORConfigType ConfigType
    {
        get;
        set;
    }
}
