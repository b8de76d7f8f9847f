using System;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// EventArgs with information about analysis error.
	/// </summary>
	public class ErrorEncounteredEventArgs : EventArgs
	{
		private readonly string _errorMessage;

		/// <summary>
		/// Constructs error event args with specified values.
		/// </summary>
		/// <param name="message">Text message.</param>
		public ErrorEncounteredEventArgs(string message)
		{
			this._errorMessage = message;
		}

		/// <summary>
		/// Gets text of the error message.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
		}
	}
}
