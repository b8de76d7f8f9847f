using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public partial class VariableValueInfo
    {
        /// <summary>
        /// What the environment node names: a local, a parameter, a field (or property) of this
        /// object, a call's result, or a member of one of them (e.g. local.Field is LocalMember).
        /// </summary>
        public ValueKind Kind => GetKind(EnvironmentNode, false);

        public bool IsKind(ValueKind kind) => (Kind & kind) != 0;

        private ValueKind GetKind(SyntaxNode node, bool asReceiver)
        {
            switch (node)
            {
                case ParenthesizedExpressionSyntax parenthesized:
                    return GetKind(parenthesized.Expression, asReceiver);
                case ThisExpressionSyntax _:
                case BaseExpressionSyntax _:
                    return ValueKind.This;
                case VariableDeclaratorSyntax _:
                    return asReceiver ? ValueKind.LocalMember : ValueKind.Local;
                case ParameterSyntax _:
                    return asReceiver ? ValueKind.ParameterMember : ValueKind.Parameter;
                case InvocationExpressionSyntax _:
                    return asReceiver ? ValueKind.FunctionReturnValueMember : ValueKind.FunctionReturnValue;
                case MemberAccessExpressionSyntax memberAccess when !asReceiver:
                    // A member of this object is a field of its own; a member of anything else is
                    // named after what holds it.
                    var receiver = GetKind(memberAccess.Expression, true);
                    return receiver == ValueKind.This ? ValueKind.Field : receiver;
                case MemberAccessExpressionSyntax memberAccess:
                    return GetKind(memberAccess.Expression, true) == ValueKind.This ? ValueKind.FieldMember : GetKind(memberAccess.Expression, true);
                case IdentifierNameSyntax identifier:
                    switch (_model.GetSymbol(identifier))
                    {
                        case ILocalSymbol _:
                            return asReceiver ? ValueKind.LocalMember : ValueKind.Local;
                        case IParameterSymbol _:
                            return asReceiver ? ValueKind.ParameterMember : ValueKind.Parameter;
                        case IFieldSymbol _:
                        case IPropertySymbol _:
                        case IEventSymbol _:
                            return asReceiver ? ValueKind.FieldMember : ValueKind.Field;
                        case IMethodSymbol _:
                            return asReceiver ? ValueKind.FunctionReturnValueMember : ValueKind.FunctionReturnValue;
                    }
                    return ValueKind.Unknown;
                default:
                    return ValueKind.Unknown;
            }
        }

        /// <summary>
        /// The names of the variables the value here is made from: those in the node itself, in the
        /// value assigned at it, and in every assignment that reaches it.
        /// </summary>
        public IEnumerable<SyntaxNode> GetAllRelatedVariables()
        {
            var nodes = new List<SyntaxNode> { EnvironmentNode };
            if (EnvironmentNode.Parent is AssignmentExpressionSyntax assignment && assignment.Left == EnvironmentNode)
                nodes.Add(assignment.Right);
            nodes.AddRange(GetAllAssignments());
            return nodes.SelectMany(node => node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()).Distinct();
        }
    }
}
