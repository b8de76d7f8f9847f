/*
 * Reports C# method calls and object creations whose arguments look swapped, misplaced or
 * repeated, using Roslyn syntax and the adapter's semantic model. Each invocation runs up to three
 * checks in order and stops at the first one that reports: a name-pattern check over the argument
 * list, a check driven by method annotations for equal values in mutually exclusive arguments, and
 * a check that matches the enclosing method's parameters against the callee's. Object creations
 * skip the annotation check. VisitBlock sets the instance flag _disabled for blocks with more than
 * 250 nested statements, and a handler on VisitInfo.AfterNodeVisit clears it again.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// _disabled is instance state read through Disable, so its value carries over between visit
    /// calls made on the same instance.
    /// </summary>
    public class V3038CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule, IVisitBlockRule, IDisableableRule
    {
        /// <summary>
        /// Severity levels passed to AppendError; ApplyLogic3 also reports with Logic1Level and
        /// reuses the Logic1 message texts.
        /// </summary>
        private const uint Logic1Level = 2;
        private const uint Logic2Level = 1;
        private const uint Logic3Level = 2;

        /// <summary>
        /// Set by VisitBlock for very large blocks and reset by the handler it registers on
        /// AfterNodeVisit.
        /// </summary>
        private bool _disabled;

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;
        public string ErrorCode { get; } = "V3038";
        public uint Level { get; } = 1;
        public bool Disable => _disabled;
        /// <summary>
        /// CWE identifier attached to this diagnostic.
        /// </summary>
        public uint CWEId { get; } = 687;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            // A call reported by an earlier check is not examined by the later ones, so one call
            // yields at most one V3038 report.
            if (ApplyLogic1(model, visitInfo, node, node.ArgumentList, results))
                return;

            if (ApplyLogic2(model, node, results))
                return;

            ApplyLogic3(model, visitInfo, node, node.ArgumentList, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            // ApplyLogic2 accepts only invocation syntax, so object creations go through the first
            // and third checks alone.
            if (ApplyLogic1(model, visitInfo, node, node.ArgumentList, results))
                return;

            ApplyLogic3(model, visitInfo, node, node.ArgumentList, results);
        }

        /// <summary>
        /// Builds an array aligned with the callee's parameters that holds the text of each
        /// argument that is a plain variable, asks PatternManager for duplicate entries and reports
        /// when one of them has a fix that resolves to a visible variable. Returns true only when
        /// it reported.
        /// </summary>
        private bool ApplyLogic1(SemanticModelAdapter model, VisitInfo visitInfo , SyntaxNode node,
            ArgumentListSyntax argsList, AnalysisResults results)
        {
            var methodSymbol = model.GetSymbol(node) as IMethodSymbol;
            if (methodSymbol == null || argsList == null)
                return false;

            var defaultParameters =
                methodSymbol.Parameters.Select(x => x.Name).ToArray();

            // Slots stay null for arguments that are not locals, fields, parameters or properties,
            // such as literals or calls, so those never take part in matching.
            var parameters = new string[defaultParameters.Length];
            for (int i = 0; i < argsList.Arguments.Count; i++)
            {
                // Arguments beyond the declared parameter count, as with values expanded into a
                // params array, are ignored.
                if (i >= defaultParameters.Length)
                    break;

                var argument = argsList.Arguments[i];
                var expression = argument.Expression;

                // For this.count or obj.count only the Name part is resolved to a symbol, but the
                // full normalized expression text is what gets stored.
                if (expression is MemberAccessExpressionSyntax)
                    expression = ((MemberAccessExpressionSyntax)expression).Name;

                if (expression is IdentifierNameSyntax)
                {
                    var symbol = model.GetSymbol(expression);

                    if (symbol != null && symbol.IsKindEqual(SymbolKind.Local, SymbolKind.Field,
                        SymbolKind.Parameter, SymbolKind.Property))
                    {
                        string constName = argument.NameColon?.Name?.Identifier.Text;

                        // Positional arguments fill the slot at their own index; a named argument
                        // fills the slot of the parameter it names, and is dropped when no
                        // parameter has that name.
                        if (string.IsNullOrEmpty(constName))
                        {
                            parameters[i] = argument.Expression.GetNormalizedText();
                        }
                        else
                        {
                            int constIndex = Array.IndexOf(defaultParameters, constName);
                            if (constIndex != -1)
                                parameters[constIndex] = argument.Expression.GetNormalizedText();
                        }
                    }
                }
            }

            var pm = new PatternManager(parameters, defaultParameters);
            var dublicates = pm.GetDuplicates(2, 2, PatternManager.MatchSideType.First);
            foreach (var dublicate in dublicates)
            {
                // Only entries with at least one duplicate that carries a fix are considered, and
                // the entry's First text must itself resolve to a variable visible at this point.
                if (dublicate.Dublicates.Any(x => x.HasFix))
                {
                    ISymbol etalonSymbol = SyntaxNodeUtils
                        .FindVariableInCurrentViewArea(model, visitInfo, dublicate.Node.First);

                    if (etalonSymbol != null)
                    {
                        // Picks the first duplicate whose PossibleFix resolves to a visible
                        // variable of the same symbol kind as First, for example both locals or
                        // both fields.
                        var fixNode = dublicate.Dublicates
                            .Where(x => x.HasFix)
                            .Select(x => new
                            {
                                DublicateNode = x,
                                DublicateSymbol = SyntaxNodeUtils
                                    .FindVariableInCurrentViewArea(model, visitInfo, x.PossibleFix)
                            })
                            .Where(x => x != null && x.DublicateSymbol != null)
                            .FirstOrDefault(x => x.DublicateSymbol.Kind == etalonSymbol.Kind);

                        if (fixNode != null)
                        {
                            var callType = node.IsKind(SyntaxKind.ObjectCreationExpression)
                                ? "constructor"
                                : "method";
                            // For constructors the message names the created type through
                            // ReceiverType instead of the method symbol's own name.
                            var methodName = node.IsKind(SyntaxKind.ObjectCreationExpression)
                                ? methodSymbol.ReceiverType.Name
                                : methodSymbol.Name;

                            var msg = string.Format(
                                AnalyzerResources.V3038Logic1Message,
                                callType);
                            var longMsg = string.Format(
                                AnalyzerResources.V3038Logic1VerboseMessage,
                                fixNode.DublicateNode.First, methodName, callType,
                                fixNode.DublicateNode.PossibleFix, fixNode.DublicateNode.Second);

                            results.AppendError(this, node, msg, longMsg, Logic1Level);

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the method annotation for this call and reports the first pair of arguments in one
        /// mutual-exclusion group that evaluate to the same value. Returns false when the call has
        /// no annotation.
        /// </summary>
        private bool ApplyLogic2(SemanticModelAdapter model, InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            var annMethod = model.GetMethodAnnotation(node);
            if (annMethod == null)
                return false;

            var args = node.ArgumentList.Arguments;
            // Group -1 stands for arguments with no group and is skipped.
            foreach (var annGr in annMethod.Arguments.GroupBy(a => a.MutualExcludeGroup).Where(ag => ag.Key != -1))
            {
                var argAnnList = annGr.ToList();

                // Each unordered pair in a group is compared once; a pair whose annotated index
                // lies beyond the actual argument count, such as an omitted optional argument, is
                // skipped.
                for (int i1 = 0; i1 < argAnnList.Count; i1++)
                    for (int i2 = i1 + 1; i2 < argAnnList.Count; i2++)
                    {
                        if (argAnnList[i1].ArgumentIndex < args.Count &&
                            argAnnList[i2].ArgumentIndex < args.Count)
                        {
                            var arg0 = args[argAnnList[i1].ArgumentIndex].Expression;
                            var arg1 = args[argAnnList[i2].ArgumentIndex].Expression;

                            // If either side is a null literal, string.Empty (String.Empty also
                            // matches because of the lowercase compare) or an empty string
                            // literal, the pair is not reported.
                            bool shouldSkip = arg0.IsKind(SyntaxKind.NullLiteralExpression)
                                              || arg1.IsKind(SyntaxKind.NullLiteralExpression);

                            if (!shouldSkip)
                            {
                                Func<SyntaxNode, bool> isEmptyLiteralPredicate = currentVal =>
                                {
                                    if (currentVal is MemberAccessExpressionSyntax expression &&
                                        expression.Expression?.ToString().ToLower() == "string" &&
                                        expression.Name?.ToString() == "Empty")
                                    {
                                        return true;
                                    }

                                    return false;
                                };

                                shouldSkip = isEmptyLiteralPredicate(arg0) || isEmptyLiteralPredicate(arg1);
                            }

                            if (!shouldSkip)
                            {
                                // Value is null for non-constant expressions, so the directive
                                // check below only runs for arguments that have a constant value.
                                var value0 = model.GetConstantValue(arg0).Value;
                                var value1 = model.GetConstantValue(arg1).Value;

                                shouldSkip = arg0.IsKind(SyntaxKind.StringLiteralExpression) && value0.Equals("")
                                    || arg1.IsKind(SyntaxKind.StringLiteralExpression) && value1.Equals("");

                                if (!shouldSkip)
                                {
                                    if (null != value0)
                                    {
                                        // A constant declared between #if and #endif can have
                                        // another value under other build symbols, so equality
                                        // found here is not reported.
                                        shouldSkip = IsConditionalCompilationConstant(model, arg0);
                                    }
                                }

                                if (!shouldSkip)
                                {
                                    if (null != value1)
                                    {
                                        shouldSkip = IsConditionalCompilationConstant(model, arg1);
                                    }
                                }
                            }

                            // The options ask CompareExpressions to compare by value, covering
                            // constants, enums and literals, and to ignore volatile members.
                            if (!shouldSkip && SyntaxNodeUtils.CompareExpressions(
                                    model, arg0, arg1,
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
                                    SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                            {
                                // Equal-looking arguments are still excused when both contain a
                                // call that IsImmutableStateMethod does not confirm as state-free
                                // (false or null), since repeated calls may return different
                                // values. The descend predicate stops at each invocation, so only
                                // outermost calls are inspected.
                                shouldSkip =
                                    arg0.DescendantNodesAndSelf(n => !(n is InvocationExpressionSyntax))
                                        .OfType<InvocationExpressionSyntax>()
                                        .Any(ie => SyntaxNodeUtils.IsImmutableStateMethod(model, ie) != true)
                                    && arg1.DescendantNodesAndSelf(n => !(n is InvocationExpressionSyntax))
                                        .OfType<InvocationExpressionSyntax>()
                                        .Any(ie => SyntaxNodeUtils.IsImmutableStateMethod(model, ie) != true);

                                if (!shouldSkip)
                                {
                                    var arg = args[argAnnList[i1].ArgumentIndex];

                                    // With a.b.Method(...) the line comes from the method name, so
                                    // a call chain split over several lines is reported where the
                                    // name stands.
                                    results.AppendError(this, new[]
                                    {
                                        node.Expression is MemberAccessExpressionSyntax memAccess
                                        ? memAccess.Name.GetLineNumber()
                                        : node.GetLineNumber()
                                    },
                                    AnalyzerResources.V3038Logic2Message,
                                    string.Format(AnalyzerResources.V3038Logic2VerboseMessage,
                                    arg.GetNormalizedText(), node.GetTokenName()));

                                    return true;
                                }
                            }
                        }
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the symbol behind the expression is declared inside an #if ... #endif
        /// region of its enclosing type or block. Example: for #if DEBUG const int X = 1; #else
        /// const int X = 2; #endif, the #if before X is passed over and the first #endif after it
        /// returns true.
        /// </summary>
        private static bool IsConditionalCompilationConstant(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            var symbol = model.GetSymbol(expression);
            if (symbol == null)
                return false;

            if (symbol.DeclaringSyntaxReferences.Length == 0)
                return false;

            // Only the first declaring reference is examined, and only when its parent is a
            // VariableDeclarationSyntax, that is a declarator in a field or local declaration.
            var variableDeclaration = symbol.DeclaringSyntaxReferences[0].GetSyntax()?.Parent as VariableDeclarationSyntax;
            if (variableDeclaration == null)
                return false;

            // The scope searched is the nearest enclosing class, record, struct or block as found
            // by UpToKind; without one the result is false.
            var outerMost = variableDeclaration.UpToKind(
                    SyntaxKind.ClassDeclaration,
                    SyntaxKind.RecordDeclaration,
                    SyntaxKind.RecordStructDeclaration,
                    SyntaxKind.StructDeclaration,
                    SyntaxKind.Block);
            if (outerMost == null)
                return false;

            // Directives come from the leading trivia of nodes in that scope, without descending
            // into method declarations, and are sorted by position; #else and #elif are not
            // collected.
            var directives = outerMost.DescendantNodesAndSelf(node => !(node is MethodDeclarationSyntax))
                                      .Where(node => node.HasStructuredTrivia)
                                      .SelectMany(node => node.GetLeadingTrivia())
                                      .Select(trivia => trivia.GetStructure())
                                      .Where(trivia => trivia is IfDirectiveTriviaSyntax || trivia is EndIfDirectiveTriviaSyntax)
                                      .Distinct()
                                      .OrderBy(directive => directive.SpanStart);
            // Directives before the declaration are passed over; the first later #if means no open
            // region encloses it, while the first later #endif means it sits inside one.
            foreach (var directive in directives)
            {
                if (directive is IfDirectiveTriviaSyntax)
                {
                    if (directive.SpanStart > variableDeclaration.SpanStart)
                        return false;
                }
                else if (directive is EndIfDirectiveTriviaSyntax)
                {
                    if (directive.SpanStart > variableDeclaration.SpanStart)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the enclosing method's parameters to the callee's parameters by name and records
        /// when a caller parameter passed under its own name also appears at a different parameter.
        /// Example: inside Foo(int a, int b) the call Bar(a, a) to Bar(int a, int b) registers key
        /// "a", restarts, then records the pair (b, b) under "a", so the report names a, Bar and b.
        /// </summary>
        private bool ApplyLogic3(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node,
            ArgumentListSyntax argsList, AnalysisResults results)
        {
            var ownMethodDeclaration = node.UpToKind(SyntaxKind.MethodDeclaration, SyntaxKind.ConstructorDeclaration)
                as BaseMethodDeclarationSyntax;
            if (ownMethodDeclaration == null || argsList == null)
                return false;

            var ownSymbol = model.GetSymbol(ownMethodDeclaration) as IMethodSymbol;
            var invocationSymbol = model.GetSymbol(node) as IMethodSymbol;

            if (ownSymbol == null || invocationSymbol == null)
                return false;

            var parameters = invocationSymbol.Parameters;
            // Calls that rely on optional defaults or a params expansion have a different count
            // and are not checked.
            if (parameters.Length != argsList.Arguments.Count)
                return false;

            // Keys are argument texts that were passed to a parameter of the same name; each list
            // holds the (caller parameter, callee parameter) pairs where that text went to a
            // differently named parameter.
            var changeMapStatic =
                new Dictionary<string, List<Tuple<IParameterSymbol, IParameterSymbol>>>();
            int i = 0;
            // i walks the caller's parameters and advances only on a name match, so they are
            // consumed in order while j walks the callee's parameters.
            for (; i < ownSymbol.Parameters.Length; i++)
            {
                bool found = false;
                int j = 0;
                for (; j < invocationSymbol.Parameters.Length && i < ownSymbol.Parameters.Length && j < argsList.Arguments.Count; j++)
                {
                    var parameter = ownSymbol.Parameters[i];
                    var argument = invocationSymbol.Parameters[j];

                    if (parameter.Name.Equals(argument.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        found = true;
                        i++;

                        // A matched pair with a different full type name or ref kind ends the
                        // check without a report.
                        if (!parameter.Type.FullName().Equals(argument.Type.FullName(), StringComparison.InvariantCulture) ||
                            parameter.RefKind != argument.RefKind)
                        {
                            return false;
                        }

                        var actualArgument = argsList.Arguments[j];
                        var argumentName = actualArgument.NameColon?.Name?.GetNormalizedText();

                        // A named argument must name the callee parameter at its own position j,
                        // so reordered named arguments end the check.
                        if (argumentName != null && !argumentName.Equals(argument.Name, StringComparison.InvariantCulture))
                            return false;

                        if (!(actualArgument.Expression is IdentifierNameSyntax))
                            return false;

                        var val = Tuple.Create(parameter, argument);
                        var nodeConst = actualArgument.Expression.GetNormalizedText();

                        if (nodeConst.Equals(argument.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!changeMapStatic.ContainsKey(nodeConst))
                            {
                                changeMapStatic.Add(nodeConst, new List<Tuple<IParameterSymbol, IParameterSymbol>>());
                                found = false;
                                // A newly registered key restarts scanning from the first caller
                                // parameter, because i becomes 0 after the outer loop's increment,
                                // so earlier arguments are checked against it.
                                i = -1;
                                break;
                            }
                        }
                        else
                        {
                            if (changeMapStatic.ContainsKey(nodeConst))
                                changeMapStatic[nodeConst].Add(val);
                        }
                    }
                }
                // found stays true only after a pass that matched without registering a new key,
                // and that pass ends the scanning.
                if (found)
                    break;
            }

            // Constructors with an expression body yield no body here, which ends the check.
            var body = (SyntaxNode)ownMethodDeclaration.Body ?? (ownMethodDeclaration as MethodDeclarationSyntax)?.ExpressionBody?.Expression;
            if (body == null)
                return false;

            int cnt = 0;
            foreach (var descendantNode in body.DescendantNodesAndSelf())
            {
                // Bodies with more than about 1000 nodes are not searched and produce no report.
                if (cnt++ > 1000)
                    return false;

                // Every other call to the same method in this body must pass the same variables;
                // otherwise the check stops without a report.
                if (descendantNode != node
                    && descendantNode.IsKindEqual(SyntaxKind.InvocationExpression, SyntaxKind.ObjectCreationExpression))
                {
                    if (!(model.GetSymbol(descendantNode) is IMethodSymbol nodeMethodSymbol))
                        continue;

                    // Compares the enclosing method's parameter count with the callee's; when they
                    // differ, no other call is compared.
                    if (ownSymbol.Parameters.Length != parameters.Length)
                        continue;

                    if (!nodeMethodSymbol.GetCachedSymbolString().Equals(
                        invocationSymbol.GetCachedSymbolString(), StringComparison.InvariantCulture))
                        continue;

                    var argList = (descendantNode as InvocationExpressionSyntax)?.ArgumentList
                                  ?? (descendantNode as ObjectCreationExpressionSyntax)?.ArgumentList;

                    if (argList == null || argList.Arguments.Count != argsList.Arguments.Count)
                        return false;

                    for (int j = 0; j < argList.Arguments.Count; j++)
                    {
                        var arg1 = argList.Arguments[j];
                        var arg2 = argsList.Arguments[j];

                        if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, arg1, arg2,
                            SyntaxNodeUtils.NodesComparrisonOptions.None, null, null, true))
                            return false;
                    }
                }
            }

            // A report needs exactly one key with recorded pairs; none or several means no clear
            // single misplacement.
            if (changeMapStatic.Count(x => x.Value.Any()) != 1)
                return false;

            var changeMap =
                changeMapStatic.First(x => x.Value.Any());

            // Each recorded callee parameter name must also be one of the caller's parameter
            // names, compared ignoring case.
            if (changeMap.Value.Any(x => !ownSymbol.Parameters.Any(y => x.Item2.Name.Equals(y.Name, StringComparison.InvariantCultureIgnoreCase))))
                return false;

            var methodType = node.IsKind(SyntaxKind.ObjectCreationExpression) ? "constructor" : "method";
            var methodName = node.IsKind(SyntaxKind.ObjectCreationExpression) ? invocationSymbol.ReceiverType.Name :
                invocationSymbol.Name;

            var msg = string.Format(
                AnalyzerResources.V3038Logic1Message,
                methodType);
            // The message names the key, the called method or type, the call kind and the first
            // recorded pair's caller and callee parameter names.
            string longMsg = string.Format(
                AnalyzerResources.V3038Logic1VerboseMessage,
                changeMap.Key, methodName, methodType, changeMap.Value.First().Item1.Name,
                changeMap.Value.First().Item2.Name);

            results.AppendError(this, node, msg, longMsg, Logic1Level);

            return true;
        }

        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node,
            AnalysisResults results)
        {
            // Blocks containing more than 250 statements at any depth turn the rule off through
            // Disable while they are visited.
            if (node
                    .DescendantNodes()
                    .OfType<StatementSyntax>()
                    .Count() > 250
            )
                _disabled = true;

            // The reset handler is added on every block visit, including ones that did not set the
            // flag.
            visitInfo.AfterNodeVisit += (s, e) => _disabled = false;
        }
    }
}
