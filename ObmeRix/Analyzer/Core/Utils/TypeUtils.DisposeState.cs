using System.Linq;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class TypeUtils
    {
        /// <summary>
        /// The dispose state is followed for the objects of a class (not a struct, whose copies
        /// each stand alone) that implements System.IDisposable.
        /// </summary>
        public static bool IsClassForDisposeStateCheck(ITypeSymbol type) =>
            type is { TypeKind: TypeKind.Class }
            && type.AllInterfaces.Any(x => x.Name == "IDisposable" && x.ContainingNamespace?.ToString() == "System");
    }
}
