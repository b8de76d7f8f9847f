/*
 * Tracks abstract values of locals and assigned expressions while a walker visits declarators,
 * assignments and conditional accesses. Each hook finds the container for its node through
 * VirtualValuesFinder and writes boolean, integer, string or reference values into it. It also
 * links boolean values to the reference variables whose null state depends on them, so a later
 * test of the boolean can narrow those references. An assignment inside a ?: or ?? branch whose
 * condition cannot be decided is processed in a clone of the container, and the clone is then
 * merged back. BeforeProcessAssignment clears changed variables for the left side, and
 * AfterProcessAssignment then records the new state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesProcessor
    {
        #region Properties
        /// <summary>
        /// Semantic adapter used here for symbol, type and compile-time constant lookups.
        /// </summary>
        private SemanticModelAdapter Model { get; }

        /// <summary>
        /// The constructor pushes the caller's breakContainers list as the first level when one is
        /// given; otherwise the stack starts empty.
        /// </summary>
        private Stack<List<VirtualValuesContainer>> BreakContainers { get; } = new Stack<List<VirtualValuesContainer>>();

        /// <summary>
        /// Seeded the same way as BreakContainers, from the continueContainers argument.
        /// </summary>
        private Stack<List<VirtualValuesContainer>> ContinueContainers { get; } = new Stack<List<VirtualValuesContainer>>();

        /// <summary>
        /// Filled by copying the constructor argument with AddRange, so later additions stay local
        /// to this processor. Passed to ProccessAssignmentContainer on every processed assignment.
        /// </summary>
        private List<ExpressionSyntax> AssignedLoopVariables { get; } = new List<ExpressionSyntax>();

        public VisitInfoContainer VisitInfoContainer { get; }

        public VirtualValuesFinder VirtualValuesFinder { get; }

        /// <summary>
        /// Unlike AssignedLoopVariables, a supplied list replaces this one by reference, so both
        /// holders see the same list instance.
        /// </summary>
        private List<StatementSyntax> ProcessedLoopStatements { get; } = new List<StatementSyntax>();

        /// <summary>
        /// When false, every declarator and assignment inside a for-loop declaration is ignored by
        /// the four declarator and assignment hooks.
        /// </summary>
        private bool ProcessForDeclaration { get; }

        /// <summary>
        /// Supplies TimeoutAndGlobalCancellationToken, which is handed to the finder and to every
        /// evaluator created here.
        /// </summary>
        private CSharpRulesWalker Walker { get; }
        #endregion

        /// <summary>
        /// Each optional list defaults to null, and only a non-null list seeds the matching state
        /// as described on the properties.
        /// </summary>
        public VirtualValuesProcessor(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, bool processForDeclaration, CSharpRulesWalker walker,  List<ExpressionSyntax> assignedLoopVariables = null, List<VirtualValuesContainer> breakContainers = null, List<VirtualValuesContainer> continueContainers = null, List<StatementSyntax> processedLoopStatements = null)
        {
            Model = model;
            Walker = walker;
            VisitInfoContainer = visitInfoContainer;
            // The finder shares this processor's model, visit info and cancellation token.
            VirtualValuesFinder = new VirtualValuesFinder(model, visitInfoContainer, Walker.TimeoutAndGlobalCancellationToken);
            ProcessForDeclaration = processForDeclaration;

            if (assignedLoopVariables != null)
            {
                AssignedLoopVariables.AddRange(assignedLoopVariables);
            }

            if (breakContainers != null)
            {
                BreakContainers.Push(breakContainers);
            }

            if (continueContainers != null)
            {
                ContinueContainers.Push(continueContainers);
            }

            if (processedLoopStatements != null)
            {
                ProcessedLoopStatements = processedLoopStatements;
            }
        }
        
        /// <summary>
        /// Builds the starting value of a local from its initializer, or a default when there is
        /// none. The type tests are separate ifs rather than else-ifs, so a local whose type passes
        /// several of them gets a value in each matching category. Only a declarator with an
        /// initializer gets a value origin.
        /// </summary>
        public void BeforeProcessVariableDeclarator(VariableDeclaratorSyntax declarator)
        {
            if (!ProcessForDeclaration && declarator.IsInsideForDeclaration())
            {
                return;
            }

            // Declarators that do not bind to a local symbol, or whose local has no type, get no
            // value.
            if (!(Model.GetSymbol(declarator) is ILocalSymbol local) || local.Type == null)
            {
                return;
            }

            var specType = local.Type.GetSpecialType();
            var initializer = declarator.Initializer;
            var container = VirtualValuesFinder.GetVirtualValuesContainer(declarator);

            if (specType == SpecialType.System_Boolean)
            {
                var newValue = VirtualValuesUtils.GetOrCreateBooleanVirtualValue(Model, container, declarator);
                
                if (initializer != null)
                {
                    var evaluator = new BooleanVirtualValuesEvaluator(Model, initializer.Value, container, true, true, Walker.TimeoutAndGlobalCancellationToken);
                    var evaluatedValue = evaluator.Evaluate();

                    // A condition the evaluator cannot settle leaves the variable at its default
                    // state rather than at a guessed constant.
                    if (evaluatedValue.HasValue)
                    {
                        newValue.SetConstant(evaluatedValue.Value, null, ContractType.Explicit);
                    }
                    else
                    {
                        newValue.ResetToDefault();
                    }

                    // Assigned is true only for a non-constant initializer. `bool f = true;`
                    // leaves it false, while `bool f = Check();` sets it true.
                    newValue.Assigned = !Model.GetConstantValue(initializer.Value).HasValue;
                    newValue.SetContract(declarator);
                }
                else
                {
                    // Without an initializer the value is the bool default, false, but it is not
                    // marked assigned.
                    newValue.SetConstant(false, null, ContractType.Explicit);
                    newValue.Assigned = false;
                }

                if (declarator.Initializer != null)
                {
                    // Links this boolean to the references its initializer narrows, for example
                    // the true and false outcomes of `x != null`.
                    UpdateRelationsForBooleanValue(newValue, declarator.Initializer.Value, container, declarator);
                }
            }

            if(specType.IsIntegerType())
            {
                var newValue = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(Model, container, declarator);
                
                if (initializer != null)
                {                   
                    var initializerValue = VirtualValuesUtils.GetIntegerVirtualValue(Model, container, initializer.Value, 
                        true, Walker.TimeoutAndGlobalCancellationToken);

                    // The initializer's full integer state, including range and annotations, is
                    // copied into the declared variable.
                    newValue.CopyFrom(initializerValue);

                    newValue.Assigned = !Model.GetConstantValue(initializer.Value, default).HasValue;
                    newValue.SetContract(declarator);

                    // The ComparedToZero annotation is kept only while zero is still in the copied
                    // range. An initializer known to be in 1..10 drops it, because the value can
                    // no longer equal zero.
                    if (newValue.ContainsAnnotation(UtilizationEventType.ComparedToZero)
                        && !newValue.IsInRange(BigInteger.Zero))
                    {
                        newValue.RemoveAnnotations(UtilizationEventType.ComparedToZero);
                    }
                }
                else
                {
                    // An integer local without an initializer starts as the constant zero, not
                    // assigned.
                    newValue.SetConstant(BigInteger.Zero, null, ContractType.Explicit);
                    newValue.Assigned = false;
                } 
            }

            if (specType == SpecialType.System_String)
            {
                var newValue = VirtualValuesUtils.GetOrCreateStringVirtualValue(Model, container, declarator);
                
                if (initializer != null)
                {
                    var initializerValue = VirtualValuesUtils.GetStringVirtualValue(Model, container, initializer.Value, 
                        true, Walker.TimeoutAndGlobalCancellationToken);

                    newValue.CopyFrom(initializerValue);

                    newValue.Assigned = !Model.GetConstantValue(initializer.Value, default).HasValue;
                    newValue.SetContract(declarator);
                }
                else
                {
                    // A string local without an initializer gets null appended as its constant,
                    // not assigned.
                    newValue.AppendConstant(null, null, ContractType.Explicit);
                    newValue.Assigned = false;
                } 
            }
            
            if (local.Type.IsReferenceTypeOrNullable())
            {
                var newValue = VirtualValuesUtils.GetOrCreateReferenceVirtualValue(Model, container, declarator);
                
                if (initializer != null)
                {   
                    var initializerValue = VirtualValuesUtils.GetReferenceVirtualValue(Model, container, initializer.Value, true, Walker.TimeoutAndGlobalCancellationToken); 

                    // Only a value in Set state takes the initializer expression as its contract
                    // site.
                    if (initializerValue.State == VirtualState.Set)
                    {
                        initializerValue.SetContract(initializer.Value);
                    }

                    // `var a = b?.C;` with no settled value becomes NullCondition with an unknown
                    // null state, so the local records that it came from a null-conditional
                    // access.
                    if (initializerValue.State != VirtualState.Set && initializer.Value is ConditionalAccessExpressionSyntax)
                    {
                        initializerValue = new ReferenceVirtualValue(VirtualState.NullCondition, NullState.Unknown, contractType: ContractType.Explicit);
                    }

                    newValue.CopyFrom(initializerValue);
                    // Both flags follow the constant test, so `object o = null;` clears Assigned
                    // and ReAssigned, while `var o = Create();` sets both.
                    newValue.Assigned = newValue.ReAssigned = !Model.GetConstantValue(initializer.Value, default).HasValue;
                    newValue.SetContract(declarator);

                    // For `var r = c ? a : b;`, the null state of r is tied to the outcome of c
                    // when a and b differ in nullness.
                    if (initializer.Value is ConditionalExpressionSyntax conditionalExpression)
                    {
                        var referenceVariable = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, container.ReferenceVariables, declarator);

                        UpdateRelationsForConditionalExpression(conditionalExpression, declarator, referenceVariable, container);
                    }
                }
                else
                {
                    // With no initializer, SetConstant is called with its defaults and both
                    // assignment flags are cleared.
                    newValue.SetConstant();
                    newValue.Assigned = newValue.ReAssigned = false;
                } 
            }

            // The origin is recorded for every initialized declarator, whatever its type.
            if (initializer != null)
            {
                SetValueOrigin(container, declarator, declarator);
            }
        }

        /// <summary>
        /// Runs after the initializer has been visited so that ++ or -- inside it, as in `int j =
        /// i++;`, updates the affected variable.
        /// </summary>
        public void AfterProcessVariableDeclarator(VariableDeclaratorSyntax declarator)
        {
            if (!ProcessForDeclaration && declarator.IsInsideForDeclaration())
            {
                return;
            }

            if (declarator.Initializer == null)
            {
                return;
            }

            ProcessIncrementAndDecrement(declarator.Initializer.Value);
        }

        /// <summary>
        /// Records the null check made by `?.` and then adds two narrower effects, one for switch
        /// expressions and one for element access.
        /// </summary>
        public void AfterProcessConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            var container = VirtualValuesFinder.GetVirtualValuesContainer(node);

            VirtualValuesUtils.SetLastNullCheck(Model, node, container);

            // Only the first SwitchVisitInfo in the visit info is checked. If that switch's
            // governing expression contains this access and its target is a reference variable,
            // the variable's constant is excluded with an explicit contract.
            if (VisitInfoContainer
                    .FirstOrDefault(visitInfo => visitInfo is SwitchVisitInfo) is SwitchVisitInfo switchVisitInfo
                && ((SwitchStatementSyntax) switchVisitInfo.Node).Expression.Contains(node)
                && VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(Model, container.AllVariables, node.Expression) is ReferenceVariable referenceVariable)
            {
                referenceVariable.Value.ExcludeConstant(contractType: ContractType.Explicit);
            }

            // For `a?[i]`, the index arguments are checked against the target for an out-of-bounds
            // annotation.
            if (node.WhenNotNull is ElementBindingExpressionSyntax binding)
            {
                SetOutOfBoundsIndexAnnotation(node.Expression, container, binding.ArgumentList);
            }
        }

        /// <summary>
        /// Clears the container's state for the variables the left side changes before the
        /// assignment is processed. It follows the same for-declaration rule as the other hooks.
        /// </summary>
        public void BeforeProcessAssignment(AssignmentExpressionSyntax assignment)
        {
            if (!ProcessForDeclaration && assignment.IsInsideForDeclaration())
            {
                return;
            }

            VirtualValuesUtils.ResetChangedVariables(Model, assignment.Left, VirtualValuesFinder.GetVirtualValuesContainer(assignment));
        }

        /// <summary>
        /// Applies an assignment to the container. When the assignment sits in a ?: branch or a ??
        /// operand, it first decides whether that branch surely runs, never runs or may run. Only
        /// the may-run case works on a clone that is merged back afterwards.
        /// </summary>
        public void AfterProcessAssignment(AssignmentExpressionSyntax assignment)
        {
            if (!ProcessForDeclaration && assignment.IsInsideForDeclaration())
            {
                return;
            }

            // Assignments inside if or while conditions get no processing from this hook.
            if (assignment.IsInsideIfCondition() || assignment.IsInsideWhileCondition())
            {
                return;
            }

            // Finds the nearest enclosing ?: or ?? expression. The search stops at a lambda or
            // local function, so a ternary outside one does not govern an assignment inside it.
            var anc = assignment.Ancestors()
                .TakeWhile(anc => !(anc is AnonymousFunctionExpressionSyntax)
                                  && !(anc is LocalFunctionStatementSyntax))
                .FirstOrDefault(anc => anc.IsKind(SyntaxKind.ConditionalExpression) || anc.IsKind(SyntaxKind.CoalesceExpression)) 
                as ExpressionSyntax;

            var sourceContainer = VirtualValuesFinder.GetVirtualValuesContainer(assignment);
            bool? assignmentInBinaryExpressionIsConstantEvaluated = null;

            // If assignment is a subexpression of a ConditionalExpressionSyntax we would evaluate condition twice in diffirent containers.
            // If the condition value could not be evaluated we would clone sourceContainer and proccess assignment in clone. 
            if (anc is ConditionalExpressionSyntax conditionalExpr
                && (conditionalExpr.WhenTrue.Contains(assignment) || conditionalExpr.WhenFalse.Contains(assignment)))
            {
                // The condition is evaluated in the source container. A known result shows which
                // branch runs, and an assignment in the other branch is dropped by the two returns
                // below.
                var booleanEvaluator = new BooleanVirtualValuesEvaluator(Model, conditionalExpr.Condition, sourceContainer);
                assignmentInBinaryExpressionIsConstantEvaluated = booleanEvaluator.Evaluate();

                if (assignmentInBinaryExpressionIsConstantEvaluated == true && !conditionalExpr.WhenTrue.Contains(assignment))
                {
                    return;
                }

                if (assignmentInBinaryExpressionIsConstantEvaluated == false && !conditionalExpr.WhenFalse.Contains(assignment))
                {
                    return;
                }
            }

            // In `l ?? (x = v)`, the right side runs only when l is null. A left known null makes
            // the assignment definite, a left known non-null skips it, and an unknown left leaves
            // the result null. An assignment in the left operand always runs.
            if (anc is BinaryExpressionSyntax binaryExpression && anc.IsKind(SyntaxKind.CoalesceExpression))
            {
                if (binaryExpression.Right.Contains(assignment))
                {
                    var left = VirtualValuesUtils.GetReferenceVirtualValue(Model, sourceContainer, binaryExpression.Left, true, Walker.TimeoutAndGlobalCancellationToken);

                    if (left.IsNull == true)
                    {
                        assignmentInBinaryExpressionIsConstantEvaluated = true;
                    }
                    else if (left.IsNull == false)
                    {
                        return;
                    }
                }

                if (binaryExpression.Left.Contains(assignment))
                {
                    assignmentInBinaryExpressionIsConstantEvaluated = true;
                }
            }

            // The clone is used only when there is an enclosing ?: or ?? and the branch could not
            // be decided. For `y = c ? (x = 1) : 0` with unknown c, x is set in the clone and
            // merged below.
            var container = anc == null || assignmentInBinaryExpressionIsConstantEvaluated is not null ? sourceContainer : sourceContainer.Clone(false);

            // The callback lets ++ and -- inside the assignment update their variables in the same
            // pass.
            VirtualValuesUtils.ProccessAssignmentContainer(assignment, container, Model, AssignedLoopVariables, Walker.TimeoutAndGlobalCancellationToken, () => { ProcessIncrementAndDecrement(assignment); });
            VirtualValuesUtils.ResetDependentProperties(Model, assignment.Left, container);

            // Only a plain `=` records the assignment as the value origin of its left side.
            if (assignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                SetValueOrigin(container, assignment.Left, assignment);
            }

            // For `/=` and `%=`, the right operand is checked as a divisor for a possible zero.
            if (assignment.IsKind(SyntaxKind.DivideAssignmentExpression) || assignment.IsKind(SyntaxKind.ModuloAssignmentExpression))
            {
                SetDivisionByZeroAnnotation(assignment.Right, container);
            }

            if (assignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                if (assignment.Right is ConditionalExpressionSyntax conditionalExpression)
                {
                    var referenceVariable = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, container.ReferenceVariables, assignment.Left);

                    UpdateRelationsForConditionalExpression(conditionalExpression, assignment, referenceVariable, container);
                }

                SetXmlReaderState(assignment, container);
            }

            // A boolean left side, as in `ok = x != null`, is linked to the references narrowed by
            // its right side.
            if (Model.GetTypeSymbol(assignment.Left)?.SpecialType == SpecialType.System_Boolean)
            {
                var assignedVariable = VirtualValuesUtils.FindVirtualVariable<BooleanVariable>(Model, container.BooleanVariables, assignment.Left);

                if (assignedVariable != null)
                {
                    UpdateRelationsForBooleanValue(assignedVariable.Value, assignment.Right, container, assignment);
                }
            }

            // Returns the undecided branch's effects to the source container. It is merged rather
            // than copied because the branch may not run.
            if (anc != null && assignmentInBinaryExpressionIsConstantEvaluated == null)
            {
                VirtualValuesUtils.MergeVirtualValuesContainers(Model, container, sourceContainer, initializeWithDefault: false);
            }

            // For `x ?? (x = new X())` with an unknown left side: if the clone shows x non-null
            // after the assignment, the source container's x has its constant excluded too.
            if (assignmentInBinaryExpressionIsConstantEvaluated == null &&
                anc is BinaryExpressionSyntax binExpr &&
                anc.IsKind(SyntaxKind.CoalesceExpression) &&
                binExpr.Right.Contains(assignment) &&
                SyntaxNodeUtils.AreNodesTheSameVariable(Model, binExpr.Left, assignment.Left,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
            {
                var newVar = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, container.ReferenceVariables, assignment.Left);

                if (newVar?.Value.IsNull == false)
                {
                    var oldVar = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, sourceContainer.ReferenceVariables, assignment.Left);
                    oldVar?.Value.ExcludeConstant(contractType: ContractType.Explicit);
                }
            }

            // A property with source declarations has its indirect invocation results merged into
            // the source container, not the clone.
            var leftSymbol = Model.GetSymbol(assignment.Left);

            if (leftSymbol is { Kind: SymbolKind.Property } && leftSymbol.DeclaringSyntaxReferences.Any())
            {
                MergeInvocationInderectResults(assignment.Left, sourceContainer, true);
            }
        }

        /// <summary>
        /// Links reference variables to a boolean tested by an if statement. It proceeds only when
        /// the condition reduces to one variable whose branch values are opposite and set. For
        /// example, with isCheckedStatement false, the if container must hold the variable as true
        /// and the else container as false. Each reference whose null state differs between
        /// branches then gets a relation in both directions.
        /// </summary>
        private void UpdateRelationsForIfStatement(IfStatementSyntax ifStatement, VirtualValuesContainer resultContainer, VirtualValuesContainer ifContainer, VirtualValuesContainer elseContainer)
        {
            var node = GetSingleVariableFromEqualsAndNotEqualsExpressions(ifStatement.Condition, out var isCheckedStatement);

            if (node == null)
            {
                return;
            }

            var boolVariableInResultContainer = VirtualValuesUtils.FindVirtualVariable<BooleanVariable>(Model, resultContainer.BooleanVariables, node);

            if (boolVariableInResultContainer == null)
            {
                return;
            }

            var boolVariableFromIfContainer = VirtualValuesUtils.FindVirtualVariable<BooleanVariable>(Model, ifContainer.BooleanVariables, node);
            var boolVariableFromElseContainer = VirtualValuesUtils.FindVirtualVariable<BooleanVariable>(Model, elseContainer.BooleanVariables, node);

            if (boolVariableFromIfContainer == null || boolVariableFromElseContainer == null)
            {
                return;
            }

            if (boolVariableFromIfContainer.Value.State != VirtualState.Set
                || boolVariableFromElseContainer.Value.State != VirtualState.Set)
            {
                return;
            }

            if (boolVariableFromIfContainer.Value.Value != !isCheckedStatement
                || boolVariableFromElseContainer.Value.Value != isCheckedStatement)
            {
                return;
            }

            foreach (var referenceVariable in resultContainer.ReferenceVariables)
            {
                var refVarFromIfContainer = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, ifContainer.ReferenceVariables, referenceVariable);
                var refVarFromElseContainer = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, elseContainer.ReferenceVariables, referenceVariable);

                if(!IsPairAppropriateForBuildingRelation(refVarFromIfContainer?.Value, refVarFromElseContainer?.Value))
                {
                    continue;
                }

                // The if branch's reference state is tied to one boolean outcome, and the else
                // branch's to the other.
                UpdateRelations(referenceVariable, refVarFromIfContainer!.Value, boolVariableInResultContainer.Value, !isCheckedStatement, ifStatement);
                UpdateRelations(referenceVariable, refVarFromElseContainer!.Value, boolVariableInResultContainer.Value, isCheckedStatement, ifStatement);
            }
        }

        /// <summary>
        /// Links the variable assigned from `c ? a : b` to c when a and b differ in null state. It
        /// needs the condition split into true and false containers that each hold exactly one
        /// non-constant boolean variable. The variable's value in each container selects the
        /// outcome paired with each branch value.
        /// </summary>
        private void UpdateRelationsForConditionalExpression(ConditionalExpressionSyntax conditionalExpression, SyntaxNode relationSite, ReferenceVariable referenceVariableInContainer, VirtualValuesContainer container)
        {
            // Nothing is linked for a null variable or for `this`.
            if (referenceVariableInContainer == null || referenceVariableInContainer.Node is ThisExpressionSyntax)
            {
                return;
            }

            var whenTrueVal = VirtualValuesUtils.GetReferenceVirtualValue(Model, container, conditionalExpression.WhenTrue);
            var whenFalseVal = VirtualValuesUtils.GetReferenceVirtualValue(Model, container, conditionalExpression.WhenFalse);

            if (!IsPairAppropriateForBuildingRelation(whenTrueVal, whenFalseVal))
            {
                return;
            }

            var evaluator = new VirtualValuesEvaluator(Model, conditionalExpression.Condition, container, Walker.TimeoutAndGlobalCancellationToken);
            var (trueContainer, falseContainer) = evaluator.GetTrueAndFalseContainers();

            if (trueContainer.BooleanVariables.Count != 1 || falseContainer.BooleanVariables.Count != 1)
            {
                return;
            }

            var trueCond = VirtualValuesUtils.GetBooleanVirtualValue(Model, container, conditionalExpression.Condition);
            var trueBool = trueContainer.BooleanVariables.Single();
            var falseBool = falseContainer.BooleanVariables.Single();

            if (trueBool.IsConstant || falseBool.IsConstant)
            {
                return;
            }

            UpdateRelations(referenceVariableInContainer, whenTrueVal, trueCond, trueBool.Value.Value, relationSite);
            UpdateRelations(referenceVariableInContainer, whenFalseVal, trueCond, falseBool.Value.Value, relationSite);
        }

        /// <summary>
        /// Builds a copy of the reference variable carrying the branch's value and registers it
        /// both ways. The boolean gets it as a dependent for the given outcome, and the original
        /// reference gets a dependency on that outcome. Only a clone that is a ReferenceVariable is
        /// linked.
        /// </summary>
        private static void UpdateRelations(ReferenceVariable referenceVariableInContainer, ReferenceVirtualValue correspondingValue, BooleanVirtualValue boolValFromCurContainer, bool boolVarValue, SyntaxNode relationSite)
        {
            var newVariable = referenceVariableInContainer.CloneWithDefaultValue();
            
            newVariable.ReplaceValue(correspondingValue);

            if (newVariable is ReferenceVariable referenceVar)
            {
                boolValFromCurContainer.AppendDependentVariable(boolVarValue, referenceVar, relationSite);
                referenceVariableInContainer.Value.AppendDependencyOnBool(boolVarValue, referenceVar, relationSite);
            }
        }

        /// <summary>
        /// Links a boolean value to each reference whose null state in the condition's true or
        /// false container differs from its state in the current container. For example, if the
        /// true container of `x != null` holds x not null while the current container has x
        /// unknown, true is paired with that state.
        /// </summary>
        private void UpdateRelationsForBooleanValue(BooleanVirtualValue value, ExpressionSyntax booleanExpression, VirtualValuesContainer container, SyntaxNode relationSite)
        {
            void ProcessConditionalContainer(VirtualValuesContainer conditionalContainer, bool conditionValue)
            { 
                foreach (var definedReference in conditionalContainer.ReferenceVariables)
                {
                    if (definedReference.Node is ThisExpressionSyntax)
                    {
                        continue;
                    }

                    var referenceVariableFromContainer = VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model, container.ReferenceVariables, definedReference);

                    if (referenceVariableFromContainer == null
                        || referenceVariableFromContainer.Value.ValueNullState == definedReference.Value.ValueNullState)
                    {
                        continue;
                    }
                    
                    // Only contracts from an expression or an explicit source create a dependency;
                    // all other contract kinds are ignored.
                    bool appendDependency = definedReference.Value.ContractType switch
                    {
                        ContractType.Expression or ContractType.Explicit => true,
                        _ => false
                    };

                    if (appendDependency)
                    {
                        value.AppendDependentVariable(conditionValue, definedReference, relationSite);
                        referenceVariableFromContainer.Value.AppendDependencyOnBool(conditionValue, definedReference, relationSite);
                    }
                }
            }

            var evaluator = new VirtualValuesEvaluator(Model, booleanExpression, container, Walker.TimeoutAndGlobalCancellationToken);
            var (trueContainer, falseContainer) = evaluator.GetTrueAndFalseContainers();

            ProcessConditionalContainer(trueContainer, true);
            ProcessConditionalContainer(falseContainer, false);
        }

        /// <summary>
        /// A pair qualifies only when both values exist, their null states differ, and neither
        /// carries an OwnerNotNull or Throw contract, since those contracts already fix the
        /// nullness regardless of the condition.
        /// </summary>
        private static bool IsPairAppropriateForBuildingRelation(ReferenceVirtualValue? val1, ReferenceVirtualValue? val2)
        {
            if (val1 != null && val2 != null && val1.ValueNullState != val2.ValueNullState
                && val1.ContractType is not (ContractType.OwnerNotNull or ContractType.Throw)
                && val2.ContractType is not (ContractType.OwnerNotNull or ContractType.Throw))
            {
                return true;
            }

            return false;
        }
    }
}
