/*
 * Reports reads of the Milliseconds, Seconds, Minutes or Hours component of a TimeSpan that comes
 * from a date or time difference, grouped per method, accessor, constructor or destructor. Each
 * declaration visit creates a fresh RuleTarget and hooks AfterNodeVisit. While Target is set, the
 * member access, declarator, assignment and binary expression visits record subjects and the
 * component reads made on them. A member access read counts when its subject passes
 * CheckExpression. A read used as a binary expression operand counts when the evaluator yields a
 * value. When the declaration finishes, each subject whose reads resolve to a single property name
 * gets one error that covers all of its reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic message for EVBENOR-Studio.
    /// </summary>	
    public class V3118CSharpRule
        : ISingleErrorCodeRule
        , IVisitMemberAccessExpressionRule
        , IVisitMethodDeclarationRule
        , IVisitAccessorDeclarationRule
        , IVisitConstructorDeclarationRule
        , IVisitDestructorDeclarationRule
        , IVisitVariableDeclaratorRule
        , IVisitAssignmentExpressionRule
        , IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3118";
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 2;
        public uint CWEId => 0;

        /// <summary>
        /// Treats two property symbols as equal when their names match, so Distinct in BlockVisit
        /// merges repeated reads of the same component. Two nulls compare equal and hash to 0, and
        /// the Where that follows Distinct then removes that null.
        /// </summary>
        class MembersComparer : IEqualityComparer<IPropertySymbol>
        {
            /// <summary>
            /// These options are shared by every subject comparison in RuleTarget.AddMember and in
            /// the identifier branch of CheckExpression, so grouping and tracking treat the same
            /// expressions as equal.
            /// </summary>
            public static SyntaxNodeUtils.NodesComparrisonOptions DefaultOptions =>
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways
                | SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCast
                | SyntaxNodeUtils.NodesComparrisonOptions.CompareStructAssignment
                | SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator;

            public bool Equals(IPropertySymbol x, IPropertySymbol y)
            {
                return x?.Name == y?.Name;
            }

            public int GetHashCode(IPropertySymbol obj)
            {
                return obj == null ? 0 : SymbolEqualityComparer.Default.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Holds the state for one declaration: the declaration node and a map from each subject
        /// expression, with parentheses stripped, to the component reads made on it. Keys are
        /// syntax nodes, so two separate occurrences of the same text are different keys unless
        /// AddMember matches them.
        /// </summary>
        class RuleTarget
        {
            public SyntaxNode Declaration
            {
                get; private set;
            }
            public Dictionary<SyntaxNode, List<MemberAccessExpressionSyntax>> Members
            {
                get; private set;
            } = new Dictionary<SyntaxNode, List<MemberAccessExpressionSyntax>>();

            public RuleTarget(SyntaxNode declaration)
            {
                Declaration = declaration;
            }

            /// <summary>
            /// Registers a declarator or an assignment target as a subject with no reads yet, so
            /// later subjects can be matched to it. Dictionary.Add throws if the same node is
            /// registered twice.
            /// </summary>
            public void AddMember(SyntaxNode member)
            {
                Members.Add(member.SkipParenthesize(), new List<MemberAccessExpressionSyntax>());
            }

            public void AddMember(MemberAccessExpressionSyntax member, SemanticModelAdapter model)
            {
                // A read without a subject expression has nothing to group by, so it is dropped.
                if (member?.Expression == null)
                {
                    return;
                }

                // The first existing subject that is the same variable or an equal expression
                // takes the read, and the loop stops there. For example, two reads of (end -
                // start).Seconds share the key recorded for the first one.
                foreach (KeyValuePair<SyntaxNode, List<MemberAccessExpressionSyntax>> item in Members)
                {
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(
                        model,
                        item.Key,
                        member.Expression.SkipParenthesize(),
                        MembersComparer.DefaultOptions) ||

                        SyntaxNodeUtils.CompareExpressions(
                            model,
                            item.Key as ExpressionSyntax,
                            member.Expression.SkipParenthesize(),
                            MembersComparer.DefaultOptions
                        )
                    )
                    {
                        item.Value.Add(member);
                        return;
                    }
                }

                // When no subject matches, the stripped subject of this read starts a new entry
                // that already holds the read.
                Members.Add(
                    member.Expression.SkipParenthesize(),
                    new List<MemberAccessExpressionSyntax> { member }
                );
            }
        }

        /// <summary>
        /// Current declaration state. It is null outside a declaration and after a report, and
        /// every recording visit returns early while it is null.
        /// </summary>
        private RuleTarget Target
        {
            get; set;
        }

        /// <summary>
        /// Only these component names are checked. Other TimeSpan properties are ignored by both
        /// the member access and the binary expression visits.
        /// </summary>
        private string[] WarningNames = new string[] { "Milliseconds", "Seconds", "Minutes", "Hours" };

        /// <summary>
        /// The short message gets the property name, and the verbose one gets the property name and
        /// the subject text. One error is attached to all read nodes of the group.
        /// </summary>
        private void ApplyError(AnalysisResults results, IEnumerable<SyntaxNode> nodes, string prop, string member)
        {
            string message = string.Format(AnalyzerResources.V3118Message, prop);
            string verboseMessage = string.Format(AnalyzerResources.V3118VerboseMessage, prop, member);
            results.AppendError(this, nodes, message, verboseMessage);
        }

        /// <summary>
        /// Starts a fresh RuleTarget for the declaration, replacing any earlier one. Reporting is
        /// deferred to AfterNodeVisit so the visits for the body have filled Target.Members first.
        /// The handler reads the Target property when it runs, not the object created here.
        /// </summary>
        private void BlockVisit(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node, AnalysisResults results)
        {
            Target = new RuleTarget(node);

            visitInfo.AfterNodeVisit += (sender, args) =>
            {
                foreach (var member in Target.Members)
                {
                    // Each read is resolved to its property, names are merged and unresolved reads
                    // are removed. For example, reads .Seconds, .Seconds and .Minutes give two
                    // names, so the entry is skipped, while .Seconds twice gives one name.
                    var props = member.Value
                        .Select(x => args.Model.GetSymbol(x) as IPropertySymbol)
                        .Distinct(new MembersComparer())
                        .Where(x => x != null);

                    // A mixed or unresolved subject is skipped, and the entries after it are still
                    // reported. That includes a subject created only by a declaration or
                    // assignment, whose list is still empty.
                    if (props.Count() != 1)
                    {
                        continue;
                    }

                    var currentProp = props.First().Name;

                    // The subject text in the message comes from the first recorded read, and the
                    // error covers every read in the list.
                    ApplyError(results, member.Value, currentProp, member.Value.First().Expression.GetNormalizedText());
                    // Clearing Target here stops VisitMemberAccessExpression,
                    // VisitVariableDeclarator and VisitAssignmentExpression from recording
                    // anything until the next declaration visit sets it again.
                    // VisitBinaryExpression also checks Target before recording.
                    Target = null;
                }
            };
        }

        /// <summary>
        /// Decides whether an expression, with parentheses stripped, is a tracked TimeSpan source;
        /// anything outside the four branches returns false. The identifier branch reads
        /// Target.Members, so callers must have checked Target for null.
        /// </summary>
        private bool CheckExpression(SemanticModelAdapter model, ExpressionSyntax exp)
        {
            exp = exp.SkipParenthesize();

            // Both operand types must be DateTime or TimeSpan in any mix. For example, end - start
            // with two DateTime values passes, and so does ts + other with two TimeSpan values.
            if (exp.IsKindEqual(SyntaxKind.SubtractExpression, SyntaxKind.AddExpression))
            {
                var binExp = (BinaryExpressionSyntax)exp;

                var lTypeSymbol = model.GetTypeSymbol(binExp.Left);
                var rTypeSymbol = model.GetTypeSymbol(binExp.Right);

                if (TypeSymbolOf(lTypeSymbol, typeof(DateTime), typeof(TimeSpan))
                    && TypeSymbolOf(rTypeSymbol, typeof(DateTime), typeof(TimeSpan)))
                {
                    return true;
                }
            }
            else if (exp.IsKindEqual(SyntaxKind.InvocationExpression))
            {
                var invocExp = exp as InvocationExpressionSyntax;
                var subExp = invocExp?.Expression?.SkipParenthesize();

                if (subExp?.IsKindEqual(SyntaxKind.SimpleMemberAccessExpression) == true)
                {
                    var symbol = model.GetSymbol(subExp) as IMethodSymbol;

                    // Only a call whose symbol string is DateTime.Subtract(DateTime) matches.
                    // DateTime.Subtract(TimeSpan) and TimeSpan.Subtract fail the string test.
                    if (CallMemberOf(symbol, typeof(TimeSpan), typeof(DateTime))
                        && symbol.GetCachedSymbolString()
                            .Equals("System.DateTime.Subtract(System.DateTime)", StringComparison.InvariantCulture))
                    {
                        return true;
                    }
                }
            }
            else if (exp.IsKindEqual(SyntaxKind.ObjectCreationExpression))
            {
                var objCreatExp = exp as ObjectCreationExpressionSyntax;
                // Only a constructor call with exactly one argument is examined, such as new
                // TimeSpan(endTicks - startTicks), and that argument must add or subtract two long
                // operands.
                if (objCreatExp?.Type != null && objCreatExp.ArgumentList?.Arguments.Count == 1)
                {
                    var objSymbol = model.GetSymbol(objCreatExp.Type);

                    return TypeSymbolOf(objSymbol.GetTypeSymbol(), typeof(TimeSpan))
                        && objCreatExp.ArgumentList.Arguments.Any(x =>
                        {
                            var e = x?.Expression?.SkipParenthesize();

                            if (e?.IsKindEqual(SyntaxKind.SubtractExpression, SyntaxKind.AddExpression) == true)
                            {
                                var binExp = (BinaryExpressionSyntax)e;

                                var lTypeSymbol = model.GetTypeSymbol(binExp.Left);
                                var rTypeSymbol = model.GetTypeSymbol(binExp.Right);

                                return TypeSymbolOf(lTypeSymbol, typeof(long)) && TypeSymbolOf(rTypeSymbol, typeof(long));
                            }

                            return false;
                        });
                }
            }
            else if (exp.IsKindEqual(SyntaxKind.IdentifierName))
            {
                // A bare identifier counts when AreNodesTheSameVariable matches it to any existing
                // subject key, such as one added by a declarator or an assignment.
                return Target.Members.Any(x =>
                    SyntaxNodeUtils.AreNodesTheSameVariable(model, x.Key, exp.SkipParenthesize(), MembersComparer.DefaultOptions)
                );
            }

            return false;
        }

        /// <summary>
        /// Compares the symbol's full name with each Type.FullName, for example System.TimeSpan. A
        /// null symbol or name gives false for every type.
        /// </summary>
        private bool TypeSymbolOf(ITypeSymbol symbol, params Type[] types)
        {
            return types.Any(t => symbol?.FullName()?.Equals(t.FullName, StringComparison.InvariantCulture) == true);
        }

        /// <summary>
        /// Runs the same test on the symbol's containing type, so it checks where a member is
        /// declared. A null symbol gives false.
        /// </summary>
        private bool CallMemberOf(ISymbol symbol, params Type[] types)
        {
            return types.Any(t => symbol?.ContainingType?.FullName()?.Equals(t.FullName, StringComparison.InvariantCulture) == true);
        }

        public void VisitMemberAccessExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MemberAccessExpressionSyntax node,
            AnalysisResults results
        )
        {
            if (Target == null)
            {
                return;
            }

            // Only the plain a.b form is handled, and the name must be a simple identifier rather
            // than a generic name.
            if (!node.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                return;
            }

            if (node.Expression == null)
            {
                return;
            }

            var idenExp = node.Name?.SkipParenthesize();

            if (node.Name?.IsKind(SyntaxKind.IdentifierName) != true)
            {
                return;
            }

            // The read must be a property declared on TimeSpan whose name is in WarningNames, as
            // in (end - start).Seconds. DateTime.Second and TimeSpan.TotalSeconds do not pass.
            var symbol = model.GetSymbol(idenExp) as IPropertySymbol;

            if (!CallMemberOf(symbol, typeof(TimeSpan)))
            {
                return;
            }

            if (!WarningNames.Contains(symbol.Name))
            {
                return;
            }

            // The subject must itself pass CheckExpression before the read is grouped.
            if (!CheckExpression(model, node.Expression))
            {
                return;
            }

            Target.AddMember(node, model);
        }

        public void VisitVariableDeclarator(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            VariableDeclaratorSyntax node,
            AnalysisResults results
        )
        {
            if (Target == null)
            {
                return;
            }

            // A declarator without an initializer cannot be a source. When the initializer passes,
            // the declarator node, not the variable name, becomes the subject key.
            ExpressionSyntax initVal = node.Initializer?.Value;

            if (initVal == null)
            {
                return;
            }

            if (!CheckExpression(model, initVal))
            {
                return;
            }

            Target.AddMember(node);
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results
        )
        {
            if (Target == null)
            {
                return;
            }
            // Only assignments whose target has type TimeSpan are considered.
            var left = model.GetTypeSymbol(node.Left);

            if (!TypeSymbolOf(left, typeof(TimeSpan)))
            {
                return;
            }

            // A plain assignment needs a right side that passes CheckExpression, while += and -=
            // are accepted whatever the right side is, and any other compound operator is ignored.
            // In each accepted case the left side becomes a new subject key, for example span in
            // span += delta.
            if (node.IsKindEqual(SyntaxKind.SimpleAssignmentExpression))
            {
                if (!CheckExpression(model, node.Right))
                {
                    return;
                }
            }
            else if (!node.IsKindEqual(SyntaxKind.AddAssignmentExpression, SyntaxKind.SubtractAssignmentExpression))
            {
                return;
            }

            Target.AddMember(node.Left);
        }

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results
        )
        {
            BlockVisit(model, visitInfo, node, results);
        }

        public void VisitAccessorDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AccessorDeclarationSyntax node,
            AnalysisResults results
        )
        {
            BlockVisit(model, visitInfo, node, results);
        }

        public void VisitConstructorDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConstructorDeclarationSyntax node,
            AnalysisResults results
        )
        {
            BlockVisit(model, visitInfo, node, results);
        }

        public void VisitDestructorDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            DestructorDeclarationSyntax node,
            AnalysisResults results
        )
        {
            BlockVisit(model, visitInfo, node, results);
        }


        /// <summary>
        /// Records a component read used as an operand of a binary expression, such as span.Seconds
        /// &gt; 30, without checking its subject through CheckExpression. Each operand is first
        /// unwrapped with RetrieveExpression.
        /// </summary>
        public void VisitBinaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            BinaryExpressionSyntax node,
            AnalysisResults results
        )
        {
            MemberAccessExpressionSyntax memberAccessSyntax = null;

            foreach (ExpressionSyntax expr in new ExpressionSyntax[] { node.Left, node.Right })
            {
                if (!(expr.RetrieveExpression(WrappingExpressions.All) is MemberAccessExpressionSyntax exprSyntax))
                {
                    continue;
                }

                if (!(
                    exprSyntax.IsKind(SyntaxKind.SimpleMemberAccessExpression) && exprSyntax.Expression != null)
                )
                {
                    continue;
                }

                var idenExp = exprSyntax.Name?.SkipParenthesize();
                var symbol = model.GetSymbol(idenExp) as IPropertySymbol;

                if (CallMemberOf(symbol, typeof(TimeSpan)) && WarningNames.Contains(symbol.Name))
                {
                    if (memberAccessSyntax == null)
                    {
                        memberAccessSyntax = exprSyntax;
                    }
                    else
                    {
                        // A second matching operand ends the visit, so span.Seconds ==
                        // other.Minutes records neither read.
                        return;
                    }
                }
            }

            if (memberAccessSyntax != null)
            {
                // The finder and evaluator are built for the whole binary expression. The read is
                // recorded only when Evaluate returns a value, Target is set and the expression
                // lies inside the tracked declaration. Ancestors makes that last check without
                // counting the node itself.
                var finder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
                var evaluator = new BooleanVirtualValuesEvaluator(model, node, finder.GetVirtualValuesContainer(node));

                if (evaluator.Evaluate() != null
                    && Target != null
                    && node.Ancestors().Contains(Target.Declaration))
                {
                    Target.AddMember(memberAccessSyntax, model);
                }
            }
        }
    }
}
