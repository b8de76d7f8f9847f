/*
 * Flags a read-write property whose getter and setter seem to work on different mutable fields.
 * VisitPropertyDeclaration first filters out unsuitable properties and then builds one
 * AccessorAnalyze for the getter and one for the setter. Each one collects the field identifiers
 * that its accessor returns or assigns from value. If the two sets share no variable, even after
 * adding identifiers drawn from properties the accessors call, the rule reports at the property's
 * type line. For example, get { return _a; } set { _b = value; } yields {_a} and {_b}, which share
 * no variable and no identifier, so it reports at level 2.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3140CSharpRule : ISingleErrorCodeRule, IVisitPropertyDeclarationRule
    {
        #region Constants

        /// <summary>
        /// Name of the setter's implicit parameter. It is matched as text, so a local or field with
        /// that name is also treated as the incoming value.
        /// </summary>
        private const string ValueWord = "value";

        #endregion

        public string ErrorCode => "V3140";

        /// <summary>
        /// Default severity for a report. VisitPropertyDeclaration may lower it when the two
        /// accessors share any identifier text.
        /// </summary>
        public uint Level => 2;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// The early returns need a get/set pair with neither init nor unknown accessors and no #if
        /// directive inside the property, since a conditional block may hide code. Both accessors
        /// must also yield at least one client field.
        /// </summary>
        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            var accessorList = node.AccessorList;

            if (accessorList == null || accessorList.Accessors.Count != 2)
                return;

            if (node.AccessorList.Accessors.Any(accessor => accessor.IsKind(SyntaxKind.InitAccessorDeclaration)))
                return;

            if (node.DescendantTrivia().Any(x => x.Kind() == SyntaxKind.IfDirectiveTrivia))
                return;

            if (node.AccessorList.Accessors.Any(x => x.Kind() == SyntaxKind.UnknownAccessorDeclaration))
                return;

            // Both analyzers must exist before FindClients runs. Each one resolves its own
            // accessor and the property's static-ness in its constructor.
            var getterAccessorAnalyze = new AccessorAnalyze(model, node, SyntaxKind.GetAccessorDeclaration);
            var setterAccessorAnalyze = new AccessorAnalyze(model, node, SyntaxKind.SetAccessorDeclaration);

            // The getter and the setter use different collectors. The getter looks at returned
            // expressions; the setter looks at targets that value flows into.
            getterAccessorAnalyze.FindClients(getterAccessorAnalyze.GetGetterNodesToAnalyze);
            setterAccessorAnalyze.FindClients(setterAccessorAnalyze.GetSetterNodesToAnalyze);

            // A getter or setter that touches no qualifying field gives nothing to compare, so the
            // property is not reported.
            if (!getterAccessorAnalyze.PrimaryClients.Any() ||
                !setterAccessorAnalyze.PrimaryClients.Any())
                return;

            // A match needs equal identifier text and a semantic check that both refer to the same
            // variable. Volatile differences are ignored.
            if (HaveSimularNodes(model, getterAccessorAnalyze.PrimaryClients, setterAccessorAnalyze.PrimaryClients))
                return;
            // Second, looser pass that also includes identifiers gathered from called properties'
            // accessors and from invocation arguments that value is passed to.
            if (HaveSimularNodes(model, getterAccessorAnalyze.PrimaryAndFromProperties, setterAccessorAnalyze.PrimaryAndFromProperties))
                return;

            var level = Level;

            var allNodeNames = new List<string>();
            // Overlapping identifier text between the two accessors lowers severity but does not
            // suppress the report.
            if (CheckAllIdentifiers(getterAccessorAnalyze.Accessor, setterAccessorAnalyze.Accessor, out allNodeNames))
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);

            // An accessor that names the property itself is skipped.
            if (allNodeNames.Contains(node.Identifier.Text))
                return;

            results.AppendError(this, new[] { node.Type.GetLineNumber() }, AnalyzerResources.V3140Message, "", level);
        }

        /// <summary>
        /// Both name sequences are lazy LINQ queries, so the Contains call inside Any re-enumerates
        /// the setter's descendants for each getter name. The out list holds every identifier text
        /// from both accessors, duplicates included.
        /// </summary>
        private bool CheckAllIdentifiers(AccessorDeclarationSyntax getter, AccessorDeclarationSyntax setter, out List<string> allNodeNames)
        {
            var getterNames = getter.DescendantNodes().OfType<IdentifierNameSyntax>().Select(x => x.Identifier.Text);
            var setterNames = setter.DescendantNodes().OfType<IdentifierNameSyntax>().Select(x => x.Identifier.Text);

            allNodeNames = new List<string>();

            allNodeNames.AddRange(getterNames);
            allNodeNames.AddRange(setterNames);

            return getterNames.Any(x => setterNames.Contains(x));
        }

        /// <summary>
        /// Runs in quadratic time over the two lists. The cheap text comparison comes first, so the
        /// semantic comparison runs only for equal names.
        /// </summary>
        private bool HaveSimularNodes(SemanticModelAdapter model, List<IdentifierNameSyntax> getterFields, List<IdentifierNameSyntax> setterFields)
        {
            foreach (var getterNode in getterFields)
            {
                foreach (var setterNode in setterFields)
                {
                    if (getterNode.Identifier.Text != setterNode.Identifier.Text)
                        continue;

                    if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, getterNode, setterNode, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                        continue;

                    return true;
                }
            }

            return false;
        }

        #region AccessorAnalyze class

        /// <summary>
        /// Holds the per-accessor results. PrimaryClients is replaced by FindClients, while
        /// PrimaryAndFromProperties only grows, including from inside GetSetterNodesToAnalyze.
        /// </summary>
        private class AccessorAnalyze
        {
            public readonly SyntaxKind ThisAccessorType;
            public readonly AccessorDeclarationSyntax Accessor;

            public List<IdentifierNameSyntax> PrimaryClients = new List<IdentifierNameSyntax>();
            public List<IdentifierNameSyntax> PrimaryAndFromProperties = new List<IdentifierNameSyntax>();

            private readonly SemanticModelAdapter Model;
            /// <summary>
            /// Used so that only fields with the same static-ness as the property count as clients.
            /// If the symbol cannot be resolved, the property is treated as an instance member.
            /// </summary>
            private readonly bool IsStatic;

            public AccessorAnalyze(SemanticModelAdapter model, PropertyDeclarationSyntax property, SyntaxKind kind)
            {
                ThisAccessorType = kind;
                Model = model;

                IsStatic = model.GetSymbol(property)?.IsStatic ?? false;

                // Single throws unless exactly one accessor of this kind exists.
                // VisitPropertyDeclaration creates this object only after its accessor-count and
                // kind checks.
                Accessor = property.AccessorList.Accessors.Single(x => x.Kind() == ThisAccessorType);
            }

            /// <summary>
            /// The collector delegate receives the expression body when one exists, and otherwise
            /// the whole accessor. Only the accessor-node path triggers the semantic variable
            /// tracking inside the collectors.
            /// </summary>
            public void FindClients(Func<SyntaxNode, IEnumerable<IdentifierNameSyntax>> evaluateDelegate)
            {
                var clients = new List<IdentifierNameSyntax>();

                IEnumerable<IdentifierNameSyntax> foundNodes = new List<IdentifierNameSyntax>();

                if (Accessor.ExpressionBody != null)
                    foundNodes = foundNodes.Concat(evaluateDelegate(Accessor.ExpressionBody));
                else
                    foundNodes = foundNodes.Concat(evaluateDelegate(Accessor));

                foreach (var node in foundNodes.Where(x => x != null))
                {
                    var symbol = Model.GetSymbol(node);

                    // An identifier that resolves to a source-declared property pulls in
                    // identifiers from that property's accessor of the same kind. Those are added
                    // only to the broader list and go through GetSetterNodesToAnalyze whichever
                    // kind this analyzer handles.
                    if (symbol != null && symbol.Kind == SymbolKind.Property && symbol.DeclaringSyntaxReferences.Any())
                    {
                        var locationNode = symbol.DeclaringSyntaxReferences.First().GetSyntax() as PropertyDeclarationSyntax;

                        var accessor = locationNode?.AccessorList?.Accessors.FirstOrDefault(x => x.Kind() == ThisAccessorType);

                        if (accessor != null)
                            PrimaryAndFromProperties.AddRange(GetSetterNodesToAnalyze(accessor).OfType<IdentifierNameSyntax>());
                    }

                    // Primary clients exclude value and any identifier that IsIdenTypeCorrect
                    // rejects.
                    if (node.Identifier.Text != ValueWord && IsIdenTypeCorrect(node))
                    {
                        clients.Add(node);
                    }
                }

                PrimaryClients = clients;
                PrimaryAndFromProperties.AddRange(PrimaryClients);
            }

            public IEnumerable<IdentifierNameSyntax> GetGetterNodesToAnalyze(SyntaxNode nodeToAnalyze)
            {
                var result = new List<IdentifierNameSyntax>();

                // Keeps return statements and arrow clauses with no invocation below them. A
                // return such as return Compute(_a); contributes nothing here.
                var localFunctionsStatements = nodeToAnalyze
                    .DescendantNodesAndSelf()
                    .Where(x => x.Kind() == SyntaxKind.ReturnStatement || x.Kind() == SyntaxKind.ArrowExpressionClause)
                    .Where(y => !y.DescendantNodes().Any(x => x.Kind() == SyntaxKind.InvocationExpression));

                foreach (var stmtToSkip in localFunctionsStatements)
                {
                    result.AddRange(stmtToSkip.DescendantNodes().OfType<IdentifierNameSyntax>());
                }

                // For block-bodied accessors, locals that are returned are traced back through
                // their assignments, so var t = _a; return t; also yields _a.
                if (nodeToAnalyze is AccessorDeclarationSyntax accessorNode)
                {
                    var varInfos = SyntaxNodeUtils.GetVariableValueInfosFromReturns(Model, accessorNode);

                    foreach (var varInfo in varInfos)
                    {
                        var nodes = varInfo.GetAllAssignments().Where(x => x != null).SelectMany(x => x.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());

                        result.AddRange(nodes);
                    }
                }

                // Distinct removes the overlap between the direct-return scan and the traced
                // assignments.
                return result.Distinct();
            }

            public IEnumerable<IdentifierNameSyntax> GetSetterNodesToAnalyze(SyntaxNode nodeToAnalyze)
            {
                var result = new List<IdentifierNameSyntax>();

                // Every occurrence of value is examined, including those inside lambdas.
                var setterNodeNames = nodeToAnalyze.DescendantNodes().Where(x => x is IdentifierNameSyntax asIdentifier && asIdentifier.Identifier.Text == ValueWord);

                foreach (var node in setterNodeNames)
                {
                    var ancestors = node.Ancestors();

                    // LastOrDefault over Ancestors picks the outermost invocation, so value nested
                    // in f(g(value)) is handled at f. Those identifiers go only to the broader
                    // list, not to the primary result.
                    if (ancestors.LastOrDefault(x => x is InvocationExpressionSyntax) is InvocationExpressionSyntax invocationNode)
                    {
                        var argNames = invocationNode.ArgumentList.DescendantNodes().OfType<IdentifierNameSyntax>().Where(x => x.Identifier.Text != ValueWord);

                        PrimaryAndFromProperties.AddRange(argNames);

                        var assignmentExpressionOfInvocation = invocationNode.Ancestors().FirstOrDefault(x => x is AssignmentExpressionSyntax) as AssignmentExpressionSyntax;

                        if (assignmentExpressionOfInvocation != null)
                            PrimaryAndFromProperties.AddRange(assignmentExpressionOfInvocation.Left.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());
                    }
                    else
                    {
                        // The nearest assignment above value gives the written target. In _b =
                        // value + 1, _b is collected along with anything else on the left, such as
                        // this.
                        if (ancestors.FirstOrDefault(x => x is AssignmentExpressionSyntax) is AssignmentExpressionSyntax assignmentExpression)
                            result.AddRange(assignmentExpression.Left.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());

                        // Without an enclosing invocation, an argument list belongs to another
                        // construct, such as an object creation. Every identifier in all of its
                        // arguments is then taken.
                        if (node.ParentSkippingCasts().Kind() == SyntaxKind.Argument)
                        {
                            var argList = ancestors.OfType<ArgumentListSyntax>().FirstOrDefault();

                            if (argList != null)
                                result.AddRange(argList.Arguments.SelectMany(x => x.Expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()));
                        }
                    }
                }

                // Adds surroundings of field assignments whose related variables include value,
                // which covers indirect flows that the syntactic scan above misses.
                if (nodeToAnalyze is AccessorDeclarationSyntax accessorNode)
                {
                    var varInfos = SyntaxNodeUtils.GetVariableValueInfosForFields(Model, accessorNode.Body);

                    foreach (var varInfo in varInfos)
                    {
                        var inExpressions = varInfo.GetAllRelatedVariables().OfType<IdentifierNameSyntax>().Any(x => x.Identifier.Text == ValueWord);

                        if (inExpressions)
                        {
                            result.AddRange(varInfo.EnvironmentNode.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Accepts only a mutable, non-constant field with the property's static-ness. A
            /// constant, an unresolved name, a local, a method or a readonly field is rejected.
            /// </summary>
            private bool IsIdenTypeCorrect(IdentifierNameSyntax node)
            {
                if (Model.GetConstantValue(node).HasValue)
                    return false;

                var symbolInfo = Model.GetSymbol(node);
                if (symbolInfo == null)
                    return false;

                if (symbolInfo.Kind != SymbolKind.Field)
                    return false;

                if (symbolInfo.IsStatic != IsStatic)
                    return false;

                if ((symbolInfo as IFieldSymbol)?.IsReadOnly ?? false)
                    return false;

                // The lookup takes a second predicate that is false on property declarations,
                // anonymous functions and local functions. The field counts only when the lookup
                // returns the identifier node itself.
                var foundNode = node.FirstAncestorOrSelf(x =>
                                                                (x is MemberAccessExpressionSyntax memberAccess && memberAccess.Name != node) ||
                                                                (x is ConditionalExpressionSyntax conditional && conditional.Condition.Contains(x)),
                                                                x => !(x is PropertyDeclarationSyntax || x is AnonymousFunctionExpressionSyntax || x is LocalFunctionStatementSyntax));
                if (foundNode == null || foundNode != node)
                    return false;

                return true;
            }
        }

        #endregion
    }
}
