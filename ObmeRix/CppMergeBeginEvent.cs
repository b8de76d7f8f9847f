/*
 * Starts the merging of intermodular info for a project, listing every dfo input file and the
 * merged output path.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppMergeBeginEvent : IBackendEvent, ILogEvent
	{
		public string id;
		public string projectId;
		public Artifacts artifacts = new Artifacts();
		
		public class Artifacts
		{
			public string cfg;
			/// <summary>
			/// Unlike the other members, this list has no initializer and stays null until it is
			/// assigned.
			/// </summary>
			public List<string> dfoAll;
			public string dfoMerged;
			
			public string rawLog;
		}
		
		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			// The id uses the "merging-intermodular-info" wording rather than the class name.
			return "cpp-merging-intermodular-info-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
