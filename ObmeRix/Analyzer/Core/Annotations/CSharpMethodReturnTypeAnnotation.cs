/*
 * Holds the return-type part of a method annotation: a target namespace and class, a flag set and
 * an optional minimum-value pair, all fixed at construction. CSharpMethodAnnotation reads the
 * names, IsVoid and NotLookToSubclass when matching a call's return type.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public class CSharpMethodReturnTypeAnnotation
    {
        private ReturnFlags Annotation { get; }

        public string NamespaceName { get; } //for example System

        public string ClassName { get; } //for example DateTime
        /// <summary>
        /// Optional; null unless given, and stored as passed.
        /// </summary>
        public Tuple<long, bool> MinValue { get; }

        public bool IsVoid => AreEqualFlags(ReturnFlags.IsVoid); //return void or not
        public bool IsNotNull => AreEqualFlags(ReturnFlags.NotNull);
        public bool IsCanReturnDefaultNullValue => AreEqualFlags(ReturnFlags.CanReturnDefaultNullValue);
        internal bool ObjectDependentTaintedStatus => AreEqualFlags(ReturnFlags.ObjectDependentTaintedStatus);
        internal bool TaintedDataSource => AreEqualFlags(ReturnFlags.TaintedDataSource);
        internal bool ArgsDependentTaintStatus => AreEqualFlags(ReturnFlags.ArgsDependentTaintStatus);

        internal bool MayContainSensitiveData => AreEqualFlags(ReturnFlags.MayContainSensitiveData);

        public CSharpMethodReturnTypeAnnotation(
            ReturnFlags annotation,
            string namespaceName,
            string className,
            Tuple<long, bool> minValue = null)
        {
            Annotation = annotation;
            NamespaceName = namespaceName;
            ClassName = className;
            MinValue = minValue;
        }

        //convenient way to check
        public bool AreEqualFlags(ReturnFlags param) => ((Annotation & param) == param);
    }
}
