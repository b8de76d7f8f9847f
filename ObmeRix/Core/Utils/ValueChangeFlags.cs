/*
 * Bit flags describing how a use of a value may change it; members combine with bitwise OR and
 * Default (zero) means no change.
 */
using System;
using System.Linq.Expressions;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.Utils
{
	[Flags]
	public enum ValueChangeFlags
	{
		Default = 0b0,
		ObviousChange = 0b1,
		NonImmutableDereferenced = 0b10,
		UnknownDereferenced = 0b100,
		UsageAsArgument = 0b1000,
		UsageAsUnknownInvocArgument = 0b10000,
		UsageAsPotentialChangeArgument = 0b100000,
		CallingLibraryAPI = 0b1000000,
		ChangeCollectionItem = 0b10000000,
		/// <summary>
		/// Composite of three bits, 1 + 32 + 64 = 97: ObviousChange, UsageAsPotentialChangeArgument
		/// and CallingLibraryAPI, so HasFlag demands all three.
		/// </summary>
		PotentialReassignment = 0b1100001
	}
}
