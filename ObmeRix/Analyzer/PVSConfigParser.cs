using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.Analyzer.Core;
using System.IO;
using EvbenorReportsLibrary;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using BelraVex.ObmeRix.Analyzer;
using static BelraVex.ObmeRix.Analyzer.Core.GroupActivationState;
using File = System.IO.File;
using Newtonsoft.Json.Linq;

// ReSharper disable InconsistentNaming

namespace BelraVex.ObmeRix.Analyzer
{
	class PVSConfigParser
	{
		internal PVSConfigParser(ProcessingContext context)
		{
			_context = context;
		}

		enum ParserStateType
		{
			Regular,
			SkipLines,
			AllowOverrideSection,
			OverrideSection
		}

		ParserStateType _parserState { get; set; }
		ProcessingContext _context { get; set; }

		/// <summary>
		/// Lazy: the file is only read once the result is enumerated. Line numbers are 1-based.
		/// </summary>
		internal IEnumerable<ConfigItemBase> Parse(string filePath) {
	        var lines = File.ReadAllLines(filePath);
	        int lineIdx = 0;
	        foreach (string line in lines)
	        {
				int LOC = ++lineIdx;
                foreach (var item in ParseItemFromRawInfo(new RawInfo(line, LOC, filePath))) {
					yield return item;
				}
	        }
	    }

		/// <summary>
		/// Null results from Parse mark consumed lines with no item and are filtered out here, so
		/// callers never see null.
		/// </summary>
		internal IEnumerable<ConfigItemBase> ParseItemFromRawInfo(RawInfo rawInfo) {
			foreach (ConfigItemBase item in Parse(rawInfo)) {
				if (item != null) {
					// Section flags come from the parser state when the item is yielded. Items
					// therefore take the most recent //V_ALLOW_OVERRIDE or //V_OVERRIDE line above
					// them.
					item.AllowOverride = ParserStateType.AllowOverrideSection == _parserState;
					item.Override = ParserStateType.OverrideSection == _parserState;
					// Priority is read per item, so a priority line changes only the items that
					// come after it.
					item.Priority = _context.Priority;
					IProcessingResult processingResult = item;
					processingResult.RawInfo = rawInfo;
					processingResult.ConfigType = _context.ConfigType;
					yield return item;
				}
			}
	    }

