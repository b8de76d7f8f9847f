/*
 * An immutable integer range with inclusive BigInteger bounds, each bound flagged as precise or
 * not. Equality, hashing and the operators compare only Low and High, so two ranges with the same
 * bounds but different precision flags are equal.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Numerics;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public struct IntegerRange : IEquatable<IntegerRange>
    {
        public readonly BigInteger Low;
        public readonly BigInteger High;
        public readonly bool IsLowPrecise;
        public readonly bool IsHighPrecise;

        /// <summary>
        /// Both precision flags start as false.
        /// </summary>
        public IntegerRange(BigInteger low, BigInteger high)
            : this(low, high, false, false)
        {
        }

        public IntegerRange(BigInteger low, BigInteger high, bool isLowPrecise, bool isHighPrecise)
        {
            Low = low;
            High = high;
            IsLowPrecise = isLowPrecise;
            IsHighPrecise = isHighPrecise;
        }

        public bool Equals(IntegerRange other)
        {
            return this.Low == other.Low && this.High == other.High;
        }

        public override bool Equals(Object obj)
        {
            return obj is IntegerRange && this.Equals((IntegerRange)obj);
        }
        public override int GetHashCode()
        {
            return this.Low.GetHashCode() ^ this.High.GetHashCode();
        }
        public override string ToString()
        {
            // For example, a range with Low 0 and High 10 prints as "0..10".
            return $"{Low}..{High}";
        }
        public static bool operator ==(IntegerRange a, IntegerRange b)
        {
            return a.Low == b.Low && a.High == b.High;
        }

        public static bool operator !=(IntegerRange a, IntegerRange b)
        {
            return a.Low != b.Low || a.High != b.High;
        }

        /// <summary>
        /// Both ends are inclusive: 0..10 contains 0 and 10 but not 11. The constructor doesn't
        /// order the bounds, and when Low exceeds High no value is contained.
        /// </summary>
        public bool Contains(BigInteger value)
        {
            return this.High >= value && this.Low <= value;
        }
    }
}
