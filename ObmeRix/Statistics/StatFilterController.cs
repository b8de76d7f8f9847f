/*
 * Prunes a list of run statistics in place using a StatFilterEntity and a collection of disabled
 * error codes. Filter first drops runs outside the time window. For each kept run it then removes
 * analyzer groups whose four level flags are all off and strips disabled codes from the remaining
 * groups. Finally it removes entries at levels 1 to 3 whose flag is off. The list and its nested
 * dictionaries are changed directly rather than copied.
 */
using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Statistics
{
    public sealed class StatFilterController {
        private readonly StatFilterEntity _filterEntity;
        private readonly ICollection<String> _disabledErrors;

        public StatFilterController(StatFilterEntity filterEntity, ICollection<String> disabledErrors) {
            _filterEntity = filterEntity;
            _disabledErrors = disabledErrors;
        }

        public void Filter(ref IList<AnalysisRunStatistics> analysisRunStats)
        {
            // Walks from the end so that removing a run does not shift the items not yet visited.
            for (var index = analysisRunStats.Count - 1; index >= 0; index--) {
                var runStatistics = analysisRunStats[index];
                // Both bounds are inclusive, so a run stamped exactly at MinStamp or MaxStamp
                // stays.
                if (runStatistics.CreationStamp < _filterEntity.MinStamp ||
                    runStatistics.CreationStamp > _filterEntity.MaxStamp) {
                    analysisRunStats.Remove(runStatistics);
                    continue;
                }

                // Groups are gathered here and removed after the loop, so Groups is not modified
                // while the foreach walks it.
                var groupsToDelete = new HashSet<AnalyzerType>();
                foreach (var analyzerGroup in runStatistics.Groups) {
                    var analyzerType = analyzerGroup.Key;
                    var filterLevels = _filterEntity[analyzerType];
                    // Level0 matters only here: a group survives if any flag is on, and the
                    // per-level pruning below never removes level 0. For example, flags (true,
                    // false, false, false) keep the group but drop its level 1, 2 and 3 entries.
                    if (!(filterLevels.Level0 | filterLevels.Level1 | filterLevels.Level2 | filterLevels.Level3)) {
                        groupsToDelete.Add(analyzerType);
                        continue;
                    }
                    FilterCodes(analyzerGroup.Value);

                    if (analyzerGroup.Value.Codes.Count == 0) {
                        continue;
                    }

                    foreach (var errorCodeStat in analyzerGroup.Value.Codes) {
                        FilterLevels(errorCodeStat.Value, analyzerType);
                    }
                }
                foreach (var analyzerType in groupsToDelete) {
                    runStatistics.Groups.Remove(analyzerType);
                }
            }
        }

        private void FilterCodes(AnalyzerTypeStatistics analyzerGroup)
        {
            // Each disabled code is removed from this group by exact key.
            foreach (var disabledError in _disabledErrors)
            {
                analyzerGroup.Codes.Remove(disabledError);
            }
        }

        private void FilterLevels(ErrorCodeStatistics codeStatistics, AnalyzerType analyzerType)
        {
            foreach (var levelToDelete in CollectLevelsToDelete(codeStatistics, analyzerType))
            {
                codeStatistics.Levels.Remove(levelToDelete);
            }
        }

        private IEnumerable<UInt32> CollectLevelsToDelete(ErrorCodeStatistics errorCodes,
                                                          AnalyzerType analyzerType) {
            // Levels are collected first and removed by FilterLevels afterwards, so Levels is not
            // changed during this enumeration. Levels other than 1, 2 and 3 are never selected.
            var levelsToDelete = new HashSet<UInt32>();
            foreach (var level in errorCodes.Levels) {
                var levelNo = level.Key;
                var filterLevel = _filterEntity[analyzerType];
                if (!filterLevel.Level1 && levelNo == 1) {
                    levelsToDelete.Add(levelNo);
                }
                else if (!filterLevel.Level2 && levelNo == 2) {
                    levelsToDelete.Add(levelNo);
                }
                else if (!filterLevel.Level3 && levelNo == 3) {
                    levelsToDelete.Add(levelNo);
                }
            }
            return levelsToDelete;
        }
    }
}
