/*
 * Describes one C/C++ compiler for a file: its name, working directory, an unknown flag and raw
 * info lines.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppCompilerInfoEvent : IBackendEvent, ILogEvent
	{
		public string filePath;
		public string cwd = string.Empty;
		public string kind = "c-cpp-compiler";
		public bool isUnknown;
		public string name;
		/// <summary>
		/// No initializer, so this is null until set, while cwd starts as an empty string.
		/// </summary>
		public string[] info;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-compiler-info";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
