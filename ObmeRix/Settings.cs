/*
 * Defines the enumerations behind analyzer settings: timeouts in seconds, help language, message
 * depth levels, saving of modified logs, preprocessor and compiler kinds, analysis stages and
 * trace verbosity. Several enums pin explicit numbers, so stored or cast integer values always map
 * to the same members; the types hold no state or logic.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using R = BelraVex.ObmeRix.Resources;

namespace BelraVex.ObmeRix
{
	#region Enum definitions

	/// <summary>
	/// Values are seconds; 999999 stands for no timeout.
	/// </summary>
	public enum IncrementalAnalysisTimeout
	{
		/// <summary>
		/// Each value is minutes times 60; for example, 5 minutes gives 300.
		/// </summary>
		After_1_minute = 60,
		After_2_minutes = 120,
		After_5_minutes = 300,
		After_10_minutes = 600,
		No_timeout = 999999
	}

	/// <summary>
	/// Values are seconds; 999999 means no limit.
	/// </summary>
	public enum AnalysisTimeout
	{
		After_10_minutes = 600,
		After_30_minutes = 1800,
		After_60_minutes = 3600,
		No_timeout = 999999
	}

	public enum IntegratedHelpLanguage
	{
		English,
		Russian
	}

	public enum IncrementalDepthLevels
	{
		Preserve_Current_Levels = 0,
		Show_Level1_Only = 1,
		Show_Level1_and_Level2 = 2,
		Show_All_Levels = 3
	}

	public enum SaveModifiedLogStates
	{
		Ask_Always = 0,
		Yes = 1,
		No = 2
	}

	/// <summary>
	/// The numbers are explicit and 3 is skipped, so only the listed values are valid.
	/// </summary>
	public enum PreprocessorEnum
	{
		/// <summary>
		/// Unknown uses -1, so it cannot collide with any real preprocessor value, all of which are
		/// 0 or above.
		/// </summary>
		Unknown = -1,
		VisualCPP = 0,
		Clang = 1,
		VisualCPPAfterClang = 2,
		MicrosoftClang = 4,
        gcc = 5,
        keil5arm = 6,
        iar_arm = 7,
		ClangCL = 8,
		ti_arm_cgt = 9,
		c6000 = 10
    }

	[Serializable]
	public enum CLMonitoringPreprocessor
	{
		Undetermined = 0,
		/// <summary>
		/// Description attributes supply display names that can be read through reflection or
		/// TypeDescriptor; Undetermined and CLANG_CL carry none.
		/// </summary>
		[System.ComponentModel.Description("Visual C++")]
		CL = 1,
		[System.ComponentModel.Description("GCC")]
		GCC = 2,
		[System.ComponentModel.Description("Clang")]
		CLANG = 3,
		CLANG_CL = 4,
		[System.ComponentModel.Description("Keil MDK (ARM Compiler 5/6)")]
		KEIL5Arm = 5,
		[System.ComponentModel.Description("IAR C/C++ Compiler for ARM")]
		IARArm = 6,
		[System.ComponentModel.Description("TI ARM CGT - Compiler")]
		TiArmCGT = 7,
		[System.ComponentModel.Description("GNU Arm Embedded Toolchain")]
		GCC_ARM = 8,
		[System.ComponentModel.Description("MPLAB XC8 Compiler")]
		XC8 = 9,
		[System.ComponentModel.Description("Texas Instruments C6000")]
		C6000 = 10
	}

	public enum AnalysisStage
	{
		Intermodular,
		Analysis
	}


	/// <summary>
	/// The members take the implicit values 0, 1 and 2, the same numbers as the matching
	/// PreprocessorEnum members, so an int cast between the two enums agrees for these three.
	/// </summary>
	public enum PreprocessorOptions
	{
		VisualCPP,
		Clang,
		VisualCPPAfterClang
	}

	public enum TraceMode { Off, Information, Verbose}
	#endregion
}
