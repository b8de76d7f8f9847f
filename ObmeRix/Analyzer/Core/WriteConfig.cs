/*
 * Models each kind of analyzer configuration line as a subclass of ConfigItemBase. Most classes
 * carry a regex pattern or constructor arguments for reading a line, and every class has Dump,
 * which writes the item back as a //-prefixed line. AddItemConfigHelper compares an item with
 * another item of the same concrete type. Depending on the class, it returns true in cases such as
 * the same rule with opposite activation, merges the other item into this one, or clears the
 * caller's reference to it. Activation items add IsRelatedToRule, which tests a reported
 * diagnostic's code, group, language, level and message against the item.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	#region ConfigItemBase
	/// <summary>
	/// RuleCode defaults to empty and Priority defaults to PriorityMaxValue. RawInfo and ConfigType
	/// are explicit IProcessingResult members, so they are reachable only through that interface.
	/// The base Equals treats items with the same TypeItem and RuleCode as equal; every concrete
	/// subclass here overrides it.
	/// </summary>
	public abstract class ConfigItemBase : IProcessingResult
	{
		public override bool Equals(object obj)
		{
			var other = obj as ConfigItemBase;
			return null != other                   // для this != null
				&& ((object) this == other         // для this == other
					|| TypeItem == other.TypeItem
					&& RuleCode == other.RuleCode);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region ExtractConfigFromCode
		public const uint PriorityMaxValue = uint.MaxValue;
		protected const string SwitchLineStart = "//";
		public string RuleCode { get; protected set; } = string.Empty;
		RawInfo IProcessingResult.RawInfo { get; set; }
		public uint Priority { get; set; } = PriorityMaxValue;
		#endregion

		#region Annotation
		public abstract ConfigItemType TypeItem { get; }
		public bool AllowOverride { get; set; }
		public bool Override { get; set; }
		PVSRulesConfig.PVSConfigType IProcessingResult.ConfigType { get; set; }
		#endregion

		public abstract string Dump();
		/// <summary>
		/// Each override casts otherItem directly to its own class, so it must be non-null and of
		/// the same concrete type. Overrides may set otherItem to null through the ref parameter,
		/// and ConfLineItem also rewrites its own Config.
		/// </summary>
		public abstract bool AddItemConfigHelper(ref ConfigItemBase otherItem);
	}
	#endregion

	/// <summary>
	/// IsActive is set only by subclass constructors. IsRelatedToRule lets each subclass choose
	/// which of the diagnostic's properties it tests.
	/// </summary>
	public abstract class ActivationStateBase : ConfigItemBase
	{
		public bool IsActive {get; protected set;}

		#region Annotation
		public abstract bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		);
		#endregion
	}

	#region RuleActivationState
	public class RuleActivationState : ActivationStateBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.RuleActivationState;

		public RuleActivationState(string ruleCode, bool isActive)
		{
			IsActive = isActive;
			RuleCode = ruleCode;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Returns true only for the same RuleCode with the opposite IsActive, as with +V501
		/// against -V501; equal states or different codes give false.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var oneMoreOtherItem = (RuleActivationState) otherItem;
			return oneMoreOtherItem.RuleCode == RuleCode && oneMoreOtherItem.IsActive != IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as RuleActivationState;
			return null != other                    // для this != null
				&& ((object) this == other          // для this == other
					|| IsActive == other.IsActive
					&& RuleCode.Equals(other.RuleCode));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Annotation
		/// <summary>
		/// Matches on the rule code alone; group, language, level and message are ignored.
		/// </summary>
		public override bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		) =>
			ruleCode == RuleCode;
		#endregion

		#region Dump
		/// <summary>
		/// Drops the first character of RuleCode, so an inactive item with RuleCode V501 is written
		/// as //-V::501; an empty RuleCode makes Substring throw.
		/// </summary>
		public override string Dump()
		{
			return "//" + (IsActive ? "+" : "-") + "V::" + RuleCode.Substring(1);
		}
		#endregion
	}
	#endregion

	#region LanguageActivationState
	public class LanguageActivationState : ActivationStateBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.LanguageActivationState;
		public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage Language { get; }

		/// <summary>
		/// RuleCode is set to empty, because the item is keyed by Language instead.
		/// </summary>
		public LanguageActivationState(EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage language, bool isActive)
		{
			Language = language;
			IsActive = isActive;
			RuleCode = string.Empty;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Returns true only for the same language with the opposite activation.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (LanguageActivationState) otherItem;
			return one_more_otherItem.Language == this.Language && one_more_otherItem.IsActive != this.IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as LanguageActivationState;
			return null != other                   // для this != null
				&& ((object) this == other         // для this == other
					|| IsActive == other.IsActive
					&& Language == other.Language);
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Annotation
		/// <summary>
		/// Matches any diagnostic of the same language, whatever its code, group or level.
		/// </summary>
		public override bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		) =>
			Language == ruleLanguage;
		#endregion

		#region Dump
		public override string Dump()
		{
			// Any language other than cpp is written as C#, so an inactive cpp item gives
			// //-V::C++.
			return "//" + (IsActive ? "+" : "-") + "V::" + (Language == EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage.cpp ? "C++" : "C#");
		}
		#endregion
	}
	#endregion

	#region SecurityRelatedIssues
	public class SecurityRelatedIssues : ConfigItemBase
	{
		public bool IsActive { get; }
		public override ConfigItemType TypeItem => ConfigItemType.SecurityRelatedIssues;

		/// <summary>
		/// Compared by Equals together with IsActive, but not written by Dump.
		/// </summary>
		public PVSRulesConfig.PVSConfigType TypePVSConfig;
		public SecurityRelatedIssues(bool isActive, PVSRulesConfig.PVSConfigType typePVSConfig)
		{
			IsActive = isActive;
			TypePVSConfig = typePVSConfig;
			RuleCode = string.Empty;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Never reports a conflict and never changes otherItem.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as SecurityRelatedIssues;
			return null != other                                  // для this != null
				&& (ReferenceEquals(this, other)                  // для this == other
					|| IsActive == other.IsActive
					&& TypePVSConfig == other.TypePVSConfig);
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// The result is //V_SEC_ID: SHOW when active and //V_SEC_ID: HIDE otherwise.
			return "//V_SEC_ID: " + (IsActive ? "SHOW" : "HIDE");
		}
		#endregion
	}
	#endregion

	#region FilterLine
	public class FilterLineItem : ConfigItemBase
	{
		public bool IsActive { get; }
		public override ConfigItemType TypeItem => ConfigItemType.FilterLine;
		public string Text { get; }

		public FilterLineItem(string ruleCode, bool isActive, string deleteLineWithText)
		{
			IsActive = isActive;
			RuleCode = ruleCode;
			Text = deleteLineWithText;
			// The check runs after the fields are assigned; a null, empty or whitespace text
			// throws a plain Exception, so no instance escapes.
			if (string.IsNullOrWhiteSpace(Text))
			{
				throw new Exception();
			}
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Only Text and IsActive are compared: the same text with the opposite activation gives
		/// true even when the rule codes differ.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (FilterLineItem) otherItem;
			if (Text != one_more_otherItem.Text)
				return false;
			return IsActive != one_more_otherItem.IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as FilterLineItem;
			return null != other              // для this != null
				&& ((object) this == other    // для this == other
					|| IsActive == other.IsActive
					&& RuleCode.Equals(other.RuleCode)
					&& Text.Equals(other.Text));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// RuleCode V501, active, with text foo gives //+V:foo:501.
			return "//" + (IsActive ? "+" : "-") + "V:" + Text + ":" + RuleCode.Substring(1);
		}
		#endregion
	}
	#endregion

	#region RenameItem
	public class RenameItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.Rename;
		public string OldText { get; }
		public string NewText { get; }

		public RenameItem(string ruleCode, string oldText, string newText)
		{
			RuleCode = ruleCode;
			OldText = oldText;
			NewText = newText;
			// Both texts must be non-blank, or construction throws.
			if (string.IsNullOrWhiteSpace(OldText) ||
				string.IsNullOrWhiteSpace(NewText))
			{
				throw new Exception();
			}
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// An identical old/new pair clears the caller's reference and returns false. Otherwise the
		/// result is true only when NewText matches, as with {a:x} against {b:x}.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (RenameItem)otherItem;

			// Удаленные правила
			if (OldText == one_more_otherItem.OldText && NewText == one_more_otherItem.NewText)
			{
				otherItem = null;
				return false;
			}

			return NewText == one_more_otherItem.NewText;
		}

		public override bool Equals(object obj)
		{
			var other = obj as RenameItem;
			return null != other                // для this != null
				&& ((object) this == other      // для this == other
					|| RuleCode.Equals(other.RuleCode)
					&& OldText.Equals(other.OldText)
					&& NewText.Equals(other.NewText));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// No :: follows V here, so RuleCode V501 renaming a to b gives //+V501:RENAME:{a:b}.
			return "//+V" + RuleCode.Substring(1) + ":RENAME:{" + OldText + ":" + NewText + "}";
		}
		#endregion
	}
	#endregion

	#region AddText
	public class AddTextItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.AddText;
		public string Text { get; }
		public AddTextItem(string ruleCode, string text)
		{
			RuleCode = ruleCode;
			Text = text;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Never returns true. An identical Text clears the caller's reference, and any other text
		/// leaves it untouched.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var oneMore_otherItem = (AddTextItem) otherItem;
			// Удаленные правила
			if (Text == oneMore_otherItem.Text)
			{
				otherItem = null;
			}

			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as AddTextItem;
			return null != other                 // для this != null
				&& (ReferenceEquals(this, other) // для this == other
					|| RuleCode.Equals(other.RuleCode)
					&& Text.Equals(other.Text));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// RuleCode V501 with text foo gives //+V501:ADD:{foo}.
			return "//+V" + RuleCode.Substring(1) + ":ADD:{" + Text + "}";
		}
		#endregion
	}
	#endregion

	#region SuppressFilePath
	public class ExcludePathItem : ConfigItemBase
	{
		private const string V_EXCLUDE_PATH = "V_EXCLUDE_PATH";
		/// <summary>
		/// The lookbehind requires //V_EXCLUDE_PATH and whitespace. The match is the rest of the
		/// line without trailing whitespace and has at least one character, so '//V_EXCLUDE_PATH
		/// gen\out  ' captures gen\out. A value ending in .csproj or .vcxproj also matches
		/// ExcludeProjectItem.RegexPattern.
		/// </summary>
		public const string RegexPattern =
@"(?<=(^|\s*)\/\/V_EXCLUDE_PATH\s+)((\S.*\S)|\S)(?=\s*$)";
		/// <summary>
		/// The same shape, for //V_ANALYSIS_PATHS lines.
		/// </summary>
		public const string RegexAnalysisPathsPattern =
@"(?<=(^|\s*)\/\/V_ANALYSIS_PATHS\s+)((\S.*\S)|\S)(?=\s*$)";

		public override ConfigItemType TypeItem => ConfigItemType.ExcludePath;
		public string ExcludePath { get; }
		public ExcludePathItem(string excludePath)
		{
			ExcludePath = excludePath;
		}

		#region ExtractConfigFromCode
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as ExcludePathItem;
			// Paths are compared as exact, case-sensitive strings, so gen\out and Gen\out are
			// different items.
			return null != other              // для this != null
				&& ((object) this == other    // для this == other
					|| ExcludePath.Equals(other.ExcludePath));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// ExcludePath gen\out is written as //V_EXCLUDE_PATH gen\out.
			return "//" + V_EXCLUDE_PATH + " " + ExcludePath;
		}
		#endregion
	}
	#endregion

	#region ExcludeProject
	public class ExcludeProjectItem : ConfigItemBase
	{
		/// <summary>
		/// Accepts both the V_EXCLUDE_PATH and V_EXCLUDE_PROJECT keys. The captured value must end
		/// in .csproj or .vcxproj or be a single non-space character, so //V_EXCLUDE_PATH
		/// src\App.csproj captures src\App.csproj.
		/// </summary>
		public const string RegexPattern =
@"(?<=(^|\s*)\/\/(V_EXCLUDE_(PATH|PROJECT))\s+)((\S.*\.(vcx|cs)proj)|\S)(?=\s*$)";
		public readonly string ExcludeProject;		
		public override ConfigItemType TypeItem => ConfigItemType.ExcludeProject;

		public ExcludeProjectItem(string excludeProjectPath)
		{
			ExcludeProject = excludeProjectPath;
		}

		#region ExtractConfigFromCode
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as ExcludeProjectItem;
			return null != other              // для this != null
				&& ((object) this == other    // для this == other
					|| ExcludeProject.Equals(other.ExcludeProject));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// Always written with the V_EXCLUDE_PROJECT key, whichever key the line was read with.
			return "//V_EXCLUDE_PROJECT " + ExcludeProject;
		}
		#endregion
	}
	#endregion

	#region ConfLine
	public class ConfLineItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.Config;
		public bool OnConfig { get; }
		/// <summary>
		/// AddItemConfigHelper replaces this with a new dictionary, so the dictionary given to the
		/// constructor is not modified.
		/// </summary>
		public Dictionary<string, bool> Config { get; set; }
		public ConfLineItem(string ruleCode, bool onConfig, Dictionary<string, bool> config)
		{
			RuleCode = ruleCode;
			OnConfig = onConfig;
			Config = config;
		}

		#region ExtractConfigFromCode
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var otherLine = (ConfLineItem) otherItem;

			// When this line is off, nothing is merged and true is returned, leaving otherItem as
			// it was.
			if (OnConfig == false)
				return true;
			
			var newConf = new Dictionary<string, bool>();
			if (otherLine.OnConfig == true)
			{
				// A copy is taken so that removing matched keys leaves the other item's dictionary
				// untouched.
				var otherConf = otherLine.Config.ToDictionary(x => x.Key, x => x.Value);
				// With both lines on, this line's keys keep their order and take the other line's
				// value where it has one, and the other line's remaining keys follow. Example:
				// {a:true,b:false} merged with {b:true,c:false} gives {a:true,b:true,c:false}.
				foreach (var item in Config)
				{
					var found = false;
					for (var i = otherConf.Count - 1; i >= 0; --i)
					{
						var otherSetting = otherConf.ElementAt(i);
						if (item.Key == otherSetting.Key)
						{
							found = true;
							newConf.Add(otherSetting.Key, otherSetting.Value);
							otherConf.Remove(otherSetting.Key);
							break;
						}
					}

					if (!found)
					{
						newConf.Add(item.Key, item.Value);
					}
				}

				foreach (var setting in otherConf)
				{
					newConf.Add(setting.Key, setting.Value);
				}

			}
			else
			{
				// With the other line off, its keys remove the same keys from this line and its
				// values are ignored, so {a,b} merged with an off line {b} leaves {a}.
				foreach (var setting in Config)
				{
					var found = false;
					foreach (var otherSetting in otherLine.Config)
					{
						if (setting.Key == otherSetting.Key)
						{
							found = true;
							break;
						}
					}

					if (!found)
					{
						newConf.Add(setting.Key, setting.Value);
					}
				}
			}

			Config = newConf;
			// Both merge paths consume the other line, so the caller's reference to it is cleared.
			otherItem = null;

			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as ConfLineItem;
			// Config is compared as key-sorted sequences, so two dictionaries with the same pairs
			// in different insertion order are equal.
			return null != other                         // для this != null
				&& ((object) this == other               // для this == other
					|| RuleCode.Equals(other.RuleCode)
					&& OnConfig.Equals(other.OnConfig)
					&& Config.OrderBy(kvp => kvp.Key).SequenceEqual(other.Config.OrderBy(kvp => kvp.Key)));
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// Values are lowercased, so an on line for V501 with {a:true} gives
			// //+V501:CONF:{a:true}.
			string configStr = string.Join(",", Config.Select(kvp => kvp.Key + ":" + kvp.Value.ToString().ToLower()));
			return "//" + (OnConfig ? "+" : "-") + "V"
				   + RuleCode.Substring(1) + ":CONF:{" + configStr + "}";
		}
		#endregion
	}
	#endregion

	#region RedefineLevelItem
	public class RedefineLevelItem : ConfigItemBase
	{
		public const string RegexGroupLevel = "level";
		public const string RegexGroupErrorCodes = "errorCodes";
		/// <summary>
		/// //V_LEVEL_2::501,502 yields level 2 and errorCodes 501,502. Only levels 1 to 4 and codes
		/// of 3 or 4 digits match, and nothing may follow the codes.
		/// </summary>
		public const string RegexPattern =
@"(^|\s*)//V_LEVEL_(?<level>1|2|3|4)::(?<errorCodes>\d{3,4}(,\d{3,4})*)$";

		public override ConfigItemType TypeItem => ConfigItemType.RedefineLevel;
		public uint NewLevel { get; }
		public RedefineLevelItem(string ruleCode, uint newLevel)
		{
			RuleCode = ruleCode;
			NewLevel = newLevel;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// The same NewLevel clears the caller's reference and returns false, while a different
		/// level returns true; RuleCode is not compared.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (RedefineLevelItem) otherItem;
			if (NewLevel == one_more_otherItem.NewLevel)
			{
				otherItem = null;
				return false;
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			var other = obj as RedefineLevelItem;
			return null != other                   // для this != null
				&& ((object) this == other         // для this == other
					|| RuleCode.Equals(other.RuleCode)
					&& NewLevel == other.NewLevel);
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// RuleCode V501 with level 3 gives //V_LEVEL_3::501.
			return $"//V_LEVEL_{NewLevel}::{RuleCode.Substring(1)}";
		}
		#endregion
	}
	#endregion

	#region GroupActivationState
	public class GroupActivationState : ActivationStateBase
	{
		public const string GroupPatterName = "group";

		/// <summary>
		/// Accepts + or - followed by one or more comma-separated names matching
		/// PVSRulesConfig.GroupPattern, each captured under the same group name.
		/// </summary>
		public static readonly string RegexPattern = @"(^|\s*)//[-\+]V::(?<" + GroupPatterName + @">"
			+ PVSRulesConfig.GroupPattern + @")($|(,(?<" + GroupPatterName + @">" + PVSRulesConfig.GroupPattern + @"))*)";

		public override ConfigItemType TypeItem => ConfigItemType.GroupActivationState;
		public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerGroup { get; }

		public GroupActivationState(string analyzerGroupStr, bool isActive)
		{
			// An unknown name is not rejected: AnalyzerGroup keeps its enum default, and RuleCode
			// stays empty.
			if (PVSRulesConfig.GroupNamesToAnalyzerType.TryGetValue(analyzerGroupStr, out var group))
				AnalyzerGroup = group;
			IsActive = isActive;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Returns true only for the same group with the opposite activation.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (GroupActivationState) otherItem;
			return one_more_otherItem.AnalyzerGroup == this.AnalyzerGroup
				&& one_more_otherItem.IsActive != this.IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as GroupActivationState;
			// IsActive is not compared, so +V and -V items for the same group are equal.
			return null != other                            // для this != null
				&& ((object) this == other                  // для this == other
					|| AnalyzerGroup == other.AnalyzerGroup);
		}
		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Annotation
		public override bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		) =>
			AnalyzerGroup == ruleGroup;
		#endregion

		#region Dump
		public override string Dump()
		{
			// для сопоставления групп анализаторов и их названий важно, чтобы каждой группе соответствовало
			// ровно одно название, иначе резолв будет работать неправильно
			// в противном случае необходимо выбирать правильное написание эвристичеки
			var str = PVSRulesConfig.GroupNamesToAnalyzerType
				.FirstOrDefault(kvp => kvp.Value == AnalyzerGroup).Key;
			// If no name maps to AnalyzerGroup, FirstOrDefault yields a null key and the line ends
			// right after V::.
			return "//" + (IsActive ? "+" : "-") + "V::" + str;
		}
		#endregion
	}
	#endregion

	#region GroupActivationStateByLevel
	public class GroupActivationStateByLevel : ActivationStateBase
	{
		public const string GroupPatternName = "group";
		public const string LevelGroupName = "level";

		/// <summary>
		/// Only the - form is accepted, and the constructor always sets IsActive to false.
		/// </summary>
		public static readonly string GroupCategory = @"(^|\s*)//-V::(?<" + GroupPatternName + @">"
			+ PVSRulesConfig.GroupPattern + @")($|(,(?<" + GroupPatternName + @">" + PVSRulesConfig.GroupPattern + @"))*)";
		private static readonly string LevelGroup = @"(?<" + LevelGroupName + @">[1-3]($|(,[1-3])*))";
		/// <summary>
		/// Static initializers run in textual order, so this must stay below GroupCategory and
		/// LevelGroup; above them it would concatenate nulls as empty text. //-V::name:1,2 captures
		/// 1,2 in the level group.
		/// </summary>
		public static string RegexPattern = GroupCategory + @":" + LevelGroup;
		public override ConfigItemType TypeItem => ConfigItemType.GroupActivationStateByLevel;
		public uint Level { get; }
		public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerGroup { get; }
		public GroupActivationStateByLevel(string analyzerGroupStr, uint level)
		{
			if (PVSRulesConfig.GroupNamesToAnalyzerType.TryGetValue(analyzerGroupStr, out var group))
				AnalyzerGroup = group;

			Level = level;
			IsActive = false;
		}

		#region ExtractConfigFromCode
		/// <summary>
		/// Returns true only when group and level both match and the activation differs.
		/// </summary>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			var one_more_otherItem = (GroupActivationStateByLevel) otherItem;
			return one_more_otherItem.AnalyzerGroup == this.AnalyzerGroup
				&& one_more_otherItem.Level == this.Level && one_more_otherItem.IsActive != this.IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as GroupActivationStateByLevel;
			return null != other                     // для this != null
				&& (ReferenceEquals(this, other)     // для this == other
					|| other.AnalyzerGroup == AnalyzerGroup
					&& other.Level == Level);
		}
		#endregion

		public override int GetHashCode()
		{
			// Hashes the same two fields that Equals compares, so equal items hash alike.
			return AnalyzerGroup.GetHashCode() ^ Level.GetHashCode();
		}

		#region Annotation
		public override bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		) =>
			AnalyzerGroup == ruleGroup && Level == level;
		#endregion

		#region Dump
		public override string Dump()
		{
			var str = PVSRulesConfig.GroupNamesToAnalyzerType
				.FirstOrDefault(kvp => kvp.Value == AnalyzerGroup).Key;
			// Level 2 gives //-V::name:2, where name is the first key mapped to AnalyzerGroup.
			return $"//-V::{str}:{Level}";
		}
		#endregion
	}
	#endregion

	#region RuleActivationStateByParameters
	/// <summary>
	/// Записывает правило, которое нужно настроить для анализа, и фильтр, по которому при тригере анализатор найдет ошибку.
	/// <remarks>
	/// fields: RuleCode, Level, RequiredSubstring. Can be filled - Level and/or RequiredSubstring.
	/// </remarks>
	/// </summary>
	public class RuleActivationStateByParameters : ActivationStateBase
	{
		public const string RuleCodeGroupName = "ruleCode";
		public const string LevelGroupName = "level";
		public const string SubstringGroupName = "substr";

		/// <summary>
		/// Null only when the substring-only constructor was used; Level exposes it as given.
		/// </summary>
		private readonly uint? level;

		public override ConfigItemType TypeItem => ConfigItemType.RuleActivationStateByParameters;
		public uint? Level => level;
		public string RequiredSubstring { get; }

		public RuleActivationStateByParameters(string ruleCode, uint level, bool isActive, string requiredSubstring = null)
		{
			RuleCode = ruleCode;
			this.level = level;
			RequiredSubstring = requiredSubstring;
			IsActive = isActive;
		}

		public RuleActivationStateByParameters(string ruleCode, string requiredSubstring, bool isActive)
		{
			RuleCode = ruleCode;
			//RegEx: Level == null
			this.level = null;
			RequiredSubstring = requiredSubstring;
			IsActive = isActive;
		}

		#region ExtractConfigFromCode
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			// Equals ignores IsActive, so true means the same rule, level and substring with the
			// opposite activation.
			return Equals(otherItem) && ((ActivationStateBase)otherItem).IsActive != IsActive;
		}

		public override bool Equals(object obj)
		{
			var other = obj as RuleActivationStateByParameters;
			return null != other                       // для this != null
				&& ((object) this == other             // для this == other
					|| RuleCode.Equals(other.RuleCode)
					&& Level == other.Level
					&& RequiredSubstring == other.RequiredSubstring);
		}
		#endregion

		public override int GetHashCode()
		{
			// Combines exactly the fields Equals compares, and a null field contributes 0.
			return RuleCode.GetHashCode() ^ (Level?.GetHashCode() ?? 0) ^ (RequiredSubstring?.GetHashCode() ?? 0);
		}

		#region Annotation
		public override bool IsRelatedToRule
		(
			string ruleCode,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType ruleGroup,
			EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerLanguage ruleLanguage,
			uint level,
			string message
		)
		{
			if (ruleCode != RuleCode) return false;

			// An active item accepts a query that carries level 0 and no message, whatever its own
			// Level and RequiredSubstring.
			if (IsActive && level == 0 && message == null)
			{
				return true;
			}

			// The level and substring filters apply only when set. With Level 2 and substring foo,
			// (V501, 2, 'a foo b') is related, level 3 is not, and a null message is not.
			if (Level != null && Level != level) return false;

			if (RequiredSubstring != null)
			{
				if (message == null) return false;
				if (!message.Contains(RequiredSubstring)) return false;
			}

			return true;
		}
		#endregion

		#region Dump
		public override string Dump()
		{
			// Writes //+V::501:2:{foo} with both filters, //+V::501:2 with the level only, and
			// //+V::501::{foo} with the substring only.
			string collectOn = "//" + (IsActive ? "+" : "-") + "V::" + RuleCode.Substring(1);
			if (Level != null && RequiredSubstring != null)
			{
				collectOn = $"{collectOn}:{Level}:{{{RequiredSubstring}}}";
			}
			else if (Level != null)
			{
				collectOn = $"{collectOn}:{Level}";
			}
			else
			{
				collectOn = collectOn + "::{" + RequiredSubstring + "}";
			}
			return collectOn;
		}
		#endregion

		// RegEx: Level is not required field.
		private static readonly string LevelGroup = @"(?<" + LevelGroupName + @">[1-3]($|(,[1-3])*))";
		/// <summary>
		/// The substring sits in braces and cannot contain a closing brace.
		/// </summary>
		private static readonly string SubstringGroup = @"(\{(?<" + SubstringGroupName + @">[^}]+)\})";
		/// <summary>
		/// Three alternatives follow the codes: level:{substring}, level alone, or an empty level
		/// then {substring}. //-V::501,502:2:{foo} captures ruleCode 501,502, level 2 and substr
		/// foo. This must stay below LevelGroup and SubstringGroup, because static initializers run
		/// in textual order.
		/// </summary>
		public static readonly string RegexPattern =
			@"(^|\s*)//[\+-]V::(?<" + RuleCodeGroupName + @">\d{3,4}(,\d{3,4})*):(" + LevelGroup + @":" + SubstringGroup + @"|"
			+ LevelGroup + @"|" + @":" + SubstringGroup + @")";
	}
	#endregion

	#region RuleActivationStateByParameters_CS
	/// <summary>
	/// Записывает правило, которое нужно настроить для анализа.
	/// </summary>
	public class DiagnosticCustomizationCs : ConfigItemBase
	{
		public const string RuleCodeGroupName = "ruleCode";
		public const string AdditionalInformationGroupName = "additionalInformation";
		public const string TypeOfCustomizationGroupName = "type";

		/// <summary>
		/// Shares its TypeItem value with RuleActivationStateByParameters, so TypeItem alone does
		/// not tell the two apart.
		/// </summary>
		public override ConfigItemType TypeItem => ConfigItemType.RuleActivationStateByParameters;
		public string TypeOfCustomization { get; } = string.Empty;
		public string AdditionalInformation { get; } = string.Empty;

		/// <summary>
		/// The arguments replace the empty-string defaults. They should be non-null, because
		/// GetHashCode and Dump dereference all three. RuleCode is stored and written in full,
		/// without the one-character trim the other items apply.
		/// </summary>
		public DiagnosticCustomizationCs(string ruleCode, string typeOfCustomization, string additionalInformation)
		{
			RuleCode = ruleCode;
			TypeOfCustomization = typeOfCustomization;
			AdditionalInformation = additionalInformation;
		}

		#region ExtractConfigFromCode
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			var other = obj as DiagnosticCustomizationCs;
			return null != other                // для this != null
				&& ((object) this == other      // для this == other
					|| RuleCode == other.RuleCode
					&& TypeOfCustomization == other.TypeOfCustomization
					&& AdditionalInformation == other.AdditionalInformation);
		}
		#endregion

		public override int GetHashCode()
		{
			return RuleCode.GetHashCode() ^ TypeOfCustomization.GetHashCode() ^ AdditionalInformation.GetHashCode();
		}

		#region Dump
		public override string Dump()
		{
			// RuleCode 3022 with type X and no information gives //V_3022_X; non-empty information
			// adds a colon and the text.
			var collectOn = "//V_" + RuleCode + "_" + TypeOfCustomization;
			collectOn += AdditionalInformation.Length > 0 ? ":" + AdditionalInformation : "";
			return collectOn;
		}
		#endregion

		/// <summary>
		/// The type is a run of characters without colons or whitespace that does not end in an
		/// underscore. Everything after the colon that follows the type becomes
		/// additionalInformation, so //V_3022_A_B:xyz gives 3022, A_B and xyz.
		/// </summary>
		public static readonly string RegexPattern =
			@"(^|\s*)//V_(?<" + RuleCodeGroupName + @">\d{3,4})_(?<" + TypeOfCustomizationGroupName + @">([^:\s]*)[^_:\s])($|:(?<" + AdditionalInformationGroupName + @">(?:.*))$)";
	}
	#endregion
}
