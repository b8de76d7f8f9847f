/*
 * Shared enums, constants and delegates for analysis stages, timeouts, preprocessors, compilers,
 * colour indexes, global commands and settings. Several enums give explicit numeric values. Code
 * that stores or casts these types depends on those numbers, so existing values must not change.
 */
using System;
using Microsoft.VisualStudio.VCProjectEngine;
using VCFile = Microsoft.VisualStudio.VCProjectEngine.VCFile;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Inside this namespace, this parameterless delegate takes precedence over System.Action
	/// during name lookup.
	/// </summary>
	public delegate void Action();

	/// <summary>
	/// Represents the stage of the analysis.
	/// </summary>
	public enum AnalysisStage
	{
		/// <summary>
		/// Intermodular analysis.
		/// </summary>
		Intermodular,

		/// <summary>
		/// Source code analysis
		/// </summary>
		Analysis
	}
	/// <summary>
	/// Values are seconds; 3600 is 60 minutes, and 999999 stands for no timeout.
	/// </summary>
	public enum AnalysisTimeout
	{
		No_timeout = 999999,
		After_60_minutes = 3600,
		After_30_minutes = 1800,
		After_10_minutes = 600,
	}

	/// <summary>
	/// The Description attributes supply display names; Undetermined and CLANG_CL have none.
	/// </summary>
	[Serializable]
	public enum CLMonitoringPreprocessor
	{
		Undetermined,
		[System.ComponentModel.Description("Visual C++")]
		CL,
		[System.ComponentModel.Description("GCC")]
		GCC,
		[System.ComponentModel.Description("Clang")]
		CLANG,
		CLANG_CL,
		[System.ComponentModel.Description("Keil MDK (ARM Compiler 5/6)")]
		KEIL5Arm,
		[System.ComponentModel.Description("IAR C/C++ Compiler for ARM")]
		IARArm,
		[System.ComponentModel.Description("TI ARM CGT - Compiler")]
		TiArmCGT,
		[System.ComponentModel.Description("GNU Arm Embedded Toolchain")]
		GCC_ARM,
		[System.ComponentModel.Description("MPLAB XC8 Compiler")]
		XC8,
		[System.ComponentModel.Description("Texas Instruments C6000")]
		C6000,
	}

	/// <summary>
	/// The numbers are explicit and do not follow declaration order: MergeRun is 3, while SecondRun
	/// is 4.
	/// </summary>
	public enum CppAnalysisRunMode
	{
		AnalysisCanceled = 0,
		Default = 1,
		FirstRun = 2,
		SecondRun = 4,
		MergeRun = 3
	}

	/// <summary>
	/// The numeric prefixes make the names sort in order as strings; OWASPCS reuses the prefix "2."
	/// that Optimization also has.
	/// </summary>
	public static class DetectableErrorsGroupNames
	{
		public const string Fails = "0. Fails";
		public const string GeneralAnalysis = "1. General Analysis";
		public const string Optimization = "2. Optimization";
		public const string _64Bit = "3. 64-bit";
		public const string CustomerSpecific = "4. Customers' Specific";
		public const string MISRA = "5. MISRA";
		public const string AUTOSAR = "6. AUTOSAR";
		public const string OWASPCPP = "7. OWASP";
		public const string OWASPCS = "2. OWASP";
	}

	public delegate void OnClosePageEventHandler(object sender, EventArgs e);

	public delegate void OnOpenPageEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Values start at 0 and then run sequentially, so each name's number is its position;
	/// ApplyColorTheme takes one of these indexes.
	/// </summary>
	public enum EVBENORColorIndexes
	{
		GridHeaderBackground = 0,
		GridHeaderText,
		GridBackground,
		GridText,
		GridTextSelected,
		GridLink,
		GridSelection,
		RetiredMessageText,
		ToolStripCheckedButtonBackground,
		ToolStripHoveredButtonBackground,
		ToolStripHoveredCheckedButtonBackground,
		ToolStripPressedButtonBackground,
		ToolStripPressedButtonText,
		ToolStripPressedButtonBorder,
		ToolStripUnPressedButtonText,
		ToolStripBackgroundGradientBegin,
		ToolStripBackgroundGradientMiddle,
		ToolStripBackgroundGradientEnd,
		ToolStripSeparatorHighlight,
		ToolStripSeparatorBackground,
		SearchFieldBackground,
		SearchFieldText,
		SearchFieldDefaultText,
		ToolWindowBackgroundCommon,
		PropertyGridBorder,
		PropertyGridTextBold,
		PropertyGridText,
		PropertyComboBoxBackground,
		PropertyComboBoxText,
		MenuBackgroundGradientBegin,
		MenuBackgroundGradientEnd,
		MenuSubmenuGlyph,
		MenuSeparatorBackground,
		MenuText,
		MenuMouseOverColorMain,
		MenuMouseOverColor1,
		MenuMouseOverColor2
	}

	public enum EVBENORStudioGLobalCommands
	{
		AnalyzerOutputNavigateToNext = 0,
		AnalyzerOutputNavigateToPrevious,
		AnalyzerOutputMarkSelectedMessagesAsFalseAlarms,
		AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages,
		AnalyzerOutputAddSelectedMessagesToSuppressFile,
		AnalyzerOutputRemoveSelectedMessagesFromSuppressFile,
		AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant
	}

		/// <summary>
		/// Unknown is -1 and the value 3 is skipped, so the values are not contiguous.
		/// </summary>
		public enum PreprocessorEnum
	{
		Unknown = - 1,
		VisualCPP = 0,
		Clang = 1,
		VisualCPPAfterClang = 2,
		MicrosoftClang = 4,
		gcc=5,
		keil5arm=6,
		iar_arm=7,
		ClangCL=8,
		ti_arm_cgt=9,
		c6000=10,
	}

	/// <summary>
	/// These share their first three numbers with PreprocessorEnum, so casting between the two
	/// types keeps those three names.
	/// </summary>
	public enum PreprocessorOptions
	{
		VisualCPP = 0,
		Clang = 1,
		VisualCPPAfterClang = 2,
	}

	public enum SaveModifiedLogStates
	{
		Ask_Always = 0,
		Yes = 1,
		No = 2
	}

	public enum TraceMode
	{
		Off = 0,
		Information = 1,
		Verbose = 2
	}
}
