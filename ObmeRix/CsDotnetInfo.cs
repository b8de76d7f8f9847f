/*
 * Describes the .NET setup used for a target: its working directory, file path, kind (default
 * "dotnet") and info lines.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsDotnetInfo : IBackendEvent, ILogEvent
	{
		public string target;
		public string cwd;
		public string filePath;
		public string kind = "dotnet";
		/// <summary>
		/// No initializer, so this is null until assigned.
		/// </summary>
		public List<string> info;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-dotnet-info";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
