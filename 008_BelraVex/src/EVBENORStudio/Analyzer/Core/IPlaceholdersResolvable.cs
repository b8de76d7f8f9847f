/*
 * Pairs two contracts: a processing result that substitutes placeholders using a container, and
 * the container that holds placeholder-to-value pairs and yields a rules configuration with them
 * resolved.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    internal interface IPlaceholdersResolvable : IProcessingResult
    {
        void TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer);
    }

    internal interface IPlaceholdersToValuesContainer
    {
        EVBENORRulesConfig TryResolvePlaceholders();

        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<String, String>> PlacheholdersToValues
        {
            get;
            set;
        }
    }
}
