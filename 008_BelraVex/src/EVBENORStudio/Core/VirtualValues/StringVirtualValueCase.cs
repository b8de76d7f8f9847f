using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.EVBENORStudio.CSharp.VirtualMachine.Annotation;
using BelraVex.EVBENORStudio.CSharp.VirtualMachine.Values;

namespace BelraVex.EVBENORStudio.Core.VirtualValues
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
