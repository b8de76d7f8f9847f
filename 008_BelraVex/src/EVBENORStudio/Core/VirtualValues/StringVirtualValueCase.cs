using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.CSharp.VirtualMachine.Annotation;
using BelraVex.ObmeRix.CSharp.VirtualMachine.Values;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum StringVirtualValueCase
    {
        /// <summary>
        /// Unknown is first, so default(StringVirtualValueCase) is Unknown.
        /// </summary>
        Unknown,
        Mixed,
        Lower,
        NeverLower,
        Upper,
        NeverUpper,
    }
}
