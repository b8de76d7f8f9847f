/*
 * Reports reference-typed members that a finalizer dereferences while they may still be null.
 * Visiting a destructor collects the names it dereferences and the calls it makes into
 * InterestedNode, gathers assignments from every member of the containing type into
 * ChangedVariables, and tags the visit with an empty suspect list. Identifier visits, and
 * virtual-value evaluation of the bodies of same-class methods the finalizer calls, test each
 * collected name against flow values, accessibility, initializers, constructors and assignments,
 * adding suspects to that list. Once the destructor's visit ends, one error lists the suspects.
 * Visiting a constructor, property, operator or method sets Disable until that visit finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using System;
using CommonTypes = BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3100CSharpRule : ISingleErrorCodeRule,
        IVisitConstructorDeclarationRule,
        IVisitPropertyDeclarationRule,
        IVisitOperatorDeclarationRule,
        IVisitMethodDeclarationRule,
        IVisitInvocationExpressionRule,
        IVisitIdentifierNameRule,
        IVisitDestructorDeclarationRule,
        IDisableableRule
    {
        /// <summary>
        /// Rule identifier; CWEId below maps it to CWE-476, NULL pointer dereference.
        /// </summary>
        public const string errorCode = "V3100";
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 3;

        public bool Disable { get; set; }

        public uint CWEId => 476;

        /// <summary>
        /// Sets Disable on entry and clears it through the after-visit handler, so the flag is true
        /// only while one of these four declaration kinds is being visited.
        /// </summary>
        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            Disable = true;
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }

        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            Disable = true;
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }

        public void VisitOperatorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, OperatorDeclarationSyntax node, AnalysisResults results)
        {
            Disable = true;
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            Disable = true;
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }

        private void VisitInfo_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            Disable = false;
        }

        /// <summary>
        /// Candidate nodes from the most recent destructor visit; identifier and invocation checks
        /// do nothing while it is null or lacks the node.
        /// </summary>
        private List<ExpressionSyntax> InterestedNode { get; set; }

        /// <summary>
        /// Walks a body and records the expressions it dereferences: a plain name before '.' or
        /// '[', the member name after this. or base., and calls to a plain name or to this./base.
        /// methods.
        /// </summary>
        private class InterestingNodesCollector : CSharpSyntaxWalker
        {
            private SemanticModelAdapter Model { get; set; }
            private bool IgnoreConditions { get; set; }
            private int IfCounter { get; set; }
            /// <summary>
            /// With IgnoreConditions false, every node is collected. With it true, collection stops
            /// inside any if branch and after the first return reached in walk order. Assigning
            /// this property only sets the stored flag.
            /// </summary>
            private bool CanCollect
            {
                get
                {
                    return !IgnoreConditions || (canCollect && IfCounter == 0);
                }
                set
                {
                    canCollect = value;
                }
            }

            /// <summary>
            /// Owned by this walker and handed out through InterestingNodes.
            /// </summary>
            private List<ExpressionSyntax> interestingNodes = new List<ExpressionSyntax>(16);

            public List<ExpressionSyntax> InterestingNodes => interestingNodes;

            private bool canCollect = true;

            public InterestingNodesCollector(SemanticModelAdapter model, bool ignoreConditions)
                : base(SyntaxWalkerDepth.Node)
            {
                this.Model = model;
                this.IgnoreConditions = ignoreConditions;
            }

            /// <summary>
            /// Children are walked first, so in a.b.c the inner access records 'a' before the outer
            /// access is checked; 'a.b' itself is not an identifier and is skipped.
            /// </summary>
            public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
            {
                base.VisitMemberAccessExpression(node);
                if (CanCollect)
                {
                    if (node.Expression.Kind() == SyntaxKind.IdentifierName)
                        InterestingNodes.Add(node.Expression);
                    if (node.Expression.Kind() == SyntaxKind.ThisExpression ||
                        node.Expression.Kind() == SyntaxKind.BaseExpression)
                        InterestingNodes.Add(node.Name);
                }
            }

            public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
            {
                base.VisitElementAccessExpression(node);
                if (CanCollect && node.Expression.Kind() == SyntaxKind.IdentifierName)
                    InterestingNodes.Add(node.Expression);
            }

            /// <summary>
            /// Only calls with an unqualified or this./base. target are kept, so the destructor
            /// visit can follow them into methods of the same class; calls such as x.M() are
            /// skipped here.
            /// </summary>
            public override void VisitInvocationExpression(InvocationExpressionSyntax node)
            {
                base.VisitInvocationExpression(node);
                if (CanCollect)
                {
                    if (node.Expression.Kind() == SyntaxKind.IdentifierName)
                        InterestingNodes.Add(node);
                    if (node.Expression is MemberAccessExpressionSyntax expression)
                    {
                        if (expression.Expression.Kind() == SyntaxKind.ThisExpression
                            || expression.Expression.Kind() == SyntaxKind.BaseExpression)
                        {
                            InterestingNodes.Add(node);
                        }
                    }
                }
            }

            /// <summary>
            /// The return's expression is still walked before collection stops, so a dereference
            /// inside the returned value is recorded.
            /// </summary>
            public override void VisitReturnStatement(ReturnStatementSyntax node)
            {
                base.VisitReturnStatement(node);
                if (IgnoreConditions)
                    CanCollect = false;
            }

            /// <summary>
            /// The condition is walked at the current depth, so its dereferences count even in a
            /// called method; only the branches run with IfCounter raised. A return inside a branch
            /// still stops collection for everything after the if.
            /// </summary>
            public override void VisitIfStatement(IfStatementSyntax node)
            {
                node.Condition.Accept(this);
                IfCounter++;
                node.Statement?.Accept(this);
                node.Else?.Accept(this);
                IfCounter--;
            }

            /// <summary>
            /// A try block is skipped when a clause would catch the NullReferenceException: catch
            /// (Exception), catch (SystemException), catch (NullReferenceException) or a bare
            /// catch. Catch and finally bodies are always walked.
            /// </summary>
            public override void VisitTryStatement(TryStatementSyntax node)
            {
                bool containsCatchAllClause = false;
                foreach (var catchClause in node.Catches)
                {
                    if (catchClause.Declaration != null)
                    {
                        ITypeSymbol catchType = Model.GetTypeSymbol(catchClause.Declaration.Type);
                        if (catchType != null &&
                            (catchType.FullName() == typeof(Exception).FullName ||
                             catchType.FullName() == typeof(SystemException).FullName ||
                             catchType.FullName() == typeof(NullReferenceException).FullName))
                        {
                            containsCatchAllClause = true;
                        }
                    }
                    else
                    {
                        containsCatchAllClause = true;
                    }
                }
                if (!containsCatchAllClause)
                    node.Block.Accept(this);
                foreach (var catchClause in node.Catches)
                {
                    catchClause.Accept(this);
                }
                if (node.Finally != null)
                    node.Finally.Accept(this);
            }
        }

        /// <summary>
        /// Assignments found in every member of the type owning a visited destructor; checked by
        /// CheckIdentifierName for assignments that may store null.
        /// </summary>
        private List<ExpressionSyntax> ChangedVariables { get; set; } = new List<ExpressionSyntax>();

        /// <summary>
        /// Evaluates a called method's body with virtual values and runs the same identifier check
        /// on each name, using the callee's own collected nodes.
        /// </summary>
        private class BlockVirtualValuesEvaluatorForV3100 : BlockVirtualValuesEvaluator
        {
            public V3100CSharpRule CurrentRule { get; set; }

            public VisitInfo VisitInfo { get; set; }

            public List<ExpressionSyntax> InterestedNode { get; set; }

            public List<ExpressionSyntax> ChangedVariables { get; set; }

            public BlockVirtualValuesEvaluatorForV3100(V3100CSharpRule currentRule, VisitInfo visitInfo, List<ExpressionSyntax> interestedNode, List<ExpressionSyntax> changedVariables, BlockSyntax block)
                : base(visitInfo.Model, block, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
            {
                this.CurrentRule = currentRule;
                this.VisitInfo = visitInfo;
                this.InterestedNode = interestedNode;
                this.ChangedVariables = changedVariables;
            }

            public override void VisitIdentifierName(IdentifierNameSyntax node)
            {
                base.VisitIdentifierName(node);
                CheckIdentifierName(this.CurrentRule, this.Model, this.VisitInfo, node, this.InterestedNode, this.ChangedVariables);
            }
        }

        /// <summary>
        /// Nodes are collected with IgnoreConditions false, so dereferences inside if branches and
        /// after returns in the finalizer count too.
        /// </summary>
        public void VisitDestructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, DestructorDeclarationSyntax node, AnalysisResults results)
        {
            InterestingNodesCollector interestingNodesCollector = new InterestingNodesCollector(model, false);
            interestingNodesCollector.Visit(node);
            InterestedNode = interestingNodesCollector.InterestingNodes;
            node.UpToKind(SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration);

            // Every declaration of every member is scanned, so assignments in methods, properties
            // and constructors all reach ChangedVariables.
            var nodeSymbol = model.GetSymbol(node);
            var containerType = nodeSymbol?.ContainingType;
            if (containerType != null)
            {
                foreach (var member in containerType.GetMembers())
                {
                    foreach (var reference in member.DeclaringSyntaxReferences)
                    {
                        var currentNode = reference.GetSyntax();
                        if (currentNode != null)
                        {
                            ChangedVariables.AddRange(ChangedVariablesCollector.Collect(model, currentNode, true, true));
                        }
                    }
                }
            }

            // The empty list is the collection point AppendError adds to through GetLastTag;
            // without it, suspects found during this visit are dropped.
            visitInfo.Tag.Set(this, new List<IdentifierNameSyntax>());
            visitInfo.AfterNodeVisit += VisitInfo_AfterDestructorVisit;
        }

        /// <summary>
        /// A name dereferenced several times appears once in the message but adds every line. Lines
        /// of nodes from another syntax tree, such as another partial file, are left out; the
        /// destructor's own line is always added.
        /// </summary>
        private void VisitInfo_AfterDestructorVisit(object sender, AfterBlockVisitEventArgs e)
        {
            var list = e.VisitInfo.Tag.Get<List<IdentifierNameSyntax>>(this);
            if (list == null || list.Count == 0)
                return;

            // For names a and b this produces "'a', 'b' variables"; for one name, "'a' variable".
            var variables = list
                .Select(i => $"'{i}'")
                .Distinct()
                .ToList();

            e.Results.AppendError(this, list.Where(i => e.Node.SyntaxTree == i.SyntaxTree).Select(i => i.GetLineNumber()).Concat(new[] { e.Node.GetLineNumber() }),
                string.Format(AnalyzerResources.V3100Message),
                string.Format(AnalyzerResources.V3100VerboseMessage, variables.Count == 1 ? variables.First() + " variable" : string.Join(", ", variables) + " variables"));
        }

        /// <summary>
        /// Follows a call made directly from the finalizer into a same-class method with a body,
        /// then checks that body with collection limited to its unconditional part before any
        /// return.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (InterestedNode?.Contains(node) != true)
                return;

            if (!node.IsMemberThisClass(model, true))
                return;

            // Only the first declaration is used; calls resolving to something other than a method
            // declaration, such as a local function, are skipped.
            if (!(model.GetSymbol(node)?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is MethodDeclarationSyntax methodDeclaration))
                return;

            if (methodDeclaration.Body == null)
                return;

            var interestingNodesCollector = new InterestingNodesCollector(model, true);
            interestingNodesCollector.Visit(methodDeclaration);
            new BlockVirtualValuesEvaluatorForV3100(this, visitInfo, interestingNodesCollector.InterestingNodes, ChangedVariables, methodDeclaration.Body).Evaluate(methodDeclaration.Body);
        }

        public void VisitIdentifierName(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax node, AnalysisResults results)
        {
            CheckIdentifierName(this, model, visitInfo, node, InterestedNode, ChangedVariables);
        }

        /// <summary>
        /// Decides whether a collected name is a suspect. The order matters: a known flow value
        /// settles it first, then non-private members that are not readonly fields, non-trivial
        /// properties, initializer and constructor coverage, and finally assignments seen elsewhere
        /// in the type.
        /// </summary>
        private static void CheckIdentifierName(V3100CSharpRule currentRule, SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax node, List<ExpressionSyntax> interestedNode, List<ExpressionSyntax> changedVariables)
        {
            if (interestedNode?.Contains(node) != true)
                return;

            // When a full expression exists, the name must lie inside the target of a member or
            // element access in it; a name that is only an argument is ignored. With no full
            // expression, the check continues.
            var fullExpression = node.GetFullExpression(true, true);

            var usedAsInvocationTarget = false;
            if (fullExpression != null)
            {
                foreach (var memberAccess in fullExpression.DescendantNodesAndSelf(null, false).OfType<MemberAccessExpressionSyntax>())
                    if (memberAccess.Expression.DescendantNodesAndSelf(null, false).Contains(node))
                        usedAsInvocationTarget = true;

                var used_as_element_access_target = false;
                foreach (var elementAccess in fullExpression.DescendantNodesAndSelf(null, false).OfType<ElementAccessExpressionSyntax>())
                    if (elementAccess.Expression.DescendantNodesAndSelf(null, false).Contains(node))
                        used_as_element_access_target = true;

                if (!usedAsInvocationTarget && !used_as_element_access_target)
                    return;
            }

            // A set virtual value decides alone: possibly null reports, otherwise the name is
            // cleared without looking at declarations.
            var referenceValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, node, true);
            if (referenceValue.State == VirtualState.Set)
            {
                if (referenceValue.isNullOrPotentialNull)
                    V3100CSharpRule.AppendError(currentRule, visitInfo, node);
                return;
            }

            // Locals and parameters are left out; a member whose type cannot be resolved is still
            // checked because only a definite value type returns here.
            var nodeSymbol = model.GetSymbol(node);
            if (nodeSymbol == null || !nodeSymbol.IsKindEqual(SymbolKind.Property, SymbolKind.Field) ||
                model.GetTypeSymbol(node)?.IsReferenceType == false)
                return;

            var isReadOnlyField = nodeSymbol is IFieldSymbol fieldSymbol && fieldSymbol.IsReadOnly;

            // A non-private member could be set to null from outside, so it is reported; a
            // readonly field of any accessibility continues, since only its own type's
            // constructors or initializer can assign it.
            if (nodeSymbol.DeclaredAccessibility != Microsoft.CodeAnalysis.Accessibility.Private && !isReadOnlyField)
            {
                AppendError(currentRule, visitInfo, node);
                return;
            }

            if (nodeSymbol is IPropertySymbol propertySymbol)
            {
                var isTrivial = TypeUtils.IsTrivialProperty(model, propertySymbol, false);
                if(isTrivial != true)
                {
                    AppendError(currentRule, visitInfo, node);
                    return;
                }
            }

            // True when neither the initializer nor the constructors guarantee a non-null value.
            if (CheckInitializer(model, node, nodeSymbol))
            {
                AppendError(currentRule, visitInfo, node);
                return;
            }

            // An entry that is not directly under an assignment, or whose assignment's right side
            // may be null, marks the name; 'items = new List<int>()' does not, 'items = null'
            // does.
            var usedAsChangedVariable = false;
            foreach (var variable in changedVariables)
            {
                if (SyntaxNodeUtils.CompareExpressions(model, node, variable, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    var assignment = variable.Parent as AssignmentExpressionSyntax;
                    if (assignment == null ||
                        CanExpressionBeNull(model, assignment.Right))
                    {
                        usedAsChangedVariable = true;
                    }
                }
            }

            if (usedAsChangedVariable)
            {
                AppendError(currentRule, visitInfo, node);
            }
        }

        /// <summary>
        /// Returns false only for a null-proof expression: a non-null constant ("x" or 5), new T(),
        /// new { }, new T[n], or a call whose annotation marks the return value not null. 'null'
        /// gives true, as does any unannotated call or plain variable.
        /// </summary>
        private static bool CanExpressionBeNull(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            var constant = model.GetConstantValue(expression);
            if (constant.HasValue)
                return constant.Value == null;
            var kind = expression.Kind();
            if (kind == SyntaxKind.ObjectCreationExpression
                || kind == SyntaxKind.AnonymousObjectCreationExpression
                || kind == SyntaxKind.ArrayCreationExpression)
                return false;
            if (expression is InvocationExpressionSyntax invocation &&
                model.GetMethodAnnotation(invocation)?.ReturnValue?.IsNotNull == true)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts from the declaration's initializer; a non-trivial property or a missing
        /// initializer counts as possibly null. Only when still possibly null are explicit
        /// constructors checked.
        /// </summary>
        private static bool CheckInitializer(SemanticModelAdapter model, IdentifierNameSyntax node, ISymbol nodeSymbol)
        {
            var canBeNull = true;
            var nodeSyntax = nodeSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            if (nodeSymbol is IPropertySymbol propertySymbol)
            {
                var isTrivial = TypeUtils.IsTrivialProperty(model, propertySymbol, false);
                if (isTrivial == true)
                {
                    var propertyDeclaration = nodeSyntax as PropertyDeclarationSyntax;
                    if (propertyDeclaration?.Initializer?.Value != null)
                        canBeNull = CanExpressionBeNull(model, propertyDeclaration.Initializer.Value);
                    else
                        canBeNull = true;
                }
                else
                {
                    canBeNull = true;
                }
            }
            else
            {
                var variableDeclarator = nodeSyntax as VariableDeclaratorSyntax;
                if (variableDeclarator?.Initializer?.Value != null)
                    canBeNull = CanExpressionBeNull(model, variableDeclarator.Initializer.Value);
                else
                    canBeNull = true;
            }

            var containingType = nodeSymbol.ContainingType;
            if (containingType != null && canBeNull)
            {
                // Each explicit constructor must either chain through this(...) or assign the
                // member; one that does neither makes the result true and ends the scan. Otherwise
                // the last matching assignment seen decides.
                foreach (var member in containingType.GetMembers().Where(m => m.Kind == SymbolKind.Method))
                {
                    if (member is IMethodSymbol method && method.MethodKind == MethodKind.Constructor &&
                        !method.IsImplicitlyDeclared)
                    {
                        var checkOtherInitializers = false;
                        foreach (var reference in method.DeclaringSyntaxReferences)
                        {
                            // A constructor chaining through this(...) counts as covering the
                            // member without its own assignment.
                            if (reference.GetSyntax() is ConstructorDeclarationSyntax constructorSyntax && constructorSyntax.Initializer?.Kind() == SyntaxKind.ThisConstructorInitializer)
                            {
                                checkOtherInitializers = true;
                                continue;
                            }
                            foreach (var expression in reference.GetSyntax().DescendantNodesAndSelf().OfType<AssignmentExpressionSyntax>())
                            {
                                if (SyntaxNodeUtils.CompareExpressions(model, node, expression.Left, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                                {
                                    checkOtherInitializers = true;
                                    // Later assignments override earlier ones, so in 'items =
                                    // null; items = new List<int>();' the constructor counts as
                                    // covering.
                                    canBeNull = CanExpressionBeNull(model, expression.Right);
                                }
                            }
                        }
                        if (!checkOtherInitializers)
                        {
                            canBeNull = true;
                            break;
                        }
                    }
                }
            }
            
            // With no explicit constructor, the initializer result stands; 'private readonly
            // List<int> items;' with no initializer and no constructor gives true.
            return canBeNull;
        }

        private static void AppendError(V3100CSharpRule currentRule, VisitInfo visitInfo, IdentifierNameSyntax node)
        {
            // Adds to the nearest container's list tagged for this rule, set by
            // VisitDestructorDeclaration; when no such list exists, nothing is recorded.
            visitInfo.ParentContainer.GetLastTag<List<IdentifierNameSyntax>>(currentRule)?.Add(node);
        }
    }
}
