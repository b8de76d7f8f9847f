/*
 * Reports events, and delegate fields that back events, that are invoked inside a class or struct.
 * Each invocation is reduced to the identifier of the invoked member. The symbol is kept only if
 * it is an event, or a delegate field found among an event's underlying fields, and was not
 * declared with an initializer. Its line number is stored in _results under the type resolved by
 * GetEventContainingType. When the walker finishes a class or struct declaration, AppendErrors
 * emits one error per recorded member of that type and drops the type's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules {
    public class V3083CSharpRule : EventCSharpRuleBase, IAliasedRule, IVisitInvocationExpressionRule,
        IVisitClassDeclarationRule, IVisitStructDeclarationRule {
        private const uint defaultLevel = 2;
        /// <summary>
        /// Both aliases are passed with the error that AppendErrors appends for each member, so one
        /// finding carries the general and the OWASP classification.
        /// </summary>
        public IEnumerable<RuleAlias> RuleAliases { get; } = new[] {
            new RuleAlias("V3083", EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General, 2, 367),
            new RuleAlias("V5605", EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.OWASP, 2, 367, AnalysisResults.GetOWASPId(1, 11, 3), AnalysisResults.GetOWASPId(11, 1, 6))
        };

        /// <summary>
        /// Maps a processed type to its invoked members, and each member to the line numbers of its
        /// invocations. Both levels use SymbolEqualityComparer.Default, so the same symbol reached
        /// through different lookups lands on one entry.
        /// </summary>
        private readonly IDictionary<ITypeSymbol, Dictionary<ISymbol, HashSet<int>>> _results = new Dictionary<ITypeSymbol, Dictionary<ISymbol, HashSet<int>>>(Microsoft.CodeAnalysis.SymbolEqualityComparer.Default);
        /// <summary>
        /// Caches whether a delegate field backs an event when searched from a given type. The
        /// cache is never cleared, so answers persist for the lifetime of this rule instance.
        /// </summary>
        private readonly Dictionary<DelegateAndProcessedTypePair, bool> _isUnderlyingEventFieldCache = new Dictionary<DelegateAndProcessedTypePair, bool>();

        public void VisitClassDeclaration(SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            ClassDeclarationSyntax classDeclaration,
            AnalysisResults results) {
            // The handler runs after the whole declaration, nested members included, has been
            // visited, so every invocation inside the type is recorded before its errors are
            // flushed.
            visitInfo.AfterNodeVisit += (s, e) => AppendErrors(results, model.GetTypeSymbol(classDeclaration));
        }

        public void VisitStructDeclaration(SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            StructDeclarationSyntax structDeclaration,
            AnalysisResults results) {
            visitInfo.AfterNodeVisit += (s, e) => AppendErrors(results, model.GetTypeSymbol(structDeclaration));
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax invocation,
            AnalysisResults results) {
            // Null when the callee has none of the shapes GetEventIdentifierOrNull recognizes, for
            // example a generic method name.
            var invokedEventIdentifier = GetEventIdentifierOrNull(invocation);
            if (invokedEventIdentifier is null) return;

            var eventSymbol = model.GetSymbol(invokedEventIdentifier);
            if (eventSymbol is null) return;

            // if it is not an event-or-delegate we are interested in, no need to process it
            var delegateCandidate = eventSymbol as IFieldSymbol;
            var isEvent = eventSymbol is IEventSymbol;
            // Only fields of delegate type pass. A delegate-typed property, local or parameter is
            // not an IFieldSymbol and is dropped here.
            var isDelegate = delegateCandidate is { Type: { TypeKind: TypeKind.Delegate } };
            if (!isEvent && !isDelegate)
                return;

            if (IsRuleExpception(eventSymbol)) return;

            // context determined by visitor affects how we search for an event usage: outer classes will cause
            // esoteric issues in certain cases: a null-checked event inside a nested class can refer to an event
            // declared in an outer one, so we need to perform the correct lookup

            var eventContainingType = GetEventContainingType(model, eventSymbol, invocation);
            // Null when no enclosing type is or derives from the member's declaring type, such as
            // a public delegate field of an unrelated object invoked through that object.
            if (eventContainingType is null) return;

            // A HashSet stores the line numbers, so two invocations of one member on the same line
            // are recorded once.
            var invocationLineNumber = invocation.GetLineNumber();

            // process events and those potential delegates we're interested in (represent
            // underlying event delegates for event fields)
            if (isEvent) {
                AddEventToResults(eventContainingType, eventSymbol, invocationLineNumber);
            } else if (isDelegate && IsUnderlyingEventField(model, delegateCandidate, eventContainingType)) {
                AddEventToResults(eventContainingType, eventSymbol, invocationLineNumber);
            }
        }

        private ITypeSymbol GetEventContainingType(SemanticModelAdapter model, ISymbol eventSymbol, InvocationExpressionSyntax invocation) {
            var currentTypeDecl = invocation.UpTo<TypeDeclarationSyntax>();
            var currentTypeDeclSmb = model.GetTypeSymbol(currentTypeDecl);
            if (currentTypeDeclSmb is null) return null;

            // walk out through the containing types until one is the event's type or derives from it
            var baseType = currentTypeDeclSmb;
            // Example: event E is declared in Outer and invoked inside Outer.Inner. Inner neither
            // is Outer nor derives from it, so the loop moves to Outer and returns it. For class D
            // : B with E declared in B, an invocation in D returns D itself, so the report is
            // filed under D.
            while (baseType != null && !eventSymbol.ContainingType.IsEqualOrBaseType(baseType)) {
                baseType = baseType.ContainingType;
            }

            return baseType;
        }

        // parses invocation node and tries to find if it is the invocation of an event/event delegate
        // takes into account Parent.Event(params), Parent.Event.Invoke(params) and Event?.Invoke(params)
        private static IdentifierNameSyntax GetEventIdentifierOrNull(InvocationExpressionSyntax invocation) {
            // Examples: H(x) and this.H(x) yield H, H.Invoke(x) and a.H.Invoke(x) yield H. For
            // H?.Invoke(x) the binding's name is Invoke itself, whose symbol is a method, so
            // VisitInvocationExpression drops it.
            var invExpr = invocation.Expression.SkipParenthesizeAndCast();
            switch (invExpr) {
                case IdentifierNameSyntax identifer:
                    return identifer;

                case MemberAccessExpressionSyntax maes:

                    var maesName = maes.Name;
                    var memberExpression = maes.Expression;
                    if (maesName is IdentifierNameSyntax { Identifier.ValueText: "Invoke" }) {
                        switch (memberExpression.SkipParenthesizeAndCast()) {
                            case IdentifierNameSyntax ins:
                                return ins;

                            case MemberAccessExpressionSyntax innerMaes when innerMaes.Name is IdentifierNameSyntax ins:
                                return ins;
                        }

                        // An Invoke call on any other receiver, such as GetHandler().Invoke(), is
                        // not treated as an event invocation.
                        return null;
                    }

                    if (maesName is IdentifierNameSyntax fromMaes)
                        return fromMaes;

                    // A member access whose name is not a plain identifier, such as a.M<T>(),
                    // falls through to null.
                    break;
                case MemberBindingExpressionSyntax { Name: IdentifierNameSyntax identifierInMbs }:
                    return identifierInMbs;
            }

            return null;
        }

        // rule's "exceptions" -- excludes declarations with an initializer, such as event SomeEvent = delegate { }
        private bool IsRuleExpception(ISymbol symbol) {
            // Only the first declaring syntax is checked. For a field-like event declared as event
            // EventHandler E = delegate { }, that syntax is a VariableDeclaratorSyntax with a
            // non-null Initializer, so the event is skipped.
            var identifier =
                symbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            return identifier is VariableDeclaratorSyntax {Initializer: { }};
        }

        /// <summary>
        /// Returns from followed by its base types. The walk stops once to is reached; otherwise it
        /// runs to the root of the hierarchy. Example: C : B : A with to = A gives [C, B, A].
        /// </summary>
        private static ITypeSymbol[] GetBaseTypesAndSelf(ITypeSymbol from, ITypeSymbol to) {
            if (from is null || to is null) return Array.Empty<ITypeSymbol>();
            if (from == to) return new[] { from };
            var symbols = new List<ITypeSymbol> { from };
            var parent = from.BaseType;
            while (parent is not null) {
                if (parent.EqualsSymbol(to)) {
                    symbols.Add(to);
                    break;
                }

                symbols.Add(parent);
                parent = parent.BaseType;
            }

            return symbols.ToArray();
        }

        // checks whether the delegate field backs an event of the processed type or of its base types
        private bool IsUnderlyingEventField(SemanticModelAdapter model, IFieldSymbol eventDelegateCandidate, ITypeSymbol typeForProcessing) {
            if (eventDelegateCandidate is null || typeForProcessing is null) return false;

            var node = new DelegateAndProcessedTypePair(typeForProcessing, eventDelegateCandidate);
            if (_isUnderlyingEventFieldCache.TryGetValue(node, out var value)) {
                return value;
            }

            // private fields are searched in the processed type only, others also in its base types
            // up to the type that declares the field
            var typesToSearch = eventDelegateCandidate.DeclaredAccessibility == Microsoft.CodeAnalysis.Accessibility.Private
                ? new[] { typeForProcessing }
                : GetBaseTypesAndSelf(typeForProcessing, eventDelegateCandidate.ContainingType);

            // Holds the searched types that have no answer yet. A cache hit copies its value to
            // all of them and ends the search. A match marks them all true, clears the set and
            // keeps going. Example with [C, B, A] and a match in B: C and B are cached true, then
            // A is searched and, without a match, cached false after the loop.
            var typesMissingInfo = new HashSet<DelegateAndProcessedTypePair>();
            foreach (var type in typesToSearch) {
                var root = new DelegateAndProcessedTypePair(type, eventDelegateCandidate);
                if (_isUnderlyingEventFieldCache.TryGetValue(root, out var val)) {
                    foreach (var tp in typesMissingInfo) {
                        _isUnderlyingEventFieldCache.Add(tp, val);
                    }
                    typesMissingInfo.Clear();
                    break;
                }

                typesMissingInfo.Add(root);
                var events = type.GetMembers().OfType<IEventSymbol>();
                if (GetUnderlyingEventFields(events, model, ExplicitEventOptions.RemoveAccessor)
                    .Any(smb => smb.EqualsSymbol(eventDelegateCandidate))) {
                    foreach (var tp in typesMissingInfo) {
                        _isUnderlyingEventFieldCache.Add(tp, true);
                    }
                    typesMissingInfo.Clear();
                }
            }

            if (typesMissingInfo.Count != 0) {
                foreach (var tp in typesMissingInfo) {
                    _isUnderlyingEventFieldCache.Add(tp, false);
                }
            }

            // typesToSearch starts with typeForProcessing in both branches, so the key for node
            // has been cached by this point whenever both arguments are non-null.
            return _isUnderlyingEventFieldCache.TryGetValue(node, out var result) && result;
        }

        private void AddEventToResults(ITypeSymbol processingType, ISymbol eventSymbol, int invocationLineNumber) {
            if (_results.TryGetValue(processingType, out var classMemberLocations)) {
                if (classMemberLocations.TryGetValue(eventSymbol, out var locations)) {
                    // At most five line numbers are kept per member. Later invocations in the same
                    // type are dropped, but the member is still reported once.
                    if (locations.Count < 5) locations.Add(invocationLineNumber);
                } else {
                    classMemberLocations.Add(eventSymbol, new HashSet<int>(5) { invocationLineNumber });
                }
            } else {
                var eventLocations = new Dictionary<ISymbol, HashSet<int>>(Microsoft.CodeAnalysis.SymbolEqualityComparer.Default) {
                [eventSymbol] = new(5) { invocationLineNumber }
                };
                _results.Add(processingType, eventLocations);
            }
        }

        private void AppendErrors(AnalysisResults results, ITypeSymbol currentTypeDeclSmb) {
            if (currentTypeDeclSmb is not null &&
                _results.TryGetValue(currentTypeDeclSmb, out var classMemberLocations)) {
                foreach (var entry in classMemberLocations) {
                    var lines = entry.Value;
                    // Every set is created with one line number, so this skips nothing for entries
                    // added by AddEventToResults.
                    if (lines.Count is 0) continue;

                    var memberName = entry.Key.Name;
                    
                    // The line numbers are sorted ascending, and the member's name is formatted
                    // into the verbose message.
                    results.AppendError(this.RuleAliases, lines.OrderBy(line => line),
                        AnalyzerResources.V3083Message, string.Format(AnalyzerResources.V3083VerboseMessage, memberName));
                }

                // Removing the entry stops a later declaration of the same type symbol, such as
                // another part of a partial type, from reporting these lines again. Only
                // invocations recorded after this point are reported at that declaration's end.
                _results.Remove(currentTypeDeclSmb);
            }
        }

        // cache key pairing a processed type with a delegate field candidate
        private readonly struct DelegateAndProcessedTypePair : IEquatable<DelegateAndProcessedTypePair> {
            public ITypeSymbol Type { get; }
            public IFieldSymbol EventDelegateCandidate { get; }

            public DelegateAndProcessedTypePair(ITypeSymbol type, IFieldSymbol fieldSymbol) {
                Type = type;
                EventDelegateCandidate = fieldSymbol;
            }

            public override int GetHashCode() {
                var comparer = Microsoft.CodeAnalysis.SymbolEqualityComparer.Default;
                // Hashing each symbol through SymbolEqualityComparer.Default and combining the two
                // with XOR gives one key hash for the pair.
                return comparer.GetHashCode(Type) ^ comparer.GetHashCode(EventDelegateCandidate);
            }

            public override bool Equals(object obj) => obj is DelegateAndProcessedTypePair other ?
                Equals(other) : false;

            public bool Equals(DelegateAndProcessedTypePair other)
                => Type.EqualsSymbol(other.Type) && EventDelegateCandidate.EqualsSymbol(other.EventDelegateCandidate);
        }
    }
}
