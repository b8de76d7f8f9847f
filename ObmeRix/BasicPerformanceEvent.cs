/*
 * Reports a single elapsed time in nanoseconds and a single peak memory figure in bytes as a
 * backend log event with the fixed id "basic-performance".
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class BasicPerformanceEvent : IBackendEvent, ILogEvent
	{
		public ulong elapsedTimeInNanoseconds;
		public ulong peakMemoryConsumptionInBytes;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "basic-performance";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
