/*
 * Holds integer command identifiers and a shared table from menu caption text to bitmap resources.
 * The identifiers are constants, so their values are copied into each caller at compile time, and
 * callers must be rebuilt after a value changes. The table is built once, before the class is
 * first used, and a repeated caption in its initializer would throw at that point. Lookups match
 * the caption exactly and case-sensitively, so the indexer throws KeyNotFoundException for any
 * text not listed, while TryGetValue returns false.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BelraVex.ObmeRix
{
	static class PkgCmdIDList
	{
		/// <summary>
		/// Every value in this class is distinct, so a switch over them has no overlapping cases.
		/// </summary>
		public const int cmdidCheckCurrentFile = 0x101;
		public const int cmdidCheckCurrentProject = 0x102;
		public const int cmdidCheckSolution = 0x103;

		/// <summary>
		/// Identifiers are grouped by purpose, not ordered by value; for example, 0x10C comes after
		/// 0x10D below, so check the whole list before choosing a new value.
		/// </summary>
		public const int cmdidCheckSolutionIntermodular = 0x10B;

		public const int cmdidCheckModifiedFiles = 0x10D;
		public const int cmdidCodeEditorCheckCurrentFile = 0x10C;

		public const int cmdidCheckSelectedItems = 0x136;

		public const int cmdidOptions = 0x104;
		public const int cmdidLoadLog = 0x105;
		public const int cmdidSaveLog = 0x106;
		public const int cmdidSaveCurrentLog = 0x107;
		public const int cmdidSaveHtmlLog = 0x108;
		public const int cmdidRegister = 0x109;
		public const int cmdidCheckOpenFiles = 0x10A;

		public const int cmdidShowDocumentationPdf = 0x123;
		public const int cmdidShowDocumentationHtml = 0x124;
		public const int cmdidAskSupport = 0x126;
		public const int cmdidTestGUI = 0x131;
		public const int cmdidCheckForUpdates = 0x132;
		public const int cmdidDefaults = 0x133;
		public const int cmdidErrorsDefaults = 0x129;
		public const int cmdidSaveConfig = 0x134;
		public const int cmdidLoadConfig = 0x135;
		public const int cmdidRetiredWizard = 0x1193;
		public const int cmdidGoToNextMsg = 0x127;
		public const int cmdidGoToPrevMsg = 0x128;
		public const int cmdidPVSOutputWindow = 0x130;
		public const int cmdidMarkMessageAsFalseAlarms = 0x148;
		public const int cmdidUnmarkMessageAsFalseAlarms = 0x149;
		public const int cmdidAddMessageToSuppress = 0x150;
		public const int cmdidRemoveMessageFromSuppress = 0x151;
		public const int cmdidMarkOrUnmarkMessagesAsImportant = 0x152;

		public const int cmdidOutputListHandling = 0x142;
		public const int cmdidAnalyzewithObmeRix = 0x145;
		public const int cmdidAnalyzewithObmeRixSln = 0x146;
		public const int cmdidAbout = 0x147;

		/// <summary>
		/// Submenu identifiers sit in the same list and are also distinct from every command value.
		/// </summary>
		public const int SubMenuIncrementalToggle = 0x1104;
		public const int cmdidEnableIncrementalToggle = 0x1196;
		public const int cmdidDisableIncrementalToggle = 0x1197;

		public const int cmdidRecentLogsListPlaceholder = 0x2000;
		public const int SubMenuOpenRecentLogs = 0x1105;

		public const int cmdidAnalyzeModifiedFilesOnSln = 0x201;
		public const int cmdidAnalyzeModifiedFilesOnProject = 0x202;

		//Icons
		public static readonly Dictionary<string, Bitmap> MenuIcons = new Dictionary<string, Bitmap>
		{
			{ "Check Current File", Resources.icoCheckCurrentFile },
			{ "Check Solution", Resources.icoCheckSolution },
			{ "Check Solution (Intermodular)", Resources.icoCheckSolutionIntermodular },
			{ "Suppress Messages", Resources.icoRetiredWizard },
			{ "Show PVS-Studio Output Window", Resources.icoOutputWindow },
			{ "Options", Resources.Icon_gear },
			{ "Current Project", Resources.icoCheckProject },
			{ "Selected item(s)", Resources.icoCheckSelectedItems },
			{ "Check Open File(s)", Resources.icoCheckOpenFiles },
			{ "Check Modified Files", Resources.icoCheckModifiedFiles },
			{ "Open Analysis Report", Resources.icoLoadLog },
			{ "Save Analysis Report", Resources.icoSaveCurrentLog },
			{ "Save Analysis Report As", Resources.icoSaveLog },
			{ "Save Filtered Report As HTML", Resources.icoSaveHtmlLog },
			{ "Open PVS-Studio Documentation (html, online)", Resources.icoShowDocumentationHtml },
			{ "Check for Updates", Resources.icoCheckForUpdates },
			{ "Enter Registration Information", Resources.icoKey },
		};
	}
}
