/*
 * Defines relation annotations stored on virtual values, with value-based equality and hashing so
 * that equal relations can be matched. The condition annotation pairs an assigned value with the
 * variables of a condition, its condition and block nodes, and a reassignment flag. Its static
 * helpers find a variable's counterpart in another condition by runtime type and syntax
 * comparison. They also decide whether two values are mutually relevant by rules for each value
 * kind. The bool and reference annotations tie a dependent variable to a boolean value or to a
 * reference variable's null state. Each one answers through IsRelevantVariableForRelation whether
 * a given variable satisfies the relation.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Analyzer.Core;
    using Analyzer.Core.Utils;

    /// <summary>
    /// Класс VariableAnnotation, описывающий условие по присваиваемому значению переменной.
    /// </summary>
    public class AssignedValRelatedToConditionAnnotation : VariableAnnotation<OriginType>
    {
        /// <summary>
        /// Значение присваиваемого выражения
        /// </summary>
        private IVirtualValue _value;
        /// <summary>
        /// The setter stores the result of Clone(false) instead of the object it is given; a null
        /// value stays null through the conditional access.
        /// </summary>
        public IVirtualValue Value
        {
            get => _value;
            set => _value = value?.Clone(false);
        }

        /// <summary>
        /// Узел выражения условия.
        /// </summary>
        public SyntaxNode ConditionNode { get; private set; }

        /// <summary>
        /// Узел блока, в котором будут вычислятся значения переменных, содержащихся в <see cref="VariablesFromCondition" />.
        /// </summary>
        public SyntaxNode BlockNode { get; private set; }

        /// <summary>
        /// Список переменных, из которых состоит условие.
        /// </summary>
        public IReadOnlyCollection<IVirtualVariable> VariablesFromCondition { get; private set; }

        /// <summary>
        /// Takes part in both GetHashCode and Equals, so two annotations that differ only in this
        /// flag never match.
        /// </summary>
        public bool IsReassigned { get; private set; }

        /// <summary>
        /// Создает экземпляр класса с указанными значениями.
        /// </summary>
        public AssignedValRelatedToConditionAnnotation(IEnumerable<IVirtualVariable> variablesFromCondition, IVirtualValue assignedValue, SyntaxNode conditionNode, SyntaxNode blockNode, bool isReassigned, SyntaxNode relationSite) :
            base(OriginType.AssignedValToConditionRelation, relationSite, relationSite, null)
        {
            // Assigning through the property runs the cloning setter. ToList enumerates the given
            // sequence once, here, so later changes to that sequence don't affect the annotation.
            Value = assignedValue;
            VariablesFromCondition = variablesFromCondition.ToList();
            ConditionNode = conditionNode;
            BlockNode = blockNode;
            IsReassigned = isReassigned;
        }

        /// <summary>
        /// Создает экземпляр класса для нахождения аннотации в переменной.
        /// </summary>
        public AssignedValRelatedToConditionAnnotation(SyntaxNode relationSite) :
            base(OriginType.AssignedValToConditionRelation, relationSite, relationSite, null)
        { }

        /// <summary>
        /// Builds the copy through the search constructor with Site and then sets the fields
        /// directly. Because _value is written without going through the setter, the copy holds the
        /// same value reference and the same variable collection as the original.
        /// </summary>
        public override IVariableAnnotation Copy() =>
            new AssignedValRelatedToConditionAnnotation(Site)
            {
                VariablesFromCondition = this.VariablesFromCondition,
                _value = this._value,
                ConditionNode = this.ConditionNode,
                BlockNode = this.BlockNode,
                IsReassigned = this.IsReassigned
            };

        /// <summary>
        /// Only the hashes of distinct variables are XORed in, so neither the order nor repeats in
        /// VariablesFromCondition change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            // The flag adds 1 to the XOR only when the annotation is not reassigned, so the two
            // flag states hash differently for otherwise equal fields.
            var retVal = base.GetHashCode() ^ Value.GetHashCode() ^ (IsReassigned ? 0 : 1);
            // Keeps the hash consistent with Equals, which compares the variables as sets: [a, b,
            // a] and [b, a] produce the same hash.
            foreach (var variable in VariablesFromCondition.Distinct())
                retVal ^= variable.GetHashCode();

            return retVal;
        }

        public override bool Equals(object obj)
        {
            // obj is typed object, so == here is plain reference identity and acts as a shortcut.
            if (this == obj)
                return true;

            if (!(obj is AssignedValRelatedToConditionAnnotation otherAnn))
                return false;

            // Base equality is checked first, then the flag and the value, and the costlier
            // variable-set comparison comes last.
            if (!base.Equals(obj))
                return false;

            if (IsReassigned != otherAnn.IsReassigned)
                return false;

            // Uses the value's Equals, not PreciseEquals.
            if (!Value.Equals(otherAnn.Value))
                return false;

            // Inclusion is checked both ways: every variable of each condition must appear in the
            // other one, so the check is symmetric.
            foreach (var variableInCurrentCond in VariablesFromCondition)
            {
                var exist = otherAnn.VariablesFromCondition.Any(variableInCurrentCond.Equals);

                if (!exist)
                    return false;
            }

            // The reverse pass catches variables that only the other side has. For {a} against {a,
            // b}, the first loop passes but this check finds b missing. Repeats don't matter, so
            // {a, b, b} equals {b, a}.
            if (otherAnn.VariablesFromCondition.Any(v => !VariablesFromCondition.Any(v.Equals)))
                return false;

            return true;
        }

        /// <summary>
        /// Looks up the counterpart of variableOfRelCondition through FindVariable and returns null
        /// with the flag false when there is none. The flag is set when only one of the two
        /// variables carries Value-origin annotations. It is also set when any origin of the found
        /// variable starts after the latest origin end of the pattern variable.
        /// </summary>
        public static IVirtualVariable FindRelVariableInCondition(
            SemanticModelAdapter model,
            IEnumerable<IVirtualVariable> variablesOfCurrentCondition,
            IVirtualVariable variableOfRelCondition,
            out bool hasPossibleChangedValue)
        {
            hasPossibleChangedValue = false;
            var relVariableInCurrentCond = FindVariable(model, variablesOfCurrentCondition, variableOfRelCondition);
            if (relVariableInCurrentCond == null)
                return null;

            // Both sequences are enumerated several times below, through Any and Max.
            var originsOfRelVariableInCond = variableOfRelCondition.GetValue().FindAnnotations<OriginType>(OriginType.Value);
            var originsOfNextVariableInCond = relVariableInCurrentCond.GetValue().FindAnnotations<OriginType>(OriginType.Value);

            if (originsOfRelVariableInCond.Any() != originsOfNextVariableInCond.Any())
                hasPossibleChangedValue = true;

            if (!hasPossibleChangedValue && originsOfRelVariableInCond.Any())
            {
                // Worked example: pattern origins ending at 120 and 150 give 150. A found origin
                // starting at 160 then sets the flag, and one starting at 140 does not.
                var maxSpanEnd = originsOfRelVariableInCond.Max(a => a.OriginatingNode.Span.End);

                if (originsOfNextVariableInCond.Any(a => a.OriginatingNode.Span.Start > maxSpanEnd))
                    hasPossibleChangedValue = true;
            }

            return relVariableInCurrentCond;
        }

        /// <summary>
        /// Returns the first variable, in enumeration order, whose runtime type equals the
        /// pattern's and whose node matches the pattern's node; returns null if none matches.
        /// </summary>
        public static IVirtualVariable FindVariable(
            SemanticModelAdapter model,
            IEnumerable<IVirtualVariable> variables,
            IVirtualVariable patternVariable)
        {
            var relConditionVarType = patternVariable.GetType();
            var relConditionVarNode = patternVariable.GetNode();
            var options =
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess;

            foreach (var variable in variables)
            {
                // Exact runtime-type equality, so a subclass of the pattern's type never matches.
                if (!variable.GetType().Equals(relConditionVarType))
                    continue;

                // When both nodes are expressions, CompareExpressions alone decides. A mismatch
                // skips the variable without falling back to AreNodesTheSameVariable.
                if (relConditionVarNode is ExpressionSyntax vNode && variable.GetNode() is ExpressionSyntax expr)
                {
                    if (SyntaxNodeUtils.CompareExpressions(model, vNode, expr, options))
                        return variable;
                    else
                        continue;
                }

                if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, relConditionVarNode, variable.GetNode(), options))
                    continue;

                return variable;
            }

            return null;
        }

        /// <summary>
        /// Проверяет являются ли переданные значения взаимно релевантными.
        /// </summary>
        /// <returns><c>true</c>, если являются взаимно релевантными; в противном случае - <c>false</c>.</returns>
        public static bool ValuesIsRelevant<T>(T actualValue, T relValue) where T : IVirtualValue
        {
            // Casting to object forces reference identity, so the same object is always relevant
            // to itself, even when empty.
            if ((object)actualValue == (object)relValue)
                return true;

            // Two distinct empty values are not relevant, even though both are empty.
            if (IsEmptyValue(actualValue) || IsEmptyValue(relValue))
                return false;

            // Если оба значения неопределенны, то также можно считать что они взаимно-релевантны.
            if (IsUnknownValue(actualValue) && IsUnknownValue(relValue))
                return true;

            // References need the same null state, the same number of type annotations, and each
            // type string of the actual value present among the related value's annotations.
            if (actualValue is ReferenceVirtualValue referenceValue && relValue is ReferenceVirtualValue relReferenceValue)
            {
                var annotations = actualValue.Annotations.OfType<TypeAnnotation>();
                var relTypeAnnotations = relValue.Annotations.OfType<TypeAnnotation>();

                return (referenceValue.ValueNullState == relReferenceValue.ValueNullState &&
                        annotations.Count() == relTypeAnnotations.Count() &&
                        annotations.All(v1TypeAnn => relTypeAnnotations.Any(v2TypeAnn => v1TypeAnn.TypeString == v2TypeAnn.TypeString)));
            }

            // Both the boolean value and the state must match.
            if (actualValue is BooleanVirtualValue booleanValue && relValue is BooleanVirtualValue relBooleanValue)
                return (booleanValue.Value == relBooleanValue.Value) && (booleanValue.State == relBooleanValue.State);

            if (actualValue is IntegerVirtualValue integerValue && relValue is IntegerVirtualValue relIntegerValue)
            {
                // A logical-or contract on either side makes integers not relevant before any
                // range is looked at.
                if (integerValue.ContractExpression.IsKind(SyntaxKind.LogicalOrExpression) || relIntegerValue.ContractExpression.IsKind(SyntaxKind.LogicalOrExpression))
                    return false;

                var ranges = integerValue.GetRanges();
                var relRanges = relIntegerValue.GetRanges();
                // Each range of the actual value must fit inside one single related range. Actual
                // [1,5] within related [0,10] is relevant; actual [0,10] against related [1,5] is
                // not.
                foreach (var range in ranges)
                {
                    if (!relRanges.Any(r2 => ((r2.Low <= range.Low) && (r2.High >= range.High))))
                        return false;
                }

                return true;
            }

            if (actualValue is StringVirtualValue stringValue && relValue is StringVirtualValue relStringValue)
            {
                // Strings need the same whitespace flag and equal counts of values and excluded
                // values. Each value and each excluded value must also appear on the other side.
                if (stringValue.NotAWhitespace != relStringValue.NotAWhitespace)
                    return false;

                if (stringValue.Values.Count != relStringValue.Values.Count)
                    return false;

                if (stringValue.ExcludedValues.Count != relStringValue.ExcludedValues.Count)
                    return false;

                foreach (var v1 in stringValue.Values)
                {
                    if (!relStringValue.Values.Any(v2 => v1 == v2))
                        return false;
                }

                foreach (var v1 in stringValue.ExcludedValues)
                {
                    if (!relStringValue.ExcludedValues.Any(v2 => v1 == v2))
                        return false;
                }

                return true;
            }

            if (actualValue is DummyVirtualValue && relValue is DummyVirtualValue)
                return true;

            // Values of different kinds are never relevant.
            return false;
        }

        /// <summary>
        /// For integers, unknown means the ranges are one of the default ranges, and the integer's
        /// State is not consulted; every other kind uses State.
        /// </summary>
        public static bool IsUnknownValue(IVirtualValue value)
        {
            if (value is IntegerVirtualValue vInC)
                return vInC.IsOneOfDefaultRanges();

            return value.State == VirtualState.Unknown;
        }

        /// <summary>
        /// An integer with zero ranges counts as empty even when its state is not Empty.
        /// </summary>
        public static bool IsEmptyValue(IVirtualValue value) =>
            value.State == VirtualState.Empty || value is IntegerVirtualValue vInC && vInC.GetRanges().Count == 0;
    }

    /// <summary>
    /// Аннотация, содержащая значение потока данных переменной,
    /// от которой зависит(используется для создания зависимого значения) данная аннотация, 
    /// и значение этой(содержащей аннотацию) переменной.
    /// </summary>
    public class BoolRelatedToVarAnnotation : VariableAnnotation<OriginType>, IRelationAnnotation
    {
        /// <summary>
        /// The boolean value a BooleanVariable must hold for this relation to apply.
        /// </summary>
        public bool ValueForRelation { get; }

        private IVirtualVariable _dependentVariable { get; }
        public IVirtualVariable DependentVariable => _dependentVariable;

        public BoolRelatedToVarAnnotation(bool valueForRelation, IVirtualVariable dependentVariable, SyntaxNode relationSite)
            : base(OriginType.BoolToVariableRelation, relationSite, relationSite)
        {
            ValueForRelation = valueForRelation;
            _dependentVariable = dependentVariable;
        }

        /// <summary>
        /// The copy keeps the same dependent variable reference and Site.
        /// </summary>
        public override IVariableAnnotation Copy() => new BoolRelatedToVarAnnotation(ValueForRelation, _dependentVariable, Site);

        public override int GetHashCode() => base.GetHashCode() ^
                                             ValueForRelation.GetHashCode() ^
                                             _dependentVariable.GetHashCode();

        /// <summary>
        /// Dependent variables are compared by their GetNode() results with ==, not by the
        /// variable's own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            return obj is BoolRelatedToVarAnnotation bAnn
                   && bAnn.ValueForRelation == this.ValueForRelation
                   && bAnn._dependentVariable.GetNode() == this._dependentVariable.GetNode();
        }

        /// <summary>
        /// Only a BooleanVariable qualifies: with ValueForRelation true, a variable whose value is
        /// true is relevant and one whose value is false is not.
        /// </summary>
        public bool IsRelevantVariableForRelation(SemanticModelAdapter model, IVirtualVariable variable)
            => variable is BooleanVariable bv && ValueForRelation == bv.Value.Value;
    }

    /// <summary>
    /// Аннотация в '==' и '!=' выражениях, содержащая переменную ссылочного типа,
    /// от которой зависит(используется для создания зависимого значения) данная аннотация, 
    /// и значение переменной, содержащей данную аннотацию.
    /// </summary>
    public class ReferenceRelatedToVarAnnotation : VariableAnnotation<OriginType>, IRelationAnnotation
    {
        /// <summary>
        /// The reference variable whose null state triggers the relation;
        /// IsRelevantVariableForRelation compares against its node and null state.
        /// </summary>
        public ReferenceVariable VariableForRelation { get; }

        private IVirtualVariable _dependentVariable;
        public IVirtualVariable DependentVariable => _dependentVariable;

        public ReferenceRelatedToVarAnnotation(ReferenceVariable variableForRelation, IVirtualVariable dependentvariable, SyntaxNode relationSite)
            : base(OriginType.ReferenceToVariableRelation, relationSite, relationSite)
        {
            VariableForRelation = variableForRelation;
            _dependentVariable = dependentvariable;
        }

        public override IVariableAnnotation Copy() => new ReferenceRelatedToVarAnnotation(VariableForRelation, _dependentVariable, Site);

        public override int GetHashCode() => base.GetHashCode() ^
                                             VariableForRelation.GetHashCode() ^
                                             _dependentVariable.GetHashCode();

        /// <summary>
        /// VariableForRelation is compared with Equals, while the dependent variable is compared by
        /// the node that GetNode() returns.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            return obj is ReferenceRelatedToVarAnnotation rAnn
                   && rAnn.VariableForRelation.Equals(this.VariableForRelation)
                   && rAnn._dependentVariable.GetNode() == this._dependentVariable.GetNode();
        }

        public override string ToString() => $"if {VariableForRelation} -> {_dependentVariable}";

        /// <summary>
        /// Relevant when the variable is a ReferenceVariable naming the same variable under
        /// CompareByValueAlways and carrying the same null state.
        /// </summary>
        public bool IsRelevantVariableForRelation(SemanticModelAdapter model, IVirtualVariable variable)
            => variable is ReferenceVariable rv
               && SyntaxNodeUtils.AreNodesTheSameVariable(model, 
                                                          VariableForRelation.Node, 
                                                          rv.Node, 
                                                          SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
               && VariableForRelation.Value.ValueNullState == rv.Value.ValueNullState;
    }
}
