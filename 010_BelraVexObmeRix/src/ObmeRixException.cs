/*
 * Serializable exception with message and inner-exception constructors; the protected constructor
 * rebuilds an instance from serialization data, which Exception's serialization support needs.
 */
using System;
using System.Runtime.Serialization;

namespace BelraVex.ObmeRix
{
    [Serializable]
    public class ObmeRixException : Exception
    {
        protected ObmeRixException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ObmeRixException(string Message) : base(Message)
        {
        }

        public ObmeRixException(string Message, Exception innerException) : base(Message, innerException)
        {
        }
    }
}
