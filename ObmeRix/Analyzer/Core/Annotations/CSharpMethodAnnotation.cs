/*
 * Describes one annotated method (its owner namespace and class, name, return-type annotation,
 * argument annotations and a set of MethodFlags) and decides whether a Roslyn invocation or member
 * access refers to it. Matching runs in two steps: EqualsOwnerMethod checks the owner's type, then
 * EqualsSigantureMethod checks return type, name and arguments, both reading values set once in
 * the constructor. Each check returns false at the first mismatch and true when nothing in the
 * annotation constrains the node. The boolean properties expose single flags, each true only when
 * all bits of its flag are present in the stored value.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public class CSharpMethodAnnotation
    {
        public CSharpMethodReturnTypeAnnotation ReturnValue { get; }

        /// <summary>
        /// Combined flags; the constructor may add IsFormat to the value passed in, so this can
        /// differ from the caller's flags.
        /// </summary>
        private MethodFlags Annotation { get; }

        /// <summary>
        /// One entry per annotated parameter in declaration order, each rebuilt with its position;
        /// a Params entry stands for all remaining arguments and an IgnoreNext entry stops argument
        /// checking.
        /// </summary>
        public List<CSharpMethodArgumentAnnotation> Arguments { get; }

        public string NamespaceName { get; } //namespace, for example System

        public string ClassName { get; } //class name, for example DateTime

        public string MethodName { get; } //method name, for example set_Text

        public bool IsGetValueBeSureToUse => AreEqualFlags(MethodFlags.UseReturn); //do you need to use the value of return or not

        //function is format or not
        public bool IsFormat => AreEqualFlags(MethodFlags.IsFormat);

        //control can be transferred or not
        public bool IsControlNotReturned => AreEqualFlags(MethodFlags.ControlNotReturned);

        public bool IsReentrant => AreEqualFlags(MethodFlags.IsReentrant);

        public bool IsNotReentrant => AreEqualFlags(MethodFlags.IsNotReentrant);

        public bool IsImmutableState => AreEqualFlags(MethodFlags.IsImmutableState);

        public bool IsNotImmutableState => AreEqualFlags(MethodFlags.IsNotImmutableState);

        public bool IsThreadSync => AreEqualFlags(MethodFlags.ThreadSync);

        public bool Disposing => AreEqualFlags(MethodFlags.Disposing);

        public bool CanBeUsedAfterDispose => AreEqualFlags(MethodFlags.CanBeUsedAfterDispose);

        public bool IsReturnsInternal => AreEqualFlags(MethodFlags.IsReturnsInternal);

        public bool IsReturnsNewValue => AreEqualFlags(MethodFlags.IsReturnsNewValue);

        public bool IsExternalModification => AreEqualFlags(MethodFlags.IsExternalModification);

        public bool IsAssertTrue => AreEqualFlags(MethodFlags.IsAssertTrue);
        public bool IsAssertFalse => AreEqualFlags(MethodFlags.IsAssertFalse);
        public bool IsAssertNull => AreEqualFlags(MethodFlags.IsAssertNull);
        public bool IsAssertNotNull => AreEqualFlags(MethodFlags.IsAssertNotNull);
        public bool IsAssertFail => AreEqualFlags(MethodFlags.IsAssertFail);
        public bool IsHaltMethod => AreEqualFlags(MethodFlags.IsHaltMethod);
        public bool IsUnspecifiedValidation => AreEqualFlags(MethodFlags.IsUnspecifiedValidation);
        public bool CallerIsXMLParser => AreEqualFlags(MethodFlags.CallerIsXMLParser);
        public bool AddsDataToCaller => AreEqualFlags(MethodFlags.AddsDataToCaller);
        public bool CreatesInternalDataSnapshot => AreEqualFlags(MethodFlags.CreatesInternalDataSnapshot);
        public bool EmptyCollectionException => AreEqualFlags(MethodFlags.EmptyCollectionException);
        public bool DefferedCollectionProcessing => AreEqualFlags(MethodFlags.DefferedCollectionProcessing);
        public bool ImmediateCollectionProcessing => AreEqualFlags(MethodFlags.ImmediateCollectionProcessing);
        public bool FormForwardSection => AreEqualFlags(MethodFlags.FormForwardSection);
        public bool FormBackwardSection => AreEqualFlags(MethodFlags.FormBackwardSection);

        public CSharpMethodAnnotation(CSharpMethodReturnTypeAnnotation returnType,
            MethodFlags methodAnnotationFlags,
            string namespaceName,
            string className,
            string methodName,
            params CSharpMethodArgumentAnnotation[] methodArgumentAnnotations)
        {
            ReturnValue = returnType;
            NamespaceName = namespaceName;
            ClassName = className;
            MethodName = methodName;
            Annotation = methodAnnotationFlags;

            Arguments = new List<CSharpMethodArgumentAnnotation>(methodArgumentAnnotations.Length);

            for (var index = 0; index < methodArgumentAnnotations.Length; index++)
            {
                var methodArgumentAnnotation = methodArgumentAnnotations[index];
                // Any argument marked Format makes the whole method a format method, so IsFormat
                // becomes true even when the caller's flags omitted it.
                if (methodArgumentAnnotation.Format)
                    Annotation = Annotation | MethodFlags.IsFormat;

                // Wraps each annotation with its index, so Arguments holds new objects rather than
                // the elements of the caller's array.
                Arguments.Add(new CSharpMethodArgumentAnnotation(index, methodArgumentAnnotation));
            }
        }

        //match by type
        public bool EqualsOwnerMethod(
            SemanticModelAdapter model,
            InvocationExpressionSyntax node)
        {
            // With neither namespace nor class annotated, any owner matches, even one whose type
            // cannot be resolved, because the type is never looked up.
            if (NamespaceName != null || ClassName != null)
            { //if the presence of annotation for the class
                // An owner type that cannot be resolved matches no owner annotation.
                var type = node.GetOwnerTypeSymbol(model);
                if (type == null)
                    return false;
                // NotLookToSubclass demands an exact match: the containing namespace string and
                // the simple type name must equal the annotated parts, and a null annotated part
                // is not checked.
                if (AreEqualFlags(MethodFlags.NotLookToSubclass))
                {
                    if (type == null)
                        return false;
                    if (NamespaceName != null)
                    {
                        if (type.ContainingNamespace == null || !NamespaceName.Equals(type.ContainingNamespace.GetCachedSymbolString()))
                            return false;
                    }
                    if (ClassName != null && !ClassName.Equals(type.Name))
                        return false;
                }
                else
                {
                    if (NamespaceName != null || ClassName != null)
                    {
                        // Otherwise the decision is left to IsSubclassOf with the annotated
                        // namespace and class, either of which may be null.
                        if (!type.IsSubclassOf(model, NamespaceName, ClassName))
                            return false;
                    }
                }
            }
            return true;
        }

        //match by type
        public bool EqualsOwnerMethod(SemanticModelAdapter model, MemberAccessExpressionSyntax node)
        {
            if (NamespaceName != null || ClassName != null)
            { //if the presence of annotation for the class
                // Unlike the invocation overload, the owner type is the type of the expression
                // left of the dot; for s.Length it is the type of s.
                var type = model.GetTypeSymbol(node.Expression);
                if (type == null)
                    return false;
                if (AreEqualFlags(MethodFlags.NotLookToSubclass))
                {
                    // The namespace is read through ?., so a type without a containing namespace
                    // fails whenever a namespace is annotated.
                    if (NamespaceName != null && !NamespaceName.Equals(type.ContainingNamespace?.GetCachedSymbolString()))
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

        //path by methods (in addition to OwnerMethod)
        public bool EqualsSigantureMethod(SemanticModelAdapter model, InvocationExpressionSyntax node, IMethodSymbol methodSymbol)
        {
            // The return type is checked first, against the type the semantic model gives the
            // whole invocation, that is, the call's result type.
            if (!CheckReturnType(model, model.GetTypeSymbol(node)))
                return false;

            // The name comes from the called expression after stripping parentheses; without a
            // name token the call cannot match.
            SyntaxToken? methodToken = node.Expression.SkipParenthesize().GetTokenName();

            if (methodToken == null)
                return false;

            if(MethodName != null)
            {
                if (!MethodName.Equals(methodToken.Value.Value)) //for example set_Text
                    return false;
            }

            // ArgIndifferent skips every argument check once return type and name have matched.
            if (AreEqualFlags(MethodFlags.ArgIndifferent))
                return true;

            // argIndex walks the annotations and index walks the call's arguments; the for
            // increment steps both, so a continue below also advances both.
            int argIndex = 0;
            for (var index = 0; index < node.ArgumentList.Arguments.Count; argIndex++, index++)
            {
                if (argIndex >= Arguments.Count)
                    return false;
                // Reaching an IgnoreNext annotation accepts the call without inspecting this or
                // any later argument.
                if (Arguments[argIndex].AreEqualFlags(ArgFlags.IgnoreNext))
                    return true;

                var argument = node.ArgumentList.Arguments[index];
                ExpressionSyntax expression = argument.Expression.SkipParenthesize();

                // Exact rule: an argument whose type cannot be resolved fails, and each annotated
                // part must equal the argument type's namespace string or simple name.
                if (Arguments[argIndex].AreEqualFlags(ArgFlags.NotLookToSubclass))
                {
                    var type = model.GetTypeSymbol(expression);
                    if (type == null)
                        return false;
                    if (Arguments[argIndex].NamespaceName != null)
                    {
                        if (!Arguments[argIndex].NamespaceName.Equals(type.ContainingNamespace?.GetCachedSymbolString()))
                            return false;
                    }
                    if (Arguments[argIndex].ClassName != null)
                    {
                        if (!Arguments[argIndex].ClassName.Equals(type.Name))
                            return false;
                    }
                }
                else
                {
                    if (Arguments[argIndex].NamespaceName != null || Arguments[argIndex].ClassName != null )
                    {
                        var type = model.GetTypeSymbol(expression);
                        if (type == null)
                            return false;

                        if (!type.IsSubclassOf(model, Arguments[argIndex].NamespaceName, Arguments[argIndex].ClassName))
                                return false;
                    }
                }


                // A RefOrOut annotation requires the argument to be written with ref or out; a
                // plain or in argument fails.
                if (Arguments[argIndex].RefOrOut && !argument.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword) && !argument.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword))
                    return false;

                // A Params annotation accepts this and all remaining arguments unchecked by moving
                // argIndex past the list, which the final test accepts.
                if (Arguments[argIndex].Params)
                {
                    argIndex = Arguments.Count;
                    break;
                }
                else
                {
                    // For any other annotation the loop moves on only when a method symbol is
                    // supplied and argIndex is not the position of that symbol's trailing params
                    // parameter; with no symbol, or at that position, the match fails.
                    if (methodSymbol != null)
                    {
                        if (methodSymbol.Parameters.Length - 1 != argIndex)
                            continue;
                        if (!methodSymbol.Parameters[argIndex].IsParams)
                            continue;
                    }
                    return false;
                }
            }

            // Matches when every annotation was consumed, or exactly one is left and it is Params
            // or IgnoreNext. E.g. annotations (int, params object), a two-parameter symbol and
            // call f(5): 5 consumes the int entry, the loop ends with argIndex 1, and the leftover
            // Params entry gives true.
            return (argIndex == Arguments.Count || (argIndex == Arguments.Count - 1 && Arguments[argIndex].Params)
                || (argIndex == Arguments.Count - 1 && Arguments[argIndex].AreEqualFlags(ArgFlags.IgnoreNext)));
        }

        public bool EqualsSigantureMethod(SemanticModelAdapter model, MemberAccessExpressionSyntax node)
        {
            // The symbol is reduced to ConstructedFrom, so a generic method is compared through
            // the return and parameter types of the method it was constructed from.
            var method = (model.GetSymbol(node) as IMethodSymbol)?.ConstructedFrom;

            if (method == null || !CheckReturnType(model, method.ReturnType))
                return false;

            // The name is compared with the text of the member name after the dot.
            if (MethodName != null && !MethodName.Equals(node.Name.ToString())) //for example set_Text
                return false;

            if (AreEqualFlags(MethodFlags.ArgIndifferent))
                return true;

            // Here annotations are paired with the method's declared parameters, not with call
            // arguments, so the types checked are parameter types.
            int annotation_index = 0;
            int index = 0;
            while (index < method.Parameters.Length)
            {
                if (annotation_index >= Arguments.Count)
                    return false;

                var param = method.Parameters[index];
                if (Arguments[annotation_index].AreEqualFlags(ArgFlags.NotLookToSubclass))
                {
                    if (Arguments[annotation_index].NamespaceName != null)
                    {
                        if (!Arguments[annotation_index].NamespaceName.Equals(param.Type.ContainingNamespace?.GetCachedSymbolString()))
                            return false;
                    }
                    if (Arguments[annotation_index].ClassName != null)
                    {
                        if (!Arguments[annotation_index].ClassName.Equals(param.Type.Name))
                            return false;
                    }
                }
                else
                {
                    if (Arguments[annotation_index].NamespaceName != null || Arguments[annotation_index].ClassName != null )
                    {
                        if (!param.Type.IsSubclassOf(model, Arguments[annotation_index].NamespaceName, Arguments[annotation_index].ClassName))
                            return false;
                    }
                }

                // A RefOrOut annotation rejects a parameter that has no ref kind, as in the
                // invocation check.
                if (Arguments[annotation_index].RefOrOut && param.RefKind == RefKind.None)
                    return false;

                // A Params annotation ends the walk and accepts all remaining parameters.
                if (Arguments[annotation_index].Params)
                {
                    annotation_index = Arguments.Count;
                    break;
                }
                else
                {
                    annotation_index++;
                    index++;
                }
            }

            // Matches when all annotations were consumed or only a trailing Params one is left;
            // more parameters than annotations already failed inside the loop.
            return (annotation_index == Arguments.Count || (annotation_index == Arguments.Count - 1 && Arguments[annotation_index].Params));
        }

        private bool CheckReturnType(SemanticModelAdapter model, ITypeSymbol currentReturnType)
        {
            // A null ReturnValue places no constraint on the return type.
            if (ReturnValue != null)
            {
                // Void-ness must agree: FullName is compared with System.Void, so an unresolved
                // (null) type counts as non-void and can match only a non-void annotation.
                if (ReturnValue.IsVoid != (currentReturnType?.FullName() == typeof(void).ToString()))
                    return false;
                // Exact rule: an annotated namespace or class fails against a null type, since
                // Equals(null) is false.
                if (ReturnValue.AreEqualFlags(ReturnFlags.NotLookToSubclass))
                {
                    if (ReturnValue.NamespaceName != null)
                    {
                        if (!ReturnValue.NamespaceName.Equals(currentReturnType?.ContainingNamespace?.GetCachedSymbolString()))
                            return false;
                    }
                    if (ReturnValue.ClassName != null)
                    {
                        if (!ReturnValue.ClassName.Equals(currentReturnType?.Name))
                            return false;
                    }
                }
                else
                {
                    if (ReturnValue.NamespaceName != null || ReturnValue.ClassName != null)
                    {
                        // The subclass rule rejects an unresolved return type before IsSubclassOf
                        // is called.
                        if (currentReturnType == null || !currentReturnType.IsSubclassOf(model, ReturnValue.NamespaceName, ReturnValue.ClassName))
                            return false;
                    }
                }
            }
            return true;
        }

        //convenient way to check
        private bool AreEqualFlags(MethodFlags param)
            => ((Annotation & param) == param);
    }
}
