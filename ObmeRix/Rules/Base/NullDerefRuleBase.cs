using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Rules.Base
{
  /// <summary>
  /// Helpers that help null-dereference rules decide whether a check covers a node.
  /// </summary>
  public static class NullDerefRuleBase
  {
    /// <summary>
    /// Checks if the node is inside contract (e.g. in an exception check).
    /// </summary>
    /// <param name="virtualValue">Virtual value with contract information.</param>
    /// <param name="node">A syntax node to check if it is inside the checked contract.</param>
    /// <param name="checkPotentialNullOnly">Check only for "IsNull == true" contracts</param>
    public static bool CheckConnectedVariablesException(this ReferenceVirtualValue virtualValue,
      SyntaxNode node, bool checkPotentialNullOnly = true)
    {
      if (virtualValue == null || node == null || virtualValue.ContractExpression == null)
      {
        return false;
      }

      // With checkPotentialNullOnly, a value known to be null is not covered by a contract.
      if (checkPotentialNullOnly && virtualValue.IsNull == true)
      {
        return false;
      }
      
      // Invocation contracts never count; otherwise the node is covered when some enclosing branch
      // does not itself contain the contract expression.
      return virtualValue.ContractType != ContractType.Invocation
             && node
               .Ancestors(true)
               .Any(anc =>
               {
                 // Only branch bodies count: a node inside a ternary condition, a for condition or
                 // a foreach collection runs unconditionally with that construct.
                 var isConditionalBranch =
                   anc is IfStatementSyntax ifStatement && !ifStatement.Condition.Contains(node)
                   || anc is ConditionalExpressionSyntax conditional && !conditional.Condition.Contains(node)
                   || anc is ForStatementSyntax @for && @for.Condition?.Contains(node) == false
                   || anc is ForEachStatementSyntax forEach && !forEach.Expression.Contains(node);

                 return isConditionalBranch && !anc.Contains(virtualValue.ContractExpression);
               });
    }
    
        /// <summary>
    /// Check that the node refers an extension method invocation.
    /// </summary>
    /// <param name="model">Semantic model of a class</param>
    /// <param name="visitInfo">Visit information</param>
    /// <param name="node">A node to check</param>
    /// <param name="thisArgumentVal">Returns a value of 'this' argument if exists.</param>
    public static bool IsExtesion(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      MemberAccessExpressionSyntax node,
      out ReferenceVirtualValue thisArgumentVal)
    {
      thisArgumentVal = null;
      if (!TypeUtils.IsExtesionMethod(model, node))
      {
        return false;
      }

      // A method group that is not directly invoked still counts as an extension, with no 'this'
      // value.
      if (!(node.Parent is InvocationExpressionSyntax invocation))
      {
        return true;
      }

      // Values are evaluated at the invocation so the 'this' argument state reflects that call
      // site.
      var finder = VirtualValuesFinder.Create(
        model,
        visitInfo.ParentContainer,
        invocation,
        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
      var evaluator =
        new VirtualValuesEvaluator(model, invocation, finder.GetVirtualValuesContainer(invocation));
      var virtualVariables = evaluator.GetAnnotatedVariables(invocation);

      thisArgumentVal = virtualVariables
        .OfType<ReferenceVariable>()
        .FirstOrDefault(annotatedVar => annotatedVar.Node == node.Expression)
        ?.Value;

      // Returns false only when 'this' may be null and is already marked as dereferenced at this
      // receiver expression.
      return !(thisArgumentVal?.isNullOrPotentialNull ?? false) ||
             !thisArgumentVal.ContainsAnnotation(UtilizationEventType.Dereference, node.Expression);
    }
  }
}
