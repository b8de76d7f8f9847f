/*
 * Rule metadata extended with a sequence of SAST identifier strings.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface ISASTRuleInfo : IRuleInfo {
		IEnumerable<string> SASTIds { get; }
	}
}
