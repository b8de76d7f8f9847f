/*
 * What is known about the letter case of a string value; Unknown is the first member and the
 * default.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum StringVirtualValueCase
    {
        Unknown,
        Mixed,
        Lower,
        NeverLower,
        Upper,
        NeverUpper,
    }
}
