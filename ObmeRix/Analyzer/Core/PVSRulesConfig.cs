/*
 * Holds an ordered list of settings parsed from one or more .pvsconfig files and answers queries
 * by filtering that list by item type. GetRulesConfigCommon parses each file, sorts the items by
 * descending priority and feeds them one at a time into AddItemConfig, which merges, replaces or
 * drops an item that has the same type and rule code as an older one, depending on the override
 * flags. The nested aggregator chains global, solution-level and command-line configs and folds
 * them pairwise with MergeConfig. Placeholders are resolved on the folded result, and most
 * single-value getters read the newest matching item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using AnalyzerLanguage = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// Built only through the static factories and the aggregator, because the constructor is
    /// private; the meaning of every query depends on the order of Items.
    /// </summary>
    public class PVSRulesConfig : IPlaceholdersToValuesContainer
    {
        #region IPlaceholdersToValuesContainer

        /// <summary>
        /// Name-to-value pairs used to resolve placeholders inside items; the factories set it only
        /// when there is at least one pair, so it can be null, and MergeConfig treats null as
        /// empty.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> IPlaceholdersToValuesContainer.PlacheholdersToValues { get; set; }

        /// <summary>
        /// Asks each item that implements IPlaceholdersResolvable to resolve itself against this
        /// container, changing the items in place, and returns the same instance so the call can
        /// end a chain, as in GetAllMergedRulesConfigs.
        /// </summary>
        PVSRulesConfig IPlaceholdersToValuesContainer.TryResolvePlaceholders()
        {
            foreach (IPlaceholdersResolvable placeholderResolvable in Items.OfType<IPlaceholdersResolvable>())
            {
                placeholderResolvable.TryResolvePlaceholders(this);
            }

            return this;
        }

        #endregion IPlaceholdersToValuesContainer

        // A config resulted from merge of .pvsconfig files that as a whole are the source for the record.
        // I.e. the list is a (full or partial) solution-level config.
        // For example, there may be no paths if the object was created using 'GetEmptyRulesConfigWithProjectProperties' method.
        public List<string> PVSRulesConfigPaths { get; } = new List<string>();
        /// <summary>
        /// Newest items sit at the end: AddItemConfig scans backward from here, the flag getters
        /// read Last(), and GetActivationStates reverses the list, so a later addition wins. The
        /// private setter is used only by the object initializer in
        /// CreateResolveRelativePathsToCfgFileForCliArgument.
        /// </summary>
        private List<ConfigItemBase> Items { get; set; } = new List<ConfigItemBase>();


        private PVSRulesConfig() { }

        /// <summary>
        /// Shared instance with no items, paths or placeholders; GetRulesConfigCommon returns it
        /// when a global file asks to ignore the global config, and the aggregator starts its fold
        /// from it. MergeConfig copies config1.Items into a new list, so folding does not add items
        /// to this instance.
        /// </summary>
        public static readonly PVSRulesConfig Empty = new PVSRulesConfig();

        /// <summary>
        /// Origin of a config file, carried by each parsed item as its ConfigType; Global triggers
        /// the early return in GetRulesConfigCommon, and SolutionLevel selects which items get
        /// their relative paths resolved.
        /// </summary>
        public enum PVSConfigType
        {
            ProjectLevel,
            SolutionLevel,
            PassedViaCommandLine,
            Global,
            NotDefined
        }

        /// <summary>
        /// Display names read by GetConfigTypeName through the indexer, so an enum value without an
        /// entry here makes that call throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<PVSConfigType, string> _configTypeNames = new Dictionary<PVSConfigType, string>
        {
            [PVSConfigType.ProjectLevel] = "project-level",
            [PVSConfigType.SolutionLevel] = "solution-level",
            [PVSConfigType.PassedViaCommandLine] = "explicitly passed",
            [PVSConfigType.Global] = "global",
            [PVSConfigType.NotDefined] = "not defined",
        };

        /// <summary>
        /// File name of the config that DumpOverridenOptions writes into the directory of the last
        /// source path when any loaded item is marked Override.
        /// </summary>
        public static string overridingPvsConfigDefaultName => "overridingPvsConfig.pvsconfig";


        public static string GetConfigTypeName(PVSConfigType type) => _configTypeNames[type];

        /// <summary>
        /// Language keys accepted for user annotations; GetSupportedUserAnnotationLanguages returns
        /// this same set instance, not a copy.
        /// </summary>
        private static HashSet<string> SupportedUserAnnotationLanguages = new HashSet<string>
        {
            "c", "cpp", "csharp", "java"
        };


        // Group name (like "OpenMP 64") to analyzer type map
        internal static readonly Dictionary<string, AnalyzerType> GroupNamesToAnalyzerType =
            Enum.GetValues(typeof(AnalyzerType))
                .Cast<AnalyzerType>()
                .Select(at => Tuple.Create(ReflectionUtils.GetAttributes<PVSConfigGroupAttribute, AnalyzerType>(at).SingleOrDefault()?.GroupName, at))
                .Where(pair => !string.IsNullOrEmpty(pair.Item1))
                .Distinct() // a value with two names is listed twice
                .ToDictionary(pair => pair.Item1, pair => pair.Item2);
        /// <summary>
        /// Static initializers run in textual order, so the map above is already filled here; the
        /// group names are joined as they are, e.g. the groups "A" and "B" give "A|B".
        /// </summary>
        internal static readonly string GroupPattern = string.Join("|", GroupNamesToAnalyzerType.Select(tp => tp.Key));

        public static HashSet<string> GetSupportedUserAnnotationLanguages()
        {
            return SupportedUserAnnotationLanguages;
        }

        /// <summary>
        /// Walks the activation states from newest to oldest. The first language-wide state for
        /// this language decides, and an inactive one returns true. An active rule state of this
        /// language, or any active state that is neither a rule nor a language state, ends the walk
        /// with false first. Inactive rule states and states of other languages are skipped.
        /// Example: for items [language off, rule of that language on] the reversed walk meets the
        /// active rule first and returns false; for [rule on, language off] it meets the language
        /// state first and returns true.
        /// </summary>
        public bool IsAllRulesOfLanguageDisabledInConfig(AnalyzerLanguage language)
        {
            foreach (var activationState in GetActivationStates())
            {
                if (activationState is LanguageActivationState langActivationState)
                {
                    if (langActivationState.Language != language)
                    {
                        continue;
                    }
                    return !langActivationState.IsActive;
                }
                else if (activationState is RuleActivationState ruleActivationState)
                {
                    // Only the language out value is used; the returned analyzer type is ignored.
                    // The cast between the two AnalyzerLanguage enums relies on them sharing
                    // numeric values.
                    CommonTypes.AnalyzerTypeUtils.GetAnalyzerType(ruleActivationState.RuleCode, out CommonTypes.AnalyzerLanguage valFromRuleCode);
                    if (language != (AnalyzerLanguage)valFromRuleCode)
                    {
                        continue;
                    }
                    if (ruleActivationState.IsActive)
                    {
                        return false;
                    }
                }
                else if (activationState.IsActive)
                {
                    return false;
                }
            }
            // Reaching the end means no language-wide decision was found, so the result is false,
            // not true.
            return false;
        }

        /// <summary>
        /// Public overload that takes a message and a level; it only reorders the arguments for the
        /// private implementation.
        /// </summary>
        public bool TryCheckActivationStateInConfig(string ruleCode, string message, uint level, out bool result)
        {
            return TryCheckActivationStateInConfig(ruleCode, out result, message, level);
        }
        /// <summary>
        /// Overload without message filtering, passing null and level 0 to the private
        /// implementation.
        /// </summary>
        public bool TryCheckActivationStateInConfig(string ruleCode, out bool result)
        {
            return TryCheckActivationStateInConfig(ruleCode, out result, null, 0);
        }

        /// <summary>
        /// Returns true once the newest state whose IsRelatedToRule matches the code, its analyzer
        /// type and language, the level and the message is found, and sets result to that state's
        /// IsActive. A false return means no state applies; result is then false and carries no
        /// decision.
        /// </summary>
        private bool TryCheckActivationStateInConfig(string ruleCode, out bool result, string message, uint level)
        {
            result = false;
            AnalyzerType analyzerType = CommonTypes.AnalyzerTypeUtils.GetAnalyzerType(ruleCode, out CommonTypes.AnalyzerLanguage ruleLanguage);

            foreach (var activationState in GetActivationStates())
            {
                if(activationState.IsRelatedToRule(ruleCode, analyzerType, (AnalyzerLanguage)ruleLanguage, level, message))
                {
                    result = activationState.IsActive;
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Adds an item with the override system off, as MergeConfig does: an older conflicting
        /// item is always removed instead of being kept as an override, and both out values are
        /// ignored.
        /// </summary>
        private AddItemConfigResult AddItemConfig(ConfigItemBase newItemConfig)
        {
            ConfigItemBase dummy1, dummy2;
            return AddItemConfig(newItemConfig, false, out dummy1, out dummy2);
        }

        /// <summary>
        /// Flags can combine; for example, a new item dropped because an older item overrides it
        /// gives Override | ItemDiscarded.
        /// </summary>
        [Flags]
        private enum AddItemConfigResult
        {
            Nothing = 0,
            ItemAdded = 1,
            ItemDiscarded = 1 << 1,
            Override = 1 << 2,
            OverrideNotPermitted = 1 << 3,
        }

        /// <summary>
        /// Scans Items from newest to oldest for entries with the same TypeItem and RuleCode. For
        /// the first group of types, the old item's AddItemConfigHelper can change or null
        /// newItemConfig through ref and returns true when the two items conflict. A conflicting
        /// old item is removed, unless the override system is on and that item is marked Override.
        /// If the new item still exists after the scan, it is appended; addedItem and discardedItem
        /// report what happened.
        /// </summary>
        private AddItemConfigResult AddItemConfig(ConfigItemBase newItemConfig, bool enableOverrideSystem, out ConfigItemBase addedItem, out ConfigItemBase discardedItem)
        {
            var result = AddItemConfigResult.Nothing;
            addedItem = null;
            discardedItem = null;

            for (int index = Items.Count - 1; index >= 0; index--)       // from end to begin for override system
            {
                ConfigItemBase item = Items[index];
                // Items with a different type or rule code never interact, so the scan just moves
                // past them.
                if (item.TypeItem != newItemConfig.TypeItem || item.RuleCode != newItemConfig.RuleCode)
                {
                    continue;
                }

                switch (item.TypeItem)
                {
                    case ConfigItemType.RuleActivationState:
                    case ConfigItemType.FilterLine:
                    case ConfigItemType.Rename:
                    case ConfigItemType.AddText:
                    case ConfigItemType.Config:
                    case ConfigItemType.LanguageActivationState:
                    case ConfigItemType.RedefineLevel:
                    case ConfigItemType.GroupActivationState:
                    case ConfigItemType.RuleActivationStateByParameters:
                    case ConfigItemType.GroupActivationStateByLevel:
                        {
                            // A false return means the two items can coexist; the switch then
                            // breaks, and the scan keeps going only if newItemConfig is still
                            // non-null.
                            if (item.AddItemConfigHelper(ref newItemConfig))
                            {
                                if (newItemConfig != null)
                                {
                                    // With override handling off, or an old item that does not
                                    // override, the old item is dropped, and the scan continues so
                                    // that older duplicates are also removed. Removing at the
                                    // current index does not disturb the backward walk, because
                                    // only later elements shift.
                                    if (!enableOverrideSystem || !item.Override)
                                    {
                                        Items.RemoveAt(index);
                                        discardedItem = item;
                                        continue;
                                    }
                                    // The old item overrides and the new one accepts that: the new
                                    // item is dropped, the old one stays, and the check after the
                                    // switch ends the scan.
                                    if (newItemConfig.AllowOverride)
                                    {
                                        newItemConfig = null;
                                        result |= AddItemConfigResult.Override;
                                    }
                                    else
                                    {
                                        // The new item refuses to be overridden, so the overriding
                                        // old item is removed and returned as discardedItem;
                                        // GetRulesConfigCommon reads it to report error V020.
                                        Items.RemoveAt(index);
                                        discardedItem = item;
                                        result |= AddItemConfigResult.OverrideNotPermitted;
                                        continue;
                                    }
                                }                                
                            }

                            // Leaves only the switch; whether the scan goes on depends on
                            // newItemConfig.
                            break;
                        }

                    // These types, and any type not listed, skip the merge helper, so same-key
                    // items pile up, and the getters pick the last one or return them all.
                    case ConfigItemType.SuppressedParsingError:
                    case ConfigItemType.EnableFalseAlarmsWithHash:
                    case ConfigItemType.HashOnly:
                    case ConfigItemType.DiagnosticSuppressionByMemberName:
                    case ConfigItemType.UserAnnotationsCS:
                    case ConfigItemType.CacheStateKeepMode:
                    case ConfigItemType.DependencyCachesRoot:
                    case ConfigItemType.DependencyCachesSourceRoot:
                    case ConfigItemType.SecurityRelatedIssues:
                    case ConfigItemType.DisableAnalysisAfterBuild:
                    case ConfigItemType.IncludeAlias:
                    case ConfigItemType.ResolveRelativePaths:
                    case ConfigItemType.AnalysisThreads:
                    case ConfigItemType.FailLogsFilesDirectory:
                        break;
                }

                // Once the new item has been consumed by an overriding item, no older entry needs
                // checking.
                if (newItemConfig == null)
                {
                    break;
                }

            }

            // A surviving item is appended at the end and becomes the newest entry for later scans
            // and getters.
            if (newItemConfig != null)
            {
                Items.Add(newItemConfig);
                addedItem = newItemConfig;
                result |= AddItemConfigResult.ItemAdded;
            }
            else
            {
                // newItemConfig is null in this branch, so discardedItem is reset to null and only
                // the ItemDiscarded flag reports the drop.
                discardedItem = newItemConfig;
                result |= AddItemConfigResult.ItemDiscarded;
            }
            return result;
        }
        

        /// <summary>
        /// Like the other list getters below, returns a lazy OfType view over Items in insertion
        /// order, evaluated when enumerated, so it reflects changes made to Items after the call.
        /// </summary>
        public IEnumerable<SuppressedParsingErrorsItem> GetSuppressedCompilationErrorsItems()
        {
            return Items.OfType<SuppressedParsingErrorsItem>();
        }
        
        public IEnumerable<RuleActivationState> GetRulesActivationStates()
        {
            return Items.OfType<RuleActivationState>();
        }

        public IEnumerable<GroupActivationState> GetGroupActivationStates()
        {
            return Items.OfType<GroupActivationState>();
        }

        public IEnumerable<LanguageActivationState> GetLanguagesActivationStates()
        {
            return Items.OfType<LanguageActivationState>();
        }


        public IEnumerable<FilterLineItem> GetFilterLines()
        {
            // Only filter-line items whose IsActive is false are returned.
            return Items.OfType<FilterLineItem>().Where(a => !a.IsActive);
        }

        public IEnumerable<RenameItem> GetRenameMessages()
        {
            return Items.OfType<RenameItem>();
        }

        public IEnumerable<AddTextItem> GetAddTextMessages()
        {
            return Items.OfType<AddTextItem>();
        }
        public IEnumerable<ExcludePathItem> GetExcludePaths()
        {
            return Items.OfType<ExcludePathItem>();
        }
        public IEnumerable<ExcludeProjectItem> GetExcludeProjects()
        {
            return Items.OfType<ExcludeProjectItem>();
        }

        public IEnumerable<ConfLineItem> GetConfRule()
        {
            // Only conf-line items with OnConfig set are returned.
            return Items.OfType<ConfLineItem>().Where(a => a.OnConfig);
        }

        internal bool GetCustomBuildCommandsFlag()
        {
            // Only the presence of any ExecuteCustomBuildCommandsItem matters; the item holds no
            // value that is read here.
            return Items.Any(item => item is ExecuteCustomBuildCommandsItem);
        }

        public IEnumerable<ActivationStateBase> GetActivationStates()
        {
            // Reversed so the newest state comes first; both activation checks stop at the first
            // match, which makes later items take precedence.
            return Items.OfType<ActivationStateBase>().Reverse();
        }
        //redefine Level
        public IEnumerable<RedefineLevelItem> GetLevelRedefiners()
        {
            return Items.OfType<RedefineLevelItem>();
        }
        // Analysis timeouts, method level
        public IEnumerable<AnalysisTimeoutItem> GetAnalysisTimeouts()
        {
            return Items.OfType<AnalysisTimeoutItem>();
        }
        // Analysis threads
        public IEnumerable<AnalysisThreadsItem> GetAnalysisThreads()
        {
            return Items.OfType<AnalysisThreadsItem>();
        }
        // Fail logs files directory
        public IEnumerable<FailLogsFilesDirectoryItem> GetFailLogsFilesDirectory()
        {
            return Items.OfType<FailLogsFilesDirectoryItem>();
        }
        // Diagnostic customization
        public IEnumerable<DiagnosticCustomizationCs> GetDiagnosticsCustomization()
        {
            return Items.OfType<DiagnosticCustomizationCs>();
        }
        // Security-related issues anylyze
        public IEnumerable<SecurityRelatedIssues> GetSecurityRelatedIssues()
        {
            return Items.OfType<SecurityRelatedIssues>();
        }
        // Paths to user annotations
        public IEnumerable<AnnotationPathAndConfig> GetUserAnnotationsPathsWithConfigType()
        {
            // Builds a list with one AnnotationPathAndConfig per annotations item, in insertion
            // order, copying the path, the config type and the item's error message so callers can
            // report problems per file.
            IEnumerable<UserAnnotationsItem> userAnnotationsItems = Items.OfType<UserAnnotationsItem>();
            if (!userAnnotationsItems.Any()) return Enumerable.Empty<AnnotationPathAndConfig>();
            List<AnnotationPathAndConfig> annotationPathsAndConfig = new List<AnnotationPathAndConfig>();
            foreach (var userAnnotation in userAnnotationsItems)
            {
                annotationPathsAndConfig.Add(new AnnotationPathAndConfig(userAnnotation.PathToAnnotations, userAnnotation.TypePVSConfig, userAnnotation.ErrorMessage));
            }
            return annotationPathsAndConfig;
        }
        /// <summary>
        /// Uses only the newest version item. The out path is set only when the string parses; new
        /// Version throws on input such as "7" (fewer than two parts) or "abc", and the catch then
        /// clears the path and returns null. Example: "7.30" gives major 7, minor 30.
        /// </summary>
        public Version GetUsePvsStudioInstalledVersion(out string pvsConfigFilePath)
        {
            pvsConfigFilePath = null;

            var lastItem = Items.OfType<PVSVersionItem>().LastOrDefault();
            if (lastItem == null)
            {
                return null;
            }

            string rawVersionStr = lastItem.PVSVersion;
            if (rawVersionStr == null) return null;

            try
            {
                pvsConfigFilePath = lastItem.PvsConfigFilePath;
                return new Version(rawVersionStr);
            }
            catch
            {
                pvsConfigFilePath = null;
            }
            return null;
        }
        /// <summary>
        /// Same pattern as the flag getters below: the newest item of the type decides, and with no
        /// such item the answer is false.
        /// </summary>
        public bool IsIgnoreGlobalPvsConfig()
        {
            var ignoreGlobalPvsConfigIEnumerable = Items.OfType<IgnoreGlobalPvsConfigItem>();
            if (!ignoreGlobalPvsConfigIEnumerable.Any())
            {
                return false;
            }
            return ignoreGlobalPvsConfigIEnumerable.Last().IgnoreGlobalPvsConfig;
        }
        public bool IsDisableSuppressFileSync()
        {
            var disableSuppressFileSyncIEnumerable = Items.OfType<DisableSuppressFileSyncItem>();
            if (!disableSuppressFileSyncIEnumerable.Any())
            {
                return false;
            }
            return disableSuppressFileSyncIEnumerable.Last().DisableSuppressFileSync;
        }
        public bool IsEnforceSuppressFileSync()
        {
            var enforceSuppressFileSyncIEnumerable = Items.OfType<EnforceSuppressFileSyncItem>();
            if (!enforceSuppressFileSyncIEnumerable.Any())
            {
                return false;
            }
            return enforceSuppressFileSyncIEnumerable.Last().EnforceSuppressFileSync;
        }
        public bool IsIgnoreApplicationSettings()
        {
            var disableSuppressFileSyncIEnumerable = Items.OfType<IgnoreApplicationSettingsItem>();
            if (!disableSuppressFileSyncIEnumerable.Any())
            {
                return false;
            }
            return disableSuppressFileSyncIEnumerable.Last().IgnoreState;
        }
        public bool IsSolutionDirAsSourceTreeRoot()
        {
            var solutionDirAsSourceTreeRootIEnumerable = Items.OfType<SolutionDirAsSourceTreeRootItem>();
            if (!solutionDirAsSourceTreeRootIEnumerable.Any())
            {
                return false;
            }
            return solutionDirAsSourceTreeRootIEnumerable.Last().SolutionDirAsSourceTreeRoot;    
        }
        public bool IsSolutionDirAsDepCacheSourceTreeRoot()
        {
            var solutionDirAsDepCacheSourceTreeRootIEnumerable = Items.OfType<SolutionDirAsDepCacheSourceTreeRootItem>();
            if (!solutionDirAsDepCacheSourceTreeRootIEnumerable.Any())
            {
                return false;
            }
            return solutionDirAsDepCacheSourceTreeRootIEnumerable.Last().SolutionDirAsDepCacheSourceTreeRoot;
        }
        public bool IsDisableAnalysisAfterBuild()
        {
            var enforceSuppressFileSyncIEnumerable = Items.OfType<DisableAnalysisAfterBuildItem>();
            if (!enforceSuppressFileSyncIEnumerable.Any())
            {
                return false;
            }
            return enforceSuppressFileSyncIEnumerable.Last().DisableAnalysisAfterBuild;
        }
        public bool IsEnableFalseAlarmsWithHash()
        {
            var enableFalseAlarmsWithHashIEnumerable = Items.OfType<EnableFalseAlarmsWithHashItem>();
            if (!enableFalseAlarmsWithHashIEnumerable.Any())
            {
                return false;
            }
            return enableFalseAlarmsWithHashIEnumerable.Last().EnableFalseAlarmsWithHash;
        }
        public bool IsHashOnly()
        {
            var hashOnlyIEnumerable = Items.OfType<HashOnlyItem>();
            if (!hashOnlyIEnumerable.Any())
            {
                return false;
            }
            return hashOnlyIEnumerable.Last().HashOnly;
        }
        public bool IsDisableSuppressFileSorting()
        {
            var disableSuppressFileSortingIEnumerable = Items.OfType<DisableSuppressFileSortingItem>();
            if (!disableSuppressFileSortingIEnumerable.Any())
            {
                return false;
            }
            return disableSuppressFileSortingIEnumerable.Last().DisableSuppressFileSorting;
        }
        /// <summary>
        /// With no item, the mode defaults to KillIfSolutionIsPresent.
        /// </summary>
        public DependencyCacheTrackingMode GetCacheStateKeepMode()
        {
            var cacheStateKeepModeIEnumerable = Items.OfType<CacheStateKeepModeItem>();
            if (!cacheStateKeepModeIEnumerable.Any())
            {
                return DependencyCacheTrackingMode.KillIfSolutionIsPresent;
            }
            return cacheStateKeepModeIEnumerable.Last().CacheStateKeepMode;
        }
        /// <summary>
        /// Returns an empty string, not null, when no item exists; otherwise the newest item's
        /// value.
        /// </summary>
        public string GetDependencyCachesRoot()
        {
            var dependencyCachesPath = Items.OfType<DependencyCachesRootItem>();
            if (!dependencyCachesPath.Any())
            {
                return "";
            }
            return dependencyCachesPath.Last().DependencyCachesRoot;
        }
        public string GetDependencyCachesSourceRoot()
        {
            var dependencyCachesPath = Items.OfType<DependencyCachesSourceRootItem>();
            if (!dependencyCachesPath.Any())
            {
                return "";
            }
            return dependencyCachesPath.Last().DependencyCachesSourceRoot;
        }
        public IEnumerable<IncludeAliasItem> GetIncludeAlias()
        {
            return Items.OfType<IncludeAliasItem>();
        }

        /// <summary>
        /// Loads a single file with no placeholders; see GetRulesConfigCommon for the parse and
        /// merge steps.
        /// </summary>
        internal static PVSRulesConfig GetRulesConfig(string configPath, PVSConfigType configType)
        {
            return GetRulesConfigCommon(new List<string>() { configPath }, configType, null);
        }

        /// <summary>
        /// Creates a config with no items and no source paths that only carries placeholders,
        /// storing them only when at least one pair is given.
        /// </summary>
        internal static PVSRulesConfig GetEmptyRulesConfigWithProjectProperties(IEnumerable<KeyValuePair<string, string>> placheholdersToValues)
        {
            PVSRulesConfig result = new PVSRulesConfig();
            if (placheholdersToValues != null && placheholdersToValues.Any())
            {
                ((IPlaceholdersToValuesContainer)result).PlacheholdersToValues = placheholdersToValues;
            }

            return result;
        }

        internal static PVSRulesConfig GetRulesConfig(IEnumerable<string> configPaths, PVSConfigType configType,
            IEnumerable<KeyValuePair<string, string>> placheholdersToValues)
        {
            return GetRulesConfigCommon(configPaths, configType, placheholdersToValues);
        }

        private static PVSRulesConfig _globalRulesConfig = null;
        /// <summary>
        /// Loaded once on the first call and cached for the life of the process; the aggregator and
        /// DeactivateGlobalConfig both read this same instance.
        /// </summary>
        internal static PVSRulesConfig GetGlobalRulesConfig()
        {
            if (_globalRulesConfig == null)
            {
                _globalRulesConfig = GetRulesConfigCommon(PathUtilsSpecific.GetGlobalRulesConfigPaths(), PVSConfigType.Global, null);
            }
            return _globalRulesConfig;
        }

        internal static PVSRulesConfig CreateResolveRelativePathsToCfgFileForCliArgument()
        {
            // Holds exactly one item, parsed from
            // ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument; Single throws if parsing
            // gives any other count. Items is set directly, without AddItemConfig, and
            // ResolveRelativePathsOnSolutionLevelIfRequested later recognises this item by
            // reference to that same RawInfo.
            var pvsRulesConfig = new PVSRulesConfig()
            {
                Items = new List<ConfigItemBase>() {
                    (ResolveRelativePathsToCfgFileItem)new PVSConfigParser(
                        new ProcessingContext()
                        {
                            Priority = uint.MaxValue, // 'Priority' should be max, making 'PVSConfigType.PassedViaCommandLine' equal to 'PVSConfigType.ProjectLevel'.
                                                      // When adding 'Items' via 'AddItemConfig' method 'Items' with the same priority are merged using their 'AddItemConfigHelper'.
                            IsIgnoreGlobalConfig = false,
                            ConfigType = PVSConfigType.PassedViaCommandLine
                        })
                    .ParseItemFromRawInfo(ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument)
                    .OfType<ResolveRelativePathsToCfgFileItem>()
                    .Single(),
                }
            };

            return pvsRulesConfig;
        }

        /// <summary>
        /// Parses each file with its own processing context, tags the file's items with the
        /// context's final priority, and groups the file paths by priority. It then sorts the items
        /// from highest priority down and adds them through AddItemConfig with the override system
        /// on, reporting refused overrides. Afterwards it resolves solution-level paths and, when
        /// overriding items exist, writes them to a separate config file.
        /// </summary>
        private static PVSRulesConfig GetRulesConfigCommon(IEnumerable<string> filePaths, PVSConfigType configType, IEnumerable<KeyValuePair<string, string>> placheholdersToValues)
        {
            List<ConfigItemBase> items = new List<ConfigItemBase>();
            // Carries across files: once any file's context sets it, the contexts of the following
            // files start with it already true.
            bool isIgnoreGlobalConfig = false;

            SortedList<uint, List<string>> priorityzedPaths = new SortedList<uint, List<string>>();
            List<PVSConfigParser> parsers = new List<PVSConfigParser>(filePaths.Count());
            foreach (var filePath in filePaths)
            {
                var parsedItems = new List<ConfigItemBase>();
                // A fresh context per file; the context's Priority is read back after parsing, so
                // any change the parser makes applies to the whole file.
                var processingContext = new ProcessingContext()
                {
                    Priority = UInt32.MaxValue,      // By default we set value so high to be able to override System consits rulese
                    IsIgnoreGlobalConfig = isIgnoreGlobalConfig,
                    ConfigType = configType
                };
                var parser = new PVSConfigParser(processingContext);

                try
                {
                    foreach (var item in parser.Parse(filePath))
                    {
                        IProcessingResult pirItem = item;
                        // A global-type file that contains an ignore-global item aborts the whole
                        // load and returns Empty, dropping items already parsed from other files.
                        if (pirItem.ConfigType == PVSConfigType.Global && pirItem is IgnoreGlobalPvsConfigItem)
                        {
                            return Empty;
                        }

                        // Copied after each item so the flag set while parsing this file reaches
                        // the next file's context.
                        if (processingContext.IsIgnoreGlobalConfig)
                        {
                            isIgnoreGlobalConfig = true;
                        }

                        parsedItems.Add(item);
                    }

                    foreach (var parsedItem in parsedItems)
                    {
                        // Every item from the file gets the final priority, including items parsed
                        // before the priority changed.
                        parsedItem.Priority = processingContext.Priority;
                    }

                    items.AddRange(parsedItems);
                }
                catch (Exception ex)
                {

                    // A failing file is logged with its path, and none of its items are kept,
                    // because AddRange is not reached; its path is still recorded below.
                    EVBENORLogger.LogError(Resources.ErrorParseFileFilter + Environment.NewLine + ex.Message, filePath);
                }

                // SortedList keeps its keys in ascending order, and each priority bucket keeps the
                // order in which files were added.
                PrioritizedAddition(ref priorityzedPaths, filePath, processingContext.Priority);

                parsers.Add(parser);
            }

            // Highest priority first, so higher priority items enter the merged config before
            // lower ones. OrderByDescending is stable, so equal priorities keep their order.
            items = items.OrderByDescending(x => x.Priority).ToList();

            List<string> pvsRulesConfigPaths = new List<string>();
            // Reversing gives paths from the highest priority down. Example: file a at 5, b at
            // MaxValue and c at 5 give [b, a, c].
            foreach (List<string> x in priorityzedPaths.Select(x => x.Value).Reverse())
            {
                pvsRulesConfigPaths.AddRange(x);
            }

            // Removes the global config's paths and one copy of each of its items from what was
            // just collected.
            if (isIgnoreGlobalConfig)
            {
                DeactivateGlobalConfig(pvsRulesConfigPaths, items);
            }

            PVSRulesConfig pvsconfig = new PVSRulesConfig();

            if (placheholdersToValues != null && placheholdersToValues.Any())
            {
                ((IPlaceholdersToValuesContainer)pvsconfig).PlacheholdersToValues = placheholdersToValues;
            }

            pvsconfig.PVSRulesConfigPaths.AddRange(pvsRulesConfigPaths);

            // Items arrive from the highest priority down, so a higher-priority item is already
            // present when a lower one with the same key is added.
            foreach (var item in items)
            {
                AddItemConfigResult addItemConfigResult;

                // We are certain 'oldItem' won't be null, since if there was an override setting in the first place
                // then there has to be config item on lower priority that is overrideable -- otherwise we wouldnt arrive
                // at this point, since in 'AddItemConfig' we discard override settings
                addItemConfigResult = pvsconfig.AddItemConfig(item, true, out _, out var oldItem);
                if (addItemConfigResult.HasFlag(AddItemConfigResult.OverrideNotPermitted))
                {
                    // The report uses the old item's source line and file, error code V020, and a
                    // code derived from the message text by GetHashCodeEVBENOR.
                    RawInfo rawInfo = ((IProcessingResult)oldItem).RawInfo;
                    string msg = "Setting override is not allowed. Setting that tries the overide is: '" + rawInfo.Line + "'.";
                    SolutionErrorsAggregator.AppendSolutionError(new CommonTypes.ErrorInfo()
                    {
                        Message = msg,
                        CodeCurrent = CommonTypes.ErrorInfo.GetHashCodeEVBENOR(msg),
                        ErrorCode = "V020",
                        FileName = rawInfo.FilePath,
                        LineNumber = rawInfo.LineNumber
                    });
                }
            }

            // Runs after all merging, so only surviving items get their paths resolved.
            ResolveRelativePathsOnSolutionLevelIfRequested(pvsconfig);

            if (pvsconfig.PVSRulesConfigPaths.Count() != 0)
            {
                if (pvsconfig.Items.Any(x => x.Override))
                {
                    // Written next to the last source path, which after the reversal above belongs
                    // to the lowest-priority group; the file is registered as intermediate.
                    string overridingPvsConfigPath = Path.Combine(Path.GetDirectoryName(pvsconfig.PVSRulesConfigPaths.Last()), overridingPvsConfigDefaultName);
                    pvsconfig.DumpOverridenOptions(overridingPvsConfigPath);
                    IntermediateFilesManager.RegisterIntermediateFile(overridingPvsConfigPath);
                }
            }

            return pvsconfig;
        }

        /// <summary>
        /// Creates the bucket for a priority on first use and then appends the item to it.
        /// </summary>
        private static void PrioritizedAddition<T>(ref SortedList<uint, List<T>> priorityzeList, T item, uint priority)
        {
            if (!priorityzeList.ContainsKey(priority))
            {
                priorityzeList[priority] = new List<T>();
            }
            priorityzeList[priority].Add(item);
        }

        /// <summary>
        /// Returns without creating a file when no item is marked Override. Otherwise
        /// File.CreateText overwrites any existing file with a priority-0 item first, then each
        /// overriding item's Dump, and the written file joins PVSRulesConfigPaths as a source.
        /// </summary>
        private void DumpOverridenOptions(string filepath)
        {
            IEnumerable<ConfigItemBase> OverridenItems = Items.Where(x => x.Override);
            if (OverridenItems.Count() == 0)
            {
                return;
            }

            using (var outputFile = File.CreateText(filepath))
            {
                outputFile.WriteLine(new PrirorityItem(0).Dump());
                foreach (var item in OverridenItems)
                {
                    outputFile.WriteLine(item.Dump());
                }
            }

            PVSRulesConfigPaths.Add(filepath);
        }

        /// <summary>
        /// Runs only when a ResolveRelativePathsToCfgFileItem exists that either is the
        /// command-line one or came from a solution-level file. Then every path-holding item from a
        /// solution-level file gets its own file's directory; items of other config types are left
        /// alone. Example: an item read from a .pvsconfig in C:\sln is passed "C:\sln".
        /// </summary>
        private static void ResolveRelativePathsOnSolutionLevelIfRequested(PVSRulesConfig pvsconfig)
        {
            // Resolve relative paths against the directory path, where '*.pvsconfig' file is hosted
            // IMPORTATNT: relative path should be resolved when needed, cuz it should be used later without any modifications.

            List<ConfigItemBase> items = pvsconfig.Items;
            if (items.OfType<ResolveRelativePathsToCfgFileItem>().Any(resolveRelativePathsToCfgFileItem =>
            {
                IProcessingResult pirResolveRelativePathsToCfgFileItem = resolveRelativePathsToCfgFileItem;

                // Identity, not value equality, marks the command-line item, since it shares the
                // static RawInfo object.
                if (ReferenceEquals(pirResolveRelativePathsToCfgFileItem.RawInfo, ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument))
                {
                    return true;
                }


                return pirResolveRelativePathsToCfgFileItem.ConfigType == PVSRulesConfig.PVSConfigType.SolutionLevel;
            }))
            {
                foreach (IPathContainable pathContainableItem in items.OfType<IPathContainable>())
                {
                    IProcessingResult pirPathContainableItem = pathContainableItem;
                    if (pirPathContainableItem.ConfigType == PVSRulesConfig.PVSConfigType.SolutionLevel)
                    {
                        pathContainableItem.ResolvePath(Path.GetDirectoryName(pirPathContainableItem.RawInfo.FilePath));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless at least one global config path was in the list. Otherwise, for each
        /// global item it removes the first item in the list that Equals it, so exactly one copy is
        /// removed even when duplicates exist. Loading the global config here can trigger its first
        /// parse.
        /// </summary>
        private static void DeactivateGlobalConfig(List<string> pvsRulesConfigPaths, List<ConfigItemBase> items)
        {
            PVSRulesConfig globalConfig = GetGlobalRulesConfig();
            if (pvsRulesConfigPaths.RemoveAll(x => globalConfig.PVSRulesConfigPaths.Contains(x)) == 0)
            {
                return;
            }

            foreach (var globalConfigItem in globalConfig.Items)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (globalConfigItem.Equals(items[i]))
                    {
                        items.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the entries whose extension equals the resource value under ==, so the case must
        /// match exactly.
        /// </summary>
        private static IEnumerable<string> GetPvsConfigsFromSolutionItems(IList<string> solutionItems)
        {
            return solutionItems
                .Where(pathToFile => Path.GetExtension(pathToFile) == Resources.ExtensionObmeRixСonfig);
        }

        /// <summary>
        /// Each add returns a new aggregator whose sequence extends the old one lazily through
        /// Concat, so an existing aggregator never changes and can be reused as a base.
        /// </summary>
        internal class PVSRulesConfigAggregator
        {
            private PVSRulesConfigAggregator() { }

            internal static PVSRulesConfigAggregator CreateNew() => new PVSRulesConfigAggregator();

            internal static PVSRulesConfigAggregator CreateNewWithGlobalConfig()
                => CreateNew().AddNewRulesConfig(PVSRulesConfig.GetGlobalRulesConfig());

            /// <summary>
            /// Returns false and a null aggregator when the target is not a solution; otherwise the
            /// aggregator holds the solution-level configs.
            /// </summary>
            internal static bool TryCreateNewWithSolutionConfig(string targetPath, out PVSRulesConfigAggregator aggregatorWithSolutionConfig)
            {
                if (EnvironmentUtils.IsTargetPathSolution(targetPath))
                {
                    aggregatorWithSolutionConfig = CreateNew().AddSolutionPVSRulesConfigs(targetPath);
                    return true;
                }
                else
                {
                    aggregatorWithSolutionConfig = null;
                    return false;
                }
            }




            /// <summary>
            /// A lazy chain built by Concat; the configs are enumerated only when
            /// GetAllMergedRulesConfigs folds them.
            /// </summary>
            private IEnumerable<PVSRulesConfig> _pvsRulesConfigs = new List<PVSRulesConfig>();

            internal PVSRulesConfigAggregator AddNewRulesConfig(PVSRulesConfig rulesConfig)
            {
                var newAggregator = CreateNew();
                newAggregator._pvsRulesConfigs = _pvsRulesConfigs.Concat(new[] { rulesConfig });

                return newAggregator;
            }

            /// <summary>
            /// The entries returned for the solution are narrowed to config files by extension and
            /// loaded as one solution-level config without placeholders.
            /// </summary>
            internal PVSRulesConfigAggregator AddSolutionPVSRulesConfigs(string pathSolutionFile)
            {
                var paths = BelraVex.ObmeRix.Utils.GetSolutionDirectories(pathSolutionFile);

                return AddNewRulesConfig(PVSRulesConfig.GetRulesConfig(GetPvsConfigsFromSolutionItems(paths), PVSConfigType.SolutionLevel, null));
            }


            /// <summary>
            /// Folds the configs in the order they were added, starting from Empty; the
            /// command-line config, when given, is merged last so its items replace conflicting
            /// earlier ones. Placeholders are resolved once, on the final result.
            /// </summary>
            internal PVSRulesConfig GetAllMergedRulesConfigs(PVSRulesConfig configFromCliArgs)
            {
                PVSRulesConfig mergedConfig = PVSRulesConfig.Empty;
                foreach (var config in configFromCliArgs == null ? _pvsRulesConfigs : _pvsRulesConfigs.Concat(new List<PVSRulesConfig>() { configFromCliArgs }))
                {
                    mergedConfig = MergeConfig(mergedConfig, config);
                }

                return ((IPlaceholdersToValuesContainer)mergedConfig).TryResolvePlaceholders();
            }





            /// <summary>
            /// Creates a new config: source paths are joined and deduplicated with the OS-dependent
            /// comparer, and placeholder pairs are unioned. config1's items are copied as they are,
            /// and config2's items go through AddItemConfig without the override system, so a
            /// conflicting older item is replaced. Ignore-global handling and solution-level path
            /// resolution are then applied again to the result.
            /// </summary>
            private static PVSRulesConfig MergeConfig(PVSRulesConfig config1, PVSRulesConfig config2)
            {
                PVSRulesConfig mergedConfig = new PVSRulesConfig();

                mergedConfig.PVSRulesConfigPaths.AddRange(config1.PVSRulesConfigPaths.Concat(config2.PVSRulesConfigPaths).Distinct(BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.OSDependentPathComparer));

                var placeholdersToValues1 = ((IPlaceholdersToValuesContainer)config1).PlacheholdersToValues ?? Enumerable.Empty<KeyValuePair<string, string>>();
                var placeholdersToValues2 = ((IPlaceholdersToValuesContainer)config2).PlacheholdersToValues ?? Enumerable.Empty<KeyValuePair<string, string>>();
                if (placeholdersToValues1.Any() || placeholdersToValues2.Any())
                {
                    Dictionary<string, string> resultingDictionary = new Dictionary<string, string>();

                    foreach (var placeholderNameToValue in placeholdersToValues1.Concat(placeholdersToValues2))
                    {
                        var placeholderName = placeholderNameToValue.Key;
                        var placeholderValue = placeholderNameToValue.Value;

                        // A name that is defined in both configs throws even when the two values
                        // are equal; for example, both sides defining the same property name is
                        // enough.
                        if (resultingDictionary.TryGetValue(placeholderName, out string oldPlaceholderValue))
                        {
                            throw new InvalidOperationException(
                                $@"There shouldn't be a situation where .pvsconfig files from two projects are merged" +
                                $" (Property Name: {placeholderName}, Old Value: {oldPlaceholderValue}," +
                                $" New Value: {placeholderValue}).");
                        }

                        resultingDictionary.Add(placeholderName, placeholderValue);
                    }

                    ((IPlaceholdersToValuesContainer)mergedConfig).PlacheholdersToValues = resultingDictionary;
                }

                // Copies references into the new list, so config1.Items itself is not modified by
                // the additions below.
                mergedConfig.Items.AddRange(config1.Items);

                foreach (ConfigItemBase item in config2.Items)
                {
                    mergedConfig.AddItemConfig(item);
                }

                // Uses the newest ignore-global item in the merged list to decide whether the
                // global config's paths and items are removed.
                if (mergedConfig.IsIgnoreGlobalPvsConfig())
                {
                    PVSRulesConfig.DeactivateGlobalConfig(mergedConfig.PVSRulesConfigPaths, mergedConfig.Items);
                }

                PVSRulesConfig.ResolveRelativePathsOnSolutionLevelIfRequested(mergedConfig);

                return mergedConfig;
            }
        }
    }
}
