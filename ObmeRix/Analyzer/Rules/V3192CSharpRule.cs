/*
 * Checks classes and structs that override both Equals and GetHashCode from System.Object or
 * System.ValueType, and reports a GetHashCode that reads exactly one instance field or property
 * that Equals does not read. Each method is scanned by TryFindUseOfPropsAndFields, which follows
 * calls into other methods of the same type and gives up on deep, self or this-passing calls. The
 * two scans share _exclusionIdentifiers, which collects members that are returned or assigned and
 * is cleared after each type. The single leftover member is then filtered through the property map
 * and the name and condition exceptions before a report is made.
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
using JetBrains.Annotations;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3192CSharpRule : ISingleErrorCodeRule, IVisitClassDeclarationRule, IVisitStructDeclarationRule
    {
        public string ErrorCode => "V3192";
        public uint Level => 2;
        public uint CWEId => 697;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// Holds identifiers met directly under a return or assignment during either scan; it is
        /// keyed by name only, so one exclusion covers every use of that name, and it lives only
        /// for the current type visit.
        /// </summary>
        private HashSet<IdentifierNameSyntax> _exclusionIdentifiers = new HashSet<IdentifierNameSyntax>(ComparerByName.Instance);

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, StructDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRule(model, node, results);
            // Cleared after every visit, including visits where ApplyRule returned early, so
            // exclusions from one type never suppress reports on the next.
            _exclusionIdentifiers.Clear();
        }

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRule(model, node, results);
            _exclusionIdentifiers.Clear();
        }

        private void ApplyRule(SemanticModelAdapter model, TypeDeclarationSyntax node, AnalysisResults results)
        {
            // Counts all member declarations, including Equals and GetHashCode themselves, so a
            // type needs at least two other members.
            if (node.Members.Count < 4)
                return; // too small
            ITypeSymbol classType = model.GetTypeSymbol(node);
            if (classType == null || classType.IsAbstract)
                return; // probably a lost cause.
            if (!TryFindMethodDeclarations(node, model, out var equalsMethod, out var getHashCodeMethod))
                return;

            // Depth counter shared by ref with the recursive scan; a successful scan leaves it at
            // 1 (incremented on entry, decremented after each successful nested call), which is
            // why it is reset to 0 before the Equals scan.
            int callCount = 0;
            var getHashCodeMembers = new HashSet<IdentifierNameSyntax>(ComparerByName.Instance);
            // A false result means the scan gave up (depth limit, self call, or this passed to
            // another type's method), and the rule then stays silent for this type.
            if (TryFindUseOfPropsAndFields(getHashCodeMembers, getHashCodeMethod, model, classType, ref callCount, true)
                && getHashCodeMembers.Count > 0)
            {
                callCount = 0;
                var equalsMembers = new HashSet<IdentifierNameSyntax>(ComparerByName.Instance);
                // Equal counts end the check even when the sets differ, e.g. GetHashCode {A, B}
                // and Equals {A, C} produce no report.
                if (TryFindUseOfPropsAndFields(equalsMembers, equalsMethod, model, classType, ref callCount, true)
                    && equalsMembers.Count > 0 && equalsMembers.Count != getHashCodeMembers.Count)
                {
                    if (getHashCodeMembers.Count > equalsMembers.Count)
                    {
                        // Built from the full GetHashCode set before ExceptWith removes the shared
                        // names.
                        var propToMemberIdentifiers = GetMembersUsedInProps(model, classType, getHashCodeMembers);
                        // Set difference by name, e.g. GetHashCode {Id, Name, Age} minus Equals
                        // {Id, Name} leaves {Age}.
                        getHashCodeMembers.ExceptWith(equalsMembers);

                        if (getHashCodeMembers.Count >= 2)
                            return; // Lets reduce logic when a couple true positives are mixed with some low-quality FPs. 

                        // The set cannot be empty here: a name-keyed set larger than the Equals
                        // set keeps at least one name after the difference, and the check above
                        // leaves exactly one.
                        var missingMember = getHashCodeMembers.First();
                        if (propToMemberIdentifiers.TryGetValue(missingMember, out var memberIdentifiers) &&
                            memberIdentifiers.Any(equalsMembers.Contains) || _exclusionIdentifiers.Contains(missingMember) ||
                            AreRuleExceptionsRelevant(missingMember))
                            return; // the case when members of the property are used in Equals, or the case of pattern matching.

                        // The first position marks the member inside GetHashCode, the second the
                        // Equals declaration.
                        var sourcePositionList = new List<SourceFilePosition>(2)
                        {
                            missingMember.GetPosition(),
                            equalsMethod.GetPosition()
                        };

                        // If the symbol cannot be resolved no error is appended; any resolved kind
                        // other than Property is reported as a field.
                        if (model.TryGetSymbol(missingMember, out ISymbol missingSymbol))
                        {
                            string memberType = missingSymbol.Kind == SymbolKind.Property ? "property" : "field";
                            results.AppendError(
                                ruleInfo: this,
                                positions: sourcePositionList,
                                message: string.Format(AnalyzerResources.V3192Message, memberType),
                                verboseMessage: string.Format(AnalyzerResources.V3192MessageVerbose, missingMember, memberType),
                                null,
                                null,
                                AnalyzerResources.V3192MessageVerbose);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves map between <see cref="PropertyDeclarationSyntax"/> identifier and members used in the property
        /// </summary>
        private Dictionary<IdentifierNameSyntax, HashSet<IdentifierNameSyntax>> GetMembersUsedInProps(SemanticModelAdapter model, [NotNull] ITypeSymbol targetClassTypeSymbol, HashSet<IdentifierNameSyntax> searchResultInGetHashCode)
        {
            var propToMembersMap = new Dictionary<IdentifierNameSyntax, HashSet<IdentifierNameSyntax>>();

            foreach (var member in searchResultInGetHashCode)
            {
                // Only properties whose first declaring syntax is a PropertyDeclarationSyntax are
                // mapped; other members in the set get no entry and are not excused through this
                // map.
                if (model.TryGetSymbol(member, out ISymbol symbol) && symbol.Kind == SymbolKind.Property
                    && symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is PropertyDeclarationSyntax propertyDeclaration)
                {
                    var identifiers = new HashSet<IdentifierNameSyntax>(ComparerByName.Instance);
                    propToMembersMap.Add(member, identifiers);

                    // Walks the whole property declaration (accessors and any initializer) but
                    // does not enter delegate-style anonymous methods.
                    var descendantNodes = propertyDeclaration.DescendantNodes(x => !x.IsKind(SyntaxKind.AnonymousMethodExpression))
                                                             .OfType<IdentifierNameSyntax>();

                    foreach (var identifier in descendantNodes)
                    {
                        // Keeps only fields and properties whose containing type is the analyzed
                        // type, compared by symbol.
                        if (model.TryGetSymbol(identifier, out ISymbol identifierSymbol)
                            && identifierSymbol.Kind is SymbolKind.Field or SymbolKind.Property
                            && identifierSymbol.ContainingType.EqualsSymbol(targetClassTypeSymbol))
                        {
                            identifiers.Add(identifier);
                        }
                    }
                }
            }
            return propToMembersMap;
        }

        private bool TryFindMethodDeclarations(TypeDeclarationSyntax classDeclaration, SemanticModelAdapter model,
            out MethodDeclarationSyntax equalsMethod, out MethodDeclarationSyntax getHashCodeMethod)
        {
            equalsMethod = null;
            getHashCodeMethod = null;

            // Find all the overridden methods
            foreach (var method in classDeclaration.Members.OfType<MethodDeclarationSyntax>())
            {
                // Only override methods are considered, so an Equals overload that overrides
                // nothing is ignored.
                if (model.TryGetSymbol(method, out IMethodSymbol methodSymbol) && methodSymbol.IsOverride)
                {
                    // Accepts the method if any method it overrides, as returned by
                    // GetOverridenMethods, is declared on System.Object or System.ValueType.
                    if (methodSymbol.GetOverridenMethods().Any(baseMethod =>
                        {
                            var fullname = baseMethod.ContainingType?.FullName();
                            return fullname != null && (fullname == typeof(object).FullName || fullname == typeof(ValueType).FullName);
                        }))
                    {
                        if (methodSymbol.Name == "Equals")
                            equalsMethod = method;

                        else if (methodSymbol.Name == "GetHashCode")
                            getHashCodeMethod = method;

                        // Returns as soon as both are found; reaching the end with either one
                        // missing yields false.
                        if (equalsMethod != null && getHashCodeMethod != null)
                            return true;
                    }
                }
            }

            return false;
        }

        private bool AreRuleExceptionsRelevant(IdentifierNameSyntax missingMember)
        {
            // Names with at most one letter, such as X, y2 or _z, are treated as exceptions.
            if (!LetterCountGreaterThan(missingMember.Identifier.ValueText, 1))
            {
                return true; //Probably a coordinate comparison.
            }
            // Looks for an if statement or conditional expression above the member and excuses it
            // when the member sits inside that construct's condition.
            var conditionalPeer = missingMember.UpToKind(SyntaxKind.IfStatement, SyntaxKind.ConditionalExpression);
            if (conditionalPeer is IfStatementSyntax ifStatement && ifStatement.Condition.Contains(missingMember) ||
                conditionalPeer is ConditionalExpressionSyntax conditionalExpression && conditionalExpression.Condition.Contains(missingMember))
            {
                return true; //Pattern-matching might use IsPattern or 'is' operator.
            }

            return false;
        }

        /// <summary>
        /// Counts letters left to right and returns true as soon as the count exceeds value; "x2"
        /// has one letter, so with value 1 it returns false.
        /// </summary>
        private bool LetterCountGreaterThan(string memberName, int value)
        {
            int counter = 0;
            for (int i = 0; i < memberName.Length; i++)
            {
                if (char.IsLetter(memberName[i]))
                {
                    counter++;
                }
                if (counter > value)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds to searchResult the instance fields and properties the declaration reads and
        /// returns false to make the caller abandon the rule; nested calls add into the same set.
        /// </summary>
        private bool TryFindUseOfPropsAndFields(HashSet<IdentifierNameSyntax> searchResult, MemberDeclarationSyntax declaration,
                                                SemanticModelAdapter model, ITypeSymbol targetClassTypeSymbol, ref int callCount,
                                                bool considerOnlyThisAccess)
        {
            // With callCount starting at 0, entry values 0 to 4 pass, so the top method plus four
            // nested call levels are scanned; entering at 5 fails.
            if (callCount > 4) // Reasoning to use this threshold is to avoid right checking when method 'Equals' calls 'SomeUserMethod', which calls 'AnotherUserMethod', which calls 'GetHashCode'.
                return false;

            callCount++;

            foreach (var identifier in declaration.DescendantNodes(x => !x.IsKind(SyntaxKind.AnonymousMethodExpression)).OfType<IdentifierNameSyntax>())
            {
                if (model.TryGetSymbol(identifier, out ISymbol identifierSymbol) && identifierSymbol.ContainingType != null)
                {
                    if (identifierSymbol.Kind is SymbolKind.Field or SymbolKind.Property)
                    {
                        if (identifierSymbol.IsStatic)
                            continue;
                        else if (IsIdentifierParentOfType<ReturnStatementSyntax>(model, identifier) || IsIdentifierParentOfType<AssignmentExpressionSyntax>(model, identifier))
                        {
                            // A member used directly as a return value or assignment part, also
                            // through Nullable HasValue or Value, is excluded; Remove works by
                            // name, so earlier finds of the same name are dropped too.
                            _exclusionIdentifiers.Add(identifier);
                            searchResult.Remove(identifier);
                        }
                        else if (identifier.UpTo<BracketedArgumentListSyntax>() != null) // Ignore property like, `this[SomeType]`
                            continue;
                        else if (!considerOnlyThisAccess)
                        {
                            // In this mode (the called method received this as an argument) a
                            // member read on any instance of the analyzed type counts.
                            if (identifierSymbol.ContainingType.EqualsSymbol(targetClassTypeSymbol))
                                searchResult.Add(identifier);
                        }
                        else if (IsMemberOfCurrentInstance(identifier, identifierSymbol, targetClassTypeSymbol))
                        {
                            searchResult.Add(identifier);
                        }
                    }
                    else if (identifierSymbol.Kind is SymbolKind.Method)
                    {
                        // Only methods with a MethodDeclarationSyntax are followed; methods
                        // without such syntax are ignored.
                        if (identifierSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is MethodDeclarationSyntax methodDeclaration)
                        {
                            // A direct call to the method being scanned aborts the whole check.
                            if (methodDeclaration == declaration)
                                return false;//Recursion case
                            else if (identifierSymbol.ContainingType.EqualsSymbol(targetClassTypeSymbol))
                            {
                                // The nested scan runs in the wider mode when the invocation
                                // passes this as an argument.
                                if (TryFindUseOfPropsAndFields(searchResult, methodDeclaration, model, targetClassTypeSymbol, ref callCount, !IsInvocationContainsThis(identifier)))
                                {
                                    // Undoing the nested increment keeps sibling calls from adding
                                    // up; only nesting depth counts toward the limit.
                                    callCount--;
                                    continue;
                                }
                                else
                                    return false; //The recursion pattern is found
                            }
                            else
                            {
                                // Passing this to a method of another type aborts, since what that
                                // method reads cannot be collected here.
                                if (IsInvocationContainsThis(identifier))
                                    return false; //Method is invoked with 'this' instance
                            }
                        }
                    }
                }
            }

            return true;
        }

        private bool IsIdentifierParentOfType<T>(SemanticModelAdapter model, IdentifierNameSyntax identifier)
        {
            // The direct parent matches, or the identifier is the target of a Nullable HasValue or
            // Value access whose own parent matches, e.g. return _count.Value;.
            if (identifier.Parent is T)
            {
                return true;
            }
            else if (identifier.Parent is MemberAccessExpressionSyntax memberAccess)
            {
                if (TypeUtils.IsNullableMember(model, memberAccess, "HasValue") || TypeUtils.IsNullableMember(model, memberAccess, "Value"))
                {
                    return memberAccess.Parent is T;
                }
            }
            return false;
        }

        private bool IsInvocationContainsThis(IdentifierNameSyntax identifier)
        {
            // Uses the invocation found by UpTo above the identifier; with none, false is
            // returned.
            if (identifier.UpTo<InvocationExpressionSyntax>() is not InvocationExpressionSyntax invocationSyntax)
                return false;

            // Parentheses and casts are skipped, so Compare((object)this) also counts as passing
            // this.
            return invocationSyntax.ArgumentList.Arguments.Any(
                static arg => arg.Expression.SkipParenthesizeAndCast<ExpressionSyntax>() is ThisExpressionSyntax);
        }

        private bool IsMemberOfCurrentInstance(IdentifierNameSyntax member, ISymbol memberSymbol, ITypeSymbol targetClassTypeSymbol)
        {
            // Cases: this.X and this?.X give true; other.X gives false; in X.Length the identifier
            // X is the accessed expression itself and counts when declared on the analyzed type.
            var parent = member.ParentSkippingParenthesized();
            ExpressionSyntax expression = null;

            if (parent is MemberAccessExpressionSyntax memberAccessExpression)
            {
                expression = memberAccessExpression.Expression.SkipParenthesize();
            }
            else if (parent is MemberBindingExpressionSyntax memberBindingExpression)
            {
                if (memberBindingExpression.Parent is ConditionalAccessExpressionSyntax conditionalAccessExpression)
                {
                    expression = conditionalAccessExpression.Expression.SkipParenthesize();
                }
            }

            if (expression is not null)
            {
                return expression is ThisExpressionSyntax || (expression == member && memberSymbol.ContainingType.EqualsSymbol(targetClassTypeSymbol));
            }

            // An unqualified name counts when its containing type is the analyzed type.
            return memberSymbol.ContainingType.EqualsSymbol(targetClassTypeSymbol);
        }

        /// <summary>
        /// Compares identifiers by text only, so nodes with the same name, even from different
        /// types, are one entry in any set using it.
        /// </summary>
        private class ComparerByName : IEqualityComparer<IdentifierNameSyntax>
        {
            public static ComparerByName Instance { get; } = new ();

            private ComparerByName() { }

            public bool Equals(IdentifierNameSyntax x, IdentifierNameSyntax y) => x.Identifier.ValueText == y.Identifier.ValueText;
            public int GetHashCode(IdentifierNameSyntax obj) => obj.Identifier.ValueText.GetHashCode();
        }
    }
}
