/*
 * Records how a project was evaluated: a success flag, a list of paths, and the properties and
 * environment used, each keyed by name.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ProjectEvaluationContextEvent : IBackendEvent, ILogEvent
	{
		public string projectId;
		public bool isSuccess;
		public List<string> vsPaths = new List<string>();
		/// <summary>
		/// Both dictionaries start empty; calling Add with a key that is already present throws,
		/// while the indexer replaces the earlier value.
		/// </summary>
		public Dictionary<string, string> properties = new Dictionary<string, string>();
		public Dictionary<string, string> environment = new Dictionary<string, string>();

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "project-evaluation-context";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
