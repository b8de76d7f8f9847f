/*
 * Evaluates a condition expression (Root) into virtual variables for its true or false branch,
 * walking its syntax tree as a CSharpSyntaxWalker. PrepareEvaluator clears the per-pass
 * dictionaries and builds NegatedExpressions, which records which subexpressions sit under an odd
 * number of logical nots. Evaluate then fills Results, keyed by syntax node. GetConditionVariables
 * and GetStopNodeVariable read those results after Evaluate has run. Container is always the top
 * of the Containers stack, which the constructors seed with one container. The SetLast helpers
 * apply the same per-node update to both a when-true and a when-false container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues {
  public partial class VirtualValuesEvaluator : CSharpSyntaxWalker {
    /// <summary>
    /// Passed on to the VirtualValuesUtils helpers called by SetLastAccessNode and
    /// SetLastNullCheck.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    private bool _calculateThrowBasedOnReachability;
    /// <summary>
    /// Set only by the constructor that takes it; every other constructor leaves it false.
    /// </summary>
    private readonly bool _ignoreInterprocCachesForTaintArgs;

    public const int MAX_INVOCATIONS_FOR_INTERPROCEDURAL = 50;

    /// <summary>
    /// Chains to the main constructor first, so Model, Root and the initial container are set
    /// before the flag is stored.
    /// </summary>
    public VirtualValuesEvaluator(SemanticModelAdapter model, ExpressionSyntax root,
                                  VirtualValuesContainer container, bool ignoreInterprocCachesForTaintArgs,
                                  CancellationToken cancellationToken = default(CancellationToken))
      : this(model, root, container, cancellationToken) {
      _ignoreInterprocCachesForTaintArgs = ignoreInterprocCachesForTaintArgs;
    }

    private SemanticModelAdapter Model { get; set; }

    private ExpressionSyntax Root { get; set; }

    /// <summary>
    /// Non-null only when the stop-node constructor is used, and then holds the node with its
    /// parentheses and casts stripped; GetContractExpression returns null whenever it is set.
    /// </summary>
    private ExpressionSyntax StopNode { get; set; }

    /// <summary>
    /// Cleared by PrepareEvaluator and read by GetStopNodeVariable once Evaluate has run.
    /// </summary>
    private Dictionary<SyntaxNode, List<IVirtualVariable>> StopNodeVariables { get; set; } =
      new Dictionary<SyntaxNode, List<IVirtualVariable>>();

    /// <summary>
    /// Stack.Peek throws InvalidOperationException on an empty stack, so the container pushed by
    /// the constructor must stay at the bottom.
    /// </summary>
    private VirtualValuesContainer Container => Containers.Peek();

    private Stack<VirtualValuesContainer> Containers { get; } = new Stack<VirtualValuesContainer>(1);

    /// <summary>
    /// Maps a subexpression to true when its truth value is inverted for the branch being
    /// evaluated; nodes that are absent count as not negated.
    /// </summary>
    private Dictionary<ExpressionSyntax, bool> NegatedExpressions { get; }
      = new Dictionary<ExpressionSyntax, bool>(16);

    private Dictionary<SyntaxNode, List<IVirtualVariable>> IntermediateValues { get; }
      = new Dictionary<SyntaxNode, List<IVirtualVariable>>();

    /// <summary>
    /// Per-node evaluation results; the entry for Root is the input to GetConditionVariables.
    /// </summary>
    private Dictionary<SyntaxNode, List<IVirtualVariable>> Results { get; }
      = new Dictionary<SyntaxNode, List<IVirtualVariable>>(16);

    public Dictionary<SyntaxNode, List<IVirtualVariable>> Annotations { get; }
      = new Dictionary<SyntaxNode, List<IVirtualVariable>>();

    private Dictionary<SyntaxNode, Dictionary<ExpressionSyntax, MemberContainingValue>>
      ArgumentMembers { get; } =
      new Dictionary<SyntaxNode, Dictionary<ExpressionSyntax, MemberContainingValue>>();

    private Dictionary<SyntaxNode, List<IVirtualVariable>> ThrowVariables { get; } =
      new Dictionary<SyntaxNode, List<IVirtualVariable>>();

    private Dictionary<SyntaxNode, Dictionary<ISymbol, List<IVirtualValue>>> InstanceValues { get; } =
      new Dictionary<SyntaxNode, Dictionary<ISymbol, List<IVirtualValue>>>();

    private List<SyntaxNode> HaltInvocations { get; } = new List<SyntaxNode>();

    public VirtualValuesEvaluator(SemanticModelAdapter model, ExpressionSyntax root,
                                  VirtualValuesContainer container,
                                  CancellationToken cancellationToken = default(CancellationToken)) {
      Model = model;
      Root = root;

      Containers.Push(container);

      _cancellationToken = cancellationToken;
    }

    public VirtualValuesEvaluator(SemanticModelAdapter model, ExpressionSyntax root,
                                  ExpressionSyntax stopNode, VirtualValuesContainer container,
                                  CancellationToken cancellationToken = default(CancellationToken))
      : this(model, root, container, cancellationToken)
      => StopNode = stopNode.SkipParenthesizeAndCast<ExpressionSyntax>();

    /// <summary>
    /// The argument is ignored: the result is Root in normal mode and null in stop-node mode.
    /// </summary>
    private SyntaxNode GetContractExpression(IVirtualValue originalValue = null) =>
      StopNode != null ? null : (SyntaxNode)Root;

    /// <summary>
    /// Applies only when Root produced exactly one BooleanVariable. Any prefix unary operators and
    /// parentheses are peeled off the node. If what remains is a plain access or invocation that is
    /// not a non-trivial property, the method returns a fresh BooleanVariable whose value is the
    /// branch truth of that operand. Example: Root `!flag` on the true branch marks `flag` as
    /// negated, so the new value is false. A null return means the caller keeps the ordinary
    /// results.
    /// </summary>
    private IVirtualVariable ProcessSpecialBooleanCase(ExpressionSyntax node,
                                                       List<IVirtualVariable> nodeVariables) {
      if (nodeVariables.Count == 1) {
        var firstVariable = nodeVariables.First() as BooleanVariable;
        if (firstVariable != null) {
          while (true) {
            if (node is PrefixUnaryExpressionSyntax unaryNode) {
              node = unaryNode.Operand;
            }
            else if (node is ParenthesizedExpressionSyntax parenthesizedNode) {
              node = parenthesizedNode.Expression;
            }
            else {
              break;
            }
          }

          if (node.IsKind(SyntaxKind.IdentifierName) ||
              node.IsKind(SyntaxKind.SimpleMemberAccessExpression) ||
              node.IsKind(SyntaxKind.MemberBindingExpression) ||
              node.IsKind(SyntaxKind.ElementAccessExpression) ||
              node.IsKind(SyntaxKind.ElementBindingExpression) ||
              node.IsKind(SyntaxKind.InvocationExpression)) {
            // Continues when no property symbol is found, or when the property is trivial.
            if (!(Model.TryGetSymbol(node, out IPropertySymbol property) &&
                TypeUtils.IsTrivialProperty(Model, property, true) == false)) {
              var negation = IsNegated(node);
              return new BooleanVariable(firstVariable.Node,
                                         firstVariable.Owner,
                                         new BooleanVirtualValue(!negation,
                                                                 GetContractExpression(firstVariable.Value),
                                                                 ContractType.Expression,
                                                                 firstVariable.GetValue().Annotations))
                     {
                       // Keeps the Assigned state of the original value on the replacement.
                       Value = { Assigned = firstVariable.Value.Assigned }
                     };
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Converts a constant null reference into a StringVariable holding a null constant, but only
    /// when the target is StringVariable. Any other input comes back unchanged.
    /// </summary>
    private IVirtualVariable TryConvertNullConstant(IVirtualVariable from, Type targetType) {
      if (from is ReferenceVariable fromReference && fromReference.IsConstant) {
        if (fromReference.Value.IsNull == true && targetType == typeof(StringVariable)) {
          var virtualValue = new StringVirtualValue();
          virtualValue.AppendConstant(null, null, ContractType.Explicit);
          return new StringVariable(fromReference.Node, fromReference.Owner,
                                    virtualValue, fromReference.IsConstant);
        }
      }

      return from;
    }

    /// <summary>
    /// True if any comparison or `is` expression appears in the expression. The predicate stops
    /// descent at lambdas, so comparisons inside a lambda body do not count.
    /// </summary>
    private bool IsComplexBooleanExpression(ExpressionSyntax expression) =>
      expression
       .DescendantNodesAndSelf(desc => !(desc is LambdaExpressionSyntax))
       .Any(desc => desc.Kind() == SyntaxKind.EqualsExpression ||
                    desc.Kind() == SyntaxKind.NotEqualsExpression ||
                    desc.Kind() == SyntaxKind.LessThanExpression ||
                    desc.Kind() == SyntaxKind.LessThanOrEqualExpression ||
                    desc.Kind() == SyntaxKind.GreaterThanExpression ||
                    desc.Kind() == SyntaxKind.GreaterThanOrEqualExpression ||
                    desc.Kind() == SyntaxKind.IsExpression);

    /// <summary>
    /// Besides comparisons, treats a Nullable HasValue access as complex. So is any invocation
    /// whose parent is a member access or conditional access, as in `a.F().B` or `a?.F()`. Unlike
    /// the boolean check, this search does descend into lambdas.
    /// </summary>
    private bool IsComplexExpression(ExpressionSyntax expression) {
      var isNullableHasValue =
          expression.Kind() == SyntaxKind.SimpleMemberAccessExpression &&
          expression is MemberAccessExpressionSyntax node &&
          TypeUtils.IsNullableMember(Model, node, "HasValue");

      if (isNullableHasValue ||
          IsComplexBooleanExpression(expression)) {
        return true;
      }

      return expression
             .DescendantNodesAndSelf()
             .Any(item => item.Kind() == SyntaxKind.InvocationExpression &&
                          (item.Parent.Kind() == SyntaxKind.SimpleMemberAccessExpression ||
                           item.Parent.Kind() == SyntaxKind.ConditionalAccessExpression));
    }

    /// <summary>
    /// False for user-defined operators and when no method symbol is resolved; true for built-in
    /// ones such as int equality.
    /// </summary>
    private bool IsBuiltinOperator(BinaryExpressionSyntax node) {
      var symbol = Model.GetSymbol(node);
      return symbol is IMethodSymbol methodSymbol &&
             methodSymbol.MethodKind == MethodKind.BuiltinOperator;
    }

    private bool IsNegated(ExpressionSyntax expression) {
      var negation = false;
      if (NegatedExpressions.ContainsKey(expression)) {
        negation = NegatedExpressions[expression];
      }

      return negation;
    }

    /// <summary>
    /// Pushes the negation flag of an expression down to its children. Parentheses pass it
    /// unchanged. `!` flips it for its operand and then resets its own entry to false, because its
    /// inversion now lives in the operand. The listed binary operators give both sides the parent's
    /// flag. Other kinds pass nothing on, so their children stay unnegated unless a deeper `!`
    /// marks them. Example, false branch of `a &amp;&amp; !b`: Root is true, `a` and `!b` become
    /// true, then `b` becomes false and `!b` false. Add throws on duplicate keys, so the map must
    /// be cleared before each pass.
    /// </summary>
    private void MarkNegatedExpression(ExpressionSyntax expression) {
      var negation = IsNegated(expression);

      switch (expression.Kind()) {
        case SyntaxKind.ParenthesizedExpression when expression is ParenthesizedExpressionSyntax
          parenthesized:
          NegatedExpressions.Add(parenthesized.Expression, negation);
          break;

        case SyntaxKind.LogicalNotExpression when expression is PrefixUnaryExpressionSyntax notExpression:
          NegatedExpressions.Add(notExpression.Operand, !negation);
          NegatedExpressions[notExpression] = false;
          break;

        case SyntaxKind.LogicalOrExpression:
        case SyntaxKind.LogicalAndExpression:
        case SyntaxKind.BitwiseOrExpression:
        case SyntaxKind.BitwiseAndExpression:
        case SyntaxKind.EqualsExpression:
        case SyntaxKind.NotEqualsExpression:
        case SyntaxKind.LessThanExpression:
        case SyntaxKind.LessThanOrEqualExpression:
        case SyntaxKind.GreaterThanExpression:
        case SyntaxKind.GreaterThanOrEqualExpression:
          if (expression is BinaryExpressionSyntax binaryExpression) {
            NegatedExpressions.Add(binaryExpression.Left, negation);
            NegatedExpressions.Add(binaryExpression.Right, negation);
          }
          break;
      }

      // Recursing after the switch means each child already has its own flag when its own children
      // are marked.
      foreach (var child in expression.ChildNodes()) {
        if (child is ExpressionSyntax childExpression) {
          MarkNegatedExpression(childExpression);
        }
      }

      // Arguments are wrapped in ArgumentSyntax, which is not an ExpressionSyntax, so the loop
      // above never reaches them; they are visited here instead.
      BaseArgumentListSyntax argumentList = null;
      if (expression is InvocationExpressionSyntax invocation) {
        argumentList = invocation.ArgumentList;
      }
      else if (expression is ObjectCreationExpressionSyntax creation) {
        argumentList = creation.ArgumentList;
      }

      argumentList?.Arguments.ToList().ForEach(arg => MarkNegatedExpression(arg.Expression));
    }

    /// <summary>
    /// Root's flag must be seeded before MarkNegatedExpression, because marking reads the flag of
    /// each node before passing it to its children.
    /// </summary>
    private void PrepareEvaluator(bool trueBranch) {
      StopNodeVariables.Clear();
      NegatedExpressions.Clear();
      Results.Clear();

      // the whole expression is negated only for the false branch
      NegatedExpressions.Add(Root, !trueBranch);

      // mark all expressions, which should be negated
      MarkNegatedExpression(Root);

      IntermediateValues.Clear();
      Annotations.Clear();
      ThrowVariables.Clear();
      InstanceValues.Clear();
    }

    /// <summary>
    /// Runs Evaluate for the branch and takes Root's results, with count variables substituted.
    /// allVars collects every non-constant variable from all nodes' results. If the special boolean
    /// case applies, the method returns that variable plus any variables derived from its
    /// relations. Otherwise it returns Root's non-constant variables followed by the derived ones.
    /// </summary>
    private List<IVirtualVariable> GetConditionVariables(bool trueBranch,
                                                         out List<IVirtualVariable> allVars) {
      Evaluate(trueBranch);

      var results = Results.ContainsKey(Root) ? Results[Root] : new List<IVirtualVariable>();
      VirtualValuesCountHelper.SubstituteCountVariables(Model, results, Container);
      var node = Root;
      var specialVariable = ProcessSpecialBooleanCase(node, results);
      allVars = new List<IVirtualVariable>();

      foreach (var list in Results.Values) {
        foreach (var resultVariable in list) {
          if (!resultVariable.GetIsConstant()) {
            allVars.Add(resultVariable);
          }
        }
      }

      if (specialVariable != null) {
        var variables = new List<IVirtualVariable>(1) { specialVariable };
        var elements = ApplyVariableRelations(specialVariable, allVars, variables);
        variables.AddRange(elements);
        return variables;
      }

      var result = new List<IVirtualVariable>();
      foreach (var variable in results) {
        if (!variable.GetIsConstant()) {
          result.Add(variable);
        }
      }

      // Derived variables go into a separate list first; adding them to `result` while it is being
      // enumerated would throw.
      var relatedVariables = new List<IVirtualVariable>();
      foreach (var variable in result) {
        relatedVariables.AddRange(ApplyVariableRelations(variable, allVars, result));
      }

      result.AddRange(relatedVariables);
      return result;
    }

    /// <summary>
    /// Only a BooleanVariable in the Set state yields anything. Its ReferenceVariable relations are
    /// used, or its parent value's relations if it has none. A relation applies only when its
    /// ValueForRelation equals the boolean's current value. A matching variable already in
    /// `results` is narrowed in place by AND-ing in the related value. Otherwise a clone of the
    /// match from allVars or the container is narrowed and returned. Either step requires the match
    /// to carry this same relation among its BoolToReferenceRelation annotations.
    /// </summary>
    private IEnumerable<IVirtualVariable> ApplyVariableRelations(IVirtualVariable variable,
                                                                 List<IVirtualVariable> allVars,
                                                                 List<IVirtualVariable> results) {
      var booleanVariable = variable as BooleanVariable;
      if (booleanVariable == null || booleanVariable.Value.State != VirtualState.Set) {
        return Enumerable.Empty<IVirtualVariable>();
      }

      var annotations = booleanVariable.Value.GetRelations<ReferenceVariable>();
      if (!annotations.Any()) {
        if (booleanVariable.Value.Parent is BooleanVirtualValue parent) {
          annotations = parent.GetRelations<ReferenceVariable>();
        }
      }

      var result = new List<IVirtualVariable>();
      foreach (var annotation in annotations) {
        if (annotation.ValueForRelation != booleanVariable.Value.Value) {
          continue;
        }

        var foundVariable = VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(
          Model, results, annotation.VariableWithCorrespondingValue);
        if (foundVariable != null) {
          var originAnnotations =
            foundVariable.GetValue().FindAnnotations<OriginType>(OriginType.BoolToReferenceRelation);
          if (originAnnotations.Contains(annotation)) {
            foundVariable.ReplaceValue(
              foundVariable.GetValue().AndOperator(annotation.VariableWithCorrespondingValue.Value));
          }
        }
        else {
          var obviousVariable = VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(
                                  Model, allVars, annotation.VariableWithCorrespondingValue)
                             ?? VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(
                                  Model, Container.ReferenceVariables, annotation.VariableWithCorrespondingValue);
          if (obviousVariable != null) {
            var originAnnotations =
              obviousVariable.GetValue().FindAnnotations<OriginType>(OriginType.BoolToReferenceRelation);
            if (originAnnotations.Contains(annotation)) {
              var clone = obviousVariable.CloneWithDefaultValue();
              clone.ReplaceValue(obviousVariable.GetValue().AndOperator(
                                   annotation.VariableWithCorrespondingValue.Value));
              result.Add(clone);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns null without evaluating when the size check finds more than 1000 expression nodes
    /// under Root. Otherwise it evaluates the true branch and merges repeated stop-node variables
    /// of type T with andMerger(new, existing). It then picks the one whose node equals StopNode.
    /// </summary>
    public T GetStopNodeVariable<T>(Action<T, T> andMerger, Action<T, T> orMerger)
      where T : class, IVirtualVariable {
      if (Root.DescendantNodesAndSelf().CountOfTypeGreaterThan<ExpressionSyntax>(1000)) {
        return null;
      }

      Evaluate(true);
      var allVars = new List<T>(StopNodeVariables.Count);
      foreach (var list in StopNodeVariables.Values) {
        foreach (var stopNodeVariable in list) {
          if (stopNodeVariable is T virtualVariable) {
            var foundVar = VirtualValuesUtils.FindVirtualVariable<T>(Model, allVars, virtualVariable);
            if (foundVar != null) {
              andMerger(virtualVariable, foundVar);
            }
            else {
              allVars.Add(virtualVariable);
            }
          }
        }
      }

      T found = null;
      foreach (var allVar in allVars) {
        if (VirtualValuesUtils.AreNodesEqual(Model, allVar.GetNode(), StopNode)) {
          found = allVar;
          break;
        }
      }

      // Fallback when no stop-node variable matched: the first T in StopNode's results is used,
      // and each later one is merged into it with orMerger. For results [v1, v2, v3] this calls
      // orMerger(v2, v1) and orMerger(v3, v1). With no results, found stays null.
      if (found == null && Results.ContainsKey(StopNode)) {
        var resultVars = Results[StopNode].OfType<T>().ToList();
        if (resultVars.Any()) {
          found = resultVars.First();
        }

        for (var i = 1; i < resultVars.Count; i++) {
          orMerger(resultVars[i], found);
        }
      }

      return found;
    }

    /// <summary>
    /// Every member access and element access under Root is applied to both branch containers, so
    /// both record the same last access nodes.
    /// </summary>
    private void SetLastAccessNode(VirtualValuesContainer whenTrueContainer,
                                   VirtualValuesContainer whenFalseContainer,
                                   bool analyzeFullExpression) {
      foreach (var member in Root.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>()) {
        VirtualValuesUtils.SetLastAccessNode(
          Model, member, whenTrueContainer, analyzeFullExpression, _cancellationToken);
        VirtualValuesUtils.SetLastAccessNode(
          Model, member, whenFalseContainer, analyzeFullExpression, _cancellationToken);
      }
      foreach (var member in Root.DescendantNodesAndSelf().OfType<ElementAccessExpressionSyntax>()) {
        VirtualValuesUtils.SetLastAccessNode(
          Model, member, whenTrueContainer, analyzeFullExpression, _cancellationToken);
        VirtualValuesUtils.SetLastAccessNode(
          Model, member, whenFalseContainer, analyzeFullExpression, _cancellationToken);
      }
    }

    /// <summary>
    /// Binary expressions, invocations and member accesses under Root are passed to both containers
    /// in that order; only the binary overload takes no cancellation token.
    /// </summary>
    private void SetLastNullCheck(VirtualValuesContainer whenTrueContainer,
                                  VirtualValuesContainer whenFalseContainer) {
      foreach (var member in Root.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>()) {
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenTrueContainer);
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenFalseContainer);
      }

      foreach (var member in Root.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>()) {
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenTrueContainer, _cancellationToken);
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenFalseContainer, _cancellationToken);
      }

      foreach (var member in Root.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>()) {
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenTrueContainer, _cancellationToken);
        VirtualValuesUtils.SetLastNullCheck(Model, member, whenFalseContainer, _cancellationToken);
      }
    }
  }
}