		/// <summary>
		/// Branches are tried top to bottom and the first match wins, so a new directive must go
		/// above any broader pattern that would also match it. Every branch ends with yield break
		/// or yields null, so at most one directive is read from a line.
		/// </summary>
		internal IEnumerable<ConfigItemBase> Parse(RawInfo rawInfo) {
			// A '#' at the start of the line or after any whitespace drops the whole line. So
			// "//-V::501 #note" is ignored entirely, not read as a rule switch.
			if (string.IsNullOrWhiteSpace(rawInfo.Line) || Regex.IsMatch(rawInfo.Line, @"(^|\s)#.*")) {
				yield return null;
				yield break;
			}
			if(_parserState == ParserStateType.SkipLines && !rawInfo.Line.StartsWith("//V_SECTION_END")) {
				yield return null;
				yield break;
			}
			if (rawInfo.Line.StartsWith("//V_SECTION_BEGIN")) {
				_parserState = ParserStateType.SkipLines;
				yield return null;
				yield break;
			}
			if (rawInfo.Line.StartsWith("//V_SECTION_END")) {
				_parserState = ParserStateType.Regular;
				yield return null;
				yield break;
			}
			// Only a line whose trimmed text ends in "ON" enters the section. Any other value
			// returns to Regular, which also ends an override section, because there is a single
			// state.
			if (rawInfo.Line.StartsWith("//V_ALLOW_OVERRIDE")) {
				if (rawInfo.Line.TrimEnd().EndsWith("ON")) {
					_parserState = ParserStateType.AllowOverrideSection;
				} else {
					_parserState = ParserStateType.Regular;
				}
				yield return null;
				yield break;
			}
			// This prefix does not overlap "//V_ALLOW_OVERRIDE", so the order of these two checks
			// does not matter.
			if (rawInfo.Line.StartsWith("//V_OVERRIDE")) {
				if (rawInfo.Line.TrimEnd().EndsWith("ON")) {
					_parserState = ParserStateType.OverrideSection;
				} else {
					_parserState = ParserStateType.Regular;
				}
				yield return null;
				yield break;
			}
			if (Regex.IsMatch(rawInfo.Line, GroupActivationStateByLevel.RegexPattern)) {
                Match match = Regex.Match(rawInfo.Line, GroupActivationStateByLevel.RegexPattern);
                var captures = match.Groups["group"].Captures;
                // Every captured group is paired with every level. Two groups and levels "1,2"
                // yield four items. Levels that are not numbers are dropped.
                foreach (Capture capture in captures) {
					IEnumerable<string> levelsStr = SplitMatchForGroupName(match, "level");
					foreach (var level in levelsStr) {
						uint val;
						if (uint.TryParse(level, out val)) {
							yield return new GroupActivationStateByLevel(capture.Value, val);
						}
					}
				}
				yield break;
			}
			if (rawInfo.Line.StartsWith("//V_ANALYSIS_TIMEOUT")) {
				uint analysisTimeout;
				// A value that is not a valid uint falls through to the checks below and is never
				// turned into a timeout item.
				if (uint.TryParse(rawInfo.Line.Substring("//V_ANALYSIS_TIMEOUT".Length).Trim(), out analysisTimeout)) {
					yield return new AnalysisTimeoutItem(analysisTimeout);
					yield break;
				}
			}
			if (Regex.IsMatch(rawInfo.Line, AnalysisThreadsItem.RegexPattern)) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_ANALYSIS_THREADS", rawInfo.FilePath);
					yield break;	
				}
				yield return AnalysisThreadsItem.Parse(Regex.Match(rawInfo.Line, AnalysisThreadsItem.RegexPattern).Groups["value"].Value, _context.ConfigType, rawInfo.FilePath, rawInfo.LineNumber);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, @"(?<=(^|\s*)\/\/V_FAIL_LOGS_FILES_DIRECTORY\s+)((\S.*\S)|\S)(?=\s*$)")) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, FailLogsFilesDirectoryItem.LineStartInPvsConfig,rawInfo.FilePath);
					yield break;	
				}
				yield return new FailLogsFilesDirectoryItem(Regex.Match(rawInfo.Line, @"(?<=(^|\s*)\/\/V_FAIL_LOGS_FILES_DIRECTORY\s+)((\S.*\S)|\S)(?=\s*$)").Value.Trim(_pathStartAndEndTrimSymbols));
				yield break;
			}
			if (Regex.IsMatch(rawInfo.Line, RegexPattern)) {
				Match ruleCodes = Regex.Match(rawInfo.Line, RegexPattern);
				bool state = ruleCodes.Value.TrimStart().StartsWith("//+");
				var captures = ruleCodes.Groups["group"].Captures;
				foreach (Capture capture in captures) {
					yield return new GroupActivationState(capture.Value, state);
				}
				yield break;
			}
			if (Regex.IsMatch(rawInfo.Line, RuleActivationStateByParameters.RegexPattern)) {
				Match ruleCodes = Regex.Match(rawInfo.Line, RuleActivationStateByParameters.RegexPattern);
				bool state = ruleCodes.Value.TrimStart().StartsWith("//+");
				var levels = SplitMatchForGroupName(ruleCodes, "level").ToArray();
				string parameters = ruleCodes.Groups["substr"].Value;
				foreach (var ruleStr in SplitMatchForGroupName(ruleCodes, "ruleCode")) {
					if (levels.Length == 0 && parameters.Length > 0) {
						yield return new RuleActivationStateByParameters(@"V" + ruleStr, parameters, state);
						continue;
					}
					if (levels.Length == 0) {
						continue;
					}
					foreach (var levelStr in levels) {
						uint level;
						if (!uint.TryParse(levelStr, out level)) {
							continue;
						}
						RuleActivationStateByParameters result;
                        if (parameters.Length != 0)
                        {
                            result = new RuleActivationStateByParameters(@"V" + ruleStr, level, state, parameters);
                        } else {
                            result = new RuleActivationStateByParameters(@"V" + ruleStr, level, state, null);
                        }
						yield return result;
					}
				}
				yield break;
			}
			if (Regex.IsMatch (rawInfo.Line, @"(^|\s)//\+V\d{3,4}:RENAME:((\{.+:.+\})($|,))+")) {
				var ruleCodes = Regex.Match(rawInfo.Line, @"(?<=(^|\s)//\+)V\d{3,4}(?=.*)");
				// The extra 1 skips the opening brace, and the length minus 1 drops the closing
				// one. "//+V501:RENAME:{a:b},{c:d}" leaves "a:b},{c:d", which splits into "a:b"
				// and "c:d".
				var prefix = ruleCodes.Index + ruleCodes.Length + ":RENAME:".Length + 1;
				var renames = rawInfo.Line.Substring(prefix, rawInfo.Line.Length - prefix - 1).Split(new[]{ "},{" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var rename in renames) {
					string[] args = rename.Split(':');
					// Each rename must be exactly one old:new pair. A ':' inside either part makes
					// the count wrong and throws.
					if (args.Length != 2) {
						throw new Exception ();
					}
					// ruleCodes.Value already holds the "V" prefix, unlike the digit-only codes in
					// the other branches.
					yield return new RenameItem(ruleCodes.Value, args [0], args [1]);
				}
				yield break;
			}
			if (Regex.IsMatch (rawInfo.Line, @"(^|\s*)//\+V\d{3,4}:ADD:\{.+\}$")) {
				var ruleCodes = Regex.Match (rawInfo.Line, @"(?<=(^|\s*)//\+)V\d{3,4}(?=.*)");
				// The same offset logic as RENAME: the text strictly between the outer braces
				// becomes the added text.
				var start = ruleCodes.Index + ruleCodes.Length + ":ADD:".Length + 1;
				yield return new AddTextItem (ruleCodes.Value, rawInfo.Line.Substring (start, rawInfo.Line.Length - start - 1));
				yield break;
			}
			if (Regex.IsMatch (rawInfo.Line, @"(^|\s*)//\+V(\d{3,4}[,:])+CONF:\{.*\}")) {
				bool state =rawInfo.Line.TrimStart().StartsWith("//+");
                Dictionary<string, bool> modifications = new Dictionary<string, bool>();
                // Boolean.Parse throws on any value other than true or false, ignoring case. A
                // repeated name throws from Dictionary.Add.
                foreach (Match match in Regex.Matches(rawInfo.Line.Substring(rawInfo.Line.IndexOf(":CONF:") + ":CONF:".Length), @"(?<=[\{,])(\s*(?<name>\w+):\s*(?<value>\w+)\s*)(?=[,\}])")) {
                    modifications.Add(match.Groups["name"].Value, Boolean.Parse(match.Groups["value"].Value));
                }
				foreach (Match ruleCode in Regex.Matches (rawInfo.Line, @"(?<=(//[\+-]V)|,)(\d{3,4})(?=,|(:CONF:))")) {
					// All rule codes on the line share one modifications dictionary instance.
					yield return new ConfLineItem (@"V" + ruleCode.Value, state, modifications);
				}
				yield break;
			}
			// This comes before the language switches, but a digit-only pattern cannot match "C++"
			// or "C#".
			if (Regex.IsMatch (rawInfo.Line, @"(^|\s*)//[\+-]V::\d{3,4}($|(,\d{3,4})*)")) {
				bool state = rawInfo.Line.TrimStart().StartsWith("//+");
				foreach (Match ruleCode in Regex.Matches (rawInfo.Line, @"(?<=//([\+-]V::)|,)(\d{3,4})(?=,|$)")) {
					if (string.IsNullOrWhiteSpace (ruleCode.Value)) {
						continue;
					}
					yield return new RuleActivationState(@"V"+ruleCode.Value, state);
				}
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, @"(^|\s*)//[\+-]V::C\+\+")) {
				bool state = rawInfo.Line.TrimStart().StartsWith("//+");
				yield return new LanguageActivationState(AnalyzerLanguage.Cpp, state);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, @"(^|\s*)//[\+-]V::C#")) {
				bool state = rawInfo.Line.TrimStart().StartsWith("//+");
				yield return new LanguageActivationState(AnalyzerLanguage.CSharp, state);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, @"(^|\s*)//[\+-]V:[^\s:]*:\d{3,4}($|(,\d{3,4})*)")) {
				bool state = rawInfo.Line.TrimStart().StartsWith("//+");
				var group = Regex.Match(rawInfo.Line, @"(?<=(^|\s*)//[\+-]V:)[^\s:]*(?=:.*)");
				// The +1 skips the colon after the group name. What remains is split on commas,
				// and blank entries are skipped.
				var raleCodes = rawInfo.Line.Substring(group.Index + group.Length + 1).Split(',');
				foreach (var code in raleCodes) {
					if (string.IsNullOrWhiteSpace (code)) {
						continue;
					}
					yield return new FilterLineItem (@"V" + code, state, group.Value);
				}
				yield break;
			}
			if (Regex.IsMatch (rawInfo.Line, @"(?<=(^|\s*)\/\/V_ANALYSIS_PATHS\s+)((\S.*\S)|\S)(?=\s*$)")) {
				var rawString = Regex.Match (rawInfo.Line, @"(?<=(^|\s*)\/\/V_ANALYSIS_PATHS\s+)((\S.*\S)|\S)(?=\s*$)").Value;
				// Entries are "mode=path" pairs separated by ';'. Only mode "skip-analysis"
				// produces an item, and other modes are ignored silently.
				var modeAndPathsRawString = rawString.Split(';');
                foreach (var modeAndPathString in modeAndPathsRawString) {
					string modeAndPathStringTrimmed = modeAndPathString.TrimStart();
					var modeAndPathMatch = Regex.Match(modeAndPathStringTrimmed, @"(?<mode>[^=]+)\s*=\s*(?<path>.+)");
					if (!modeAndPathMatch.Success) {
						continue;
					}
					var mode = modeAndPathMatch.Groups["mode"].Value.TrimEnd();
					var path = modeAndPathMatch.Groups["path"].Value;
					if (mode.Equals("skip-analysis")) {
						yield return new ExcludePathItem(path);
                    }
                }
                yield break;
			}
			if (Regex.IsMatch (rawInfo.Line, @"(?<=(^|\s*)\/\/V_EXCLUDE_PATH\s+)((\S.*\S)|\S)(?=\s*$)")) {
				// A value ending in .vcxproj or .csproj yields both a project exclusion and a path
				// exclusion.
				string match = Regex.Match (rawInfo.Line, @"(?<=(^|\s*)\/\/(V_EXCLUDE_(PATH|PROJECT))\s+)((\S.*\.(vcx|cs)proj)|\S)(?=\s*$)").Value;
				if (!string.IsNullOrWhiteSpace (match)) {
					yield return new ExcludeProjectItem (match);
				}

				match = Regex.Match(rawInfo.Line, @"(?<=(^|\s*)\/\/V_EXCLUDE_PATH\s+)((\S.*\S)|\S)(?=\s*$)").Value;
				if (!string.IsNullOrWhiteSpace (match)) {
					yield return new ExcludePathItem (match);
				}
				yield break;
			}

			// Reached by //V_EXCLUDE_PROJECT lines, because //V_EXCLUDE_PATH lines were consumed
			// above.
			Match excludeProject = Regex.Match(rawInfo.Line, @"(?<=(^|\s*)\/\/(V_EXCLUDE_(PATH|PROJECT))\s+)((\S.*\.(vcx|cs)proj)|\S)(?=\s*$)");
			if (excludeProject.Success) {
				string match = excludeProject.Value;
				if (!string.IsNullOrWhiteSpace (match)) {
					yield return new ExcludeProjectItem (match);
				}
				yield break;
			}

			// These directives are accepted but produce no item. They are caught here so they do
			// not reach the unrecognized-flag log.
			if (rawInfo.Line.StartsWith("//V_RET_NULL")
			    || rawInfo.Line.StartsWith("//V_RET_NOT_NULL")
				|| rawInfo.Line.StartsWith("//V_RET_USE_ALL")
				|| rawInfo.Line.StartsWith("//V_ASSERT_CONTRACT"))
			{
				yield break;
			}

			if (Regex.IsMatch (rawInfo.Line, @"(^|\s*)//V_LEVEL_(?<level>1|2|3|4)::(?<errorCodes>\d{3,4}(,\d{3,4})*)$")) {
				Match match = Regex.Match (rawInfo.Line, @"(^|\s*)//V_LEVEL_(?<level>1|2|3|4)::(?<errorCodes>\d{3,4}(,\d{3,4})*)$");
				string incorrectFormatMessage = $"Incorrect level redefinition format on line {rawInfo.LineNumber}";
				if (!match.Success) {
					throw new Exception(incorrectFormatMessage);
				}

				var matchGroups = match.Groups;
				uint level = UInt32.Parse(matchGroups["level"].Value);

				string errorCodesStr = matchGroups["errorCodes"].Value.Replace(" ", "");

				var errorCodesStrArray = errorCodesStr.Split(',');

				if (!errorCodesStrArray.Any())
				{
					throw new Exception(incorrectFormatMessage);
				}

				foreach (var errorCodeStr in errorCodesStrArray)
				{
					// Parsing through int drops leading zeros: "//V_LEVEL_2::0501" yields "V501"
					// at level 2.
					var errorCode = int.Parse(errorCodeStr);

					yield return new RedefineLevelItem("V" + errorCode, level);
				}

				yield break;
			}
				
			// Directives accepted without producing an item, kept out of the unrecognized-flag
			// log.
			if (rawInfo.Line.StartsWith("//V_WHEN_VERSION:")
			    || rawInfo.Line.StartsWith("//V_FUNC_ALIAS")
			    || rawInfo.Line.StartsWith("//V_WARN_ON_ARGUMENT_SELF_ASSIGN")
			    || rawInfo.Line.StartsWith("//V_WARN_ON_ALL_SWITCH")
			    || rawInfo.Line.StartsWith("//V_512_WARN_ON_UNKNOWN_FORMAT_ARGS")
			    || rawInfo.Line.StartsWith("//V_PRINT_ALL_UNINIT_DATA_MEMBERS")
			    || rawInfo.Line.StartsWith("//V_DISABLE_TEMPLATE_INSTANTIATION")
			    || rawInfo.Line.StartsWith("//V_USE_OLD_PARSER")) 
			{
				yield break;
			}

			if (Regex.IsMatch (rawInfo.Line, DiagnosticCustomizationCs.RegexPattern)) {
				var match = Regex.Match (rawInfo.Line, DiagnosticCustomizationCs.RegexPattern);
				if (!match.Success) {
					yield break;
				}
				var ruleCode = match.Groups["ruleCode"].Value;
				var type = match.Groups["type"].Value;
				var additionalInformation = match.Groups["additionalInformation"].Value.TrimEnd();
				yield return new DiagnosticCustomizationCs (ruleCode, type, additionalInformation);
				yield break;
			}

			// Rule-switch lines that matched none of the formats above are dropped without a log
			// entry.
			if (rawInfo.Line.StartsWith("//-V") || rawInfo.Line.StartsWith("// -V") || rawInfo.Line.StartsWith("//+V")) {
				yield break;
			}

			if (Regex.IsMatch (rawInfo.Line, @"^\s*\/\/\s*IGNORE_GLOBAL_PVSCONFIG(?=\s*$)")) {
				// Besides the item, this sets a flag on the shared context as a side effect of
				// parsing.
				var state = _context.IsIgnoreGlobalConfig = true;
				yield return new IgnoreGlobalPvsConfigItem (state);
				yield break;
			}

			if (Regex.IsMatch (rawInfo.Line, @"^\s*\/\/\s*V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS(?=\s*$)")) {
				// Also accepted at any config type when the raw info equals the one built for the
				// command-line argument. The item is a shared instance.
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.SolutionLevel || ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument == rawInfo) {
					yield return ResolveRelativePathsToCfgFileItem.Instance;
					yield break;
				}

				LogConfigTypeDoesntSupportItem(_context.ConfigType, ResolveRelativePathsToCfgFileItem.LineStartInPvsConfig,rawInfo.FilePath);
				yield break;
			}

			// The plain-text patterns in the branches below match anywhere in the line, not only
			// at its start.
			if (Regex.IsMatch(rawInfo.Line, "//DISABLE_ANALYSIS_AFTER_BUILD")) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.SolutionLevel) {
					yield return new DisableAnalysisAfterBuildItem(true);
					yield break;
				}

				LogConfigTypeDoesntSupportItem(_context.ConfigType, "//DISABLE_ANALYSIS_AFTER_BUILD", rawInfo.FilePath);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//DISABLE_SUPPRESS_FILE_SYNC")) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//DISABLE_SUPPRESS_FILE_SYNC", rawInfo.FilePath);
					yield break;
				}

				yield return new DisableSuppressFileSyncItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT"))
			{
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined
				    || _context.ConfigType == PVSRulesConfig.PVSConfigType.Global) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT",rawInfo.FilePath);
					yield break;
				}
				
				yield return new SolutionDirAsSourceTreeRootItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT"))
			{
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined
				    || _context.ConfigType == PVSRulesConfig.PVSConfigType.Global) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT",rawInfo.FilePath);
					yield break;
				}
				
				yield return new SolutionDirAsDepCacheSourceTreeRootItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//V_ENABLE_FALSE_ALARMS_WITH_HASH"))
			{
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_ENABLE_FALSE_ALARMS_WITH_HASH",rawInfo.FilePath);
					yield break;
				}
				
				yield return new EnableFalseAlarmsWithHashItem(true);
				yield break;
			}

			// Accepted in every config type, with no type check.
			if (Regex.IsMatch(rawInfo.Line, "//V_HASH_ONLY"))
			{
				yield return new HashOnlyItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//V_DISABLE_SUPPRESS_FILE_SORTING"))
			{
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_DISABLE_SUPPRESS_FILE_SORTING",rawInfo.FilePath);
					yield break;
				}
				
				yield return new DisableSuppressFileSortingItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//ENFORCE_SUPPRESS_FILE_SYNC"))
			{
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//ENFORCE_SUPPRESS_FILE_SYNC",rawInfo.FilePath);
					yield break;
				}
				
				yield return new EnforceSuppressFileSyncItem(true);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, PVSVersionItem.UseVersionPattern)) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//PVS_VERSION", rawInfo.FilePath);
					yield break;
				}
				var versionMatch = Regex.Match(rawInfo.Line, PVSVersionItem.UseVersionPattern);
				if (!versionMatch.Success) {
					yield break;
				}
				var version = versionMatch.Groups["Version"].Value;
				yield return new PVSVersionItem(version, rawInfo.FilePath);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, PrirorityItem.PrirorityPattern))
			{
				var priorityMatch = Regex.Match(rawInfo.Line, PrirorityItem.PrirorityPattern);
				if (!priorityMatch.Success)
				{
					yield break;
				}
				var priority = priorityMatch.Groups["priority"].Value;
				// uint.Parse throws if the captured text overflows a uint. The line itself yields
				// no item.
				_context.Priority = uint.Parse(priority);
				yield return null;
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, "//EXECUTE_CUSTOM_BUILD_COMMANDS")) {
				if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined) {
					LogConfigTypeDoesntSupportItem(_context.ConfigType, "//EXECUTE_CUSTOM_BUILD_COMMANDS", rawInfo.FilePath);
					yield break;
				}

				yield return new ExecuteCustomBuildCommandsItem();
				yield break;
			}

            if (Regex.IsMatch(rawInfo.Line, SuppressedParsingErrorsItem.SuppressedParsingErrorPattern))
            {
                var suppressedParsingErrorMatch = Regex.Match(rawInfo.Line, @"\/\/V_EXCLUDE_PARSING_ERROR:(V\d+):(\{.+\})");

                if (!suppressedParsingErrorMatch.Success)
                {
                    yield break;
                }

                var errorObject = JObject.Parse(suppressedParsingErrorMatch.Groups[2].Value);

                var errorCode = suppressedParsingErrorMatch.Groups[1].Value;

                var suppressedParsingErrorProperties = new Dictionary<string, string>();

                // Only V051 carries properties copied from the JSON. Other codes get an empty
                // dictionary. JObject.Parse throws on malformed JSON.
                if (Equals("V051", errorCode))
                {
                    JToken projectName;
                    JToken errorError;
                    JToken message;

                    if (errorObject.TryGetValue("ProjectName", out projectName))
                    {
                        suppressedParsingErrorProperties.Add("ProjectName", (string)projectName);
                    }

                    if (errorObject.TryGetValue("ErrorCode", out errorError))
                    {
                        suppressedParsingErrorProperties.Add("ErrorCode", (string)errorError);
                    }

                    if (errorObject.TryGetValue("Message", out message))
                    {
                        suppressedParsingErrorProperties.Add("Message", (string)message);
                    }
                }

                yield return new SuppressedParsingErrorsItem(errorCode, suppressedParsingErrorProperties);

                yield break;
            }

			if (Regex.IsMatch(rawInfo.Line, UserAnnotationsItem.UserAnnotationsPattern)) {
				var userAnnotationsMatch = Regex.Match(rawInfo.Line, UserAnnotationsItem.UserAnnotationsPattern);
				if (!userAnnotationsMatch.Success) {
					yield break;
				}

				var analyzerLanguage = userAnnotationsMatch.Groups["Language"].Value.Trim().ToLower();
				var supportedLanguages = PVSRulesConfig.GetSupportedUserAnnotationLanguages();
				// An unsupported language yields an item that carries the error message and a null
				// path.
				if (!supportedLanguages.Contains(analyzerLanguage)) {
					string errorMessage = string.Format (Resources.UnsupportedUserAnnotationLanguage,
						string.Join(", ", supportedLanguages.Select(supportedLanguage=>$"'{supportedLanguage}'")),
						analyzerLanguage, rawInfo.FilePath, rawInfo.LineNumber);

					yield return new UserAnnotationsItem (null, _context.ConfigType, errorMessage);
					yield break;
				}
				if (analyzerLanguage != "csharp") {
					yield return null;
					yield break;
				}

				var pathToAnnotations = userAnnotationsMatch.Groups["PathToAnnotations"].Value.Trim(_pathStartAndEndTrimSymbols);
				UserAnnotationsItem annotationsItem = null;
				try {
					// A relative path is resolved against the directory of the config file that
					// contains it, not against the working directory.
					if (!Path.IsPathRooted (pathToAnnotations)) {
						string messageFolder = Path.GetDirectoryName (rawInfo.FilePath);
						pathToAnnotations = Path.Combine (messageFolder, pathToAnnotations);
					}

					if (!File.Exists (pathToAnnotations)) {
						annotationsItem =
							new UserAnnotationsItem (
								pathToAnnotations,
								_context.ConfigType,
								string.Format (Resources.InvalidPathToUserAnnotationFile, pathToAnnotations));
					} else {
						annotationsItem = new UserAnnotationsItem (pathToAnnotations, _context.ConfigType);
					}
				} catch (Exception exc) {
					annotationsItem = new UserAnnotationsItem (
						pathToAnnotations,
						_context.ConfigType,
						string.Format (Resources.ErrorReceivingPathUserAnnotations,
							pathToAnnotations,
							exc.Message));
				}

				yield return annotationsItem;
				yield break;
			}

            if (Regex.IsMatch(rawInfo.Line, IgnoreApplicationSettingsItem.IgnoreApplicationSettingsPattern))
            {
                Match ignoreApplicationSettingsMatch = Regex.Match(rawInfo.Line, IgnoreApplicationSettingsItem.IgnoreApplicationSettingsPattern);

                if (_context.ConfigType == PVSRulesConfig.PVSConfigType.NotDefined)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_IGNORE_GLOBAL_SETTINGS", rawInfo.FilePath);
                    yield break;
                }

                if (!ignoreApplicationSettingsMatch.Success)
                {
                    yield break;
                }
                string ignoreSettingsValue = ignoreApplicationSettingsMatch.Groups["ignore"].Value;
                // Only the exact text "ON" enables the setting. Any other captured value disables
                // it.
                bool tmpSettingState = ignoreSettingsValue.Equals("ON") ? true : false;

                yield return new IgnoreApplicationSettingsItem(tmpSettingState);
                yield break;
            }

            if (rawInfo.Line.StartsWith("//V_PVS_ANNOTATIONS"))
			{
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, CacheStateKeepModeItem.CacheStateKeepModePattern))
			{
				// Cache directives outside a solution-level config are dropped without a log
				// entry, unlike the type checks above.
				if (_context.ConfigType != PVSRulesConfig.PVSConfigType.SolutionLevel)
				{
					yield break;
				}
				var cacheStateKeepModeMatch = Regex.Match(rawInfo.Line, CacheStateKeepModeItem.CacheStateKeepModePattern);

                string cacheStateKeepModeValue = cacheStateKeepModeMatch.Groups["CSKMgroup"].Value;
				yield return new CacheStateKeepModeItem(cacheStateKeepModeValue);
				yield break;
			}

			if (Regex.IsMatch(rawInfo.Line, @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)"))
			{
				if (_context.ConfigType != PVSRulesConfig.PVSConfigType.SolutionLevel)
				{
					yield break;
				}
				var pathToCacheRoot = Regex.Match(rawInfo.Line, @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)").Value;
				if (String.IsNullOrWhiteSpace(pathToCacheRoot))
				{
					yield break;
				}

				yield return new DependencyCachesRootItem(pathToCacheRoot);
				yield break;
			}

            if (Regex.IsMatch(rawInfo.Line, @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_SOURCE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)"))
			{
				if (_context.ConfigType != PVSRulesConfig.PVSConfigType.SolutionLevel)
				{
					yield break;
				}
				var sourceRoot = Regex.Match(rawInfo.Line, @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_SOURCE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)").Value;
				if (String.IsNullOrWhiteSpace(sourceRoot))
				{
					yield break;
				}

				yield return new DependencyCachesSourceRootItem(sourceRoot);
				yield break;
			}
				
			if (Regex.IsMatch(rawInfo.Line, @"(^|\s*)//V_SEC_ID:\s*HIDE\s*$")) {
				// HIDE maps to false and SHOW to true.
				yield return new SecurityRelatedIssues(false, _context.ConfigType);
				yield break;
			}
			if (Regex.IsMatch(rawInfo.Line, @"(^|\s*)//V_SEC_ID:\s*SHOW\s*$")) {
				yield return new SecurityRelatedIssues(true, _context.ConfigType);
				yield break;
			}

			if (rawInfo.Line.StartsWith(IncludeAliasItem.ItemName)) {
				// Accepted only when the config type is NotDefined. Every other type logs an error
				// and yields nothing.
				if (_context.ConfigType != PVSRulesConfig.PVSConfigType.NotDefined) {
					EVBENORLogger.LogUniqueError($"Property {IncludeAliasItem.ItemName} can be defined in project level .pvsconfig only. See {rawInfo.FilePath}:{rawInfo.LineNumber}.");
					yield break;
				}
				var match = Regex.Match(rawInfo.Line, "^//V_INCLUDE_ALIAS\\s+source:\\s*\"(?<source>[^\"]*)\"\\s*,\\s*include-original:\\s*\"(?<includeOriginal>[^\"]*)\"\\s*,\\s*include-alias:\\s*\"(?<includeAlias>[^\"]*)\".*$");
				if (!match.Success) {
					EVBENORLogger.LogUniqueError($"Wrong syntax for {IncludeAliasItem.ItemName} property in '{rawInfo.Line}' at {rawInfo.FilePath}:{rawInfo.LineNumber}.");
					yield break;
				}
				string source = match.Groups ["source"].Value;
				string includeOriginal = match.Groups ["includeOriginal"].Value;
				string includeAlias = match.Groups ["includeAlias"].Value;
				yield return new IncludeAliasItem(source, includeOriginal, includeAlias);
				yield break;
			}

			// Reached only when no branch above matched. The line produces no item.
			EVBENORLogger.LogUniqueError($"Encountered unrecognized flag at {rawInfo.FilePath}:{rawInfo.LineNumber}. It was ignored.");
		}

		/// <summary>
		/// Quotes, spaces and backslashes are stripped from both ends of a path, so a trailing
		/// directory separator "\" is removed too.
		/// </summary>
		static readonly char[] _pathStartAndEndTrimSymbols = new []{' ', '\'', '\"', '\\'};

		/// <summary>
		/// Splits on commas unless other delimiters are given, dropping empty entries. A null match
		/// yields an empty sequence.
		/// </summary>
		static IEnumerable<string> SplitMatchForGroupName(Match match, string groupName, char[] delimiters = null)
        {
			return match?.Groups[groupName].Value.Split(delimiters != null && delimiters.Any() ? delimiters : new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                   ?? Enumerable.Empty<string>();
        }

		/// <summary>
		/// Logs that an item is not allowed in the given config type. The caller must still stop
		/// processing that line.
		/// </summary>
		static void LogConfigTypeDoesntSupportItem(PVSRulesConfig.PVSConfigType configType, string itemName, string filePath)
		{
			var typeName = PVSRulesConfig.GetConfigTypeName(configType);
			EVBENORLogger.LogUniqueError(
				string.Format(
					BelraVex.ObmeRix.Resources.PvsConfigItemIsNotSupported, itemName, typeName, filePath));
		}
	}
}
