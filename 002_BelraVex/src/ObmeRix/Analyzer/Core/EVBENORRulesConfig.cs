/*
 * Interfaces for config processing results: each result carries its RawInfo and config type, and
 * subtypes add a step that resolves paths against a root directory or fills placeholders from a
 * container.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core.ConfigFile;

internal interface IProcessingResult
{
    RawInfo RawInfo { get; set; }

    BelraVex.ObmeRix.Analyzer.Core.EVBENORRulesConfig.EVBENORConfigType ConfigType { get; set; }
}

namespace BelraVex.ObmeRix.Analyzer.Core
{
    internal interface IPathContainable : IProcessingResult
    {
        void ResolvePath(string rootDir);
    }

    internal interface IPlaceholdersResolvable : IProcessingResult
    {
        void TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer);
    }

    internal interface IPlaceholdersToValuesContainer
    {
        EVBENORRulesConfig TryResolvePlaceholders();

        /// <summary>
        /// Pairs that map each placeholder name to its value.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> PlacheholdersToValues { get; set; }
    }
}
