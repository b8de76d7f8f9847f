/*
 * Flags if statements whose condition checks a key in one dictionary-like variable (ContainsKey,
 * Contains or TryGetValue) while the guarded branch calls Add on a different, similarly named
 * variable with the same key. VisitIfStatement splits the condition's checks by polarity: negated
 * ones are paired with Add calls in the then-branch, the rest with Add calls in the else-branch.
 * FindError keeps the Add calls whose receiver matches no check. AppendError reports one only if
 * its key matches an unmatched check, it is outside a try statement, its key is not a constant,
 * and the two receiver names pass IsSimilarNames.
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
using System.Text;
namespace BelraVex.ObmeRix.Analyzer.Rules;
public class V3124CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
{
    /// <summary>
    /// Severity level handed to results.AppendError with each report.
    /// </summary>
    public uint Level { get; private set; } = 2;
    public const string errorCode = "V3124";
    public AnalyzerType AnalyzerType => AnalyzerType.General;
    public string ErrorCode => errorCode;
    public uint CWEId => 0;
    /// <summary>
    /// Only calls named exactly this count as insertions in the branches.
    /// </summary>
    private const string InvocationNameAdd = "Add";
    /// <summary>
    /// Method names that count as key checks in the condition.
    /// </summary>
    private string[] _invocationNamesContains = new string[]
    {
        "ContainsKey", "Contains", "TryGetValue"
    };
    /// <summary>
    /// Receiver types are matched by their simple Name only, so generic Dictionary&lt;TKey,
    /// TValue&gt; and SortedList&lt;TKey, TValue&gt; match too.
    /// </summary>
    private string[] _dictionaryCollections = new string[]
    {
        "Dictionary", "SortedDictionary", "SortedList", "HybridDictionary",
        "ListDictionary", "OrderedDictionary", "StringDictionary"
    };
    public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
    {
        ApplyRuleV3124(model, visitInfo, node, results);
    }
    private void ApplyRuleV3124(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
    {
        // Each call is kept only if IsSuitableInvocation accepts it as a key check on a
        // dictionary-typed identifier with at least one argument.
        var innerInvocations = node
            .Condition
            .DescendantNodesAndSelf()
            .Where(expr => expr.Kind() == SyntaxKind.InvocationExpression && IsSuitableInvocation(expr, model, isFindAdd: false))
            .OfType<InvocationExpressionSyntax>();
        // Negated checks such as !a.ContainsKey(k) or a.Contains(k) == false guard the
        // then-branch, where the key is absent.
        var invocationsContains = innerInvocations
            .Where(invocation => IsLogicalNotInvocation(invocation));
        // Non-negated checks guard the else-branch instead, where the key is likewise absent.
        var elseInvocationsContains = innerInvocations.Except(invocationsContains);
        if (!invocationsContains.Any() && !elseInvocationsContains.Any())
            return;
        // Add calls are gathered from the whole then-statement, including nested blocks and
        // lambdas.
        var invocationsAdd = node
            .Statement
            .DescendantNodesAndSelf()
            .Where(expr => expr.Kind() == SyntaxKind.InvocationExpression && IsSuitableInvocation(expr, model, isFindAdd: true))
            .OfType<InvocationExpressionSyntax>();
        var elseInvocationsAdd = node.Else?
            .DescendantNodesAndSelf()
            .Where(expr => expr.Kind() == SyntaxKind.InvocationExpression && IsSuitableInvocation(expr, model, isFindAdd: true))
            .OfType<InvocationExpressionSyntax>();
        // Else is null when the if has no else clause, so an empty list stands in and the second
        // pairing below is skipped.
        elseInvocationsAdd ??= new List<InvocationExpressionSyntax>();
        // The two pairings are independent, so one if statement can produce reports for both
        // branches.
        if (invocationsAdd.Any() && invocationsContains.Any())
            FindError(model, invocationsAdd, invocationsContains, node.Statement, results);
        if (elseInvocationsAdd.Any() && elseInvocationsContains.Any())
            FindError(model, elseInvocationsAdd, elseInvocationsContains, node.Else, results);
    }
    /// <summary>
    /// root is the branch that holds the Add calls; AppendError uses it as the upper bound when
    /// searching for an enclosing try.
    /// </summary>
    private void FindError(SemanticModelAdapter model, IEnumerable<InvocationExpressionSyntax> invocationsAdd, IEnumerable<InvocationExpressionSyntax> invocationsContains, SyntaxNode root, AnalysisResults results)
    {
        var errorAdds = new List<InvocationExpressionSyntax>();
        var checkedContains = new List<InvocationExpressionSyntax>();
        foreach (InvocationExpressionSyntax add in invocationsAdd)
        {
            // Null when the receiver is not a plain identifier; IsSuitableInvocation has already
            // excluded that case.
            var identifierAdd = (add.Expression as MemberAccessExpressionSyntax)?.Expression as IdentifierNameSyntax;
            bool hasContains = false;
            foreach (var contains in invocationsContains)
            {
                var identifierContains = (contains.Expression as MemberAccessExpressionSyntax)?.Expression as IdentifierNameSyntax;
                // An Add call is counted as guarded once any check targets the same variable;
                // later checks for that Add are not examined.
                if (SyntaxNodeUtils.AreNodesTheSameVariable(model, identifierAdd, identifierContains, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                {
                    hasContains = true;
                    // Several Add calls on one variable match the same check, so it is recorded
                    // only once; the count compared later therefore stays at most the number of
                    // checks.
                    if (checkedContains.Contains(contains))
                        break;
                    checkedContains.Add(contains);
                    break;
                }
            }
            if (!hasContains)
                errorAdds.Add(add);
        }
        // When every check has a same-variable Add, nothing is reported, even if other Add calls
        // are unmatched.
        if (checkedContains.Count != invocationsContains.Count())
        {
            var emptyInvocationsContains = invocationsContains.Except(checkedContains);
            errorAdds.ForEach(errorInvocation => AppendError(model, errorInvocation, emptyInvocationsContains, root, results));
        }
    }
    private void AppendError(SemanticModelAdapter model, InvocationExpressionSyntax errorInvocation, IEnumerable<InvocationExpressionSyntax> emptyInvocationsContains, SyntaxNode root, AnalysisResults results)
    {
        var memberAccessExpression = errorInvocation.Expression as MemberAccessExpressionSyntax;
        var identifierAdd = memberAccessExpression?.Expression as IdentifierNameSyntax;
        // IsSuitableInvocation guarantees at least one argument, so index 0 exists.
        var addKeyExpression = errorInvocation.ArgumentList.Arguments[0].Expression.SkipParenthesize();
        // An Add that sits inside a try statement within the branch, or a branch that is itself a
        // try, is not reported.
        if (IsSubTryStatement(root, errorInvocation))
            return;
        // Adds with constant keys, for example Add("id", x), are skipped.
        if (model.GetConstantValue(addKeyExpression).HasValue)
            return;
        // Requires an unmatched check whose first argument equals the Add key by value, e.g.
        // !a.ContainsKey(key) with b.Add(key, v).
        var tip = emptyInvocationsContains.Any(emptyInvocationContains => SyntaxNodeUtils.CompareExpressions(model, emptyInvocationContains.ArgumentList.Arguments[0].Expression.SkipParenthesize(), addKeyExpression, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));
        if (!tip)
            return;
        // Only checks whose receiver name resembles the Add receiver are kept, e.g. items and
        // items2.
        var invocationsContainsSimilarNameIdentifier = emptyInvocationsContains
            .Where(emptyInvocationContains =>
            {
                string identifier = (emptyInvocationContains.Expression as MemberAccessExpressionSyntax)?.Expression is IdentifierNameSyntax id ? id.GetNormalizedText() : null;
                string identifierAddText = identifierAdd?.GetNormalizedText();
                return IsSimilarNames(identifier, identifierAddText);
            });
        if (!invocationsContainsSimilarNameIdentifier.Any())
            return;
        // The cast holds because IsSuitableInvocation admitted only member-access calls; the first
        // similar check is the one reported.
        var errorInvocation2 = (MemberAccessExpressionSyntax)invocationsContainsSimilarNameIdentifier
            .First()
            .Expression;
        // Reports two lines, the Add call and the check, and places both receiver names in the
        // verbose message.
        results.AppendError(this, new List<int>
        {
            memberAccessExpression.GetLineNumber(),
            errorInvocation2.GetLineNumber()
        }, AnalyzerResources.V3124Message, string.Format(AnalyzerResources.V3124VerboseMessage, memberAccessExpression.Expression.GetNormalizedText(), errorInvocation2.Expression.GetNormalizedText()), Level);
    }
    private bool IsSuitableInvocation(SyntaxNode node, SemanticModelAdapter model, bool isFindAdd)
    {
        if (!(node is InvocationExpressionSyntax invocation))
            return false;
        if (!invocation.ArgumentList.Arguments.Any())
            return false;
        // The kind check excludes conditional access such as a?.Add(k) before the pattern match
        // below.
        if (invocation.Expression.Kind() != SyntaxKind.SimpleMemberAccessExpression)
            return false;
        if (invocation.Expression is not MemberAccessExpressionSyntax memberAccess)
            return false;
        if (isFindAdd)
        {
            if (memberAccess.Name.Identifier.Text != InvocationNameAdd)
                return false;
        }
        else if (!_invocationNamesContains.Any(name => memberAccess.Name.Identifier.Text == name))
            return false;
        // Receivers such as this.map or GetMap() are rejected, so only bare identifiers are
        // compared.
        if (memberAccess.Expression is not IdentifierNameSyntax identifier)
            return false;
        var nodeType = model.GetTypeSymbol(identifier);
        if (nodeType == null)
            return false;
        return _dictionaryCollections.Any(name => nodeType.Name == name);
    }

    /// <summary>
    /// Returns true when the call's value is negated: a leading !, or comparison with false using
    /// == or with true using !=, on either side and through parentheses.
    /// </summary>
    private bool IsLogicalNotInvocation(InvocationExpressionSyntax invocation)
    {
        SyntaxNode node = invocation.ParentSkippingParenthesized();
        var binExpression = node as BinaryExpressionSyntax;
        if (node.Kind() == SyntaxKind.LogicalNotExpression)
            return true;
        if ((node.Kind() != SyntaxKind.EqualsExpression &&
             node.Kind() != SyntaxKind.NotEqualsExpression))
        {
            return false;
        }
        // The kind test above leaves only == and !=, which are BinaryExpressionSyntax, so
        // binExpression is not null here.
        var left = binExpression!.Left;
        var right = binExpression.Right;
        if (node.Kind() == SyntaxKind.EqualsExpression)
        {
            if ((left.SkipParenthesize() == invocation &&
                 right.SkipParenthesize().Kind() == SyntaxKind.FalseLiteralExpression) ||
                (right.SkipParenthesize() == invocation &&
                 left.SkipParenthesize().Kind() == SyntaxKind.FalseLiteralExpression))
            {
                return true;
            }
        }
        if (node.Kind() == SyntaxKind.NotEqualsExpression)
        {
            if ((left.SkipParenthesize() == invocation
                 && right.SkipParenthesize().Kind() == SyntaxKind.TrueLiteralExpression) ||
                (right.SkipParenthesize() == invocation
                 && left.SkipParenthesize().Kind() == SyntaxKind.TrueLiteralExpression))
            {
                return true;
            }
        }
        return false;
    }
    private bool IsSubTryStatement(SyntaxNode root, SyntaxNode node)
    {
        if (root.Kind() == SyntaxKind.TryStatement)
            return true;

        // Walks parent links from the Add call up to, but not including, root.
        while (node != root)
        {
            if (node.Kind() == SyntaxKind.TryStatement)
                return true;
            node = node.Parent;
        }
        return false;
    }
    /// <summary>
    /// Checks whether two names are similar.
    /// </summary>
    /// <param name="name1">1st expression</param>
    /// <param name="name2">2nd expression</param>
    private bool IsSimilarNames(string name1, string name2)
    {
        // Names are null when a receiver is not a plain identifier, and such pairs never count as
        // similar.
        if (string.IsNullOrEmpty(name1) || string.IsNullOrEmpty(name2))
            return false;
        // Single-letter names are excluded; the substring steps below also need a length of at
        // least one.
        if (name1.Length == 1 || name2.Length == 1)
            return false;
        if (name1.Equals(name2, StringComparison.InvariantCultureIgnoreCase))
            return true;
        // The following steps compare case-sensitively: map1 and map2 match by dropping the last
        // character of each, and _items and items match because removing the first character of
        // _items leaves items.
        if (name1.Substring(1).Equals(name2.Substring(1), StringComparison.InvariantCulture))
            return true;
        if (name1.Substring(0, name1.Length - 1).Equals(name2.Substring(0, name2.Length - 1), StringComparison.InvariantCulture))
            return true;
        if (name1.Equals(name2.Substring(1), StringComparison.InvariantCulture))
            return true;
        if (name2.Equals(name1.Substring(1), StringComparison.InvariantCulture))
            return true;
        if (name1.Equals(name2.Substring(0, name2.Length - 1), StringComparison.InvariantCulture))
            return true;
        if (name2.Equals(name1.Substring(0, name1.Length - 1), StringComparison.InvariantCulture))
            return true;
        // Final fallback compares letters only, ignoring case: map_1 and Map2 both reduce to map.
        var name1Letters = GetLetters(name1);
        var name2Letters = GetLetters(name2);
        if (string.IsNullOrEmpty(name1Letters) || string.IsNullOrEmpty(name2Letters))
            return false;
        if (name1Letters.Equals(name2Letters, StringComparison.InvariantCultureIgnoreCase))
            return true;
        return false;
    }
    /// <summary>
    /// Keeps the characters for which char.IsLetter is true, in order; digits and underscores are
    /// dropped.
    /// </summary>
    private string GetLetters(string str)
    {
        var builder = new StringBuilder();
        foreach (var c in str.Where(c => char.IsLetter(c)))
            builder.Append(c);
        return builder.ToString();
    }
}
