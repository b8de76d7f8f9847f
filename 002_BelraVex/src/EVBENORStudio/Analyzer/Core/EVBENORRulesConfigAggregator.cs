/*
 * Gathers rules configs and folds them into one by merging them in the order they were added,
 * starting from Empty. Adding never changes an aggregator; it returns a new one whose sequence is
 * the old sequence with the new config appended.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class EVBENORRulesConfigAggregator
    {
        #region Private fields

        private IEnumerable<EVBENORRulesConfig> _evbenorRulesConfigs = new List<EVBENORRulesConfig>();

        #endregion

        #region Internal methods

        internal EVBENORRulesConfig GetAllRulesConfigs()
        {
            EVBENORRulesConfig rulesConfig = EVBENORRulesConfig.Empty;
            foreach (EVBENORRulesConfig item in _evbenorRulesConfigs)
            {
                // Each config is merged onto the result of all earlier ones, so order of addition
                // matters; with no configs, Empty is returned unchanged.
                rulesConfig = EVBENORRulesConfig.MergeConfig(rulesConfig, item);
            }
            return rulesConfig;
        }

        internal EVBENORRulesConfigAggregator AddNewRulesConfig(EVBENORRulesConfig rulesConfig)
        {
            var config = new EVBENORRulesConfigAggregator
            {
                _evbenorRulesConfigs = _evbenorRulesConfigs.Concat(new EVBENORRulesConfig[] { rulesConfig })
            };
            return config;
        }

        internal EVBENORRulesConfigAggregator AddSolutionEVBENORRulesConfigs(string pathSolutionFile)
        {
            List<string> solutionDirs =  Utils.GetSolutionDirectories(pathSolutionFile);
            // Configs found in the solution's directories are tagged SolutionLevel and appended
            // through AddNewRulesConfig, so callers must use the returned aggregator.
            return AddNewRulesConfig(EVBENORRulesConfig.GetRulesConfig(
                        EVBENORRulesConfig.GetEvbenorConfigsFromSolutionItems(solutionDirs), EVBENORRulesConfig.EVBENORConfigType.SolutionLevel));
        }
        #endregion
    }
}
