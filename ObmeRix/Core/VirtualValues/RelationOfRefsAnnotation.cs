/*
 * Ties reference variables that share one value. A clone of the target variable holds the value;
 * DependentVariables lists that clone first and then clones of the references added through
 * SetReference. SetCommonValue writes one value to all dependents and to the target.
 * UpdateDependentVariablesIn pushes the dependents' values into a variable list or a container.
 * RemoveReference and ActualizeRelation strip the annotation from variables that leave the
 * relation.
 */
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
  // анотация отношения переменных-ссылок
  public class RelationOfRefsAnnotation : VariableAnnotation<OriginType>
  {
    public List<IVirtualVariable> DependentVariables { get; private set; } = new List<IVirtualVariable>();
    public IVirtualVariable TargetVariable { get; private set; }
    public RelationOfRefsAnnotation(IVirtualVariable targetVariable, SyntaxNode relationSite, bool isCopy = false)
      : base(OriginType.RelationOfRefsAnnotation, relationSite, relationSite)
    {
      // Copy passes isCopy so the target is shared rather than cloned again. The annotation
      // attaches itself to the target's value only when that value has no relation annotation yet.
      TargetVariable = isCopy ? targetVariable : targetVariable.Clone();
      var targetValue = TargetVariable.GetValue();

      if (!targetValue.ContainsAnnotation(OriginType.RelationOfRefsAnnotation))
        targetValue.AppendAnnotations(this);

      DependentVariables.Add(TargetVariable);
    }

    /// <summary>
    /// The two overloads differ only in where variables are looked up and added: a plain list or a
    /// VirtualValuesContainer.
    /// </summary>
    public void UpdateDependentVariablesIn(List<IVirtualVariable> listVariable, SemanticModelAdapter model, SyntaxNode contractNode)
    {
      UpdateDependentVariablesIn_Internal(
        getVariable: v => VirtualValuesUtils.FindVirtualVariable(model, listVariable, v),
        setVariable: v => listVariable.Add(v),
        contractNode: contractNode,
        model: model);
    }

    public void UpdateDependentVariablesIn(VirtualValuesContainer container, SemanticModelAdapter model, SyntaxNode contractNode)
    {
      UpdateDependentVariablesIn_Internal(
        getVariable: v => VirtualValuesUtils.FindVirtualVariable(model, container, v),
        setVariable: v => container.Add(v),
        contractNode: contractNode,
        model: model);
    }

    private void UpdateDependentVariablesIn_Internal(
      System.Func<IVirtualVariable, IVirtualVariable> getVariable,
      System.Action<IVirtualVariable> setVariable,
      SyntaxNode contractNode,
      SemanticModelAdapter model)
    {
      // Each dependent either updates the matching variable's value or is added as a clone. The
      // result is then marked Assigned unless its node has a compile-time constant value; a
      // reference value that was already assigned also gets ReAssigned. An explicit contract is
      // set in every case.
      foreach (var variable in DependentVariables)
      {
        var searchVariable = getVariable(variable);

        if (searchVariable != null)
        {
          Assign(searchVariable.GetValue(), variable.GetValue());
        }
        else
        {
          searchVariable = variable.Clone();
          setVariable(searchVariable);
        }

        var value = searchVariable.GetValue();

        if (!model.GetConstantValue(searchVariable.GetNode(), CancellationToken.None).HasValue)
        {
          if (value is ReferenceVirtualValue referenceValue
                   && referenceValue.Assigned)
            referenceValue.ReAssigned = true;

          value.Assigned = true;
        }

        value.SetContract(contractNode, ContractType.Explicit);
      }
    }

    /// <summary>
    /// Returns whether the variable is still in this relation. If it is not, the stale relation
    /// annotation is removed from its value.
    /// </summary>
    public bool ActualizeRelation(IVirtualVariable variable, SemanticModelAdapter model)
    {
      // если переменной нет в отношении, то удаляем аннотацию об отношении
      // и больше ни с чем не сравниваем
      var existVar = VirtualValuesUtils.FindVirtualVariable(model,
        DependentVariables, variable);
      if (existVar == null)
      {
        variable.GetValue()
                  .RemoveAnnotations<OriginType>(OriginType.RelationOfRefsAnnotation);
        return false;
      }

      return true;
    }

    public void SetCommonValue(IVirtualValue newValue)
    {
      // The value is cloned, stripped of any older relation annotation and tagged with this one.
      // The same tagged value is then copied into every dependent and becomes the target's value.
      var value = newValue.Clone(true);
      value.RemoveAnnotations<OriginType>(OriginType.RelationOfRefsAnnotation);
      value.AppendAnnotations(this);

      foreach (var variable in DependentVariables)
        Assign(variable.GetValue(), value);

      TargetVariable.ReplaceValue(value);
    }

    /// <summary>
    /// Strips the annotation from both the caller's variable and the stored clone, so neither still
    /// points at this relation.
    /// </summary>
    public void RemoveReference(IVirtualVariable oldRef, SemanticModelAdapter model)
    {
      // если переменная есть в отношении, то удаляем ее
      var existVar = VirtualValuesUtils.FindVirtualVariable(model,
        DependentVariables, oldRef);
      if (existVar != null)
      {
        oldRef.GetValue()
                  .RemoveAnnotations<OriginType>(OriginType.RelationOfRefsAnnotation);
        existVar.GetValue()
                .RemoveAnnotations<OriginType>(OriginType.RelationOfRefsAnnotation);
        DependentVariables.Remove(existVar);
      }

    }

    public void SetReference(IVirtualVariable newRef,
      SemanticModelAdapter model)
    {
      // если переменная уже ссылается на другое значение
      // то удаляем переменную из отношения старого значения
      var refAnnotation = newRef.GetValue().FindAnnotation(OriginType.RelationOfRefsAnnotation)
        as RelationOfRefsAnnotation;
      // The reference is first dropped from the relation its value currently carries, so it does
      // not stay listed in two relations.
      refAnnotation?.RemoveReference(newRef, model);

      var clonedNewRef = newRef.Clone();

      // добавляем ссылку в отношения
      DependentVariables.Add(clonedNewRef);

      // обновляем значение ссылки как у связанных
      Assign(newRef.GetValue(), TargetVariable.GetValue());
      // The caller's variable and the stored clone both receive the target's value.
      Assign(clonedNewRef.GetValue(), TargetVariable.GetValue());
    }

    private void Assign(IVirtualValue currentValue, IVirtualValue newValue)
    {
      currentValue.CopyFrom(newValue, true, true);
    }

    public override IVariableAnnotation Copy()
    {
      var newRef = new RelationOfRefsAnnotation(TargetVariable, Site, true);

      // The constructor already added the target as the first dependent. Filtering it out by
      // reference keeps it from appearing twice.
      newRef.DependentVariables.AddRange(DependentVariables
                                                     .Where(v => v != TargetVariable));

      return newRef;
    }
  }
}
