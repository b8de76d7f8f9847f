/*
 * Pairs a variable with an index into its list of candidate values. IncrementIndexes steps a list
 * of pairs through every combination of those values, like an odometer. Equality and hashing look
 * only at Variable, so pairs with different indexes compare equal.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class VariableIndexPair
	{
		public VariableInfo Variable { get; private set; }
		public int Index { get; private set; }

		public VariableIndexPair(VariableInfo variable, int index)
		{
			Variable = variable;
			Index = index;
		}

		public override bool Equals(object obj)
		{
			VariableIndexPair compareTo = obj as VariableIndexPair;

			if ((object)compareTo == null)
			{
				// For null or an object of another type this is always false.
				return (object)this == obj;
			}

			return Variable == compareTo.Variable;
		}

		public override int GetHashCode()
		{
			return Variable.GetHashCode();
		}

		public static bool operator ==(VariableIndexPair a, VariableIndexPair b)
		{
			if ((object)a == null)
			{
				// A null left operand is equal only to another null.
				return (object)a == (object)b;
			}

			return a.Equals(b);
		}

		public static bool operator !=(VariableIndexPair a, VariableIndexPair b)
		{
			if ((object)a == null)
			{
				return (object)a != (object)b;
			}

			return !a.Equals(b);
		}

		/// <summary>
		/// Example with 2 and 3 values: [1,0] becomes [2,0]; 2 is not below 2, so it wraps to
		/// [0,0], then carries to [0,1] and returns true. It returns false once every index has
		/// wrapped to 0, and for an empty list. Each variable must be a key in allValues.
		/// </summary>
		public static bool IncrementIndexes(List<VariableIndexPair> indexes, Dictionary<VariableInfo, List<object>> allValues)
		{
			for (int i = 0; i < indexes.Count; ++i)
			{
				indexes[i].Index += 1;
				if (indexes[i].Index < allValues[indexes[i].Variable].Count)
				{
					return true;
				}
				else
				{
					indexes[i].Index = 0;
				}
			}

			return false;
		}
	}
}
