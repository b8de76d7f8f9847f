using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;


namespace BelraVex.ObmeRix.Analyzer.Core.Utils;

internal static class TaintRoom
{
    /// <summary>
    /// We skip such warnings if:
    ///
    /// 1. The infection source is the parameter of the method that is accessible from the external method.
    ///
    /// 2. The invocation from which we have received this taint info takes place in the other methods visitor.
    ///
    /// 3. The executing file is in the array of the analysed files
    /// </summary>
    public static bool IsParamBasedWarnMayBeReduced(
        SyntaxNode infectionSource, SyntaxNode? interprocInvocation, SemanticModelAdapter model, AnalysisResults results)
    {
        // All four conditions must hold together. The taint must start at a parameter, reach here
        // through a call or construction, and target a method reachable from outside.
        if (infectionSource is ParameterSyntax &&
            interprocInvocation is InvocationExpressionSyntax or ObjectCreationExpressionSyntax &&
            model.GetSymbol(interprocInvocation) is IMethodSymbol method &&
            method.IsMethodExternalyAccessible())
        {
            // Methods from metadata have no declaring syntax, so they can never be reduced. Only
            // the first declaration is checked, which matters for partial methods declared in more
            // than one file.
            if (method.DeclaringSyntaxReferences.Length > 0)
            {
                var declaredSyntaxTreePath = method.DeclaringSyntaxReferences[0].SyntaxTree.FilePath;
                foreach (var analysedFilePath in results.EnumeratePathsOfAnalysedFiles())
                {
                    // The path comparison follows OS rules, so case-insensitive file systems match
                    // paths that differ only in case.
                    if (EnvironmentUtils.OSDependentPathComparer.Equals(declaredSyntaxTreePath,
                                                                        analysedFilePath))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public static bool TrySubstituteInterproceduralTaintInfo(
        ExpressionSyntax invocation,
        ExpressionSyntax argExpr,
        UtilizationEventType utilizationEventType,
        SemanticModelAdapter model,
        VisitInfo visitInfo,
        VirtualValuesContainer container,
        out (ReferenceVirtualValue ArgValue,
        VariableAnnotation<UtilizationEventType> ArgTaintAnnotation,
        ReferenceVirtualValue TaintedValue) interprocTaintInfo)
    {
        // This always takes the first reference value from the argument. Other value kinds are
        // ignored, so an argument with none yields null and the check fails.
        ReferenceVirtualValue? GetArgumentReferenceValue(ExpressionSyntax e, bool ignoreInterproceduralCaches) =>
            VirtualValuesUtils.GetAnnotatedValuesFromArgument(
                    model, container, invocation, e,
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                    ignoreInterproceduralCaches)
               .OfType<ReferenceVirtualValue>()
               .FirstOrDefault();

        var argValue = GetArgumentReferenceValue(argExpr, ignoreInterproceduralCaches: false);
        var argVarAnnotation = argValue?.FindAnnotation(utilizationEventType, argExpr);
        // The first lookup reads only cached annotations. It is a cheap filter: if the cached
        // value carries no taint, the costly refresh below is never done.
        if (argVarAnnotation?.ValueAtSite is not ReferenceVirtualValue taintedValue ||
            taintedValue.GetTaintAnnotation() is null)
        {
            interprocTaintInfo = default;
            return false;
        }

        // We got only cached annotations. Their time to live is a given analysis region.
        // We need to refresh caches if we want to get new annotations with a new TTL.
        // After refreshing, all consecutive annotations's lookups will use this new value up to this point.
        // Or until we refresh them once again.
        argValue = GetArgumentReferenceValue(argExpr, ignoreInterproceduralCaches: true);
        // Re-fetching with the interprocedural caches ignored can give a different annotation, or
        // none at all. So the returned tuple may hold nulls even though this method returns true.
        // Callers must check each item and not rely on the earlier lookup.
        argVarAnnotation = argValue?.FindAnnotation(utilizationEventType, argExpr);
        taintedValue = argVarAnnotation?.ValueAtSite as ReferenceVirtualValue;

        interprocTaintInfo = (argValue, argVarAnnotation, taintedValue);

        return true;
    }

    /// <summary>
    /// Try to find an improper expression (e.g. taint source in a path traversal issue) from the subexpressions of the current expression.
    /// Example: </para>
    /// var first = request.Path;</para>
    /// var second = request.Raw;</para>
    /// var resultStr = first + second;</para>
    /// infectorType == Source;</para>
    /// infectedExpr == resultStr;</para>
    /// i.e. we check this expression "first + second" </para>
    /// possible return value -- first or second.
    /// </summary>
    /// <param name="model">Semantic model.</param>
    /// <param name="container">VisitInfoContainer.</param>
    /// <param name="infectedExpr">Infected expression. It is an expression we are checking for the taint source.</param>
    /// <param name="infectionChecker">Is "infectedExpr" tainted. You can use "result.TaintSources.Count != 0" or any other property which marks value/expression as infected.</param>
    /// <param name="infector">Taint source (not the declaration of source, but the expression of the source).
    /// Example of taint source: </para>
    /// var first = request.Path;</para>
    /// first - taint source (not the declaration of source, but the expression of the source).
    /// </param>
    public static bool TryGetInfectorFromExpression(SemanticModelAdapter model, VisitInfoContainer container,
        ExpressionSyntax infectedExpr, Func<ReferenceVirtualValue, bool> infectionChecker,
        out ExpressionSyntax? infector)
    {
        void AppendInfectorCandidatesFromArgs(IEnumerable<CSharpMethodArgumentAnnotation> paramsAnnotations,
            IReadOnlyList<ArgumentSyntax> args, List<ExpressionSyntax> infectorCandidates)
        {
            foreach (var paramToCheck in paramsAnnotations.Select((argAnnotation, index) => (argAnnotation, index)))
            {
                if (!paramToCheck.argAnnotation.ReturnValueInfector && !paramToCheck.argAnnotation.ObjectCreationInfector)
                {
                    continue;
                }

                // For a params parameter, every argument from its index onward is a candidate. For
                // example, a params at index 1 with 4 arguments adds arguments 1 through 3. Named
                // arguments are matched by position only.
                if (paramToCheck.argAnnotation.Params)
                {
                    infectorCandidates.AddRange(
                            args.Where((arg, i) => i >= paramToCheck.index)
                                .Select((arg) => arg.Expression)
                        );
                }
                else if (paramToCheck.index < args.Count)
                {
                    var actualParamToCheck = args[paramToCheck.index].Expression;
                    infectorCandidates.Add(actualParamToCheck);
                }
            }
        }

        infector = default;
        // Parentheses are stripped so that (a + b) and ((x)) are classified by their inner kind.
        infectedExpr = infectedExpr.SkipParenthesize();

        var infectorCandidates = new List<ExpressionSyntax>();

        // Assignment, access to the variable.
        if (infectedExpr.IsKind(SyntaxKind.SimpleMemberAccessExpression) ||
            infectedExpr.IsKind(SyntaxKind.ElementAccessExpression) ||
            infectedExpr.IsKind(SyntaxKind.ConditionalAccessExpression) ||
            infectedExpr.IsKind(SyntaxKind.IdentifierName))
        {
            infectorCandidates.Add(infectedExpr);
        }
        // Example: $"{dangerous{i}ValueToShow1} {dangerous{i}ValueToShow2}"
        else if (infectedExpr is InterpolatedStringExpressionSyntax interpolatedStr)
        {
            var interpolatedExpressions = interpolatedStr.Contents
                .OfType<InterpolationSyntax>()
                .Select(interpolationSyntax => interpolationSyntax.Expression);
            infectorCandidates.AddRange(interpolatedExpressions);
        }
        else if (infectedExpr is InvocationExpressionSyntax invocation &&
            model.GetMethodAnnotation(invocation) is { } annotation)
        {
            // "File.ReadAllText("sourceFile.txt");" - source.
            if (annotation.ReturnValue.TaintedDataSource)
            {
                infectorCandidates.Add(infectedExpr);
            }
            // "request.Headers["taintSource"].ToString();"
            // "request.Headers["taintSource"].ToArray();"
            else if (annotation.ReturnValue.ObjectDependentTaintedStatus)
            {
                if (invocation.Expression is MemberAccessExpressionSyntax { Expression: { } exprBeforeDot })
                {
                    infectorCandidates.Add(exprBeforeDot);
                }
            }
            // "PathCombine(taintSource1, taintSource2)"
            else if (annotation.ReturnValue.ArgsDependentTaintStatus)
            {
                infectorCandidates.AddRange(invocation.ArgumentList.Arguments.Select((arg) => arg.Expression));
            }
            // "String.Concat(taintSource1, taintSource2)"
            else
            {
                AppendInfectorCandidatesFromArgs(
                        annotation.Arguments,
                        invocation.ArgumentList.Arguments,
                        infectorCandidates);
            }
        }
        // var firstPart = request.Query["HeaderQuery"];
        // var secondPart = request.Query["HeaderQuery"];
        // var thirdPart = "123" + 123 +  /* 🢗🢗🢗 */  firstPart + secondPart;
        // 🢢 - This is "ResultTaintLevel == none".
        // Return: firstPart or secondPart.
        else if (infectedExpr is BinaryExpressionSyntax { } binary &&
            binary.IsKind(SyntaxKind.AddExpression))
        {
            // A '+' node is not itself a candidate. Each operand is searched on its own and the
            // left side wins. In "123" + 123 + first + second, left-nested recursion reaches first
            // before second.
            return TryGetInfectorFromExpression(model, container, binary.Left, infectionChecker, out infector) ||
                TryGetInfectorFromExpression(model, container, binary.Right, infectionChecker, out infector);
        }
        else if (infectedExpr is ObjectCreationExpressionSyntax instance)
        {
            // "($"taint{name}Val")"
            if (instance.Initializer is { } initializer)
            {
                foreach (var initializerExpression in initializer.Expressions)
                {
                    // Only assignments to properties in the initializer are looked at.
                    // Collection-style elements and field targets are skipped.
                    if (initializerExpression is not AssignmentExpressionSyntax innerAssignment ||
                        !model.TryGetSymbol(innerAssignment.Left, out IPropertySymbol? fieldOrProperty))
                    {
                        continue;
                    }

                    var isTaintTransferringProperty =
                        model.GetPropertyAnnotation(fieldOrProperty)?.IsPropertyToObjectTaintRelation == true;
                    var isRightPartDangerousAssigned = TryGetInfectorFromExpression(
                        model, container, innerAssignment.Right,
                        infectionChecker, out var infectedValue);
                    // Both conditions are needed. The property must pass taint to the owning
                    // object, and its right side must itself yield a tainted subexpression. The
                    // candidate added is that inner subexpression, not the whole assignment.
                    if (isTaintTransferringProperty && isRightPartDangerousAssigned)
                    {
                        infectorCandidates.Add(infectedValue!);
                    }
                }
            }

            // new UnsafeObject(arg1, arg2)
            if (model.GetObjectCreationAnnotation(instance) is { } creationAnnotation)
            {
                if (creationAnnotation.TaintedDataSource)
                {
                    infectorCandidates.Add(instance);
                }
                else
                {
                    var creationArgAnnotations = creationAnnotation.Arguments;
                    var args = instance.ArgumentList?.Arguments;

                    // new T { ... } with no argument list gives null here. An empty list lets the
                    // argument scan run harmlessly.
                    AppendInfectorCandidatesFromArgs(creationArgAnnotations, (IReadOnlyList<ArgumentSyntax>)args ?? Array.Empty<ArgumentSyntax>(), infectorCandidates);
                }
            }
        }

        // Candidates are tried in insertion order and the first that passes infectionChecker wins.
        // Initializer candidates are therefore tried before constructor-argument candidates. With
        // no candidates, infector stays null and false is returned.
        foreach (var infectorCandidate in infectorCandidates)
        {
            // The only place where we need a taint info for external args of methods.
            var taintInfo = VirtualValuesUtils.GetReferenceVirtualValue(model, container, infectorCandidate);

            if (infectionChecker(taintInfo))
            {
                infector = infectorCandidate;
                break;
            }
        }

        return infector is not null;
    }

    /// <summary>
    ///
    /// This function calculates the custom warning's severity level, based on a sink.
    ///
    /// If the maxLevel == 3, we will return the maxLevel immediately. </br>
    /// Else, if the infectionSource is a parameter of a controller Action -- 2. </br>
    /// Else, if the infectionSource is a parameter of the entry point Main -- at least 1. </br>
    /// Else, if the infectionSource is a parameter -- 3. </br>
    /// Else -- maxLevel.
    /// </summary>
    public static uint GetWarningLevel(
        SemanticModelAdapter model, SyntaxNode infectionSource, uint maxLevel, CancellationToken cancellationToken)
    {
        bool IsControllerClass(SemanticModelAdapter modelAdapter, ITypeSymbol? type)
        {
            if (type is null || !type.IsAccessibleFromExternalAssemblies())
            {
                return false;
            }
            // Example:
            // public class UserController { /* URL path = /User/ArbitraryName_In_Param1_Segment */ }
            // https://learn.microsoft.com/en-us/aspnet/core/web-api/action-return-types
            if (modelAdapter.TFInfo?.Type != TargetFrameworkType.NETFramework)
            {
                var isControllerClass = false;
                foreach (var attribute in type.GetAttributes())
                {
                    // NonController wins even if Controller is also present, because it returns
                    // before the loop ends. Attribute order does not matter for that case.
                    switch (attribute.AttributeClass?.FullName())
                    {
                        case "Microsoft.AspNetCore.Mvc.NonControllerAttribute":
                            return false;
                        case "Microsoft.AspNetCore.Mvc.ControllerAttribute":
                            isControllerClass = true;
                            break;
                    }
                }

                if (isControllerClass)
                {
                    return true;
                }

                // Controllers and actions - avoid sql injections reports by convention.
                // API controllers - attributes-defined.
                if (type.BaseType.IsSubclassOf(modelAdapter, "Microsoft.AspNetCore.Mvc", "ControllerBase"))
                {
                    return true;
                }
            }

            // .NET Framework (MVC).
            if (modelAdapter.TFInfo?.Type != TargetFrameworkType.NETCore &&
                type.BaseType.IsSubclassOf(modelAdapter, "System.Web.Mvc", "Controller"))
            {
                return true;
            }

            return false;
        }

        // Level 3 is returned at once, without checking the source. A parameter source that is not
        // an action or entry point would also get 3, so the result is the same either way.
        if (maxLevel == 3)
        {
            return maxLevel;
        }

        if (infectionSource is ParameterSyntax parameterSyntax)
        {
            // The first Parent is the ParameterListSyntax and the second is the declaring member.
            // Only ordinary methods match here; constructors, local functions and lambdas do not.
            if ((parameterSyntax.Parent?.Parent as MethodDeclarationSyntax) is { } methodDeclarationSyntax &&
                model.TryGetSymbol<IMethodSymbol>(methodDeclarationSyntax, out var methodSymbol))
            {
                // Entry methods in the controllers of .NET Framework/ASP.NET should be ignored by Taint Analysis.
                // https://github.com/dotnet/AspNetWebStack/blob/main/src/System.Web.Mvc/ControllerActionInvoker.cs
                // Also extract those attributes.
                if (methodSymbol.DeclaredAccessibility == Accessibility.Public &&
                    IsControllerClass(model, methodSymbol.ContainingType) &&
                    !methodSymbol.GetAttributes().Any(attribute =>
                        attribute.AttributeClass?.FullName() == "Microsoft.AspNetCore.Mvc.NonActionAttribute"))
                {
                    return 2;
                }

                // Narrow the cast of internal names.
                if (methodSymbol.Name == "Main")
                {
                    var entryPoint = model.Compilation.GetEntryPoint(cancellationToken);
                    if (entryPoint is not null && methodSymbol.EqualsSymbol(entryPoint))
                    {
                        // Main is the compilation's real entry point, so the level is raised to at
                        // least 1. For example, maxLevel 0 gives 1 and maxLevel 2 stays 2. A
                        // method named Main that is not the entry point falls through to level 3.
                        return Math.Max(1, maxLevel);
                    }
                }
            }

            // This covers any parameter that is not a controller action or the entry point,
            // including a parameter whose parent is not a method declaration, such as a lambda or
            // constructor parameter. It always gets level 3, whatever maxLevel is.
            return 3;
        }

        return maxLevel;
    }
}
