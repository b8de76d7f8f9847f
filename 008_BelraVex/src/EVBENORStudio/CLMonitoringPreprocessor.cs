/*
 * Lists compiler kinds with explicit codes from 0x0 to 0xA, where Undetermined is zero. Most
 * members carry a Description attribute that holds a readable name, and code that reads the
 * attribute can show that name.
 */
using System;
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    [Serializable]
    public enum CLMonitoringPreprocessor
    {
        Undetermined = 0x0,
        [Description("Visual C++")]
        CL = 0x1,
        [Description("GCC")]
        GCC = 0x2,
        [Description("Clang")]
        CLANG = 0x3,
        /// <summary>
        /// CLANG_CL has no Description, so an attribute lookup on it finds nothing.
        /// </summary>
        CLANG_CL = 0x4,
        [Description("Keil MDK (ARM Compiler 5/6)")]
        KEIL5Arm = 0x5,
        [Description("IAR C/C++ Compiler for ARM")]
        IARArm = 0x6,
        [Description("TI ARM CGT - Compiler")]
        TiArmCGT = 0x7,
        [Description("GNU Arm Embedded Toolchain")]
        GCC_ARM = 0x8,
        [Description("MPLAB XC8 Compiler")]
        XC8 = 0x9,
        [Description("Texas Instruments C6000")]
        C6000 = 0xA,
    }
}
