/*
 * A serializable list of compilers whose Description attributes hold display names; Undetermined
 * is the zero default.
 */
using System;
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
	[Serializable]
	public enum CLMonitoringPreprocessor
	{
		Undetermined = 0,
		[Description("Visual C++")]
		CL = 1,
		[Description("GCC")]
		GCC = 2,
		[Description("QCC")]
		QCC = 3,
		[Description("Borland C++ (command line build only)")]
		BCC32 = 4,
		[Description("Clang")]
		CLANG = 5,
		/// <summary>
		/// From here on the values are implicit: CLANG_CL is 6 and KEIL5Arm is 7, so inserting a
		/// member above shifts every later number. CLANG_CL has no Description.
		/// </summary>
		CLANG_CL,
		[Description("Keil MDK (ARM Compiler 5/6)")]
		KEIL5Arm,
		[Description("IAR C/C++ Compiler for ARM")]
		IARArm,
		[Description("TI ARM CGT - Compiler")]
		TiArmCGT,
		[Description("TI C2000 CGT - Compiler")]
		TiC2000CGT,
		[Description("GNU Arm Embedded Toolchain")]
		GCC_ARM,
		[Description("MPLAB XC8 Compiler")]
		XC8,
		[Description("Texas Instruments C6000")]
		C6000
	}
}
