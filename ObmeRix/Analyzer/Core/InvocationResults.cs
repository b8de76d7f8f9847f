using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using static BelraVex.ObmeRix.StringExtensions;

namespace BelraVex.ObmeRix.Analyzer.Core
{
  /// <summary>
  ///   Represents analyzed variants and saved analysis information
  ///   for one method
  /// </summary>
  public class InvocationCacheItem
  {
    /// <summary>
    /// Null means the pattern check has not run or was reset. True means lookups are answered from
    /// the stored pattern. False means the check ran and found no pattern, and it never runs again.
    /// </summary>
    private bool? _overflown;
    /// <summary>
    /// Holds one entry per argument position: the value shared by every stored variant, or null
    /// where the variants differ.
    /// </summary>
    private List<IVirtualValue> _overflowPattern;

    /// <summary>
    /// Saved analysis results and information about input virtual values
    /// which can be used later to evaluate the method in similar state
    /// </summary>
    private ConcurrentDictionary<(IList<IVirtualValue> argValues, MemberContainingValue thisValue), ConcurrentBag<InvocationResults>> InvocationResults { get; }
    /// <summary>
    /// Passed in by the caller, so it can be shared by several items. Each value is mapped to the
    /// first equal instance stored, so keys reuse that instance.
    /// </summary>
    private ConcurrentDictionary<IVirtualValue, IVirtualValue> VirtualValuesInternTable { get; }

    /// <summary>
    /// <see cref="InvocationCacheItem"/> constructor
    /// </summary>
    /// <param name="argValues">Method argument virtual values</param>
    /// <param name="thisValue">Value of <see langword="this"/> with analyzed method container type</param>
    /// <param name="results">Saved analysis results of input method</param>
    public InvocationCacheItem(IList<IVirtualValue> argValues, MemberContainingValue thisValue, ConcurrentBag<InvocationResults> results, ConcurrentDictionary<IVirtualValue, IVirtualValue> virtualValuesInternTable)
    {
      VirtualValuesInternTable = virtualValuesInternTable;
      // Keys are matched with VirtualValuesComparer, so equal argument lists find each other even
      // when they are different list objects.
      InvocationResults = new ConcurrentDictionary<(IList<IVirtualValue>, MemberContainingValue), ConcurrentBag<InvocationResults>>(VirtualValuesComparer.Instance);
      // When the selection yields null, the key uses an empty list instead.
      InvocationResults.TryAdd((argValues.SelectOrNull(val => VirtualValuesInternTable.GetOrAdd(val, val))?.ToList() ?? new List<IVirtualValue>(), thisValue), results);
    }

