/*
 * Static helpers for the annotation sets that virtual values carry. They rebuild utilization
 * annotations with a new originating node, find and remove annotations by enum kind, and test
 * whether two annotation sets match. They also merge two values' annotations, where the single
 * TypeAnnotation each side may carry is combined by OR or AND and everything else is unioned.
 * IsConnectedWithParameter walks a value's Parent chain looking for a parameter origin. The only
 * shared state is three read-only arrays, built once when the type initializes.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static class AnnotationUtils
    {
        /// <summary>
        /// Filled once through reflection: every UtilizationEventType member whose field carries
        /// TaintAnalysisAnnotationAttribute.
        /// </summary>
        public static readonly UtilizationEventType[] SecurityUtilizationAnnotations =
            GetEnumMembersMarked<UtilizationEventType>(typeof(TaintAnalysisAnnotationAttribute));

        /// <summary>
        /// On an enum, GetFields returns the member fields and the instance value field. Only
        /// fields that carry the attribute directly (inherit is false) pass the filter, so
        /// GetValue(null) only runs on static members. If no member is marked, the result is an
        /// empty array.
        /// </summary>
        public static T[] GetEnumMembersMarked<T>(Type attrType) where T : Enum =>
            typeof(T).
                GetFields().
                Where((m) => m.GetCustomAttributes(attrType, false).Length > 0).
                Select(m => (T)m.GetValue(null))
                .ToArray();

        /// <summary>
        /// Only origin annotations of these kinds take part in AreAnnotationsEqual; any other
        /// origin kind is ignored there.
        /// </summary>
        private static readonly OriginType[] VulnerableAnnotationsOrigin = new OriginType[]
        {
            OriginType.WeakReferenceTarget,
            OriginType.DefaultNullValue,
            OriginType.AsCast,
            OriginType.TaintedObject
        };

        /// <summary>
        /// Only these utilization kinds are compared, and only when AreAnnotationsEqual is called
        /// with compareUtilization set.
        /// </summary>
        private static readonly UtilizationEventType[] VulnerableAnnotationsUtilization = new UtilizationEventType[]
        {
            UtilizationEventType.Dereference,
            UtilizationEventType.ComparedToZero,
            UtilizationEventType.Division
        };

        /// <summary>
        /// Whether a second equal annotation adds a new entry depends on the equality the
        /// collection uses.
        /// </summary>
        public static void AppendUtilizationEvent(ICollection<IVariableAnnotation> annotations, SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation)
        {
            IVariableAnnotation newAnnotation = UpdateUtilizationEvent(newOriginatingNode, oldAnnotation);
            annotations.Add(newAnnotation);
        }

        /// <summary>
        /// Keeps the kind, site and value at site of the old annotation and swaps in the new
        /// originating node. An AnnotatedArgumentAnnotation stays that subtype and keeps its
        /// ArgumentIndex; note its constructor takes the node first, while the base one takes the
        /// type first.
        /// </summary>
        public static VariableAnnotation<UtilizationEventType> UpdateUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation) =>
            oldAnnotation switch
            {
                AnnotatedArgumentAnnotation oldAnnotatedArgumentAnnotation => new AnnotatedArgumentAnnotation(newOriginatingNode,
                                                                                                               oldAnnotatedArgumentAnnotation.Type,
                                                                                                               oldAnnotatedArgumentAnnotation.Site,
                                                                                                               oldAnnotatedArgumentAnnotation.ValueAtSite,
                                                                                                               oldAnnotatedArgumentAnnotation.ArgumentIndex),
                _ => new VariableAnnotation<UtilizationEventType>(oldAnnotation.Type, newOriginatingNode, oldAnnotation.Site, oldAnnotation.ValueAtSite)
            };

        /// <summary>
        /// The `is` test also matches subclasses of VariableAnnotation&lt;T&gt;, such as
        /// AnnotatedArgumentAnnotation, when their Type equals the given member.
        /// </summary>
        public static void RemoveAnnotations<T>(this HashSet<IVariableAnnotation> annot, T type) where T : Enum =>
            annot.RemoveWhere((x) => x is VariableAnnotation<T> a && Equals(a.Type, type));

        /// <summary>
        /// A loose match rather than set equality, checked in both directions. Vulnerable origins
        /// must match by kind and by the same site object. Vulnerable utilizations match by kind
        /// alone, and only when asked for. XmlReaderState annotations need the same setting and the
        /// same originating node object. TypeAnnotations are compared only by count, and every
        /// other annotation is ignored. For example, DefaultNullValue at site S against
        /// DefaultNullValue at a different node object gives false.
        /// </summary>
        public static bool AreAnnotationsEqual(
            this HashSet<IVariableAnnotation> first, HashSet<IVariableAnnotation> second, bool compareUtilization = false)
        {
            // One direction only: each relevant annotation of the first set needs a partner in the
            // second; extra entries in the second are not noticed here.
            static bool AreAnnotationEqual(HashSet<IVariableAnnotation> firstAnnotations, HashSet<IVariableAnnotation> secondAnnotations, bool compareUtilization)
            {
                // A null first set has nothing to check and so passes; a null second set fails as
                // soon as the first has a relevant entry.
                if (firstAnnotations is not null)
                {
                    foreach (IVariableAnnotation annot in firstAnnotations)
                    {
                        switch (annot)
                        {
                            case VariableAnnotation<OriginType> originAnnotation when
                                VulnerableAnnotationsOrigin.Contains(originAnnotation.Type):
                                {
                                    bool isOriginFound = false;
                                    if (secondAnnotations is not null)
                                    {
                                        foreach (var foundAnnotation in secondAnnotations)
                                        {
                                            if (foundAnnotation is VariableAnnotation<OriginType> foundOriginAnnotation &&
                                                foundOriginAnnotation.Type == originAnnotation.Type &&
                                                ReferenceEquals(foundOriginAnnotation.Site, originAnnotation.Site))
                                            {
                                                isOriginFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isOriginFound)
                                        continue;

                                    // No partner with the same kind at the same site was found.
                                    return false;
                                }

                            // Unlike origins, the site is not compared, so a Dereference anywhere
                            // matches a Dereference anywhere else.
                            case VariableAnnotation<UtilizationEventType> utilezationAnnotation when
                                compareUtilization && VulnerableAnnotationsUtilization.Contains(utilezationAnnotation.Type):
                                {
                                    bool isUtilizationFound = false;
                                    if (secondAnnotations is not null)
                                    {
                                        foreach (var foundAnnotation in secondAnnotations)
                                        {
                                            if (foundAnnotation is VariableAnnotation<UtilizationEventType> foundUtilizationAnnotation &&
                                                foundUtilizationAnnotation.Type == utilezationAnnotation.Type)
                                            {
                                                isUtilizationFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isUtilizationFound)
                                        continue;

                                    return false;
                                }

                            case XmlReaderStateAnnotation xmlReaderStateAnnotation:
                                {
                                    bool isXmlReaderStateFound = false;
                                    if (secondAnnotations is not null)
                                    {
                                        foreach (var foundAnnotation in secondAnnotations)
                                        {
                                            if (foundAnnotation is XmlReaderStateAnnotation foundXmlReaderStateAnnotation &&
                                                xmlReaderStateAnnotation.Setting == foundXmlReaderStateAnnotation.Setting &&
                                                ReferenceEquals(xmlReaderStateAnnotation.OriginatingNode, foundXmlReaderStateAnnotation.OriginatingNode))
                                            {
                                                isXmlReaderStateFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isXmlReaderStateFound == false)
                                        return false;
                                    // This break leaves the switch, not the foreach, so the loop
                                    // goes on to the next annotation.
                                    break;
                                }
                        }
                    }
                }

                return true;
            }

            // Only the number of TypeAnnotations is counted; their contents are never compared.
            static int TypeAnnotationCount(HashSet<IVariableAnnotation> annotations)
            {
                int result = 0;
                if (annotations is not null)
                {
                    foreach (IVariableAnnotation annot in annotations)
                    {
                        if (annot is TypeAnnotation)
                            result++;
                    }
                }

                return result;
            }

            // Running the check both ways makes the relation symmetric for the kinds it looks at.
            if (AreAnnotationEqual(first, second, compareUtilization) == false)
                return false;

            if (AreAnnotationEqual(second, first, compareUtilization) == false)
                return false;

            // For example, one TypeAnnotation on one side and none on the other gives false even
            // when everything else matches.
            return TypeAnnotationCount(first) == TypeAnnotationCount(second);
        }

        /// <summary>
        /// TypeAnnotations are dropped entirely, and Union removes duplicates by the annotations'
        /// own equality.
        /// </summary>
        public static IEnumerable<IVariableAnnotation> MergeAnnotationsAndExcludeTypeAnnotation(this IVirtualValue first, IVirtualValue second)
        {
            return first.Annotations.Where(x => x is not TypeAnnotation)
                                    .Union(second.Annotations.Where(x => x is not TypeAnnotation));
        }

        /// <summary>
        /// The tuple picks the OR branch of MergeAnnotations.
        /// </summary>
        public static IEnumerable<IVariableAnnotation> MergeAnnotationsOr(this IVirtualValue first, IVirtualValue second)
        {
            return MergeAnnotations(first, second, logic: (true, false));
        }

        /// <summary>
        /// The tuple picks the AND branch of MergeAnnotations.
        /// </summary>
        public static IEnumerable<IVariableAnnotation> MergeAnnotationsAnd(this IVirtualValue first, IVirtualValue second)
        {
            return MergeAnnotations(first, second, logic: (false, true));
        }

        /// <summary>
        /// Each value may hold at most one TypeAnnotation, because Single throws when there are
        /// more.
        /// </summary>
        private static IEnumerable<IVariableAnnotation> MergeAnnotations(IVirtualValue first, IVirtualValue second,
                                                                                 (bool isOr, bool isAnd) logic)
        {
            IEnumerable<TypeAnnotation> firstTypeAnnots = first.Annotations.OfType<TypeAnnotation>();
            IEnumerable<TypeAnnotation> secondTypeAnnots = second.Annotations.OfType<TypeAnnotation>();

            IEnumerable<IVariableAnnotation> restAnnots = first.Annotations.Where(x => x is not TypeAnnotation)
                                                                           .Union(second.Annotations.Where(x => x is not TypeAnnotation));

            // With no type info on either side, the lazy union is returned as is; in the other
            // path the result is materialized into a list.
            if (firstTypeAnnots.Any() == false && secondTypeAnnots.Any() == false)
            {
                return restAnnots;
            }

            // When only one side has a TypeAnnotation, the missing side gets a
            // CopyWithDefaultValue of it. For example, first {T} and second {} give ta1 = T and
            // ta2 = T.CopyWithDefaultValue().
            TypeAnnotation ta1 = firstTypeAnnots.Any() ? firstTypeAnnots.Single() : secondTypeAnnots.Single().CopyWithDefaultValue();
            TypeAnnotation ta2 = secondTypeAnnots.Any() ? secondTypeAnnots.Single() : firstTypeAnnots.Single().CopyWithDefaultValue();

            // The OR or AND is applied to the result of ta1.Copy() rather than to ta1 itself.
            var copiedTypeAnnotaion = (TypeAnnotation)ta1.Copy();
            if (logic.isOr)
            {
                copiedTypeAnnotaion.AppendTypeOr(ta2);

            }
            else if (logic.isAnd)
            {
                copiedTypeAnnotaion.AppendTypeAnd(ta2);
            }

            // Exactly one combined TypeAnnotation is appended after the non-type annotations.
            return restAnnots.Append(copiedTypeAnnotaion).ToList();
        }

        /// <summary>
        /// Wraps the single annotation in an array for the value's set-based AppendAnnotations.
        /// </summary>
        public static void AppendAnnotations(this IVirtualValue value, IVariableAnnotation annotation) =>
            value.AppendAnnotations(new[] { annotation });

        /// <summary>
        /// Does the same as AppendAnnotations above.
        /// </summary>
        public static void AddVariableAnnotation(this IVirtualValue value, IVariableAnnotation annotation) =>
            value.AppendAnnotations(new[] { annotation });

        /// <summary>
        /// The annotations of the given kind the value carries, only those made at the site when
        /// a site is given.
        /// </summary>
        public static IEnumerable<VariableAnnotation<T>> FindAnnotations<T>(this IVirtualValue value, T type, SyntaxNode site = null) where T : Enum =>
            value.Annotations.OfType<VariableAnnotation<T>>()
                 .Where(annotation => Equals(annotation.Type, type) && (site is null || annotation.Site == site));

        /// <summary>
        /// Returns the first match in the value's enumeration order, or null if there is none.
        /// </summary>
        public static VariableAnnotation<T> FindAnnotation<T>(this IVirtualValue value, T type, SyntaxNode site = null) where T : Enum =>
            value.FindAnnotations(type, site).FirstOrDefault();

        /// <summary>
        /// Matches the kind at any site.
        /// </summary>
        public static bool ContainsAnnotation<T>(this IVirtualValue value, T type) where T : Enum =>
            value.FindAnnotations(type).Any();

        /// <summary>
        /// Matches the kind only at the given site.
        /// </summary>
        public static bool ContainsAnnotation<T>(this IVirtualValue value, T type, SyntaxNode site) where T : Enum =>
            value.FindAnnotations(type, site).Any();

        /// <summary>
        /// Whether the value, or a value it was made from (its parents), came from the parameter.
        /// </summary>
        public static bool IsConnectedWithParameter(this IVirtualValue value, SyntaxNode parameterNode)
        {
            // Checks the value itself first and then each ancestor, stopping at the first whose
            // Parameter origin has this node as its originating node.
            for (var current = value; current != null; current = current.Parent)
            {
                if (current.FindAnnotations(OriginType.Parameter).Any(annotation => annotation.OriginatingNode == parameterNode))
                    return true;
            }
            return false;
        }
    }
}
