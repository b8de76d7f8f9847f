/*
 * Collects rules configs without changing existing instances: adding a config returns a new
 * aggregator whose sequence is the old one with the new config appended. GetAllRulesConfigs folds
 * the collected configs in insertion order through MergeConfig.
 */
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.UnityExtension;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class PVSRulesConfigAggregator
	{
		private IEnumerable<PVSRulesConfig> _pvsRulesConfigs = new List<PVSRulesConfig>();

		internal PVSRulesConfig GetAllRulesConfigs()
		{
			// Starting from Empty means an aggregator with no configs added yields Empty.
			var resConfig = PVSRulesConfig.Empty;

			foreach (var config in _pvsRulesConfigs)
			{
                resConfig = PVSRulesConfig.MergeConfig(resConfig, config);
			}

			return resConfig;
		}

		internal PVSRulesConfigAggregator AddNewRulesConfig(PVSRulesConfig rulesConfig)
		{
			var newAggregator = new PVSRulesConfigAggregator()
			{
				_pvsRulesConfigs = _pvsRulesConfigs.Concat(new PVSRulesConfig[] {rulesConfig})
			};
			return newAggregator;
		}

		internal PVSRulesConfigAggregator AddSolutionPVSRulesConfigs(string pathSolutionFile)
		{
			var solutionFilesPath = Utils.GetSolutionDirectories(pathSolutionFile);

			// The solution-level config is built from the solution's directories and appended like
			// any other config.
			return AddNewRulesConfig(PVSRulesConfig.GetRulesConfig(PVSRulesConfig.GetPvsConfigsFromSolutionItems(solutionFilesPath), 
				PVSRulesConfig.PVSConfigType.SolutionLevel));
		}
	}
}
