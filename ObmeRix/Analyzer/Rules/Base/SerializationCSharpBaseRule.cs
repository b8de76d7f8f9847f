/*
 * Provides member-selection helpers for serialization checks: instance constructors, instance
 * fields lacking the non-serialized attribute, and instance properties whose accessors have no
 * block body. It also provides a base rule that derived rules use to test whether a declared type
 * implements ISerializable. TryGetBaseInfo must run first, because it fills the shared type
 * symbol, member list and level that ImplementISerializable reads. Config must be set before
 * ImplementISerializable is called. That call can copy the IncludeBaseTypes flag from config,
 * which then also affects IsTypeDeclImplementISerializable.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis.CSharp;
using System;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base {
    public static class SerializationMembersUtils {
        /// <summary>
        /// These full names are compared as strings against FullName() results rather than by
        /// symbol identity.
        /// </summary>
        public readonly static string ISerializableName = typeof(System.Runtime.Serialization.ISerializable).FullName;
        public readonly static string ObjectName = typeof(System.Object).FullName;

        /// <summary>
        /// MethodKind.Constructor excludes static constructors, so only instance constructors are
        /// returned.
        /// </summary>
        public static List<IMethodSymbol> GetCtors(List<ISymbol> typeMembers) {
            return typeMembers
                .OfType<IMethodSymbol>()
                .Where(ms => ms.MethodKind == MethodKind.Constructor)
                .ToList();
        }

        /// <summary>
        /// Fields are placed before properties in the result.
        /// </summary>
        public static List<ISymbol> GetSerializedMembers(IEnumerable<ISymbol> typeMembers) {
            List<ISymbol> serializedMembers = new List<ISymbol>();

            serializedMembers.AddRange(GetSerializedFields(typeMembers));
            serializedMembers.AddRange(GetSerializedProperties(typeMembers));

            return serializedMembers;
        }

        /// <summary>
        /// Fields carrying the attribute named by NonSerializedAttributeName are dropped.
        /// </summary>
        public static IEnumerable<IFieldSymbol> GetSerializedFields(IEnumerable<ISymbol> typeMembers) {
            return typeMembers
                .OfType<IFieldSymbol>()
                .Where((fieldSmb) => !fieldSmb.IsStatic && !fieldSmb.IsAbstract)
                .Where(fieldSmb => !SerializationUtils.IsMarkedAttribute(fieldSmb, SerializationUtils.NonSerializedAttributeName));
        }

        public static IEnumerable<IPropertySymbol> GetSerializedProperties(IEnumerable<ISymbol> typeMembers) {
            return typeMembers
                .OfType<IPropertySymbol>()
                .Where((propSmb) => !propSmb.IsStatic && !propSmb.IsAbstract)
                .Where((propSmb) => IsAutoImplementedProperty(propSmb) == true);
        }

        /// <summary>
        /// An empty list counts as accessible. Otherwise one public or internal constructor is
        /// enough, so private and protected constructors alone give false.
        /// </summary>
        public static bool AreImplementedPublicConstructors(SemanticModelAdapter model, List<IMethodSymbol> ctors) {
            if (ctors.Count == 0) {
                return true;
            }

            return ctors.Any(ctor => ctor.DeclaredAccessibility == Accessibility.Public ||
            ctor.DeclaredAccessibility == Accessibility.Internal);
        }

        /// <summary>
        /// A missing accessor, or a declaration that is not an accessor, counts as bodyless. Only
        /// block bodies are checked, so `get { return _x; }` makes this false.
        /// </summary>
        internal static bool? IsAutoImplementedProperty(this IPropertySymbol propSmb) {
            AccessorDeclarationSyntax getAccessorDecl = SerializationUtils.GetNodeDeclaration(propSmb.GetMethod) as AccessorDeclarationSyntax;
            AccessorDeclarationSyntax setAccessorDecl = SerializationUtils.GetNodeDeclaration(propSmb.SetMethod) as AccessorDeclarationSyntax;
            return getAccessorDecl?.Body == null && setAccessorDecl?.Body == null;
        }
    }

    public abstract class SerializationCSharpBaseRule : ISingleErrorCodeRule, IRule, IRuleInfo, IConfigurableRule {
        protected const uint defaultLevel = 1u;
        /// <summary>
        /// Starts as the level passed to TryGetBaseInfo. ImplementISerializable can raise it to 3.
        /// </summary>
        protected uint level;
        public uint Level => level;

        public abstract string ErrorCode { get; }
        public abstract uint CWEId { get; }
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// Once set to true, either here or from config, it is never read from config again and
        /// stays true.
        /// </summary>
        protected bool IncludeBaseTypes = false;
        public ImmutableDictionary<string, bool> Config { get; set; }
        public const string IncludeBaseTypesFlagName = "IncludeBaseTypes";

        protected ITypeSymbol typeSmb;
        protected List<ISymbol> typeMembers;

        /// <summary>
        /// The level is stored before the symbol lookup, so it is updated even when resolution
        /// fails and false is returned.
        /// </summary>
        public bool TryGetBaseInfo(SemanticModelAdapter model, TypeDeclarationSyntax node, uint ruleLevel = defaultLevel) {
            if (node == null) {
                return false;
            }

            level = ruleLevel;
            typeSmb = model.GetTypeSymbol(node);
            if (typeSmb == null) {
                return false;
            }

            // Declared members only; inherited members are not included.
            typeMembers = typeSmb.GetMembers().ToList();

            return true;
        }

        protected bool ImplementISerializable(bool viewAllHierarcy) {
            if (!IncludeBaseTypes && Config.ContainsKey(IncludeBaseTypesFlagName)) {
                IncludeBaseTypes = Config[IncludeBaseTypesFlagName];
            }

            // Interfaces lists only the type's direct interfaces, while AllInterfaces adds those
            // inherited from base types and other interfaces.
            var interfaceList = (viewAllHierarcy || IncludeBaseTypes) ? typeSmb.AllInterfaces : typeSmb.Interfaces;
            foreach (INamedTypeSymbol ntSmb in interfaceList) {
                if (Equals(ntSmb.FullName(), SerializationMembersUtils.ISerializableName)) {
                    // Detects severity 3 for inherited interface
                    if (IncludeBaseTypes) {
                        // Example: with `class A : ISerializable` and `class B : A`, checking B
                        // with IncludeBaseTypes finds ISerializable in AllInterfaces but not in
                        // B.Interfaces, so the level becomes 3. When only viewAllHierarcy is true,
                        // the level is left unchanged.
                        if (!typeSmb.Interfaces.Contains(ntSmb)) {
                            level = 3;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This works from syntax, so only types written in the base list are seen. A type that
        /// fails to resolve adds a null name, which never matches.
        /// </summary>
        protected bool IsTypeDeclImplementISerializable(SemanticModelAdapter model, TypeDeclarationSyntax node) {
            if (node.BaseList == null) {
                return false;
            }

            // extract interfaces of the declared type
            List<string> types = node.BaseList.Types
                .Select(bt => model.GetTypeSymbol(bt.Type)?.FullName())
                .ToList();

            // extract all interfaces of the declared type base types
            if (IncludeBaseTypes) {
                // Adds interfaces inherited by each listed base type; a base type that fails to
                // resolve here contributes no interfaces.
                types.AddRange(node.BaseList.Types.SelectMany(bt => model.GetTypeSymbol(bt.Type)?.AllInterfaces.Select(p => p.FullName()) ?? Enumerable.Empty<string>()).ToList());
            }

            // Example: `class C : Base, ISerializable` matches through its own list. `class C :
            // Base`, where Base implements ISerializable, matches only when IncludeBaseTypes is
            // true.
            return types.Contains(SerializationMembersUtils.ISerializableName);
        }
    }
}
