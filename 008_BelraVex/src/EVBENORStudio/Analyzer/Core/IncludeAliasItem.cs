/*
 * Records one include alias directive: for a given source file, the original include name and the
 * alias that stands for it. Named regex groups supply the three values, and Dump writes them back
 * in the same layout.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class IncludeAliasItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.IncludeAlias;

		public string SourceFile { get; }
		public string IncludeFileOriginal { get; }
		public string IncludeFileAlias { get; }

		public static readonly string ItemName = "//V_INCLUDE_ALIAS";
		private const string V_INCLUDE_ALIAS = "V_INCLUDE_ALIAS";

		/// <summary>
		/// The fields must come in the order source, include-original, include-alias, each in
		/// double quotes that cannot contain a quote, and any text after the last quote is ignored.
		/// For example: //V_INCLUDE_ALIAS source: "a.cpp", include-original: "x.h", include-alias:
		/// "y.h".
		/// </summary>
		public const string RegexPattern
			= @"^//V_INCLUDE_ALIAS\s+source:\s*""(?<source>[^""]*)""\s*,\s*include-original:\s*""(?<includeOriginal>[^""]*)""\s*,\s*include-alias:\s*""(?<includeAlias>[^""]*)"".*$";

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
			if (!(obj is IncludeAliasItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| (SourceFile.Equals(otherItem.SourceFile)
					&& IncludeFileOriginal.Equals(otherItem.IncludeFileOriginal)
					&& IncludeFileAlias.Equals(otherItem.IncludeFileAlias));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Dump()
		{
			return "//V_INCLUDE_ALIAS source: \"" + SourceFile + "\", include-original: \"" + IncludeFileOriginal + "\", include-alias: \"" + IncludeFileAlias + "\"";
		}

	}
}
