/*
 * Builds a static, process-wide list of method annotations that record declared side effects. The
 * static constructor creates the list and then calls Initialize, which registers entries through
 * the Add overloads. The AddReturn and AddArg helpers build the return-type and argument
 * annotations that are passed to Add. Every entry is appended through AddMethodAnnotation, which
 * first fills in implied flags.
 */
using System;
using System.Collections.Generic;


namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// Represents a collection of methods with declared side effects.
    /// </summary>
    internal static partial class CSharpMethodAnnotationList
    {
        /// <summary>
        /// Filled once during type initialization and exposed as a mutable list, with no copy.
        /// </summary>
        public static List<CSharpMethodAnnotation> Methods { get; }

        static CSharpMethodAnnotationList()
        {
            // The list must exist before Initialize runs, because each Add call appends to it.
            Methods = new List<CSharpMethodAnnotation>();
            Initialize();
        }
        
        /// <summary>
        /// The return annotation is derived from the flags. If UseReturn is set, a bare annotation
        /// with ReturnFlags.None and no type is created; otherwise it stays null.
        /// </summary>
        private static void Add(MethodFlags methodAnnotationFlags, string namespaceName, string className, string methodName, params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            CSharpMethodReturnTypeAnnotation methodReturnTypeAnnotation = null;
            if ((methodAnnotationFlags & MethodFlags.UseReturn) == MethodFlags.UseReturn)
            {
                methodReturnTypeAnnotation = AddReturn();
            }

            AddMethodAnnotation(methodReturnTypeAnnotation, methodAnnotationFlags, namespaceName, className, methodName, methodArgumentAnnotations);
        }

        /// <summary>
        /// Overload for callers that supply their own return annotation. UseReturn is not consulted
        /// here, so the annotation is stored exactly as given.
        /// </summary>
        private static void Add(CSharpMethodReturnTypeAnnotation methodReturnTypeAnnotation, MethodFlags methodAnnotationFlags, string namespaceName, string className, string methodName, params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            AddMethodAnnotation(methodReturnTypeAnnotation, methodAnnotationFlags, namespaceName, className, methodName, methodArgumentAnnotations);
        }

        private static void AddMethodAnnotation(CSharpMethodReturnTypeAnnotation methodReturnTypeAnnotation, MethodFlags methodAnnotationFlags, string namespaceName, string className, string methodName, CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            // Reentrant implies immutable state. For example, passing IsReentrant alone is stored
            // as IsReentrant plus IsImmutableState.
            if ((methodAnnotationFlags & MethodFlags.IsReentrant) == MethodFlags.IsReentrant)
            {
                methodAnnotationFlags |= MethodFlags.IsImmutableState;
            }

            // The converse rule: state that is not immutable implies not reentrant. The test
            // compares the whole mask, so every bit of the flag must be set.
            if ((methodAnnotationFlags & MethodFlags.IsNotImmutableState) == MethodFlags.IsNotImmutableState)
            {
                methodAnnotationFlags |= MethodFlags.IsNotReentrant;
            }

            Methods.Add(new CSharpMethodAnnotation(methodReturnTypeAnnotation, methodAnnotationFlags, namespaceName, className, methodName, methodArgumentAnnotations));
        }

        private static CSharpMethodReturnTypeAnnotation AddReturn(ReturnFlags annotation = ReturnFlags.None)
        {
            return new CSharpMethodReturnTypeAnnotation(annotation, null, null, null);
        }

        private static CSharpMethodReturnTypeAnnotation AddReturn(Type type)
        {
            // A null type yields null namespace and class names rather than throwing.
            return new CSharpMethodReturnTypeAnnotation(ReturnFlags.None, type?.Namespace, type?.Name, null);
        }

        private static CSharpMethodReturnTypeAnnotation AddReturn(Type type, long minValue, bool minValuePrecision = false)
        {
            // Records a minimum-value pair. For example, AddReturn(typeof(int), 0) stores (0,
            // false).
            return new CSharpMethodReturnTypeAnnotation(ReturnFlags.None, type?.Namespace, type?.Name, new Tuple<long, bool>(minValue, minValuePrecision));
        }

        private static CSharpMethodReturnTypeAnnotation AddReturn(ReturnFlags annotation, Type type)
        {
            return new CSharpMethodReturnTypeAnnotation(annotation, type?.Namespace, type?.Name, null);
        }

        private static CSharpMethodReturnTypeAnnotation AddReturn(ReturnFlags annotation, string namespaceName, string className)
        {
            return new CSharpMethodReturnTypeAnnotation(annotation, namespaceName, className, null);
        }

        private static CSharpMethodArgumentAnnotation AddArg(ArgFlags annotation, int mutualExcludeGroup = -1)
        {
            // The group defaults to -1 when no mutual-exclusion group is given.
            return new CSharpMethodArgumentAnnotation(annotation, null, null, mutualExcludeGroup);
        }

        private static CSharpMethodArgumentAnnotation IgnoreNextArgs()
        {
            return new CSharpMethodArgumentAnnotation(ArgFlags.IgnoreNext, null, null, -1);
        }

        private static CSharpMethodArgumentAnnotation AddArg(ArgFlags annotation, Type type, int mutualExcludeGroup = -1)
        {
            // Unlike the AddReturn helpers, this dereferences type directly, so the caller must
            // pass a non-null type.
            return new CSharpMethodArgumentAnnotation(annotation, type.Namespace, type.Name, mutualExcludeGroup);
        }

        private static CSharpMethodArgumentAnnotation AddArg(ArgFlags annotation, string namespaceName, string className, int indexGroup = -1)
        {
            // indexGroup fills the same constructor slot that the other overloads use for
            // mutualExcludeGroup.
            return new CSharpMethodArgumentAnnotation(annotation, namespaceName, className, indexGroup);
        }
    }
}
