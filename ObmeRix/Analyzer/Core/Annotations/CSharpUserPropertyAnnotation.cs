/*
 * Extends the property annotation with the Roslyn Project it belongs to, and forwards the type,
 * flags and names to the base constructor.
 */
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// A property annotation from a user file, tied to its Roslyn project.
    /// </summary>
    public class CSharpUserPropertyAnnotation : CSharpPropertyAnnotation
    {
        /// <summary>
        /// Set only by the constructor. The private setter keeps it fixed for code outside this
        /// class.
        /// </summary>
        public Project Project { get; private set; }
        /// <summary>
        /// The base constructor's last two arguments are always null here, so a user property
        /// annotation never supplies them.
        /// </summary>
        public CSharpUserPropertyAnnotation
        (
            Project project,
            CSharpPropertyTypeAnnotation typeProperty,
            PropertyFlags annotation,
            string namespaceName,
            string className,
            string propertyName
        ) : base
        (
            typeProperty,
            annotation,
            namespaceName,
            className,
            propertyName,
            null,
            null
        )
        {
            Project = project;
        }
    }
}
