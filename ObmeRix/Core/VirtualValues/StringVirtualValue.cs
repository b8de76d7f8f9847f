/*
 * Tracks what a string expression can hold during analysis as one of three states: Unknown (no
 * limit known), Set (a list of candidate strings, a list of excluded strings, or both) or Empty
 * (no value at all). Alongside the state it keeps a letter-case class, a flag that rules out null
 * and whitespace, annotations and a contract syntax node. Constants come in through SetConstant
 * and AppendConstant, which pass candidates through AppendValue (capped at 1000, recomputing the
 * whitespace flag) and then update Case incrementally, while ExcludeConstant removes a candidate
 * and recomputes Case over the rest. The operators combine values: + forms concatenations, & keeps
 * what both sides allow, | keeps what either allows and ! swaps candidates and exclusions.
 * HasValue reads the result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class StringVirtualValue : IVirtualValue
    {
        /// <summary>
        /// Upper bound on candidates in Values. AppendValue stores a new value only while fewer
        /// than 1000 are held; the value that would be the 1001st is dropped and sets Overflown
        /// instead.
        /// </summary>
        private const int MAX_VALUES_ALLOWED = 1000;

        /// <summary>
        /// Backing field of NotAWhitespace; AppendValue rewrites it on every call and Clear resets
        /// it to false.
        /// </summary>
        private bool _notAWhiteSpace;
        
        /// <summary>
        /// Created lazily by the first member that adds annotations, so it stays null on values
        /// that never got any; Annotations maps null to an empty array and RemoveAnnotations
        /// returns early on null.
        /// </summary>
        private HashSet<IVariableAnnotation> _annotations;

        /// <summary>
        /// Set by AppendValue once the cap is hit; no member of this class sets it back to false,
        /// so every later AppendValue returns right after updating the whitespace flag, and
        /// CopyFrom does not carry it over.
        /// </summary>
        public bool Overflown { get; private set; }
        /// <summary>
        /// Clone and CopyAsDefault point this at the source value, &amp; points it at the left
        /// operand and | at the right one; CopyFrom takes over the Parent of the value it copies.
        /// </summary>
        public IVirtualValue Parent { get; set; }
        public VirtualState State { get; private set; }
        /// <summary>
        /// Returns the live set, so callers can add or clear directly; CopyFrom,
        /// SetCaseForAllValues and ! (on its clone) replace the underlying set, after which a
        /// reference taken earlier no longer reflects this value.
        /// </summary>
        public ICollection<string> Values => _values;
        /// <summary>
        /// Strings this value is known not to be. In Set state with no candidates it means any
        /// string except these; ! turns them into candidates.
        /// </summary>
        public ICollection<string> ExcludedValues => _excludedValues;
        /// <summary>
        /// AppendConstant sets it to true; ResetToDefault(false) also sets it to true, and CopyFrom
        /// copies it only when preserveAssignments is true.
        /// </summary>
        public bool Assigned { get; set; }
        /// <summary>
        /// When true, HasValue in Set state rejects null and whitespace-only strings. AppendValue
        /// keeps it true only while every stored candidate and the new one are neither null nor
        /// whitespace; | forces it true when both operands have it.
        /// </summary>
        public bool NotAWhitespace
        {
            get => _notAWhiteSpace;
            set => _notAWhiteSpace = value;
        }
        /// <summary>
        /// Syntax node of the contract that constrained this value; &amp; and | take the left one
        /// when present, else the right one, and SetContract(null) resets ContractType to
        /// Undefined.
        /// </summary>
        public SyntaxNode ContractExpression { get; private set; }
        public ContractType ContractType { get; private set; }

        private HashSet<string> _values = new HashSet<string>();
        private HashSet<string> _excludedValues = new HashSet<string>();

        /// <summary>
        /// Letter-case class shared by all candidates, as computed by GetCase: Lower, Upper or
        /// Mixed when all agree, Unknown otherwise. Within this class NeverLower and NeverUpper are
        /// only produced by + for Unknown operands.
        /// </summary>
        public StringVirtualValueCase Case { get; private set; }

        /// <summary>
        /// Never null: a value that has had no annotations yet yields an empty array.
        /// </summary>
        public IReadOnlyCollection<IVariableAnnotation> Annotations =>
            (IReadOnlyCollection<IVariableAnnotation>)_annotations ?? Array.Empty<IVariableAnnotation>();

        /// <summary>
        /// Возвращает true, если обьект создан просто через new StringVirtualValue(), при этом
        /// все поля внутренней структуры имеют значения по умолчанию.
        /// </summary>
        public bool IsDefault =>
            State == VirtualState.Unknown
            && Case == StringVirtualValueCase.Unknown
            && !Assigned
            && (_annotations == null || _annotations.Count == 0)
            && Values.Count == 0;

        /// <summary>
        /// Used by CopyAsDefault, Clone and ExcludeConstant(string) as a blank starting point that
        /// they then fill.
        /// </summary>
        public StringVirtualValue()
        {
            
        }

        /// <summary>
        /// Builds a value without candidates. ContractType is taken from the argument only when a
        /// contract node is given, so passing a type without a node leaves the property at its
        /// initial value.
        /// </summary>
        public StringVirtualValue(
            VirtualState state, StringVirtualValueCase caseToSet = StringVirtualValueCase.Unknown, 
            SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit,
            bool notAWhitespace = false)
        {
            State = state;
            Case = caseToSet;
            ContractExpression = contractExpression;
            NotAWhitespace = notAWhitespace;
            if (contractExpression != null)
                ContractType = contractType;
        }

        /// <summary>
        /// Sets only Case; State, both sets and the contract keep their initial values.
        /// </summary>
        public StringVirtualValue(StringVirtualValueCase caseToSet)
        {
            Case = caseToSet;
        }

        /// <summary>
        /// Adds one candidate and recomputes NotAWhitespace from the existing candidates plus the
        /// new one: for stored {"a"}, adding " " gives false; for stored {" "}, adding "b" also
        /// gives false because the loop finds the blank entry. The flag is updated before the
        /// overflow check, so it also reflects a value that ends up dropped.
        /// </summary>
        private void AppendValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                NotAWhitespace = false;
            else
            {
                NotAWhitespace = true;
                foreach (var valueString in _values )
                {
                    if (string.IsNullOrWhiteSpace(valueString))
                    {
                        NotAWhitespace = false;
                        break;
                    }
                }
            }
                

            // After the cap has been hit, further values are not stored at all.
            if(Overflown)
                return;
            
            if (Values.Count < MAX_VALUES_ALLOWED)
            {
                Values.Add(value);
                return;
            }

            // The value that hit the cap is not stored; Values stays at 1000 entries.
            Overflown = true;
        }

        /// <summary>
        /// Replaces everything known about the value with the single constant: candidates,
        /// exclusions and annotations are cleared before AppendConstant makes the state Set, and
        /// since the new value is then the only candidate, Case is taken from it alone.
        /// </summary>
        public void SetConstant(string constantValue, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            Values.Clear();
            ExcludedValues.Clear();
            _annotations?.Clear();
            AppendConstant(constantValue, contractExpression, contractType);
        }
        
        /// <summary>
        /// Adds one more possible constant and marks the value Set and Assigned. The contract node
        /// and type are overwritten unconditionally, so appending without a contract clears the
        /// node.
        /// </summary>
        public void AppendConstant(string newValue, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            State = VirtualState.Set;
            // A duplicate skips both steps, so the existing Case is not recomputed; the state,
            // Assigned and contract are still updated.
            if (!Values.Contains(newValue))
            {
                AppendValue(newValue);
                UpdateCaseAfterAddNewValue(newValue);
            }
            Assigned = true;
            ContractExpression = contractExpression;
            ContractType = contractType;
        }

        /// <summary>
        /// Wraps the string in a one-candidate Set value because the StringVirtualValue overload
        /// ignores anything that is not Set with exactly one candidate; the contract is then copied
        /// from that wrapper. Passing null is allowed, and + passes null to mark its result as
        /// excluding null.
        /// </summary>
        public void ExcludeConstant(string value, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            var other = new StringVirtualValue();
            other.AppendConstant(value, null);
            other.ContractExpression = contractExpression;
            other.ContractType = contractType;
            ExcludeConstant(other);
        }

        /// <summary>
        /// Negation: candidates become exclusions and exclusions become candidates, so candidates
        /// {"a"} with no exclusions turn into no candidates and exclusions {"a"}. State, Case, flag
        /// and contract stay as cloned, and Parent points at the operand.
        /// </summary>
        public static StringVirtualValue operator !(StringVirtualValue other)
        {
            var clone = other.Clone();
            // The clone gets its own copies of the two sets from other, swapped.
            clone._values = new HashSet<string>(other._excludedValues);
            clone._excludedValues = new HashSet<string>(other._values);

            if (other.Annotations.Any())
            {
                clone._annotations ??= new();
                clone._annotations.Clear();
                clone._annotations.UnionWith(other.Annotations);
            }
            
            return clone;
        }
        
        /// <summary>
        /// Interface form of !; returns a new value and leaves this one unchanged.
        /// </summary>
        public IVirtualValue NotOperator()
        {
            return !this;
        }

        /// <summary>
        /// Throws ArgumentException for any other IVirtualValue implementation instead of
        /// converting it.
        /// </summary>
        void IVirtualValue.ExcludeConstant(IVirtualValue constant)
        {
            if (constant is not StringVirtualValue actualConstant)
                throw new ArgumentException("Constant should be of 'StringVirtualValue' type.");
            ExcludeConstant(actualConstant);
        }

        /// <summary>
        /// Narrows this value by one excluded constant taken from other, which must be Set with
        /// exactly one candidate; anything else is ignored. Unknown becomes Set with no candidates
        /// and that exclusion. Set drops the string from its candidates and records it as excluded.
        /// Empty stays Empty. In both changing cases the contract is taken from other, and
        /// annotations are replaced, not merged, when other has any.
        /// </summary>
        public void ExcludeConstant(StringVirtualValue other)
        {
            if (other.State != VirtualState.Set)
                return;
            
            if (other.Values.Count != 1)
                return;
            
            switch (State)
            {
                case VirtualState.Unknown:
                    // Candidates are cleared so the value lists none and HasValue accepts every
                    // string except the exclusion.
                    Values.Clear();
                    ExcludedValues.Add(other.Values.First());
                    State = VirtualState.Set;
                    ContractExpression = other.ContractExpression;
                    ContractType = other.ContractType;

                    if (other.Annotations.Any())
                    {
                        _annotations ??= new();
                        _annotations.Clear();
                        _annotations.UnionWith(other.Annotations);
                    }

                    break;
                // Example: candidates {"a","b"} excluding "a" leave {"b"} with "a" excluded;
                // excluding "c" leaves the candidates as they are but still records "c". A Set
                // value with no candidates never removes anything, so it stays Set and only gains
                // the exclusion.
                case VirtualState.Set:
                    // Removing the last possible value leaves nothing, so the value becomes Empty.
                    if (Values.Remove(other.Values.First()) && Values.Count == 0)
                        State = VirtualState.Empty;
                    ExcludedValues.Add(other.Values.First());
                    // Case is recomputed over what remains, since removing a candidate can make
                    // the rest agree: {"abc","ABC"} minus "ABC" turns Unknown into Lower.
                    UpdateCaseForAllValues();
                    ContractExpression = other.ContractExpression;
                    ContractType = other.ContractType;
                    
                    if (other.Annotations.Any())
                    {
                        _annotations ??= new();
                        _annotations.Clear();
                        _annotations.UnionWith(other.Annotations);
                    }

                    break;
                case VirtualState.Empty:
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Records a utilization event at site as a new annotation; the set is created on first
        /// use.
        /// </summary>
        public void AppendUtilizationEvent(
            SyntaxNode originatingNode, UtilizationEventType eventType, SyntaxNode site,
            IVirtualValue valueAtSite
        )
        {
            _annotations ??= new();
            _annotations.Add(
                new VariableAnnotation<UtilizationEventType>(
                    eventType, originatingNode, site, valueAtSite
                )
            );
        }
        
        /// <summary>
        /// Adds an already built annotation object as it is.
        /// </summary>
        public void AppendUtilizationEvent(
            VariableAnnotation<UtilizationEventType> annotation
        )
        {
            _annotations ??= new();
            _annotations.Add(annotation);
        }

        /// <summary>
        /// Makes sure the set exists so AnnotationUtils.AppendUtilizationEvent receives a non-null
        /// set.
        /// </summary>
        void IVirtualValue.AppendUtilizationEvent(
            SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation
        )
        {
            _annotations ??= new();
            AnnotationUtils.AppendUtilizationEvent(
                _annotations,
                newOriginatingNode,
                oldAnnotation
            );
        }

        /// <summary>
        /// Copies only utilization-event annotations from other; origins and any other annotation
        /// kinds are left out, unlike AppendAnnotations which takes all. Nothing is created when
        /// other has none.
        /// </summary>
        public void MergeUtilizationAnnotations(IVirtualValue other)
        {
            if (other.Annotations.Any())
            {
                _annotations ??= new();

                foreach (var annotation in 
                         other.Annotations.OfType<VariableAnnotation<UtilizationEventType>>())
                    _annotations.Add(annotation);
            }
        }

        /// <summary>
        /// Nothing to remove while no annotation set exists, so the helper is not called.
        /// </summary>
        public void RemoveAnnotations<T>(T type) where T : Enum
        {
            if (_annotations is null)
                return;

            AnnotationUtils.RemoveAnnotations(_annotations, type);
        }

        /// <summary>
        /// The node is always replaced. A non-null node changes ContractType only when
        /// ContainerUtils.CanOverrideContractType allows the new type over the current one, so the
        /// node and the type can come from different calls; a null node resets the type to
        /// Undefined.
        /// </summary>
        public void SetContract(SyntaxNode contractExpression, ContractType contractType = ContractType.Explicit)
        {
            ContractExpression = contractExpression;
            if (contractExpression != null)
            {
                if (ContainerUtils.CanOverrideContractType(ContractType, contractType))
                    ContractType = contractType;
            }
            else
                ContractType = ContractType.Undefined;
        }

        /// <summary>
        /// For an origin, the site is the originating node itself and there is no value at site.
        /// </summary>
        /// <summary>
        /// Adds annotations made elsewhere (the relations a value takes over from another one).
        /// </summary>
        public void AppendAnnotations(IEnumerable<IVariableAnnotation> annotations)
        {
            // Unlike MergeUtilizationAnnotations this keeps every annotation kind; a null sequence
            // makes UnionWith throw ArgumentNullException.
            _annotations ??= new HashSet<IVariableAnnotation>();
            _annotations.UnionWith(annotations);
        }

        public void AppendOrigin(SyntaxNode originatingNode, OriginType originType)
        {
            _annotations ??= new();
            _annotations.Add(
                new VariableAnnotation<OriginType>(
                    originType, originatingNode, originatingNode, null
                )
            );
        }

        /// <summary>
        /// Resets with preserveAssignments false, which leaves Assigned set to true.
        /// </summary>
        public void ResetToDefault()
        {
            ResetToDefault(false);
        }

        /// <summary>
        /// Returns to Unknown with no candidates, exclusions, case or annotations. Contract,
        /// NotAWhitespace, Parent and Overflown keep their values. Assigned is set to true unless
        /// preserveAssignments is true, in which case it is left as it was.
        /// </summary>
        public void ResetToDefault(bool preserveAssignments)
        {
            Values.Clear();
            ExcludedValues.Clear();
            State = VirtualState.Unknown;
            if (!preserveAssignments)
                Assigned = true;
            Case = StringVirtualValueCase.Unknown;
            _annotations?.Clear();
        }

        /// <summary>
        /// Empty state: HasValue answers false for every string, unlike ResetToDefault whose
        /// Unknown accepts everything. Contract and whitespace flag are reset too; Assigned, Parent
        /// and Overflown are kept.
        /// </summary>
        public void Clear()
        {
            Values.Clear();
            ExcludedValues.Clear();
            State = VirtualState.Empty;
            Case = StringVirtualValueCase.Unknown;
            ContractExpression = null;
            ContractType = ContractType.Undefined;
            NotAWhitespace = false;
            _annotations?.Clear();
        }

        /// <summary>
        /// Fresh blank value that only remembers this one as Parent; candidates, case, contract and
        /// annotations are not copied.
        /// </summary>
        public StringVirtualValue CopyAsDefault()
        {
            return new StringVirtualValue {Parent = this};
        }

        IVirtualValue IVirtualValue.Clone()
        {
            return Clone();
        }

        IVirtualValue IVirtualValue.Clone(bool preserveAssigmnents)
        {
            return Clone(preserveAssigmnents);
        }

        /// <summary>
        /// CopyFrom gives the clone its own candidate, exclusion and annotation sets, so later
        /// edits to either value do not reach the other; Parent is then set to this, replacing the
        /// parent CopyFrom took over. Assigned stays false unless preserveAssignments is true.
        /// </summary>
        public StringVirtualValue Clone(bool preserveAssignments = false)
        {
            var result = new StringVirtualValue();

            result.CopyFrom(this, preserveAssignments, true);

            result.Parent = this;
            return result;
        }

        /// <summary>
        /// Copies without Assigned but with annotations.
        /// </summary>
        public void CopyFrom(IVirtualValue other)
        {
            CopyFrom(other, false, true);
        }
        
        /// <summary>
        /// Takes over state, both sets, case, whitespace flag, contract and Parent from other;
        /// Overflown is not copied. Throws ArgumentException when other is not a
        /// StringVirtualValue.
        /// </summary>
        public void CopyFrom(IVirtualValue other, bool preserveAssignments, bool preserveAnnotations)
        {
            if (other is not StringVirtualValue actualVirtualValue)
                throw new ArgumentException("The value should be of 'StringVirtualValue' type.");
            
            State = actualVirtualValue.State;
            Parent = other.Parent;
            Values.Clear();
            // A new set is built so later changes to either value do not reach the other.
            _values = new HashSet<string>(actualVirtualValue._values);
            ExcludedValues.Clear();
            actualVirtualValue.ExcludedValues.ToList().ForEach((exclVal) => ExcludedValues.Add(exclVal));
            Case = actualVirtualValue.Case;
            NotAWhitespace = actualVirtualValue.NotAWhitespace;
            // Without preserveAssignments this value keeps its own Assigned.
            if (preserveAssignments)
                Assigned = other.Assigned;
            ContractExpression = other.ContractExpression;
            ContractType = other.ContractType;

            // When annotations are copied the current ones are cleared first, so a source with
            // none leaves this value with none; without the flag this value keeps its own
            // annotations.
            if (preserveAnnotations)
            {
                _annotations?.Clear();
                if (other.Annotations.Any())
                {
                    _annotations ??= new();
                    _annotations.UnionWith(other.Annotations);
                }
            }
        }

        /// <summary>
        /// Converts every candidate to the requested case and records it, for Lower and Upper only;
        /// other cases are ignored. ToLower and ToUpper use the current culture. Converting can
        /// merge candidates, for example {"a","A"} lowered becomes {"a"}. Nothing happens if Case
        /// already equals the target.
        /// </summary>
        public void SetCaseForAllValues(StringVirtualValueCase caseToSet)
        {
            switch (caseToSet)
            {
                case StringVirtualValueCase.Lower:
                case StringVirtualValueCase.Upper:
                    if (Case == caseToSet)
                        return;
                    var newValues = new HashSet<string>();
                    foreach (var value in _values)
                    {
                        // Null candidates are dropped from the new set rather than kept.
                        if (value == null)
                            continue;
                        if (caseToSet == StringVirtualValueCase.Lower)
                            newValues.Add(value.ToLower());
                        else
                            newValues.Add(value.ToUpper());
                    }
                    // The set is replaced, not edited, so exclusions keep their original case.
                    _values = newValues;
                    Case = caseToSet;
                    break;
            }
        }

        /// <summary>
        /// Recomputes Case over all candidates: no candidates, or any candidate without a case
        /// (null, empty or without letters), gives Unknown; otherwise all Lower, all Upper or all
        /// Mixed gives that class, and a mix of classes gives Unknown. Example: {"ab","cd"} is
        /// Lower, {"ab","CD"} is Unknown, {"aB","Cd"} is Mixed.
        /// </summary>
        private void UpdateCaseForAllValues()
        {
            if (Values.Count == 0 
                || Values.Any(value => GetCase(value) == StringVirtualValueCase.Unknown))
            {
                Case = StringVirtualValueCase.Unknown;
                return;
            }
            
            if (Values.All(value => GetCase(value) == StringVirtualValueCase.Lower))
            {
                Case = StringVirtualValueCase.Lower;
                return;
            }
            
            if (Values.All(value => GetCase(value) == StringVirtualValueCase.Upper))
            {
                Case = StringVirtualValueCase.Upper;
                return;
            }
            
            if (Values.All(value => GetCase(value) == StringVirtualValueCase.Mixed))
            {
                Case = StringVirtualValueCase.Mixed;
                return;
            }

            Case = StringVirtualValueCase.Unknown;
        }

        /// <summary>
        /// Updates Case after one new candidate without rescanning the rest. It runs after
        /// AppendValue, so a count of one means the new value is the only candidate and sets Case
        /// alone. Otherwise Case survives only when the new value has the same class. Example:
        /// Lower with "abc" added stays Lower; adding "Abc" then gives Unknown, and a later "xyz"
        /// keeps it Unknown.
        /// </summary>
        private void UpdateCaseAfterAddNewValue(string newValue)
        {
            var caseToSet = GetCase(newValue);
            if (Values.Count == 1)
            {
                Case = caseToSet;
                return;
            }

            if (caseToSet == StringVirtualValueCase.Mixed && Case == StringVirtualValueCase.Mixed)
                return;
                
            if (caseToSet == StringVirtualValueCase.Lower && Case == StringVirtualValueCase.Lower)
                return;
                
            if (caseToSet == StringVirtualValueCase.Upper && Case == StringVirtualValueCase.Upper)
                return;

            Case = StringVirtualValueCase.Unknown;
        }

        /// <summary>
        /// Classifies one string by its letters only, ignoring digits, spaces and symbols: Lower if
        /// every letter is lower case, Upper if every letter is upper case, Mixed at the first
        /// letter that breaks the pattern, Unknown for null, empty or letter-free strings. A letter
        /// that is neither lower nor upper case, such as a titlecase letter, also gives Mixed.
        /// Example: "a1B" reads 'a' as Lower, skips '1', and 'B' makes it Mixed; "AB-C" is Upper.
        /// </summary>
        private static StringVirtualValueCase GetCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return StringVirtualValueCase.Unknown;
            var caseCalculated = StringVirtualValueCase.Unknown;
            foreach (var symbol in value)
            {
                if (!char.IsLetter(symbol))
                    continue;
                // The lower case check runs only while nothing or only lower case was seen, so an
                // upper case letter after lower ones falls through to Mixed.
                if (caseCalculated == StringVirtualValueCase.Unknown || caseCalculated == StringVirtualValueCase.Lower)
                {
                    if (char.IsLower(symbol))
                    {
                        caseCalculated = StringVirtualValueCase.Lower;
                        continue;
                    }
                }
                if (caseCalculated == StringVirtualValueCase.Unknown || caseCalculated == StringVirtualValueCase.Upper)
                {
                    if (char.IsUpper(symbol))
                    {
                        caseCalculated = StringVirtualValueCase.Upper;
                        continue;
                    }
                }

                caseCalculated = StringVirtualValueCase.Mixed;
                break;
            }

            return caseCalculated;
        }

        /// <summary>
        /// Concatenation; the result is a new value and neither operand is changed.
        /// </summary>
        public static StringVirtualValue operator +(StringVirtualValue left, StringVirtualValue right)
        {
            var result = CalculatePlus(left, right);
            return result;
        }

        /// <summary>
        /// Computes what left + right can be. When either side is Unknown the result stays Unknown
        /// and only its case class is inferred. Empty on one side returns a clone of the other, and
        /// two Set sides give every concatenation of a left candidate with a right candidate. Most
        /// results take the contract node from the left side if present, else the right, and the
        /// whitespace flag holds if either side has it.
        /// </summary>
        private static StringVirtualValue CalculatePlus(StringVirtualValue left, StringVirtualValue right)
        {
            var expression = left.ContractExpression ?? right.ContractExpression;
            var contractType = ContainerUtils.GetContractType(left, right);
            var nonSpaces = left.NotAWhitespace || right.NotAWhitespace;

            if (left.State == VirtualState.Unknown || right.State == VirtualState.Unknown)
            {
                // A Mixed side already contains both cases, so any concatenation with it is Mixed
                // whatever the other side is.
                if (left.Case == StringVirtualValueCase.Mixed
                    || right.Case == StringVirtualValueCase.Mixed)
                    return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                        contractType, nonSpaces);

                // Both sides unknown: a side that is never lower case plus one that is never upper
                // case gives Mixed; otherwise a NeverUpper side makes the whole NeverUpper and a
                // NeverLower side makes it NeverLower. With no such hint the result is a plain
                // Unknown without contract.
                if (left.State == VirtualState.Unknown && right.State == VirtualState.Unknown)
                {
                    if (left.Case == StringVirtualValueCase.NeverLower && right.Case == StringVirtualValueCase.NeverUpper
                        || (right.Case == StringVirtualValueCase.NeverLower &&
                            left.Case == StringVirtualValueCase.NeverUpper))
                        return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                            contractType, nonSpaces);
                    
                    if ((left.Case == StringVirtualValueCase.NeverUpper && right.Case != StringVirtualValueCase.NeverLower)
                        || (right.Case == StringVirtualValueCase.NeverUpper && left.Case != StringVirtualValueCase.NeverLower))
                        return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverUpper,
                            expression, contractType, nonSpaces);
                    
                    if ((left.Case == StringVirtualValueCase.NeverLower && right.Case != StringVirtualValueCase.NeverUpper)
                        || (right.Case == StringVirtualValueCase.NeverLower && left.Case != StringVirtualValueCase.NeverUpper))
                        return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverLower,
                            expression, contractType, nonSpaces);

                    return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Unknown,
                        null, ContractType.Explicit, nonSpaces);
                }

                // Only left is unknown. Lower candidates on the right make the result NeverUpper,
                // or Mixed if left is NeverLower; Upper candidates mirror this. Any other case on
                // the right gives a plain Unknown.
                if (left.State == VirtualState.Unknown)
                {
                    if (right.Case == StringVirtualValueCase.Lower)
                    {
                        var result = left.Case == StringVirtualValueCase.NeverLower
                            ? new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                                contractType, nonSpaces)
                            : new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverUpper, expression,
                                contractType, nonSpaces);
                        // When no right candidate is null, null is added to the result's
                        // exclusions and the state is set back to Unknown, because ExcludeConstant
                        // on an Unknown value switches it to Set. Example: right {"abc"} gives an
                        // Unknown NeverUpper result whose exclusions are {null}.
                        if (!right.Values.Any(val => val == null))
                        {
                            result.ExcludeConstant((string) null);
                            result.State = VirtualState.Unknown;
                        }

                        return result;
                    }

                    if (right.Case == StringVirtualValueCase.Upper)
                    {
                        var result = left.Case == StringVirtualValueCase.NeverUpper
                                ? new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                                    contractType, nonSpaces)
                                : new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverLower, expression,
                                    contractType, nonSpaces);
                        if (!right.Values.Any(val => val == null))
                        {
                            result.ExcludeConstant((string) null);
                            result.State = VirtualState.Unknown;
                        }

                        return result;
                    }

                    return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Unknown,
                        null, ContractType.Explicit, nonSpaces);
                }

                // Mirror of the branch above with the sides swapped: left's case and candidates
                // decide, and right's Never class can turn the result Mixed.
                if (right.State == VirtualState.Unknown)
                {
                    if (left.Case == StringVirtualValueCase.Lower)
                    {
                        var result = right.Case == StringVirtualValueCase.NeverLower
                            ? new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                                contractType, nonSpaces)
                            : new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverUpper, expression,
                                contractType, nonSpaces);
                        if (!left.Values.Any(val => val == null))
                        {
                            result.ExcludeConstant((string) null);
                            result.State = VirtualState.Unknown;
                        }

                        return result;
                    }

                    if (left.Case == StringVirtualValueCase.Upper)
                    {
                        var result = right.Case == StringVirtualValueCase.NeverUpper
                            ? new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Mixed, expression,
                                contractType, nonSpaces)
                            : new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.NeverLower, expression,
                                contractType, nonSpaces);
                        if (!left.Values.Any(val => val == null))
                        {
                            result.ExcludeConstant((string) null);
                            result.State = VirtualState.Unknown;
                        }

                        return result;
                    }

                    return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Unknown, null,
                        ContractType.Explicit, nonSpaces);
                }

            }
            
            // Past this point neither side is Unknown. Empty on both sides gives Empty, and Empty
            // on one side gives a clone of the other side unchanged, including its exclusions.
            if (left.State == VirtualState.Empty && right.State == VirtualState.Empty)
                return new StringVirtualValue(VirtualState.Empty); 
            if (left.State == VirtualState.Set && right.State == VirtualState.Empty)
                return left.Clone(false);
            if (left.State == VirtualState.Empty && right.State == VirtualState.Set) 
                return right.Clone();
            // Set with Set: every left candidate is joined with every right candidate and
            // duplicates are skipped, so {"a","b"} + {"x","y"} gives {"ax","ay","bx","by"}.
            // Exclusions of the operands are not carried over. If either side has no candidates
            // the product is empty, leaving a Set with neither list, which HasValue treats as any
            // string apart from the whitespace flag. The 1000-value cap applies to the product.
            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                var caseToSet = StringVirtualValueCase.Unknown;
                var result = new StringVirtualValue(VirtualState.Set, caseToSet, expression, contractType, nonSpaces);
                foreach (var leftval in left._values)
                    foreach (var rightval in right._values)
                    {
                        // C# string concatenation treats a null candidate as empty, so null + "x"
                        // gives "x".
                        var newVal = leftval + rightval;
                        if (!result.Values.Contains(newVal))
                        {
                            result.AppendValue(newVal);
                            result.UpdateCaseAfterAddNewValue(newVal);
                        }
                    }

                return result;
            }

            // Reached only for a State outside Unknown, Set and Empty, since every Unknown
            // combination returned above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The cast throws InvalidCastException when other is another IVirtualValue type.
        /// </summary>
        IVirtualValue IVirtualValue.AndOperator(IVirtualValue other)
        {
            return this & (StringVirtualValue) other;
        }
        
        /// <summary>
        /// The result's Parent is always the left operand, overriding the parent a cloned result
        /// would carry.
        /// </summary>
        public static StringVirtualValue operator &(StringVirtualValue left, StringVirtualValue right)
        {
            var result = CalculateAnd(left, right);
            result.Parent = left;
            return result;
        }

        /// <summary>
        /// Computes what satisfies both sides. Empty on either side gives Empty; Unknown adds no
        /// limit, so two Unknowns stay Unknown and Set with Unknown returns a clone of the Set
        /// side.
        /// </summary>
        private static StringVirtualValue CalculateAnd(StringVirtualValue left, StringVirtualValue right)
        {
            var expression = left.ContractExpression ?? right.ContractExpression;
            var contractType = ContainerUtils.GetContractType(left, right);

            if (left.State == VirtualState.Empty || right.State == VirtualState.Empty)
                return new StringVirtualValue(VirtualState.Empty); 
            if (left.State == VirtualState.Unknown && right.State == VirtualState.Unknown)
                return new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Unknown, null,
                    ContractType.Explicit, left.NotAWhitespace || right.NotAWhitespace);
            if (left.State == VirtualState.Set && right.State == VirtualState.Unknown)
                return left.Clone(false);
            if (left.State == VirtualState.Unknown && right.State == VirtualState.Set)
                return right.Clone(false);
            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                // The whitespace flag starts false and each AppendValue below recomputes it from
                // the kept candidates.
                var result = new StringVirtualValue(VirtualState.Set, notAWhitespace: false);
                // When both sides list candidates the result keeps the common ones, so {"a","b"}
                // and {"b","c"} give {"b"}. Otherwise at least one side allows anything but its
                // exclusions, so each side's candidates are kept unless the other side excludes
                // them: {"a","b"} with a side excluding {"b"} gives {"a"}.
                if (left.Values.Count > 0 && right.Values.Count > 0)
                {
                    foreach (var val in left._values)
                        if (right.Values.Contains(val))
                        {
                            result.AppendValue(val);
                            result.UpdateCaseAfterAddNewValue(val);
                        }
                }
                else
                {
                    foreach (var val in left._values)
                        if (!right._excludedValues.Contains(val))
                        {
                            result.AppendValue(val);
                            result.UpdateCaseAfterAddNewValue(val);
                        }
                    foreach (var val in right._values)
                        if (!left._excludedValues.Contains(val))
                        {
                            result.AppendValue(val);
                            result.UpdateCaseAfterAddNewValue(val);
                        }
                }

                // Exclusions are merged only when both sides have some; an exclusion present on
                // just one side is not carried into the result.
                if (left._excludedValues.Count > 0 && right._excludedValues.Count > 0)
                    foreach (var val in left.ExcludedValues.Concat(right.ExcludedValues))
                        if (!result.ExcludedValues.Contains(val))
                            result.ExcludedValues.Add(val);
                // No candidates and no exclusions left means nothing satisfies both, as with {"a"}
                // and {"b"}, so the state becomes Empty.
                if (result.Values.Count == 0 && result.ExcludedValues.Count == 0)
                    result.State = VirtualState.Empty;
                //Если объединяем пустые и информативные значения, копируем контракт
                result.ContractExpression = expression;
                result.ContractType = contractType;

                // Annotations of both sides are unioned into a fresh set, leaving the operands'
                // sets untouched.
                if (left.Annotations.Any() || right.Annotations.Any())
                {
                    result._annotations = new();
                    result._annotations.UnionWith(left.Annotations);
                    result._annotations.UnionWith(right.Annotations);
                }

                return result;
            }

            throw new NotSupportedException();

        }

        /// <summary>
        /// Like AndOperator, the cast throws InvalidCastException for another IVirtualValue type.
        /// </summary>
        IVirtualValue IVirtualValue.OrOperator(IVirtualValue other)
        {
            return this | (StringVirtualValue) other;
        }

        /// <summary>
        /// The result's Parent is always the right operand.
        /// </summary>
        public static StringVirtualValue operator |(StringVirtualValue left, StringVirtualValue right)
        {
            var result = CalculateOr(left, right);
            result.Parent = right;
            return result;
        }

        /// <summary>
        /// Computes what either side allows. Unknown on either side gives a plain Unknown without
        /// contract, annotations or flag, because nothing limits the union. Empty contributes
        /// nothing, so Set with Empty clones the Set side.
        /// </summary>
        private static StringVirtualValue CalculateOr(StringVirtualValue left, StringVirtualValue right)
        {
            if (left.State == VirtualState.Unknown || right.State == VirtualState.Unknown)
                return new StringVirtualValue(VirtualState.Unknown); 
            if (left.State == VirtualState.Empty && right.State == VirtualState.Empty)
                return new StringVirtualValue(VirtualState.Empty);
            if (left.State == VirtualState.Set && right.State == VirtualState.Empty)
                return left.Clone();
            if (left.State == VirtualState.Empty && right.State == VirtualState.Set)
                return right.Clone();
            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                var result = new StringVirtualValue(VirtualState.Set);
                // Candidates are unioned only when both sides list some; a side that lists none
                // allows anything but its exclusions, so the result lists none either.
                if (left.Values.Count > 0 && right.Values.Count > 0)
                    foreach (var val in left.Values.Concat(right.Values))
                        if (!result.Values.Contains(val))
                        {
                            result.AppendValue(val);
                            result.UpdateCaseAfterAddNewValue(val);
                        }

                // When both sides have exclusions, only those in both are kept, since a string
                // allowed by either side is in the union. Otherwise an exclusion survives unless
                // the other side lists it as a candidate. Example: left {"a"} without exclusions
                // and right with no candidates and exclusions {"a","b"} give no candidates and
                // exclusions {"b"}.
                if (left.ExcludedValues.Count > 0 && right.ExcludedValues.Count > 0)
                {
                    foreach (var val in left._excludedValues)
                        if (right.ExcludedValues.Contains(val))
                            result.ExcludedValues.Add(val);
                }
                else
                {
                    foreach (var val in left._excludedValues)
                        if (!right.Values.Contains(val))
                            result._excludedValues.Add(val);
                    foreach (var val in right._excludedValues)
                        if (!left.Values.Contains(val))
                            result._excludedValues.Add(val);
                }
                    
                // Neither candidates nor exclusions means no limit, so the union becomes Unknown
                // rather than Empty.
                if (result.Values.Count == 0 && result.ExcludedValues.Count == 0)
                    result.State = VirtualState.Unknown;
                result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
                result.ContractType = ContainerUtils.GetContractType(left, right);

                if (left.Annotations.Any() || right.Annotations.Any())
                {
                    result._annotations = new();
                    result._annotations.UnionWith(left.Annotations);
                    result._annotations.UnionWith(right.Annotations);
                }
                
                // Candidates appended above already recomputed the flag; this covers results
                // without candidates, where both sides ruling out whitespace still rules it out.
                if (left.NotAWhitespace && right.NotAWhitespace && !result.NotAWhitespace)
                    result.NotAWhitespace = true;
                
                return result;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Tells whether value is possible: Unknown allows every string and Empty none. In Set
        /// state an excluded string is rejected first, then null or whitespace when the flag is
        /// set, and then no candidates allow everything left while a listed set requires
        /// membership. Example: no candidates and exclusions {"a"} reject "a" and accept "b".
        /// </summary>
        public bool HasValue(string value)
        {
            switch (State)
            {
                case VirtualState.Unknown:
                    return true;
                case VirtualState.Set:
                    if (ExcludedValues.Contains(value))
                        return false;
                    if (NotAWhitespace && string.IsNullOrWhiteSpace(value))
                        return false;
                    return Values.Count <= 0 || Values.Contains(value);
                case VirtualState.Empty:
                    return false;
                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Same comparison as Equals.
        /// </summary>
        public bool PreciseEquals(IVirtualValue other)
        {
            return Equals(other);
        }
        /// <summary>
        /// Assigned, Overflown and the contract are not compared. State, Case, the whitespace flag,
        /// both sets and the annotations must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Anything that is not a StringVirtualValue, including null, compares unequal, since
            // this is never null here.
            var other = obj as StringVirtualValue;
            if (other is null)
                return this as object == obj;
            if (State != other.State)
                return false;
            if (Case != other.Case)
                return false;
            if (NotAWhitespace != other.NotAWhitespace)
                return false;
            // Equal counts plus one-way containment prove the two sets equal because sets hold no
            // duplicates.
            var result = Values.Count == other.Values.Count;
            if (!result)
                return false;
            foreach (var val in _values)
                if (!other._values.Contains(val))
                {
                    result = false;
                    break;
                }

            if (!result)
                return false;
            
            // The exclusion result feeds into the annotation comparison below, so a mismatch here
            // also yields false.
            result = ExcludedValues.Count == other.ExcludedValues.Count;
            if (result)
                foreach (var other_val in _excludedValues)
                    if (!other._excludedValues.Contains(other_val))
                    {
                        result = false;
                        break;
                    }

            //NOTE: Если равны аннотации, то пересчет не будет, если контракты отличаются.
            result = result && AnnotationUtils.AreAnnotationsEqual(_annotations, other._annotations, false);

            return result;
        }

        public override int GetHashCode()
        {
            // XOR over candidate hashes does not depend on set order, so values that Equals
            // accepts, which have equal candidate sets, get the same hash; null candidates
            // contribute 0.
            return Values.Aggregate(0, (accum, old) => accum ^ (old?.GetHashCode() ?? 0));
        }

        public static bool operator ==(StringVirtualValue a, StringVirtualValue b)
        {
            // A null left operand equals only a null right one; otherwise Equals handles a null
            // right operand.
            if (a is null)
                return a as object == b;
            return a.Equals(b);
        }

        public static bool operator !=(StringVirtualValue a, StringVirtualValue b)
        {
            // Negation of == with the same null handling.
            if (a is null)
                return !(a as object == b);
            return !a.Equals(b);
        }

        /// <summary>
        /// Debug text: a Set value with candidates {"a", null}, exclusions {"b"} and the whitespace
        /// flag gives "[Can be: a, Null; But not: Whitespace,b]", followed by markers for Assigned,
        /// the contract type and annotation type strings. Order within each list follows set
        /// enumeration.
        /// </summary>
        public override string ToString()
        {
            // Writes null as Null and the empty string as Empty, joins with ", " and trims the
            // separator from the front.
            string ToStringFunc(List<string> values)
            {
                StringBuilder builder = new StringBuilder();
                foreach (var value in values)
                {
                    if (String.IsNullOrEmpty(value)
                    ) {
                        if (value == null)
                        {
                            builder.Append(", Null");
                        }
                        if (value == String.Empty)
                        {
                            builder.Append(", Empty");
                        }
                    }
                    else
                        builder.Append(", " + value);
                }
                return builder.ToString().TrimStart(',', ' ');
            }

            switch (State)
            {
                case VirtualState.Empty:
                    return "[Empty]";
                case VirtualState.Set:
                    return $"[Can be: {ToStringFunc(Values.ToList())}; But not: {(NotAWhitespace?"Whitespace,":String.Empty)+ToStringFunc(ExcludedValues.ToList())}]{(Assigned?"(Asgnd)":String.Empty)}{(ContractExpression != null? "(Ctr:" + ContractType + ")" : String.Empty)}{(Annotations.Any()? "(" + string.Join(",", Annotations.Select(item => item.TypeString)) + ")" : String.Empty)}";
                case VirtualState.Unknown:
                    // Unknown shows no candidates or exclusions, even those + can attach, only the
                    // whitespace flag.
                    return $"[Unknown]" + (NotAWhitespace?";NotAWhiteSpace":String.Empty);
                default:
                    return "Incorrect State";
            }
        }
    }
}
