using System;

namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>Arguments of the event raised when several suppress files found for the project</summary>
	public sealed class SeveralSuppressFilesFoundEventArgs : EventArgs
	{
		/// <summary>Project name</summary>
		public string ProjectName { get; }

		/// <summary>The message</summary>
		public string Message { get; }

		/// <summary>
		/// ProjectName may be null when the clash is between solution-level files.
		/// </summary>
		public SeveralSuppressFilesFoundEventArgs(string projectName, string message)
		{
			this.ProjectName = projectName;
			this.Message = message;
		}
	}
}
