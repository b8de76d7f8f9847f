/*
 * Describes one suppressed parsing error: the rule code, such as "V" followed by digits, plus a
 * dictionary of extra details. Dump rebuilds a line of the form
 * //V_EXCLUDE_PARSING_ERROR:<code>:{...}, where the braces hold the dictionary as quoted key/value
 * pairs, and SuppressedParsingErrorInfoPattern reads that layout back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class SuppressedParsingErrorsItem : ConfigItemBase
    {
        public static readonly string SuppressedParsingErrorPattern = "//" + V_EXCLUDE_PARSING_ERROR;
        private const string V_EXCLUDE_PARSING_ERROR = "V_EXCLUDE_PARSING_ERROR";
        /// <summary>
        /// Group 1 captures the rule code, and group 2 captures the braces with everything between
        /// them.
        /// </summary>
        public const string SuppressedParsingErrorInfoPattern = @"\/\/" + V_EXCLUDE_PARSING_ERROR + @":(V\d+):(\{.+\})";
        public const string KeyProjectName = "ProjectName";
        public const string KeyErrorCode = "ErrorCode";
        public const string KeyMessage = "Message";

        public Dictionary<string, string> SuppressionInfo { get; set; }

        public override ConfigItemType TypeItem { get { return ConfigItemType.SuppressedParsingError; } }

        public SuppressedParsingErrorsItem(string ruleCode, Dictionary<string, string> suppressionInfo)
        {
            RuleCode = ruleCode;
            SuppressionInfo = suppressionInfo;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override string Dump()
        {
            // Builds {"k1":"v1","k2":"v2"} in the dictionary's enumeration order, with keys and
            // values written verbatim. An empty dictionary gives {}, and a null SuppressionInfo
            // throws NullReferenceException in the loop.
            var sb = new StringBuilder("{");
            bool first = true;
            foreach (var entry in SuppressionInfo)
            {
                if (!first)
                {
                    // The first flag puts a comma before every pair except the first, so no
                    // trailing comma appears.
                    sb.Append("," );
                }
                sb.Append("\"" + entry.Key + "\":\"" + entry.Value + "\"");
                first = false;
            }
            sb.Append("}");
            return string.Format("//{0}:{1}:{2}", V_EXCLUDE_PARSING_ERROR, RuleCode, sb);
        }
    }
}
