/*
 * Recognises a fixed set of library calls and turns each into virtual variables that describe
 * either the values the call implies for its string argument or receiver, or the value the call
 * itself returns. CheckForWellKnownInvocations tries the handlers in a fixed order, and the first
 * one that returns true wins. Most handlers read Results, which maps syntax nodes that were
 * already evaluated to their virtual variables, so operands must be walked before the call is
 * checked. The ThrowExceptionForHR handler produces no values; it records the call in
 * HaltInvocations instead.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
  public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
  {
    /// <summary>
    /// Builds the string facts implied by a null-or-empty test on one expression and appends them
    /// to results. It returns false, adding nothing, when no expression can be chosen.
    /// </summary>
    private bool GetIsNullOrEmptyArgumentValues(InvocationExpressionSyntax node, List<IVirtualVariable> results, bool negated)
    {
      ExpressionSyntax expression = null;
      // With no arguments, the tested expression is the receiver of a member access (s in s.M()).
      // With one argument, it is that argument. With two or more arguments, expression stays null
      // and the method returns false.
      if (node.ArgumentList.Arguments.Count == 0)
      {
        if (node.Expression is MemberAccessExpressionSyntax methodNode)
        {
          expression = methodNode.Expression;
        }
      }
      if (node.ArgumentList.Arguments.Count == 1)
      {
        expression = node.ArgumentList.Arguments.First().Expression;
      }
      if (expression != null)
      {
        var value = new StringVirtualValue();

        // Negated, the string can be neither null nor empty. Otherwise those two constants are its
        // only values. Both facts are marked as explicit contracts.
        if (negated)
        {
          value.ExcludeConstant(null, contractType: ContractType.Explicit);
          value.ExcludeConstant(String.Empty, contractType: ContractType.Explicit);
        }
        else
        {
          value.AppendConstant(null, contractType: ContractType.Explicit);
          value.AppendConstant(String.Empty, contractType: ContractType.Explicit);
        }

        var strNode = new List<IVirtualVariable>(2);
        value.SetContract(GetContractExpression(), ContractType.Expression);
        var stringVariable = new StringVariable(expression, VirtualValuesUtils.GetOwner(expression), value);
        strNode.Add(stringVariable);

        // Adds the null-comparison facts for the same expression, but drops any StringVariable
        // that refers to the same variable, because the StringVariable built above already holds
        // the string constraint for it.
        var values = CompareWithNull(expression, negated, false);
        foreach (var stringNode in values)
        {
          if (!(stringNode is StringVariable)
              || !Model.AreNodesTheSameVariable(stringNode.GetNode(), expression))
            strNode.Add(stringNode);
        }

        foreach (var variable in strNode)
        {
          if (variable is ReferenceVariable virtualVariable)
          {
            virtualVariable.Value.Count.ExcludeConstant(0, GetContractExpression());
          }
        }
        results.AddRange(strNode);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Works in two independent stages whose results are combined. The first stage builds argument
    /// constraints through GetIsNullOrWhitespaceArgumentValues. The second folds the call into a
    /// known boolean when the argument's value is already known. Either stage can set success.
    /// </summary>
    private bool ProcessIsNullOrWhiteSpace(InvocationExpressionSyntax node, ref List<IVirtualVariable> values)
    {
      var success = false;
      var results = new List<IVirtualVariable>();

      if (SyntaxNodeUtils.IsIsNullOrWhiteSpace(node))
      {
        var negated = IsNegated(node);
        // The argument constraints are built only when the call is not a binary operand, or is an
        // operand of &, &&, | or ||. For example, in IsNullOrWhiteSpace(s) == x, this stage is
        // skipped.
        if (!(node.ParentSkippingCasts() is BinaryExpressionSyntax)
            || node.ParentSkippingCasts().Kind() == SyntaxKind.BitwiseAndExpression
            || node.ParentSkippingCasts().Kind() == SyntaxKind.LogicalAndExpression
            || node.ParentSkippingCasts().Kind() == SyntaxKind.BitwiseOrExpression
            || node.ParentSkippingCasts().Kind() == SyntaxKind.LogicalOrExpression)
        {
          success = GetIsNullOrWhitespaceArgumentValues(node, results, negated);
        }

        if (node.ArgumentList.Arguments.Any())
        {
          // Folding needs the argument to have been evaluated already. The Results lookup is keyed
          // by the argument's expression node.
          if (Results.ContainsKey(node.ArgumentList.Arguments.First().Expression))
          {
            var nodeResults = Results[node.ArgumentList.Arguments.First().Expression];
            var referenceNodes = nodeResults.OfType<ReferenceVariable>();

            // Folding happens only when exactly one ReferenceVariable describes the argument. With
            // none, or with several, no boolean is produced.
            if (referenceNodes.Count() == 1)
            {
              var referenceNode = referenceNodes.First().Value;
              // IsNull is compared with true and with false, so an unknown null state matches
              // neither branch and nothing is folded.
              if (referenceNode.IsNull == true)
              {
                results.Add(
                  VirtualValuesUtils.GetVariableForValue(new BooleanVirtualValue(!negated), node));
                success = true;
              }
              else if (referenceNode.IsNull == false)
              {
                var stringNodes = nodeResults.OfType<StringVariable>();
                if (stringNodes.Count() == 1)
                {
                  var stringNode = stringNodes.First().Value;
                  // A single known value that is null or whitespace makes the call true. Known values
                  // that all have a non-whitespace character make it false. The boolean is flipped
                  // when the call sits under a negation.
                  if (stringNode.Values.Count == 1 && string.IsNullOrWhiteSpace(stringNode.Values.First()))
                  {
                    results.Add(
                      VirtualValuesUtils.GetVariableForValue(new BooleanVirtualValue(!negated), node));
                    success = true;
                  }
                  else if (stringNode.Values.Count > 0 && stringNode.Values.All(val => !string.IsNullOrWhiteSpace(val)))
                  {
                    results.Add(
                      VirtualValuesUtils.GetVariableForValue(new BooleanVirtualValue(negated), node));
                    success = true;
                  }
                  else if (stringNode.NotAWhitespace)
                  {
                    results.Add(
                      VirtualValuesUtils.GetVariableForValue(new BooleanVirtualValue(negated), node));
                    success = true;
                  }
                }
              }
            }
          }
        }
      }

      // Results from both stages go into values together. If only the second stage found an
      // answer, success reflects that answer alone.
      if (results.Any())
      {
        values.AddRange(results);
      }
      return success;
    }

    /// <summary>
    /// Works like GetIsNullOrEmptyArgumentValues, with two changes: the whitespace set is wider,
    /// and compile-time constants get special handling.
    /// </summary>
    private bool GetIsNullOrWhitespaceArgumentValues(InvocationExpressionSyntax node, List<IVirtualVariable> results, bool negated)
    {
      ExpressionSyntax expression = null;
      if (node.ArgumentList.Arguments.Count == 0)
      {
        if (node.Expression is MemberAccessExpressionSyntax methodNode)
          expression = methodNode.Expression;
      }

      if (node.ArgumentList.Arguments.Count == 1)
        expression = node.ArgumentList.Arguments.First().Expression;

      if (expression != null)
      {
        var value = new StringVirtualValue();

        var constant = Model.GetConstantValue(expression);
        // A compile-time constant argument is recorded as that single value, whether or not the
        // call is negated, and without an explicit contract. A null constant becomes a null string
        // through ?.ToString().
        if (constant.HasValue)
          value.AppendConstant(constant.Value?.ToString());
        else if (negated)
        {
          value.ExcludeConstant(null, contractType: ContractType.Explicit);
          value.ExcludeConstant(String.Empty, contractType: ContractType.Explicit);
          value.ExcludeConstant(" ", contractType: ContractType.Explicit);
          value.ExcludeConstant("\t", contractType: ContractType.Explicit);
          value.ExcludeConstant("\n", contractType: ContractType.Explicit);
          value.ExcludeConstant("\v", contractType: ContractType.Explicit);
          value.ExcludeConstant("\f", contractType: ContractType.Explicit);
          value.ExcludeConstant("\r", contractType: ContractType.Explicit);
        }
        else
        {
          value.AppendConstant(null, contractType: ContractType.Explicit);
          value.AppendConstant(String.Empty, contractType: ContractType.Explicit);
          value.AppendConstant(" ", contractType: ContractType.Explicit);
          value.AppendConstant("\t", contractType: ContractType.Explicit);
          value.AppendConstant("\n", contractType: ContractType.Explicit);
          value.AppendConstant("\v", contractType: ContractType.Explicit);
          value.AppendConstant("\f", contractType: ContractType.Explicit);
          value.AppendConstant("\r", contractType: ContractType.Explicit);
        }

        var strNode = new List<IVirtualVariable>(2);
        value.SetContract(GetContractExpression(), ContractType.Expression);
        var stringVariable = new StringVariable(expression, VirtualValuesUtils.GetOwner(expression), value);
        strNode.Add(stringVariable);

        var values = CompareWithNull(expression, negated, false);
        foreach (var stringNode in values)
        {
          if (!(stringNode is StringVariable)
              || !Model.AreNodesTheSameVariable(stringNode.GetNode(), expression))
            strNode.Add(stringNode);
        }

        foreach (var variable in strNode)
        {
          if (variable is ReferenceVariable virtualVariable)
          {
            virtualVariable.Value.Count.ExcludeConstant(0, GetContractExpression());
          }
        }
        results.AddRange(strNode);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reads argument indexes 0 and 1 directly, so it relies on IsReferenceEquals having matched a
    /// two-argument call. Only a null literal on one side is handled, and the other side is then
    /// treated as a null comparison. Otherwise the method returns false so later handlers can try.
    /// </summary>
    private bool ProcessReferenceEquals(InvocationExpressionSyntax node, ref List<IVirtualVariable> values)
    {
      if (VirtualValuesUtils.IsReferenceEquals(node))
      {
        var negated = IsNegated(node);
        var leftNode = node.ArgumentList.Arguments[0].Expression;
        var rightNode = node.ArgumentList.Arguments[1].Expression;

        if (leftNode.Kind() == SyntaxKind.NullLiteralExpression)
        {
          values.AddRange(CompareWithNull(rightNode, negated, true));
          return true;
        }

        if (rightNode.Kind() == SyntaxKind.NullLiteralExpression)
        {
          values.AddRange(CompareWithNull(leftNode, negated, true));
          return true;
        }

      }
      return false;
    }

    /// <summary>
    /// The result is a ReferenceVariable for the call node with no owner. If the called method's
    /// return-value annotation says it may contain sensitive data, the call node is added as a
    /// SensitiveData origin so the value can be traced later.
    /// </summary>
    private bool ProcessToString(InvocationExpressionSyntax node, ref List<IVirtualVariable> values)
    {
      if (VirtualValuesUtils.IsSystemToString(Model, node))
      {
        var v = new ReferenceVariable(node, null, new ReferenceVirtualValue(false));
        var annot = Model.GetMethodAnnotation(node)?.ReturnValue;
        if (annot != null && annot.MayContainSensitiveData)
        {
          v.Value.AppendOrigin(node, OriginType.SensitiveData);
        }

        values.Add(v);
        return true;
      }

      return false;
    }

    /// <summary>
    /// CheckForWellKnownInvocations calls this once with Upper and once with Lower. The method must
    /// match the requested case, or it returns false.
    /// </summary>
    private bool ProcessToUpperOrProcessToLower(InvocationExpressionSyntax node, StringVirtualValueCase valueCase, ref List<IVirtualVariable> values)
    {
      ExpressionSyntax memberNode = VirtualValuesUtils.GetOwner(node);
      // && binds tighter than ||, so this rejects a missing receiver or any case other than Lower
      // or Upper.
      if (memberNode == null || valueCase != StringVirtualValueCase.Lower && valueCase != StringVirtualValueCase.Upper)
        return false;
      if (valueCase == StringVirtualValueCase.Lower && !VirtualValuesUtils.IsToLower(node))
        return false;
      if (valueCase == StringVirtualValueCase.Upper && !VirtualValuesUtils.IsToUpper(node))
        return false;

      // When the receiver has known results, each one is mapped onto the call node. Strings are
      // copied into a new value before the case is applied to all of them, so the receiver's own
      // value is not changed.
      if (Results.ContainsKey(memberNode) && Results[memberNode].Any())
      {
        var results = new List<IVirtualVariable>();

        foreach (var value in Results[memberNode])
        {
          if (value is StringVariable stringVariable)
          {
            var stringValue = new StringVirtualValue();
            stringValue.CopyFrom(stringVariable.Value);
            stringValue.SetCaseForAllValues(valueCase);
            results.Add(new StringVariable(node, memberNode, stringValue, stringVariable.IsConstant));
          }

          if (value is ReferenceVariable referenceVariable)
          {
            var referenceValue = new ReferenceVirtualValue();
            referenceValue.CopyFrom(referenceVariable.Value);
            referenceValue.ExcludeConstant(contractExpression: null);
            results.Add(new ReferenceVariable(node, memberNode, referenceValue, referenceVariable.IsConstant));
          }

          // A DummyVariable receiver still yields a ReferenceVariable for the result, which keeps
          // the receiver's IsConstant flag.
          if (value is DummyVariable dummyVariable)
          {
            results.Add(new ReferenceVariable(node, memberNode, new ReferenceVirtualValue(false), dummyVariable.IsConstant));
          }
        }

        values.AddRange(results);
      }
      else
      {
        values.Add(new StringVariable(node, null, new StringVirtualValue(valueCase)));
        values.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(false)));
      }

      // The method returns true even when no receiver result was a string, reference or dummy,
      // which leaves values empty. This still stops later handlers from running.
      return true;
    }

    private bool ProcessConcat(InvocationExpressionSyntax node, ref List<IVirtualVariable> values)
    {
      if (!VirtualValuesUtils.IsConcat(node))
        return false;

      // If any argument has not been evaluated, only a ReferenceVariable is produced. With zero
      // arguments, All is vacuously true, the loop does not run, and result stays null.
      if (!node.ArgumentList.Arguments.All(argument => Results.ContainsKey(argument.Expression)))
      {
        values.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(false)));
        return true;
      }

      StringVirtualValue result = null;
      // Each argument contributes its first StringVariable, and the values are joined with
      // StringVirtualValue's + operator. For example, Concat(a, b), with a known as "x" and b
      // known as "y", gives a's value + b's value. If any argument has no StringVariable, result
      // is reset to null and only a ReferenceVariable is produced.
      foreach (var argument in node.ArgumentList.Arguments)
      {
        if (!Results[argument.Expression].Any(variable => variable is StringVariable))
        {
          result = null;
          break;
        }
        foreach (var value in Results[argument.Expression])
        {
          if (value is StringVariable stringVariable)
          {
            if (result == null)
            {
              result = stringVariable.Value;
              break;
            }

            result += stringVariable.Value;
            break;
          }
        }
      }
      if (result == null)
      {
        values.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(false)));
        return true;
      }

      values.Add(new StringVariable(node, null, result));
      values.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(false)));

      return true;
    }

    private bool ProcessThrowExceptionForHR(InvocationExpressionSyntax node)
    {
      var result = false;

      var symbol = Model.GetSymbol(node.Expression);
      if (symbol?.Name != "ThrowExceptionForHR")
        return false;

      // The name check alone is not enough. The containing symbol's cached name must also equal
      // Marshal's full type name.
      if (SymbolNameCache.GetCachedSymbolString(symbol.ContainingSymbol) != typeof(System.Runtime.InteropServices.Marshal).FullName)
        return false;

      if (node.ArgumentList == null || !node.ArgumentList.Arguments.Any())
        return false;

      var argumentSyntax = node.ArgumentList.Arguments[0];
      // Only the first virtual variable of the first argument is used, and only if it is an
      // IntegerVariable. Any other kind leaves result false.
      var virtualVariables = GetVirtualVariables(argumentSyntax.Expression, true, false, true);
      var errorCodeVariable = virtualVariables.FirstOrDefault() as IntegerVariable;
      if (errorCodeVariable?.Value.GetIsMinBoundPrecise() == true)
      {
        // Only a negative HRESULT counts as a failure that makes ThrowExceptionForHR throw. The
        // call is marked as halting only when the lowest possible value of the code is known
        // precisely and even the highest possible value is below zero. For example, a code of
        // -2147467259 halts; a code known to range over -1..5 does not.
        result = (int)errorCodeVariable.Value.GetMaxBound() < 0;
      }

      // A halting call is recorded in HaltInvocations and reported as handled, with no values. A
      // call whose code may not be negative returns false, so it is not treated as well known.
      if (result)
        HaltInvocations.Add(node);

      return result;
    }

    /// <summary>
    /// Always assigns a new list to values, so callers never see null. The order matters because
    /// the first handler that returns true ends the search, and ToUpper is tried before ToLower. On
    /// false, values is empty.
    /// </summary>
    public bool CheckForWellKnownInvocations(InvocationExpressionSyntax node, out List<IVirtualVariable> values)
    {
      values = new List<IVirtualVariable>();

      if (ProcessIsNullOrEmpty(node, ref values))
        return true;

      if (ProcessIsNullOrWhiteSpace(node, ref values))
        return true;

      if (ProcessReferenceEquals(node, ref values))
        return true;

      if (ProcessToString(node, ref values))
        return true;

      if (ProcessToUpperOrProcessToLower(node, StringVirtualValueCase.Upper, ref values))
        return true;

      if (ProcessToUpperOrProcessToLower(node, StringVirtualValueCase.Lower, ref values))
        return true;

      if (ProcessConcat(node, ref values))
        return true;

      if (ProcessThrowExceptionForHR(node))
        return true;

      return false;
    }
  }
}
