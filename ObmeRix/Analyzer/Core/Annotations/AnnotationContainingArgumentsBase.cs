/*
 * Abstract base for annotations that carry a namespace, a class name and an ordered list of
 * argument annotations. Subclasses supply a copy that swaps in a new argument list.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public abstract class AnnotationContainingArgumentsBase
    {
        public string NamespaceName { get; }
        public string ClassName { get;}
        public List<CSharpMethodArgumentAnnotation> Arguments { get; protected set; } 
        /// <summary>
        /// Passing no arguments yields an empty list; an explicit null array makes the List
        /// constructor throw.
        /// </summary>
        public AnnotationContainingArgumentsBase(string namespaceName, string className,
            params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            NamespaceName = namespaceName;
            ClassName = className;
            // The list is filled with the elements of the array.
            Arguments = new List<CSharpMethodArgumentAnnotation>(methodArgumentAnnotations);
        }

        public abstract AnnotationContainingArgumentsBase ShallowCopyWithNewArguments(IEnumerable<CSharpMethodArgumentAnnotation> argumentsAnnotation);
    }
}
