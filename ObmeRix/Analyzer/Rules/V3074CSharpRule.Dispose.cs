using System.Linq;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public partial class V3074CSharpRule
    {
        /// <summary>
        /// Whether the type itself lists IDisposable among its interfaces, directly or through an
        /// interface it lists, so that its own Dispose implements it. A base class implementing
        /// IDisposable does not count.
        /// </summary>
        private static bool ImplementsDisposeDirectly(ITypeSymbol type)
        {
            return type.Interfaces.Any(iface => iface.FullName() == typeof(System.IDisposable).FullName
                || iface.AllInterfaces.Any(inner => inner.FullName() == typeof(System.IDisposable).FullName));
        }
    }
}
