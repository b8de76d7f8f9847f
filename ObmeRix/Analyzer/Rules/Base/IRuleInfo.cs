/*
 * Read-only rule metadata: an error code, an unsigned level, a CWE number and an analyzer type.
 */
using BelraVex.ObmeRix.CommonTypes;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IRuleInfo {
		string ErrorCode { get; }

		uint Level { get; }

		uint CWEId { get; }

		AnalyzerType AnalyzerType { get; }
	}
}
