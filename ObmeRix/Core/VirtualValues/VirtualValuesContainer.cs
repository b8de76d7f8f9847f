/*
 * Holds the virtual variables of one analysis state in four typed lists plus _allVariables, a
 * combined list. Each method here that changes the lists keeps _allVariables in step, either by
 * appending to both or by rebuilding it with RefreshAllVariables after editing the typed lists
 * directly. Variables enter through Add, the typed Add methods, Substitute or
 * EnsureReferenceVariable. Clone and GetInternedContainer copy a state, while
 * RemoveDefaultVariables and GetContainerWithoutDefaultValues trim variables whose values are
 * default. Owners such as a in a.b hold member-containing values, which SyncOwnerValues and
 * SyncMemberValues link to their members' values. Equals compares two containers as unordered
 * collections of node and value pairs, and the constant hash code of 0 stays consistent with that.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class VirtualValuesContainer
    {
        /// <summary>
        /// Wrappers built in the constructor over the private typed lists. Those fields are never
        /// reassigned, so each wrapper stays bound to the same list object.
        /// </summary>
        public ListEnumerable<BooleanVariable> BooleanVariables { get; }
        public ListEnumerable<IntegerVariable> IntegerVariables { get; }
        public ListEnumerable<StringVariable> StringVariables { get; }
        public ListEnumerable<ReferenceVariable> ReferenceVariables { get; }
        /// <summary>
        /// No method here reads or writes this list, and Clone, GetInternedContainer and
        /// GetContainerWithoutDefaultValues start their copies with an empty one.
        /// </summary>
        public List<VisitInfo> ParentVisitInfos { get; } = new List<VisitInfo>();
        // The containers that hold whenever the code of this one has run (a switch section's): the
        // data flow joins the branches inside it into this container, so it is the one, and none
        // of them is kept apart as one that only may run.
        public List<VirtualValuesContainer> mustExecuteContainers => new List<VirtualValuesContainer> { this };
        /// <summary>
        /// Each read builds a new empty list, so adding to the result changes nothing in the
        /// container.
        /// </summary>
        public List<VirtualValuesContainer> mayExecuteContainers => new List<VirtualValuesContainer>();

        /// <summary>
        /// Each typed list holds the variables of one kind. _allVariables holds the same objects
        /// across all kinds: in insertion order after Add, and in boolean, integer, string,
        /// reference order after RefreshAllVariables.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<BooleanVariable> _booleanVariables = new List<BooleanVariable>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<IntegerVariable> _integerVariables = new List<IntegerVariable>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<StringVariable> _stringVariables = new List<StringVariable>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ReferenceVariable> _referenceVariables = new List<ReferenceVariable>();
        /// <summary>
        /// A change made to this list alone does not reach the typed lists, and the next
        /// RefreshAllVariables overwrites it from them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<IVirtualVariable> _allVariables = new List<IVirtualVariable>();

        public VirtualValuesContainer()
        {
            BooleanVariables = new ListEnumerable<BooleanVariable>(_booleanVariables);
            IntegerVariables = new ListEnumerable<IntegerVariable>(_integerVariables);
            StringVariables = new ListEnumerable<StringVariable>(_stringVariables);
            ReferenceVariables = new ListEnumerable<ReferenceVariable>(_referenceVariables);
            AllVariables = new ListEnumerable<IVirtualVariable>(_allVariables);
        }

        /// <summary>
        /// Every item goes through Add, so dummy variables are dropped and an unrecognised variable
        /// type throws.
        /// </summary>
        public VirtualValuesContainer(IEnumerable<IVirtualVariable> variables) : this()
        {
            foreach (var variable in variables)
            {
                Add(variable);
            }
        }

        public ListEnumerable<IVirtualVariable> AllVariables { get; }

        /// <summary>
        /// Returns the List struct enumerator, so a foreach over the container walks _allVariables
        /// directly. Adding or removing variables during that loop makes the enumerator throw.
        /// </summary>
        public List<IVirtualVariable>.Enumerator GetEnumerator() => _allVariables.GetEnumerator();

        /// <summary>
        /// Empties all five variable lists; ParentVisitInfos is left as it is.
        /// </summary>
        public void Clear()
        {
            _booleanVariables.Clear();
            _integerVariables.Clear();
            _stringVariables.Clear();
            _referenceVariables.Clear();
            _allVariables.Clear();
        }

        /// <summary>
        /// With no variables this returns null rather than an empty list, so callers must test for
        /// null. Otherwise the result has one item per variable, in _allVariables order; for
        /// example, two variables give a two-item list.
        /// </summary>
        public List<TResult> SelectOrNull<TResult>(Func<IVirtualVariable, TResult> selector)
        {
            if (!_allVariables.Any())
            {
                return null;
            }

            var result = new List<TResult>();
            foreach (var variable in _allVariables)
            {
                var resultItem = selector.Invoke(variable);
                result.Add(resultItem);
            }

            return result;
        }

        /// <summary>
        /// Files the variable under its kind and also appends it to _allVariables. A DummyVariable
        /// is ignored and any other type throws.
        /// </summary>
        public void Add(IVirtualVariable variable)
        {
            switch (variable)
            {
                case BooleanVariable:
                    _booleanVariables.Add(variable as BooleanVariable);
                    _allVariables.Add(variable);
                    break;
                case IntegerVariable:
                    _integerVariables.Add(variable as IntegerVariable);
                    _allVariables.Add(variable);
                    break;
                case StringVariable:
                    _stringVariables.Add(variable as StringVariable);
                    _allVariables.Add(variable);
                    break;
                case ReferenceVariable:
                    _referenceVariables.Add(variable as ReferenceVariable);
                    _allVariables.Add(variable);
                    break;
                case DummyVariable:
                    // Do nothig
                    break;
                default:
                    throw new Exception("Incorrect variable type.");
            }
        }

        //Добавить ссылочную переменную
        public void AddReferenceVariable(ReferenceVariable refVar)
        {
            // Works like Add with the kind fixed at compile time: there is no type test and no
            // duplicate check, and the variable goes to both lists.
            _referenceVariables.Add(refVar);
            _allVariables.Add(refVar);
        }

        //Добавить булевую переменную
        public void AddBooleanVariable(BooleanVariable boolVar)
        {
            _booleanVariables.Add(boolVar);
            _allVariables.Add(boolVar);
        }

        //Добавить целочисленную переменную
        public void AddIntegerVariable(IntegerVariable intVar)
        {
            _integerVariables.Add(intVar);
            _allVariables.Add(intVar);
        }

        //Добавить строковую переменную
        public void AddStringVariable(StringVariable strVar)
        {
            _stringVariables.Add(strVar);
            _allVariables.Add(strVar);
        }

        /// <summary>
        /// Takes the same path as the list constructor: each item goes through Add in order.
        /// </summary>
        public void AddRange(IEnumerable<IVirtualVariable> variables)
        {
            foreach (var variable in variables)
            {
                Add(variable);
            }
        }

        /// <summary>
        /// Builds new variable objects that keep the node, owner, constant flag and hash but hold
        /// whatever Value.Clone(preserveAssignments) returns. Syntax nodes stay shared, and the
        /// private lists are filled directly rather than through Add.
        /// </summary>
        public VirtualValuesContainer Clone(bool preserveAssignments = false)
        {
            var newValues = new VirtualValuesContainer();
            newValues._booleanVariables.Capacity = _booleanVariables.Count;
            foreach (var boolVar in _booleanVariables)
            {
                newValues._booleanVariables.Add(new BooleanVariable(boolVar.Node, boolVar.Owner, boolVar.Value.Clone(preserveAssignments), boolVar.IsConstant, boolVar.Hash));
            }
            newValues._integerVariables.Capacity = _integerVariables.Count;
            foreach (var intVar in _integerVariables)
            {
                newValues._integerVariables.Add(new IntegerVariable(intVar.Node, intVar.Owner, intVar.Value.Clone(preserveAssignments), intVar.IsConstant, intVar.Hash));
            }
            newValues._stringVariables.Capacity = _stringVariables.Count;
            foreach (var strVar in _stringVariables)
            {
                newValues._stringVariables.Add(new StringVariable(strVar.Node, strVar.Owner, strVar.Value.Clone(preserveAssignments), strVar.IsConstant, strVar.Hash));
            }
            newValues._referenceVariables.Capacity = _referenceVariables.Count;
            foreach (var refVar in _referenceVariables)
            {
                newValues._referenceVariables.Add(new ReferenceVariable(refVar.Node, refVar.Owner, refVar.Value.Clone(preserveAssignments), refVar.IsConstant, refVar.Hash));
            }
            // The new container's _allVariables stays empty until this rebuild, and it comes out
            // in type order. SyncOwnerValues reads that list, so the two calls cannot be swapped.
            newValues.RefreshAllVariables();
            newValues.SyncOwnerValues();

            return newValues;
        }

        /// <summary>
        /// Rebuilds the combined list from the typed lists: booleans, then integers, strings and
        /// references. Any method that edits a typed list directly must call this afterwards.
        /// </summary>
        private void RefreshAllVariables()
        {
            _allVariables.Clear();
            _allVariables.Capacity = _booleanVariables.Count + _integerVariables.Count + _stringVariables.Count + _referenceVariables.Count;
            _allVariables.AddRange(_booleanVariables);
            _allVariables.AddRange(_integerVariables);
            _allVariables.AddRange(_stringVariables);
            _allVariables.AddRange(_referenceVariables);
        }

        /// <summary>
        /// For each variable whose value is a MemberContainingValue, passes the whole variable list
        /// to that value's SyncMemberValues; variables with other values are skipped.
        /// </summary>
        public void SyncOwnerValues()
        {
            foreach (var variable in _allVariables)
            {
                if (variable.GetValue() is MemberContainingValue memberContainingValue)
                {
                    memberContainingValue.SyncMemberValues(_allVariables);
                }
            }
        }

        /// <summary>
        /// For each member variable (one with an owner, such as a.b), finds the owner's variable
        /// (a) with a MemberContainingValue and passes it the values of every member variable on
        /// the same node. Example: with a and two variables on the a.b node, one
        /// AddOrUpdateMemberValues call receives both values, and the second a.b variable is then
        /// skipped.
        /// </summary>
        public void SyncMemberValues(SemanticModelAdapter model)
        {
            var allVariables = _allVariables;

            // Все переменные которые являются членством или мембером, например, a.b, a->b.
            var notEmptyOwnerVars = allVariables.WhereOrNull(@var => @var.GetOwner() != null);
            // WhereOrNull's null result ends the method when no variable has an owner, and the
            // same happens below when no value can hold members.
            if (notEmptyOwnerVars is null) return;

            // Все переменные говорящие о владельце мембера, например, в случае переменных a.b, a->b этими владельцами являются a
            var memberContainingValues = allVariables.WhereOrNull(@var => @var.GetValue() is MemberContainingValue);
            if (memberContainingValues is null) return;

            var passedMembers = new HashSet<SyntaxNode>();

            foreach (var memberVar in notEmptyOwnerVars)
            {
                var memberNode = memberVar.GetNode();
                // A node is marked as passed only after a successful update, so a node skipped
                // below is tried again for each further variable on it.
                if (passedMembers.Contains(memberNode))
                {
                    continue;
                }

                var owner = memberVar.GetOwner();
                // The owner is matched first by direct node comparison, then by
                // VirtualValuesUtils.AreNodesEqual with the semantic model, and the first match
                // wins. Only memberContainingValues is searched, so the cast succeeds whenever a
                // match exists.
                var ownerValue = memberContainingValues
                    .FirstOrDefault(@var => @var.GetNode() == owner || VirtualValuesUtils.AreNodesEqual(model, @var.GetNode(), owner))
                    ?.GetValue() as MemberContainingValue;
                // The update is skipped when no owner value is found, or when VirtualValuesUtils
                // rejects either the member node or the owner node.
                if (ownerValue is null
                    || !VirtualValuesUtils.IsValidMemberForMemberContainingValue(model, memberNode)
                    || !VirtualValuesUtils.IsValidOwnerForMemberContainingValue(model, owner))
                {
                    continue;
                }

                ownerValue.AddOrUpdateMemberValues(
                    model,
                    memberNode,
                    notEmptyOwnerVars
                        .WhereAndSelectOrNull(
                            @var => @var.GetNode() == memberNode,
                            @var => @var.GetValue()));
                passedMembers.Add(memberNode);
            }
        }

        //Метод следит, чтобы поддерживалась ссылочная переменная для указанного выражения,
        //если такая переменная существует, он ничего не делает.
        //Переменная может не существовать для произвольных ссылочных выражений(например func()).
        public void EnsureReferenceVariable(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            // A variable is created only when none is found for the expression and its type is a
            // reference type or nullable; a value-typed expression such as an int adds nothing.
            // The new variable goes straight into both lists and is then linked into its owner's
            // member values.
            if (VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(model, _referenceVariables, expression, null) == null)
            {
                var type = model.GetTypeSymbol(expression);
                if (TypeUtils.IsReferenceTypeOrNullable(type))
                {
                    //Это ссылочное выражение,
                    var variable = new ReferenceVariable(expression, VirtualValuesUtils.GetOwner(expression), new ReferenceVirtualValue());
                    _referenceVariables.Add(variable);
                    _allVariables.Add(variable);
                    VirtualValuesUtils.UpdateMemberValuesInOwnerValues(model, variable, this);
                }
            }
        }

        //Сбрасывает все переменные этого хранилища в дефолтное состояние,
        //при этом они не исчезают, переменные остаются в этом хранилище
        public void ResetToDefault()
        {
            // Only the values change and the variable objects stay in every list, so _allVariables
            // needs no rebuild.
            foreach (var boolVar in _booleanVariables)
            {
                boolVar.Value.ResetToDefault();
            }
            foreach (var intVar in _integerVariables)
            {
                intVar.Value.ResetToDefault();
            }
            foreach (var strVar in _stringVariables)
            {
                strVar.Value.ResetToDefault();
            }
            foreach (var refVar in _referenceVariables)
            {
                refVar.Value.ResetToDefault();
            }
        }


        /// <summary>
        /// Each incoming variable replaces the variable in its typed list that names the same
        /// variable, or is appended if there is none. Dummy and unknown types are skipped here,
        /// whereas Add throws on unknown ones.
        /// </summary>
        public void Substitute(ICollection<IVirtualVariable> variables, SemanticModelAdapter model)
        {
            foreach (var variable in variables)
            {
                switch (variable)
                {
                    case BooleanVariable var:
                        this.AddOrReplace(var, _booleanVariables, model);
                        break;
                    case IntegerVariable var:
                        this.AddOrReplace(var, _integerVariables, model);
                        break;
                    case ReferenceVariable var:
                        this.AddOrReplace(var, _referenceVariables, model);
                        break;
                    case StringVariable var:
                        this.AddOrReplace(var, _stringVariables, model);
                        break;
                }
            }
            //обновить все переменные
            if (variables.Count > 0)
            {
                // AddOrReplace touches only the typed lists, so the combined list is rebuilt. This
                // runs for any non-empty input, even one made only of dummy variables.
                RefreshAllVariables();
            }
        }

        /// <summary>
        /// Finds the first variable that SyntaxNodeUtils.AreNodesTheSameVariable treats as the same
        /// one, comparing by value. If found, it is removed and the new variable appended, so a
        /// replaced variable moves to the end of its list. Only that first match is removed.
        /// </summary>
        private void AddOrReplace<T>(T newVariable, List<T> variables, SemanticModelAdapter model)
            where T : IVirtualVariable
        {
            var existedVariable = variables
                .FirstOrDefault(@var => SyntaxNodeUtils.AreNodesTheSameVariable(model, @var.GetNode(), newVariable.GetNode(), SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true));

            if (!object.Equals(existedVariable, default(T)))
            {
                variables.Remove(existedVariable);
                variables.Add(newVariable);
            }
            else
            {
                variables.Add(newVariable);
            }
        }

        /// <summary>
        /// Drops variables whose values are default, except those under a non-default parent value.
        /// First, the member values of default reference variables are gathered into a set. That
        /// set compares by reference, and its constant hash puts every entry in one bucket, so
        /// Contains checks each entry in turn.
        /// </summary>
        public void RemoveDefaultVariables()
        {
            // Вытаскиваем все Value у полей для ReferenceValue
            var defaultMemberVals = new HashSet<IVirtualValue>(
                new GenericEqualityComparer<IVirtualValue>(
                    (lhs, rhs) => ReferenceEquals(lhs, rhs),
                    _ => 0));
            foreach (var referenceVar in ReferenceVariables)
            {
                if (referenceVar.Value.IsDefault)
                {
                    foreach (var value in referenceVar.Value.GetAllMemberValues())
                    {
                        defaultMemberVals.Add(value);
                    }
                }
            }

            // Strings are handled before references, so a reference variable removed alongside a
            // string is not visited again. The combined list is rebuilt once at the end.
            InternalRemoveTrash(_integerVariables);
            InternalRemoveTrash(_stringVariables);
            InternalRemoveTrash(_referenceVariables);
            InternalRemoveTrash(_booleanVariables);
            RefreshAllVariables();

            void InternalRemoveTrash<T>(List<T> vars)
                where T : IVirtualVariable
            {
                // Walking backwards lets RemoveAt drop index i without shifting the entries still
                // to be visited.
                for (int i = vars.Count - 1; i >= 0; i--)
                {
                    var variable = vars[i];
                    var currentValue = variable.GetValue();
                    if (currentValue.IsDefault)
                    {
                        var isParentsNotDefault = false;
                        var parentValue = currentValue.Parent;
                        // Parents are tracked by reference, so a cycle in the Parent links ends
                        // the walk instead of looping.
                        var visitedParents = new HashSet<IVirtualValue>(
                            new GenericEqualityComparer<IVirtualValue>(
                                (left, right) => ReferenceEquals(left, right),
                                _ => 0));

                        // Example: a default value whose parent is default but whose grandparent
                        // is not is kept. If every parent up the chain is default, or there is no
                        // parent, the value is a removal candidate.
                        while (parentValue != null)
                        {
                            if (visitedParents.Contains(parentValue))
                            {
                                break;
                            }

                            visitedParents.Add(parentValue);
                            if (!parentValue.IsDefault)
                            {
                                // Если в очередном родителе есть значение которое не является дефолтным
                                // в таком случае мы не можем удалить дочернее значение
                                isParentsNotDefault = true;
                                break;
                            }

                            parentValue = parentValue.Parent;
                        }

                        if (!isParentsNotDefault)
                        {
                            // Отдельно обрабатываем возможность удалить дефолтный пустой стринг
                            // Так как он может хранится в качестве поля дефолтного рефвэла, возвращаемого из Substring
                            if (currentValue is StringVirtualValue stringValue)
                            {
                                if (stringValue.IsDefault)
                                {
                                    var owner = ReferenceVariables
                                        .FirstOrDefault(refVar => ReferenceEquals(refVar.GetNode(), variable.GetNode()));

                                    if (owner?.Value.IsDefault == true)
                                    {
                                        vars.RemoveAt(i);
                                        _referenceVariables.Remove(owner);
                                        continue;
                                    }
                                }
                            }
                            // Не удаляем значения после которых идут
                            // Это произойдет в другом месте кода
                            // Иначе оно попадет в кандидаты на удаления и мы не увидим сравнения с ним и запостим ложное срабатывание.
                            else if (variable.GetOwner() == null || defaultMemberVals.Contains(currentValue))
                            {
                                // Variables of other kinds are removed when they have no owner, or
                                // when their value is among the member values gathered from
                                // default reference variables.
                                vars.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-way check: every entry of list1 needs an entry in list2 with the same node object
        /// and an equal value. Extra entries in list2 are not looked at, and an empty list1 gives
        /// true; Equals runs a count check before calling this.
        /// </summary>
        internal static bool IsVariablesEqualts<T>(List<T> list1, List<T> list2)
            where T : IVirtualVariable
        {
            foreach (var valuable in list1)
            {
                SyntaxNode node = valuable.GetNode();
                IVirtualValue value = valuable.GetValue();
                var any = false;
                foreach (var variable in list2)
                {
                    SyntaxNode nd = variable.GetNode();
                    IVirtualValue val = variable.GetValue();
                    if (ReferenceEquals(nd, node) && val.Equals(value))
                    {
                        any = true;
                        break;
                    }
                }
                if (!any) return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each variable with its own Clone, optionally skipping default values. Each copy's
        /// value is then replaced by the one internTable already holds under an equal key, with the
        /// copy's value stored first if none is there. This makes equal values across containers
        /// built from one table share a single object, and Add keeps _allVariables in this
        /// container's order.
        /// </summary>
        public VirtualValuesContainer GetInternedContainer(ConcurrentDictionary<IVirtualValue, IVirtualValue> internTable, bool skipDefaultValues)
        {
            var clone = new VirtualValuesContainer();

            foreach (var variable in _allVariables)
            {
                if (!skipDefaultValues || !variable.GetValue().IsDefault)
                {
                    var clonedVar = variable.Clone();
                    clonedVar.ReplaceValue(internTable.GetOrAdd(clonedVar.GetValue(), clonedVar.GetValue()));
                    clone.Add(clonedVar);
                }
            }

            return clone;
        }

        public VirtualValuesContainer GetContainerWithoutDefaultValues()
        {
            var containerWithoutDefaultValues = new VirtualValuesContainer();

            foreach (var variable in _allVariables)
            {
                if (!variable.GetValue().IsDefault)
                {
                    // The same variable objects are added, not copies, so changing a value through
                    // the result also changes it here.
                    containerWithoutDefaultValues.Add(variable);
                }
            }

            return containerWithoutDefaultValues;
        }

        /// <summary>
        /// Concatenates each variable's own string in type order and trims trailing whitespace; an
        /// empty container gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = String.Empty;
            foreach (var boolVar in _booleanVariables)
            {
                result += boolVar.ToString();
            }
            foreach (var intVar in _integerVariables)
            {
                result += intVar.ToString();
            }
            foreach (var strVar in _stringVariables)
            {
                result += strVar.ToString();
            }
            foreach (var strVar in _referenceVariables)
            {
                result += strVar.ToString();
            }
            return result.TrimEnd();
        }

        //Нужно для сравнения таблиц виртуальных чисел для итераций в циклы.
        public override bool Equals(object obj)
        {
            //Логика такая: если у таблицы нет следов переменной, мы считаем, что эта переменная не нужна и не важна.
            //значит, таблицы разные, если содержат следы разных переменных, или одни и те же переменные с разными
            //значениями в них

            if (ReferenceEquals(this, obj))
                return true;

            var container = obj as VirtualValuesContainer;
            if (container == null)
                return false;

            //Если размеры таблиц разные, они гарантированно содержат следы разных переменных
            if (_booleanVariables.Count != container._booleanVariables.Count
                || _integerVariables.Count != container._integerVariables.Count
                || _referenceVariables.Count != container._referenceVariables.Count
                || _stringVariables.Count != container._stringVariables.Count)
            {
                return false;
            }

            //Если размеры одинаковые, то проверяем, что содержат одни и те же переменные
            var numBool = IsVariablesEqualts(_booleanVariables, container._booleanVariables);
            var numRef = IsVariablesEqualts(_referenceVariables, container._referenceVariables);
            var numInt = IsVariablesEqualts(_integerVariables, container._integerVariables);
            var numStr = IsVariablesEqualts(_stringVariables, container._stringVariables);

            if (!(numBool && numRef && numInt && numStr))
                return false;

            return true;
        }

        /// <summary>
        /// The null checks come first so a null left operand never reaches Equals; two nulls
        /// compare equal.
        /// </summary>
        public static bool operator ==(VirtualValuesContainer left, VirtualValuesContainer right)
        {
            if (left is null && right is null)
                return true;
            if (left is null || right is null)
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Mirrors == exactly, so != is its negation in every case, nulls included.
        /// </summary>
        public static bool operator !=(VirtualValuesContainer left, VirtualValuesContainer right)
        {
            if (left is null && right is null)
                return false;
            if (left is null || right is null)
                return true;
            return !left.Equals(right);
        }

        /// <summary>
        /// Every container hashes to 0, which stays consistent with the order-blind Equals. In a
        /// hash set or dictionary, all containers share one bucket and Equals decides.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return 0;
            }
        }
    }
}
