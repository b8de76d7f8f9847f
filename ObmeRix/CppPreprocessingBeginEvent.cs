/*
 * Records how preprocessing of one file is launched: the argument list, environment variables, the
 * preprocessor path, and the input and output files.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppPreprocessingBeginEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public List<string> launchArgs = new List<string>();
		/// <summary>
		/// Maps each variable name to its value; as a Dictionary, calling Add with a name that is
		/// already present throws, while the indexer overwrites the value.
		/// </summary>
		public Dictionary<string, string> environment = new Dictionary<string, string>();
		public string preprocessorFilePath;
		public Artifacts artifacts = new Artifacts();

		public class Artifacts
		{
			public string inputFile;
			public string outputFile;
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-preprocessing-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
