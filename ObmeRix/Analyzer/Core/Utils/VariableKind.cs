/*
 * Bit flags classifying where a variable comes from. Single bits combine freely, and Global and
 * Member are composite masks.
 */
using System;
using static BelraVex.ObmeRix.Analyzer.Core.EVBENORRulesConfig;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    [Flags]
    public enum VariableKind
    {
        None = 0,
        Unknown = 1,
        Error = 2,
        This = 4,
        Local = 8,
        Field = 16,
        Parameter = 32,
        FunctionReturnValue = 0x40,
        /// <summary>
        /// Global is 0x770 and Member is 0x790; they share Field and the three *Member bits
        /// (0x710), so FieldMember matches both masks.
        /// </summary>
        Global = 0x10 | 0x20 | 0x40 | 0x100 | 0x200 | 0x400,
        LocalMember = 0x80,
        FieldMember = 0x100,
        ParameterMember = 0x200,
        FunctionReturnValueMember = 0x400,
        Member = 0x10 | 0x80 | 0x100 | 0x200 | 0x400,
    }
}
