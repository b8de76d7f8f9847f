/*
 * Turns a line-based configuration file into a stream of configuration items. Parse(filePath)
 * numbers each line from 1 and hands it to ParseItemFromRawInfo. That method runs the per-line
 * Parse(RawInfo), drops the nulls it yields for lines that carry no item, and stamps each
 * remaining item with override flags, priority, raw line info and config type. The per-line Parse
 * is one long if/else chain where the first matching branch wins, so the order of branches decides
 * how overlapping directives are read. State carries from line to line: section markers switch
 * _parserState, and the priority and ignore-global directives write into the shared
 * ProcessingContext, so lines must be fed in file order and changes take effect only as the caller
 * enumerates.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// _parserState is not reset between calls to Parse, so a section or override state left open
    /// at the end of one file carries into the next file parsed by the same instance.
    /// </summary>
    internal class EVBENORConfigParser
    {
        /// <summary>
        /// Some directives write to the context (Priority, IsIgnoreGlobalConfig), so any other
        /// holder of the same ProcessingContext object sees those changes.
        /// </summary>
        internal EVBENORConfigParser(ProcessingContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Starts as Regular, the enum's first member and default value; only the section and
        /// override marker lines change it, and it is read when each item is stamped.
        /// </summary>
        private ParserStateType _parserState { get; set; }
        /// <summary>
        /// Read for ConfigType and Priority when items are built and stamped, and written by the
        /// priority and IGNORE_GLOBAL_PVSCONFIG lines.
        /// </summary>
        private ProcessingContext _context { get; set; }

        /// <summary>
        /// This is an iterator, so File.ReadAllLines runs only when enumeration starts, and a
        /// missing or unreadable file throws from the first MoveNext rather than from this call.
        /// Line numbers start at 1 because the counter is pre-incremented, so the third line gets
        /// 3.
        /// </summary>
        internal IEnumerable<ConfigItemBase> Parse(string filePath)
        {
            int lineNumber = 0;

            foreach (string line in File.ReadAllLines(filePath))
            {
                foreach (ConfigItemBase item in ParseItemFromRawInfo(new RawInfo(line, ++lineNumber, filePath)))
                {
                    yield return item;
                }

            }
        }

        /// <summary>
        /// Items are stamped after the per-line Parse has made that line's state changes, so a
        /// marker line's new state applies to the lines after it; the marker line itself yields
        /// only null, which is dropped here. Example: after "//V_ALLOW_OVERRIDE ON", each later
        /// item gets AllowOverride true and Override false until "//V_ALLOW_OVERRIDE OFF" or
        /// another marker changes the state.
        /// </summary>
        internal IEnumerable<ConfigItemBase> ParseItemFromRawInfo(RawInfo rawInfo)
        {
            foreach (ConfigItemBase item in Parse(rawInfo))
            {
                if (item != null)
                {
                    item.AllowOverride = ParserStateType.AllowOverrideSection == _parserState;
                    item.Override = ParserStateType.OverrideSection == _parserState;
                    // Priority is read when each item is stamped, so a priority line sets the
                    // value for items on later lines, while items already returned keep the old
                    // one.
                    item.Priority = _context.Priority;
                    ((IProcessingResult)item).RawInfo = rawInfo;
                    ((IProcessingResult)item).ConfigType = _context.ConfigType;
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Yields null for lines consumed without an item (blank lines, comments, section and
        /// override markers, priority). Yields nothing for recognised lines that are ignored or
        /// rejected for the config type, and one or more items otherwise. Branches are tested top
        /// to bottom, so a line that fits several patterns is handled only by the first one; moving
        /// a branch can change how existing files are read.
        /// </summary>
        internal IEnumerable<ConfigItemBase> Parse(RawInfo rawInfo)
        {
            //skip empty lines and comments
            if (string.IsNullOrWhiteSpace(rawInfo.Line) || Regex.IsMatch(rawInfo.Line, "(^|\\s)#.*"))
            {
                // The comment test matches a '#' at line start or after any whitespace anywhere in
                // the line, so a directive whose value contains " #" is skipped as a whole. This
                // check runs before the skip-section check, so blank lines inside a skipped
                // section are dropped here too.
                yield return null;
            }
            //V_SECTION_BEGIN
            else if (_parserState == ParserStateType.SkipLines && !rawInfo.Line.StartsWith("//V_SECTION_END"))
            {
                // While skipping, every line except one starting with //V_SECTION_END is ignored,
                // including other markers and a second //V_SECTION_BEGIN. Sections therefore do
                // not nest: the first END closes them.
                yield return null;
            }
            else if (rawInfo.Line.StartsWith("//V_SECTION_BEGIN"))
            {
                // Entering a skipped section overwrites any override state in force, so after the
                // matching END the parser is in Regular, not in the earlier override section.
                _parserState = ParserStateType.SkipLines;
                yield return null;
            }
            else if (rawInfo.Line.StartsWith("//V_SECTION_END"))
            {
                _parserState = ParserStateType.Regular;
                yield return null;
            }
            else if (rawInfo.Line.StartsWith("//V_ALLOW_OVERRIDE"))
            {
                // Only a line whose trimmed end is "ON" (case-sensitive) switches the state on.
                // "OFF", "on" or nothing after the marker returns to Regular, which also ends an
                // //V_OVERRIDE section because there is one state at a time.
                if (rawInfo.Line.TrimEnd().EndsWith("ON"))
                {
                    _parserState = ParserStateType.AllowOverrideSection;
                }
                else
                {
                    _parserState = ParserStateType.Regular;
                }
                yield return null;
            }
            else if (rawInfo.Line.StartsWith("//V_OVERRIDE"))
            {
                // Same rule as the allow-override marker: "ON" at the trimmed end enters
                // OverrideSection, and anything else returns to Regular, ending an allow-override
                // section as well.
                if (rawInfo.Line.TrimEnd().EndsWith("ON"))
                {
                    _parserState = ParserStateType.OverrideSection;
                }
                else
                {
                    _parserState = ParserStateType.Regular;
                }
                yield return null;
            }
            else if (Regex.IsMatch(rawInfo.Line, GroupActivationStateByLevel.RegexPattern))
            {
                // Yields one item per captured group name and per comma-separated level, so two
                // groups with levels "1,2" give four items; levels that do not parse as uint are
                // skipped.
                var match = Regex.Match(rawInfo.Line, GroupActivationStateByLevel.RegexPattern);
                foreach (Capture group in match.Groups["group"].Captures)
                {
                    foreach (string levelMatch in SplitMatchForGroupName(match, "level"))
                    {
                        if (uint.TryParse(levelMatch, out uint level))
                        {
                            yield return new GroupActivationStateByLevel(group.Value, level);
                        }
                    }
                }
            }
            //V_ANALYSIS_TIMEOUT
            else if (rawInfo.Line.StartsWith("//V_ANALYSIS_TIMEOUT") && uint.TryParse(rawInfo.Line.Substring("//V_ANALYSIS_TIMEOUT".Length).Trim(), out uint analysisTimeout))
            {
                // Reached only when the text after the marker, trimmed, parses as uint. Otherwise
                // the condition is false and the line is handled by whichever later branch matches
                // it, or is logged as unrecognized by the last branch.
                yield return new AnalysisTimeoutItem(analysisTimeout);
            }
            //V_ANALYSIS_THREADS
            else if (Regex.IsMatch(rawInfo.Line, AnalysisThreadsItem.RegexPattern))
            {
                // Rejected with a logged error for the Unknown config type. For any other type,
                // the captured value, config type, file path and line number are passed to
                // AnalysisThreadsItem.Parse.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_ANALYSIS_THREADS", rawInfo.FilePath);
                }
                else
                {
                    yield return AnalysisThreadsItem.Parse(Regex.Match(rawInfo.Line, AnalysisThreadsItem.RegexPattern).Groups["value"].Value, _context.ConfigType, rawInfo.FilePath, rawInfo.LineNumber);
                }
            }
            //V_FAIL_LOGS_FILES_DIRECTORY
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_FAIL_LOGS_FILES_DIRECTORY\\s+)((\\S.*\\S)|\\S)(?=\\s*$)"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, FailLogsFilesDirectoryItem.LineStartInEvbenorConfig, rawInfo.FilePath);
                }
                else
                {
                    // The pattern captures the text after the marker without its surrounding
                    // whitespace, and then spaces, quotes, apostrophes and backslashes are trimmed
                    // off both ends. Example: //V_FAIL_LOGS_FILES_DIRECTORY "C:\logs\" captures
                    // "C:\logs\"; trimming removes the leading quote, the trailing quote and the
                    // trailing backslash, leaving C:\logs.
                    yield return new FailLogsFilesDirectoryItem(Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_FAIL_LOGS_FILES_DIRECTORY\\s+)((\\S.*\\S)|\\S)(?=\\s*$)").Value.Trim(_pathStartAndEndTrimSymbols));
                }
            }
            //enable/disable group
            else if (Regex.IsMatch(rawInfo.Line, GroupActivationState.RegexPattern))
            {
                Match match = Regex.Match(rawInfo.Line, GroupActivationState.RegexPattern);
                // Active only when the matched text, not the whole line, begins with "//+"; any
                // other prefix the pattern accepts gives an inactive item.
                bool isActive = match.Value.TrimStart().StartsWith("//+");
                // Each captured group name becomes its own item with the same active flag.
                foreach (Capture group in match.Groups["group"].Captures)
                {
                    yield return new GroupActivationState(group.Value, isActive);
                }
            }
            //enable/disable rules with additional parameters
            else if (Regex.IsMatch(rawInfo.Line, RuleActivationStateByParameters.RegexPattern))
            {
                Match match = Regex.Match(rawInfo.Line, RuleActivationStateByParameters.RegexPattern);
                bool isActive = match.Value.TrimStart().StartsWith("//+");
                // Levels are materialised once because they are walked again for every rule code;
                // substr is empty when the line has no substring part.
                var levels = SplitMatchForGroupName(match, "level").ToArray();
                var requiredSubStr = match.Groups["substr"].Value;
                // There are three cases per rule code. No levels but a substring gives one item
                // with the substring. One or more levels give one item per parseable level,
                // carrying the substring only when it is non-empty. No levels and no substring
                // give nothing. Example: codes "501,502" with levels "1,2" give V501/1, V501/2,
                // V502/1 and V502/2.
                foreach (string ruleCode in SplitMatchForGroupName(match, "ruleCode"))
                {
                    if (levels.Length == 0 && requiredSubStr.Length > 0)
                    {
                        yield return new RuleActivationStateByParameters("V" + ruleCode, requiredSubStr, isActive);
                    }
                    else if (levels.Length > 0)
                    {
                        foreach (var levelMatch in levels)
                        {
                            if (uint.TryParse(levelMatch, out uint level))
                            {
                                RuleActivationStateByParameters item = requiredSubStr.Length == 0
                                    ? new RuleActivationStateByParameters("V" + ruleCode, level, isActive)
                                    : new RuleActivationStateByParameters("V" + ruleCode, level, isActive, requiredSubStr);
                                yield return item;
                            }
                        }
                    }
                }
            }
            //Rename of errors
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s)//\\+V\\d{3,4}:RENAME:((\\{.+:.+\\})($|,))+"))
            {
                // The error number is the V code right after "//+". The start index skips that
                // code, ":RENAME:" and the opening brace, and the substring drops the line's last
                // character as the closing brace. Example: "//+V501:RENAME:{Old:New},{X:Y}" has
                // V501 at index 3, so the start is 3+4+8+1=16 and the length is 30-16-1=13. That
                // gives "Old:New},{X:Y", which splits on "},{" into "Old:New" and "X:Y".
                Match errorNumber = Regex.Match(rawInfo.Line, "(?<=(^|\\s)//\\+)V\\d{3,4}(?=.*)");
                int startIndex = errorNumber.Index + errorNumber.Length + ":RENAME:".Length + 1;
                var parr = rawInfo.Line.Substring(startIndex, rawInfo.Line.Length - startIndex - 1).Split(new[] { "},{" }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parr.Length; i++)
                {
                    string[] pair = parr[i].Split(':');
                    // Each pair must split into exactly two parts on ':', so a name containing a
                    // colon throws. The exception surfaces from the enumeration after the earlier
                    // pairs of the same line have already been yielded.
                    if (pair.Length != 2)
                    {
                        throw new System.Exception();
                    }

                    yield return new RenameItem(errorNumber.Value, pair[0], pair[1]);
                }
            }
            //Add additional information
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//\\+V\\d{3,4}:ADD:\\{.+\\}$"))
            {
                Match errorNumber = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)//\\+)V\\d{3,4}(?=.*)");
                // Uses the same offset arithmetic as RENAME, with ":ADD:": the code, the tag and
                // the opening brace are skipped, and the closing brace the pattern requires at
                // line end is dropped. Example: "//+V501:ADD:{Extra}" gives a start of 3+4+5+1=13
                // and a length of 19-13-1=5, so the added text is "Extra".
                int startIndex = errorNumber.Index + errorNumber.Length + ":ADD:".Length + 1;
                yield return new AddTextItem(errorNumber.Value, rawInfo.Line.Substring(startIndex, rawInfo.Line.Length - startIndex - 1));
            }
            //Custom conf line
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//\\+V(\\d{3,4}[,:])+CONF:\\{.*\\}"))
            {
                bool isActive = rawInfo.Line.TrimStart().StartsWith("//+");
                // One dictionary is built from the {name:value} pairs after ":CONF:" and passed to
                // every item of the line, so those items share it. bool.Parse throws for a value
                // other than true or false (any letter case), and a repeated name throws from
                // Dictionary.Add.
                var config = new Dictionary<string, bool>();
                foreach (Match configMatch in Regex.Matches(rawInfo.Line.Substring(rawInfo.Line.IndexOf(":CONF:") + ":CONF:".Length), "(?<=[\\{,])(\\s*(?<name>\\w+):\\s*(?<value>\\w+)\\s*)(?=[,\\}])"))
                {
                    config.Add(configMatch.Groups["name"].Value, bool.Parse(configMatch.Groups["value"].Value));
                }
                // Rule codes are the 3- or 4-digit numbers that follow "//+V", "//-V" or a comma
                // and are followed by a comma or ":CONF:". Example: "//+V501,502:CONF:{a:true}"
                // gives V501 and V502, both with a=true.
                foreach (Match match in Regex.Matches(rawInfo.Line, "(?<=(//[\\+-]V)|,)(\\d{3,4})(?=,|(:CONF:))"))
                {
                    yield return new ConfLineItem("V" + match.Value, isActive, config);
                }
            }
            //enable/disable rules
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//[\\+-]V::\\d{3,4}($|(,\\d{3,4})*)"))
            {
                // Example: "//-V::501,502" gives inactive V501 and V502. A code counts only if it
                // is followed by a comma or the end of the line, so trailing spaces after the last
                // code leave that code out.
                bool isActive = rawInfo.Line.TrimStart().StartsWith("//+");
                foreach (Match match in Regex.Matches(rawInfo.Line, "(?<=//([\\+-]V::)|,)(\\d{3,4})(?=,|$)"))
                {
                    if (!string.IsNullOrWhiteSpace(match.Value))
                    {
                        yield return new RuleActivationState("V" + match.Value, isActive);
                    }
                }
            }
            //enable/disable C++
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//[\\+-]V::C\\+\\+"))
            {
                // "//+V::C++" gives an active and "//-V::C++" an inactive C++ language item. The
                // rule-number branch above needs digits after "V::", so these lines reach here.
                bool isActive = rawInfo.Line.TrimStart().StartsWith("//+");
                yield return new LanguageActivationState(AnalyzerLanguage.Cpp, isActive);
            }
            //enable/disable C#
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//[\\+-]V::C#"))
            {
                bool isActive = rawInfo.Line.TrimStart().StartsWith("//+");
                yield return new LanguageActivationState(AnalyzerLanguage.CSharp, isActive);
            }
            //enable/disable rules with description
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//[\\+-]V:[^\\s:]*:\\d{3,4}($|(,\\d{3,4})*)"))
            {
                bool isActive = rawInfo.Line.TrimStart().StartsWith("//+");
                // The description is the text between "V:" and the next colon, containing no
                // spaces or colons. An empty description ("V::") is taken by the plain rule branch
                // above. Everything after that colon is split on commas, and each non-blank entry
                // is prefixed with "V" as written, without trimming. Example:
                // "//-V:printf:576,618" gives inactive V576 and V618 with the description
                // "printf".
                Match match = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)//[\\+-]V:)[^\\s:]*(?=:.*)");
                var rulesArray = rawInfo.Line.Substring(match.Index + match.Length + 1).Split(',');
                foreach (string rawRule in rulesArray)
                {
                    if (!string.IsNullOrWhiteSpace(rawRule))
                    {
                        yield return new FilterLineItem("V" + rawRule, isActive, match.Value);
                    }
                }
            }
            //V_ANALYSIS_PATHS
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_ANALYSIS_PATHS\\s+)((\\S.*\\S)|\\S)(?=\\s*$)"))
            {
                string analysisPathsLine = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_ANALYSIS_PATHS\\s+)((\\S.*\\S)|\\S)(?=\\s*$)").Value;
                // The value is split on ';' into mode=path entries. Example: "//V_ANALYSIS_PATHS
                // skip-analysis=C:\a; default=C:\b" gives one ExcludePathItem for C:\a. The mode
                // is trimmed, but the path keeps any spaces before the next ';'.
                var paths = analysisPathsLine.Split(';');
                foreach (var path in paths)
                {
                    // Only entries whose mode is exactly "skip-analysis" are kept; other modes and
                    // entries without '=' are ignored.
                    var match = Regex.Match(path.TrimStart(), "(?<mode>[^=]+)\\s*=\\s*(?<path>.+)");
                    if (match.Success)
                    {
                        var mode = match.Groups["mode"].Value.TrimEnd();
                        var path_value = match.Groups["path"].Value;
                        if (mode.Equals("skip-analysis"))
                        {
                            yield return new ExcludePathItem(path_value);
                        }
                    }
                }
            }
            //Exclude/include path
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_EXCLUDE_PATH\\s+)((\\S.*\\S)|\\S)(?=\\s*$)"))
            {
                // A //V_EXCLUDE_PATH line can give two items. The project pattern yields an
                // ExcludeProjectItem when the value ends in .vcxproj or .csproj (or is a single
                // character), and the path pattern then yields an ExcludePathItem for the same
                // value. Example: "//V_EXCLUDE_PATH C:\p\a.csproj" gives both items, while
                // "//V_EXCLUDE_PATH C:\src" gives only the path item.
                string path = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/(V_EXCLUDE_(PATH|PROJECT))\\s+)((\\S.*\\.(vcx|cs)proj)|\\S)(?=\\s*$)").Value;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    yield return new ExcludeProjectItem(path);
                }
                path = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_EXCLUDE_PATH\\s+)((\\S.*\\S)|\\S)(?=\\s*$)").Value;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    yield return new ExcludePathItem(path);
                }
            }
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/(V_EXCLUDE_(PATH|PROJECT))\\s+)((\\S.*\\.(vcx|cs)proj)|\\S)(?=\\s*$)"))
            {
                // Reached only by //V_EXCLUDE_PROJECT lines whose value ends in .vcxproj or
                // .csproj or is a single character; other //V_EXCLUDE_PROJECT values fail this
                // test and are left to the branches below.
                string path = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/(V_EXCLUDE_(PATH|PROJECT))\\s+)((\\S.*\\.(vcx|cs)proj)|\\S)(?=\\s*$)").Value;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    yield return new ExcludeProjectItem(path);
                }
            }
            //V_RET_NULL, V_RET_NOT_NULL, V_RET_USE_ALL, V_ASSERT_CONTRACT
            else if (rawInfo.Line.StartsWith("//V_RET_NULL") || rawInfo.Line.StartsWith("//V_RET_NOT_NULL") || rawInfo.Line.StartsWith("//V_RET_USE_ALL") || rawInfo.Line.StartsWith("//V_ASSERT_CONTRACT"))
            {
            }
            //redefine diagnostic level
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//V_LEVEL_(?<level>1|2|3|4)::(?<errorCodes>\\d{3,4}(,\\d{3,4})*)$"))
            {
                // Example: "//V_LEVEL_2::501,0502" sets level 2 for V501 and V502. Only levels 1
                // to 4 match, and the line must end right after the last code.
                var redefinitionMatch = Regex.Match(rawInfo.Line, "(^|\\s*)//V_LEVEL_(?<level>1|2|3|4)::(?<errorCodes>\\d{3,4}(,\\d{3,4})*)$");
                var wrongLineFormat = $"Incorrect level redefinition format on line {rawInfo.LineNumber}";

                if (!redefinitionMatch.Success)
                    throw new System.Exception(wrongLineFormat);

                var groups = redefinitionMatch.Groups;

                var level = uint.Parse(groups["level"].Value);
                var errorCodes = groups["errorCodes"].Value.Replace(" ", "").Split(',');

                if (!errorCodes.Any())
                    throw new System.Exception(wrongLineFormat);

                foreach (var errorCode in errorCodes)
                {
                    // Parsing to int drops leading zeros, so "0502" becomes "V502" rather than
                    // "V0502".
                    var errNum = int.Parse(errorCode);
                    yield return new RedefineLevelItem("V" + errNum.ToString(), level);
                }
            }
            //incompatibility support for rules from versions which are greater than supported
            else if (rawInfo.Line.StartsWith("//V_WHEN_VERSION:"))
            {
            }
            //incompatible rules
            else if (rawInfo.Line.StartsWith("//V_FUNC_ALIAS"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_WARN_ON_ARGUMENT_SELF_ASSIGN"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_WARN_ON_ALL_SWITCH"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_512_WARN_ON_UNKNOWN_FORMAT_ARGS"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_PRINT_ALL_UNINIT_DATA_MEMBERS"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_DISABLE_TEMPLATE_INSTANTIATION"))
            {
            }
            else if (rawInfo.Line.StartsWith("//V_USE_OLD_PARSER"))
            {
            }
            else if (Regex.IsMatch(rawInfo.Line, DiagnosticCustomizationCs.RegexPattern))
            {
                Match match = Regex.Match(rawInfo.Line, DiagnosticCustomizationCs.RegexPattern);
                if (match.Success)
                {
                    // Unlike the rule branches above, the rule code is passed as captured, with no
                    // "V" prefix added here; trailing whitespace is cut from the additional
                    // information.
                    var ruleCode = match.Groups["ruleCode"].Value;
                    var additionalInformation = match.Groups["additionalInformation"].Value.TrimEnd();
                    var type = match.Groups["type"].Value;
                    yield return new DiagnosticCustomizationCs(ruleCode, type, additionalInformation);
                }
            }
            //comments
            else if (rawInfo.Line.StartsWith("//-V") || rawInfo.Line.StartsWith("// -V") || rawInfo.Line.StartsWith("//+V"))
            {
            }
            //IGNORE_GLOBAL_PVSCONFIG
            else if (Regex.IsMatch(rawInfo.Line, "^\\s*\\/\\/\\s*IGNORE_GLOBAL_PVSCONFIG(?=\\s*$)"))
            {
                // The flag is set on the shared context as soon as this line is enumerated, in
                // addition to yielding the item. The pattern allows spaces before and after "//"
                // but nothing else on the line.
                _context.IsIgnoreGlobalConfig = true;
                yield return new IgnoreGlobalEvbenorConfigItem(true);
            }
            //V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS
            else if (Regex.IsMatch(rawInfo.Line, "^\\s*\\/\\/\\s*V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS(?=\\s*$)"))
            {
                // Accepted in solution-level configs, or when the RawInfo being parsed is
                // ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument as compared by ==; any
                // other config type only logs an error.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.SolutionLevel || rawInfo == ResolveRelativePathsToCfgFileItem.RawInfoForCliArgument)
                {
                    yield return ResolveRelativePathsToCfgFileItem.Instance;
                }
                else
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, ResolveRelativePathsToCfgFileItem.LineStartInEvbenorConfig, rawInfo.FilePath);
                }
            }
            //DISABLE_ANALYSIS_AFTER_BUILD
            else if (Regex.IsMatch(rawInfo.Line, "//DISABLE_ANALYSIS_AFTER_BUILD"))
            {
                // The directive is found by a plain substring match anywhere in the line and is
                // accepted only in solution-level configs; for other types it is logged and no
                // item is yielded.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.SolutionLevel)
                {
                    yield return new DisableAnalysisAfterBuildItem(true);
                }
                else
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//DISABLE_ANALYSIS_AFTER_BUILD", rawInfo.FilePath);
                }
            }
            //DISABLE_SUPPRESS_FILE_SYNC
            else if (Regex.IsMatch(rawInfo.Line, "//DISABLE_SUPPRESS_FILE_SYNC"))
            {
                // Rejected only for the Unknown config type, so every other type, Global included,
                // gets the item. V_ENABLE_FALSE_ALARMS_WITH_HASH, V_DISABLE_SUPPRESS_FILE_SORTING,
                // ENFORCE_SUPPRESS_FILE_SYNC, the version line and EXECUTE_CUSTOM_BUILD_COMMANDS
                // below follow the same rule.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//DISABLE_SUPPRESS_FILE_SYNC", rawInfo.FilePath);
                }
                else
                {
                    yield return new DisableSuppressFileSyncItem(true);
                }
            }
            //V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT
            else if (Regex.IsMatch(rawInfo.Line, "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT"))
            {
                // Both Unknown and Global configs are rejected here, so only the remaining config
                // types yield the item.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown || _context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Global)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT", rawInfo.FilePath);
                }
                else
                {
                    yield return new SolutionDirAsSourceTreeRootItem(true);
                }
            }
            //V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT
            else if (Regex.IsMatch(rawInfo.Line, "//V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown || _context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Global)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT", rawInfo.FilePath);
                }
                else
                {
                    yield return new SolutionDirAsDepCacheSourceTreeRootItem(true);
                }
            }
            //V_ENABLE_FALSE_ALARMS_WITH_HASH
            else if (Regex.IsMatch(rawInfo.Line, "//V_ENABLE_FALSE_ALARMS_WITH_HASH"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_ENABLE_FALSE_ALARMS_WITH_HASH", rawInfo.FilePath);
                }
                else
                {
                    yield return new EnableFalseAlarmsWithHashItem(true);
                }
            }
            //V_HASH_ONLY
            else if (Regex.IsMatch(rawInfo.Line, "//V_HASH_ONLY"))
            {
                // There is no config-type check, so every config type gets this item.
                yield return new HashOnlyItem(true);
            }
            //V_DISABLE_SUPPRESS_FILE_SORTING
            else if (Regex.IsMatch(rawInfo.Line, "//V_DISABLE_SUPPRESS_FILE_SORTING"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_DISABLE_SUPPRESS_FILE_SORTING", rawInfo.FilePath);
                }
                else
                {
                    yield return new DisableSuppressFileSortingItem(true);
                }
            }
            //ENFORCE_SUPPRESS_FILE_SYNC
            else if (Regex.IsMatch(rawInfo.Line, "//ENFORCE_SUPPRESS_FILE_SYNC"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//ENFORCE_SUPPRESS_FILE_SYNC", rawInfo.FilePath);
                }
                else
                {
                    yield return new EnforceSuppressFileSyncItem(true);
                }
            }
            //EVBENOR-Studio version
            else if (Regex.IsMatch(rawInfo.Line, EVBENORVersionItem.UseVersionPattern))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//EVBENOR_VERSION", rawInfo.FilePath);
                }
                else
                {
                    // The version text comes from the Version group and is passed on together with
                    // the config file path.
                    Match versionMatch = Regex.Match(rawInfo.Line, EVBENORVersionItem.UseVersionPattern);
                    if (versionMatch.Success)
                    {
                        var version = versionMatch.Groups["Version"].Value;
                        yield return new EVBENORVersionItem(version, rawInfo.FilePath);
                    }
                }
            }
            //Priority line for detecting dominating config
            else if (Regex.IsMatch(rawInfo.Line, PrirorityItem.PrirorityPattern))
            {
                // The priority is stored in the shared context rather than yielded. The null is
                // dropped, and every item from later lines is stamped with this value. uint.Parse
                // throws if the captured text is not a valid uint, such as a number above
                // uint.MaxValue.
                Match priorityMatch = Regex.Match(rawInfo.Line, PrirorityItem.PrirorityPattern);
                if (priorityMatch.Success)
                {
                    var priority = priorityMatch.Groups["priority"].Value;
                    _context.Priority = uint.Parse(priority);
                    yield return null;
                }
            }
            // EXECUTE_CUSTOM_BUILD_COMMANDS
            else if (Regex.IsMatch(rawInfo.Line, "//EXECUTE_CUSTOM_BUILD_COMMANDS"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//EXECUTE_CUSTOM_BUILD_COMMANDS", rawInfo.FilePath);
                }
                else
                {
                    yield return new ExecuteCustomBuildCommandsItem();
                }
            }
            else if (Regex.IsMatch(rawInfo.Line, SuppressedParsingErrorsItem.SuppressedParsingErrorPattern))
            {
                // The gate uses the item's own pattern, but the values come from this separate
                // pattern: group 1 is the V code, and group 2 is the brace-delimited text, which
                // must be a valid JSON object or JObject.Parse throws. If this pattern does not
                // match, the line yields nothing.
                Match suppressesErrorsMatch = Regex.Match(rawInfo.Line, @"\/\/V_EXCLUDE_PARSING_ERROR:(V\d+):(\{.+\})");
                if (suppressesErrorsMatch.Success)
                {
                    JObject additionalInformationObject = JObject.Parse(suppressesErrorsMatch.Groups[2].Value);
                    var ruleNumber = suppressesErrorsMatch.Groups[1].Value;
                    var additionalInformation = new Dictionary<string, string>();
                    // Only for V051 are the ProjectName, ErrorCode and Message properties copied,
                    // each only when present; other rule numbers get an empty dictionary.
                    if (ruleNumber == "V051")
                    {
                        if (additionalInformationObject.TryGetValue("ProjectName", out JToken projectName))
                        {
                            additionalInformation.Add("ProjectName", (string)projectName);
                        }
                        if (additionalInformationObject.TryGetValue("ErrorCode", out JToken errorCode))
                        {
                            additionalInformation.Add("ErrorCode", (string)errorCode);
                        }
                        if (additionalInformationObject.TryGetValue("Message", out JToken message))
                        {
                            additionalInformation.Add("Message", (string)message);
                        }
                    }
                    yield return new SuppressedParsingErrorsItem(ruleNumber, additionalInformation);
                }
            }
            //USER_ANNOTATIONS
            else if (Regex.IsMatch(rawInfo.Line, UserAnnotationsItem.UserAnnotationsPattern))
            {
                var userAnnotationsMatch = Regex.Match(rawInfo.Line, UserAnnotationsItem.UserAnnotationsPattern);
                if (userAnnotationsMatch.Success)
                {
                    // The language is trimmed and lower-cased before the check. An unsupported
                    // language first yields an error item with no path. Any language other than
                    // csharp then ends the line with a null, so for those languages only the error
                    // item, if any, reaches the caller.
                    var language = userAnnotationsMatch.Groups["Language"].Value.Trim().ToLower();
                    if (!EVBENORRulesConfig.GetSupportedUserAnnotationLanguages().Contains(language))
                    {
                        var errorMessage = string.Format(Resources.UnsupportedUserAnnotationLanguage,
                           string.Join(", ", EVBENORRulesConfig.GetSupportedUserAnnotationLanguages().Select(supportedLanguage => $"'{supportedLanguage}'")),
                           language, rawInfo.FilePath, rawInfo.LineNumber);
                        yield return new UserAnnotationsItem(null, _context.ConfigType, errorMessage);
                    }

                    if (language != "csharp")
                    {
                        yield return null;
                        yield break;
                    }

                    // Quotes, apostrophes, spaces and backslashes are trimmed from both ends, as
                    // for the fail-logs directory.
                    var path = userAnnotationsMatch.Groups["PathToAnnotations"].Value.Trim(_pathStartAndEndTrimSymbols);
                    UserAnnotationsItem item = null;
                    // The item is built inside the try block and yielded after it, because C# does
                    // not allow yield return inside a try block that has a catch clause.
                    try
                    {
                        // A relative path is resolved against the config file's folder, so
                        // "ann.json" in C:\proj\a.pvsconfig becomes C:\proj\ann.json. A missing
                        // file gives an item carrying an error message.
                        if (!Path.IsPathRooted(path))
                        {
                            path = Path.Combine(Path.GetDirectoryName(rawInfo.FilePath), path);
                        }

                        if (!File.Exists(path))
                        {
                            item = new UserAnnotationsItem(path, _context.ConfigType, string.Format(Resources.InvalidPathToUserAnnotationFile, path));
                        }
                        else
                        {
                            item = new UserAnnotationsItem(path, _context.ConfigType);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception from the path or file calls is not rethrown; it becomes an
                        // item whose error message includes the path and the exception's message.
                        item = new UserAnnotationsItem(path, _context.ConfigType, string.Format(Resources.ErrorReceivingPathUserAnnotations, path, ex.Message));
                    }

                    yield return item;
                }
            }
            else if (Regex.IsMatch(rawInfo.Line, IgnoreApplicationSettingsItem.IgnoreApplicationSettingsPattern))
            {
                var match = Regex.Match(rawInfo.Line, IgnoreApplicationSettingsItem.IgnoreApplicationSettingsPattern);
                // The Unknown config type is rejected with a logged error before the match is
                // used.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    LogConfigTypeDoesntSupportItem(_context.ConfigType, "//V_IGNORE_GLOBAL_SETTINGS", rawInfo.FilePath);
                }
                else if (match.Success)
                {
                    // Only an exact, case-sensitive "ON" in the ignore group sets the flag; any
                    // other captured value yields an item with ignore false.
                    var ignore = match.Groups["ignore"].Value.Equals("ON");
                    yield return new IgnoreApplicationSettingsItem(ignore);
                }
            }
            //V_EVBENOR_ANNOTATIONS
            else if (rawInfo.Line.StartsWith("//V_EVBENOR_ANNOTATIONS"))
            {
            }
            else if (Regex.IsMatch(rawInfo.Line, CacheStateKeepModeItem.CacheStateKeepModePattern))
            {
                // Only solution-level configs get this item. Other types yield nothing and, unlike
                // the branches that call LogConfigTypeDoesntSupportItem, log nothing; the two
                // dependency cache branches below behave the same way.
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.SolutionLevel)
                {
                    Match cacheMatch = Regex.Match(rawInfo.Line, CacheStateKeepModeItem.CacheStateKeepModePattern);
                    var cSKMvalue = cacheMatch.Groups["CSKMgroup"].Value;
                    yield return new CacheStateKeepModeItem(cSKMvalue);
                }
            }
            //V_DEPENDENCY_CACHE_ROOT
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_DEPENDENCY_CACHE_ROOT\\s+)((\\S.*\\S)|\\S)(?=\\s*$)"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.SolutionLevel)
                {
                    string path = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_DEPENDENCY_CACHE_ROOT\\s+)((\\S.*\\S)|\\S)(?=\\s*$)").Value;
                    if (!string.IsNullOrWhiteSpace(path))
                        yield return new DependencyCachesRootItem(path);
                }
            }
            //V_DEPENDENCY_CACHE_SOURCE_ROOT
            else if (Regex.IsMatch(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_DEPENDENCY_CACHE_SOURCE_ROOT\\s+)((\\S.*\\S)|\\S)(?=\\s*$)"))
            {
                if (_context.ConfigType == EVBENORRulesConfig.EVBENORConfigType.SolutionLevel)
                {
                    string path = Regex.Match(rawInfo.Line, "(?<=(^|\\s*)\\/\\/V_DEPENDENCY_CACHE_SOURCE_ROOT\\s+)((\\S.*\\S)|\\S)(?=\\s*$)").Value;
                    if (!string.IsNullOrWhiteSpace(path))
                        yield return new DependencyCachesSourceRootItem(path);
                }
            }
            //V_SEC_ID: HIDE
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//V_SEC_ID:\\s*HIDE\\s*$"))
            {
                // HIDE gives false and SHOW gives true, both together with the config type; the
                // keywords are matched case-sensitively, with optional spaces around them.
                yield return new SecurityRelatedIssues(false, _context.ConfigType);
            }
            //V_SEC_ID: SHOW
            else if (Regex.IsMatch(rawInfo.Line, "(^|\\s*)//V_SEC_ID:\\s*SHOW\\s*$"))
            {
                yield return new SecurityRelatedIssues(true, _context.ConfigType);
            }
            else if (rawInfo.Line.StartsWith(IncludeAliasItem.ItemName))
            {
                // Unlike the other config-type checks, this one accepts only the Unknown type;
                // every other type logs an error with the file and line and yields nothing.
                if (_context.ConfigType != EVBENORRulesConfig.EVBENORConfigType.Unknown)
                {
                    EVBENORLogger.LogUniqueError($"Property {IncludeAliasItem.ItemName} can be defined in project level .pvsconfig only. See {rawInfo.FilePath}:{rawInfo.LineNumber}.");
                }
                else
                {
                    // The expected form is //V_INCLUDE_ALIAS source: "a", include-original: "b",
                    // include-alias: "c", with the three keys in this order. Quoted values may be
                    // empty, and anything after the third value is ignored. A line that does not
                    // fit is logged and yields nothing.
                    var match = Regex.Match(rawInfo.Line, "^//V_INCLUDE_ALIAS\\s+source:\\s*\"(?<source>[^\"]*)\"\\s*,\\s*include-original:\\s*\"(?<includeOriginal>[^\"]*)\"\\s*,\\s*include-alias:\\s*\"(?<includeAlias>[^\"]*)\".*$");
                    if (!match.Success)
                    {
                        EVBENORLogger.LogUniqueError($"Wrong syntax for {IncludeAliasItem.ItemName} property in '{rawInfo.Line}' at {rawInfo.FilePath}:{rawInfo.LineNumber}.");
                    }
                    else
                    {
                        string source = match.Groups["source"].Value;
                        string includeOriginal = match.Groups["includeOriginal"].Value;
                        string includeAlias = match.Groups["includeAlias"].Value;
                        yield return new IncludeAliasItem(source, includeOriginal, includeAlias);
                    }
                }
            }
            else
            {
                // Unrecognized lines are logged with their file and line and yield nothing, and
                // parsing goes on with the next line.
                EVBENORLogger.LogUniqueError($"Encountered unrecognized flag at {rawInfo.FilePath}:{rawInfo.LineNumber}. It was ignored.");
            }
        }

        /// <summary>
        /// Used to strip quotes, apostrophes, spaces and backslashes around the path values of the
        /// fail-logs and user-annotations directives.
        /// </summary>
        private static readonly char[] _pathStartAndEndTrimSymbols = new char[] { ' ', '\'', '"', '\\' };

        /// <summary>
        /// The parser holds one value at a time, so entering a skipped section, or switching either
        /// override kind on, cancels the other kind.
        /// </summary>
        private enum ParserStateType
        {
            Regular,
            SkipLines,
            AllowOverrideSection,
            OverrideSection,
        }

        /// <summary>
        /// Splits the named group's text on the given delimiters, or on commas when none are given,
        /// and drops empty entries, so "1,,2" gives "1" and "2". A null match, or a group that did
        /// not take part in the match (empty value), gives an empty sequence.
        /// </summary>
        private static IEnumerable<string> SplitMatchForGroupName(Match match, string groupName, char[] delimiters = null)
        {
            var enumerable = match?.Groups[groupName].Value.Split(
                delimiters != null && delimiters.Any() ? delimiters : new[] { ',' },
                System.StringSplitOptions.RemoveEmptyEntries);
            return enumerable ?? (Enumerable.Empty<string>());
        }

        /// <summary>
        /// Builds the message from the resource format with the directive name, the display name
        /// from GetConfigTypeName and the file path, then logs it; the calling branch yields no
        /// item for that line.
        /// </summary>
        private static void LogConfigTypeDoesntSupportItem(EVBENORRulesConfig.EVBENORConfigType configType, string itemName, string filePath)
        {
            var configTypeName = EVBENORRulesConfig.GetConfigTypeName(configType);
            EVBENORLogger.LogUniqueError(string.Format(Resources.EvbenorConfigItemIsNotSupported, itemName, configTypeName, filePath));
        }
    }
}