    /// <summary>
    /// If method overflown the limit then returns <see langword="true"/>.
    /// Otherwise returns <see langword="false"/>.
    /// </summary>
    /// <param name="argValues">Method argument virtual values</param>
    /// <param name="thisValue">Value of <see langword="this"/> with current method container type</param>
    /// <param name="results">If there is similar variant in cache then this parameter will contains results
    /// of that variant</param>
    /// <returns><see langword="true"/> if method was cached <see langword="false"/> otherwise</returns>
    public bool TryGetResultForValues(IList<IVirtualValue> argValues, MemberContainingValue thisValue, out ConcurrentBag<InvocationResults> results)
    {
      // If there is exactly same variant in cache then just return it's results
      if (InvocationResults.TryGetValue((argValues, thisValue), out results))
        return true;

      // If cache hasn't overflown yet and method has more than 50 stored variants
      // then check if this method can be cached for argument with specific VirtualState
      if (_overflown == null && InvocationResults.Count > 50)
      {
        // Puts the results of every stored variant into one list.
        var callTree = InvocationResults
          .SelectMany(res => res.Value)
          .ToList();

        // With no results at all, the item counts as overflown with no pattern, so every later
        // lookup returns the first entry's results.
        if (!callTree.Any())
          _overflown = true;
        else
        {
          // Returns are treated as new objects only when each result matches the one before it in
          // throw variables and container, and neither result has parameter annotations.
          var previous = callTree.First();
          var returnsNew = true;
          foreach (var root in callTree.Skip(1))
          {
            if (!VirtualVariableComparer.Instance.Equals(root.ThrowVariables.ToList(), previous.ThrowVariables.ToList())
              || !root.Container.Equals(previous.Container)
              || root.ParameterAnnotations.Count != 0
              || previous.ParameterAnnotations.Count != 0)
            {
              returnsNew = false;
              break;
            }
            previous = root;
          }

          List<IVirtualValue> setValueVariant = null;
          // If method may return only new object
          if (returnsNew)
          {
            // ToList copies the arguments, so nulling entries below leaves the stored key
            // unchanged.
            setValueVariant = InvocationResults.Keys.First().argValues.ToList();
            // Then for each saved variant
            foreach (var (argValues2, _) in InvocationResults.Keys.Skip(1))
            {
              // Replace unequal variants with null
              for (var i = 0; i < argValues2.Count; i++)
              {
                var argValue = argValues2[i];
                // Positions past the pattern's length are ignored.
                if (setValueVariant.Count < i + 1)
                  continue;
                // Example: with keys (1, a) and (1, b), the pattern becomes (1, null).
                if (!argValue.Equals(setValueVariant[i]))
                  setValueVariant[i] = null;
              }
              // If each argument was replaced with null then there is no variant with set arguments
              if (setValueVariant.All(arg => arg == null))
              {
                // No position is shared by all variants, so there is no pattern and the scan
                // stops.
                setValueVariant = null;
                break;
              }
            }
          }

          // Only counts as overflown if some shared position holds a Set value. Otherwise the
          // result is false and the check is not repeated.
          _overflown = returnsNew && (setValueVariant?.Any(patternVar => patternVar?.State == VirtualState.Set) ?? false);
          _overflowPattern = setValueVariant;
        }
      }

      // If method has set arguments pattern
      if (_overflown == true)
      {
        // Null pattern positions act as wildcards. Only non-null positions must match.
        var needToInvokeMethod = false;
        // Then all Set arguments must be equal with argument in current variant
        var patternVariables = _overflowPattern?.ToList();
        if (patternVariables != null)
        {
          for (var i = 0; i < patternVariables.Count; i++)
          {
            // If number of current argValues less that iterator
            // then argValue was null reference and pattern matched
            if (argValues.Count < i + 1)
              break;

            if (patternVariables[i] != null && !patternVariables[i].Equals(argValues[i]))
            {
              needToInvokeMethod = true;
              break;
            }
          }
        }

        // If method has constant arguments and current variant is not equal to that constant pattern
        // then it must be analyzed on current argument variant
        // Also _overflowPattern and _overflown must be cleared because current variant maybe the first
        // with the same arguments and method must not be cached on those arguments in further
        if (needToInvokeMethod)
        {
          // Resetting to null lets AddResultForValues store this variant and makes the pattern be
          // recomputed on a later lookup.
          _overflown = null;
          _overflowPattern = null;
          return false;
        }

        // Every matching call shares the results of whichever entry the dictionary enumerates
        // first.
        results = InvocationResults.First().Value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Add results of method invocation with virtual values
    /// </summary>
    /// <param name="argValues">Method argument virtual values</param>
    /// <param name="thisValue">Value of <see langword="this"/> with current method container type</param>
    /// <param name="results">Virtual values of output arguments,
    /// conditions values of exceptions, return value,
    /// value of <see langword="this"/> and ref arguments</param>
    /// <returns><see langword="true"/> if results successfully added to cache
    /// <see langword="false"/> otherwise</returns>
    public bool AddResultForValues(IList<IVirtualValue> argValues, MemberContainingValue thisValue,
      ConcurrentBag<InvocationResults> results)
    {
      // While overflown, new results are dropped but reported as added, so the item stops growing.
      if (_overflown == true)
        return true;
      // TryAdd returns false when an equal key already exists, and the earlier results are kept.
      return InvocationResults.TryAdd((argValues.SelectOrNull(val => VirtualValuesInternTable.GetOrAdd(val, val))?.ToList() ?? new List<IVirtualValue>(), thisValue), results);
    }
  }

  /// <summary>
  ///   Represents method invocation result
  /// </summary>
  public struct InvocationResults
  {
    /// <summary>
    ///   Container with outer values
    /// </summary>
    public VirtualValuesContainer Container { get; set; }

    /// <summary>
    ///   Stack to the recursion head for outer call stack
    /// </summary>
    public Stack<ISymbol> StackToRecursionHead { get; set; }

    /// <summary>
    ///   Stack from recursion head to recursion root
    /// </summary>
    public List<ISymbol> FullRecursionStack { get; set; }

    /// <summary>
    ///   Annotations for the current method parameters
    ///   which was detected inside the current method
    /// </summary>
    public HashSet<VariableAnnotation<UtilizationEventType>> ParameterAnnotations { get; set; }

    /// <summary>
    ///   Variables of exception classes
    /// </summary>
    public List<IVirtualVariable> ThrowVariables { get; set; }

    /// <summary>
    ///   States if method points to exit point of the current process
    /// </summary>
    public bool IsHaltMethod { get; set; }

    /// <summary>
    ///   Locations and member values of the method parameters
    /// </summary>
    public IList<(SyntaxNode location, MemberContainingValue memberValue)> ParameterMemberValues { get; set; }

    /// <summary>
    ///   Values of the instance members
    /// </summary>
    public Dictionary<ISymbol, List<IVirtualValue>> InstanceMemberValues { get; set; }

    /// <summary>
    ///   Outer values for each boolean value the method returns, when it returns only constants
    /// </summary>
    public Dictionary<bool, VirtualValuesContainer> ContainersForUniqueReturnBoolValues { get; set; }


    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
      // Null or a value of any other type is never equal.
      if (!(obj is InvocationResults))
        return false;

      var other = (InvocationResults)obj;

      // The stack, list, set and dictionary members are compared by reference. Two results with
      // equal contents held in separate collections are therefore unequal.
      return Container == other.Container &&
        StackToRecursionHead == other.StackToRecursionHead &&
        FullRecursionStack == other.FullRecursionStack &&
        ParameterAnnotations == other.ParameterAnnotations &&
        ThrowVariables == other.ThrowVariables &&
        IsHaltMethod == other.IsHaltMethod &&
        ParameterMemberValues == other.ParameterMemberValues &&
        InstanceMemberValues == other.InstanceMemberValues;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // Hashes the same members that Equals compares, so equal values give equal hashes.
      return Container.GetHashCode() ^ StackToRecursionHead.GetHashCode() ^ FullRecursionStack.GetHashCode() ^ ParameterAnnotations.GetHashCode() ^ ThrowVariables.GetHashCode() ^ IsHaltMethod.GetHashCode() ^ ParameterMemberValues.GetHashCode() ^ InstanceMemberValues.GetHashCode();
    }

    /// <summary>
    ///   Compare to <see cref="InvocationResults" /> structures
    /// </summary>
    /// <param name="first">First structure</param>
    /// <param name="second">Second structure</param>
    /// <returns>Compares result</returns>
    public static bool operator ==(InvocationResults first, InvocationResults second)
    {
      return first.Equals(second);
    }

    /// <summary>
    ///   Compare to <see cref="InvocationResults" /> structures to non equal
    /// </summary>
    /// <param name="first">First structure</param>
    /// <param name="second">Second structure</param>
    /// <returns>Compares result</returns>
    public static bool operator !=(InvocationResults first, InvocationResults second)
    {
      return !first.Equals(second);
    }
  }
}
