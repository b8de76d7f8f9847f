/*
 * Collects the events of a type and of every type in its base chain, then resolves each event to
 * the symbols that actually hold its handlers. A field-like event stands for its own storage and
 * is returned as the event symbol. For an event with explicit accessors, the add and/or remove
 * bodies are scanned for `+=`/`-=` assignments to delegate-typed targets, and those targets'
 * symbols are returned. The results are de-duplicated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base {
    public abstract class EventCSharpRuleBase {
        /// <summary>
        /// GetMembers yields only members declared on that exact type, so walking BaseType up to
        /// null is what adds inherited events. An overriding event and the event it overrides are
        /// both listed.
        /// </summary>
        protected IEnumerable<IEventSymbol> GetEventsFromTypeAndChildren(ITypeSymbol type) {
            var events = new List<IEventSymbol>();
            while (type != null) {
                events.AddRange(type.GetMembers().OfType<IEventSymbol>());
                type = type.BaseType;
            }
            return events;
        }

        protected IEnumerable<ISymbol> GetUnderlyingEventFields(IEnumerable<IEventSymbol> events, SemanticModelAdapter model, ExplicitEventOptions options = ExplicitEventOptions.AllAccessors) {
            var unsubFields = new List<ISymbol>();

            foreach (var smb in events) {
                // An event with no syntax reference gives a null node here, so it matches neither
                // case and contributes nothing.
                var node = smb.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

                switch (node) {
                    // The form `event EventHandler E;` is declared by a variable declarator. Such
                    // an event has no accessor bodies to scan, so the event symbol itself is kept.
                    case VariableDeclaratorSyntax _:
                        unsubFields.Add(smb);
                        break;
                    case EventDeclarationSyntax eventDeclaration: {
                            // Example: `add { _h += value; } remove { _h -= value; }` with `_h` of
                            // type EventHandler yields the symbol of `_h` once per accessor. The
                            // Distinct at the end collapses the two.
                            var fieldSmbs = GetEventAccessors(eventDeclaration, options)
                                .SelectMany(accessor =>
                                    GetDescendantNodesFromBody<AssignmentExpressionSyntax>(accessor)
                                        .Where(assign => IsAccessorKindMappedToAssignmentKind(accessor, assign))
                                )
                                .Select(assignment => assignment.Left.SkipParenthesize())
                                .Where(leftExpr => IsDelegate(model, leftExpr))
                                .Select(leftExpr => model.GetSymbol(leftExpr))
                                .Where(smb => smb != null);

                            unsubFields.AddRange(fieldSmbs);
                            break;
                        }
                }
            }

            // SymbolEqualityComparer is needed because plain Distinct would not compare symbols by
            // identity.
            return unsubFields.Distinct(SymbolEqualityComparer.Default);
        }

        /// <summary>
        /// An expression whose type cannot be resolved is treated as not a delegate.
        /// </summary>
        private static bool IsDelegate(SemanticModelAdapter model, ExpressionSyntax expression) {
            var typeDecl = model.GetTypeSymbol(expression);
            if (typeDecl == null) {
                return false;
            }
            return typeDecl.TypeKind == TypeKind.Delegate;
        }

        /// <summary>
        /// A block body is preferred, and an expression body such as `add =&gt; _h += value;` is
        /// used otherwise. A null accessor, or one with neither body, gives an empty sequence.
        /// </summary>
        protected IEnumerable<T> GetDescendantNodesFromBody<T>(AccessorDeclarationSyntax accessor)
            => (accessor?.Body ?? (SyntaxNode)accessor?.ExpressionBody)?.DescendantNodes().OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>
        /// AddAccessor and RemoveAccessor keep one accessor kind; any other option value keeps all
        /// accessors. A null declaration or missing accessor list gives an empty sequence.
        /// </summary>
        protected IEnumerable<AccessorDeclarationSyntax> GetEventAccessors(EventDeclarationSyntax eventDeclaration, ExplicitEventOptions options) {
            return eventDeclaration?.AccessorList?.Accessors
                .Where(accessor => {

                    var nodeType = accessor.Kind();
                    return options switch {
                        ExplicitEventOptions.RemoveAccessor => nodeType == SyntaxKind.RemoveAccessorDeclaration,
                        ExplicitEventOptions.AddAccessor => nodeType == SyntaxKind.AddAccessorDeclaration,
                        _ => true
                    };
                }) ?? Enumerable.Empty<AccessorDeclarationSyntax>();
        }

        /// <summary>
        /// Only `+=` inside add and `-=` inside remove count. A plain `_h = value` in either
        /// accessor, or any other accessor kind, returns false.
        /// </summary>
        protected bool IsAccessorKindMappedToAssignmentKind(AccessorDeclarationSyntax accessor, AssignmentExpressionSyntax assignment) {
            var accessorKind = accessor?.Kind();
            var assignmentKind = assignment?.Kind();

            switch (accessorKind) {
                case SyntaxKind.AddAccessorDeclaration:
                    return assignmentKind == SyntaxKind.AddAssignmentExpression;
                case SyntaxKind.RemoveAccessorDeclaration:
                    return assignmentKind == SyntaxKind.SubtractAssignmentExpression;
            }

            return false;
        }
    }
}
