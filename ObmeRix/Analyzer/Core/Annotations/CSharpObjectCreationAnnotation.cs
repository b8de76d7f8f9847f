/*
 * Describes an annotated object creation or attribute: the created type's namespace and class,
 * argument annotations and ObjectCreationFlags. Matching runs in two steps:
 * EqualsOwnerObjectCreation compares the type the semantic model gives the whole node, and
 * EqualsSigantureObjectCreation dispatches on node kind to a walker that checks arguments in order
 * through the shared CheckArgument. Unlike method matching there is no return type, name,
 * IgnoreNext or method symbol; a Params annotation simply ends the walk.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public class CSharpObjectCreationAnnotation
    {
        private ObjectCreationFlags Annotation { get; }

        public List<CSharpMethodArgumentAnnotation> Arguments { get; }

        private string NamespaceName { get; } //namespace full name

        private string ClassName { get; } //for example DateTime

        internal bool TaintedDataSource => AreEqualFlags(ObjectCreationFlags.TaintedDataSource);

        public CSharpObjectCreationAnnotation(ObjectCreationFlags objectCreationFlags,
            string namespaceName,
            string className,
            params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            NamespaceName = namespaceName;
            ClassName = className;
            Annotation = objectCreationFlags;

            // Each annotation is re-created with its position; no flag is derived from the
            // arguments here.
            Arguments = new List<CSharpMethodArgumentAnnotation>(methodArgumentAnnotations.Length);

            for (var index = 0; index < methodArgumentAnnotations.Length; index++)
            {
                var methodArgumentAnnotation = methodArgumentAnnotations[index];
                Arguments.Add(new CSharpMethodArgumentAnnotation(index, methodArgumentAnnotation));
            }
        }

        //match by type
        public bool EqualsOwnerObjectCreation(
            SemanticModelAdapter model,
            SyntaxNode node)
        {
            // No annotated namespace or class means every node matches without resolving its type.
            if (NamespaceName != null || ClassName != null)
            { //if the presence of annotation for the class
                var type = model.GetTypeSymbol(node);
                if (type == null)
                    return false;

                if (AreEqualFlags(ObjectCreationFlags.NotLookToSubclass))
                {
                    if (NamespaceName != null && !NamespaceName.Equals(
                            type.ContainingNamespace
                            ?.GetCachedSymbolString()))
                        return false;
                    if (ClassName != null && !ClassName.Equals(type.Name))
                        return false;
                }
                else
                {
                    if (NamespaceName != null || ClassName != null)
                    {
                        if (!type.IsSubclassOf(model, NamespaceName, ClassName))
                            return false;
                    }
                }
            }
            return true;
        }

        //path by methods (in addition to OwnerObject)
        public bool EqualsSigantureObjectCreation(SemanticModelAdapter model, SyntaxNode node)
        {
            // ArgIndifferent is tested before the node kind, so it returns true even for node
            // kinds that would otherwise throw.
            if (AreEqualFlags(ObjectCreationFlags.ArgIndifferent))
                return true;

            if (node is BaseObjectCreationExpressionSyntax object_creation_expression_syntax)
            {
                return EqualsSigantureObjectCreation(model, object_creation_expression_syntax);
            }

            if (node is AttributeSyntax attribute_syntax)
            {
                return EqualsSigantureAttribute(model, attribute_syntax);
            }

            // Only object creations (explicit or target-typed) and attributes are supported; any
            // other node kind throws.
            throw new Exception();
        }

        private bool EqualsSigantureObjectCreation(SemanticModelAdapter model, BaseObjectCreationExpressionSyntax node)
        {
            int argIndex = 0;

            // With no argument list, as in new Foo { X = 1 }, the node matches only an annotation
            // that declares no arguments.
            if (node.ArgumentList == null)
                return Arguments.Count == 0;

            // Each non-Params annotation consumes exactly one argument, in order.
            for (var index = 0; index < node.ArgumentList.Arguments.Count; index++)
            {
                if (argIndex >= Arguments.Count)
                    return false;

                var argument = node.ArgumentList.Arguments[index];
                ExpressionSyntax expression = argument.Expression.SkipParenthesize();

                if (!CheckArgument(model, expression, argIndex))
                    return false;

                if (Arguments[argIndex].RefOrOut && !argument.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword) && !argument.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword))
                    return false;

                // A Params annotation accepts the rest unchecked: annotations (string, params
                // object) against new Foo("a", 1, 2) check "a" and 1, then break with argIndex 2,
                // so 2 is never examined and the result is true.
                if (Arguments[argIndex].Params)
                {
                    argIndex = Arguments.Count;
                    break;
                }
                else
                {
                    argIndex++;
                }
            }

            // Leftover annotations fail unless exactly one remains and it is Params; e.g. new
            // Foo() against (params object) matches.
            return (argIndex == Arguments.Count || (argIndex == Arguments.Count - 1 && Arguments[argIndex].Params));
        }

        private bool EqualsSigantureAttribute(SemanticModelAdapter model, AttributeSyntax node)
        {
            int argIndex = 0;

            if (node.ArgumentList == null)
                return Arguments.Count == 0;

            // Named attribute arguments such as Name = 1 are part of this list and are counted by
            // position like the others.
            for (var index = 0; index < node.ArgumentList.Arguments.Count; index++)
            {
                if (argIndex >= Arguments.Count)
                    return false;

                var argument = node.ArgumentList.Arguments[index];
                ExpressionSyntax expression = argument.Expression.SkipParenthesize();

                // There is no ref or out test here, since attribute arguments cannot carry those
                // keywords.
                if (!CheckArgument(model, expression, argIndex))
                    return false;

                if (Arguments[argIndex].Params)
                {
                    argIndex = Arguments.Count;
                    break;
                }
                else
                {
                    argIndex++;
                }
            }

            return (argIndex == Arguments.Count || (argIndex == Arguments.Count - 1 && Arguments[argIndex].Params));
        }

        private bool CheckArgument(SemanticModelAdapter model, ExpressionSyntax argument, int argumentsIndex)
        {
            // Exact rule: an unresolved argument type fails whenever a namespace or class is
            // annotated, since Equals(null) is false.
            if (Arguments[argumentsIndex].AreEqualFlags(ArgFlags.NotLookToSubclass))
            {
                var type = model.GetTypeSymbol(argument);
                if (Arguments[argumentsIndex].NamespaceName != null)
                {
                    if (!Arguments[argumentsIndex].NamespaceName.Equals(type?.ContainingNamespace?.GetCachedSymbolString()))
                        return false;
                }
                if (Arguments[argumentsIndex].ClassName != null)
                {
                    if (!Arguments[argumentsIndex].ClassName.Equals(type?.Name))
                        return false;
                }
            }
            else
            {
                if (Arguments[argumentsIndex].NamespaceName != null || Arguments[argumentsIndex].ClassName != null)
                {
                    var type = model.GetTypeSymbol(argument);

                    // Comparing the nullable result with false lets an argument whose type cannot
                    // be resolved pass; only a resolved type that IsSubclassOf rejects fails.
                    if (type?.IsSubclassOf(model, Arguments[argumentsIndex].NamespaceName, Arguments[argumentsIndex].ClassName) == false)
                        return false;
                }
            }
            return true;
        }


        //convenient way to check
        private bool AreEqualFlags(ObjectCreationFlags param)
            => ((Annotation & param) == param);
    }
}
