/*
 * Reads line-based analyzer config files into a list of typed rule items and answers queries about
 * them. GetRulesConfigCommon tests each line that is not blank or a # comment against a chain of
 * patterns in a fixed order. It keeps a file's items only if every line in that file parses, and
 * it logs and skips a failing file. Each kept item then goes through AddItemConfig, where
 * CheckInvertItem on an earlier item of the same type and rule code decides whether the earlier
 * item is dropped, the newer one is dropped, or the two are merged. The Get* methods filter the
 * resulting Items by type. MergeConfig and DeactivateGlobalConfig combine two configs or strip out
 * what came from the lazily loaded global config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// Class that represents analyzer config file that adds some custom configuration.
    /// </summary>
    public class EVBENORRulesConfig
    {
        /// <summary>
        /// Paths of the files this config was built from, including files whose parse failed.
        /// DeactivateGlobalConfig uses it to tell whether global files contributed, and MergeConfig
        /// unions it.
        /// </summary>
        public List<string> EVBENORRulesConfigPaths { get; } = new List<string>();
        /// <summary>
        /// Items in the order they survived AddItemConfig. Later items override or merge into
        /// earlier ones, and IsIgnoreGlobalEvbenorConfig reads the last one of its type, so order
        /// matters. MergeConfig fills it directly for its first config, bypassing AddItemConfig.
        /// </summary>
        private List<IConfigItem> Items { get; } = new List<IConfigItem>();

        #region Local Entities
        /// <summary>
        /// Kind tag of each item. AddItemConfig only pairs items whose tag and RuleCode both match,
        /// which is also what makes the casts inside each CheckInvertItem succeed.
        /// </summary>
        public enum ConfigItemType
        {
            ActivationState = 1,
            FilterLine,
            Rename,
            AddText,
            Config,
            DisableLanguage,
            ExcludePath,
            RedefineLevel,
            DisableGroup,
            DisableRuleLevel,
            IgnoreGlobalEvbenorConfig
        }

        /// <summary>
        /// CheckInvertItem is called on the earlier stored item with the newer one passed by ref.
        /// Returning true makes AddItemConfig remove the earlier item. Setting the ref to null
        /// keeps the newer item out and ends the scan.
        /// </summary>
        public interface IConfigItem
        {
            ConfigItemType TypeItem { get; }

            string RuleCode { get; }

            //Returns true if this is a new inverted item
            bool CheckInvertItem(ref IConfigItem otherItem);
        }

        /// <summary>
        /// Enables (+) or disables (-) one rule code. Lines such as //-V::3022,3023 produce one
        /// item per code.
        /// </summary>
        public class ActivationStateItem : IConfigItem
        {
            public bool IsActive { get; } = default;
            public ConfigItemType TypeItem => ConfigItemType.ActivationState;
            public string RuleCode { get; } = default;

            public ActivationStateItem(string ruleCode, bool isActive)
            {
                IsActive = isActive;
                RuleCode = ruleCode;
            }

            /// <summary>
            /// Differing states mean the newer line overrides, so the earlier item is removed and
            /// the newer one stored. Equal states return false, so both copies are kept.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                ActivationStateItem anotherAS = (ActivationStateItem)otherItem;

                return IsActive != anotherAS.IsActive;
            }

            /// <summary>
            /// Value equality on IsActive and RuleCode, which DeactivateGlobalConfig relies on to
            /// find items that also came from the global config. The this == obj test is a
            /// reference comparison, since no operator is overloaded here.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is ActivationStateItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (IsActive != value.IsActive)
                {
                    return false;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Turns analysis of a whole language on or off. RuleCode is always empty, so AddItemConfig
        /// compares each new language item with every earlier language item.
        /// </summary>
        public class DisableLanguageItem : IConfigItem
        {
            public const string CPP = "C++";
            public const string CS = "C#";

            public bool IsActive { get; } = default;
            public ConfigItemType TypeItem => ConfigItemType.DisableLanguage;
            public string RuleCode => string.Empty;
            public string Language { get; }

            public DisableLanguageItem(string language, bool isActive)
            {
                Language = language;
                IsActive = isActive;
            }

            /// <summary>
            /// Only IsActive is compared. When it differs, the earlier item is removed and the new
            /// one stored.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                DisableLanguageItem anotherAS = (DisableLanguageItem)otherItem;

                return IsActive != anotherAS.IsActive;
            }

            public override bool Equals(object obj)
            {
                if(!(obj is DisableLanguageItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (IsActive != value.IsActive)
                {
                    return false;
                }

                if (!Language.Equals(value.Language))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Built from lines such as //-V:gen:501,502. Text holds what sits between the second and
        /// third colon, and GetFilterLines returns only the items marked with '-'.
        /// </summary>
        public class FilterLineItem : IConfigItem
        {
            public bool IsActive { get; } = default;
            public ConfigItemType TypeItem => ConfigItemType.FilterLine;
            public string RuleCode { get; } = default;
            public string Text { get; } = default;

            /// <summary>
            /// A blank text throws, which makes GetRulesConfigCommon reject the whole file the line
            /// came from.
            /// </summary>
            public FilterLineItem(string ruleCode, bool isActive, string deleteLineWithText)
            {
                IsActive = isActive;
                RuleCode = ruleCode;
                Text = deleteLineWithText;

                if (string.IsNullOrWhiteSpace(Text))
                {
                    throw new Exception();
                }
            }

            /// <summary>
            /// Items with different texts for the same rule never cancel each other. With the same
            /// text, a changed state removes the earlier item, while an identical one is kept
            /// alongside it.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                FilterLineItem anotherFLI = (FilterLineItem)otherItem;
                if (Text != anotherFLI.Text)
                {
                    return false;
                }

                return IsActive != anotherFLI.IsActive;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is FilterLineItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (IsActive != value.IsActive)
                {
                    return false;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                if (!Text.Equals(value.Text))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Maps OldText to NewText for one rule. Both must be non-blank or the constructor throws
        /// and the file is rejected.
        /// </summary>
        public class RenameItem : IConfigItem
        {
            public ConfigItemType TypeItem => ConfigItemType.Rename;
            public string RuleCode { get; } = default;
            public string OldText { get; } = default;
            public string NewText { get; } = default;

            public RenameItem(string ruleCode, string oldText, string newText)
            {
                RuleCode = ruleCode;
                OldText = oldText;
                NewText = newText;
                if (string.IsNullOrWhiteSpace(OldText) || string.IsNullOrWhiteSpace(NewText))
                {
                    throw new Exception();
                }
            }

            /// <summary>
            /// Same OldText and NewText: the newer item is dropped as a duplicate. Same NewText
            /// with another OldText: the earlier item is removed and the newer one stored. Anything
            /// else keeps both.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                RenameItem anotherRI = (RenameItem)otherItem;

                if (OldText == anotherRI.OldText && NewText == anotherRI.NewText)
                {
                    otherItem = null;
                    return false;
                }
                else if (NewText == anotherRI.NewText)
                {
                    return true;
                }

                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RenameItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                if (!OldText.Equals(value.OldText))
                {
                    return false;
                }

                if (!NewText.Equals(value.NewText))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Text to add to one rule's messages, taken from lines such as //+V501:ADD:{text}.
        /// </summary>
        public class AddTextItem : IConfigItem
        {
            public ConfigItemType TypeItem => ConfigItemType.AddText;
            public string RuleCode { get; } = default;
            public string Text { get; } = default;

            public AddTextItem(string ruleCode, string text)
            {
                RuleCode = ruleCode;
                Text = text;
            }

            /// <summary>
            /// An identical text for the same rule is dropped as a duplicate, and any other text is
            /// stored as well, so several texts can accumulate per rule. The earlier item is never
            /// removed.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                AddTextItem anotherATI = (AddTextItem)otherItem;
                if (Text == anotherATI.Text)
                {
                    otherItem = null;
                }

                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is AddTextItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                if (!Text.Equals(value.Text))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

        }
        /// <summary>
        /// Path to exclude, taken from //V_EXCLUDE_PATH lines. RuleCode is empty and
        /// CheckInvertItem always returns false, so every such line is kept, duplicates included.
        /// </summary>
        public class ExcludePathItem : IConfigItem
        {
            /// <summary>
            /// The lookbehind needs //V_EXCLUDE_PATH plus at least one whitespace. The match itself
            /// is the rest of the line without leading or trailing whitespace, so '//V_EXCLUDE_PATH
            /// gen/out  ' yields 'gen/out'.
            /// </summary>
            public const string RegexPattern = @"(?<=(^|\s*)\/\/V_EXCLUDE_PATH\s+)((\S.*\S)|\S)(?=\s*$)";

            public ConfigItemType TypeItem => ConfigItemType.ExcludePath;
            public string RuleCode => string.Empty;
            public string ExcludePath { get; }

            public ExcludePathItem(string excludePath)
            {
                ExcludePath = excludePath;
            }

            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ExcludePathItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (!ExcludePath.Equals(value.ExcludePath))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Named boolean options for one rule, from lines such as
        /// //+V3022,3023:CONF:{name:true,other:false}. Items built from the same line share one
        /// dictionary instance.
        /// </summary>
        public class ConfLineItem : IConfigItem
        {
            public string RuleCode { get; } = default;
            public ConfigItemType TypeItem => ConfigItemType.Config;
            public bool OnConfig { get; }
            /// <summary>
            /// CheckInvertItem assigns a new dictionary here when a later item is merged in, rather
            /// than editing the current one.
            /// </summary>
            public Dictionary<string, bool> Config { get; set; }

            public ConfLineItem(string ruleCode, bool onConfig, Dictionary<string, bool> config)
            {
                RuleCode = ruleCode;
                OnConfig = onConfig;
                Config = config;
            }

            /// <summary>
            /// When this item is off, it returns true, so AddItemConfig removes this item and
            /// stores the newer one. Otherwise the newer item is merged into this one and then
            /// dropped. If the newer one is on, shared keys take its value and its new keys are
            /// appended: {a:true,b:true} with {b:false,c:true} gives {a:true,b:false,c:true}. If it
            /// is off, the keys it names are removed: {a:true,b:true} with off {b:true} gives
            /// {a:true}.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                ConfLineItem anotherCL = (ConfLineItem)otherItem;
                if (!OnConfig)
                {
                    return true;
                }

                var newConfigArgs = new Dictionary<string, bool>();
                if (anotherCL.OnConfig)
                {
                    // A copy, so that matched keys can be removed from it, leaving only the keys
                    // new to this item for the loop below.
                    Dictionary<string, bool> tmpCfg = anotherCL.Config.ToDictionary(c => c.Key, c => c.Value);
                    foreach (var confArg in Config)
                    {
                        bool find = false;
                        // Keys are unique, so at most one entry matches. Removing it from tmpCfg
                        // stops it from being appended a second time.
                        for (int i = tmpCfg.Count - 1; i >= 0; --i)
                        {
                            var anotherConfArg = tmpCfg.ElementAt(i);
                            if (confArg.Key == anotherConfArg.Key)
                            {
                                find = true;
                                newConfigArgs.Add(anotherConfArg.Key, anotherConfArg.Value);
                                _ = tmpCfg.Remove(anotherConfArg.Key);
                                break;
                            }
                        }

                        if (!find)
                        {
                            newConfigArgs.Add(confArg.Key, confArg.Value);
                        }
                    }

                    foreach (var unusedConfArg in tmpCfg)
                    {
                        newConfigArgs.Add(unusedConfArg.Key, unusedConfArg.Value);
                    }
                }
                else
                {
                    // An off item only removes options: keys it names are left out and every other
                    // key keeps its current value.
                    foreach (var confArg in Config)
                    {
                        bool find = false;
                        foreach (var anotherConfArg in anotherCL.Config)
                        {
                            if (confArg.Key == anotherConfArg.Key)
                            {
                                find = true;
                                break;
                            }
                        }

                        if (!find)
                        {
                            newConfigArgs.Add(confArg.Key, confArg.Value);
                        }
                    }
                }

                // The newer item is consumed. Its options now live in this item's Config, and
                // nulling the ref keeps AddItemConfig from storing it.
                Config = newConfigArgs;
                otherItem = null;

                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ConfLineItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                if (!OnConfig.Equals(value.OnConfig))
                {
                    return false;
                }

                // Options are compared regardless of insertion order by sorting both sides by key
                // first.
                if (!Config.OrderBy(kvp => kvp.Key).SequenceEqual(value.Config.OrderBy(kvp => kvp.Key)))
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Assigns a new level from 1 to 3 to rule codes, from lines such as //V_LEVEL_2::501,1024.
        /// </summary>
        public class RedefineLevelItem : IConfigItem
        {
            public const string RegexGroupLevel = "level";
            public const string RegexGroupErrorCodes = "errorCodes";
            /// <summary>
            /// Codes are 3 or 4 digits joined by commas, with nothing else allowed before the end
            /// of the line.
            /// </summary>
            public const string RegexPattern = @"(^|\s*)//V_LEVEL_(?<level>1|2|3)::(?<errorCodes>\d{3,4}(,\d{3,4})*)$";

            public ConfigItemType TypeItem => ConfigItemType.RedefineLevel;
            public uint NewLevel { get; }
            public string RuleCode { get; } = string.Empty;

            public RedefineLevelItem(string ruleCode, uint newLevel)
            {
                RuleCode = ruleCode;
                NewLevel = newLevel;
            }

            /// <summary>
            /// Same level: the newer item is dropped as a duplicate. Different level: the earlier
            /// item is removed and the newer one stored, so the last line wins.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                RedefineLevelItem anotherRL = (RedefineLevelItem)otherItem;

                if (NewLevel == anotherRL.NewLevel)
                {
                    otherItem = null;
                    return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RedefineLevelItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (!RuleCode.Equals(value.RuleCode))
                {
                    return false;
                }

                if (NewLevel != value.NewLevel)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Turns off a whole analyzer group named in lines such as //-V::name,othername. Valid
        /// names come from the group attribute on AnalyzerType values.
        /// </summary>
        public class DisabledGroupItem : IConfigItem
        {
            /// <summary>
            /// Static initializers run in textual order, so this map must stay above _groupPattern
            /// and RegexPattern, which are built from it.
            /// </summary>
            private static readonly Dictionary<string, AnalyzerType> _groupNamesToAnalyzerType = GetGroupNameToAnalyzerTypeMap();

            /// <summary>
            /// Collects every AnalyzerType value that carries a non-empty group name.
            /// Dictionary.Add throws if two values share a name, which would fail type
            /// initialization.
            /// </summary>
            private static Dictionary<string, AnalyzerType> GetGroupNameToAnalyzerTypeMap()
            {
                var groupNameToAnalyzerType = new Dictionary<string, AnalyzerType>();
                foreach (AnalyzerType tp in Enum.GetValues(typeof(AnalyzerType)))
                {
                    var info = ReflectionUtils.GetAttributes<EVBENORConfigGroupAttribute, AnalyzerType>(tp).SingleOrDefault();
                    var groupName = info?.GroupName;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        groupNameToAnalyzerType.Add(groupName, tp);
                    }
                }
                return groupNameToAnalyzerType;
            }

            /// <summary>
            /// Alternation of all known names: names A and B give 'A|B'.
            /// </summary>
            private static readonly string _groupPattern = string.Join("|", _groupNamesToAnalyzerType.Select(tp => tp.Key));
            
            public static readonly string GroupPatterName = "group";
            /// <summary>
            /// The same group name is used for the first name and every following one, so each name
            /// becomes a separate capture of that group. GetRulesConfigCommon reads them through
            /// Captures.
            /// </summary>
            public static readonly string RegexPattern = $@"(^|\s*)//-V::(?<{GroupPatterName}>{_groupPattern})($|(,(?<{GroupPatterName}>{_groupPattern}))*)";

            public ConfigItemType TypeItem => ConfigItemType.DisableGroup;
            public string RuleCode => string.Empty;

            public AnalyzerType AnalyzerGroup { get; }

            /// <summary>
            /// An unknown name leaves AnalyzerGroup at the enum's default value. The parser only
            /// passes names that RegexPattern matched, and all of those are in the map.
            /// </summary>
            public DisabledGroupItem(string analyzerGroupStr)
            {
                if (_groupNamesToAnalyzerType.TryGetValue(analyzerGroupStr, out AnalyzerType analyzerType))
                {
                    AnalyzerGroup = analyzerType;
                }
            }

            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is DisabledGroupItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (AnalyzerGroup != value.AnalyzerGroup)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

        }

        /// <summary>
        /// Disables rule codes for given levels, for lines holding a substring, or both. The
        /// accepted forms are //-V::3022,3023:1,2 and //-V::3022::{text} and //-V::3022:1:{text}.
        /// </summary>
        public class DisableRuleLevelItem : IConfigItem
        {
            public const string RuleCodeGroupName = "ruleCode";
            public const string LevelGroupName = "level";
            public const string SubstringGroupName = "substr";

            /// <summary>
            /// Levels 1 to 3, comma separated. The same group name appears in two alternatives of
            /// RegexPattern, and whichever alternative matched supplies the value.
            /// </summary>
            private const string LevelGroup = @"(?<level>[1-3]($|(,[1-3])*))";
            private const string SubstringGroup = @"(\{(?<substr>[^}]+)\})";

            public static readonly string RegexPattern = $@"(^|\s*)//-V::(?<{RuleCodeGroupName}>\d{{3,4}}(,\d{{3,4}})*):({LevelGroup}:{SubstringGroup}|{LevelGroup}|:{SubstringGroup})";

            private static readonly char[] _ruleCodesAndLevelsDelimiters = new char[] { ',' };
            /// <summary>
            /// Null when the line gave only a substring.
            /// </summary>
            private readonly uint? level = null;

            /// <summary>
            /// Splits a group's captured text on the given delimiters, or on ',' when none are
            /// given, and drops empty pieces. A null match gives an empty sequence. For '3022,3023'
            /// it yields '3022' and '3023'.
            /// </summary>
            public static IEnumerable<string> SplitMatchForGroupName(Match match, string groupName,
                                                                     char[] delimiters = null)
            {
                var result = match?.Groups[groupName].Value.Split(
                    separator: (delimiters is null || !delimiters.Any()) ?
                                                   _ruleCodesAndLevelsDelimiters : delimiters,
                    options: StringSplitOptions.RemoveEmptyEntries);
                return result ?? Enumerable.Empty<string>();
            }

            public ConfigItemType TypeItem => ConfigItemType.DisableRuleLevel;
            public uint? Level => level;
            public string RequiredSubstring { get; }
            public string RuleCode { get; } = string.Empty;

            public DisableRuleLevelItem(string ruleCode, uint level, string requiredSubstring = null)
            {
                RuleCode = ruleCode;
                this.level = level;
                RequiredSubstring = requiredSubstring;
            }

            /// <summary>
            /// Substring-only form. With level null, Equals and GetHashCode keep it distinct from
            /// any item for the same rule that has a level.
            /// </summary>
            public DisableRuleLevelItem(string ruleCode, string requiredSubstring)
            {
                RuleCode = ruleCode;
                level = null;
                RequiredSubstring = requiredSubstring;
            }

            /// <summary>
            /// AddItemConfig never calls this for this type, so every parsed item of this kind is
            /// kept.
            /// </summary>
            public bool CheckInvertItem(ref IConfigItem otherItem) => false;

            public override bool Equals(object obj)
            {
                if (!(obj is DisableRuleLevelItem otherItem))
                {
                    return false;
                }

                if (ReferenceEquals(this, otherItem))
                {
                    return true;
                }

                return RuleCode.Equals(otherItem.RuleCode) &&
                       Level == otherItem.Level &&
                       RequiredSubstring == otherItem.RequiredSubstring;
            }

            /// <summary>
            /// Combines the same three fields that Equals compares, so equal items hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = RuleCode.GetHashCode();
                    hashCode ^= level.HasValue ? level.GetHashCode() : 0;
                    hashCode ^= RequiredSubstring?.GetHashCode() ?? 0;
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Marks that a file asks to drop the global config. The pattern matches only when the
        /// whole line is that marker comment.
        /// </summary>
        public class IgnoreGlobalEvbenorConfigItem : IConfigItem
        {
            public const string RegexPattern = @"^\s*\/\/\s*IGNORE_GLOBAL_PVSCONFIG(?=\s*$)";
            public ConfigItemType TypeItem => ConfigItemType.IgnoreGlobalEvbenorConfig;
            public string RuleCode => string.Empty;

            public bool IgnoreGlobalEvbenorConfig { get; }
            public IgnoreGlobalEvbenorConfigItem(bool ignore)
            {
                IgnoreGlobalEvbenorConfig = ignore;
            }

            public bool CheckInvertItem(ref IConfigItem otherItem)
            {
                return false;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is IgnoreGlobalEvbenorConfigItem value))
                {
                    return false;
                }

                if (this == obj)
                {
                    return true;
                }

                if (IgnoreGlobalEvbenorConfig != value.IgnoreGlobalEvbenorConfig)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion

        #region AddRules
        /// <summary>
        /// Scans stored items from newest to oldest, looking at those with the same type and rule
        /// code. Group, rule-level and ignore-global items skip CheckInvertItem and are always
        /// appended. For other types, each matching earlier item may be removed and the scan goes
        /// on, so several older items can go. Example: Items [V501 off], add V501 on:
        /// CheckInvertItem returns true, the off item is removed, and the on item is appended.
        /// </summary>
        private void AddItemConfig(IConfigItem newItemConfig)
        {
            // Walking backwards keeps the remaining indices valid after RemoveAt(i).
            for (int i = Items.Count - 1; i >= 0; --i)
            {
                IConfigItem itemConfig = Items[i];
                if (itemConfig.TypeItem == newItemConfig.TypeItem &&
                    itemConfig.RuleCode == newItemConfig.RuleCode)
                {
                    switch (itemConfig.TypeItem)
                    {
                        case ConfigItemType.DisableGroup:
                        case ConfigItemType.DisableRuleLevel:
                        case ConfigItemType.IgnoreGlobalEvbenorConfig:
                            break;
                        default:
                            if (itemConfig.CheckInvertItem(ref newItemConfig))
                            {
                                Items.RemoveAt(i);
                            }
                            break;
                    }
                    // CheckInvertItem set it to null, meaning the newer item was a duplicate or
                    // was merged into itemConfig. Nothing is added and the scan stops.
                    if (newItemConfig == null)
                    {
                        break;
                    }
                }
            }
            if (newItemConfig != null)
            {
                Items.Add(newItemConfig);
            }
        }
        #endregion

        #region Getters
        /// <summary>
        /// Returns only disabled items. Opposite states cancel in AddItemConfig, so a rule
        /// re-enabled by a later line is absent here. Like the other getters, the result is lazy
        /// LINQ over Items.
        /// </summary>
        public IEnumerable<ActivationStateItem> GetDisabledRule()
        {
            return Items.OfType<ActivationStateItem>()
                        .Where(a => !a.IsActive);
        }
        public IEnumerable<DisableLanguageItem> GetDisabledLanguage()
        {
            return Items.OfType<DisableLanguageItem>()
                        .Where(a => !a.IsActive);
        }
        /// <summary>
        /// Returns the filters marked with '-', whose IsActive is false.
        /// </summary>
        public IEnumerable<FilterLineItem> GetFilterLines()
        {
            return Items.OfType<FilterLineItem>()
                        .Where(a => !a.IsActive);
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
        /// <summary>
        /// Returns only items with OnConfig set.
        /// </summary>
        public IEnumerable<ConfLineItem> GetConfRule()
        {
            return Items.OfType<ConfLineItem>()
                        .Where(a => a.OnConfig);
        }
        public IEnumerable<RedefineLevelItem> GetLevelRedefiners()
        {
            return Items.OfType<RedefineLevelItem>();
        }
        public IEnumerable<DisabledGroupItem> GetDisabledAnalyzerGroups()
        {
            return Items.OfType<DisabledGroupItem>();
        }
        public IEnumerable<DisableRuleLevelItem> GetDisabledRulesLevels()
        {
            return Items.OfType<DisableRuleLevelItem>();
        }
        /// <summary>
        /// AddItemConfig keeps every ignore-global item, so the last one decides. The parser only
        /// creates them with true.
        /// </summary>
        public bool IsIgnoreGlobalEvbenorConfig()
        {
            var ignoreGlobalEvbenorConfigItems = Items.OfType<IgnoreGlobalEvbenorConfigItem>();
            if (!ignoreGlobalEvbenorConfigItems.Any())
            {
                return false;
            }

            return ignoreGlobalEvbenorConfigItems.Last().IgnoreGlobalEvbenorConfig;
        }
        #endregion

        #region Factories
        /// <summary>
        /// Single-file form of the shared parser, for a non-global config.
        /// </summary>
        internal static EVBENORRulesConfig GetRulesConfig(string configPath)
        {
            return GetRulesConfigCommon(filePaths: new List<string> { configPath },
                                        isGlobalConfig: false);
        }

        internal static EVBENORRulesConfig GetRulesConfig(IEnumerable<string> configPaths)
        {
            return GetRulesConfigCommon(filePaths: configPaths, isGlobalConfig: false);
        }

        /// <summary>
        /// Takes solution items whose extension equals the analyzer config extension. The
        /// comparison is case-sensitive.
        /// </summary>
        internal static EVBENORRulesConfig GetRulesConfig(SolutionFile solutionFile)
        {
            return GetRulesConfigCommon(solutionFile.SolutionItems.Where(pf => Path.GetExtension(pf) == AnalyzerResources.ExtensionObmeRixСonfig));
        }

        /// <summary>
        /// Project items containing invalid path characters are filtered out before
        /// Path.GetExtension and Path.Combine see them. Matching includes are combined with the
        /// project directory, and an already rooted include comes back unchanged from Path.Combine.
        /// </summary>
        internal static EVBENORRulesConfig GetRulesConfig(Project currentProject)
        {
            return GetRulesConfigCommon(currentProject.Items.Where(d =>
            {
                var path = d.EvaluatedInclude;

                foreach (var c in path)
                {
                    if (Path.GetInvalidPathChars().Contains(c))
                    {
                        return false;
                    }
                }

                return Path.GetExtension(d.EvaluatedInclude) == AnalyzerResources.ExtensionObmeRixСonfig;
            }).Select(d => Path.Combine(currentProject.DirectoryPath, d.EvaluatedInclude)));
        }

        /// <summary>
        /// Built on the first call to GetGlobalRulesConfig and reused afterwards.
        /// </summary>
        private static EVBENORRulesConfig globalRulesConfig;

        internal static EVBENORRulesConfig GetGlobalRulesConfig()
        {
            if (globalRulesConfig == null)
            {
                // Loaded with isGlobalConfig true. An ignore-global marker inside a global file
                // then yields an empty config instead of setting the ignore flag, so this load
                // never calls back into DeactivateGlobalConfig.
                globalRulesConfig = GetRulesConfigCommon(filePaths: PathUtils.GetGlobalRulesConfigPaths(),
                                                         isGlobalConfig: true);
            }

            return globalRulesConfig;
        }

        /// <summary>
        /// Parses each file independently and keeps a file's items only when every line in it
        /// parsed. All kept items then go through AddItemConfig in file and line order.
        /// </summary>
        private static EVBENORRulesConfig GetRulesConfigCommon(IEnumerable<string> filePaths, bool isGlobalConfig = false)
        {
            var configItems = new List<IConfigItem>();
            var ignoreGlobalEvbenorConfig = false;
            foreach (var path in filePaths)
            {
                try
                {
                    var tempConfigItems = new List<IConfigItem>();
                    // A missing or unreadable file throws here and is logged and skipped by the
                    // catch below, just like a format error.
                    var lines = File.ReadAllLines(path);
                    var lineNumber = 0;
                    foreach (var line in lines)
                    {
                        ++lineNumber;
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        // Any line with '#' at its start or after whitespace counts as a comment,
                        // even when the '#' sits mid-line.
                        if (Regex.IsMatch(line, @"(^|\s)#.*"))
                        {
                            continue;
                        }

                        // Branch order matters. The group and rule-level patterns are tested
                        // before the plainer //-V:: activation pattern, which also matches their
                        // prefixes: '//-V::3022:1' would otherwise be read as an activation line
                        // for V3022.
                        if (Regex.IsMatch(line, DisabledGroupItem.RegexPattern))
                        {
                            var matches = Regex.Match(line, DisabledGroupItem.RegexPattern);
                            foreach (Capture cp in matches.Groups[DisabledGroupItem.GroupPatterName].Captures)
                            {
                                tempConfigItems.Add(new DisabledGroupItem(cp.Value));
                            }
                        }
                        else if (Regex.IsMatch(line, DisableRuleLevelItem.RegexPattern))
                        {
                            // With levels, one item is made per code and level, so
                            // //-V::3022,3023:1,2 gives four items. With only a substring, one
                            // item is made per code.
                            Match match = Regex.Match(line, DisableRuleLevelItem.RegexPattern);
                            var levels = DisableRuleLevelItem.SplitMatchForGroupName(match,
                                                                                     DisableRuleLevelItem.LevelGroupName).ToArray();
                            var substring = match.Groups[DisableRuleLevelItem.SubstringGroupName].Value;

                            foreach (var rc in DisableRuleLevelItem.SplitMatchForGroupName(match, DisableRuleLevelItem.RuleCodeGroupName))
                            {
                                if (levels.Length == 0 && substring.Length > 0)
                                {
                                    tempConfigItems.Add(new DisableRuleLevelItem($"V{rc}", substring));
                                }
                                else if (levels.Length != 0)
                                {
                                    foreach (var l in levels)
                                    {
                                        if (uint.TryParse(l, out var level))
                                        {
                                            var item = substring.Length == 0
                                                ? new DisableRuleLevelItem($"V{rc}", level)
                                                : new DisableRuleLevelItem($"V{rc}", level, substring);
                                            tempConfigItems.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                        else if (Regex.IsMatch(line, @"(^|\s)//\+V\d{3,4}:RENAME:((\{.+:.+\})($|,))+"))
                        {
                            // The code is found right after //+. beginRenameIndex skips the code,
                            // ':RENAME:' and the opening '{', and the Substring drops the final
                            // '}'. For '//+V501:RENAME:{a:b},{c:d}' this gives 3 + 4 + 8 + 1 = 16,
                            // the text 'a:b},{c:d', and after splitting on '},{' the pairs 'a:b'
                            // and 'c:d'.
                            var auxiliaryMatch = Regex.Match(line, @"(?<=(^|\s)//\+)V\d{3,4}(?=.*)");
                            var beginRenameIndex = auxiliaryMatch.Index + auxiliaryMatch.Length + ":RENAME:".Length + 1;
                            var pairs = line.Substring(beginRenameIndex, line.Length - beginRenameIndex - 1).Split(
                                new string[] { "},{" },
                                StringSplitOptions.RemoveEmptyEntries);

                            foreach (var pair in pairs)
                            {
                                // Each pair must split into exactly two parts, so a ':' inside
                                // either text throws and the file is rejected.
                                var texts = pair.Split(':');
                                if (texts.Length != 2)
                                {
                                    throw new Exception();
                                }

                                tempConfigItems.Add(new RenameItem(auxiliaryMatch.Value, texts[0], texts[1]));
                            }
                        }

                        else if (Regex.IsMatch(line, @"(^|\s*)//\+V\d{3,4}:ADD:\{.+\}$"))
                        {
                            var auxiliaryMatch = Regex.Match(line, @"(?<=(^|\s*)//\+)V\d{3,4}(?=.*)");
                            // Same offset arithmetic as for RENAME. For '//+V501:ADD:{x y}' the
                            // start is 3 + 4 + 5 + 1 = 13, and dropping the final '}' leaves 'x
                            // y'.
                            var beginAddTextIndex = auxiliaryMatch.Index + auxiliaryMatch.Length + ":ADD:".Length + 1;
                            tempConfigItems.Add(new AddTextItem(auxiliaryMatch.Value, line.Substring(beginAddTextIndex, line.Length - beginAddTextIndex - 1)));
                        }

                        else if (Regex.IsMatch(line, @"(^|\s*)//\+V(\d{3,4}[,:])+CONF:\{.*\}"))
                        {
                            // The state comes from the first non-space characters: '//+' means on.
                            bool onConfig = line.TrimStart().StartsWith("//+");

                            var configArgs = new Dictionary<string, bool>();

                            var startsIndex = line.IndexOf(":CONF:") + ":CONF:".Length;
                            // Options are name:value pairs between '{' or ',' and ',' or '}'.
                            // bool.Parse throws on anything but true or false in any case, and a
                            // repeated name makes Add throw; either one rejects the file.
                            foreach (Match match in Regex.Matches(line.Substring(startsIndex), @"(?<=[\{,])(\s*(?<name>\w+):\s*(?<value>\w+)\s*)(?=[,\}])"))
                            {
                                configArgs.Add(match.Groups["name"].Value, bool.Parse(match.Groups["value"].Value));
                            }

                            // Codes are the 3 or 4 digit runs right after //+V, //-V or a comma
                            // and right before a comma or ':CONF:'. So '//+V3022,3023:CONF:{...}'
                            // yields V3022 and V3023, both sharing configArgs.
                            foreach (Match match in Regex.Matches(line, @"(?<=(//[\+-]V)|,)(\d{3,4})(?=,|(:CONF:))"))
                            {
                                tempConfigItems.Add(new ConfLineItem("V" + match.Value, onConfig, configArgs));
                            }
                        }
                        else if (Regex.IsMatch(line, @"(^|\s*)//[\+-]V::\d{3,4}($|(,\d{3,4})*)"))
                        {
                            // A leading //+ enables the rules, and //- disables them.
                            bool enabled = line.TrimStart().StartsWith("//+");

                            // Each code follows '//+V::', '//-V::' or a comma, and is followed by
                            // a comma or the end of the line.
                            foreach (Match match in Regex.Matches(line, @"(?<=//([\+-]V::)|,)(\d{3,4})(?=,|$)"))
                            {
                                if (!string.IsNullOrWhiteSpace(match.Value))
                                {
                                    tempConfigItems.Add(new ActivationStateItem("V" + match.Value, enabled));
                                }
                            }
                        }
                        else if (Regex.IsMatch(line, @"(^|\s*)//[\+-]V::C\+\+"))
                        {
                            bool enabled = line.TrimStart().StartsWith("//+");
                            tempConfigItems.Add(new DisableLanguageItem("C++", enabled));
                        }
                        else if (Regex.IsMatch(line, @"(^|\s*)//[\+-]V::C#"))
                        {
                            bool enabled = line.TrimStart().StartsWith("//+");
                            tempConfigItems.Add(new DisableLanguageItem("C#", enabled));
                        }
                        else if (Regex.IsMatch(line, @"(^|\s*)//[\+-]V:[^\s:]*:\d{3,4}($|(,\d{3,4})*)"))
                        {
                            bool enabled = line.TrimStart().StartsWith("//+");

                            // The match named ruleCode holds the filter text between 'V:' and the
                            // next ':'. What follows that colon is split on ',' into codes, so
                            // '//-V:gen:501,502' gives filter 'gen' for V501 and V502.
                            Match ruleCode = Regex.Match(line, @"(?<=(^|\s*)//[\+-]V:)[^\s:]*(?=:.*)");

                            foreach (var linesStr in line.Substring(ruleCode.Index + ruleCode.Length + 1).Split(','))
                            {
                                if (!string.IsNullOrWhiteSpace(linesStr))
                                {
                                    tempConfigItems.Add(new FilterLineItem("V" + linesStr, enabled, ruleCode.Value));
                                }
                            }

                        }
                        else if (Regex.IsMatch(line, ExcludePathItem.RegexPattern))
                        {
                            string path1 = Regex.Match(line, ExcludePathItem.RegexPattern).Value;
                            if (!string.IsNullOrWhiteSpace(path1))
                            {
                                tempConfigItems.Add(new ExcludePathItem(path1));
                            }
                        }
                        else if (line.StartsWith("//V_RET_NULL")
                            || line.StartsWith("//V_RET_NOT_NULL")
                            || line.StartsWith("//V_RET_USE_ALL")
                            || line.StartsWith("//V_ASSERT_CONTRACT"))
                        {
                            continue;
                        }
                        else if (Regex.IsMatch(line, RedefineLevelItem.RegexPattern))
                        {
                            var lineMatch = Regex.Match(line, RedefineLevelItem.RegexPattern);
                            var errorMessage = string.Format("Incorrect level redefinition format on line {0}", lineNumber);

                            if (!lineMatch.Success)
                            {
                                throw new Exception(errorMessage);
                            }

                            var lineGroups = lineMatch.Groups;
                            // The pattern already limits the level to 1–3 and the codes to 3 or 4
                            // digits. int.Parse drops leading zeros, so '0501' becomes V501.
                            var newLevel = uint.Parse(lineGroups[RedefineLevelItem.RegexGroupLevel].Value);
                            var matchingErrorCodes = lineGroups[RedefineLevelItem.RegexGroupErrorCodes].Value.Replace(" ", "")
                                                                                                                  .Split(',');

                            if (!matchingErrorCodes.Any())
                            {
                                throw new Exception(errorMessage);
                            }

                            foreach (var matchingErrorCode in matchingErrorCodes)
                            {
                                var ruleCode = int.Parse(matchingErrorCode);
                                tempConfigItems.Add(new RedefineLevelItem($"V{ruleCode}", newLevel));
                            }
                        }
                        else if (line.StartsWith("//V_FUNC_ALIAS"))
                        {
                            continue;
                        }
                        else if (line.StartsWith("//V_WARN_ON_ARGUMENT_SELF_ASSIGN"))
                        {
                            continue;
                        }
                        else if (line.StartsWith("//V_WARN_ON_ALL_SWITCH"))
                        {
                            continue;
                        }
                        else if (line.StartsWith("//V_512_WARN_ON_UNKNOWN_FORMAT_ARGS"))
                        {
                            continue;
                        }
                        else if (line.StartsWith("//-V") || line.StartsWith("// -V") || line.StartsWith("//+V"))
                        {
                            continue;
                        }
                        else if (Regex.IsMatch(line, IgnoreGlobalEvbenorConfigItem.RegexPattern))
                        {
                            // In a global file the marker discards everything, including items
                            // from files already read, and returns an empty config with no paths.
                            if (isGlobalConfig)
                            {
                                return new EVBENORRulesConfig();
                            }
                            // The assignment also sets the flag that triggers
                            // DeactivateGlobalConfig once all files are read.
                            tempConfigItems.Add(new IgnoreGlobalEvbenorConfigItem(ignoreGlobalEvbenorConfig = true));
                        }
                        else
                        {
                            var exceptionMessage = $"Incorrect format on line {lineNumber}";
                            throw new Exception(exceptionMessage);
                        }
                    }

                    // Reached only when every line of the file parsed.
                    configItems.AddRange(tempConfigItems);
                }
                catch (Exception e)
                {
                    // The error is logged with the file path, and parsing continues with the next
                    // file.
                    EVBENORLogger.LogError(AnalyzerResources.ErrorParseFileFilter + Environment.NewLine + e.Message, path);
                    continue;
                }
            }

            // filePaths is enumerated a second time here, so a lazy sequence such as the project
            // filter is evaluated again. The list holds every path, including files that failed.
            var elements = filePaths.ToList();
            if (ignoreGlobalEvbenorConfig)
            {
                DeactivateGlobalConfig(elements, configItems);
            }

            var config = new EVBENORRulesConfig();
            config.EVBENORRulesConfigPaths.AddRange(elements);

            foreach (IConfigItem item in configItems)
            {
                config.AddItemConfig(item);
            }

            return config;
        }

        /// <summary>
        /// config2 takes precedence. config1's items are copied as they are, config2's items then
        /// go through AddItemConfig, and config2's paths are listed first. Duplicate paths are
        /// removed with the OS-dependent path comparer.
        /// </summary>
        internal static EVBENORRulesConfig MergeConfig(EVBENORRulesConfig config1, EVBENORRulesConfig config2)
        {
            var config = new EVBENORRulesConfig();
            config.EVBENORRulesConfigPaths.AddRange(config2.EVBENORRulesConfigPaths.Concat(config1.EVBENORRulesConfigPaths)
                .Distinct(BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.OSDependentPathComparer));
            config.Items.AddRange(config1.Items);
            foreach (IConfigItem item in config2.Items)
            {
                config.AddItemConfig(item);
            }

            // If the merged result asks to ignore the global config, global paths and items are
            // removed from it.
            if (config.IsIgnoreGlobalEvbenorConfig())
            {
                DeactivateGlobalConfig(config);
            }
            return config;
        }

        /// <summary>
        /// Removes every path the global config also lists, compared as exact strings. Only if at
        /// least one was removed, it also deletes, for each global item, the first item equal to it
        /// under that type's Equals override. Both lists are edited in place.
        /// </summary>
        internal static void DeactivateGlobalConfig(List<string> evbenorRulesConfigPaths, List<IConfigItem> items)
        {
            // May trigger the one-time load of the global files.
            var globalConfig = GetGlobalRulesConfig();
            var deleted = evbenorRulesConfigPaths.RemoveAll(x => globalConfig.EVBENORRulesConfigPaths.Contains(x));
            if(deleted == 0)
            {
                return;
            }
            foreach (var globalItem in globalConfig.Items)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    if (globalItem.Equals(items[i]))
                    {
                        items.RemoveAt(i);
                        // Only one matching item is removed per global item, so an equal item from
                        // another file stays.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the list form to this config's own path list and Items in place.
        /// </summary>
        internal static void DeactivateGlobalConfig(EVBENORRulesConfig config)
        {
            DeactivateGlobalConfig(config.EVBENORRulesConfigPaths, config.Items);
        }
        #endregion
    }
}
