/*
 * Narrows a set of virtual variables by walking a C# pattern that they were matched against.
 * RestrictVariablesWithPattern clones the inputs, visits the pattern, and returns the narrowed
 * clones followed by new variables made for designations such as `is Foo f`. A negation flag
 * starts from the caller, is flipped by each `not`, and swaps the meaning of `and` and `or`.
 * Binary patterns run a fresh evaluator on each side and merge the two results per variable.
 * Pattern kinds the walker cannot use clear the results, so the caller gets no restrictions back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
  internal class PatternSyntaxEvaluator : CSharpSyntaxWalker
  {
    /// <summary>
    /// Clones of the incoming variables. Visitors narrow these in place, and ClearResults empties
    /// them when a node cannot restrict anything.
    /// </summary>
    private readonly List<IVirtualVariable> _matchedNodeResults;
    /// <summary>
    /// Variables created for designations. They take a copy of the narrowed value and are appended
    /// to the result only after the walk, so the visitors never narrow them.
    /// </summary>
    private readonly List<IVirtualVariable> _additionalResults;
    private readonly SyntaxNode _matchedNode;
    /// <summary>
    /// Not readonly because VisitUnaryPattern flips it for each `not`.
    /// </summary>
    private bool _isNegated;
    private readonly SemanticModelAdapter _model;
    /// <summary>
    /// Passed as the contract to every SetConstant, ExcludeConstant, SetContract, SetBounds and
    /// SetConstant(count) call below.
    /// </summary>
    private readonly SyntaxNode _contractExpression;
    
    /// <summary>
    /// Метод выполняет стартовый обход паттерна с целью поиска всех переменных, которые могут быть ограничены
    /// этим паттерном.
    /// <param name="matchedNodeVariables">Список переменных, которые сматчились с веткой is паттерна. Они содержат
    /// мерджи вида присваивание или null. Необходимо определить, какие из них можно ограничить паттерном, и получить
    /// дальнейшие вариации мерджей</param>
    /// <param name="isNegated">Является ли обход части паттерна отрицательным.
    /// Позволяет ограничивать переменные в блоке else: is pattern </param>
    /// <returns> Переменные, которые можно ограничить данным паттерном с учетом новых вариантов мерджей</returns>
    /// </summary>
    public static List<IVirtualVariable> RestrictVariablesWithPattern(
      IEnumerable<IVirtualVariable> matchedNodeVariables,
      SyntaxNode matchedNode,
      ExpressionOrPatternSyntax pattern,
      bool isNegated,
      SemanticModelAdapter model,
      SyntaxNode contractExpression)
    {
      PatternSyntaxEvaluator evaluator = new PatternSyntaxEvaluator(matchedNode, 
        matchedNodeVariables, isNegated, model, contractExpression);
      evaluator.Visit(pattern);
      evaluator._matchedNodeResults.AddRange(evaluator._additionalResults);
      return evaluator._matchedNodeResults;
    }

    private PatternSyntaxEvaluator(SyntaxNode matchedNode, IEnumerable<IVirtualVariable> matchedNodeVariables,
      bool isNegated, SemanticModelAdapter model, 
      SyntaxNode contractExpression)
    : base(SyntaxWalkerDepth.Node)
    {
      // Cloning leaves the caller's variables untouched, because every restriction below mutates
      // these copies.
      _matchedNodeResults = matchedNodeVariables.Select(variable => variable.Clone()).ToList();
      _additionalResults = new List<IVirtualVariable>();
      _matchedNode = matchedNode;
      _isNegated = isNegated;
      _model = model;
      _contractExpression = contractExpression;
    }
    
    /// <summary>
    /// Метод очищает результаты обхода паттерна.
    /// </summary>
    private void ClearResults()
    {
      // Leaves nothing to restrict: RestrictVariablesWithPattern then returns an empty list.
      _matchedNodeResults.Clear();
      _additionalResults.Clear();
    }
    
    /// <summary>
    /// Метод обрабатывает все узлы, которые не были перегружены в обходчике.
    /// Если узел является выражением, то он обрабатывается как тип или константа.
    /// Иначе результаты обхода очищаются.
    /// <param name="node">Узел, попавший в дефолт</param>
    /// </summary>
    public override void DefaultVisit(SyntaxNode node)
    {
      // Names such as `Foo` or `Color.Red` arrive here as expressions and may be either a type or
      // a constant. Non-expression patterns without an override clear the results; for example, a
      // relational pattern such as `x is > 5` does this.
      if (node is ExpressionSyntax expression)
      {
        ProcessTypeOrConstant(expression);
      }
      else
      {
        ClearResults();
      }
    }

    public override void VisitPredefinedType(PredefinedTypeSyntax node)
    {
      ProcessType(node);
    }

    public override void VisitGenericName(GenericNameSyntax node)
    {
      ProcessType(node);
    }

    public override void VisitUnaryPattern(UnaryPatternSyntax unaryPattern)
    {
      // Each `not` flips the flag, so `not not string` is evaluated like `string`.
      if (unaryPattern.IsKind(SyntaxKind.NotPattern))
      {
        _isNegated = !_isNegated;
        unaryPattern.Pattern.Accept(this);
      }
      else
      {
        ClearResults();
      }
    }

    public override void VisitTypePattern(TypePatternSyntax node)
    {
      ProcessType(node.Type);
    }

    /// <summary>
    /// Counts the fixed elements and notes whether a slice is present. For example, `[a, .., b]`
    /// gives hasSlices = true and patternsCount = 2.
    /// </summary>
    public override void VisitListPattern(ListPatternSyntax node)
    {
      bool hasSlices = false;
      int patternsCount = 0;
      foreach (PatternSyntax pattern in node.Patterns)
      {
        if (pattern is SlicePatternSyntax)
        {
          hasSlices = true;
        }
        else
        {
          ++patternsCount;
        }
      }
      
      // Under negation only `[..]` records a not-type fact. That pattern fails only when the value
      // is not a list of that type, whereas `not [1, 2]` also holds for a list of another length.
      ProcessType(node, needNotTypeProcessIfNegated: hasSlices && patternsCount == 0);
      if (!_isNegated)
      {
        if (!hasSlices)
        {
          foreach (ReferenceVariable referenceVariable in _matchedNodeResults.OfType<ReferenceVariable>())
          {
            // Without a slice the length is exact: `[a, b, c]` sets Count to the constant 3.
            referenceVariable.Value.Count?.SetConstant(patternsCount, _contractExpression);
          }
        }
        else
        {
          foreach (ReferenceVariable referenceVariable in _matchedNodeResults.OfType<ReferenceVariable>())
          {
            // With a slice the length is at least the number of fixed elements. For `[a, .., b]`
            // and a current range of 0..max, the lower bound rises to 2 and the upper bound is
            // kept.
            referenceVariable.Value.Count?.SetBounds(Math.Max(patternsCount, (int)referenceVariable.Value.Count.GetMinBound()),
              referenceVariable.Value.Count.GetMaxBound());
          }
        }
      }

      if (node.Designation != null)
      {
        ProcessDesignation(node.Designation, isVarKeyword: false, needNotTypeProcessIfNegated: hasSlices && patternsCount == 0);
      }
    }
    
    /// <summary>
    /// Метод обрабатывает типы и делает ограничения переменным с учетом того,
    /// является ли обход условным.
    /// </summary>
    /// <param name="typeNode">Узел, который является типом</param>
    private void ProcessType(SyntaxNode typeNode, bool needNotTypeProcessIfNegated = true)
    {
      // Without negation the needNotTypeProcessIfNegated argument has no effect.
      if (_isNegated)
      {
        if (needNotTypeProcessIfNegated)
        {
          ProcessIsNotType(typeNode);
        }
      }
      else
      {
        ITypeSymbol typeSymbol = _model.GetTypeSymbol(typeNode);
        // A nullable-annotated type such as `string?` also admits null, so only other types
        // exclude null and add the is-type fact. A null symbol skips both steps.
        if (typeSymbol is {NullableAnnotation: not NullableAnnotation.Annotated})
        {
          foreach (IVirtualVariable variable in _matchedNodeResults)
          {
            if (variable is ReferenceVariable refVar)
            {
              refVar.Value.ExcludeConstant(_contractExpression);
              // The receiver of a conditional access (the `a` in `a?.b`) has null excluded but
              // gets no type fact.
              if (!SyntaxNodeUtils.IsLeftPartOfConditionalAccess(refVar.Node))
              {
                refVar.Value.AppendTypeAnd(_model, typeNode, ObjectTypeInfo.IsType);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Метод обходит бинарный паттерн, проставляет правила на матричные состояния переменных.
    /// </summary>
    /// <param name="node">Узел типа BinaryPattern</param>
    public override void VisitBinaryPattern(BinaryPatternSyntax node)
    {
      // Each side is evaluated by a fresh evaluator on clones of the current results with the
      // current negation, so neither side sees the other's narrowing.
      List<IVirtualVariable> leftNodeResults = RestrictVariablesWithPattern(_matchedNodeResults, _matchedNode, node.Left,
        _isNegated, _model, _contractExpression);
      List<IVirtualVariable> rightNodeResults = RestrictVariablesWithPattern(_matchedNodeResults, _matchedNode, node.Right,
        _isNegated, _model, _contractExpression);
      
      List<IVirtualVariable> mergedRightVariables = new List<IVirtualVariable>();
      foreach (IVirtualVariable leftVariable in leftNodeResults)
      {
        // Dummy variables are not merged, but they stay in leftNodeResults and so in the result.
        if (leftVariable is DummyVariable)
          continue;
        
        // Pairs variables by runtime type and equal node. A left variable without a partner keeps
        // the state its own side gave it.
        IVirtualVariable rightVariable = rightNodeResults.FirstOrDefault(variable => 
          leftVariable.GetType() == variable.GetType() &&
          VirtualValuesUtils.AreNodesEqual(_model, leftVariable.GetNode(), variable.GetNode()));

        if(rightVariable == null)
          continue;

        IVirtualValue leftVal = leftVariable.GetValue();
        IVirtualValue rightVal = rightVariable.GetValue();

        // Under negation De Morgan applies. A failed `and` means either side failed, so the values
        // are OR-ed. A failed `or` means both sides failed, so they are AND-ed.
        if (node.IsKind(SyntaxKind.AndPattern))
        {
          if (!_isNegated)
          {
            leftVal.CopyFrom(leftVal.AndOperator(rightVal));
          }
          else
          {
            leftVal.CopyFrom(leftVal.OrOperator(rightVal));
          }
        }
        else if (node.IsKind(SyntaxKind.OrPattern))
        {
          if (!_isNegated)
          {
            leftVal.CopyFrom(leftVal.OrOperator(rightVal));
          }
          else
          {
            leftVal.CopyFrom(leftVal.AndOperator(rightVal));
          }
        }
        mergedRightVariables.Add(rightVariable);
      }

      // When one side alone can decide the branch (plain `or`, or negated `and`), variables found
      // only on the right are kept. Otherwise an unpaired right variable would need both sides to
      // hold, and it is dropped.
      if (node.IsKind(SyntaxKind.OrPattern) && !_isNegated || node.IsKind(SyntaxKind.AndPattern) && _isNegated)
      {
        leftNodeResults.AddRange(rightNodeResults.Where(variable => !mergedRightVariables.Contains(variable)));
      }
      
      _matchedNodeResults.Clear();
      _matchedNodeResults.AddRange(leftNodeResults);
    }
    
    /// <summary>
    /// Обрабатывает паттерн описания. На матричное ограничивается сам тип,
    /// затем обрабатывается дизигнация с соответствующими тегами.
    /// </summary>
    /// <param name="node">Узел, который является описанием паттерна</param>
    public override void VisitDeclarationPattern(DeclarationPatternSyntax node)
    {
      // Under negation the type fact comes only from ProcessDesignation, which calls
      // ProcessIsNotType.
      if (!_isNegated)
      {
        ProcessType(node.Type);
      }

      ProcessDesignation(node.Designation, isVarKeyword: false);
    }

    public override void VisitVarPattern(VarPatternSyntax node)
    {
      ProcessDesignation(node.Designation, isVarKeyword: true);
    }

    /// <summary>
    /// Метод обрабатывает дизигнацию паттерна, например, переменную либо
    /// распаковку типа.
    /// </summary>
    /// <param name="designationNode">Узел, который является дизигнацией</param>
    /// <param name="isVarKeyword">Является ли тип var, чтобы не делать ограничение на матричное состояние</param>
    private void ProcessDesignation(VariableDesignationSyntax designationNode, bool isVarKeyword, bool needNotTypeProcessIfNegated = true)
    {
      // A failed match binds nothing. Under negation only a not-type fact is recorded, never for
      // `var`, and no variables are created.
      if (_isNegated)
      {
        if (!isVarKeyword && needNotTypeProcessIfNegated)
        {
          ProcessIsNotType(designationNode);
        }
        return;
      }
      // Builds the variables that the designation introduces, for example `s` in `o is string s`.
      List<IVirtualVariable> createdVariables = VirtualValuesUtils.CreateVariablesForNode(designationNode, _model);
      ITypeSymbol designationVarSymbol = _model.GetTypeSymbol(designationNode);
      foreach (IVirtualVariable variable in _matchedNodeResults)
      {
        if (!isVarKeyword)
        {
          if (variable is ReferenceVariable referenceVariable)
          {
            if (designationVarSymbol is not { NullableAnnotation: NullableAnnotation.NotAnnotated })
            {
              referenceVariable.Value.ExcludeConstant(_contractExpression);
            }
            
            if (!SyntaxNodeUtils.IsLeftPartOfConditionalAccess(referenceVariable.Node))
            {
              referenceVariable.Value.AppendTypeAnd(_model, designationNode, ObjectTypeInfo.IsType);
            }
          }
        }

        // Each matched variable seeds the first created variable of the same runtime type, so `s`
        // in `o is string s` starts with the narrowed state of `o`. The break stops one matched
        // variable from filling several created variables.
        if (!SyntaxNodeUtils.IsLeftPartOfConditionalAccess(variable.GetNode()))
        {
          foreach (IVirtualVariable createdVariable in createdVariables)
          {
            if (createdVariable.GetType() == variable.GetType())
            {
              createdVariable.GetValue().CopyFrom(variable.GetValue());
              _additionalResults.Add(createdVariable);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Метод ставит значение типа переменных в false, если они
    /// сматчились с типом в ветке паттерна.
    /// </summary>
    /// <param name="typeNode">Тип, который присутствует в паттерне</param>
    private void ProcessIsNotType(SyntaxNode typeNode)
    {
      foreach (IVirtualVariable variable in _matchedNodeResults)
      {
        if (variable is ReferenceVariable refVar)
        {
          // If the matched node's type passes IsSubclassOf against the pattern type, the negated
          // pattern can hold only for null. The value is then set with the same SetConstant() call
          // used for `is null`. For example, a string `x` in `x is not string` is null. An
          // annotated pattern type such as `string?` is skipped.
          ITypeSymbol nodeSymbol = _model.GetTypeSymbol(typeNode);
          if (_model.GetTypeSymbol(_matchedNode).IsSubclassOf(_model, nodeSymbol)
              && !VirtualValuesUtils.CheckConditionalAccessMergeException(refVar, _model)
              && nodeSymbol.NullableAnnotation is not NullableAnnotation.Annotated)
          {
            refVar.Value.SetConstant();
          }
          // The not-type fact is added whenever the node is not the receiver of a conditional
          // access, even when the null branch above was skipped.
          if (!SyntaxNodeUtils.IsLeftPartOfConditionalAccess(refVar.Node))
          {
            refVar.Value.AppendTypeAnd(_model, typeNode, ObjectTypeInfo.NotType);
          }
        }
      }
    }
    
    /// <summary>
    /// Открывает скобочный паттерн и обходит паттерн, который в нем заключен.
    /// </summary>
    /// <param name="node">Узел, который содержит в себе скобочный паттерн</param>
    public override void VisitParenthesizedPattern(ParenthesizedPatternSyntax node)
    {
      node.Pattern.Accept(this);
    }
    
    /// <summary>
    /// Имеет смысл, если в паттерн входит константа. Если в паттерне стоит 
    /// другой тип, то произойдет перенаправление в процесс обработки типа
    /// </summary>
    /// <param name="node">Узел паттерна константы</param>
    public override void VisitConstantPattern(ConstantPatternSyntax node)
    {
      ProcessTypeOrConstant(node.Expression);
    }

    private void ProcessTypeOrConstant(ExpressionSyntax expression)
    {
      // A constant pattern whose expression binds to a type, as with `x is Foo`, is routed to type
      // handling.
      if (_model.GetSymbol(expression) is ITypeSymbol)
      {
        ProcessType(expression);
        return;
      }
      List<IVirtualVariable> variables = VirtualValuesUtils.GetVariablesFromConstantExpression(expression, _model, out var isCorrectConstant, _contractExpression);
      
      // An invalid or empty constant gives nothing to restrict, so all results are dropped.
      if (!isCorrectConstant || variables == null || variables.Count == 0)
      {
        ClearResults();
        return;
      }
      
      // Finds a reference constant whose value is null, which marks this pattern as a null check.
      IVirtualVariable constant = variables.Find(constant => constant is ReferenceVariable referenceConst &&
                                                             referenceConst.Value?.IsNull == true);
      
      foreach (IVirtualVariable variable in _matchedNodeResults)
      {
        if (variable is ReferenceVariable referenceVariable)
        {
          ProcessReferenceVarMatchedConstant(referenceVariable, constant != null);
          continue;
        }
        // Non-reference variables pair with constants of the same runtime type. `n is 5` copies
        // the constant 5 into n, and `n is not 5` excludes 5 from n. Either way the contract is
        // attached.
        foreach (IVirtualVariable curVariable in variables)
        {
          if (variable.GetType() == curVariable.GetType())
          {
            if (_isNegated)
            {
              variable.GetValue().ExcludeConstant(curVariable.GetValue());
            }
            else
            {
              variable.GetValue().CopyFrom(curVariable.GetValue());
            }

            variable.GetValue().SetContract(_contractExpression);
          }
        }
      }
    }

    private void ProcessReferenceVarMatchedConstant(ReferenceVariable referenceVar, bool isNull)
    {
      // Under negation only `not null` narrows, by excluding null. A failed match against another
      // constant says nothing about nullness.
      if (_isNegated)
      {
        if (isNull)
        {
          referenceVar.Value.ExcludeConstant(_contractExpression);
        }
      }
      else
      {
        if (isNull)
        {
          // Receivers that CheckConditionalAccessMergeException flags are not forced to null.
          if (!VirtualValuesUtils.CheckConditionalAccessMergeException(referenceVar, _model))
          {
            referenceVar.Value.SetConstant();
            referenceVar.Value.SetContract(_contractExpression);
          }
        }
        else
        {
          // A match with any non-null constant proves the reference is not null.
          referenceVar.Value.ExcludeConstant(_contractExpression);
        }
      }
    }
    
    public override void VisitRecursivePattern(RecursivePatternSyntax node)
    {
      if (_isNegated)
      {
        // Only current variable is set to null in the case of "isn't ClassName()" pattern
        if (node.PositionalPatternClause == null && (node.PropertyPatternClause == null ||
                                                     node.PropertyPatternClause.Subpatterns.Count == 0))
        {
          foreach (IVirtualVariable variable in _matchedNodeResults)
          {
            if (variable is ReferenceVariable refVar
                && !VirtualValuesUtils.CheckConditionalAccessMergeException(refVar, _model))
            {
              refVar.Value.SetConstant();
              refVar.Value.SetContract(_contractExpression);
            }
          }
        }
      }
      else
      {
        // A recursive pattern never matches null, so a successful match excludes null. Subpatterns
        // are not walked, and a negated pattern with subpatterns restricts nothing.
        foreach (IVirtualVariable variable in _matchedNodeResults)
        {
          if (variable is ReferenceVariable refVar)
          {
            refVar.Value.ExcludeConstant(_contractExpression);
          }
        }
      }
    }
  }
}
