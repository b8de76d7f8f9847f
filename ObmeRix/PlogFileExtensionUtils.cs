/*
 * Builds, once in a static constructor, the log format extensions and the filter strings for save
 * and open file dialogs. Each extension is the Description attribute of a LogRenderType member.
 * Each filter item pairs a PlogFileType with a "label (*ext)|*ext" entry. If anything throws, the
 * error goes to Utility.ProcessInternalError and fields not yet assigned stay null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	public static class PlogFileExtensionUtils
	{
		/// <summary>
		/// One extension can appear under several tags, such as the XML extension under both
		/// RegularPlog and FilteredPlog.
		/// </summary>
		public enum PlogFileType
		{
			RegularPlog,
			FilteredPlog,
			PlainTextLog,
			CsvLog,
			HtmlLog,
			FullHtmlLog,
			UnparsedLog,
			JsonLog,
			FilteredJson
		}

		public static readonly string PlogExtension;
		public static readonly string PlainTextLogExtension;
		public static readonly string CsvLogExtension;
		public static readonly string HtmlLogExtension;
		public static readonly string JsonLogExtension;
		/// <summary>
		/// ".*" matches every file name, so the unparsed entry accepts any file.
		/// </summary>
		public static readonly string UnparsedLogExtension = ".*";
		/// <summary>
		/// Two patterns separated by ";", the second already starting with "*".
		/// </summary>
		public static readonly string UnrealEngineLogExtension = ".pvslog;*.PVS-Studio.log";
		public static readonly string AllPvsExtension;

		public static readonly ReadOnlyCollection<Tuple<PlogFileType, string>> PlogSaveFileDialogFilterItems;
		public static readonly string PlogSaveFileDialogFilter;

		public static readonly ReadOnlyCollection<Tuple<PlogFileType, string>> PlogOpenFileDialogFilterItems;
		public static readonly string PlogOpenFileDialogFilter;

		static PlogFileExtensionUtils()
		{
			try
			{
				// First() throws when the member has no Description, which sends the constructor
				// to its catch.
				PlogExtension = ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>( LogRenderType.Plog ).First().Description;
				PlainTextLogExtension = ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>( LogRenderType.Txt ).First().Description;
				CsvLogExtension = ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>( LogRenderType.Csv ).First().Description;
				HtmlLogExtension = ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>( LogRenderType.Html ).First().Description;
				JsonLogExtension = ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>( LogRenderType.JSON ).First().Description;

				PlogSaveFileDialogFilterItems = new ReadOnlyCollection<Tuple<PlogFileType, string>>( new List<Tuple<PlogFileType, string>>
				{
					new Tuple<PlogFileType, string>( PlogFileType.RegularPlog, string.Format( "XML log file (*{0})|*{0}", PlogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.FilteredPlog, string.Format( "Filtered XML log file (*{0})|*{0}", PlogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.PlainTextLog, string.Format( "Plain text log file (*{0})|*{0}", PlainTextLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.CsvLog, string.Format( "Excel CSV log file (*{0})|*{0}", CsvLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.HtmlLog, string.Format( "HTML log file (*{0})|*{0}", HtmlLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.JsonLog, string.Format( "JSON log file (*{0})|*{0}", JsonLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.FilteredJson, string.Format( "Filtered JSON log file (*{0})|*{0}", JsonLogExtension ) )
				} );

				// Aggregate joins the entries with "|". Items "A|*.a" and "B|*.b" give
				// "A|*.a|B|*.b", the alternating label and pattern list file dialogs expect.
				PlogSaveFileDialogFilter = PlogSaveFileDialogFilterItems.Select( item => item.Item2 ).Aggregate( ( accumulated, next ) => accumulated + "|" + next );

				// With extensions .x and .j this gives ".x;*.j;*" followed by the
				// UnrealEngineLogExtension patterns. The leading "*" comes from the "*{0}" format
				// below.
				AllPvsExtension = PlogExtension + $";*{JsonLogExtension};*{UnrealEngineLogExtension}";

				PlogOpenFileDialogFilterItems = new ReadOnlyCollection<Tuple<PlogFileType, string>>( new List<Tuple<PlogFileType, string>>
				{
					new Tuple<PlogFileType, string>( PlogFileType.FilteredPlog, string.Format( "All log file (*{0})|*{0}", AllPvsExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.RegularPlog, string.Format( "XML log file (*{0})|*{0}", PlogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.JsonLog, string.Format( "JSON log file (*{0})|*{0}", JsonLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.UnparsedLog, string.Format( "Unreal Engine log file (*{0})|*{0}", UnrealEngineLogExtension ) ),
					new Tuple<PlogFileType, string>( PlogFileType.UnparsedLog, string.Format( "Unparsed output (*{0})|*{0}", UnparsedLogExtension ) )
				} );

				PlogOpenFileDialogFilter = PlogOpenFileDialogFilterItems.Select( item => item.Item2 ).Aggregate( ( accumulated, next ) => accumulated + "|" + next );
			}
			catch( Exception exception )
			{
				Utility.ProcessInternalError( exception );
			}
		}
	}
}
