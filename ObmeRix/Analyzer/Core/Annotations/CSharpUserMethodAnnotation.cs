/*
 * Extends the C# method annotation with the Roslyn Project it comes from, forwarding return type,
 * flags, names and argument annotations unchanged to the base constructor.
 */
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public class CSharpUserMethodAnnotation : CSharpMethodAnnotation
    {
        /// <summary>
        /// Set only by the constructor; null is not rejected.
        /// </summary>
        public Project Project { get; private set; }
        public CSharpUserMethodAnnotation
        (
            Project project,
            CSharpMethodReturnTypeAnnotation returnType,
            MethodFlags methodAnnotationFlags,
            string namespaceName,
            string className,
            string methodName,
            params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations
        ) : base
        (
            returnType,
            methodAnnotationFlags,
            namespaceName,
            className,
            methodName,
            methodArgumentAnnotations
        )
        {
            Project = project;
        }
    }
}
