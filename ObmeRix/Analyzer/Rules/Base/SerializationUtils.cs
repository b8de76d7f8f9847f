using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// Serialization utility.
    /// </summary>
    public static class SerializationUtils
    {
        /// <summary>
        /// Full attribute name [SerializableAttribute].
        /// </summary>
        public static readonly string SerializableAttributeName =
            typeof(SerializableAttribute).FullName;

        /// <summary>
        /// Full attribute name [NonSerializableAttribute].
        /// </summary>
        public static readonly string NonSerializedAttributeName =
            typeof(NonSerializedAttribute).FullName;

        /// <summary>
        /// Full interface name [IXmlSerializable].
        /// </summary>
        public static readonly string IXmlSerializableName =
            typeof(System.Xml.Serialization.IXmlSerializable).FullName;


        /// <summary>
        /// Full serialization info name.
        /// </summary>
        public static readonly string SerializationInfoName =
            typeof(System.Runtime.Serialization.SerializationInfo).FullName;

        /// <summary>
        /// Full streaming context name.
        /// </summary>
        public static readonly string StreamingContextName =
            typeof(System.Runtime.Serialization.StreamingContext).FullName;

        /// <summary>
        /// Primitive serialize type name.
        /// </summary>
        private static readonly HashSet<string> PrimitiveTypeNames =
                new HashSet<string>
                {
                    typeof(short).FullName,
                    typeof(int).FullName,
                    typeof(long).FullName,
                    typeof(ushort).FullName,
                    typeof(uint).FullName,
                    typeof(ulong).FullName,
                    typeof(float).FullName,
                    typeof(double).FullName,
                    typeof(decimal).FullName,
                    typeof(bool).FullName,
                    typeof(byte).FullName,
                    typeof(sbyte).FullName,
                    typeof(string).FullName
                };

        /// <summary>
        /// Indicates whether type is serializable (optional).
        /// </summary>
        /// <param name="typeSmb">Symbol for the type.</param>
        /// <returns>Is the type serializable?</returns>
        public static bool? IsSerializableType(ITypeSymbol typeSmb)
        {
            if (typeSmb == null)
            {
                return null;
            }

            // Don't process abstract class
            if (typeSmb.IsAbstract)
            {
                // Abstract types give null, not false, so callers treat them as unknown rather
                // than as a violation. This check runs before the TypeKind test, so an interface,
                // which is abstract, also returns null here.
                return null;
            }

            // Interfaces, enums, delegates and type parameters are treated as serializable
            if (typeSmb.TypeKind == TypeKind.Interface ||
                typeSmb.TypeKind == TypeKind.Enum ||
                typeSmb.TypeKind == TypeKind.Delegate ||
                typeSmb.TypeKind == TypeKind.TypeParameter)
            {
                return true;
            }

            // Type has marked serialization attribute
            if (IsMarkedAttribute(typeSmb, SerializableAttributeName))
            {
                // The attribute is searched only on this symbol's own attributes; a base type
                // marked [Serializable] does not make a derived type count.
                return true;
            }

            // All primitive types are serializable
            if (PrimitiveTypeNames.Contains(typeSmb.FullName()))
            {
                // Matched by full metadata name, so char, object and nested generics are not in
                // the set and fall through to the later checks.
                return true;
            }

            // Types with no declaring syntax come from metadata, so their serializability is
            // reported as unknown (null) rather than false; only types declared in source can
            // yield false.
            if (typeSmb.DeclaringSyntaxReferences.Length == 0)
            {
                return null;
            }

            return false;
        }

        /// <summary>
        /// Indicates whether type has the serialization attribute.
        /// </summary>
        /// <param name="smb">Symbol for the type.</param>
        /// <param name="attrFullName">Full name for the attribute.</param>
        /// <returns>Does the type has marked attribute?</returns>
        public static bool IsMarkedAttribute(ISymbol smb, string attrFullName)
        {
            // An attribute whose class cannot be resolved compares by whatever FullName() yields
            // for it, so an unresolved attribute never matches a real full name unless the names
            // coincide.
            return smb.GetAttributes().Any(attr => Equals(attr.AttributeClass.FullName(), attrFullName));
        }

        /// <summary>
        /// Gets the type declaration.
        /// </summary>
        /// <param name="smb">Symbol for the type.</param>
        /// <returns>Type declaration of the type.</returns>
        public static SyntaxNode GetNodeDeclaration(ISymbol smb)
        {
            if (smb == null)
            {
                return null;
            }

            // A partial type has several declaring references; only the first one is returned, so
            // attributes or members on other parts are not seen through this node.
            return (from reference in smb.DeclaringSyntaxReferences
                    select reference.GetSyntax()).FirstOrDefault();
        }

        /// <summary>
        /// Indicate the method is valid serialization constructor.
        /// </summary>
        /// <param name="ctorSmb">Constructor.</param>
        /// <returns>Does constructor have valid paramenters?</returns>
        public static bool IsSerializationConstructor(this IMethodSymbol ctorSmb)
        {
            // Full names are compared, so a user type named the same as SerializationInfo in
            // another namespace does not match.
            var paramList =
                ctorSmb.Parameters.Select(param => param.Type.FullName()).
                ToList();

            // Parameter order is not checked: (StreamingContext, SerializationInfo) is accepted as
            // well. Duplicates are rejected because both names must be present among exactly two.
            return paramList.Count == 2 &&
                    paramList.Contains(StreamingContextName) &&
                    paramList.Contains(SerializationInfoName);
        }

        /// <summary>
        /// Is the specified interface implemented.
        /// </summary>
        /// <param name="typeSmb">The type symbol.</param>
        /// <param name="interfaceFullName">Full name of the interface.</param>
        /// <param name="includeBaseInterfaces">if set to <c>true</c> search inheritance tree of interfaces.</param>
        /// <returns>Interface implementation?</returns>
        public static bool IsImplementInterface(ITypeSymbol typeSmb, string interfaceFullName, bool includeBaseInterfaces)
        {
            if (typeSmb == null)
            {
                return false;
            }

            // With includeBaseInterfaces false, only interfaces listed directly on this type are
            // checked, so one inherited through a base class or base interface is missed.
            var baseList = includeBaseInterfaces ?
                            typeSmb.AllInterfaces :
                            typeSmb.Interfaces;

            // The null-conditional keeps a null entry from throwing; Equals(null, name) is false
            // for any non-null name.
            return baseList.Any(p => Equals(p?.FullName(), interfaceFullName));
        }

        /// <summary>
        /// Determines whether the class implements the specified attribute.
        /// </summary>
        /// <param name="model">The semantic model adapter.</param>
        /// <param name="typeDecl">The type declaration.</param>
        /// <param name="attributeName">Full name of the attribute.</param>
        /// <returns>Has it implement the attribute?</returns>
        public static bool IsTypeDeclImplementAttribute(SemanticModelAdapter model, TypeDeclarationSyntax typeDecl, string attributeName)
        {
            // Only attributes written on this declaration are inspected; attributes on other
            // partial parts or on base types are ignored.
            return typeDecl.AttributeLists.Any(als =>
                als.Attributes.Any(ad =>
                    Equals(model.GetTypeSymbol(ad).FullName(), attributeName)));
        }
    }
}
