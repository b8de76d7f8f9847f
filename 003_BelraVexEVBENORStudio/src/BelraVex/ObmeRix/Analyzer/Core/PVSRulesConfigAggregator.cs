/*
 * Builds up rules configs without changing existing aggregators, since each add returns a new
 * aggregator holding the old sequence plus one config. GetAllRulesConfigs then folds them in order
 * with MergeConfig.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class PVSRulesConfigAggregator
    {
        IEnumerable<PVSRulesConfig> PvsRulesConfigs = new List<PVSRulesConfig>();

        internal PVSRulesConfig GetAllRulesConfigs()
		{
			// Starting from Empty means an aggregator with no configs yields Empty.
			PVSRulesConfig retVal = PVSRulesConfig.Empty;

			foreach( PVSRulesConfig config in PvsRulesConfigs )
			{
				retVal = PVSRulesConfig.MergeConfig( retVal, config );
			}
			return retVal;
		}

		internal PVSRulesConfigAggregator AddNewRulesConfig( PVSRulesConfig rulesConfig )
		{
            var aggregator = new PVSRulesConfigAggregator();
            // Concat is deferred, so chained adds are enumerated only when merging.
            aggregator.PvsRulesConfigs = PvsRulesConfigs.Concat(new[] { rulesConfig });
            return aggregator;
		}

		internal PVSRulesConfigAggregator AddSolutionPVSRulesConfigs(string pathSolutionFile)
		{
			List<string> solutionDirectories = Utils.GetSolutionDirectories( pathSolutionFile );
			return AddNewRulesConfig( PVSRulesConfig.GetRulesConfig( PVSRulesConfig.GetPvsConfigsFromSolutionItems( solutionDirectories ), PVSRulesConfig.PVSConfigType.SolutionLevel ) );
		}
    }
}
