/*
 * Reports V3128 when an instance field or trivial property of the constructor's own type is used
 * inside that constructor before the constructor first assigns it. Visiting a qualifying
 * constructor stores its symbol and hooks an after-visit handler. While that symbol is set, the
 * visit methods for assignments, arguments, member and element accesses and variable declarators
 * collect targets, possible uses and ignored expressions into per-constructor lists. When the
 * constructor's visit ends, ApplyRuleV3128 looks for each target's earliest collected use placed
 * before its assignment, applies the remaining exceptions and appends an error. Every list is then
 * cleared for the next constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic rule #V3128 implementation
    /// </summary>
    public class V3128CSharpRule: ISingleErrorCodeRule, IVisitConstructorDeclarationRule, IVisitAssignmentExpressionRule, IVisitArgumentRule, IVisitMemberAccessExpressionRule, IVisitElementAccessExpressionRule, IVisitVariableDeclaratorRule
    {
        /// <summary>
        /// Error code associated with the rule.
        /// </summary>
        public const string errorCode = "V3128";

        /// <summary>
        /// Names matched by IsException5or9or14 (Equals, nameof) against normalized invocation text
        /// or member name, and by IsException12 (Ensures) against the resolved method name.
        /// </summary>
        private const string InvocationNameEquals = "Equals";
        private const string InvocationNameEnsures = "Ensures";
        private const string InvocationNameNameOf = "nameof";

        /// <summary>
        /// Analyzer type.
        /// </summary>
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// Rule's error code 
        /// </summary>
        public string ErrorCode => errorCode;

        /// <summary>
        /// Rule's error level
        /// </summary>
        public uint Level { get; private set; } = 2;

        /// <summary>
        /// See https://cwe.mitre.org/data/definitions/665.html
        /// </summary>
        public uint CWEId => 665;

        /// <summary>
        /// Set only while a qualifying constructor is being walked. Every other visit method does
        /// nothing while it is null, and the after-visit handler resets it.
        /// </summary>
        private ISymbol _constructorSymbol;
        /// <summary>
        /// Assignment targets found in the constructor, at most one per variable because later
        /// entries for the same variable are skipped. The flag is true when the target came from an
        /// assignment or tuple deconstruction and false when it came from a ref or out argument; it
        /// decides whether ApplyRuleV3128 looks up the enclosing assignment or the enclosing
        /// invocation.
        /// </summary>
        private List<Tuple<IdentifierNameSyntax, bool>> _identifiers = new List<Tuple<IdentifierNameSyntax, bool>>();
        /// <summary>
        /// Plain arguments that may read a target before it is assigned.
        /// </summary>
        private List<ArgumentSyntax> _arguments = new List<ArgumentSyntax>();
        /// <summary>
        /// Possible uses are kept here and in the lists below: member and element accesses whose
        /// receiver may be a target, and assignments and initialized declarators whose value may
        /// read one.
        /// </summary>
        private List<MemberAccessExpressionSyntax> _memberAccess = new List<MemberAccessExpressionSyntax>();
        private List<ElementAccessExpressionSyntax> _elementAccess = new List<ElementAccessExpressionSyntax>();
        private List<AssignmentExpressionSyntax> _assignments = new List<AssignmentExpressionSyntax>();
        private List<VariableDeclaratorSyntax> _declarators = new List<VariableDeclaratorSyntax>();
        /// <summary>
        /// Expressions that must not count as uses: arguments and accesses hit by an exception,
        /// plus arguments and accesses that FindUsage finds after a target's assignment. An
        /// assignment or declarator whose value contains any of them is not reported.
        /// </summary>
        private List<ExpressionSyntax> _ignored = new List<ExpressionSyntax>();

        /// <summary>
        /// Method is used for processing <see cref="ConstructorDeclarationSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="ConstructorDeclarationSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            // Constructors chaining to base or this are skipped, as are bodies with neither an
            // assignment nor an argument anywhere. In both cases _constructorSymbol stays null and
            // the other visit methods ignore their nodes.
            if (
                node.Initializer != null ||
                (!node.DescendantNodes().OfType<AssignmentExpressionSyntax>().Any() &&
                !node.DescendantNodes().OfType<ArgumentSyntax>().Any()))
            {
                return;
            }

            // Must be set before the children are visited, since it both gates collection and
            // supplies the containing type that GetIdentifierIfMatch compares targets against.
            _constructorSymbol = model.GetSymbol(node);

            // Analysis is deferred until the whole constructor has been visited, because a use can
            // only be judged once every assignment and access in it has been collected.
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }

        /// <summary>
        /// Casts e.Node to ConstructorDeclarationSyntax, so it expects to run for the constructor
        /// node it was registered for.
        /// </summary>
        private void VisitInfo_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            ApplyRuleV3128(e.Model, e.VisitInfo, (ConstructorDeclarationSyntax)e.Node, e.Results);

            // The rule instance holds all state in fields, so clearing every list here keeps one
            // constructor's data out of the next.
            _constructorSymbol = null;
            _identifiers.Clear();
            _arguments.Clear();
            _memberAccess.Clear();
            _elementAccess.Clear();
            _assignments.Clear();
            _declarators.Clear();
            _ignored.Clear();
        }

        /// <summary>
        /// Method is used for processing <see cref="AssignmentExpressionSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="AssignmentExpressionSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Outside a qualifying constructor nothing is collected.
            if (_constructorSymbol == null)
            {
                return;
            }

            // Compound assignments and assignments inside lambdas neither create a target nor
            // count as a use.
            if (!IsAssignmentMatch(node))
            {
                return;
            }

            // Only a bare name or this.Name that resolves to a suitable instance member yields an
            // identifier; anything else gives null.
            var leftIdentifier = GetIdentifierIfMatch(model, _constructorSymbol, node.Left);
            
            // Only the first assignment recorded for a variable is kept, so a field assigned twice
            // is checked against its first recorded assignment.
            if (leftIdentifier != null &&
                !_identifiers.Any(identifier => model.AreNodesTheSameVariable(identifier.Item1, leftIdentifier)))
            {
                _identifiers.Add(new Tuple<IdentifierNameSyntax, bool>(leftIdentifier, true));
            }

            // The target is still recorded, but the assignment is not kept as a possible use when
            // its right side is a lambda or anonymous method, since that body is not executed
            // where it is created. The same applies when the assignment sits inside
            // Contract.Ensures.
            if (IsLambda(node.Right) || IsException12(model, node))
            {
                return;
            }

            // Kept so FindUsage can check whether its right side reads some other target before
            // that target is assigned.
            _assignments.Add(node);
        }

        /// <summary>
        /// Method is used for processing <see cref="ArgumentSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="ArgumentSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitArgument(SemanticModelAdapter model, VisitInfo visitInfo, ArgumentSyntax node, AnalysisResults results)
        {
            if (_constructorSymbol == null)
            {
                return;
            }

            // In a deconstruction such as (this.a, b) = (x, y), the left-hand tuple's arguments
            // are assignment targets. They are recorded with the assignment flag and never treated
            // as uses.
            if (IsTupleAssignmentArgument(node))
            {
                var argumentIdentifier = GetIdentifierIfMatch(model, _constructorSymbol, node.Expression);
            
                if (argumentIdentifier != null &&
                    !_identifiers.Any(identifier => model.AreNodesTheSameVariable(identifier.Item1, argumentIdentifier)))
                {
                    _identifiers.Add(new Tuple<IdentifierNameSyntax, bool>(argumentIdentifier, true));
                }

                return;
            }

            // These arguments go to _ignored rather than _arguments: those inside lambdas, throw
            // statements, Contract.Ensures or Equals or nameof calls, calls repeated in the
            // enclosing if condition, and expressions known to be non-null.
            if (node.IsInLambda() ||
                IsException7(node) ||
                IsException5or9or14(model, node) ||
                IsException11(model, visitInfo, node.Expression) ||
                IsException12(model, node))
            {
                _ignored.Add(node.Expression);
                return;
            }

            // A ref or out argument counts as an assignment target, recorded with the flag false
            // so its enclosing invocation is used later. It is not kept as a use.
            if (node.RefOrOutKeyword != default)
            {
                var argumentIdentifier = GetIdentifierIfMatch(model, _constructorSymbol, node.Expression);
            
                if (argumentIdentifier != null &&
                    !_identifiers.Any(identifier => model.AreNodesTheSameVariable(identifier.Item1, argumentIdentifier)))
                {
                    _identifiers.Add(new Tuple<IdentifierNameSyntax, bool>(argumentIdentifier, false));
                }

                return;
            }

            _arguments.Add(node);
        }

        /// <summary>
        /// True only for an argument of a tuple that is itself the left side of an assignment; a
        /// tuple on the right, as in a = (x, y), gives false.
        /// </summary>
        private bool IsTupleAssignmentArgument(ArgumentSyntax argument)
        {
            if (argument.Parent is TupleExpressionSyntax tupleExpression &&
                tupleExpression.Parent is AssignmentExpressionSyntax assignmentExpression)
            {
                return assignmentExpression.Left == tupleExpression;
            }

            return false;
        }

        /// <summary>
        /// Method is used for processing <see cref="MemberAccessExpressionSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="MemberAccessExpressionSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            if (_constructorSymbol == null)
            {
                return;
            }

            // With a null identifier, IsMemberAccessException only checks for null-conditional
            // access. The access is ignored when its parent is a member binding or a conditional
            // access, such as a.b in a.b?.c.
            if (IsMemberAccessException(model, node.Parent, null) ||
                node.IsInLambda() ||
                IsException11(model, visitInfo, node.Expression) ||
                IsException12(model, node))
            {
                _ignored.Add(node);
                return;
            }

            _memberAccess.Add(node);
        }

        /// <summary>
        /// Method is used for processing <see cref="ElementAccessExpressionSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="ElementAccessExpressionSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, ElementAccessExpressionSyntax node, AnalysisResults results)
        {
            if (_constructorSymbol == null)
            {
                return;
            }

            // Element accesses take the same exceptions as member accesses, apart from the
            // null-conditional check.
            if (node.IsInLambda() ||
                IsException11(model, visitInfo, node.Expression) ||
                IsException12(model, node))
            {
                _ignored.Add(node);
                return;
            }

            _elementAccess.Add(node);
        }

        /// <summary>
        /// Method is used for processing <see cref="VariableDeclaratorSyntax"/>. 
        /// </summary>
        /// <param name="model">Semantic model corresponding to the node</param>
        /// <param name="visitInfo">Node visit parameters information</param>
        /// <param name="node"><see cref="VariableDeclaratorSyntax"/> node of the abstract syntax tree, subject to comparison.</param>
        /// <param name="results">Result container</param>
        public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
        {
            if (_constructorSymbol == null)
            {
                return;
            }

            // Only declarators with an initializer that is not a lambda, and that are not inside
            // one, are kept, since only the initializer value can read a target.
            if (
                node.Initializer == null ||
                IsLambda(node.Initializer.Value) ||
                node.IsInLambda())
            {
                return;
            }

            _declarators.Add(node);
        }

        /// <summary>
        /// For each recorded target it resolves symbol and type, finds the enclosing assignment or
        /// invocation, and asks FindUsage for the earliest use before it. It reports one error for
        /// each target that passes the exceptions.
        /// </summary>
        private void ApplyRuleV3128(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            foreach (var _identifier in _identifiers)
            {
                var identifierSymbolize = model.GetSymbol(_identifier.Item1);

                if (identifierSymbolize == null)
                {
                    continue;
                }

                var identifierTypeSymbolize = model.GetTypeSymbol(_identifier.Item1);

                // Targets whose type could not be resolved are skipped.
                if (identifierTypeSymbolize == null ||
                    identifierTypeSymbolize.TypeKind == TypeKind.Error ||
                    identifierTypeSymbolize.TypeKind == TypeKind.Unknown)
                {
                    continue;
                }

                // Read-only fields can only be assigned in constructors or initializers, so a
                // helper method cannot have set them and IsException6 is not consulted for them.
                var isReadOnlyField = (identifierSymbolize.Kind == SymbolKind.Field) && (identifierSymbolize as IFieldSymbol).IsReadOnly;
            
                ExpressionSyntax identifierParent;

                // The flag chooses the container to exclude: the assignment for targets found by
                // assignment, the invocation for ref or out arguments.
                if (_identifier.Item2)
                {
                    identifierParent = GetParentAssignment(_identifier.Item1);
                }
                else
                {
                    identifierParent = GetParentInvocation(_identifier.Item1);
                }

                // A ref or out argument that lies in no invocation's argument list, for example
                // one passed to an object creation outside any call, has no parent invocation and
                // is not reported.
                if (identifierParent == null)
                {
                    continue;
                }

                var usageNode = FindUsage(model, visitInfo, identifierParent, _identifier.Item1);

                if (usageNode == null)
                {
                    continue;
                }

                // The usage position limits IsException6 to calls and property reads placed before
                // the use.
                if (!isReadOnlyField && IsException6(model, node, _identifier.Item1, identifierSymbolize, usageNode.SpanStart))
                {
                    continue;
                }

                // Fields are named field and every other kind is named property, which holds
                // because GetIdentifierIfMatch admits only fields and properties.
                var message = string.Format(AnalyzerResources.V3128Message, _identifier.Item1.GetNormalizedText(), identifierSymbolize.Kind == SymbolKind.Field ? "field" : "property");

                var mainLineNumber = _identifier.Item1.GetLineNumber();

                var usageLine = usageNode.GetLineNumber();
                var lines = usageLine != mainLineNumber ? new List<int>() { usageLine, mainLineNumber } : new List<int>() { usageLine };

                results.AppendError(this, lines, message, "", Level);
            }
        }

        /// <summary>
        /// Searches the collected arguments, member accesses, element accesses, assignments and
        /// declarators for one that reads the identifier's variable and starts before the
        /// identifier. It returns the candidate with the smallest start position, or null if none.
        /// </summary>
        private SyntaxNode FindUsage(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expressionToExclude, IdentifierNameSyntax identifier)
        {
            SyntaxNode usage = null;

            var identifierSpanStart = identifier.SpanStart;

            // Arguments whose expression is the same variable; those starting before the target
            // are possible uses.
            var allArgs = _arguments.Where(arg => model.AreNodesTheSameVariable(arg.Expression, identifier));
            var beforeArgs = allArgs.Where(arg => arg.SpanStart < identifierSpanStart);

            // Arguments for the same variable placed after the target go into _ignored, so
            // assignments and declarators containing them are not reported. They stay there for
            // the remaining targets of this constructor until the handler clears the list.
            _ignored.AddRange(allArgs.Except(beforeArgs).Select(arg => arg.Expression));

            // Takes the first matching argument in collection order, then SelectUsage compares its
            // start with the other categories.
            var argument = beforeArgs.FirstOrDefault();

            if (argument != null)
            {
                usage = SelectUsage(usage, argument);
            }

            // Member accesses count when their receiver, the part before the dot, is the variable,
            // as in _name.Length. Accesses after the target go to _ignored in the same way.
            var allMemberAccess = _memberAccess.Where(access => model.AreNodesTheSameVariable(access.Expression, identifier));
            var beforeMemberAccess = allMemberAccess.Where(access => access.SpanStart < identifierSpanStart);

            _ignored.AddRange(allMemberAccess.Except(beforeMemberAccess));

            var memberAccess = beforeMemberAccess.FirstOrDefault();

            if (memberAccess != null)
            {
                usage = SelectUsage(usage, memberAccess);
            }

            // Element accesses are matched the same way on the indexed expression, as in
            // _items[0].
            var allElementAccess = _elementAccess.Where(access => model.AreNodesTheSameVariable(access.Expression, identifier));
            var beforeElementAccess = allElementAccess.Where(access => access.SpanStart < identifierSpanStart);

            _ignored.AddRange(allElementAccess.Except(beforeElementAccess));

            var elementAccess = beforeElementAccess.FirstOrDefault();

            if (elementAccess != null)
            {
                usage = SelectUsage(usage, elementAccess);
            }

            // An assignment counts when it starts before the target, does not assign the same
            // variable, and its right side reads the variable outside a lambda and not as a member
            // of another object.
            var assignment = _assignments.Where(assign =>
            {
                if (
                    assign.SpanStart < identifierSpanStart &&
                    !model.AreNodesTheSameVariable(assign.Left, identifier) &&
                    assign
                        .Right
                        .DescendantNodesAndSelf()
                        .OfType<IdentifierNameSyntax>()
                        .Any(ident =>
                            model.AreNodesTheSameVariable(ident, identifier) &&
                            !IsMemberAccessException(model, ident.Parent, identifier) &&
                            !ident.IsInLambda()))
                {
                    // The assignment is still rejected if its right side contains the target's own
                    // assignment or invocation, compared with CompareExpressions, or any
                    // expression already in _ignored.
                    if (!assign
                            .Right
                            .DescendantNodesAndSelf()
                            .OfType<ExpressionSyntax>()
                            .Any(expr => model.CompareExpressions(expr, expressionToExclude)))
                    {
                        return !assign
                            .Right
                            .DescendantNodesAndSelf()
                            .OfType<ExpressionSyntax>()
                            .Any(expr => _ignored.Contains(expr));
                    }
                }

                return false;
            }).FirstOrDefault();

            if (assignment != null)
            {
                usage = SelectUsage(usage, assignment);
            }

            // Declarators apply the same tests to their initializer value, without the left-side
            // check, since a declarator in a constructor body declares a local.
            var foundDeclarator = _declarators.Where(declarator =>
            {
                if (declarator.SpanStart < identifierSpanStart)
                {
                    if (declarator
                        .Initializer
                        .Value
                        .DescendantNodesAndSelf()
                        .OfType<IdentifierNameSyntax>()
                        .Any(ident =>
                            model.AreNodesTheSameVariable(ident, identifier) &&
                            !IsMemberAccessException(model, ident.Parent, identifier) &&
                            !ident.IsInLambda()))
                    {
                        if (!declarator
                                .Initializer
                                .Value
                                .DescendantNodesAndSelf()
                                .OfType<ExpressionSyntax>()
                                .Any(expr => model.CompareExpressions(expr, expressionToExclude)))
                        {
                            return !declarator
                                .Initializer
                                .Value
                                .DescendantNodesAndSelf()
                                .OfType<ExpressionSyntax>()
                                .Any(expr => _ignored.Contains(expr));
                        }
                    }
                }

                return false;
            }).FirstOrDefault();

            if (foundDeclarator != null)
            {
                usage = SelectUsage(usage, foundDeclarator);
            }

            return usage;
        }

        /// <summary>
        /// Keeps whichever node starts earlier, and keeps the current one on a tie. With current at
        /// 40 and candidate at 25 the result is the candidate.
        /// </summary>
        private SyntaxNode SelectUsage(SyntaxNode current, SyntaxNode candidate)
        {
            if (current == null)
            {
                return candidate;
            }

            if (candidate.SpanStart < current.SpanStart)
            {
                return candidate;
            }

            return current;
        }

        /// <summary>
        /// Tells whether a reference should not count as a use. A null-conditional parent is always
        /// excluded. With an identifier given, a simple member access is also excluded when the
        /// identifier is neither its receiver nor the name after this, as with other._name.
        /// </summary>
        private bool IsMemberAccessException(SemanticModelAdapter model, SyntaxNode node, IdentifierNameSyntax identifier)
        {
            if (node.Kind() == SyntaxKind.MemberBindingExpression ||
                node.Kind() == SyntaxKind.ConditionalAccessExpression)
            {
                return true;
            }

            if (identifier == null)
            {
                return false;
            }

            if (node.Kind() == SyntaxKind.SimpleMemberAccessExpression)
            {
                var access = node as MemberAccessExpressionSyntax;

                // For _name.Length the receiver matches and for this._name the name matches, so
                // both return false; other._name returns true.
                if (!model.AreNodesTheSameVariable(access.Expression, identifier) &&
                    !(access.Expression.Kind() == SyntaxKind.ThisExpression && model.AreNodesTheSameVariable(access.Name, identifier)))
                {
                    return true;
                }

                return false;
            }
            
            return false;
        }

        /// <summary>
        /// Parentheses are skipped first, so (x =&gt; x) still counts as a lambda.
        /// </summary>
        private bool IsLambda(ExpressionSyntax expression)
        {
            var expr = expression.SkipParenthesize();
			return expr.Kind() == SyntaxKind.SimpleLambdaExpression || expr.Kind() == SyntaxKind.ParenthesizedLambdaExpression || expr.Kind() == SyntaxKind.AnonymousMethodExpression;
		}

        /// <summary>
        /// Decides whether an argument belongs to an Equals or nameof call, or to a call that also
        /// appears in the condition of the nearest enclosing if.
        /// </summary>
        private bool IsException5or9or14(SemanticModelAdapter model, ArgumentSyntax arg)
        {
            var invocation = GetParentInvocation(arg);

            if (invocation == null)
            {
                return false;
            }

            // Compared as normalized text, so a bare Equals(...) or nameof(...) matches, while
            // obj.Equals(...) is caught by the member-name check below.
            var invocationName = invocation.Expression.GetNormalizedText();

            if (invocationName == InvocationNameEquals || invocationName == InvocationNameNameOf)
            {
                return true;
            }

            if (invocation.Expression is MemberAccessExpressionSyntax && 
                (invocation.Expression as MemberAccessExpressionSyntax).Name.GetNormalizedText() == InvocationNameEquals)
            {
                return true;
            }

            // Only the nearest enclosing if statement is examined: the loop returns at the first
            // one, whether or not its condition holds an equal invocation.
            for (SyntaxNode node = invocation; node != null; node = node.Parent)
            {
                if (node.Kind() == SyntaxKind.IfStatement)
                {
                    return (node as IfStatementSyntax)
                        .Condition
                        .DescendantNodesAndSelf()
                        .OfType<InvocationExpressionSyntax>()
                        .Any(inv => model.AreInvocationElementsEqual(inv, invocation));
                }
            }

            return false;
        }

        /// <summary>
        /// Finds whether the target may already have been assigned before the use. That is the case
        /// when a call to a method of the same type, or a read of a property of the same type, has
        /// a source body containing a simple assignment to it.
        /// </summary>
        private bool IsException6(SemanticModelAdapter model, ConstructorDeclarationSyntax node, IdentifierNameSyntax identifier, ISymbol identifierSymbol, int usageSpanStart)
        {
            foreach (var invocation in node.DescendantNodes().OfType<InvocationExpressionSyntax>().Where(invocation => invocation.SpanStart < usageSpanStart))
            {
                var invocationSymbol = model.GetSymbol(invocation);

                if (invocationSymbol == null)
                {
                    continue;
                }

                // Only members of the target's own containing type that have source are inspected,
                // and only their first declaration.
                if (!invocationSymbol.ContainingType.EqualsSymbol(identifierSymbol.ContainingType, false) || !invocationSymbol.DeclaringSyntaxReferences.Any())
                {
                    continue;
                }

                var declaringSyntaxReferences = invocationSymbol.DeclaringSyntaxReferences;

                if (declaringSyntaxReferences[0].GetSyntax() is MethodDeclarationSyntax syntax)
                {
                    // Covers both block-bodied and expression-bodied methods.
                    var body = (CSharpSyntaxNode)syntax.Body ?? syntax.ExpressionBody;

                    if (body != null && HasAssignInBody(model, identifier, body))
                    {
                        return true;
                    }
                }
            }
            
            // The second pass looks at identifiers that resolve to properties of the same type,
            // since an accessor can also assign the target.
            foreach (var invocation in node.DescendantNodes().OfType<IdentifierNameSyntax>().Where(invocation => invocation.SpanStart < usageSpanStart))
            {
                var invocationSymbol = model.GetSymbol(invocation);

                if (invocationSymbol == null)
                {
                    continue;
                }

                if (!invocationSymbol.ContainingType.EqualsSymbol(identifierSymbol.ContainingType, false) ||
                    invocationSymbol.Kind != SymbolKind.Property ||
                    !invocationSymbol.DeclaringSyntaxReferences.Any())
                {
                    continue;
                }

                var declaringSyntaxReferences = invocationSymbol.DeclaringSyntaxReferences;
            
                if (declaringSyntaxReferences[0].GetSyntax() is PropertyDeclarationSyntax syntax)
                {
                    // An expression-bodied property is searched directly; otherwise only accessors
                    // with a block body are searched.
                    if (syntax.ExpressionBody?.Expression != null)
                    {
                        if (HasAssignInBody(model, identifier, syntax.ExpressionBody.Expression))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (syntax.AccessorList?.Accessors is { } accessors)
                        {
                            foreach (var accessor in syntax.AccessorList.Accessors)
                            {
                                if (accessor.Body != null && HasAssignInBody(model, identifier, accessor.Body))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the argument's invocation lies anywhere inside a throw statement, as in throw
        /// new X(Describe(_name)).
        /// </summary>
        private bool IsException7(ArgumentSyntax arg)
        {
            var invocation = GetParentInvocation(arg);

            if (invocation == null)
            {
                return false;
            }

            for (SyntaxNode node = invocation; node != null; node = node.Parent)
            {
                if (node.Kind() == SyntaxKind.ThrowStatement)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the expression is not this or base, has a reference or nullable type, and the
        /// virtual-value analysis of the enclosing container has it set to a non-null value. Such
        /// an expression is then ignored as a use.
        /// </summary>
        private bool IsException11(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression)
        {
            if (expression.Kind() == SyntaxKind.ThisExpression ||
                expression.Kind() == SyntaxKind.BaseExpression)
            {
                return false;
            }

            if (model.GetTypeSymbol(expression).IsReferenceTypeOrNullable() == false)
            {
                return false;
            }

            var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);

            if (virtualValue.State == VirtualState.Set)
            {
                return virtualValue.IsNull == false;
            }

            return false;
        }

        /// <summary>
        /// True when the node or any ancestor is a call resolving to Ensures of
        /// System.Diagnostics.Contracts.Contract. The match goes by symbol, so another method named
        /// Ensures does not qualify.
        /// </summary>
        private bool IsException12(SemanticModelAdapter model, SyntaxNode node)
        {
            for (SyntaxNode currentNode = node; currentNode != null; currentNode = currentNode.Parent)
            {
                if (currentNode.Kind() == SyntaxKind.InvocationExpression)
                {
                    var symbol = model.GetSymbol(currentNode) as IMethodSymbol;

                    if (symbol != null)
                    {
                        if (symbol.Name == InvocationNameEnsures)
                        {
                            if (symbol.ContainingType.FullName() == typeof(System.Diagnostics.Contracts.Contract).FullName)
                            {
                                return true;
                            }
                        }
                    }                  
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts only a plain = assignment, rejecting forms like += and any assignment inside a
        /// lambda.
        /// </summary>
        private bool IsAssignmentMatch(AssignmentExpressionSyntax assign)
        {
            return 
                assign.Kind() == SyntaxKind.SimpleAssignmentExpression &&
                !assign.IsInLambda();
        }

        /// <summary>
        /// Returns the name node only for a bare identifier or this.Name that refers to a
        /// source-declared instance field or trivial property of the constructor's type. That
        /// member must have no initializer, or only a null one; otherwise the result is null.
        /// </summary>
        private IdentifierNameSyntax GetIdentifierIfMatch(SemanticModelAdapter model, ISymbol constructorSymbol, ExpressionSyntax expr)
        {
            var identifier = expr as IdentifierNameSyntax;

            if (identifier == null)
            {
                var memberAccess = expr as MemberAccessExpressionSyntax;

                if (memberAccess != null && memberAccess.Expression is ThisExpressionSyntax)
                {
                    identifier = memberAccess.Name as IdentifierNameSyntax;
                }

                if (identifier == null)
                {
                    return null;
                }
            }

            var symbol = model.GetSymbol(identifier);

            if (symbol == null ||
                !(
                    (symbol.Kind == SymbolKind.Field || symbol.Kind == SymbolKind.Property) &&
                    symbol.ContainingType.EqualsSymbol(constructorSymbol.ContainingType, false) &&
                    !symbol.IsStatic &&
                    symbol.DeclaringSyntaxReferences.Any()))
            {
                return null;
            }

            if (symbol is IPropertySymbol property)
            {
                // A false or null answer from IsTrivialProperty rejects the property.
                if (model.IsTrivialProperty(property, false) != true)
                {
                    return null;
                }
            }

            var declaration = symbol.DeclaringSyntaxReferences[0].GetSyntax();

            if (declaration is PropertyDeclarationSyntax propertyDeclaration)
            {
                var initializer = propertyDeclaration.Initializer;
            
                // A member initialized in its declaration, for example int _count = 5, cannot be
                // read uninitialized, so it is not a target; an initializer of null still counts
                // as uninitialized.
                if (initializer != null && initializer.Value.SkipParenthesize().Kind() != SyntaxKind.NullLiteralExpression)
                {
                    return null;
                }
            }

            if (declaration is VariableDeclaratorSyntax variableDeclarator)
            {
                var initializer = variableDeclarator.Initializer;
                
                if (initializer != null && initializer.Value.SkipParenthesize().Kind() != SyntaxKind.NullLiteralExpression)
                {
                    return null;
                }
            }

            return identifier;
        }

        /// <summary>
        /// Returns the nearest enclosing simple assignment, the node itself included, so for a
        /// tuple target it reaches the deconstruction assignment.
        /// </summary>
        private AssignmentExpressionSyntax GetParentAssignment(SyntaxNode node)
        {
            for (SyntaxNode currentNode = node; currentNode != null; currentNode = currentNode.Parent)
            {
                if (currentNode.Kind() == SyntaxKind.SimpleAssignmentExpression)
                {
                    return currentNode as AssignmentExpressionSyntax;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up to the first argument list owned by an invocation, passing over argument lists
        /// of object creations, so in Log(new X(out _a)) the result is the Log call.
        /// </summary>
        private InvocationExpressionSyntax GetParentInvocation(SyntaxNode node)
        {
            for (SyntaxNode currentNode = node; currentNode != null; currentNode = currentNode.Parent)
            {
                if (currentNode.Kind() == SyntaxKind.ArgumentList && currentNode.Parent.Kind() == SyntaxKind.InvocationExpression)
                {
                    return currentNode.Parent as InvocationExpressionSyntax;
                }
            }

            return null;
        }

        /// <summary>
        /// Reports whether any simple assignment inside the given node writes the same variable as
        /// the identifier.
        /// </summary>
        internal static bool HasAssignInBody(SemanticModelAdapter model, IdentifierNameSyntax identifier, SyntaxNode declaration)
        {
            return declaration.DescendantNodes().OfType<AssignmentExpressionSyntax>().Any(assign =>
                assign.Kind() == SyntaxKind.SimpleAssignmentExpression &&
                model.AreNodesTheSameVariable(assign.Left, identifier));
        }
    }
}
