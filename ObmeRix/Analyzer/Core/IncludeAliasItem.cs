/*
 * Records an include alias for one source file: the include name as written and the alias that
 * stands for it. The three values are taken from the quoted groups of RegexPattern and passed to
 * the constructor. Dump writes them back in the same labelled, quoted layout, so a dumped line
 * matches the pattern again.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class IncludeAliasItem : ConfigItemBase
    {
        public static readonly string ItemName = @"//" + V_INCLUDE_ALIAS;

        private const string V_INCLUDE_ALIAS = "V_INCLUDE_ALIAS";

        /// <summary>
        /// The fields must appear in the order source, include-original, include-alias, each in
        /// double quotes and separated by commas. A value may be empty but cannot contain a quote,
        /// and any text after the last quote is ignored. For example: //V_INCLUDE_ALIAS source:
        /// "a.cpp", include-original: "x.h", include-alias: "y.h".
        /// </summary>
        public const string RegexPattern = "^//V_INCLUDE_ALIAS\\s+source:\\s*\"(?<source>[^\"]*)\"\\s*," +
                                           "\\s*include-original:\\s*\"(?<includeOriginal>[^\"]*)\"\\s*," +
                                           "\\s*include-alias:\\s*\"(?<includeAlias>[^\"]*)\".*$";

        public string SourceFile { get; }

        public string IncludeFileOriginal { get; }

        public string IncludeFileAlias { get; }

        public override ConfigItemType TypeItem { get { return ConfigItemType.IncludeAlias; } }

        public IncludeAliasItem(string source, string original, string alias)
        {
            SourceFile = source;

            IncludeFileOriginal = original;

            IncludeFileAlias = alias;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as IncludeAliasItem;

            if (item == null)
            {
                return false;
            }

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // All three strings must match ordinally and case-sensitively; string.Equals on a null
            // SourceFile or include value throws NullReferenceException.
            return SourceFile.Equals(item.SourceFile)
                && IncludeFileOriginal.Equals(item.IncludeFileOriginal)
                && IncludeFileAlias.Equals(item.IncludeFileAlias);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // Writes ", " between fields. The pattern allows any whitespace around the commas, so
            // this form reads back to the same three values.
            return "//" + V_INCLUDE_ALIAS + " source: \"" + SourceFile + "\"" +
                       ", include-original: \"" + IncludeFileOriginal + "\"" +
                       ", include-alias: \"" + IncludeFileAlias + "\"";
        }
    }
}
