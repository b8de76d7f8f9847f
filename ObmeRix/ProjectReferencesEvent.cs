/*
 * Lists the references of one project, identified by projectId.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ProjectReferencesEvent : IBackendEvent, ILogEvent
	{
		public string projectId;
		/// <summary>
		/// No initializer, so this list is null until assigned, unlike most lists in these events.
		/// </summary>
		public List<string> references;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "project-references";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
