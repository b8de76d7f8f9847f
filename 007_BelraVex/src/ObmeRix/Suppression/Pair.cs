/*
 * Holds an immutable pair of values with value equality. Two pairs are equal when both components
 * are equal under the default comparers of their types, and the hash code mixes both component
 * hashes so pairs can serve as dictionary or set keys.
 */
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Suppression
{
    public class Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
    {
        private readonly TFirst _first;
        private readonly TSecond _second;

        public Pair(TFirst first, TSecond second)
        {
            _first = first;
            _second = second;
        }

        public TFirst First
        {
            get { return _first; }
        }

        public TSecond Second
        {
            get { return _second; }
        }

        #region Equality Members

        public bool Equals(Pair<TFirst, TSecond> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return EqualityComparer<TFirst>.Default.Equals(_first, other._first) && EqualityComparer<TSecond>.Default.Equals(_second, other._second);
        }

        public override bool Equals(object obj)
        {
             if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Requires the exact same runtime type, so an instance of a derived class never
                // equals a base Pair even when the components match.
                return obj.GetType() == GetType() && Equals((Pair<TFirst, TSecond>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the first hash by 397 before the XOR keeps the two component hashes
                // from simply cancelling or commuting; unchecked lets the product wrap on overflow
                // instead of throwing.
                return (EqualityComparer<TFirst>.Default.GetHashCode(_first) * 397) ^ EqualityComparer<TSecond>.Default.GetHashCode(_second);
            }
        }

        public static bool operator ==(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            // Static object.Equals returns true when both sides are null and false when only one
            // is; otherwise it calls the virtual Equals above.
            return Equals(left, right);
        }

        public static bool operator !=(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
