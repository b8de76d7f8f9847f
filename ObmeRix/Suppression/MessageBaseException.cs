using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>
	/// Own exception to tell these errors apart from other exceptions.
	/// </summary>
	[Serializable]
	public sealed class MessageBaseException : Exception
	{
		/// <summary>
		/// Message-only form for errors that have no inner exception.
		/// </summary>
		public MessageBaseException(string message) : base(message)
		{
		}

		public MessageBaseException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Needed so that a [Serializable] exception can be rebuilt when it is deserialized.
		/// </summary>
		private MessageBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
