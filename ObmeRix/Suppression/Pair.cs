using System.Collections.Generic;

namespace BelraVex.ObmeRix.Suppression
{
    /// <summary>
    /// Tuple type, containing an objects pair.
    /// </summary>
    /// <typeparam name="TFirst">First object type.</typeparam>
    /// <typeparam name="TSecond">Second object type.</typeparam>
    public class Pair<TFirst, TSecond> : System.IEquatable<Pair<TFirst, TSecond>>
    {
        private readonly TFirst _first;
        private readonly TSecond _second;

        #region Initialization

        /// <summary>
        /// Basic constructor of Pair state.
        /// </summary>
        /// <param name="first">The first object of pair.</param>
        /// <param name="second">The second object of pair.</param>
        public Pair(TFirst first, TSecond second)
        {
            _first = first;
            _second = second;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the first object of pair.
        /// </summary>
        public TFirst First
        {
            get
            {
                return _first;
            }
        }

        /// <summary>
        /// Gets the second object of pair.
        /// </summary>
        public TSecond Second
        {
            get
            {
                return _second;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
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

            // Pairs are equal when both parts are equal under the default comparers, so two null
            // parts compare equal.
            return EqualityComparer<TFirst>.Default.Equals(_first, other._first) &&
                   EqualityComparer<TSecond>.Default.Equals(_second, other._second);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Only the exact same runtime type can be equal, so a derived pair never equals a base
            // pair with the same values.
            return obj.GetType() == GetType() && Equals((Pair<TFirst, TSecond>)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 keeps (a, b) and (b, a) from always hashing alike, as plain
                // XOR would. Unchecked lets the product wrap on overflow instead of throwing.
                return (EqualityComparer<TFirst>.Default.GetHashCode(_first) * 397) ^
                       EqualityComparer<TSecond>.Default.GetHashCode(_second);
            }
        }

        /// <summary>
        /// Operators overload for Pair comparing.
        /// </summary>
        /// <param name="left">Left pair for comparing.</param>
        /// <param name="right">Right pair for comparing.</param>
        /// <returns>Comparing result value.</returns>
        public static bool operator ==(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            // The static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        /// <summary>
        /// Operators overload for Pair comparing.
        /// </summary>
        /// <param name="left">Left pair for comparing.</param>
        /// <param name="right">Right pair for comparing.</param>
        /// <returns>Comparing result value.</returns>
        public static bool operator !=(Pair<TFirst, TSecond> left, Pair<TFirst, TSecond> right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
