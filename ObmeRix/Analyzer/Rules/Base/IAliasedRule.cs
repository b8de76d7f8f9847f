/*
 * A rule that also exposes a sequence of RuleAlias values.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IAliasedRule : IRule {
		IEnumerable<RuleAlias> RuleAliases { get; }
	}
}
