/*
 * Collects rule configs and folds them into one merged config. Each add returns a new aggregator
 * whose sequence is this one's followed by the new config, and the current instance is left
 * unchanged. GetAllRulesConfigs merges the configs in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// Класс для сбора конфигов evbenorConfig в соответствии с их приоритетом 
    /// </summary>
    public class EVBENORRulesConfigAggregator
    {
        private IEnumerable<EVBENORRulesConfig> _evbenorRulesConfigs = new List<EVBENORRulesConfig>();
        internal EVBENORRulesConfig GetAllRulesConfigs()
        {
            // Merging starts from Empty, so with no configs added the result is Empty itself.
            EVBENORRulesConfig allRules = EVBENORRulesConfig.Empty;
            foreach (EVBENORRulesConfig rulesConfig in this._evbenorRulesConfigs)
                allRules = EVBENORRulesConfig.MergeConfig(allRules, rulesConfig);
            return allRules;
        }

        internal EVBENORRulesConfigAggregator AddNewRulesConfig(EVBENORRulesConfig rulesConfig)
        {
            EVBENORRulesConfigAggregator newAgg = new EVBENORRulesConfigAggregator();
            newAgg._evbenorRulesConfigs = this._evbenorRulesConfigs.Concat(new []{rulesConfig});
            return newAgg;
        }
        internal EVBENORRulesConfigAggregator AddSolutionEVBENORRulesConfigs(string pathSolutionFile)
        {
            // Config files are looked up in the solution's directories and tagged as solution
            // level before being appended.
            var solutionDirs = Utils.GetSolutionDirectories(pathSolutionFile);
            return AddNewRulesConfig(EVBENORRulesConfig.GetRulesConfig(
                EVBENORRulesConfig.GetEvbenorConfigsFromSolutionItems(solutionDirs),
                EVBENORRulesConfig.EVBENORConfigType.SolutionLevel));
        }
    }
}
