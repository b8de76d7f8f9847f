using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// A variable a condition reads, as the boolean evaluator tries its values: one entry for all
    /// the places that name the same variable (the same symbol reached through the same text).
    /// </summary>
    public class VariableInfo : IEquatable<VariableInfo>
    {
        public ExpressionSyntax Expression { get; }

        public ISymbol Symbol { get; }

        public ITypeSymbol TypeSymbol { get; }

        /// <summary>
        /// The special type the values are tried in (the underlying type of a nullable value type).
        /// </summary>
        public SpecialType Type { get; }

        private readonly string _text;

        private VariableInfo(ExpressionSyntax expression, ISymbol symbol, ITypeSymbol typeSymbol)
        {
            Expression = expression;
            Symbol = symbol;
            TypeSymbol = typeSymbol;
            var underlying = typeSymbol is INamedTypeSymbol { OriginalDefinition.SpecialType: SpecialType.System_Nullable_T } nullable
                ? nullable.TypeArguments[0]
                : typeSymbol;
            Type = underlying.SpecialType;
            _text = expression.WithoutTrivia().ToString();
        }

        /// <summary>
        /// The variable the expression names, or null when it names none (a call, a literal, an operator).
        /// </summary>
        public static VariableInfo Create(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            if (!(expression is IdentifierNameSyntax || expression is MemberAccessExpressionSyntax || expression is ThisExpressionSyntax))
                return null;
            var symbol = model.GetSymbol(expression);
            if (!(symbol is ILocalSymbol || symbol is IParameterSymbol || symbol is IFieldSymbol || symbol is IPropertySymbol))
                return null;
            var type = model.GetTypeSymbol(expression);
            return type == null ? null : new VariableInfo(expression, symbol, type);
        }

        public bool Equals(VariableInfo other) =>
            other != null && SymbolEqualityComparer.Default.Equals(Symbol, other.Symbol) && _text == other._text;

        public override bool Equals(object obj) => Equals(obj as VariableInfo);

        public override int GetHashCode() => _text.GetHashCode();
    }

    /// <summary>
    /// Where the value of a variable at one place of a member body comes from: the node itself
    /// (EnvironmentNode: the use, or the value assigned) and the assignments that can reach it.
    /// </summary>
    public partial class VariableValueInfo
    {
        private readonly SemanticModelAdapter _model;

        public SyntaxNode EnvironmentNode { get; }

        /// <summary>
        /// The values last assigned to the variable before this place, on any path (each an info of
        /// the assigned expression).
        /// </summary>
        public VariableValueInfo[] LastAssignments { get; internal set; } = Array.Empty<VariableValueInfo>();

        /// <summary>
        /// The places the last assignments were made to (the assigned names).
        /// </summary>
        public VariableValueInfo[] LastTargets { get; internal set; } = Array.Empty<VariableValueInfo>();

        public VariableValueInfo(SemanticModelAdapter model, SyntaxNode environmentNode)
        {
            _model = model;
            EnvironmentNode = environmentNode;
        }

        /// <summary>
        /// Every value the variable may hold here, following the assignments back through
        /// variables assigned from other variables.
        /// </summary>
        public IEnumerable<SyntaxNode> GetAllAssignments()
        {
            var visited = new HashSet<VariableValueInfo>();
            var pending = new Stack<VariableValueInfo>(LastAssignments);
            while (pending.Count > 0)
            {
                var info = pending.Pop();
                if (!visited.Add(info))
                    continue;
                yield return info.EnvironmentNode;
                foreach (var next in info.LastAssignments)
                    pending.Push(next);
            }
        }

        /// <summary>
        /// Reads a member body in order and gives, for each name of a local or parameter in it,
        /// (the name, its info with the assignment made at it when it is assigned, its info before
        /// that). An assignment replaces what reaches the next uses, except inside a branch or a
        /// loop of the body, where it adds to it (the branch may not run).
        /// </summary>
        public static List<Tuple<SyntaxNode, VariableValueInfo, VariableValueInfo>> ParseFunction(SemanticModelAdapter model, SyntaxNode memberBody)
        {
            var result = new List<Tuple<SyntaxNode, VariableValueInfo, VariableValueInfo>>();
            var reaching = new Dictionary<ISymbol, (List<VariableValueInfo> Values, List<VariableValueInfo> Targets)>(SymbolEqualityComparer.Default);

            void Assign(ISymbol symbol, SyntaxNode target, SyntaxNode value)
            {
                var valueInfo = new VariableValueInfo(model, value);
                var targetInfo = new VariableValueInfo(model, target);
                if (value is ExpressionSyntax expression && IdentifierOf(expression) is { } source
                    && model.GetSymbol(source) is { } sourceSymbol && reaching.TryGetValue(sourceSymbol, out var sourceReaching))
                {
                    valueInfo.LastAssignments = sourceReaching.Values.ToArray();
                    valueInfo.LastTargets = sourceReaching.Targets.ToArray();
                }
                var conditional = IsConditional(target, memberBody);
                if (!conditional || !reaching.TryGetValue(symbol, out var current))
                    current = (new List<VariableValueInfo>(), new List<VariableValueInfo>());
                else
                    current = (current.Values.ToList(), current.Targets.ToList());
                current.Values.Add(valueInfo);
                current.Targets.Add(targetInfo);
                reaching[symbol] = current;
            }

            foreach (var node in memberBody.DescendantNodesAndSelf())
            {
                switch (node)
                {
                    case ParameterSyntax parameter when model.GetDeclaredSymbol(parameter) is { } parameterSymbol:
                        Assign(parameterSymbol, parameter, parameter);
                        break;
                    case VariableDeclaratorSyntax { Initializer: { } initializer } declarator when model.GetDeclaredSymbol(declarator) is { } local:
                        Assign(local, declarator, initializer.Value);
                        break;
                    case IdentifierNameSyntax identifier when model.GetSymbol(identifier) is ILocalSymbol or IParameterSymbol:
                        var symbol = model.GetSymbol(identifier);
                        var before = new VariableValueInfo(model, identifier);
                        if (reaching.TryGetValue(symbol, out var reached))
                        {
                            before.LastAssignments = reached.Values.ToArray();
                            before.LastTargets = reached.Targets.ToArray();
                        }
                        VariableValueInfo withAssignment = null;
                        if (identifier.Parent is AssignmentExpressionSyntax assignment && assignment.Left == identifier)
                        {
                            // The right side is read before the assignment happens.
                            Assign(symbol, identifier, assignment.IsKind(SyntaxKind.SimpleAssignmentExpression) ? assignment.Right : assignment);
                            withAssignment = new VariableValueInfo(model, identifier)
                            {
                                LastAssignments = reaching[symbol].Values.ToArray(),
                                LastTargets = reaching[symbol].Targets.ToArray()
                            };
                        }
                        result.Add(Tuple.Create<SyntaxNode, VariableValueInfo, VariableValueInfo>(identifier, withAssignment, before));
                        break;
                }
            }
            return result;
        }

        private static IdentifierNameSyntax IdentifierOf(ExpressionSyntax expression) =>
            expression is ParenthesizedExpressionSyntax parenthesized ? IdentifierOf(parenthesized.Expression) : expression as IdentifierNameSyntax;

        private static bool IsConditional(SyntaxNode node, SyntaxNode memberBody)
        {
            for (var parent = node.Parent; parent != null && parent != memberBody; parent = parent.Parent)
            {
                if (parent is IfStatementSyntax || parent is ElseClauseSyntax || parent is SwitchSectionSyntax
                    || parent is ForStatementSyntax || parent is ForEachStatementSyntax || parent is WhileStatementSyntax
                    || parent is DoStatementSyntax || parent is CatchClauseSyntax || parent is ConditionalExpressionSyntax
                    || parent is BinaryExpressionSyntax { RawKind: (int)SyntaxKind.LogicalAndExpression or (int)SyntaxKind.LogicalOrExpression or (int)SyntaxKind.CoalesceExpression }
                    || parent is AnonymousFunctionExpressionSyntax || parent is LocalFunctionStatementSyntax)
                    return true;
            }
            return false;
        }
    }
}
