using System;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class TypeUtils
    {
        /// <summary>
        /// Whether the method is the named method of the given .NET type (any overload, generic or
        /// reduced forms included): the containing type is matched by its metadata name.
        /// </summary>
        public static bool AreMethodsEqual(IMethodSymbol method, Type type, string methodName)
        {
            if (method == null || type == null || method.Name != methodName)
                return false;

            var definition = (method.ReducedFrom ?? method).ContainingType?.OriginalDefinition;
            if (definition == null)
                return false;

            var ns = definition.ContainingNamespace?.ToDisplayString();
            var fullName = string.IsNullOrEmpty(ns) || definition.ContainingNamespace.IsGlobalNamespace
                ? definition.MetadataName
                : ns + "." + definition.MetadataName;
            return fullName == type.FullName;
        }
    }
}
