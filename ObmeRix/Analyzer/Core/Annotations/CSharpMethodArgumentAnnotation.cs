/*
 * Holds what is known about one parameter of an annotated method or constructor: a set of
 * ArgFlags, an optional namespace and class name to match, a position and a mutual-exclusion
 * group. Every boolean property is a view over the private flag set through AreEqualFlags.
 * CSharpMethodAnnotation and CSharpObjectCreationAnnotation copy each instance they are given
 * through the copy constructor with its index in their argument list, and their matchers read the
 * names, RefOrOut, Params and the NotLookToSubclass and IgnoreNext flags.
 */
namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// Describes one parameter of an annotated method or constructor; a null namespace or class
    /// name matches any type.
    /// </summary>
    public class CSharpMethodArgumentAnnotation
    {
        /// <summary>
        /// Any combination of ArgFlags, tested as a mask, so a query for a multi-bit value is true
        /// only when all of its bits are set. The copy constructor reads it straight from the other
        /// instance, which private access within the same class allows.
        /// </summary>
        private ArgFlags Annotation { get; }

        /// <summary>
        /// Compared with case-sensitive ordinal Equals against the matched type's namespace string
        /// when NotLookToSubclass is set, and handed to IsSubclassOf otherwise.
        /// </summary>
        public string NamespaceName { get; } //for example System

        /// <summary>
        /// In the exact-match branch this is compared with ITypeSymbol.Name, the simple name, so
        /// DateTime can match but System.DateTime never does.
        /// </summary>
        public string ClassName { get; } //for example DateTime

        /// <summary>
        /// Stays -1 on annotations built by callers; owners re-create them through the copy
        /// constructor with their real position.
        /// </summary>
        public int ArgumentIndex { get; }

        public bool Skip => AreEqualFlags(ArgFlags.Skip); //go on or not

        /// <summary>
        /// Defaults to -1 when no group is given.
        /// </summary>
        public int MutualExcludeGroup { get; }

        public bool Index => AreEqualFlags(ArgFlags.Index);

        public bool Regex => AreEqualFlags(ArgFlags.Regex);

        public bool Format => AreEqualFlags(ArgFlags.Format);

        /// <summary>
        /// Both matchers stop comparing at a Params annotation, and a call that supplies nothing
        /// for a trailing Params annotation is still accepted.
        /// </summary>
        public bool Params => AreEqualFlags(ArgFlags.Params);

        public bool NotNull => AreEqualFlags(ArgFlags.NotNull);

        /// <summary>
        /// The invocation matcher needs a ref or out keyword at the call site, so an argument
        /// passed with in fails there, while the member access matcher only rejects RefKind.None
        /// and so accepts an in parameter.
        /// </summary>
        public bool RefOrOut => AreEqualFlags(ArgFlags.RefOrOut);

        public bool FilePath => AreEqualFlags(ArgFlags.FilePath);
        public bool Positive => AreEqualFlags(ArgFlags.Positive);

        /// <summary>
        /// These internal flags are read exactly like the public ones; only their visibility
        /// outside the assembly differs.
        /// </summary>
        internal bool SqlInjectionTarget => AreEqualFlags(ArgFlags.SqlInjectionTarget);
        internal bool XssInjectionTarget => AreEqualFlags(ArgFlags.XSSInjectionTarget);
        internal bool CommandInjectionTarget => AreEqualFlags(ArgFlags.CommandInjectionTarget);
        internal bool InsecureDeserializationTarget => AreEqualFlags(ArgFlags.InsecureDeserializationTarget);
        internal bool ObjectInfector => AreEqualFlags(ArgFlags.ObjectInfector);
        internal bool SQLITaintValidation => AreEqualFlags(ArgFlags.SQLIValidation);
        internal bool PathTraversalValidation => AreEqualFlags(ArgFlags.PathTraversalValidation);
        internal bool SSRFValidation => AreEqualFlags(ArgFlags.SSRFValidation);
        internal bool LDAPTaintValidation => AreEqualFlags(ArgFlags.LDAPIValidation);
        internal bool UnspecifiedValidation => AreEqualFlags(ArgFlags.UnspecifiedValidation);
        internal bool XSSITaintValidation => AreEqualFlags(ArgFlags.XSSIValidation);
        internal bool OpenRedirectValidation => AreEqualFlags(ArgFlags.OpenRedirectValidation);
        internal bool ConfigurationAttackValidation => AreEqualFlags(ArgFlags.ConfigurationAttackValidation);
        internal bool ReturnValueInfector => AreEqualFlags(ArgFlags.ReturnValueInfector);
        internal bool ObjectCreationInfector => AreEqualFlags(ArgFlags.ObjectCreationInfector);
        internal bool TaintStateDependsOnObject => AreEqualFlags(ArgFlags.TaintStateDependsOnObject);
        internal bool PathTraversalTarget => AreEqualFlags(ArgFlags.PathTraversalTarget);
        internal bool WeakTLSTarget => AreEqualFlags(ArgFlags.WeakTLSTarget);
        internal bool XMLSourceToParse => AreEqualFlags(ArgFlags.XMLSourceToParse);
        internal bool TransferXmlSettingsToReturnValue => AreEqualFlags(ArgFlags.TransferXmlSettingsToReturnValue);
        internal bool SSRFTarget => AreEqualFlags(ArgFlags.SSRFTarget);
        internal bool MessageForLog => AreEqualFlags(ArgFlags.MessageForLog);
        internal bool LDAPITarget => AreEqualFlags(ArgFlags.LDAPITarget);
        internal bool ExposesSensitiveData => AreEqualFlags(ArgFlags.ExposesSensitiveData);
        internal bool XPathInjectionTarget => AreEqualFlags(ArgFlags.XPathInjectionTarget);
        internal bool OpenRedirectTarget => AreEqualFlags(ArgFlags.OpenRedirectTarget);
        internal bool ConfigurationAttackTarget => AreEqualFlags(ArgFlags.ConfigurationAttackTarget);
        internal bool CookieInjectionTarget => AreEqualFlags(ArgFlags.CookieInjectionTarget);
        internal bool TargetObjectForSnapshot => AreEqualFlags(ArgFlags.TargetObjectForSnapshot);
        internal bool ReDoSTarget => AreEqualFlags(ArgFlags.ReDoSTarget);
        internal bool NoSQLInjectionTarget => AreEqualFlags(ArgFlags.NoSQLInjectionTarget);
        internal bool ZipSlipTarget => AreEqualFlags(ArgFlags.ZipSlipTarget);
        public bool TargetCollection => AreEqualFlags(ArgFlags.TargetCollection);
        public bool ShouldBeLessThanCollectionCount => AreEqualFlags(ArgFlags.ShouldBeLessThanCollectionCount);
        public bool ShouldBeLessThanOrEqualCollectionCount => AreEqualFlags(ArgFlags.ShouldBeLessThanOrEqualCollectionCount);
        public bool WorkingSectionSize => AreEqualFlags(ArgFlags.WorkingSectionSize);
        public bool PossibleResourceLeak => AreEqualFlags(ArgFlags.PossibleResourceLeak);

        /// <summary>
        /// Copies flags, names and group from an existing annotation and only sets the position, so
        /// one template can serve many owners.
        /// </summary>
        public CSharpMethodArgumentAnnotation(int argumentIndex, CSharpMethodArgumentAnnotation annotation)
        : this(annotation.Annotation, annotation.NamespaceName, annotation.ClassName, annotation.MutualExcludeGroup)
        {
            // Runs after the chained constructor has set -1, so the copy gets the given position
            // while the source keeps its own.
            ArgumentIndex = argumentIndex;
        }

        /// <summary>
        /// The annotation of the parameter at the given position (as the user annotations build it).
        /// </summary>
        public CSharpMethodArgumentAnnotation(int argumentIndex, ArgFlags annotation, string namespaceName, string className)
        : this(annotation, namespaceName, className)
        {
            // Also overwrites the -1, but no group can be passed here, so MutualExcludeGroup stays
            // -1.
            ArgumentIndex = argumentIndex;
        }

        /// <summary>
        /// Every other constructor chains here, and only this one assigns the flags, names and
        /// group.
        /// </summary>
        public CSharpMethodArgumentAnnotation(ArgFlags annotation,
            string namespaceName,
            string className,
            int mutualExcludeGroup = -1)
        {
            ArgumentIndex = -1;
            Annotation = annotation;
            NamespaceName = namespaceName;
            ClassName = className;
            MutualExcludeGroup = mutualExcludeGroup;
        }

		//convenient way to check
        public bool AreEqualFlags(ArgFlags param)
            => ((Annotation & param) == param);
    }
}
