/*
 * Adds the owning Roslyn Project to an object creation annotation; every other value, including
 * the argument annotations, goes unchanged to the base constructor.
 */
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public class CSharpUserObjectCreationAnnotation : CSharpObjectCreationAnnotation
    {
        /// <summary>
        /// Assigned once in the constructor and never checked for null.
        /// </summary>
        public Project Project { get; private set; }
        public CSharpUserObjectCreationAnnotation
        (
            Project project,
            ObjectCreationFlags objectCreationFlags,
            string namespaceName,
            string className,
            params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations
        ) : base
        (
            objectCreationFlags,
            namespaceName,
            className,
            methodArgumentAnnotations
        )
        {
            Project = project;
        }
    }
}
