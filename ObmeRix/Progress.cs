/*
 * Guards against overlapping work with one static flag: constructing a Progress sets it and throws
 * ObmeRixException if it is already set, and Dispose clears it, so a using block scopes the work.
 */
using System;

namespace BelraVex.ObmeRix {

    public sealed class Progress : IDisposable {

		/// <summary>
		/// volatile makes writes visible to other threads; Dispose on any instance clears the flag.
		/// </summary>
		public static volatile bool InProgress = false;

		public Progress() {
            if (InProgress)
                throw new ObmeRixException("Progress was already started!");
            InProgress = true;
        }

        public void Dispose() {
            InProgress = false;
        }
    }

    /// <summary>
    /// The protected constructor lets the Serializable exception be rebuilt from serialized data.
    /// </summary>
    [Serializable]
    public class ObmeRixException : Exception {

		protected ObmeRixException(
		 System.Runtime.Serialization.SerializationInfo info,
		 System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }

		public ObmeRixException(string Message) : base(Message) { }
        public ObmeRixException(string Message, Exception innerException) : base(Message, innerException) { }
    }

}
