using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// The annotations a model matches calls against: the user annotations of its project (see
    /// SemanticModelCachesContainer.LoadUserAnnotations) first, then the library's.
    /// </summary>
    public sealed partial class SemanticModelAdapter
    {
        private IEnumerable<CSharpMethodAnnotation> MethodAnnotations =>
            _cachesContainer.UserMethodAnnotations.Concat(CSharpMethodAnnotationList.Methods);

        private IEnumerable<CSharpObjectCreationAnnotation> ObjectCreationAnnotations =>
            _cachesContainer.UserObjectCreationAnnotations.Concat(CSharpObjectCreationAnnotationList.ObjectCreations);

        private IEnumerable<CSharpPropertyAnnotation> PropertyAnnotations =>
            _cachesContainer.UserPropertyAnnotations.Concat(CSharpPropertyAnnotationList.Properties);

        /// <summary>
        /// The annotation of the call; without the user annotations, a user annotation found is
        /// passed over for the library's own one.
        /// </summary>
        public CSharpMethodAnnotation GetMethodAnnotation(InvocationExpressionSyntax node, bool withUserAnnotations)
        {
            var annotation = GetMethodAnnotation(node);
            if (withUserAnnotations || !(annotation is CSharpUserMethodAnnotation))
                return annotation;

            var methodSymbol = GetSymbol(node) as IMethodSymbol;
            return CSharpMethodAnnotationList.Methods.FirstOrDefault(method =>
                method.EqualsOwnerMethod(this, node) && method.EqualsSigantureMethod(this, node, methodSymbol));
        }

        /// <summary>
        /// The annotation of the creation (explicit or target-typed new), as GetMethodAnnotation.
        /// </summary>
        public CSharpObjectCreationAnnotation GetObjectCreationAnnotation(BaseObjectCreationExpressionSyntax node, bool withUserAnnotations)
        {
            var annotation = GetObjectCreationAnnotation(node as SyntaxNode);
            if (withUserAnnotations || !(annotation is CSharpUserObjectCreationAnnotation))
                return annotation;

            return CSharpObjectCreationAnnotationList.ObjectCreations.FirstOrDefault(objectCreation =>
                objectCreation.EqualsOwnerObjectCreation(this, node) && objectCreation.EqualsSigantureObjectCreation(this, node));
        }
    }
}
