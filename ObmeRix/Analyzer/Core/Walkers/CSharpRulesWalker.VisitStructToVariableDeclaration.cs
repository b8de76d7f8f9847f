/*
 * Dispatches each of these Roslyn syntax node kinds to its registered rules through CommonVisit.
 * Each call passes the rule interface type, the node, a callback that casts each rule to that
 * interface and calls it with Model, the visit info, the node and Result, and a callback to the
 * kind's own Internal visit method. Switch sections, when clauses, switch statements, switch arms,
 * throws, try and using statements also pass handlers that call VirtualValuesProcessor. Struct
 * declarations and using statements also pass a VisibleVariablesContainer. Unsafe structs and
 * unsafe statements never reach CommonVisit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
    {
        /// <summary>
        /// Runs struct rules unless the struct is marked unsafe. It hands CommonVisit a
        /// VisibleVariablesContainer built from the nodes nested below the struct's direct
        /// children, or null when there are none.
        /// </summary>
        public override void VisitStructDeclaration(StructDeclarationSyntax node)
        {
            // An unsafe struct returns before CommonVisit and before the base walker, so neither
            // its rules nor VisitStructDeclarationInternal run for it.
            if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
            {
                return;
            }

            // DescendantNodes leaves out the node it is called on, so direct children are skipped
            // and only their descendants are collected. For struct S { int a; }, the
            // FieldDeclaration is left out, while its VariableDeclaration, PredefinedType and
            // VariableDeclarator are included. The query is lazy and is enumerated again each time
            // it is read.
            var definitions = node
                .ChildNodes()
                .SelectMany(x => from xDescendant in x.DescendantNodes() select xDescendant)
                .Where(x => x != null);

            // For an empty struct body with no other child nodes, definitions.Any() is false, so
            // the container argument is null rather than an empty container.
            CommonVisit(
                typeof(IVisitStructDeclarationRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitStructDeclarationRule)
                    .VisitStructDeclaration(Model, visitInfo, node, Result),
                () => VisitStructDeclarationInternal(node),
                visibleVariablesContainer: definitions.Any() ?
                                           new VisibleVariablesContainer(node, definitions) :
                                           null);
        }

        /// <summary>
        /// The before handler asks the processor for a container for this section. The after
        /// handler passes Item1 of its containers argument back to AfterProcessSwitchSection.
        /// </summary>
        public override void VisitSwitchSection(SwitchSectionSyntax node)
        {
            CommonVisit(
                typeof(IVisitSwitchSectionRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitSwitchSectionRule)
                    .VisitSwitchSection(Model, visitInfo, node, Result),
                () => VisitSwitchSectionInternal(node),
                beforeVirtualValuesProcessHandler: () =>
                {
                    // The ! suppresses only the nullable warning. VirtualValuesProcessor must
                    // already be set when this handler runs, or the call throws
                    // NullReferenceException.
                    VirtualValuesProcessor!.BeforeProcessSwitchSection(node, out var container);
                    // The second tuple item is explicitly typed as a nullable list and left null,
                    // so no per-branch container list is supplied.
                    return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>?>(container, null);
                },
                afterVirtualValuesProcessHandler: containers =>
                    VirtualValuesProcessor!.AfterProcessSwitchSection(node, containers.Item1));
        }

        /// <summary>
        /// Only a before handler is given. No after step is passed, so the processor gets no
        /// AfterProcess call for a when clause from this method.
        /// </summary>
        public override void VisitWhenClause(WhenClauseSyntax node)
        {
            CommonVisit(
                typeof(IVisitWhenClauseRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitWhenClauseRule)
                    .VisitWhenClause(Model, visitInfo, node, Result),
                () => VisitWhenClauseInternal(node),
                beforeVirtualValuesProcessHandler: () =>
                {
                    VirtualValuesProcessor!.BeforeVisitWhenClause(node, out var container);
                    return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>?>(container, null);
                });
        }

        /// <summary>
        /// BeforeProcessSwitchStatement returns its container directly instead of through an out
        /// parameter. The after handler reads Item3 of the containers argument, not Item1 as the
        /// switch section does.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            CommonVisit(
                typeof(IVisitSwitchStatementRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitSwitchStatementRule)
                    .VisitSwitchStatement(Model, visitInfo, node, Result),
                () => VisitSwitchStatementInternal(node),
                beforeVirtualValuesProcessHandler:
                () => Tuple.Create(VirtualValuesProcessor!.BeforeProcessSwitchStatement(node), default(List<VirtualValuesContainer>)),
                afterVirtualValuesProcessHandler:
                containers => VirtualValuesProcessor!.AfterProcessSwitchStatement(node, containers.Item3));
        }

        /// <summary>
        /// No virtual-value handlers are passed for the switch expression as a whole. Only its arms
        /// get a before handler.
        /// </summary>
        public override void VisitSwitchExpression(SwitchExpressionSyntax node)
        {
            CommonVisit(
                typeof(IVisitSwitchExpressionRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitSwitchExpressionRule)
                    .VisitSwitchExpression(Model, visitInfo, node, Result),
                () => VisitSwitchExpressionInternal(node));
        }

        /// <summary>
        /// Each arm gets a container from BeforeProcessSwitchExpressionArm before its rules run. No
        /// after handler is supplied.
        /// </summary>
        public override void VisitSwitchExpressionArm(SwitchExpressionArmSyntax node)
        {
            CommonVisit(
                typeof(IVisitSwitchExpressionArmRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitSwitchExpressionArmRule)
                    .VisitSwitchExpressionArm(Model, visitInfo, node, Result),
                () => VisitSwitchExpressionArmInternal(node),
                beforeVirtualValuesProcessHandler:
                () =>
                {
                    VirtualValuesProcessor!.BeforeProcessSwitchExpressionArm(node, out var container);
                    return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>?>(container, null);
                });
        }

        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            CommonVisit(
                typeof(IVisitThisExpressionRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitThisExpressionRule)
                    .VisitThisExpression(Model, visitInfo, node, Result),
                () => VisitThisExpressionInternal(node));
        }

        /// <summary>
        /// The before handler prepares nothing and returns two nulls. Only the after handler does
        /// work, telling the processor the throw statement has been handled.
        /// </summary>
        public override void VisitThrowStatement(ThrowStatementSyntax node)
        {
            CommonVisit(
                typeof(IVisitThrowStatementRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitThrowStatementRule)
                    .VisitThrowStatement(Model, visitInfo, node, Result),
                () => VisitThrowStatementInternal(node),
                beforeVirtualValuesProcessHandler:
                () => Tuple.Create(default(VirtualValuesContainer), default(List<VirtualValuesContainer>)),
                afterVirtualValuesProcessHandler:
                _ => VirtualValuesProcessor!.AfterProcessThrowStatement(node));
        }

        /// <summary>
        /// Mirrors the throw statement. The trailing ! only silences the nullable warning on the
        /// all-null tuple.
        /// </summary>
        public override void VisitThrowExpression(ThrowExpressionSyntax node)
        {
            CommonVisit(
                typeof(IVisitThrowExpressionRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitThrowExpressionRule)
                    .VisitThrowExpression(Model, visitInfo, node, Result),
                () => VisitThrowExpressionInternal(node),
                beforeVirtualValuesProcessHandler:
                () => Tuple.Create(default(VirtualValuesContainer), default(List<VirtualValuesContainer>))!,
                afterVirtualValuesProcessHandler:
                _ => VirtualValuesProcessor!.AfterProcessThrowExpression(node));
        }

        /// <summary>
        /// The after handler passes Item3 of its containers argument and
        /// TimeoutAndGlobalCancellationToken to AfterProcessTryStatement.
        /// </summary>
        public override void VisitTryStatement(TryStatementSyntax node)
        {
            CommonVisit(
                typeof(IVisitTryStatementRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTryStatementRule)
                    .VisitTryStatement(Model, visitInfo, node, Result),
                () => VisitTryStatementInternal(node),
                beforeVirtualValuesProcessHandler:
                () =>
                {
                    // The container comes back through the out parameter and becomes Item1 of the
                    // returned tuple.
                    VirtualValuesProcessor!.BeforeProcessTry(node, out var tryVirtualValuesContainer);
                    return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>?>(tryVirtualValuesContainer, null);
                },
                afterVirtualValuesProcessHandler:
                containers => VirtualValuesProcessor!.AfterProcessTryStatement(node, containers.Item3, TimeoutAndGlobalCancellationToken));
        }

        /// <summary>
        /// Like the type and directive visitors that follow, this passes only the rule type, the
        /// node, the rule callback and the internal visit, with no virtual-value handlers or
        /// visible variables.
        /// </summary>
        public override void VisitTypeArgumentList(TypeArgumentListSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeArgumentListRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeArgumentListRule)
                    .VisitTypeArgumentList(Model, visitInfo, node, Result),
                () => VisitTypeArgumentListInternal(node));
        }

        public override void VisitTypeConstraint(TypeConstraintSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeConstraintRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeConstraintRule)
                    .VisitTypeConstraint(Model, visitInfo, node, Result),
                () => VisitTypeConstraintInternal(node));
        }

        public override void VisitTypeCref(TypeCrefSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeCrefRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeCrefRule)
                    .VisitTypeCref(Model, visitInfo, node, Result),
                () => VisitTypeCrefInternal(node));
        }

        public override void VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeOfExpressionRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeOfExpressionRule)
                    .VisitTypeOfExpression(Model, visitInfo, node, Result),
                () => VisitTypeOfExpressionInternal(node));
        }

        public override void VisitTypeParameter(TypeParameterSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeParameterRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeParameterRule)
                    .VisitTypeParameter(Model, visitInfo, node, Result),
                () => VisitTypeParameterInternal(node));
        }

        public override void VisitTypeParameterConstraintClause(TypeParameterConstraintClauseSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeParameterConstraintClauseRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeParameterConstraintClauseRule)
                    .VisitTypeParameterConstraintClause(Model, visitInfo, node, Result),
                () => VisitTypeParameterConstraintClauseInternal(node));
        }

        public override void VisitTypeParameterList(TypeParameterListSyntax node)
        {
            CommonVisit(
                typeof(IVisitTypeParameterListRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitTypeParameterListRule)
                    .VisitTypeParameterList(Model, visitInfo, node, Result),
                () => VisitTypeParameterListInternal(node));
        }

        public override void VisitUndefDirectiveTrivia(UndefDirectiveTriviaSyntax node)
        {
            CommonVisit(
                typeof(IVisitUndefDirectiveTriviaRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitUndefDirectiveTriviaRule)
                    .VisitUndefDirectiveTrivia(Model, visitInfo, node, Result),
                () => VisitUndefDirectiveTriviaInternal(node));
        }

        /// <summary>
        /// Neither CommonVisit nor the base walker is called here. No unsafe-statement rules run,
        /// and the statement's contents are not walked by this method. The whole node goes to
        /// ProcessUnsafe instead.
        /// </summary>
        public override void VisitUnsafeStatement(UnsafeStatementSyntax node)
        {
            VirtualValuesProcessor!.ProcessUnsafe(node);
        }

        public override void VisitUsingDirective(UsingDirectiveSyntax node)
        {
            CommonVisit(
                typeof(IVisitUsingDirectiveRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitUsingDirectiveRule)
                    .VisitUsingDirective(Model, visitInfo, node, Result),
                () => VisitUsingDirectiveInternal(node));
        }

        /// <summary>
        /// A using statement with a declaration gets a VisibleVariablesContainer over its declared
        /// variables. The expression form, using (x), has a null Declaration, so the pattern fails
        /// and the container argument is null.
        /// </summary>
        public override void VisitUsingStatement(UsingStatementSyntax node)
        {
            CommonVisit(
                typeof(IVisitUsingStatementRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitUsingStatementRule)
                    .VisitUsingStatement(Model, visitInfo, node, Result),
                () => VisitUsingStatementInternal(node),
                beforeVirtualValuesProcessHandler:
                () =>
                {
                    // The processor is told about the using statement before its rules run. Both
                    // tuple items are null because BeforeProcessUsing yields no container here.
                    VirtualValuesProcessor!.BeforeProcessUsing(node);
                    return Tuple.Create(default(VirtualValuesContainer), default(List<VirtualValuesContainer>));
                },
                visibleVariablesContainer: node.Declaration?.Variables is { } variables
                                            ? new VisibleVariablesContainer(node, variables)
                                            : null);
        }

        /// <summary>
        /// No VisibleVariablesContainer is passed for a variable declaration here. A using
        /// statement supplies one from its own Declaration, and a struct's container includes the
        /// VariableDeclaration nodes below its fields.
        /// </summary>
        public override void VisitVariableDeclaration(VariableDeclarationSyntax node)
        {
            CommonVisit(
                typeof(IVisitVariableDeclarationRule),
                node,
                (rule, visitInfo) =>
                    (rule as IVisitVariableDeclarationRule)
                    .VisitVariableDeclaration(Model, visitInfo, node, Result),
                () => VisitVariableDeclarationInternal(node));
        }
    }
}
